/*
 * Code-behind for the cross-channel instrument's WPF user control; its constructor only loads the
 * component tree declared in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using BranelorDisplayControls;
using BranelorDisplayControls.DataDisplay;
using GalteLio;

namespace LorreNia.SelraNor
{
    /// <summary>
    /// Interaction logic for CrossChannelInstrumentUI.xaml
    /// </summary>
    public partial class CrossChannelInstrumentUI : UserControl
    {
        public CrossChannelInstrumentUI()
        {
            InitializeComponent();
        }
    }
}
