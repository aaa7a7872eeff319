/*
 * Drives a data-acquisition instrument once its device is opened. It turns data source state
 * changes into DAQ status events, connects the device and then runs the setup path for its device
 * family: layout, sample rate, channel groups and data source streams. It also builds a
 * digital-out handler whose bit assignments are shared with other instances through shared memory.
 * Only the instance that shared memory names as digital-out master configures the outputs; the
 * others take over its bit infos. Each instance then downloads the stimulus data for its own
 * stimulator bits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.Tools;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.IPC.DigitalOut;
using GalteLio.Layout;
using GalteLio.Parameter;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls;
using BranelorDisplayControls.Common;
using WelraTra.Helper;
using AlnoTra.SysaLio.DigitalOut;
using AlnoTra.SysaLio.DaqConfiguration;
namespace AlnoTra.SysaLio
{
	public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
	{
		/// <summary>
		/// Maps each data source state to one or two status events. With suspend mode on, Initial
		/// and Completed report the acquisition duration and ServiceListening and Service report
		/// the sleep duration. Any other state, or suspend mode off, reports false and -1: for
		/// example, Started with suspend mode on still gives false and -1.
		/// </summary>
		private void OnEvtMeasurementStateChanged(object sender, JaldeVia.DataSource.StateEventArgs e)
		{
			// The handler is copied to a local before the null check, so every call below uses the
			// same delegate. With no subscribers the method returns at once, and isExpTimerRunning
			// is then not updated either.
			Action<DaqStatusChangedEventArgs> action = EvtStatusChanged;
			if (action == null)
			{
				return;
			}
			bool suspendModeEnabled = false;
			long expectedDuration = -1L;
			if (m_DataSource.W2100Settings.SuspendModeEnabled)
			{
				if (e.State == JaldeVia.DataSource.EnState.Initial || e.State == JaldeVia.DataSource.EnState.Completed)
				{
					suspendModeEnabled = true;
					expectedDuration = m_DataSource.W2100Settings.SuspendModeAcqDuration;
				}
				else if (e.State == JaldeVia.DataSource.EnState.ServiceListening || e.State == JaldeVia.DataSource.EnState.Service)
				{
					suspendModeEnabled = true;
					expectedDuration = m_DataSource.W2100Settings.SuspendModeSleepDuration;
				}
			}
			EnDaqStatus status;
			switch (e.State)
			{
				case JaldeVia.DataSource.EnState.Initial:
					isExpTimerRunning = false;
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.Deinitialized, suspendModeEnabled, expectedDuration));
					break;
				// ServiceListening and Service both raise ServiceListening and then Stopped, in
				// that order.
				case JaldeVia.DataSource.EnState.ServiceListening:
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.ServiceListening, suspendModeEnabled, expectedDuration));
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.Stopped, suspendModeEnabled, expectedDuration));
					break;
				case JaldeVia.DataSource.EnState.Service:
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.ServiceListening, suspendModeEnabled, expectedDuration));
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.Stopped, suspendModeEnabled, expectedDuration));
					break;
				case JaldeVia.DataSource.EnState.Started:
					// Started marks the experiment timer as running. Completed uses this to tell
					// whether a Measuring status was already sent.
					isExpTimerRunning = true;
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.Measuring, suspendModeEnabled, expectedDuration));
					break;
				case JaldeVia.DataSource.EnState.Completed:
					// If Completed arrives without a preceding Started state, Measuring is raised
					// first, so listeners always see Measuring before DataAvailable.
					if (!isExpTimerRunning)
					{
						action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.Measuring, suspendModeEnabled, expectedDuration));
					}
					isExpTimerRunning = false;
					action(new DaqStatusChangedEventArgs(e.TimeStamp, EnDaqStatus.DataAvailable, suspendModeEnabled, expectedDuration));
					break;
				// The two temperature-protection reasons give Overheated. Every other reason,
				// including Unknown and any value not listed, gives Failed, and exactly one event
				// is raised. States not handled by this switch raise nothing.
				case JaldeVia.DataSource.EnState.Failed:
					{
						switch (e.ReasonForStop)
						{
							case JaldeVia.DataSource.EnReasonForStop.Unknown:
								status = EnDaqStatus.Failed;
								break;
							case JaldeVia.DataSource.EnReasonForStop.DataDelayed:
								status = EnDaqStatus.Failed;
								break;
							case JaldeVia.DataSource.EnReasonForStop.FailedStart:
								status = EnDaqStatus.Failed;
								break;
							case JaldeVia.DataSource.EnReasonForStop.UsbMeTemperatureProtection:
								status = EnDaqStatus.Overheated;
								break;
							case JaldeVia.DataSource.EnReasonForStop.Me2100TemperatureProtection:
								status = EnDaqStatus.Overheated;
								break;
							default:
								status = EnDaqStatus.Failed;
								break;
						}
						action(new DaqStatusChangedEventArgs(e.TimeStamp, status, suspendModeEnabled, expectedDuration));
						break;
					}
			}
		}

		/// <summary>
		/// Keeps the simulation path, file and trade-fair flag in fields, then initializes the data
		/// source. On success it sets up streams, tables and connection state and takes its result
		/// from the layout-dependent step. On failure, the second value returned by Initialize
		/// decides between the error layout and the disable layout. An exception marks the
		/// instrument disconnected and returns a fail tuple.
		/// </summary>
		private ResultTuple ActivateMeaLayoutIndependentModules(string simPath, string simFile, bool tradeFair, bool fromArrival)
		{
			tempPath = simPath;
			tempFile = simFile;
			isTradeFair = tradeFair;
			ResultTuple resultTuple;
			try
			{
				var (deviceResult, flag) = m_DataSource.Initialize(DataAcquisitionSettings.IsRtFeedbackOn(), isMiniHeadWithChannelTest);
				if (deviceResult.IsOK())
				{
					ReconfigureDeviceStreams();
					// Wireless devices drop the digital data out port, if one exists.
					if (m_DataSource.DeviceID.IsWirelessDevice())
					{
						DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Digital);
						if (dataOutPort != null)
						{
							RemoveDataOutPort(dataOutPort);
						}
					}
					InitializeEventTableParameter();
					InitializeRecordingControlSettingsViewModel();
					InitializeSpikeDetectionTimingList();
					SetDeviceIsConnectedState();
					// Runs only after the event table, recording control, spike timing list and
					// connection state are set. Its result becomes this method's result, while the
					// steps after it still run.
					resultTuple = ActivateMeaLayoutDependentModules(fromArrival);
					if (m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
					{
						m_DataAcquisitionViewModel.DaqDisplayViewModel.CopySpikeThresholdsToOverview();
					}
					// Listeners get the data source's current electrode sample rate and tick
					// length in microseconds.
					OnEvtSampleRateChanged(new SampleRateChangedEventArgs(m_DataSource.Property.SampleRateElectrodes, m_DataSource.Property.TickInMicroSec));
					ShowInstrument(isMiniHeadWithChannelTest);
				}
				else
				{
					resultTuple = ResultTuple.CreateFailTuple(deviceResult.Message);
					m_DataAcquisitionViewModel.IsDataAcquisitionConnected = false;
					if (m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
					{
						m_DataAcquisitionViewModel.InitializeRealtimeFeedbackViewModel();
					}
					// When the flag is false, only an already configured instance refreshes its
					// display controls and shows the error layout. When it is true, the event
					// table is set up and the disable layout is shown, told whether the device is
					// a W2100.
					if (!flag)
					{
						if (isConfigured)
						{
							UpdateBranelorDisplayControls();
							SetErrorLayout(setAsOpenedLayout: false);
						}
					}
					else
					{
						InitializeEventTableParameter();
						SetDisableLayout(m_DataSource.DeviceID.IsW2100Device());
					}
					ShowInstrument(isMiniHeadWithChannelTest);
				}
			}
			catch (Exception ex)
			{
				m_DataAcquisitionViewModel.IsDataAcquisitionConnected = false;
				resultTuple = ResultTuple.CreateFailTuple(ex.Message);
			}
			// Runs after success, after failure and after an exception alike. MEA21_256 devices
			// are the only ones skipped here.
			if (!m_DataSource.DeviceID.IsMea21_256Device())
			{
				InitializeDigitalOutViewModelAndStimConfiguration();
			}
			return resultTuple;
		}

		/// <summary>
		/// Wireless and W2100 devices always count as connected. Every other device counts as
		/// connected only when its headstage is.
		/// </summary>
		private void SetDeviceIsConnectedState()
		{
			if (!m_DataSource.DeviceID.IsWirelessDevice())
			{
				if (m_DataSource.DeviceID.IsW2100Device())
				{
					m_DataAcquisitionViewModel.IsDataAcquisitionConnected = true;
				}
				else
				{
					m_DataAcquisitionViewModel.IsDataAcquisitionConnected = m_DataSource.DeviceID.IsHeadstageConnected();
				}
			}
			else
			{
				m_DataAcquisitionViewModel.IsDataAcquisitionConnected = true;
			}
		}

		/// <summary>
		/// Returns true for MC card, USB-ME, MEA1060, MEA21, MEA21 Lite, Peltavik and wireless
		/// devices, and also for CI4600 VDI devices. Any other device gives false.
		/// </summary>
		private bool IsSampleRateAlwaysDependentFromMeaLayoutLibrary()
		{
			if (!m_DataSource.DeviceID.IsMcCardDevice() && !m_DataSource.DeviceID.IsUsbMeDevice() && !m_DataSource.DeviceID.IsMea1060Device() && !m_DataSource.DeviceID.IsMea21Device() && !m_DataSource.DeviceID.IsMea21LiteDevice() && !m_DataSource.DeviceID.IsPeltavikDevice() && !m_DataSource.DeviceID.IsWirelessDevice())
			{
				return m_DataSource.DeviceID.IsCi4600VDIDevice();
			}
			return true;
		}

		/// <summary>
		/// Starts from disabled global controls and the error layout set as opened. It then picks
		/// the first device family that matches, in the order checked. Only the SCU branch can
		/// return a result other than OK. Every branch except the last ends with SetDataSource,
		/// Replace first and then AddOrRemove.
		/// </summary>
		private ResultTuple ActivateMeaLayoutDependentModules(bool fromArrival)
		{
			DisableGlobalInstrumentControls();
			SetErrorLayout(setAsOpenedLayout: true);
			ResultTuple result = ResultTuple.CreateOkTuple();
			// The wireless, CI4600 VDI, MC card, USB-ME, MEA1060 and MEA21 branches share one
			// pattern. A configured instance refreshes its display controls, an unconfigured one
			// sets the electrode sample rate. Afterwards the raw electrode stream's channel state
			// map is applied to the electrode channel group.
			if (m_DataSource.DeviceID.IsWirelessDevice())
			{
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
				}
				else
				{
					SetElectrodeSampleRate();
				}
				MeasureWpaHeadstageLayout();
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				ChangeAdcChannelGroup(rawElectrodeStreamSettings.ChannelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsW2100Device())
			{
				// The analog display layout comes from the first display electrode array layout of
				// the analog stream's MEA layout, at index 0.
				IChannelLayoutDescription channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(analogStreamSettings.DisplayMeaLayout.GetDisplayElectrodeArrayLayout(0));
				UpdateAnalogDisplayLayout(m_DataAcquisitionViewModel.DaqDisplayViewModel, channelLayoutDescription);
				// The headstage scan selects an array, which the realtime feedback follows: its
				// settings are set up first, for the error layout until the scan brings the
				// headstages' layout, and again below for the layout of the scanned headstages.
				SetErrorLayout(setAsOpenedLayout: false);
				InitializeRealtimeFeedbackViewModel();
				InitializeW2100McRackDevice();
				InitializeRealtimeFeedbackViewModel();
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsScuDevice())
			{
				// For an unconfigured instance, the electrode channel count comes from the
				// headstage settings. In multi-instance mode the first valid headstage whose
				// serial number matches the selected one is used, and the loop stops there.
				// Otherwise the last valid headstage enumerated wins. If none matches, the count
				// stays 0.
				if (!isConfigured)
				{
					int numberOfElectrodeChannels = 0;
					foreach (KeyValuePair<string, Me2100HeadstageSetting> headstageSetting in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
					{
						if (m_DataSource.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
						{
							if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageSetting.Value.SerialNumber) && headstageSetting.Value.SerialNumber == m_DataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber)
							{
								numberOfElectrodeChannels = headstageSetting.Value.NumberOfElectrodeChannels;
								break;
							}
						}
						else if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageSetting.Value.SerialNumber))
						{
							numberOfElectrodeChannels = headstageSetting.Value.NumberOfElectrodeChannels;
						}
					}
					// A default layout is built only when none is set. The selected MEA identifier
					// is then taken from whatever layout is present.
					if (rawElectrodeStreamSettings.MeaLayout == null)
					{
						rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetDefaultMeaLayout(m_DataSource.DeviceID.PropDeviceConfig.AdapterType, numberOfElectrodeChannels);
					}
					DataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(rawElectrodeStreamSettings.MeaLayout.MeaID, rawElectrodeStreamSettings.MeaLayout.MeaName);
				}
				// The headstage scan selects an array, which the realtime feedback follows; its
				// settings are set up again below for the layout of the scanned headstages.
				InitializeRealtimeFeedbackViewModel();
				result = InitializeMe2100VirtualDevice();
				// When this check fails, the overview display view model is cleared by setting it
				// to null.
				if (!HasHsAndAudioHasMaxThreeSelectedChannelsLinesEtc())
				{
					m_DataAcquisitionViewModel.SetDaqOverviewDisplayViewModel(null);
				}
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				InitializeRealtimeFeedbackViewModel();
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsMea21_256Device())
			{
				// The layout identifier comes from the recording layout configuration. An
				// unconfigured instance, or one activated on arrival, fills in a missing layout
				// from that identifier and selects it in the MEA configuration view model.
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
				}
				GetRecordingLayoutConfiguration(out var meaID);
				if (!isConfigured || fromArrival)
				{
					if (rawElectrodeStreamSettings.MeaLayout == null)
					{
						rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID(meaID.MeaID);
					}
					(m_DataAcquisitionViewModel.DaqViewModel as MeaConfigCtrlViewModel).SetSelectedMeaID(meaID);
				}
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				InitializeRealtimeFeedbackViewModel();
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsCi4600VDIDevice())
			{
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
				}
				else
				{
					SetElectrodeSampleRate();
				}
				InitializeCi4600VDIDevice();
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				ChangeAdcChannelGroup(rawElectrodeStreamSettings.ChannelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsMcCardDevice())
			{
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
				}
				else
				{
					SetElectrodeSampleRate();
				}
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				ChangeAdcChannelGroup(rawElectrodeStreamSettings.ChannelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsUsbMeDevice())
			{
				// Only the 64, 128 and 256 USB-ME variants set up Me64 resources, and only a
				// configured one checks whether its headstage is optimized. If it is, the audio is
				// configured without writing settings before the audio channels are added.
				bool isDual = false;
				if (m_DataSource.DeviceID.IsUsbMe64Device() || m_DataSource.DeviceID.IsUsbMe128Device() || m_DataSource.DeviceID.IsUsbMe256Device())
				{
					InitializeMe64Resources(isMiniHeadWithChannelTest);
					if (isConfigured)
					{
						isDual = IsHeadstageOptimized();
					}
				}
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
					if (isDual)
					{
						ConfigureAud(null, writeSettings: false);
					}
					m_DataAcquisitionViewModel.InitializeAndAddAudioChannels();
					InitAuxAudioSettings();
				}
				else
				{
					SetElectrodeSampleRate();
				}
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				ChangeAdcChannelGroup(rawElectrodeStreamSettings.ChannelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsMea1060Device())
			{
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
				}
				else
				{
					SetElectrodeSampleRate();
				}
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				ChangeAdcChannelGroup(rawElectrodeStreamSettings.ChannelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else if (m_DataSource.DeviceID.IsMea21Device() || m_DataSource.DeviceID.IsMea21LiteDevice() || m_DataSource.DeviceID.IsPeltavikDevice())
			{
				if (isConfigured)
				{
					UpdateBranelorDisplayControls();
					// A configured MEA21-family instance raises a layout change with the current
					// raw electrode layout and index 0.
					OnEvtMeaLayoutChanged(new MeaLayoutChangedEventArgs(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, 0));
				}
				else
				{
					SetElectrodeSampleRate();
				}
				SetElectrodeSampleRateForW2100AndMcRackDevice();
				ChangeAdcChannelGroup(rawElectrodeStreamSettings.ChannelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);
				InitializeRealtimeFeedbackViewModel();
				SetDataSource(EnStreamSettingsChangedAction.Replace);
				SetDataSource(EnStreamSettingsChangedAction.AddOrRemove);
			}
			else
			{
				// Any other device gets a multiwell layout and audio reconfiguration. This branch
				// does not set the sample rate, channel group or data source.
				m_DataAcquisitionViewModel.InitializeMultiwellLayout(initButtonStates: false, rawElectrodeStreamSettings.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(), ButtonPanelViewModel.EnButtonPanelType.MultiPlate);
				ReconfigureAudioWithTimeMarkerIfNecessary(writeSettings: false);
			}
			return result;
		}

		/// <summary>
		/// Prepares the digital-out bit infos for this device, replaces the digital-out handler and
		/// syncs the bit infos with shared memory. It then downloads stimulus infos and refreshes
		/// the view models.
		/// </summary>
		private void InitializeDigitalOutViewModelAndStimConfiguration()
		{
			// Devices without digital out return here, leaving m_dacqDigitalOutControl unchanged.
			if (!DigitalOutSettings.IsDigOutAvailable(m_DataSource.DeviceID.ProductID))
			{
				return;
			}
			if (m_DataSource.DeviceID.IsMea21_256Device())
			{
				JaldeVia.DataSource.EnStimulationLayoutConfiguration stimulationLayoutConfiguration = m_DataSource.GetStimulationLayoutConfiguration();
				// If the stored MEA21_256 stimulation layout differs from the device's, both info
				// lists are cleared. The empty bit list then makes InitInfos rebuild them below.
				if (stimulationLayoutConfiguration != DataAcquisitionSettings.DigitalOutSettings.StimulationLayoutConfigurationForMea21_256)
				{
					DataAcquisitionSettings.DigitalOutSettings.BitInfos.Clear();
					DataAcquisitionSettings.DigitalOutSettings.StimulusInfos.Clear();
				}
				DataAcquisitionSettings.DigitalOutSettings.SetStimulationLayoutConfigurationForMea21_256(stimulationLayoutConfiguration);
			}
			else
			{
				// Devices other than MEA21_256 always get Unknown. That way a later
				// MEA21_256 session sees a mismatch and resets its infos.
				DataAcquisitionSettings.DigitalOutSettings.SetStimulationLayoutConfigurationForMea21_256(JaldeVia.DataSource.EnStimulationLayoutConfiguration.Unknown);
			}
			// An empty bit list, whether new or cleared above, is rebuilt for the current device.
			if (DataAcquisitionSettings.DigitalOutSettings.BitInfos.Count == 0)
			{
				DataAcquisitionSettings.DigitalOutSettings.InitInfos(m_DataSource.DeviceID);
			}
			// In multi-instance mode, bits on Stimulator9 to Stimulator12 move to
			// ScuStimulatorMultiInstanceMode while that mode is on. When it is off, they move back
			// to Stimulator9 plus VirtualVirtualDevice modulo 4. For example, VirtualVirtualDevice
			// 6 gives 6 % 4 = 2, the enum value two above Stimulator9.
			if (m_DataSource.DeviceID.IsMe2100OrMea2100LpMultiInstance())
			{
				foreach (BitInfo bitInfo in DataAcquisitionSettings.DigitalOutSettings.BitInfos)
				{
					if (IsScuStimulatorMultiInstanceMode && (bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.Stimulator9 || bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.Stimulator10 || bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.Stimulator11 || bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.Stimulator12))
					{
						bitInfo.DigitalOutInstrument = EnDigitalOutInstrument.ScuStimulatorMultiInstanceMode;
					}
					if (!IsScuStimulatorMultiInstanceMode && bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.ScuStimulatorMultiInstanceMode)
					{
						bitInfo.DigitalOutInstrument = EnDigitalOutInstrument.Stimulator9 + bitInfo.VirtualVirtualDevice % 4;
					}
				}
			}
			int virtualVirtualDevice = m_DataSource.DeviceID.GetVirtualVirtualDevice();
			// Each call creates a new handler. Unsubscribing the old one first stops its
			// shared-memory events from reaching this instance.
			if (m_dacqDigitalOutControl != null)
			{
				m_dacqDigitalOutControl.EvtSharedMemoryChanged -= OnEvtSharedMemoryForDigitalOutChanged;
			}
			m_dacqDigitalOutControl = new DigitalOutHandler();
			m_dacqDigitalOutControl.EvtSharedMemoryChanged += OnEvtSharedMemoryForDigitalOutChanged;
			m_dacqDigitalOutControl.Init(base.GlobalEnvironment.MaxInstanceCount, virtualVirtualDevice, DataAcquisitionSettings.DigitalOutSettings.BitInfos);
			// When shared memory names another instance as master, this instance adopts the
			// master's bit infos. Only the master configures the digital outs and updates the
			// selection.
			if (virtualVirtualDevice != m_dacqDigitalOutControl.GetSharedMemoryInfo().VirtualVirtualDeviceOfDigitalOutMaster)
			{
				DataAcquisitionSettings.DigitalOutSettings.BitInfos = m_dacqDigitalOutControl.GetSharedMemoryInfo().BitInfos;
			}
			else
			{
				ConfigureDigitalOuts(fromDownload: false);
				UpdateDigitalOutSelection();
			}
			// Both paths end by downloading stimulus infos and refreshing the digital-out view
			// models.
			DownloadStimulusInfos(fromDownload: false);
			UpdateDigitalOutViewModelFromDaqSettings();
		}

		/// <summary>
		/// Does nothing when the device has no realtime feedback. Otherwise the view model is built
		/// from the digital stream's info stream, cast to InfoStreamAnalog, before the settings are
		/// initialized and the stream is bound.
		/// </summary>
		private void InitializeRealtimeFeedbackViewModel()
		{
			if (!m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
			{
				return;
			}
			CreateRealtimeFeedbackViewModelMultiStream((InfoStreamAnalog)digitalStreamSettings.InfoStream);
			InitializeDataAcquisitionSettings();
			BindRtFeedbackStreamAndFillLayoutSettings(digitalStreamSettings);
		}

		/// <summary>
		/// A configured instance reuses the ID and name of its current raw electrode layout.
		/// Otherwise the predefined layout is chosen from the device's stimulation layout and
		/// adapter type. Six-well, nine-well and other layouts with an adapter not listed leave the
		/// identifier as the parameterless constructor made it.
		/// </summary>
		private void GetRecordingLayoutConfiguration(out MeaIdentifier meaID)
		{
			meaID = new MeaIdentifier();
			if (isConfigured)
			{
				Branelor.MeaConfigurations.MeaLayout meaLayout = rawElectrodeStreamSettings.MeaLayout;
				meaID = new MeaIdentifier(meaLayout.MeaID, meaLayout.MeaName);
				return;
			}
			JaldeVia.DataSource.EnStimulationLayoutConfiguration stimulationLayoutConfiguration = m_DataSource.GetStimulationLayoutConfiguration();
			Branelor.DeviceTools.DeviceID.EnAdapterType adapterType = m_DataSource.DeviceID.PropDeviceConfig.AdapterType;
			if (stimulationLayoutConfiguration == JaldeVia.DataSource.EnStimulationLayoutConfiguration.SingleWell)
			{
				if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256)
				{
					meaID.MeaID = "256MEA_MEA2100";
					meaID.MeaName = "256MEA for MEA2100-256";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256AdapterB)
				{
					meaID.MeaID = "MEA_256MEA_MEA2100_252_6";
					meaID.MeaName = "MEA2100-256MEA ADPTB";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256AdapterC)
				{
					meaID.MeaID = "MEA_256MEA_MEA2100_252_9";
					meaID.MeaName = "MEA2100-256MEA ADPTC";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Linear256)
				{
					meaID.MeaID = "Linear256_MEA2100_256";
					meaID.MeaName = "256MEA for MEA2100-256";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.None && base.GlobalEnvironment.TestMode)
				{
					meaID.MeaID = "Linear256_MEA2100_256";
					meaID.MeaName = "Linear252 MEA2100-256";
				}
				else
				{
					meaID.MeaID = "MEA2100_256MEA";
					meaID.MeaName = "MEA2100_256MEA";
				}
			}
			else if (stimulationLayoutConfiguration == JaldeVia.DataSource.EnStimulationLayoutConfiguration.SixWell)
			{
				if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256)
				{
					meaID.MeaID = "6Well_MEA2100_256";
					meaID.MeaName = "6 Well MEA for MEA2100-256";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.MultiWell256)
				{
					meaID.MeaID = "256_6wellMEA2100";
					meaID.MeaName = "256-6wellMEA";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256AdapterB)
				{
					meaID.MeaID = "MEA_256MEA_MEA2100_252_6";
					meaID.MeaName = "256-6WellMEA ADPTB";
				}
			}
			else if (stimulationLayoutConfiguration == JaldeVia.DataSource.EnStimulationLayoutConfiguration.NineWell)
			{
				if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256)
				{
					meaID.MeaID = "9Well_MEA2100_256";
					meaID.MeaName = "9 Well MEA for MEA2100-256";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.MultiWell256)
				{
					meaID.MeaID = "256_9wellMEA2100";
					meaID.MeaName = "256-9wellMEA";
				}
				else if (adapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.Mea256AdapterC)
				{
					meaID.MeaID = "MEA_256MEA_MEA2100_252_9";
					meaID.MeaName = "256-9WellMEA ADPTC";
				}
			}
		}

		/// <summary>
		/// Runs when shared memory reports a change. It adopts the shared bit infos, then repeats
		/// the same download and view-model refresh that initialization ends with.
		/// </summary>
		private void OnEvtSharedMemoryForDigitalOutChanged(SharedMemoryForDigtialOutEventArgs sharedMemoryForDigitalOutEventArgs)
		{
			DigitalOutSettings digitalOutSettings = DataAcquisitionSettings.DigitalOutSettings;
			List<BitInfo> bitInfos = m_dacqDigitalOutControl.GetSharedMemoryInfo().BitInfos;
			digitalOutSettings.BitInfos = bitInfos;
			DownloadStimulusInfos(fromDownload: false);
			UpdateDigitalOutViewModelFromDaqSettings();
		}

		/// <summary>
		/// When the UI thread is required, only the master-mode refresh is queued asynchronously on
		/// the dispatcher, and the instrument update event is not raised on that path. Otherwise
		/// both run synchronously on the calling thread.
		/// </summary>
		private void UpdateDigitalOutViewModelFromDaqSettings()
		{
			if (isUiThreadRequired)
			{
				base.UI.Dispatcher.BeginInvoke(new Action(UpdateDigitalOutViewModelMasterMode));
				return;
			}
			UpdateDigitalOutViewModelMasterMode();
			UpdateInstrumentsFromDigitalOutSelection();
		}

		private void UpdateDigitalOutViewModelMasterMode()
		{
			// The select view models are rebuilt for the master's virtual device, then the
			// generator view models are rebuilt.
			int virtualVirtualDeviceOfDigitalOutMaster = m_dacqDigitalOutControl.GetSharedMemoryInfo().VirtualVirtualDeviceOfDigitalOutMaster;
			m_DataAcquisitionViewModel.DigitalOutViewModel.DigitalOutSelectViewModel.CreateVMs(virtualVirtualDeviceOfDigitalOutMaster);
			m_DataAcquisitionViewModel.DigitalOutViewModel.DigitalOutGeneratorViewModel.CreateVMs();
		}

		public void UpdateInstrumentsFromDigitalOutSelection()
		{
			// Subscribers receive the current bit info list; with none subscribed nothing happens.
			this.EvtUpdateInstrumentFromDigitalOutSelection?.Invoke(DataAcquisitionSettings.DigitalOutSettings.BitInfos);
		}

		public string GetIfbIOVoltage()
		{
			// Returns "N/A" while no data source exists.
			if (m_DataSource != null)
			{
				return m_DataSource.GetIfbIOVoltage();
			}
			return "N/A";
		}

		public void ConfigureDigitalOuts(bool fromDownload)
		{
			m_dacqDigOutHelper.ConfigureDigitalOuts(fromDownload);
		}

		/// <summary>
		/// Walks the bit infos and the stimulus infos by the same index, so StimulusInfos must hold
		/// at least as many entries as BitInfos. Only digital-out stimulator bits owned by this
		/// instance's virtual device are downloaded.
		/// </summary>
		public void DownloadStimulusInfos(bool fromDownload)
		{
			int virtualVirtualDevice = m_DataSource.DeviceID.GetVirtualVirtualDevice();
			for (int i = 0; i < DataAcquisitionSettings.DigitalOutSettings.BitInfos.Count; i++)
			{
				BitInfo bitInfo = DataAcquisitionSettings.DigitalOutSettings.BitInfos[i];
				StimulusInfo stimulusInfo = DataAcquisitionSettings.DigitalOutSettings.StimulusInfos[i];
				if (bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.DigitalOutStimulator && bitInfo.VirtualVirtualDevice == virtualVirtualDevice)
				{
					// A trigger setup failure shows its message and stops the loop, and the bits
					// after it are not processed.
					DeviceResult deviceResult = m_dacqDigOutHelper.SetDigitalOutStartAndStopTriggerAndRepeat(bitInfo, stimulusInfo);
					if (!deviceResult.IsOK())
					{
						MessageBox.Show(deviceResult.Message);
						break;
					}
					deviceResult = DownloadDigitalOutStimulatorData(bitInfo, stimulusInfo);
					// A data download failure stops the loop silently when not called from a
					// download. When called from a download, it shows the message and returns.
					if (!deviceResult.IsOK())
					{
						if (!fromDownload)
						{
							break;
						}
						MessageBox.Show(deviceResult.Message);
						return;
					}
				}
			}
		}
	}
}
