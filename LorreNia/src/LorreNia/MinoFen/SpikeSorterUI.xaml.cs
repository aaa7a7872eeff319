/*
 * Code-behind for the spike sorter view; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace LorreNia.MinoFen
{
    public partial class SpikeSorterUI : UserControl
    {
        public SpikeSorterUI()
        {
            InitializeComponent();
        }
    }
}
