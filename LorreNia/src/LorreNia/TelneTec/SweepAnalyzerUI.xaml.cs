/*
 * Code-behind for the sweep analyzer view; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace LorreNia.TelneTec
{
    public partial class SweepAnalyzerUI : UserControl
    {
        public SweepAnalyzerUI()
        {
            InitializeComponent();
        }
    }
}
