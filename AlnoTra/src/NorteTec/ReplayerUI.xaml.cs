/*
 * Code-behind for the replayer panel; it only loads the XAML layout. DesignTimeVisible(false)
 * keeps the control out of the designer toolbox.
 */
using BranelorDisplayControls.DaqDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using BranelorUserControls;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace AlnoTra.NorteTec
{
    /// <summary>
    /// Interaction logic for ReplayerUI.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1601:PartialElementsMustBeDocumented", Justification = "xaml class")]
    public partial class ReplayerUI : UserControl
    {
        public ReplayerUI()
        {
            this.InitializeComponent();
        }
    }
}
