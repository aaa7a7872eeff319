using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace BranelorWpfSignalStrength
{
    /// <summary>
    /// The indicator of the radio signal strength of a wireless headstage, which the user can
    /// click. A plain control: it draws nothing and tells of a left click.
    /// </summary>
    public class SignalStrengthControl : UserControl
    {
        public event Action<EventArgs> EvtLeftButtonClick;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            EvtLeftButtonClick?.Invoke(e);
        }
    }
}
