/*
 * Connects one data-acquisition instrument, its settings object and its device handle to a WPF
 * view. The constructor tests the device type and creates a matching configuration view model,
 * plus a digital-out view model when the device supports it. It then builds the display view
 * model, the multiwell layouts, the commands and the DAC range list. Most UI flags and
 * visibilities are computed on each read from DeviceID queries, with fixed defaults when there is
 * no data source. Events from child view models are forwarded to instrument methods. The MEA
 * layout set through SetMultiwellButtonPanelStates or InitializeMultiwellLayout must exist before
 * the audio lists, the feedback-tab check or the layout dialogs are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using NorneMex.Core.Instruments.Accessories.VisualAppearance;

using AlnoTra.SysaLio.DaqConfiguration;
using AlnoTra.SysaLio.DigitalOut;
using AlnoTra.SysaLio.RealtimeFeedback;
using Branelor.DeviceTools;
using JaldeVia;
using BranelorUserControls;
using BranelorUserControls.DisplayLayoutControl;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using BranelorDisplayControls;
using BranelorDisplayControls.DaqOverviewDisplay;
using BranelorDisplayControls.DaqDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using NorneMex.Core.Streams;
using Branelor.Tools;
using Media = System.Windows.Media;


namespace AlnoTra.SysaLio
{
	/// <summary>
	/// Implements IArraySpikeThresholds by returning the rising and falling threshold dictionaries
	/// held in the realtime feedback detection settings. This instance is passed to
	/// DaqDisplayViewModel, so the display draws its lines from the same dictionaries that the
	/// threshold handlers below edit.
	/// </summary>
	public class DataAcquisitionViewModel : WpfTools.MVVM.ViewModelBase, IArraySpikeThresholds
	{
		#region Defines

		/// <summary>
		/// 
		/// </summary>
		private const string DefaultDeviceImageFileName = "W4";

		#endregion


		#region ---------- Construction and basic Properties ----------------------


		#region Fields ....................................................

		/// <summary>
		/// the main instrument
		/// </summary>
		private readonly DataAcquisition m_dataAcquisition;

		/// <summary>
		/// the settings of the data acquisition instrument
		/// </summary>
		private readonly DataAcquisitionSettings m_dataAcquisitionSettings;

		/// <summary>
		/// the handle to the device that will record the data.
		/// </summary>
		private readonly DataSource m_dataSource;

		/// <summary>
		/// the current settings for the auxiliary channels
		/// </summary>
		private AuxiliaryChannelsSettings m_auxiliaryChannelsSettings;

		/// <summary>
		/// save the last mea layout in order to synchronize the channel states for W2100 
		/// </summary>
		private MeaLayout m_fastRepetitionCountingMeaLayout;

		/// <summary>
		/// 
		/// </summary>
		private decimal m_sampleRate;

		/// <summary>
		/// 
		/// </summary>
		private System.Windows.Input.ICommand _cmdDefineDisplayLayout;

		/// <summary>
		/// 
		/// </summary>
		private System.Windows.Input.ICommand _cmdShowHardwareSettingsDialog;

		/// <summary>
		/// 
		/// </summary>
		private System.Windows.Input.ICommand _cmdShowAnalogChannelsDialog;

		/// <summary>
		/// Reset all button states of the multiwell view to true.
		/// </summary>
		private System.Windows.Input.ICommand _cmdResetButtonPanel;

		/// <summary>
		/// opens the Dlg to load for a user defined gain and a number of Steps from user
		/// </summary>
		private System.Windows.Input.ICommand _cmdOpenGainDialog;

		/// <summary>
		/// this command applies the parameter whether or not to listen to the selected electrode
		/// </summary>
		private System.Windows.Input.ICommand _cmdActivateAudio;

		/// <summary>
		/// this command opens a window for setting the SCU analog out signal
		/// </summary>
		private System.Windows.Input.ICommand _cmdOpenScuAnalogOutDialog;

		/// <summary>
		/// OpenSetGe2100 Calibration WindowDialog
		/// </summary>
		private ICommand _cmdGe2100Calibration;

		/// <summary>
		/// 
		/// </summary>
		private DaqViewModel _daqViewModel;

		/// <summary>
		/// 
		/// </summary>
		private DaqOverviewDisplayViewModel _daqOverviewDisplayViewModel;

		/// <summary>
		/// 
		/// </summary>
		private DigitalOutViewModel _digitalOutViewModel;

		/// <summary>
		/// 
		/// </summary>
		private RealtimeFeedbackViewModel _realtimeFeedbackViewModel;

		/// <summary>
		/// 
		/// </summary>
		private BranelorUserControls.MultiwellLayoutViewModel _multiwellLayoutViewModel;

		/// <summary>
		/// 
		/// </summary>
		private BranelorUserControls.MultiwellLayoutViewModel _feedbackMultiwellLayoutViewModel;

		/// <summary>
		/// the setting values for the hardware range
		/// </summary>
		private List<W2100DacRangeInfo> _W2100DacRangeInfos;

		/// <summary>
		/// the setting values for the ADC range (of the signal that the SCU feeds out for an analog stimulator)
		/// </summary>
		private List<Me2100AdcRangeInfo> _AnalogOutAdcRangeInfos;

		/// <summary>
		/// true if at the moment a dialog is open and the standard MeaLayout was selected
		/// </summary>
		private bool _isStandardMeaLayoutSelected;

		/// <summary>
		/// 
		/// </summary>
		private DaqDisplayViewModel m_daqDisplayViewModel;

		/// <summary>
		/// 
		/// </summary>
		private bool _isDataAcquisitionRunning;

		/// <summary>
		/// speical display layout settings for single mea mode.
		/// </summary>
		private DisplayLayoutSettings _singleMeaDisplayLayout;

		/// <summary>
		/// 
		/// </summary>
		private ObservableCollection<decimal> _availableSampleRates;

		/// <summary>
		/// 
		/// </summary>
		private string m_filterSampleRateErrorMessage;

		/// <summary>
		/// 
		/// </summary>
		private bool _isDataAcquisitionConnected;

		/// <summary>
		/// 
		/// </summary>
		private int _selectedArrayIndex;

		/// <summary>
		/// 
		/// </summary>
		private double _volumeLeft;

		/// <summary>
		/// 
		/// </summary>
		private double _volumeRight;

		/// <summary>
		/// 
		/// </summary>
		private AudioChannelComboBoxPair _selectedLeftChannelItem;

		/// <summary>
		/// 
		/// </summary>
		private int _selectedLeftChannelIndex;

		/// <summary>
		/// 
		/// </summary>
		private AudioChannelComboBoxPair _seletectedRightChannelItem;

		/// <summary>
		/// 
		/// </summary>
		private int _selectedRightChannelIndex;

		/// <summary>
		/// 
		/// </summary>
		private bool _stereo;

		/// <summary>
		/// 
		/// </summary>
		private bool audioSettingActive;

		/// <summary>
		/// 
		/// </summary>
		private decimal _userDefinedGain;

		/// <summary>
		/// 
		/// </summary>
		private W2100DacRangeInfo _selectedDacRangeInfo;

		/// <summary>
		/// 
		/// </summary>
		private Me2100AdcRangeInfo _selectedAdcRangeInfo;

		/// <summary>
		/// 
		/// </summary>
		private bool _isStimulatorRunning;

		/// <summary>
		/// Backs Ge2100OffsetCorrectionEnabled. OnCmdGe2100Calibration sets it true once a
		/// calibration file has been applied, and DisableGe2100OffsetCorrection clears it.
		/// </summary>
		private bool _isGe2100OffsetCorrectionEnabled;
		/// <summary>
		/// Backs Ge2100OffsetCorrection. Each write through the property is also sent to the
		/// instrument.
		/// </summary>
		private bool _ge2100OffsetCorrection;

		/// <summary>
		/// 
		/// </summary>
		private ObservableCollection<AudioChannelComboBoxPair> _channelsLeftList;

		/// <summary>
		/// 
		/// </summary>
		private ObservableCollection<AudioChannelComboBoxPair> _channelsRightList;

		#endregion


		#region Commands ...................................................


		/// <summary>
		/// Select Display Layout
		/// </summary>
		public System.Windows.Input.ICommand CmdDefineDisplayLayout { get { return _cmdDefineDisplayLayout; } set { _cmdDefineDisplayLayout = value; } }

		/// <summary>
		/// The command that is used to open the dialog for the hardware settings
		/// </summary>
		public System.Windows.Input.ICommand CmdShowHardwareSettingsDialog { get { return _cmdShowHardwareSettingsDialog; } set { _cmdShowHardwareSettingsDialog = value; } }

		/// <summary>
		/// The command that is used to open the dialog for analog channels 
		/// </summary>
		public System.Windows.Input.ICommand CmdShowAnalogChannelsDialog { get { return _cmdShowAnalogChannelsDialog; } set { _cmdShowAnalogChannelsDialog = value; } }

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Input.ICommand CmdResetButtonPanel { get { return _cmdResetButtonPanel; } set { _cmdResetButtonPanel = value; } }

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Input.ICommand CmdOpenGainDialog { get { return _cmdOpenGainDialog; } set { _cmdOpenGainDialog = value; } }

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Input.ICommand CmdActivateAudio { get { return _cmdActivateAudio; } set { _cmdActivateAudio = value; } }

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Input.ICommand CmdOpenScuAnalogOutDialog { get { return _cmdOpenScuAnalogOutDialog; } set { _cmdOpenScuAnalogOutDialog = value; } }

		/// <summary>
		/// 
		/// </summary>
		public ICommand CmdGe2100Calibration { get { return _cmdGe2100Calibration; } set { _cmdGe2100Calibration = value; } }

		#endregion

		/// <summary>
		/// 
		/// </summary>
		public bool IsGrapheneTest
		{
			// The null-conditional returns false when the parameterless constructor left
			// m_dataAcquisition unset.
			get { return m_dataAcquisition?.IsGrapheneTest ?? false; }
		}

		/// <summary>
		/// The view model of the current ConfigurationControl
		/// </summary>
		public DaqViewModel DaqViewModel
		{
			get { return _daqViewModel; }
			set { _daqViewModel = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public DaqOverviewDisplayViewModel DaqOverviewDisplayViewModel
		{
			get { return _daqOverviewDisplayViewModel; }
			set { _daqOverviewDisplayViewModel = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public DigitalOutViewModel DigitalOutViewModel
		{
			get { return _digitalOutViewModel; }
			set { _digitalOutViewModel = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public RealtimeFeedbackViewModel RealtimeFeedbackViewModel
		{
			get { return _realtimeFeedbackViewModel; }
			set { _realtimeFeedbackViewModel = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDataAcquisitionRunning
		{
			get { return _isDataAcquisitionRunning; }
			set
			{
				// The field is stored first so CanCmdGe2100Calibration, which reads it, sees the
				// new state. The value is then copied to the configuration view model
				// unconditionally, and to the feedback and display view models only when they
				// exist, before the change is announced.
				_isDataAcquisitionRunning = value;

				DaqViewModel.IsDataAcquisitionRunning = value;
				if (RealtimeFeedbackViewModel != null) RealtimeFeedbackViewModel.IsDataAcquisitionRunning = value;

				if ((m_daqDisplayViewModel != null))
					m_daqDisplayViewModel.IsDataAcquisitionRunning = value;

				OnChanged("IsDataAcquisitionRunning");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDataAcquisitionConnected
		{
			get { return _isDataAcquisitionConnected; }
			set
			{
				// DigitalOutViewModel exists only when the constructor found digital outputs, and
				// RealtimeFeedbackViewModel only after InitializeRealtimeFeedbackViewModel, so
				// both are guarded. DaqViewModel gets the value without a guard.
				_isDataAcquisitionConnected = value;

				DaqViewModel.IsDataAcquisitionConnected = value;
				if (DigitalOutViewModel != null) DigitalOutViewModel.IsDataAcquisitionConnected = value;
				if (RealtimeFeedbackViewModel != null) RealtimeFeedbackViewModel.IsDataAcquisitionConnected = value;
				OnChanged("IsDataAcquisitionConnected");
			}
		}

		/// <summary>
		/// The name, the ID for the mea layout
		/// </summary>
		public string MeaLayoutTitle
		{
			// Has no backing field here: reads and writes go straight to the configuration view
			// model, and no change notification is raised from this class.
			get { return DaqViewModel.MeaLayoutTitle; }
			set { DaqViewModel.MeaLayoutTitle = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public BranelorUserControls.MultiwellLayoutViewModel MultiwellLayoutViewModel
		{
			get { return _multiwellLayoutViewModel; }
			private set { _multiwellLayoutViewModel = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public BranelorUserControls.MultiwellLayoutViewModel FeedbackMultiwellLayoutViewModel
		{
			get { return _feedbackMultiwellLayoutViewModel; }
			private set { _feedbackMultiwellLayoutViewModel = value; }
		}
		/// <summary>
		/// The name of the device.
		/// </summary>
		public string DacqDeviceName
		{
			// Without a data source a fixed placeholder text is shown. The setter discards values,
			// so a two-way binding cannot change the name.
			get { return (m_dataSource == null) ? "test data acquisition name" : m_dataSource.DeviceID.DeviceName; }
			set { }
		}

		/// <summary>
		/// 
		/// </summary>
		public string UserDefinedInstrumentName
		{
			// Falls back to the device name only when the stored name is null. An empty string
			// from the settings is kept and shown as empty.
			get { return _userDefinedInstrumentName ?? DacqDeviceName; }
			set { _userDefinedInstrumentName = value; OnChanged("UserDefinedInstrumentName"); }
		}
		private string _userDefinedInstrumentName;

		/// <summary>
		/// The name of the current headstage. May be an empty string eg. for the W5
		/// </summary>
		public string Headstage
		{
			// Returns "X" as a placeholder without a data source; otherwise the name comes from
			// the device ID.
			get { return (m_dataSource == null) ? "X" : m_dataSource.DeviceID.GetHeadstageName(); }
			set { }
		}

		/// <summary>
		/// 
		/// </summary>
		public int SelectedArrayIndex
		{
			get { return _selectedArrayIndex; }
			set
			{
				// Stores the index and applies it with fromArraySelector false, so the MEA
				// configuration view model is updated too. Unlike ArrayIndex, no change
				// notification is raised for SelectedArrayIndex.
				_selectedArrayIndex = value;
				ApplySelectedArrayIndexChange(false);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void ApplySelectedArrayIndexChange(bool fromArraySelector)
		{
			// When the change came from the array selector, that view model already holds the
			// index. Writing it back is skipped so the two view models do not keep setting each
			// other.
			if (!fromArraySelector)
			{
				if (DaqViewModel is MeaConfigCtrlViewModel viewModel)
				{
					viewModel.SelectedArrayIndex = _selectedArrayIndex;
				}
			}

			// Devices without realtime feedback stop here, so neither the detection settings nor
			// the threshold display are touched for them.
			if (!m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()) return;

			// SelectedArray is written only when a per-array parameter entry exists for the index.
			// For example, with 4 entries and index 4 it keeps its old value, but the display
			// refresh below still runs.
			if (m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RealtimeFeedbackDetectionParametersPerArray.Count > _selectedArrayIndex)
			{
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.SelectedArray = _selectedArrayIndex;
			}

			// The thresholds are copied to the overview here and once more inside
			// ApplySelectedArrayIndex.
			m_daqDisplayViewModel.CopySpikeThresholdsToOverview();

			ApplySelectedArrayIndex();
		}

		/// <summary>
		/// 
		/// </summary>
		public void RefreshFeedbackGui()
		{
			// Lets the feedback view model react to its apply-to-all setting first, then redraws
			// thresholds for the current array. Both calls are null-tolerant for the feedback view
			// model.
			_realtimeFeedbackViewModel?.ContentApplyAbsoluteThresholdToAllButtonChanged();

			ApplySelectedArrayIndex();
		}

		/// <summary>
		/// 
		/// </summary>
		private void ApplySelectedArrayIndex()
		{
			// Refreshes the feedback panel, raises change notifications for both threshold names,
			// copies thresholds to the overview, and then reports the detection slope to the
			// display.
			RealtimeFeedbackViewModel?.RefreshGui();

			OnChanged("RisingThresholdValue");
			OnChanged("FallingThresholdValue");

			m_daqDisplayViewModel.CopySpikeThresholdsToOverview();
			// The slope is converted into two flags. For example, Slope == Falling gives
			// rising=false and falling=true. Both threshold dictionaries are passed whatever the
			// slope is.
			m_daqDisplayViewModel.ThresholdDetectionStatusChanged(
				true,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Slope == EnSlope.Rising,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Slope == EnSlope.Falling,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue);
		}

		/// <summary>
		/// 
		/// </summary>
		private void OnSelectedArrayIndexEvent()
		{
			// Same work as ApplySelectedArrayIndex without RefreshGui. It handles
			// EvtUpdateThreshold, which the feedback view model raises itself, so that view model
			// is not asked to refresh again.
			OnChanged("RisingThresholdValue");
			OnChanged("FallingThresholdValue");

			m_daqDisplayViewModel.CopySpikeThresholdsToOverview();
			m_daqDisplayViewModel.ThresholdDetectionStatusChanged(
				true,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Slope == EnSlope.Rising,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Slope == EnSlope.Falling,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue,
				m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue);
		}

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Media.ImageSource DacqDeviceImage
		{
			get
			{
				// The base name comes from the device ID, or is the default when there is no data
				// source. ".png" is appended, and the file is resolved inside the application's
				// pack resource image folder; "MC_Card.png" is passed as the call's third
				// argument.
				string ImageName = (m_dataSource != null) ? m_dataSource.DeviceID.GetImageFileNameWithoutExtension() : DefaultDeviceImageFileName;
				ImageName = ImageName + ".png";
				return WpfTools.BitmapResourceTools.GetImageSourceFromUriString("pack://application:,,,/AlnoTra;component/SysaLio/Resources/Images/", ImageName, "MC_Card.png");
			}
			set { }
		}

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Visibility MeaPanelVisibility
		{
			get
			{
				// Without a data source the panel is shown. Otherwise it is visible only for
				// MEA-layout and Peltavik devices.
				if (m_dataSource == null) return Visibility.Visible;
				if (m_dataSource.DeviceID.IsMeaLayoutDevice()) return Visibility.Visible;
				if (m_dataSource.DeviceID.IsPeltavikDevice()) return Visibility.Visible;
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Visibility AnalogChannelsButtonVisibility
		{
			get
			{
				if (m_dataSource == null) return Visibility.Visible;

				// Visible for MEA-layout, W2100, SCU and Peltavik devices, and when there is no
				// data source; collapsed for every other device.
				bool isMa128 = m_dataSource.DeviceID.IsMeaLayoutDevice();
				if (isMa128 || m_dataSource.DeviceID.IsW2100Device() || m_dataSource.DeviceID.IsScuDevice()) return Visibility.Visible;
				if (m_dataSource.DeviceID.IsPeltavikDevice()) return Visibility.Visible;
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Items which go into the hardware dacq ComboBox
		/// </summary>
		public List<W2100DacRangeInfo> W2100DacRangeInfos
		{
			get { return _W2100DacRangeInfos; }
			set { _W2100DacRangeInfos = value; }
		}

		/// <summary>
		/// Items which go into the hardware dacq ComboBox
		/// </summary>
		public List<Me2100AdcRangeInfo> AnalogOutAdcRangeInfos
		{
			get { return _AnalogOutAdcRangeInfos; }
			set { _AnalogOutAdcRangeInfos = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public W2100DacRangeInfo SelectedDacRangeInfo
		{
			get { return _selectedDacRangeInfo; }
			set
			{
				_selectedDacRangeInfo = value;
				// Non-beta-screen SCU devices receive the range through the SCU call; every other
				// device goes through the W2100 call. The info's DacRange is cast to
				// DataSource.EnAnalogOutDacRange. Assigning this property writes the hardware,
				// whereas SetW2100DacRange below changes only the field.
				if (m_dataSource != null && m_dataSource.DeviceID.IsScuDevice() && !m_dataSource.DeviceID.IsBetaScreenDevice())
				{

					m_dataSource.SetScuDacRange((DataSource.EnAnalogOutDacRange)value.DacRange);
				}
				else
				{
					// The null-conditional means that without a data source only the field is
					// updated.
					m_dataSource?.SetW2100DacRange((DataSource.EnAnalogOutDacRange)value.DacRange);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Me2100AdcRangeInfo SelectedAdcRangeInfo
		{
			get { return _selectedAdcRangeInfo; }
			set
			{
				_selectedAdcRangeInfo = value;
				// The ADC range is sent to the hardware only for non-beta-screen SCU devices. For
				// any other device the selection is just stored.
				if (m_dataSource != null && m_dataSource.DeviceID.IsScuDevice() && !m_dataSource.DeviceID.IsBetaScreenDevice())
					m_dataSource.SetScuAnalogOutAdcRange((DataSource.EnAnalogOutAdcRange)value.AdcRange);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsW2100AnalogOutDevice
		{
			get
			{
				// True only for a W2100 device whose receiver reports analog out. It is false
				// without a data source.
				if (m_dataSource != null)
				{
					if (m_dataSource.DeviceID.IsW2100Device())
					{
						return m_dataSource.DeviceID.IsW2100ReceiverAnalogOut();
					}

					return false;
				}
				return false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsScuAnalogOutDevice
		{
			get
			{
				if (m_dataSource != null)
				{
					// True only for a non-beta-screen SCU device that reports an analog out. It is
					// false for every other device and without a data source.
					if (m_dataSource.DeviceID.IsScuDevice() && !m_dataSource.DeviceID.IsBetaScreenDevice())
					{
						return m_dataSource.HasScuAnalogOut();
					}

					return false;
				}
				return false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsScuAnalogOutEnabled
		{
			get
			{
				if (m_dataSource != null)
				{
					if (m_dataSource.DeviceID.IsScuDevice() && !m_dataSource.DeviceID.IsBetaScreenDevice())
					{
						// The getter asks the device on each read, so it reflects the hardware
						// state rather than a cached value.
						return m_dataSource.IsScuAnalogOutEnabled();
					}

					return false;
				}
				return false;
			}
			set
			{
				// The setter raises no change notification. Callers refresh the binding through
				// UpdateScuAnalogOutEnabled.
				m_dataSource?.SetScuAnalogOutEnabled(value);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Visibility Ci4600VDIPanelVisibility
		{
			get
			{
				// Visible for CI4600 VDI devices, and when there is no data source.
				if (m_dataSource == null) return Visibility.Visible;
				if (m_dataSource.DeviceID.IsCi4600VDIDevice()) return Visibility.Visible;
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsWirelessHeadstageConnected
		{
			get
			{
				// Reading this property also writes IsHeadstageSelected on the display view model.
				// For W2100 it uses "at least one headstage selected", for WPA and Me2100 the
				// connection state. MEA and CI4600 configurations report true without touching the
				// display. Any other view model, including null, gives false.
				if (this.DaqViewModel is W2100ConfigCtrlViewModel w2100Vm)
				{
					m_daqDisplayViewModel.IsHeadstageSelected = w2100Vm.IsAtleastOneHeadstageSelected;
					return w2100Vm.IsWirelessHeadstageConnected;
				}
				else if (this.DaqViewModel is WpaConfigCtrlViewModel wpaVm)
				{
					m_daqDisplayViewModel.IsHeadstageSelected = wpaVm.IsWirelessHeadstageConnected;
					return wpaVm.IsWirelessHeadstageConnected;

				}
				else if (this.DaqViewModel is MeaConfigCtrlViewModel meaVm)
				{
					// MEA configurations have no wireless headstage, so they count as connected.
					return true;
				}
				else if (this.DaqViewModel is Ci4600VDIConfigCtrlViewModel Ci4600Vd)
				{
					return true;

				}
				else if (this.DaqViewModel is Me2100ConfigCtrlViewModel me2100Vm)
				{
                    // The Me2100 connection state is used both for the display flag and as the
                    // result.
                    m_daqDisplayViewModel.IsHeadstageSelected = me2100Vm.IsMe2100HeadstageConnected;
                    return me2100Vm.IsMe2100HeadstageConnected;
				}
				return false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsMe2100HeadstageConnected
		{
			get
			{
				// Every configuration other than Me2100 reports true, so only Me2100 can show a
				// disconnected headstage here.
				return (this.DaqViewModel is Me2100ConfigCtrlViewModel me2100ConfigCtrlVm) ? me2100ConfigCtrlVm.IsMe2100HeadstageConnected : true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Visibility WpaPanelVisibility
		{
			get
			{
				if (m_dataSource == null) return Visibility.Visible;
				if (m_dataSource.DeviceID.IsWirelessDevice()) return Visibility.Visible;
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsMe2100PanelVisible
		{
			get
			{
				// The Me2100 panel follows the SCU device check. It is shown without a data
				// source.
				return (m_dataSource is null) ? true : m_dataSource.DeviceID.IsScuDevice();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Visibility W2100PanelVisibility
		{
			get
			{
				if (m_dataSource == null) return Visibility.Visible;
				if (m_dataSource.DeviceID.IsW2100Device()) return Visibility.Visible;
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public System.Windows.Visibility WpaOrW2100OrMea21Visibility
		{
			get
			{
				// Unlike the other visibilities, this one is collapsed when there is no data
				// source.
				if (m_dataSource == null) return Visibility.Collapsed;
				if (m_dataSource.DeviceID.IsWirelessDevice()
					|| m_dataSource.DeviceID.IsW2100Device()
					|| m_dataSource.DeviceID.IsMea21_256Device()
					|| m_dataSource.DeviceID.IsMea21Device()
					|| m_dataSource.DeviceID.IsMea21LiteDevice()
					|| m_dataSource.DeviceID.IsPeltavikDevice())
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDigitalOutBitSelectionTabVisible
		{
			get
			{
				// False without a data source. Otherwise true for MEA21, MEA21 Lite, W2100,
				// MEA21-256, SCU and Peltavik devices.
				if (m_dataSource == null) return false;
				return (m_dataSource.DeviceID.IsMea21Device()
					|| m_dataSource.DeviceID.IsMea21LiteDevice()
					|| m_dataSource.DeviceID.IsW2100Device()
					|| m_dataSource.DeviceID.IsMea21_256Device()
					|| m_dataSource.DeviceID.IsScuDevice()
					|| m_dataSource.DeviceID.IsPeltavikDevice());
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDigitalOutGeneratorTabVisible
		{
			get
			{
				// Decided by the static DigitalOutSettings check on the product ID. The
				// constructor uses the DeviceID.IsDigOutAvailable method instead when deciding
				// whether to create the digital-out view model.
				return (m_dataSource != null) && (DigitalOutSettings.IsDigOutAvailable(m_dataSource.DeviceID.ProductID));
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsRealtimeFeedbackTabVisible
		{
			get
			{
                // m_dataSource is dereferenced without a null test here. For MEA21 and MEA21-256
                // devices the layout field must already be set by SetMultiwellButtonPanelStates or
                // InitializeMultiwellLayout. UpdateIsRealtimeFeedbackTabVisible re-raises this
                // property after such changes.
                if (!m_dataSource.DeviceID.IsRealtimeFeedbackAvailable())
                {
                    return false;
                }

                // always one array for MEA2_256 and MEA2_60
                if (m_dataSource.DeviceID.IsMea21Device())
                {
                    // For example, a layout with 4 arrays hides the tab on these devices, even
                    // though realtime feedback is available.
                    return m_fastRepetitionCountingMeaLayout.GetNumberOfArrays() == 1;
                }
                else if (m_dataSource.DeviceID.IsMea21_256Device())
                {
                    return m_fastRepetitionCountingMeaLayout.GetNumberOfArrays() == 1;
                }

                // Any other feedback-capable device shows the tab only if it is an
                // Me2100/MEA2100-Lp or W2100 device.
                return m_dataSource.DeviceID.IsMe2100OrMea2100LpDevice() || m_dataSource.DeviceID.IsW2100Device();
            }
		}

		/// <summary>
		/// 
		/// </summary>
		public string FilterSampleRateErrorMessage
		{
			get { return m_filterSampleRateErrorMessage; }
			set
			{
				// Set from SetFilterSampleRateErrorMessage, which also runs inside the SampleRate
				// getter, so reading the rate can change this text.
				m_filterSampleRateErrorMessage = value;
				OnChanged("FilterSampleRateErrorMessage");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void InitEmptyHeadstageItems()
		{
			(this.DaqViewModel as WpaConfigCtrlViewModel)?.InitEmptyHeadstageItems();
		}

		/// <summary>
		/// Items which go into the sample rate ComboBox
		/// </summary>
		public ObservableCollection<decimal> AvailableSampleRates
		{
			get
			{
				// Created empty in InitializeRibbonAndViewModels. InitSampleRates clears and
				// refills this same instance, so existing bindings keep working.
				return _availableSampleRates;
			}
			private set
			{
				_availableSampleRates = value;
				OnChanged("AvailableSampleRates");
			}
		}

		/// <summary>
		/// The current sample rate
		/// </summary>
		public decimal SampleRate
		{
			get
			{
				// Without a data source a fixed placeholder rate is returned.
				if (m_dataSource == null) return 1234;
				decimal value = m_dataSource.GetSampleRate();

				// The device rate is returned only if it is one of the offered rates, and the
				// aliasing message is refreshed for it.
				if (_availableSampleRates.Contains(value))
				{
					SetFilterSampleRateErrorMessage(value);
					return value;  // (2, 3, 4, 5, 6, 8, 10, 12 kHz)
				}

				// Otherwise the first offered rate is shown and checked, while the device keeps
				// its own rate. For example, a device at 25000 with offers {10000, 20000} displays
				// 10000. With an empty list the getter returns 10000 and leaves the message
				// unchanged.
				if (_availableSampleRates.Any())
				{
					SetFilterSampleRateErrorMessage(_availableSampleRates.First());
					return _availableSampleRates.First();
				}

				return 10000;
			}
			set
			{
				// The comparison is against m_sampleRate, the last value set through this setter,
				// not against the device's current rate. Setting the same value twice therefore
				// sends nothing the second time. On a change, the hardware is written first and
				// then the instrument updates its own rate state.
				if (m_sampleRate != value)
				{
					m_sampleRate = value;
					SetSampleRateInHardware(value);
					m_dataAcquisition.UpdateSampleRate();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rate"></param>
		private void SetSampleRateInHardware(decimal rate)
		{
			// Writes the rate to the device and then recomputes the aliasing warning for it.
			// Raising SampleRate afterwards makes the binding call the getter again, which checks
			// the device rate against the offered list.
			m_dataSource.SetSampleRate(rate, true);

			SetFilterSampleRateErrorMessage(rate);

			// CI4600 VDI devices reload their DSP high-pass values after each rate change and
			// rebuild the list in the configuration view model.
			if (m_dataSource.DeviceID.IsCi4600VDIDevice())
			{
				UpdateCi4600HighPassValues();
			}

			OnChanged("SampleRate");
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsStandardMeaLayoutSelected
		{
			// InitializeRibbonAndViewModels sets this to true. Here it is only stored, with no
			// change notification.
			get { return _isStandardMeaLayoutSelected; }
			set { _isStandardMeaLayoutSelected = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public DaqDisplayViewModel DaqDisplayViewModel
		{
			get { return m_daqDisplayViewModel; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsSoundExpanderVisible
		{
			get
			{
				// Returns false without a data source. MEA21, MEA21 Lite, W2100, MEA21-256 and
				// USB-ME devices show the expander only when the headstage index or virtual device
				// is 0.
				if (m_dataSource == null) return false;

				if (m_dataSource.DeviceID.IsMea21Device() || m_dataSource.DeviceID.IsMea21LiteDevice() ||
					m_dataSource.DeviceID.IsW2100Device())
					return m_dataSource.DeviceID.GetHeadstageIndexOrVirtualDevice() == 0;

				if (m_dataSource.DeviceID.IsMea21_256Device() || m_dataSource.DeviceID.IsUsbMeDevice())
					return m_dataSource.DeviceID.GetHeadstageIndexOrVirtualDevice() == 0;

				// SCU devices whose serial does not end in "-B" show it. In stimulator
				// multi-instance mode this requires the selected Me2100 headstage to sit on
				// connector index 0; a null selection hides it. Every other device gets false.
				if (m_dataSource.DeviceID.IsScuDevice() && !m_dataSource.DeviceID.SerialNumber.EndsWith("-B"))
				{
					if (m_dataAcquisition.IsScuStimulatorMultiInstanceMode)
					{
						Me2100ConfigCtrlViewModel vm = this.DaqViewModel as Me2100ConfigCtrlViewModel;
						return vm.SelectedMe2100Headstage != null && vm.SelectedMe2100Headstage.HeadstageConnectorIndex == 0;
					}

					return true;
				}

				return false;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsW2100AudioHeadstageSelectionVisible
		{
			get
			{
				if (m_dataSource == null)
				{
					return false;
				}
				else if (m_dataSource.DeviceID.IsW2100Device())
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsMonoStereoSelectionVisible
		{
			get
			{
				// W2100 devices have no mono/stereo choice. All others follow
				// IsSoundExpanderVisible.
				if (m_dataSource == null) return false;
				if (m_dataSource.DeviceID.IsW2100Device()) return false;

				return IsSoundExpanderVisible;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ObservableCollection<AudioChannelComboBoxPair> ChannelsLeftList
		{
			get { return _channelsLeftList; }
			set { _channelsLeftList = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public ObservableCollection<AudioChannelComboBoxPair> ChannelsRightList
		{
			get { return _channelsRightList; }
			set { _channelsRightList = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public int SelectedLeftChannelIndex
		{
			get { return _selectedLeftChannelIndex; }
			set
			{
				// The new index is sent to the audio hardware at once through
				// OnAudioChannelChanged, before the change is announced. The right-index setter
				// works the same way.
				_selectedLeftChannelIndex = value;
				OnAudioChannelChanged();
				OnChanged("SelectedLeftChannelIndex");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int SelectedRightChannelIndex
		{
			get { return _selectedRightChannelIndex; }
			set
			{
				_selectedRightChannelIndex = value;
				OnAudioChannelChanged();
				OnChanged("SelectedRightChannelIndex");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public double VolumeLeft
		{
			get { return _volumeLeft; }
			set
			{
				// A volume change resends the whole audio configuration, including the channel
				// selection, through OnVolumeChanged.
				_volumeLeft = value;
				OnVolumeChanged();
				OnChanged("VolumeLeft");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public double VolumeRight
		{
			get { return _volumeRight; }
			set
			{
				_volumeRight = value;
				OnVolumeChanged();
				OnChanged("VolumeRight");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public AudioChannelComboBoxPair SelectedLeftChannelItem
		{
			get { return _selectedLeftChannelItem; }
			set
			{
				// The item setters only store and notify; nothing is sent to the hardware.
				// OnCmdActivateAudio is the only method here that reads the left item.
				_selectedLeftChannelItem = value;
				OnChanged("SelectedLeftChannelItem");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public AudioChannelComboBoxPair SelectedRightChannelItem
		{
			get { return _seletectedRightChannelItem; }
			set
			{
				_seletectedRightChannelItem = value;
				OnChanged("SelectedRightChannelItem");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool Stereo
		{
			get
			{
				// Reports mono without a data source and for W2100 devices, whatever _stereo
				// holds. OnAudioChannelChanged therefore uses the left selection for both sides on
				// those devices.
				if (m_dataSource == null) return false;
				if (m_dataSource.DeviceID.IsW2100Device()) return false;
				return _stereo;
			}
			set
			{
				_stereo = value;
				OnAudioChannelChanged();
				OnChanged("Stereo");
				OnChanged("LeftChannelContent");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string LeftChannelContent
		{
			// Both label texts read the field directly, not the Stereo getter.
			get { return _stereo ? "Left Channel" : "Channel"; }
		}

		/// <summary>
		/// 
		/// </summary>
		public string LeftChannelSourceContent
		{
			get { return _stereo ? "Left Source" : "Source"; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool AudioSettingActive
		{
			// OnCmdActivateAudio and the W2100 path of OnAudioChannelChanged set this to true.
			get { return audioSettingActive; }
			set
			{
				audioSettingActive = value;
				OnChanged("AudioSettingActive");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public decimal UserDefinedGain
		{
			// Filled from the gain dialog in OnCmdOpenGainDialog. It is stored and announced only;
			// the instrument computes the step factor separately.
			get { return _userDefinedGain; }
			set
			{
				_userDefinedGain = value;
				OnChanged("UserDefinedGain");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsUserDefinedGainDevice
		{
			// False without a data source. Otherwise the device ID decides whether a user-defined
			// gain is offered.
			get { return (m_dataSource != null) && m_dataSource.DeviceID.IsDeviceWithUserDefinedGain(); }
		}
		#endregion

		#region --- construction, destruction ---

		/// <summary>
		/// 
		/// </summary>
		public DataAcquisitionViewModel()
		{

		}



		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="dataAcquisition"></param>
		/// <param name="dataAcquisitionSettings"></param>
		/// <param name="dataSource"></param>
		public DataAcquisitionViewModel(DataAcquisition dataAcquisition, DataAcquisitionSettings dataAcquisitionSettings, DataSource dataSource)
		{
			m_dataAcquisition = dataAcquisition;
			m_dataAcquisitionSettings = dataAcquisitionSettings;

            // Missing sub-settings are created inside the caller's settings object. Later code,
            // such as the threshold handlers and CreateAndInitializeDigitalOutViewModel, then
            // dereferences them without checks.
            if (dataAcquisitionSettings.RealtimeFeedbackSettings == null) dataAcquisitionSettings.RealtimeFeedbackSettings = new RealtimeFeedbackSettings();
			if (dataAcquisitionSettings.DigitalOutSettings == null) dataAcquisitionSettings.DigitalOutSettings = new DigitalOutSettings();

			// Goes through the property, so a null name falls back to the device name when read.
			UserDefinedInstrumentName = dataAcquisitionSettings.UserDefinedName;

			this.m_dataSource = dataSource;

			// dataSource must be non-null: its DeviceID is read here and used for every branch
			// below.
			DeviceID deviceID = m_dataSource.DeviceID;

			// Device checks are made in this order: W2100 first, then other wireless, MEA layout,
			// CI4600, SCU and PELTAVIK. A device matching none of them leaves DaqViewModel null, and
			// setters that dereference it will throw.
			if (deviceID.IsW2100Device())
			{
				// W2100 devices also get an overview display view model. Their handlers cover
				// headstage connection, channel selection, headstage selection and MEA selection.
				DaqViewModel = new W2100ConfigCtrlViewModel(m_dataSource, dataAcquisition, dataAcquisitionSettings, null);
				DaqOverviewDisplayViewModel = new DaqOverviewDisplayViewModel();
				((W2100ConfigCtrlViewModel)DaqViewModel).EvtWirelessHeadstageConnectionChanged += OnW2100HeadstageConnectionChanged;
				((W2100ConfigCtrlViewModel)DaqViewModel).EvtWirelessChannelSelectionChanged += EvtWirelessChannelSelectionChangedHandler;
				((W2100ConfigCtrlViewModel)DaqViewModel).EvtWirelessSelectedSelectedSelectionChanged += EvtWirelessSelectedSelectedSelectionChangedHandler;
				DaqViewModel.IsW2100MultiwellMode = dataAcquisition.IsW2100MultiWellMode;
				((W2100ConfigCtrlViewModel)DaqViewModel).EvtSelectedMeaChanged += EvtSelectedMeaChangedHandler;
			}
			else if (deviceID.IsWirelessDevice())
			{
				// WPA devices get no overview display and no MEA-selection handler, so their
				// single-MEA display layout is not reset on MEA changes.
				DaqViewModel = new WpaConfigCtrlViewModel(m_dataSource, dataAcquisition, dataAcquisitionSettings, null);
				((WpaConfigCtrlViewModel)DaqViewModel).EvtWirelessHeadstageConnectionChanged += OnW2100HeadstageConnectionChanged;
				((WpaConfigCtrlViewModel)DaqViewModel).EvtWirelessChannelSelectionChanged += EvtWirelessChannelSelectionChangedHandler;
			}
			else if (deviceID.IsMeaLayoutDevice())
			{
				DaqViewModel = new MeaConfigCtrlViewModel(m_dataSource, dataAcquisition, dataAcquisitionSettings, null);
				((MeaConfigCtrlViewModel)DaqViewModel).EvtSelectedMeaChanged += EvtSelectedMeaChangedHandler;
			}
			else if (deviceID.IsCi4600VDIDevice())
			{
				// CI4600 VDI subscribes to no events; it receives the debug-mode flag from the
				// global environment.
				DaqViewModel = new Ci4600VDIConfigCtrlViewModel(m_dataSource, dataAcquisition, dataAcquisitionSettings, null, dataAcquisition.GlobalEnvironment.DebugMode);
			}
			else if (m_dataSource.DeviceID.IsScuDevice())
			{
				// SCU devices use the Me2100 configuration with an overview display. The
				// reference-electrode events are forwarded unchanged to the instrument.
				DaqViewModel = new Me2100ConfigCtrlViewModel(m_dataSource, dataAcquisition, dataAcquisitionSettings, null);
				DaqOverviewDisplayViewModel = new DaqOverviewDisplayViewModel();
				((Me2100ConfigCtrlViewModel)DaqViewModel).EvtMe2100HeadstageConnectionChanged += OnMe2100HeadstageConnectionChanged;
				((Me2100ConfigCtrlViewModel)DaqViewModel).EvtReferenceElectrodeSwitchPositionChanged += OnReferenceElectrodeSwitchPositionChanged;
				((Me2100ConfigCtrlViewModel)DaqViewModel).EvtMe2100ReferenceElectrodeModeChanged += OnMe2100ReferenceElectrodeModeChanged;
				// The Me2100 multiwell mode is taken from the instrument's W2100 multiwell flag.
				DaqViewModel.IsMe2100MultiwellMode = dataAcquisition.IsW2100MultiWellMode;
				((Me2100ConfigCtrlViewModel)DaqViewModel).EvtSelectedMeaChanged += EvtSelectedMeaChangedHandler;
			}
			else if (deviceID.IsPeltavikDevice())
			{
				// Peltavik devices share the MEA configuration view model and its MEA-selection
				// handler.
				DaqViewModel = new MeaConfigCtrlViewModel(m_dataSource, dataAcquisition, dataAcquisitionSettings, null);
				((MeaConfigCtrlViewModel)DaqViewModel).EvtSelectedMeaChanged += EvtSelectedMeaChangedHandler;
			}

			// The digital-out view model is created before the ribbon and display setup, so the
			// IsDataAcquisitionConnected setter can pass it the value when it exists.
			if (deviceID.IsDigOutAvailable())
			{
				CreateAndInitializeDigitalOutViewModel();
			}

			// Runs last and creates m_daqDisplayViewModel. Handlers that use it, such as the W2100
			// headstage-selection handler, depend on this having completed. The feedback layout
			// list must be null or hold at least one element, because element 0 is read.
			InitializeRibbonAndViewModels(dataAcquisitionSettings.MultiwellLayoutSettings, dataAcquisitionSettings.GetRtFeedbackLayoutSettings(), dataAcquisitionSettings.DaqDisplaySettings);
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dadvm"></param>
        public void SetDaqOverviewDisplayViewModel(DaqOverviewDisplayViewModel dadvm)
        {
            // Unlike the plain property setter, this replaces the overview and raises a change
            // notification, so the view rebinds to the new instance.
            DaqOverviewDisplayViewModel = dadvm;
            OnChanged("DaqOverviewDisplayViewModel");

        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="hsIndex"></param>
		/// <param name="me2100ReferenceElectrodeSwitchPosition"></param>
		/// <param name="me2100ReferenceElectrodeMode"></param>
		/// <param name="selectAsReference"></param>
		private void OnReferenceElectrodeSwitchPositionChanged(int hsIndex, EnMe2100ReferenceElectrodeSwitchPosition me2100ReferenceElectrodeSwitchPosition, EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode, bool selectAsReference)
		{
			// Both reference-electrode handlers pass their arguments to the instrument unchanged.
			this.m_dataAcquisition.ReferenceElectrodeSwitchPositionChanged(hsIndex, me2100ReferenceElectrodeSwitchPosition, me2100ReferenceElectrodeMode, selectAsReference);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="hsIndex"></param>
		/// <param name="hsConnectorIndex"></param>
		/// <param name="me2100ReferenceElectrodeSwitchPosition"></param>
		/// <param name="me2100ReferenceElectrodeMode"></param>
		private void OnMe2100ReferenceElectrodeModeChanged(int hsIndex, int hsConnectorIndex, EnMe2100ReferenceElectrodeSwitchPosition me2100ReferenceElectrodeSwitchPosition, EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode)
		{
			this.m_dataAcquisition.Me2100ReferenceElectrodeModeChanged(hsIndex, hsConnectorIndex, me2100ReferenceElectrodeSwitchPosition, me2100ReferenceElectrodeMode);
		}

		/// <summary>
		/// 
		/// </summary>
		private void CreateAndInitializeDigitalOutViewModel()
		{
			// Built from the shared DigitalOutSettings (guaranteed non-null by the constructor),
			// the device ID and the multi-instance flag. Its download and start/stop events are
			// routed to the instrument.
			this.DigitalOutViewModel = new DigitalOutViewModel(m_dataAcquisitionSettings.DigitalOutSettings, m_dataSource.DeviceID, this.m_dataAcquisition.IsScuStimulatorMultiInstanceMode);
			DigitalOutViewModel.EvtDownloadDigitalOutSelection += DigitalOutSettings_EvtDownloadDigitalOutSelection;
			DigitalOutViewModel.EvtDigitalOutStimulatorStartStop += OnEvtDigitalOutStimulatorStartStop;
		}

		/// <summary>
		/// 
		/// </summary>
		private void DigitalOutSettings_EvtDownloadDigitalOutSelection()
		{
			// Only the instance whose virtual device is the instrument's digital-out master
			// reconfigures the outputs and updates the selections.
			if (m_dataSource.DeviceID.GetVirtualVirtualDevice() == this.m_dataAcquisition.VirtualVirtualDeviceOfDigitalOutMaster)
			{
				m_dataAcquisition.ConfigureDigitalOuts(true);
				this.m_dataAcquisition.UpdateInstrumentsFromDigitalOutSelection();
				this.m_dataAcquisition.UpdateDigitalOutSelection();
			}

			// The stimulus information is downloaded for every instance, master or not.
			this.m_dataAcquisition.DownloadStimulusInfos(true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bitInfo"></param>
		/// <param name="start"></param>
		private void OnEvtDigitalOutStimulatorStartStop(BitInfo bitInfo, bool start)
		{
			this.m_dataAcquisition.DigitalOutStimulatorStartStop(bitInfo, start);
		}

		/// <summary>
		/// 
		/// </summary>
		public void InitializeRealtimeFeedbackViewModel()
		{
			// Creates the feedback view model only once, so repeated calls do not subscribe its
			// events twice. The constructor does not call this, so RealtimeFeedbackViewModel stays
			// null until a caller does.
			if (RealtimeFeedbackViewModel == null)
			{
				this.RealtimeFeedbackViewModel = new RealtimeFeedbackViewModel(m_dataAcquisitionSettings, m_dataSource.DeviceID);
				this.RealtimeFeedbackViewModel.EvtActivateFeedback += ActivateRealtimeFeedbackViewModel_EvtActivateFeedback;
				this.RealtimeFeedbackViewModel.EvtDownloadRealtimeFeedbackParameters += ActivateRealtimeFeedbackViewModel_EvtDownloadRealtimeFeedbackParameters;
				this.RealtimeFeedbackViewModel.EvtUpdateDaqDisplayViewModel += RealtimeFeedbackViewModel_EvtUpdateDaqDisplayViewModel;
				this.RealtimeFeedbackViewModel.EvtCalcAbsoluteThresholdsFromStatistics += RealtimeFeedbackViewModel_EvtCalcAbsoluteThresholdsFromStatistics;
				// EvtUpdateThreshold goes to OnSelectedArrayIndexEvent, which redraws thresholds
				// without asking the feedback view model to refresh again.
				this.RealtimeFeedbackViewModel.EvtUpdateThreshold += OnSelectedArrayIndexEvent;
				this.RealtimeFeedbackViewModel.EvtApplyAbsoluteThreshold += RealtimeFeedbackViewModel_EvtApplyAbsoluteThreshold;
				this.RealtimeFeedbackViewModel.EvtMeasureStatistics += RealtimeFeedbackViewModel_EvtMeasureStatistics;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="on"></param>
		private void ActivateRealtimeFeedbackViewModel_EvtActivateFeedback(bool on)
		{
			var feedback = RealtimeFeedbackViewModel;
			// The feedback firmware upload is attempted on each activation request, and its result
			// is stored on the feedback view model. If it fails, the feedback flag is set to false
			// whether "on" was requested or not.
			feedback.FeedbackFirmwareUploadSucceeded = this.m_dataAcquisition.UploadFeedbackFirmwareIfNecessary(this.m_dataAcquisitionSettings.FirmwareFilePath);
			if (RealtimeFeedbackViewModel.FeedbackFirmwareUploadSucceeded)
			{
				if (on)
				{
					// When the logic upload reports an error, the message is shown but the
					// feedback flag is still set to true afterwards.
					var communication = this.m_dataAcquisition.DacqRtFeedback.SetRealtimeFeedbackLogics(m_dataSource);
					if (!communication.IsOK())
					{
						MessageBox.Show(communication.Message);
					}

					this.m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn = true;
				}
				else
				{
					// Switching off stops feedback on the instrument before the stored flag is
					// cleared.
					this.m_dataAcquisition.StopFeedbackIfAvailable();
					this.m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn = false;
				}
			}
			else
			{
				// A failed firmware upload leaves feedback marked off even when "on" was
				// requested.
				this.m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn = false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void ActivateRealtimeFeedbackViewModel_EvtDownloadRealtimeFeedbackParameters()
		{
			// Resends the complete feedback logic for this data source and shows any error text in
			// a message box.
			var communication = this.m_dataAcquisition.DacqRtFeedback.SetRealtimeFeedbackLogics(m_dataSource);
			if (!communication.IsOK())
			{
				MessageBox.Show(communication.Message);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void RealtimeFeedbackViewModel_EvtUpdateDaqDisplayViewModel()
		{
			// Copies the stored feedback flag to the display view model, which the feedback view
			// model itself does not hold.
			this.m_daqDisplayViewModel.RealtimeFeedbackOn = this.m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="calculateRisingThresholds"></param>
		/// <param name="calculateFallingThresholds"></param>
		private void RealtimeFeedbackViewModel_EvtCalcAbsoluteThresholdsFromStatistics(bool calculateRisingThresholds, bool calculateFallingThresholds)
		{
			this.m_dataAcquisition.CalcAbsoluteThresholdsFromStatistics(calculateRisingThresholds, calculateFallingThresholds);
		}

		/// <summary>
		/// 
		/// </summary>
		private void RealtimeFeedbackViewModel_EvtApplyAbsoluteThreshold()
		{
			// The manual thresholds are read from the feedback view model when the event fires and
			// are sent to the instrument's feedback component.
			this.m_dataAcquisition.DacqRtFeedback.SetManualThresholds(RealtimeFeedbackViewModel.RisingManualThreshold, RealtimeFeedbackViewModel.FallingManualThreshold);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="forAllArrays"></param>
		private void RealtimeFeedbackViewModel_EvtMeasureStatistics(bool forAllArrays)
		{
			this.m_dataAcquisition.RemeasureStatisticalValues(forAllArrays);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnMe2100HeadstageConnectionChanged(bool obj)
		{
			OnChanged("IsMe2100HeadstageConnected");
		}

		/// <summary>
		/// remove possibly saved display settings for single mea mode
		/// this has to be done after scanning the headstages
		/// </summary>
		/// <param name="obj"></param>
		private void EvtSelectedMeaChangedHandler(SelectedMeaEventArgs obj)
		{
			// A fresh, empty layout replaces the saved one. The next OnCmdDefineDisplayLayout
			// therefore starts from a new DisplayLayoutSettings instead of the layout chosen for
			// the previous MEA.
			_singleMeaDisplayLayout = new DisplayLayoutSettings();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void EvtWirelessChannelSelectionChangedHandler(EventArgs obj)
		{
			// A channel selection change can change the offered rates, so the list is rebuilt from
			// the data source before the rate is reassigned.
			InitSampleRates(m_dataSource.Property.SampleRates);
			// Goes through the SampleRate setter. The hardware is written only if the device rate
			// differs from the last value set through that setter.
			this.SampleRate = m_dataSource.GetSampleRate();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnW2100HeadstageConnectionChanged(bool obj)
		{
			// Only raises a change for IsWirelessHeadstageConnected. Its getter then updates the
			// display's headstage flag as a side effect.
			OnChanged("IsWirelessHeadstageConnected");
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="eventArgs"></param>
		private void EvtWirelessSelectedSelectedSelectionChangedHandler(EventArgs eventArgs)
		{
			W2100ConfigCtrlViewModel viewModel = this.DaqViewModel as W2100ConfigCtrlViewModel;

			// The channel IDs are set before availability is switched on. With no W2100 view model
			// or no selected headstage, both flags are switched off.
			if (viewModel?.SelectedSelectedHeadstage?.HasIMU == true)
			{
				this.SetImuChannelIds(viewModel.SelectedSelectedHeadstage.SerialNumber);
				m_daqDisplayViewModel.IsImuAvailable = true;
			}
			else
			{
				m_daqDisplayViewModel.IsImuAvailable = false;
			}

			// Opto-stimulation current channels follow the same pattern as the IMU channels.
			if (viewModel?.SelectedSelectedHeadstage?.HasOptoStimCurrentChannel == true)
			{
				this.SetOptoStimCurrentChannelIds(viewModel.SelectedSelectedHeadstage.SerialNumber);
				m_daqDisplayViewModel.SetOptoStimCurrentChannelsAvailable(true);
			}
			else
			{
				m_daqDisplayViewModel.SetOptoStimCurrentChannelsAvailable(false);
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="serialNumber"></param>
		private void SetImuChannelIds(string serialNumber)
		{
			if (this.DaqViewModel is W2100ConfigCtrlViewModel)
			{
				// The headstage is looked up by serial number in the W2100 settings to get its
				// time slot. Accelerometer and gyroscope IDs for that slot replace the slot-0 IDs
				// set at construction.
				var slotNumber = m_dataSource.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber;
				var accelerometerIds = W2100ChannelConfiguration.GetAccelerometerChannelIDsForTimeSlot(slotNumber, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable());
				m_daqDisplayViewModel.AccelerometerViewModel.SetChannels(accelerometerIds);

				var gyroscopeIds = W2100ChannelConfiguration.GetGyroscopeChannelIDsForTimeSlot(slotNumber, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable());
				m_daqDisplayViewModel.GyroscopeViewModel.SetChannels(gyroscopeIds);
			}
		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="serialNumber"></param>
		private void SetOptoStimCurrentChannelIds(string serialNumber)
		{
			if (this.DaqViewModel is W2100ConfigCtrlViewModel)
			{
				// Uses the same time-slot lookup as SetImuChannelIds, but for the opto-stimulation
				// current channels.
				var slotNumber = m_dataSource.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber;
				var channelIds = W2100ChannelConfiguration.GetOptoStimChannelIDsForTimeSlot(slotNumber, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable());
				m_daqDisplayViewModel.OptoStimCurrentChannelViewModel.SetChannels(channelIds);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void SetDigitalIOVoltageString(string s)
		{
			DigitalOutViewModel?.SetDigitalIOVoltagString(s);
		}

		#endregion


		#region ---------- Methods ------------------------------------------------



		private void InitializeRibbonAndViewModels(MultiwellLayoutSettings multiwellLayoutSettings, List<MultiwellLayoutSettings> feedbackMultiwellLayoutSettings, DaqDisplaySettings displaySettings)
		{
			// The offered sample rates start empty; InitSampleRates fills them later.
			AvailableSampleRates = new ObservableCollection<decimal>();

			MultiwellLayoutViewModel = new MultiwellLayoutViewModel(multiwellLayoutSettings);
			// The null-conditional index gives null settings when the list is null, but an empty
			// list fails on element 0. Only the first feedback layout settings entry is used.
			FeedbackMultiwellLayoutViewModel = new MultiwellLayoutViewModel(feedbackMultiwellLayoutSettings?[0]);
			_singleMeaDisplayLayout = new DisplayLayoutSettings();

			// Each command pairs an execute method with a can-execute method. Most of the
			// can-execute methods return true; the exceptions are Ge2100 calibration and the SCU
			// analog-out dialog.
			CmdShowAnalogChannelsDialog = new WpfTools.MVVM.ActionCommand(OnCmdShowAnalogChannelsDialog, CanCmdShowAnalogChannelsDialog);

			CmdShowHardwareSettingsDialog = new WpfTools.MVVM.ActionCommand(OnCmdShowHardwareSettings, CanCmdShowHardwareSettings);

			CmdResetButtonPanel = new WpfTools.MVVM.ActionCommand(OnCmdResetButtonPanel, CanCmdResetButtonPanel);

			CmdDefineDisplayLayout = new WpfTools.MVVM.ActionCommand(OnCmdDefineDisplayLayout, CanCmdDefineDisplayLayout);

			CmdOpenGainDialog = new WpfTools.MVVM.ActionCommand(OnCmdOpenGainDialog, CanCmdOpenGainDialog);

			CmdActivateAudio = new WpfTools.MVVM.ActionCommand(OnCmdActivateAudio, CanCmdActivateAudio);

			CmdOpenScuAnalogOutDialog = new WpfTools.MVVM.ActionCommand(OnCmdOpenScuAnalogOutDialog, CanCmdOpenScuAnalogOutDialog);

			CmdGe2100Calibration = new WpfTools.MVVM.ActionCommand(OnCmdGe2100Calibration, CanCmdGe2100Calibration);

			// The local is fixed to true, so IsStandardMeaLayoutSelected starts as true.
			bool showLiveInputButton = true;
			IsStandardMeaLayoutSelected = showLiveInputButton;

			DaqDisplaySettings displaySettingsForDaqDisplay = displaySettings;

			// Without display settings a default display view model is built, and none of the
			// channel or threshold arguments below are passed.
			if (displaySettingsForDaqDisplay == null)
			{
				m_daqDisplayViewModel = new DaqDisplayViewModel();
			}
			else
			{
				// Trace: no data source gives 60; a MEA21 device with a BioCam adapter gives 30;
				// otherwise graphene offset correction gives 600, and without it the value is 60.
				var electrodeToDisplay = (m_dataSource == null) ? 60 :
										(m_dataSource.DeviceID.IsMea21Device() &&
										m_dataSource.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.BioCam) ?
																	30: // in BioCAM0064 mode it should be 30 channels(2.8kHz)
																	m_dataAcquisition.GlobalEnvironment.GrapheneOffsetCorrection ? 
																			600 : // graphene in TLB-2 mode: we want to see the level shift 
																				60; /*max 64 data channels*/


                // Accelerometer, gyroscope and opto-stimulation IDs start at time slot 0.
                // SetImuChannelIds and SetOptoStimCurrentChannelIds later replace them with the
                // selected headstage's slot.
                var channelsA = JaldeVia.W2100ChannelConfiguration.GetAccelerometerChannelIDsForTimeSlot(0, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable());
                var channelsG = JaldeVia.W2100ChannelConfiguration.GetGyroscopeChannelIDsForTimeSlot(0, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable());
                var channelsO = JaldeVia.W2100ChannelConfiguration.GetOptoStimChannelIDsForTimeSlot(0, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable());
				// This instance is passed as the spike-threshold source, together with the current
				// realtime-feedback on/off state.
				m_daqDisplayViewModel = new DaqDisplayViewModel(
					displaySettingsForDaqDisplay,
					electrodeToDisplay,
					m_dataAcquisition.GlobalEnvironment.TestMode,
					m_dataAcquisition.GlobalEnvironment.GrapheneOffsetCorrection,
					this, 
					m_dataAcquisitionSettings.IsRtFeedbackOn(),
					channelsA,
                    channelsG,
                    channelsO);
			}

			// define these handlers in all mea modes
			m_daqDisplayViewModel.EvtDefineDisplayLayoutClicked += OnEvtDefineDisplayLayoutClicked;
			// These subscriptions are made for both kinds of display view model, so display events
			// reach the instrument and the feedback view model in every configuration.
			m_daqDisplayViewModel.EvtFocusedChannelChanged += OnEvtFocusedChannelChanged;
			m_daqDisplayViewModel.EvtRisingSpikeThresholdChanged += OnEvtRisingSpikeThresholdChanged;
			m_daqDisplayViewModel.EvtFallingSpikeThresholdChanged += OnEvtFallingSpikeThresholdChanged;
			m_daqDisplayViewModel.EvtAnalogOffsetCorrection += OnEvtAnalogOffsetCorrection;
			m_daqDisplayViewModel.EvtResetAnalogOffsetCorrection += OnEvtResetAnalogOffsetCorrection;
			m_daqDisplayViewModel.EvtElectrodeOffsetCorrection += OnEvtElectrodeOffsetCorrection;
			m_daqDisplayViewModel.EvtResetElectrodeOffsetCorrection += OnEvtResetElectrodeOffsetCorrection;

			ChannelsLeftList = new ObservableCollection<AudioChannelComboBoxPair>();
			ChannelsRightList = new ObservableCollection<AudioChannelComboBoxPair>();
			// The volumes start at 63 through the fields, so no audio is sent during construction.
			// InitializeVolume resets them to the same value.
			_volumeLeft = 63;
			_volumeRight = 63;

			// Three DAC ranges are offered in ascending order. SetW2100DacRange searches this list
			// and gets null for a range that is not in it.
			W2100DacRangeInfos = new List<W2100DacRangeInfo>();
			var info = new W2100DacRangeInfo(DataSource.EnAnalogOutDacRange.PlusMinus2Comma5Volts);
			W2100DacRangeInfos.Add(info);
			info = new W2100DacRangeInfo(DataSource.EnAnalogOutDacRange.PlusMinus5Volts);
			W2100DacRangeInfos.Add(info);
			info = new W2100DacRangeInfo(DataSource.EnAnalogOutDacRange.PlusMinus10Volts);
			W2100DacRangeInfos.Add(info);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdGe2100Calibration(object arg)
		{
			// Calibration can be opened only while acquisition is stopped.
			return !_isDataAcquisitionRunning;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdGe2100Calibration(object obj)
		{
			// In multi-instance mode the selected instance's serial is used. Otherwise the array
			// name of the selected index is taken from the MEA layout, which must already be set.
			string serialNumber = m_dataSource.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode ?
				m_dataSource.Me2100Settings.SelectedMultiInstanceSerialNumber : m_fastRepetitionCountingMeaLayout.GetArrayNameFromArrayIndex(SelectedArrayIndex);

			var dataContext = new AlnoTra.SysaLio.CalibFileListerDialog.DlgCalibFileListerViewModel(m_dataAcquisition.DataAcquisitionSettings.GE2100CalibrationFilePath);
			var acquisition = new AlnoTra.SysaLio.CalibFileListerDialog.DlgCalibFileLister(dataContext);
			bool? dialogResult = acquisition.ShowDialog();
			if (dialogResult == true && dataContext.SelectedFileInfo != null)
			{
				// Only headstage entries whose serial matches exactly are considered. If none
				// matches, the method returns without applying anything.
				var selectedInfos = dataContext.SelectedFileInfo.HeadstageInfos.Infos.Where(i => i.SerialNumber.Equals(serialNumber)).ToList();
				if (!selectedInfos.Any()) return;

				var selectedInfo = selectedInfos.First();
				// When conversion factors are to be ignored, they are set to one in the dialog's
				// data before being applied below.
				if (dataContext.IgnoreConversionFactors)
				{
					dataContext.SetConversionFactorsToOne();
				}

				GE2100CalibValues ge2100CalibValues = new GE2100CalibValues(0, selectedInfo.Vds, selectedInfo.Vgs);

				// The calibration values are sent only for GE2100 devices, but the conversion
				// factors and offsets below are applied in either case.
				if (m_dataAcquisition.GetDeviceID().IsGe2100Device())
				{
					m_dataAcquisition.SetGe2100Parameters(serialNumber, ge2100CalibValues);
				}

				// After the channel factors are applied, the offset-correction switch is enabled
				// in the UI.
				m_dataAcquisition.SetConversionFactorAndOffset(dataContext.ChannelInfos.Channels);
				Ge2100OffsetCorrectionEnabled = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void OnEvtAnalogOffsetCorrection(object sender, System.EventArgs e)
		{
			this.m_dataAcquisition.StartAnalogDataOffsetCorrection();
		}

		/// <summary>
		/// 
		/// </summary>
		private void OnEvtResetAnalogOffsetCorrection(object sender, System.EventArgs e)
		{
			this.m_dataAcquisition.ResetAnalogDataOffsetCorrection();
		}

		/// <summary>
		/// 
		/// </summary>
		private void OnEvtElectrodeOffsetCorrection(object sender, System.EventArgs e)
		{
			this.m_dataAcquisition.StartElectrodeDataOffsetCorrection();
		}

		/// <summary>
		/// 
		/// </summary>
		private void OnEvtResetElectrodeOffsetCorrection(object sender, System.EventArgs e)
		{
			this.m_dataAcquisition.ResetElectrodeDataOffsetCorrection();
		}

		/// <summary>
		/// 
		/// </summary>
		public void InitAnalogOutAdcRangeInfos(decimal minRange, decimal maxRange)
		{
			// Replaces the list with one entry per enumeration value, each holding the same
			// minimum and maximum. SetScuAnalogOutAdcRange searches this list, so this method must
			// run first.
			AnalogOutAdcRangeInfos = new List<Me2100AdcRangeInfo>();

			foreach (DataSource.EnAnalogOutAdcRange range in Enum.GetValues(typeof(DataSource.EnAnalogOutAdcRange)))
			{
				AnalogOutAdcRangeInfos.Add(new Me2100AdcRangeInfo(range, minRange, maxRange));
			}
		}

		/// <summary>
		/// 
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdActivateAudio(object arg)
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdActivateAudio(object obj)
		{

			// Without a selected left item nothing is sent. The volume is truncated to int; for
			// example, 63.7 becomes 63.
			var left = SelectedLeftChannelItem;
			if (left == null) return;
			int iVal_L = (int)VolumeLeft;
			// In mono the right volume equals the left one.
			int iVal_R = _stereo ? (int)VolumeRight : iVal_L;
			AudioSettingActive = true;

			// Both electrode arguments and both source arguments are taken from the left item, and
			// the instrument is then told that audio settings are active.
			m_dataAcquisition.SetW2100AudioConfig(left.ElectrodeID, iVal_L, left.ElectrodeID, iVal_R, left.W2100AudioSource, left.W2100AudioSource);

			m_dataAcquisition.AudioSettingsActivated();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdOpenScuAnalogOutDialog(object arg)
		{
			// Enabled only when SCU analog out is currently enabled on the device and the device
			// is not in Me2100 multi-instance mode.
			if (m_dataSource != null)
			{
				if (IsScuAnalogOutEnabled)
				{
					return !m_dataSource.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode;
				}

				return false;
			}
			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdOpenScuAnalogOutDialog(object obj)
		{
			if (m_dataSource != null && !m_dataSource.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
			{
				List<int> selectedSourceChannelIds = new List<int>();
				// Reads the current source channel for each of 64 output slots (indices 0 to 63)
				// so the dialog opens with the present mapping.
				int maxNumberOfOutputChannels = 64;
				for (int i = 0; i < maxNumberOfOutputChannels; i++)
				{
					selectedSourceChannelIds.Add(m_dataSource.GetScuAnalogOutChannels(i));
				}

				List<(int HeadstageConnectorId, string HeadstageSerialNumber, int UsedNumberOfChannels)> me2100Headstages = new List<(int HeadstageConnectorId, string HeadstageSerialNumber, int UsedNumberOfChannels)>();

				// Only entries whose key is a valid Me2100 headstage serial are offered, each with
				// its connector index and channel count.
				var headstageSettings = m_dataSource.DeviceID.Me2100Settings.HeadstageSettings;
				foreach (var entry in headstageSettings)
				{
					if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(entry.Key))
					{
						me2100Headstages.Add((
							HeadstageConnectorId: entry.Value.HeadstageConnectorIndex,
							entry.Key,
							entry.Value.NumberOfChannels
							));
					}
				}

				// SetScuAnalogOutChannel is passed as the callback the dialog view model receives.
				// The dialog is modal, owned by the main window, and its result is not read.
				AlnoTra.SysaLio.ScuAnalogOutDialog.DlgScuAnalogOutViewModel viewModel
					= new ScuAnalogOutDialog.DlgScuAnalogOutViewModel(Me2100ScuSettings.MaxNumberOfMe2100Headstages, me2100Headstages, selectedSourceChannelIds, m_fastRepetitionCountingMeaLayout, SetScuAnalogOutChannel);
				ScuAnalogOutDialog.DlgScuAnalogOut dialog = new ScuAnalogOutDialog.DlgScuAnalogOut
				{
					Owner = Application.Current.MainWindow,
					ViewModel = viewModel
				};

				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="outChannelId"></param>
		/// <param name="sourceChannelId"></param>
		private void SetScuAnalogOutChannel(int outChannelId, int sourceChannelId)
		{
			// Checks the same condition as the command, so the callback writes nothing to the
			// device in multi-instance mode.
			if (m_dataSource != null && !m_dataSource.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
			{
				m_dataSource.SetScuAnalogOutChannels(outChannelId, sourceChannelId);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdOpenGainDialog(object arg)
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdOpenGainDialog(object obj)
		{
			var dlg = new AlnoTra.SysaLio.GainDialog.DlgSetGain();
			// The dialog is prefilled with the current gain. Cancelling leaves the gain and the
			// display factors unchanged.
			dlg.ViewModel.Gain = this.UserDefinedGain;

			if (dlg.ShowDialog() == true)
			{
				this.UserDefinedGain = dlg.ViewModel.Gain;

				// The instrument derives the ADC step factor from the stored gain, and the factor
				// is applied to both displays.
				decimal gain = this.m_dataAcquisition.UpdateUserDefinedGainAndCalculateStepFactor();
				this.SetElectrodeADUnit_Factor(gain);
			}
		}

		/// <summary>
		/// update adc unit factor depending on selected gain.
		/// </summary>
		/// <param name="factor"></param>
		internal void SetElectrodeADUnit_Factor(decimal factor)
		{
			// The display view model is required. The overview display exists only for W2100 and
			// SCU construction or after SetDaqOverviewDisplayViewModel, so it is guarded.
			this.DaqDisplayViewModel.ElectrodeAdcStepFactor = factor;

			if (this.DaqOverviewDisplayViewModel != null)
			{
				this.DaqOverviewDisplayViewModel.ElectrodeAdcStepFactor = factor;
			}
		}
		internal void SetElectrodeSampleRate(decimal rate)
		{
			// Same pattern as SetElectrodeADUnit_Factor, but for the electrode sample rate.
			this.DaqDisplayViewModel.ElectrodeSampleRate = rate;

			if (this.DaqOverviewDisplayViewModel != null)
			{
				this.DaqOverviewDisplayViewModel.ElectrodeSampleRate = rate;
			}
		}
		/// <summary>
		/// This is called when the user presses the define view position button.
		/// </summary>
		/// <param name="obj"></param>
		void OnEvtDefineDisplayLayoutClicked(System.EventArgs obj)
		{
			// The display's layout button opens the same dialog as CmdDefineDisplayLayout.
			OnCmdDefineDisplayLayout(obj);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="id"></param>
		void OnEvtFocusedChannelChanged(int? id)
		{
			// When the feedback view model exists, it receives the new focus (which may be null)
			// and refreshes all four threshold displays. Otherwise the event has no effect.
			if (_realtimeFeedbackViewModel != null)
			{
				RealtimeFeedbackViewModel.FocusedChannel = id;
				RealtimeFeedbackViewModel.RisingThresholdValueChanged();
				RealtimeFeedbackViewModel.FallingThresholdValueChanged();
				RealtimeFeedbackViewModel.RisingManualThresholdChanged();
				RealtimeFeedbackViewModel.FallingManualThresholdChanged();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="threshold"></param>
		void OnEvtRisingSpikeThresholdChanged(decimal threshold)
		{
			// A threshold is stored only when a channel is focused. The feedback view model is
			// refreshed in every case.
			if (m_daqDisplayViewModel.FocusedChannel.HasValue)
			{
				// Only existing keys are updated; no new channel is added. For example, focused
				// channel 12 with no entry leaves the settings unchanged.
				if (m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue.ContainsKey(m_daqDisplayViewModel.FocusedChannel.Value))
				{
					m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue[m_daqDisplayViewModel.FocusedChannel.Value] = threshold;
					// While feedback is on, the complete logic is resent so the new threshold
					// takes effect, and any error text is shown.
					if (m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn)
					{
						var communication = this.m_dataAcquisition.DacqRtFeedback.SetRealtimeFeedbackLogics(m_dataSource);
						if (!communication.IsOK())
						{
							MessageBox.Show(communication.Message);
						}
					}
				}
			}

			// Only the rising displays are refreshed here. The falling handler below mirrors this
			// for falling thresholds.
			if (RealtimeFeedbackViewModel != null)
			{
				RealtimeFeedbackViewModel.RisingThresholdValueChanged();
				RealtimeFeedbackViewModel.RisingManualThresholdChanged();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="threshold"></param>
		void OnEvtFallingSpikeThresholdChanged(decimal threshold)
		{
			// Mirror of OnEvtRisingSpikeThresholdChanged for the falling dictionary and displays.
			if (m_daqDisplayViewModel.FocusedChannel.HasValue)
			{
				if (m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue.ContainsKey(m_daqDisplayViewModel.FocusedChannel.Value))
				{
					m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue[m_daqDisplayViewModel.FocusedChannel.Value] = threshold;
					if (m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn)
					{
						var communication = this.m_dataAcquisition.DacqRtFeedback.SetRealtimeFeedbackLogics(m_dataSource);
						if (!communication.IsOK())
						{
							MessageBox.Show(communication.Message);
						}
					}
				}
			}

			if (RealtimeFeedbackViewModel != null)
			{
				RealtimeFeedbackViewModel.FallingThresholdValueChanged();
				RealtimeFeedbackViewModel.FallingManualThresholdChanged();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdDefineDisplayLayout(object arg)
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdDefineDisplayLayout(object obj)
		{
			// show dialog
			var dlgDefDisplayLayout = new DisplayLayout.DlgDisplayLayout();
			var layoutClone = _singleMeaDisplayLayout.Copy();  // use a copy as in the past this was not done and it is good practice anyway

			// The dialog edits the clone. Only on OK is the clone copied back into
			// _singleMeaDisplayLayout and marked valid, so cancelling keeps the stored layout.
			var vmDlgDefDisplayLayout = new DisplayLayout.DlgDisplayLayoutViewModel(this.MultiwellLayoutViewModel, this.m_fastRepetitionCountingMeaLayout, layoutClone, this.m_dataAcquisitionSettings.UserConfigFilePath);
			dlgDefDisplayLayout.DataContext = null;
			dlgDefDisplayLayout.DataContext = vmDlgDefDisplayLayout;
			// On OK the instrument gets the electrode array layouts, the chosen layout name and
			// the current array name.
			if (dlgDefDisplayLayout.ShowDialog() == true)
			{
				var layouts = vmDlgDefDisplayLayout.GetDisplayElectrodeArrayLayout();
				// An empty array name is passed when no MEA layout has been set.
				this.m_dataAcquisition.UpdateDisplayLayoutTo(layouts, vmDlgDefDisplayLayout.SelectedDisplayLayout.Name, m_fastRepetitionCountingMeaLayout == null ? "" : m_fastRepetitionCountingMeaLayout.GetArrayNameFromArrayIndex(SelectedArrayIndex));
				// save possibly changed layout in single mea layout
				_singleMeaDisplayLayout.Copy(layoutClone);
				_singleMeaDisplayLayout.Valid = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdShowHardwareSettings(object arg)
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdShowHardwareSettings(object obj)
		{
			// Opens the hardware information dialog modally with the debug-mode flag. Its result
			// is not used.
			var hardwareSettingsDialog = new DlgDisplayHardwareSettings();
			var viewModelHardwareSettings = new HardwareInfoDialog.DisplayHardwareSettingsViewModel(m_dataSource) { DebugMode = m_dataAcquisition.GlobalEnvironment.DebugMode };
			hardwareSettingsDialog.DataContext = viewModelHardwareSettings;
			hardwareSettingsDialog.ShowDialog();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelsSettings"></param>
		public void SetAnalogChannelsSettings(AuxiliaryChannelsSettings channelsSettings)
		{
			// Keeps the caller's object itself. OnCmdShowAnalogChannelsDialog later writes edits
			// into this same instance.
			m_auxiliaryChannelsSettings = channelsSettings;
		}


		/// <summary>
		/// 
		/// </summary>
		private void UpdateCi4600HighPassValues()
		{
			// The configuration view model is expected to be the CI4600 VDI one;
			// SetSampleRateInHardware calls this only for CI4600 VDI devices.
			m_dataSource.Ci4600VDI.LoadDspHighPassValues();
			(DaqViewModel as Ci4600VDIConfigCtrlViewModel).SetNewDspHpfList();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rate"></param>
		private void SetFilterSampleRateErrorMessage(decimal rate)
		{

			// Warns when the rate is below twice the highest low-pass cutoff. For example, with a
			// 3000 Hz bound, 5000 Hz warns and 6000 Hz clears the message.
			decimal _lpfU = m_dataSource.GetMaxLowPassFrequencyBound();
			FilterSampleRateErrorMessage = (rate < (2m * _lpfU)) ?
				String.Format("Risk of Aliasing due to low pass filter cutoff frequency of {0} Hz!", _lpfU) : String.Empty;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdShowAnalogChannelsDialog(object arg)
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdShowAnalogChannelsDialog(object obj)
		{
			DlgAnalogChannels dlgAnalogChannels = new DlgAnalogChannels { WindowStartupLocation = WindowStartupLocation.CenterOwner };
			// The dialog edits a view model built from the current auxiliary settings, the
			// device's physical unit factors and the debug flag.
			AnalogChannelsViewModel acvm = new AnalogChannelsViewModel(m_auxiliaryChannelsSettings, m_dataSource.PhysicalUnitFactorsAuxiliary, m_dataAcquisition.GlobalEnvironment.DebugMode);
			dlgAnalogChannels.DataContext = acvm;

			var result = dlgAnalogChannels.ShowDialog();
			if (result == true)
			{

				// On OK, six fields per channel key are copied into the existing configurations by
				// key, so each key from the dialog must already exist there. Cancelling changes
				// nothing.
				foreach (var single in acvm.GetChannelSettingsFromViewModel().AuxiliaryChannelConfigurations)
				{
					m_auxiliaryChannelsSettings.AuxiliaryChannelConfigurations[single.Key].Enabled = single.Value.Enabled;
					m_auxiliaryChannelsSettings.AuxiliaryChannelConfigurations[single.Key].Name = single.Value.Name;
					m_auxiliaryChannelsSettings.AuxiliaryChannelConfigurations[single.Key].UnitString = single.Value.UnitString;
					m_auxiliaryChannelsSettings.AuxiliaryChannelConfigurations[single.Key].ConversionFactor = single.Value.ConversionFactor;
					m_auxiliaryChannelsSettings.AuxiliaryChannelConfigurations[single.Key].Gain = single.Value.Gain;
					m_auxiliaryChannelsSettings.AuxiliaryChannelConfigurations[single.Key].Offset = single.Value.Offset;
				}
				// The instrument is told to apply the changed auxiliary settings only after all
				// channels have been copied.
				m_dataAcquisition.UpdateAuxiliaryChannelSettings(false);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		public void OnWpaScanHeadstagesExecuted(object obj)
		{
			(this.DaqViewModel as WpaConfigCtrlViewModel)?.OnWpaScanHeadstagesExecuted(obj);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fromInitDevice"></param>
		/// <param name="isDeserialized"></param>
		public DeviceResult ScanW2100Headstages(bool fromInitDevice, bool isDeserialized)
		{
			// Callers must use this only when the configuration view model is the W2100 one; for
			// any other type the as-cast gives null.
			return (this.DaqViewModel as W2100ConfigCtrlViewModel).HandleCmdScanHeadstages(fromInitDevice, isDeserialized);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fromInitDevice"></param>
		/// <param name="isDeserialized"></param>
		/// <param name="isMe2100MultiInstance"></param>
		public DeviceResult ScanMe2100Headstages(bool fromInitDevice, bool isDeserialized, bool isMe2100MultiInstance)
		{
			// Same precondition for the Me2100 configuration view model.
			return (this.DaqViewModel as Me2100ConfigCtrlViewModel).ScanMe2100Headstages(fromInitDevice, isDeserialized, isMe2100MultiInstance);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool CanCmdResetButtonPanel(object arg)
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		private void OnCmdResetButtonPanel(object obj)
		{
			// Resets every multiwell button to the selected state and tells the instrument that
			// all channels are selected.
			this.MultiwellLayoutViewModel.ResetButtonPanelStates(true);
			this.m_dataAcquisition.UpdateAllChannelsSelected(true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sampleRates"></param>
		public void InitSampleRates(List<decimal> sampleRates)
		{
			// The same collection instance is cleared and refilled, so ComboBox bindings stay
			// attached.
			AvailableSampleRates.Clear();

			foreach (decimal entry in sampleRates)
			{
				AvailableSampleRates.Add(entry);
			}

			// Raising SampleRate makes the getter check the device rate against the new list and
			// fall back to the first entry if it is missing.
			OnChanged("SampleRate");
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="availableMeaIDs"></param>
		public void InitMeaIDs(List<(string ArrayName, string SerialNumber, string MeaType, int NChannels)> availableMeaIDs)
		{
			if (this.DaqViewModel is MeaConfigCtrlViewModel configCtrlViewModel)
			{
				configCtrlViewModel.InitMeaIDs(availableMeaIDs);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="statusColor"></param>
		/// <param name="chargeString"></param>
		public void SetWpaRfConnectionStatusColorAndChargeString(System.Tuple<int, System.Windows.Media.Color>[] statusColor, string[] chargeString)
		{
			if (this.DaqViewModel is WpaConfigCtrlViewModel wpaConfigCtrlVm)
			{
				// WPA uses only the first status entry, so the array must hold at least one
				// element for it.
				wpaConfigCtrlVm.SetWpaRfConnectionStatusColor(statusColor[0]);
			}

			if (this.DaqViewModel is W2100ConfigCtrlViewModel w2100ConfigCtrlVm)
			{
				// W2100 receives the whole colour and charge arrays for its headstage buttons.
				w2100ConfigCtrlVm.PaintButtonPanelBorder(statusColor, chargeString);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void ChangeSelectedWpaRfPowerValue()
		{
			if (this.DaqViewModel is WpaConfigCtrlViewModel configViewModel)
			{
				configViewModel.ChangeSelectedWpaRfPowerValue();
			}
		}

		/// <summary>
		/// set up the mea layout widget. if button states are defined, then this is overwritten with the button states from mea configurations.
		/// </summary>
		public void SetMultiwellButtonPanelStates(bool initButtonStates, MeaLayout layout, MultiwellLayoutSettings layoutSettings, List<MultiwellLayoutSettings> feedbackLayoutSettings, int arrayIndex)
		{
			// Stores the layout that the audio lists, the dialogs and the feedback-tab check read,
			// and passes it to the configuration view model.
			m_fastRepetitionCountingMeaLayout = layout;
			this.DaqViewModel.MeaLayout = layout;

			// The non-short-circuit "|" evaluates both operands. States are rebuilt when no saved
			// button states exist or when forced. The test reads the layoutSettings argument,
			// while the rebuild acts on the settings object held by this instance.
			if (layoutSettings.MeaButtonStates == null | initButtonStates)
			{
				m_dataAcquisitionSettings.MultiwellLayoutSettings.InitButtonStates(m_fastRepetitionCountingMeaLayout, null);

				foreach (var item in m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings)
				{
					// Feedback logic layouts start with every button Selected, while the main
					// layout is built without an explicit state.
					item.InitButtonStates(m_fastRepetitionCountingMeaLayout, null, ButtonPanelItem.EnMeaButtonState.Selected);
				}
			}

			// The layout's MEA ID is recorded in the multiwell settings whether or not the states
			// were rebuilt.
			m_dataAcquisitionSettings.MultiwellLayoutSettings.MeaID = m_fastRepetitionCountingMeaLayout.MeaID;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oldTheme"></param>
		/// <param name="newTheme"></param>
		public void ThemeChanged(Theme oldTheme, Theme newTheme)
		{
			// Forces a full redraw of the display view, if one exists, after a theme switch.
			m_daqDisplayViewModel?.DaqDisplayView?.CompleteRedraw();
		}

		/// <summary>
		/// 
		/// </summary>
		public void InitializeMultiwellLayout(bool initButtonStates, MeaLayout layout, MultiwellLayoutSettings layoutSettings, List<MultiwellLayoutSettings> feedbackLayoutSettings, ButtonPanelViewModel.EnButtonPanelType buttonPanelType)
		{
			// With a null layout both view models keep their current layout. The feedback layout
			// uses only the first element of feedbackLayoutSettings and starts Selected, while the
			// main layout starts Enabled.
			if (layout != null)
			{
				MultiwellLayoutViewModel.InitializeLayout(initButtonStates, layout, layoutSettings, buttonPanelType, ButtonPanelItem.EnMeaButtonState.Enabled);
				FeedbackMultiwellLayoutViewModel.InitializeLayout(initButtonStates, layout, feedbackLayoutSettings[0], buttonPanelType, ButtonPanelItem.EnMeaButtonState.Selected);
			}

			// The field is replaced even when the layout is null, and IsMultiwellLayout is
			// re-announced because it reads this field.
			this.m_fastRepetitionCountingMeaLayout = layout;
			OnChanged("IsMultiwellLayout");

			// Same button-state rebuild rule as in SetMultiwellButtonPanelStates.
			if (layoutSettings.MeaButtonStates == null | initButtonStates)
			{
				m_dataAcquisitionSettings.MultiwellLayoutSettings.InitButtonStates(m_fastRepetitionCountingMeaLayout, null);

				foreach (var item in m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings)
				{
					item.InitButtonStates(m_fastRepetitionCountingMeaLayout, null, ButtonPanelItem.EnMeaButtonState.Selected);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buttonPanelSettings"></param>
		/// <param name="getMeaButtonElectrodeIDStatesForArray"></param>
		/// <param name="channelSelection"></param>
		public void InitializeMultiwellButtonPanelViewModel(ButtonPanelSettings buttonPanelSettings, Dictionary<int, MeaButtonStateInfo> getMeaButtonElectrodeIDStatesForArray, ButtonPanelViewModel.EnButtonPanelType channelSelection)
		{
			// Button states come from the instance's multiwell settings for the display array
			// index. When none are found, the main panel keeps its current state.
			var meaButtonStates = m_dataAcquisitionSettings.MultiwellLayoutSettings.GetMeaButtonElectrodeIDStatesForArrayCatchException(buttonPanelSettings.MultiwellArrayIndexInDisplayArray);
			if (meaButtonStates != null)
			{
				this.DaqViewModel.MultiwellButtonPanelViewModel.Initialize(this.DaqViewModel.MultiwellButtonPanelViewModel.CellSize, buttonPanelSettings, meaButtonStates, ButtonPanelViewModel.EnButtonPanelType.Selector, false, false);
			}

			// The feedback panel is initialized whenever its view model exists, using the main
			// panel's cell size.
			this.RealtimeFeedbackViewModel?.InitializeMultiwellButtonPanelViewModel(buttonPanelSettings, this.DaqViewModel.MultiwellButtonPanelViewModel.CellSize);
		}

		/// <summary>
		/// 
		/// </summary>
		public void InitializeVolume()
		{
			// Writes the fields directly: no change notification and nothing sent to the audio
			// hardware.
			this._volumeLeft = 63;
			this._volumeRight = 63;
		}

		/// <summary>
		/// this function assigns the list for the audio channels obtained from the electrod ids (actually the soft reference monopolar ids) to the right and left channel list.
		/// </summary>
		/// <returns></returns>
		public void InitializeAndAddAudioChannels()
		{
			// add to both channel lists
			var _channelComboBoxPairs = new List<AudioChannelComboBoxPair>();
			// The indices are reset through the fields, so no audio configuration is sent while
			// the lists are being rebuilt.
			this._selectedLeftChannelIndex = 0;
			this._selectedRightChannelIndex = 0;

			DeviceID deviceID = m_dataSource.DeviceID;

			if (deviceID != null && deviceID.IsW2100Device())
			{
				W2100Settings W2100Settings = null;
				if (m_dataSource != null && m_dataSource.DeviceID.IsW2100Device())
				{
					W2100Settings = m_dataSource.W2100Settings;
				}

				int receiver = 0;
				// Receiver 1 is used when the device serial ends in "B"; otherwise receiver 0.
				if (deviceID.SerialNumber.EndsWith("B")) receiver = 1;

				// Requires the MEA layout field to be set. A multi-linear layout builds entries
				// per probe; otherwise the recording electrode IDs of the layout are used.
				var multiLinear = m_fastRepetitionCountingMeaLayout.GetMultiLinearLayoutInfo();
				if (multiLinear != null)
				{
					foreach (var probe in multiLinear.MultiLinear)
					{
						foreach (var electrode in probe.Value)
						{
							if (W2100Settings.Settings.ContainsKey(probe.Key))
							{
								// Probes whose key is not in the W2100 settings are skipped. The
								// ID is HwID minus Offset (for example 70 − 64 = 6), and the
								// source combines the receiver with that probe's time slot.
								_channelComboBoxPairs.Add(new AudioChannelComboBoxPair(electrode.ChannelName, electrode.HwID - electrode.Offset, new AlnoTra.SysaLio.DaqConfiguration.W2100AudioSource(receiver, W2100Settings.Settings[probe.Key].W2100TimeSlotNumber)));
							}
						}
					}
				}
				else
				{
					// Without multi-linear info, every recording electrode gets time slot 0 and is
					// named for the selected array.
					foreach (var id in m_fastRepetitionCountingMeaLayout.GetRecordingElectrodeIDs())
					{
						_channelComboBoxPairs.Add(new AudioChannelComboBoxPair(m_fastRepetitionCountingMeaLayout.GetNameFromElectrodeId(id, SelectedArrayIndex), id, new AlnoTra.SysaLio.DaqConfiguration.W2100AudioSource(receiver, 0)));
					}
				}
			}
			else if (deviceID != null && deviceID.IsScuDevice())
			{
				// Each SCU recording electrode carries its own array index and uses its hardware
				// ID rather than its electrode ID.
				foreach (var item in m_fastRepetitionCountingMeaLayout.GetRecordingElectrodes())
				{
					string channelName = m_fastRepetitionCountingMeaLayout.GetNameFromElectrodeId(item.ID, item.ArrayIndex);
					// The array index is shown 1-based; for example, array index 1 and name "A3"
					// become "2: A3".
					string fullChannelName = $"{item.ArrayIndex + 1}: {channelName}";
					_channelComboBoxPairs.Add(new AudioChannelComboBoxPair(fullChannelName, item.HardwareID));
				}
			}
			else
			{
				foreach (var id in m_fastRepetitionCountingMeaLayout.GetRecordingElectrodeIDs())
				{
					_channelComboBoxPairs.Add(new AudioChannelComboBoxPair(m_fastRepetitionCountingMeaLayout.GetNameFromElectrodeId(id, SelectedArrayIndex), id));
				}
			}

			// The two lists are filled with the built entries, with "Off" placed first.
			AddAudioChannels(deviceID, _channelComboBoxPairs);

			this._selectedLeftChannelIndex = 0;
			this._selectedRightChannelIndex = 0;
			// Index 0 is the "Off" entry inserted by AddAudioChannels, so both lists start with
			// audio off.
			SelectedLeftChannelItem = ChannelsLeftList[0];
			SelectedRightChannelItem = ChannelsRightList[0];
			// Sends the "Off" selection (ID −1) to the hardware, so earlier audio routing is
			// replaced after a rebuild.
			OnAudioChannelChanged();
		}

		/// <summary>
		/// this function assigns the list for the audio channels obtained from the electrod ids (actually the soft reference monopolar ids) to the right and left channel list.
		/// </summary>
		/// <param name="deviceID"></param>
		/// <param name="unsortedList"></param>
		/// <returns></returns>
		private void AddAudioChannels(DeviceID deviceID, List<AudioChannelComboBoxPair> unsortedList)
		{
			ChannelsLeftList.Clear();
			// SCU entries keep their build order, which groups them by array. Other devices get a
			// copy sorted by name through NaturalSortComparer. Both lists share the same item
			// objects.
			if (deviceID != null && deviceID.IsScuDevice())
			{
				foreach (var el in unsortedList)
				{
					ChannelsLeftList.Add(el);
				}

				ChannelsRightList.Clear();
				foreach (var el in unsortedList)
				{
					ChannelsRightList.Add(el);
				}
			}
			else
			{
				// Each list is sorted separately from the unsorted input, and ChannelsRightList is
				// cleared before its refill.
				foreach (var o in unsortedList.OrderBy(o => o.ElectrodeName, new NaturalSortComparer<string>(true)).ToList())
				{
					ChannelsLeftList.Add(o);
				}

				ChannelsRightList.Clear();
				foreach (var o in unsortedList.OrderBy(o => o.ElectrodeName, new NaturalSortComparer<string>(true)).ToList())
				{
					ChannelsRightList.Add(o);
				}
			}

			// "Off" with ID −1 is inserted at index 0 in every case. W2100 entries also get a zero
			// audio source because the W2100 path reads W2100AudioSource.
			if (deviceID != null && deviceID.IsW2100Device())
			{
				ChannelsLeftList.Insert(0, new AudioChannelComboBoxPair("Off", -1, new AlnoTra.SysaLio.DaqConfiguration.W2100AudioSource(0, 0)));
				ChannelsRightList.Insert(0, new AudioChannelComboBoxPair("Off", -1, new AlnoTra.SysaLio.DaqConfiguration.W2100AudioSource(0, 0)));
			}
			else
			{
				ChannelsLeftList.Insert(0, new AudioChannelComboBoxPair("Off", -1));
				ChannelsRightList.Insert(0, new AudioChannelComboBoxPair("Off", -1));
			}
		}

		/// <summary>
		/// 
		/// </summary>
		void OnAudioChannelChanged()
		{
			if (m_dataSource == null) return;

			// W2100 routes the left selection to both sides with the left volume, marks audio
			// active and notifies the instrument. An index of −1 (no ComboBox selection) sends
			// nothing.
			if (m_dataSource.DeviceID.IsW2100Device())
			{
				if (ChannelsLeftList.Any() && (SelectedLeftChannelIndex != -1))
				{
					int iVal = (int)VolumeLeft;
					this.m_dataAcquisition.SetW2100AudioConfig(ChannelsLeftList[SelectedLeftChannelIndex].ElectrodeID, iVal, ChannelsLeftList[SelectedLeftChannelIndex].ElectrodeID, iVal, ChannelsLeftList[SelectedLeftChannelIndex].W2100AudioSource, ChannelsLeftList[SelectedLeftChannelIndex].W2100AudioSource);
					this.AudioSettingActive = true;
					this.m_dataAcquisition.AudioSettingsActivated();
				}
			}
			else if (ChannelsLeftList.Any() && ChannelsRightList.Any() && (SelectedLeftChannelIndex != -1) && (SelectedRightChannelIndex != -1))
			{
				// The other devices need both lists filled and both indices set. For example, in
				// mono with left index 3 at volume 40, SetAudioChannels receives entry 3's ID and
				// 40 for both sides.
				int left = ChannelsLeftList[SelectedLeftChannelIndex].ElectrodeID;
				int right = Stereo ? ChannelsRightList[SelectedRightChannelIndex].ElectrodeID : ChannelsLeftList[SelectedLeftChannelIndex].ElectrodeID;
				int volumeLeft = (int)VolumeLeft;
				// The Stereo getter is used here, so W2100 devices and a missing data source count
				// as mono.
				int volumeRight = Stereo ? (int)VolumeRight : (int)VolumeLeft;
				this.m_dataAcquisition.SetAudioChannels(left, volumeLeft, right, volumeRight);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		void OnVolumeChanged()
		{
			// A volume change resends the full channel-and-volume configuration.
			OnAudioChannelChanged();
		}

		/// <summary>
		/// Set the RF timer. This only stops serial communication due to RF connection polling from the usb driver.
		/// It does not stop the acquisition ..
		/// </summary>
		/// <param name="enabled"></param>
		public void SetRfTimer(bool enabled)
		{
			this.m_dataAcquisition.SetRfTimer(enabled);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="dacRange"></param>
		public void SetW2100DacRange(DataSource.EnAnalogOutDacRange dacRange)
		{
			// Only the field is updated, with no notification and no hardware write. The result is
			// null if the range is missing from W2100DacRangeInfos.
			this._selectedDacRangeInfo = this.W2100DacRangeInfos.Find(info => info.DacRange == dacRange);
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateScuAnalogOutEnabled()
		{
			// Makes the view re-read IsScuAnalogOutEnabled, whose getter asks the device.
			this.OnChanged("IsScuAnalogOutEnabled");
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="adcRange"></param>
		public void SetScuAnalogOutAdcRange(DataSource.EnAnalogOutAdcRange adcRange)
		{
			// Requires InitAnalogOutAdcRangeInfos to have run first. Like SetW2100DacRange, it
			// sets only the field and leaves the hardware untouched.
			this._selectedAdcRangeInfo = this.AnalogOutAdcRangeInfos.Find(info => info.AdcRange == adcRange);
		}

		#endregion

		#region interface IArraySpikeThresholds

		/// <summary>
		/// this is needed to draw the lines indicating the two values
		/// </summary>
		public bool ThresholdDetectionActive { get { return true; } }

		/// <summary>
		/// this is needed to draw the lines for each electrode
		/// </summary>
		Dictionary<int, decimal> IArraySpikeThresholds.RisingThresholdValue { get { return this.m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue; } }

		/// <summary>
		/// this is needed to draw the lines for each electrode
		/// </summary>
		Dictionary<int, decimal> IArraySpikeThresholds.FallingThresholdValue { get { return this.m_dataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue; } }


		#endregion interface IArraySpikeThresholds

		/// <summary>
		/// 
		/// </summary>
		public class AudioChannelComboBoxPair
		{
			/// <summary>
			/// 
			/// </summary>
			public string ElectrodeName { get; private set; }

			/// <summary>
			/// 
			/// </summary>
			public int ElectrodeID { get; private set; }

			/// <summary>
			/// only set for W2100 device.
			/// </summary>
			public W2100AudioSource W2100AudioSource { get; set; }

			/// <summary>
			/// 
			/// </summary>
			/// <param name="electrodeName"></param>
			/// <param name="electrodeID"></param>
			/// <param name="audioSource"></param>
			public AudioChannelComboBoxPair(string electrodeName, int electrodeID, W2100AudioSource audioSource = null)
			{
				// W2100AudioSource stays null for non-W2100 entries. The "Off" entries use
				// electrode ID −1.
				this.ElectrodeName = electrodeName;
				this.ElectrodeID = electrodeID;
				this.W2100AudioSource = audioSource;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsMultiwellLayout => m_fastRepetitionCountingMeaLayout?.GetNumberOfArrays() > 1;

		/// <summary>
		/// 
		/// </summary>
		public bool IsStimulatorRunning
		{
			get => _isStimulatorRunning;
			set
			{
				// The running state is copied to the configuration view model before the change is
				// announced.
				_isStimulatorRunning = value;

				// DaqViewModel must exist here; it is not set when no device branch in the
				// constructor matched.
				this.DaqViewModel.IsStimulatorRunning = value;
				OnChanged("IsStimulatorRunning");
			}
		}

		/// <summary>
		/// trigger a function to reset the feedback panel and to draw the lines at the levels of the stored thresholds.
		/// </summary>
		public void RisingThresholdChanged()
		{
			// Requires InitializeRealtimeFeedbackViewModel to have run; the feedback view model is
			// used without a null test. The same applies to FallingThresholdChanged.
			this.RealtimeFeedbackViewModel.RisingThresholdValueChanged();
		}

		/// <summary>
		/// trigger a function to reset the feedback panel and to draw the lines at the levels of the stored thresholds.
		/// </summary>
		public void FallingThresholdChanged()
		{
			this.RealtimeFeedbackViewModel.FallingThresholdValueChanged();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="i"></param>
		public void SetSelectedArrayIndex(int i)
		{
			// Stores the index only: unlike SelectedArrayIndex and ArrayIndex, nothing is
			// propagated, redrawn or announced.
			_selectedArrayIndex = i;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="remote"></param>
		public void SetRemoteVideoSync(GalteLio.IPC.VideoSync.RemoteVideoSync remote)
		{
			// Only W2100 devices with a W2100 configuration view model pass the video sync
			// communicator on.
			if (m_dataSource.DeviceID.IsW2100Device())
			{
				if (this.DaqViewModel is W2100ConfigCtrlViewModel viewModel)
				{
					viewModel.VideoSyncViewModel.SetRemoteVideoSyncCommunicator(remote);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="isW2100StimulatorAdded"></param>
		public void SetW2100StimulatorAdded(bool isW2100StimulatorAdded)
		{
			m_daqDisplayViewModel.SetW2100StimulatorAdded(isW2100StimulatorAdded);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="isRecorderRunning"></param>
		internal void SetIsRecorderRecording(bool isRecorderRunning)
		{
			// The display always receives the recording state. For SCU devices the Me2100
			// configuration view model receives it as well.
			this.m_daqDisplayViewModel.IsRecorderRecording = isRecorderRunning;
			if (m_dataSource?.DeviceID?.IsScuDevice() == true)
			{
				if (this.DaqViewModel is Me2100ConfigCtrlViewModel viewModel)
				{
					viewModel.IsRecorderRecording = isRecorderRunning;
				}
			}
		}

		/// <summary>
		/// select an array/multi-me 
		/// </summary>
		/// <param name="arrayIndex"></param>
		/// <param name="fromArraySelector"></param>
		internal void ArrayIndex(int arrayIndex, bool fromArraySelector)
		{
			// The field is written directly instead of through SelectedArrayIndex, so the flag can
			// say whether the selector was the source.
			this._selectedArrayIndex = arrayIndex;
			ApplySelectedArrayIndexChange(fromArraySelector);
			// Announcing the change afterwards updates bindings without running the property
			// setter again.
			OnChanged("SelectedArrayIndex");
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateIsRealtimeFeedbackTabVisible()
		{
			// Re-evaluates the feedback-tab visibility, for example after the MEA layout or its
			// array count has changed.
			OnChanged("IsRealtimeFeedbackTabVisible");
		}



		/// <summary>
		/// 
		/// </summary>
		/// <param name="voltageRangeMinimumInMicroVolt"></param>
		/// <param name="voltageRangeMaximumInMicroVolt"></param>
		public void SetRealtimeFeedbackManualThresholdLimits(decimal voltageRangeMinimumInMicroVolt, decimal voltageRangeMaximumInMicroVolt)
		{
			// The limits are passed on only when the feedback view model exists; otherwise they
			// are dropped.
			if (this.RealtimeFeedbackViewModel != null)
			{
				this.RealtimeFeedbackViewModel.SetManualThresholdLimits(voltageRangeMinimumInMicroVolt, voltageRangeMaximumInMicroVolt);
			}
		}

		/// <summary>
		/// 
		/// </summary>

		public bool Ge2100OffsetCorrection
		{
			get => _ge2100OffsetCorrection;
			set
			{
				// Each assignment is announced and sent to the instrument, even when the value is
				// unchanged.
				_ge2100OffsetCorrection = value;
				OnChanged("Ge2100OffsetCorrection");
				m_dataAcquisition.SetGe2100OffsetCorrection(_ge2100OffsetCorrection);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool Ge2100OffsetCorrectionEnabled
		{
			get => _isGe2100OffsetCorrectionEnabled;
			set
			{
				// Only the UI enable state changes; the instrument is not informed.
				_isGe2100OffsetCorrectionEnabled = value;
				OnChanged("Ge2100OffsetCorrectionEnabled");
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public void DisableGe2100OffsetCorrection()
		{
			// The first step goes through the property so the instrument receives false. The
			// switch is then disabled, and the display's gain values flag is cleared directly.
			Ge2100OffsetCorrection = false;
			Ge2100OffsetCorrectionEnabled = false;
			m_daqDisplayViewModel.GainValues.Ge2100OffsetCorrection = false;
		}
	}
}
