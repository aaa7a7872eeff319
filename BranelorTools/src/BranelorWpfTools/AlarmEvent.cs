using System.Windows;

namespace BranelorWpfTools
{
    /// <summary>
    /// The routed event that an alarm LED raises when it is told to blink.
    /// </summary>
    public static class AlarmEvent
    {
        public static readonly RoutedEvent AlarmRoutedEvent =
            EventManager.RegisterRoutedEvent("Alarm", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AlarmEvent));
    }
}
