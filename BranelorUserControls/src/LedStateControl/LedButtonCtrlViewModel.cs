using System;
using System.Windows.Input;
using WpfTools.MVVM;
using static JaldeVia.DataSource;

namespace BranelorUserControls.LedStateControl
{
    /// <summary>
    /// A button that shows the state of one LED of a wireless headstage (blue or red); a click
    /// switches the LED to its next state (off, on, blinking) and tells the owner.
    /// </summary>
    public class LedButtonCtrlViewModel : ViewModelBase
    {
        private EnWpaLedState ledState;

        public LedButtonCtrlViewModel(EnWpaLedState ledState, bool isBlueLed)
        {
            this.ledState = ledState;
            IsBlueLed = isBlueLed;
            CmdLedButtonClick = new ActionCommand(OnLedButtonClick, arg => true);
        }

        public event Action<EventArgs> EvtLedButtonClick;

        public bool IsBlueLed { get; }

        public EnWpaLedState LedState
        {
            get => ledState;
            set
            {
                ledState = value;
                OnChanged();
            }
        }

        public ICommand CmdLedButtonClick { get; }

        private void OnLedButtonClick(object obj)
        {
            LedState = LedState == EnWpaLedState.Off ? EnWpaLedState.On : LedState == EnWpaLedState.On ? EnWpaLedState.Blinking : EnWpaLedState.Off;
            EvtLedButtonClick?.Invoke(EventArgs.Empty);
        }
    }
}
