/*
 * Binds one DigitalEventDetector to a WPF view. Some properties write straight through to the
 * detector's settings or methods: detection type, dead time, event label and LED visibility.
 * Others are view-only state announced through OnChanged. The runtime constructor builds the
 * event-display and digital-input view models from the detector's settings, but the three bit-mask
 * panel view models exist only after their Initialize methods run, and EnableControls needs all
 * three. Dead time is kept here as a TimeSpan and stored in the settings as whole microseconds.
 */
using System;
using System.Windows.Media;
using BranelorDisplayControls;
using BranelorDisplayControls.DigitalInDisplay;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;
using BranelorUserControls.BitmaskButtonPanel;
using System.Windows.Input;
using WpfTools.MVVM;


namespace LorreNia.SolveNex
{
	public class DigitalEventDetectorViewModel : ViewModelBase
	{
		/// <summary>
		/// Readonly, so it stays null for the parameterless and design-time constructors. Members
		/// that read it, such as DetectionType, IsTestMode, ColorSchemeIndex and the LED, label and
		/// dead-time setters, need a real detector.
		/// </summary>
		private readonly DigitalEventDetector m_digitalEventDetector;
		private string m_userDefinedInstrumentName;
		private SingleChannelEventDisplayViewModel m_eventDisplaySignalViewModel;
		private DigitalInputDisplayViewModel m_digitalInDisplayViewModel;
		/// <summary>
		/// These three stay null until InitializeBitMaskButtonPanelViewModel,
		/// InitializeIfbViewModel and InitializeWirelessViewModel have run.
		/// </summary>
		private BitMaskButtonPanelViewModel m_bitMaskButtonPanelViewModel;
		private BitMaskButtonPanelViewModel m_ifbBitMaskButtonPanelViewModel;
		private BitMaskButtonPanelViewModel m_wirelessBitMaskButtonPanelViewModel;
		private bool m_eventDetected;
		private bool m_enableControls;


		/// <summary>
		/// Flag that shows if it is the simple GUI or the advanced
		/// GUI that is visibile
		/// </summary>
		private bool m_isSimpleGuiVisibile;

		/// <summary>
		/// Repsonsible for the selection of the Wireless Gui
		/// </summary>

		private bool m_isWireless;
		private bool m_isIfbGui;

		/// <summary>
		/// Used to display the button that toggles between the Simple mode and And Ifb mode
		/// </summary>
		private bool m_isButtonModeSwitchVisible;

		public ICommand CmdDetectionModeRadioButton { get; set; }
		public ICommand CmdChangeGuiMode { get; set; }
     
		/// <summary>
		/// Simple switch for both the AdvancedXAML and the SimpleXAML
		/// </summary>
		public bool IsSimpleGuiVisibile
		{
			get { return m_isSimpleGuiVisibile; }
			// IsAdvancedGuiVisibile and ChangeGuiModeLabel are derived from this flag, so all
			// three names are raised together to keep bindings in step.
			set
			{
				m_isSimpleGuiVisibile = value;
				OnChanged("IsSimpleGuiVisibile");
				OnChanged("IsAdvancedGuiVisibile");
				OnChanged("ChangeGuiModeLabel");
			}
		}

		public bool IsAdvancedGuiVisibile
		{
			get { return !m_isSimpleGuiVisibile; }
		}

		public bool IsIfbGui
		{
			get { return m_isIfbGui; }
			set
			{
				m_isIfbGui = value;
				OnChanged("IsIfbGui");
			}
		}

		public bool IsButtonModeSwitchVisible
		{
			get { return m_isButtonModeSwitchVisible; }
			set
			{
				m_isButtonModeSwitchVisible = value;
				OnChanged("IsButtonModeSwitchVisible");
			}
		}

		public bool IsWirelessGui
		{
			get { return m_isWireless; }
			set
			{
				m_isWireless = value;
				OnChanged("IsWirelessGui");
			}
		}

		public string ChangeGuiModeLabel
		{
			// Names the mode the button switches to: while the simple GUI shows, it reads
			// "Advanced...".
			get { return m_isSimpleGuiVisibile ? "Advanced..." : "Simple"; }
		}
		public SingleChannelEventDisplayViewModel EventDisplayVM
		{
			get { return m_eventDisplaySignalViewModel; }
		}
		public DigitalInputDisplayViewModel DigitalInputDisplayVM
		{
			get { return m_digitalInDisplayViewModel; }
		}

		/// <summary>
		/// On and Off switch for the LED for the Gui
		/// </summary>
		/// 
		public bool EventDetected
		{
			get { return m_eventDetected; }
			set
			{
				m_eventDetected = value;
				OnChanged("EventDetected");
			}
		}

		private bool m_isLedVisibleInApplication;

		/// <summary>
		/// On and Off switch for the LED for the Application
		/// </summary>
		public bool IsLedVisibleInApplication
		{
			get { return m_isLedVisibleInApplication; }
			// Passes the value to the detector but raises no change notification.
			set
			{
				m_isLedVisibleInApplication = value;
                // Set this to the settings (if "No" the Gui led will be invisible)
				m_digitalEventDetector.SetLedVisible(value);
			}
		}

		private bool m_doBeep;
		public int ColorSchemeIndex
		{
			// Turns the detector's instance number into a zero-based index, so instance 1 gives
			// scheme 0.
			get { return m_digitalEventDetector.ID.Instance - 1; }
		}

		public string UserDefinedInstrumentName
		{
			// Falls back to a fixed name while no user name has been set, including after it is
			// set back to null.
			get { return m_userDefinedInstrumentName ?? "digital event detector"; }
			set
			{
				m_userDefinedInstrumentName = value;
				OnChanged("UserDefinedInstrumentName");
			}
		}


		public DigitalEventDetectorSettings.EnDetectionType DetectionType
		{
			get { return m_digitalEventDetector.DigitalEventDetectorSettings.DetectionType; }
			// No local copy is kept; the getter and setter go straight to the detector's settings,
			// so the choice is serialized with them.
			set
			{
				m_digitalEventDetector.DigitalEventDetectorSettings.DetectionType = value;
				OnChanged("DetectionType");
			}
		}

		public bool DoBeep
		{
			get { return m_doBeep; }
			set
			{
				// Only stored; bound views are not notified of changes.
				m_doBeep = value;
				
			}
		}

		public bool EnableControls
		{
			get { return m_enableControls; }
			// All three panel view models and the digital-input view model are written here, so
			// the three panel Initialize methods must run before this is set, or it throws on
			// null.
			set
			{
				// Changing BitMaskButtonPanelViewModels is not important for serialization
				// so no versioning is required
				m_bitMaskButtonPanelViewModel.EnableBitMaskButtonPanelControl =
					value;
				m_ifbBitMaskButtonPanelViewModel.EnableBitMaskButtonPanelControl =
					value;
				m_wirelessBitMaskButtonPanelViewModel.EnableBitMaskButtonPanelControl = value;

				m_enableControls = value;

				m_digitalInDisplayViewModel.EnableControls = value;
				OnChanged("EnableControls");
			}
		}



		/// <summary>
		/// Showing additional checkbox in TestMode because additional signals
		/// generated in outputs.
		/// </summary>
		public bool IsTestMode
		{
			// Read from the detector each time and never announced, so a change in test mode shows
			// only when the binding re-reads it.
			get { return m_digitalEventDetector.GlobalEnvironment.TestMode; }
		}

		private string m_eventLabel;
		public string EventLabel
		{
			get { return m_eventLabel; }
			// Forwards the label to the detector, which keeps it in its settings, and raises no
			// change notification; SetEventLabel updates only the field.
			set { m_eventLabel = value; m_digitalEventDetector.SetEventLabel(m_eventLabel); }
		}


		private Color m_ledBaseColor;
		private Color m_ledLightColor;
		private bool m_isInstrumentConnected;
		private TimeSpan m_deadTimeValue;

		/// <summary>
		/// These four LED colours raise no change notification; the matching Load...Color methods
		/// fill them.
		/// </summary>
		public Color LedBaseColor
		{
			get { return m_ledBaseColor; }
			set { m_ledBaseColor = value; }
		}

		public Color LedLightColor
		{
			get { return m_ledLightColor; }
			set { m_ledLightColor = value; }
		}

		private Color m_led20Color;
		private Color m_led70Color;
		public Color Led20Color
		{
			get { return m_led20Color; }
			set { m_led20Color = value; }
		}

		public Color Led70Color
		{
			get { return m_led70Color; }
			set { m_led70Color = value; }
		}
		
		/// <summary>
		/// Dead time value of event detector.
		/// </summary>
		public TimeSpan DeadTimeValue
		{
			get { return m_deadTimeValue; }
			set
			{
				m_deadTimeValue = value;
				// Converts to microseconds: 2.5 ms gives TotalMilliseconds 2.5, times 1000 is
				// 2500. The cast drops any fraction of a microsecond.
				m_digitalEventDetector.DigitalEventDetectorSettings.DeadTime = (long) (m_deadTimeValue.TotalMilliseconds*
				                                                                       1000);
			}
		}


		  /// <summary>
		  ///  Miniumum time in 100 nano seconds that should be allowed for deadtime
		  /// </summary>
		  public TimeSpan MinimumDeadTime
		  {
			  // This setter does not check against these bounds itself.
			  get { return new TimeSpan(0); }
		  }

		  /// <summary>
		  /// Maximum time in 100 nano seconds that should be allowed for deadtime
		  /// </summary>
		  public TimeSpan MaximumDeadTime
		  {
			  // TimeSpan(days, hours, minutes, seconds) gives 10 minutes, which is 600,000,000 in
			  // the settings' microseconds.
			  get { return new TimeSpan(0,0,10,0); }
		  }

		public BitMaskButtonPanelViewModel IfbBitMaskButtonPanelViewModel
		{
			get { return m_ifbBitMaskButtonPanelViewModel; }
		}
	
		public BitMaskButtonPanelViewModel WirelessBitMaskButtonPanelViewModel
		{
			get { return m_wirelessBitMaskButtonPanelViewModel; }
		}

		public BitMaskButtonPanelViewModel GeneralBitMaskButtonPanelViewModel
		{
			get { return m_bitMaskButtonPanelViewModel; }
		}

		public bool IsInstrumentConnected
		{
			get { return m_isInstrumentConnected; }
			set
			{
				m_isInstrumentConnected = value;
				OnChanged("IsInstrumentConnected");
			}
		}
   

		/// <summary>
		/// Leaves the detector, both commands and every child view model null.
		/// </summary>
		public DigitalEventDetectorViewModel()
		{
		}

		public DigitalEventDetectorViewModel(DigitalEventDetector digitalEventDetector)
		{
			m_digitalEventDetector = digitalEventDetector;

			CmdDetectionModeRadioButton = new ActionCommand(OnCmdDetectionModeButton, CanExecuteCmdDetectionModeButton);
			CmdChangeGuiMode = new ActionCommand(OnCmdChangeGuiModeButton, CanExecuteCmdChangeGuiModeButton);

			// Design-time path: a 16-bit digital-input display over fresh settings, with nothing
			// tied to a detector.
			if (digitalEventDetector == null)
			{
				// DesignTime
				m_eventDisplaySignalViewModel = new SingleChannelEventDisplayViewModel(new SingleChannelEventDisplaySettings());
				m_digitalInDisplayViewModel = new DigitalInputDisplayViewModel(16, new DigitalInDisplaySettings());
				m_userDefinedInstrumentName = "digital event detector";
				
			}
			else
			{
				// Runtime
				m_digitalEventDetector = digitalEventDetector;

				// Both child view models get the detector's own settings objects.
				// NumDigitalInputBits is 0 until InitializeBitMaskSettings has run on those
				// settings.
				m_eventDisplaySignalViewModel =
					new SingleChannelEventDisplayViewModel(
						digitalEventDetector.DigitalEventDetectorSettings.EventDisplaySettings);
				m_digitalInDisplayViewModel=
					new DigitalInputDisplayViewModel(
						digitalEventDetector.DigitalEventDetectorSettings.NumDigitalInputBits,
						digitalEventDetector.DigitalEventDetectorSettings.DigitalInDisplaySettings);
			}

			// Fields are set directly, so no change notifications fire during construction.
			m_isSimpleGuiVisibile = true;
			m_isLedVisibleInApplication = true;
			// Microseconds times 10 gives 100-ns ticks: the default 1000 becomes 10,000 ticks,
			// which is 1 ms. Without a detector the dead time stays zero.
			if(digitalEventDetector != null)
			m_deadTimeValue = new TimeSpan(digitalEventDetector.DigitalEventDetectorSettings.DeadTime * 10);
		}

		//This method was created as simple method and after we added initialization for the Iff
		//and Simple mode.
		public void InitializeBitMaskButtonPanelViewModel(BitMaskButtonPanelSettings bitMaskButtonPanelSettings, Action<BitMaskButtonPanelChangedEventArgs> onButtonPanelViewModelEvtButtonChanged)
		{
			// Each call replaces the panel view model and subscribes the handler to the new one
			// only; the IFB and wireless methods below follow the same pattern with their own
			// initializers.
			m_bitMaskButtonPanelViewModel = new BitMaskButtonPanelViewModel();
			m_bitMaskButtonPanelViewModel.Initialize(bitMaskButtonPanelSettings);
			m_bitMaskButtonPanelViewModel.EvtButtonChanged += onButtonPanelViewModelEvtButtonChanged;
		}

		public void InitializeIfbViewModel(BitMaskButtonPanelSettings simpleIfbBitMaskButtonPanelSettings, Action<BitMaskButtonPanelChangedEventArgs> ifbBitMaskButtonPanelViewModelEvtButtonChanged)
		{
			m_ifbBitMaskButtonPanelViewModel = new BitMaskButtonPanelViewModel();
			m_ifbBitMaskButtonPanelViewModel.InitializeIfb21ViewModel(simpleIfbBitMaskButtonPanelSettings);
			m_ifbBitMaskButtonPanelViewModel.EvtButtonChanged += ifbBitMaskButtonPanelViewModelEvtButtonChanged;
		}

		public void InitializeWirelessViewModel(BitMaskButtonPanelSettings simpleWirelessBitMaskButtonPanelSettings, Action<BitMaskButtonPanelChangedEventArgs> onWirelessButtonPanelViewModelEvtButtonChanged)
		{
			m_wirelessBitMaskButtonPanelViewModel = new BitMaskButtonPanelViewModel();
			m_wirelessBitMaskButtonPanelViewModel.InitializeWirelessViewModel(simpleWirelessBitMaskButtonPanelSettings);
			m_wirelessBitMaskButtonPanelViewModel.EvtButtonChanged += onWirelessButtonPanelViewModelEvtButtonChanged;
		}

		private bool CanExecuteCmdChangeGuiModeButton(object obj)
	    {
	        return true;
	    }

	    private void OnCmdChangeGuiModeButton(object obj)
	    {
	        // Goes through the property so the three dependent notifications fire.
	        IsSimpleGuiVisibile = !IsSimpleGuiVisibile;
	    }

	    /// <summary>
	    /// Enum.Parse accepts a member name such as "Gate" or a numeric string such as "2" (also
	    /// Gate). Any other text throws ArgumentException, and a null parameter fails on ToString.
	    /// </summary>
	    private void OnCmdDetectionModeButton(object obj)
	    {
	        // The radio buttons hand the mode as its EnDetectionType value or name.
	        DetectionType = (DigitalEventDetectorSettings.EnDetectionType)Enum.Parse(typeof(DigitalEventDetectorSettings.EnDetectionType), obj.ToString());
	    }

	    private bool CanExecuteCmdDetectionModeButton(object arg)
	    {
	        return true;
	    }

		public void ThemeChanged(Theme oldTheme, Theme newTheme)
		{
			// Before the view model or its view exists there is nothing to redraw, so both are
			// checked before CompleteRedraw.
			if (m_eventDisplaySignalViewModel != null)
				{
					if (m_eventDisplaySignalViewModel.SingleChannelEventDisplayView != null)
				{
						m_eventDisplaySignalViewModel.SingleChannelEventDisplayView.CompleteRedraw();
					}
				}
		}

		internal void LoadLedBaseColor(DigitalEventDetectorUI ui, string resourceName)
		{
			// TryFindResource returns null when the key is missing, so the fixed ARGB colour is
			// used instead. A resource of any type other than Color makes the cast throw; the
			// three methods below work the same way.
			object s = ui.TryFindResource(resourceName);
			if (s != null)
			{
				LedBaseColor = (Color)s;
			}
			else
			{
				LedBaseColor = Color.FromArgb(255, 0, 110, 178);
			}
		}

		internal void LoadLedLightColor(DigitalEventDetectorUI ui, string resourceName)
		{
			object s = ui.TryFindResource(resourceName);
			if (s != null)
			{
				LedLightColor = (Color)s;
			}
			else
			{
				LedLightColor = Color.FromArgb(255, 204, 235, 255);
			}
		}

		internal void LoadLed20Color(DigitalEventDetectorUI ui, string resourceName)
		{
			object s = ui.TryFindResource(resourceName);
			if (s != null)
			{
				Led20Color = (Color)s;
			}
			else
			{
				Led20Color = Color.FromArgb(255, 0, 63, 102);
			}
		}

		internal void LoadLed70Color(DigitalEventDetectorUI ui, string resourceName)
		{
			object s = ui.TryFindResource(resourceName);
			if (s != null)
			{
				Led70Color = (Color)s;
			}
			else
			{
				Led70Color = Color.FromArgb(255, 102, 196, 255);
			}
		}

		/// <summary>
		/// Updates only the field, without calling the detector or raising a notification, unlike
		/// the EventLabel setter.
		/// </summary>
		public void SetEventLabel(string s)
		{
			m_eventLabel = s;
		}

		public void SetDeadTimeValue(long settingsDeadTime)
		{
			// Same conversion as the constructor: microseconds times 10 gives ticks, for example
			// 2500 becomes 25,000 ticks, which is 2.5 ms; no notification is raised.
			m_deadTimeValue = new TimeSpan(settingsDeadTime*10);
		}
	}
}
