using System.Windows;
using System.Windows.Controls;
using BranelorWpfTools;

namespace BranelorUserControls.BlinkingLedControl
{
    /// <summary>
    /// An LED that blinks when an event is signalled. A renderer: a plain control that raises its
    /// alarm event, to which the blinking and its owner's handlers listen.
    /// </summary>
    public class BlinkingLedCtrl : UserControl
    {
        public void RaiseLedAlarmEvent()
        {
            RaiseEvent(new RoutedEventArgs(AlarmEvent.AlarmRoutedEvent, this));
        }
    }
}
