using System.Windows;
using BranelorWpfTools;
using WpfTools;
using System.Windows.Threading;

namespace LorreNia.SolveNex
{
	/// <summary>
	/// Interaction logic for DigitalEventDetectorUI.xaml
	/// </summary>
	public partial class DigitalEventDetectorUI
	{
		public DigitalEventDetectorUI()
		{
			InitializeComponent();
		}

		private void LedEllipse_AlarmEvent(object sender, RoutedEventArgs e)
		{
			
		}

		/// <summary>
		/// Call this to blink in a coloured manner again to indicate that an 
		/// event has been detected.
		/// </summary>
		public void RaiseLedAlarmEvent()
		{
			// Passes the request on to the LED control so it blinks again for each detected event.
			LedEllipse.RaiseLedAlarmEvent();
		}

		/// <summary>
		/// Subscribes to the LED's routed alarm event once the control is initialized.
		/// </summary>
		private void UserControl_Initialized(object sender, RoutedEventArgs e)
		{
			LedEllipse.AddHandler(AlarmEvent.AlarmRoutedEvent,
				new RoutedEventHandler(LedEllipse_AlarmEvent));
		}
	}
}
