/*
 * Code-behind for the control that PsthInstrument binds; the constructor only loads the XAML
 * content.
 */
using BranelorDisplayControls.PsthDisplay;
using BranelorUserControls;
using System.Windows.Controls;

namespace LorreNia.VelneVel
{
    public partial class PsthInstrumentUI : UserControl
    {
        public PsthInstrumentUI()
        {
            InitializeComponent();
        }
    }
}
