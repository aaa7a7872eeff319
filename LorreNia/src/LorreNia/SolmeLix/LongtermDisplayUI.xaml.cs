/*
 * Code-behind for a user control whose only logic is loading its XAML-defined layout when the
 * control is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using BranelorDisplayControls.LongtermDisplayDisplay;

namespace LorreNia.SolmeLix
{
    /// <summary>
    /// Interaction logic for LongtermDisplayUI.xaml
    /// </summary>
    public partial class LongtermDisplayUI : UserControl
    {
        public LongtermDisplayUI()
        {
            this.InitializeComponent();
        }
    }
}
