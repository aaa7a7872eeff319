/*
 * Configures the real-time feedback event detector and forwards the events it detects to the event
 * output port. It polls the RF link status of wireless and W2100 devices on a timer and pushes the
 * result to the view model on the UI thread. It also keeps a list of shared-memory records from
 * other program instances, which it uses to refuse starting acquisition at a different sample rate
 * on the same interface board. It lowers the sample rate during stimulus downloads and restores it
 * afterwards. The remaining methods load the MEA configuration, then build the channel state maps
 * for every data stream and refresh their display controls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Branelor.DataStream;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.DigitalEventTool;
using WelraTra;
using Branelor.InstrumentBase;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using AlnoTra;
using AlnoTra.Common2100Stimulator;
using AlnoTra.SysaLio;
using AlnoTra.SysaLio.DaqConfiguration;
using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.IPC;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition
    {
        /// <summary>
        /// Binds the feedback detector to the analog stream and replaces all event definitions with
        /// an on/off pair for each feedback digital channel. Each pair watches one bit of a
        /// 16-entry bit mask; all other bits are Ignore. For example, with two channels the IDs are
        /// 1 (Feedback 1 On), 2 (Feedback 1 Off), 3 and 4. PopulateDigitalEventsForTrigger later
        /// reads these definitions back.
        /// </summary>
        private void InitializeFeedbackSettings(InfoStreamAnalog infoStreamAnalog)
        {
            feedbackEventDetector.Settings.SetInputStream(infoStreamAnalog);
            feedbackEventDetector.Settings.SetOutputStreamDataSubType(enEventSubType.Virtual);

            // Pre-incremented below, so event IDs start at 1 and run consecutively across the
            // on/off pairs.
            var eventID = 0;

            // Clearing first keeps a repeated call from leaving definitions of an earlier, larger
            // channel count behind.
            feedbackEventDetector.Settings.ClearEventDefinitions();
            // Every definition refers to the stream's first entity; First() throws
            // InvalidOperationException if the stream has no entities.
            var id = infoStreamAnalog.Entities.GetIDs().First();
            var analogChannel = infoStreamAnalog.Entities.GetItem(id);

            for (var i = 0; i < DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.NumberOfDigitalChannels; i++)
            {
                // DigOut[i] indexes a list of exactly 16 entries, so it must be in 0..15 or the
                // list indexer throws ArgumentOutOfRangeException. The on event fires on the
                // rising edge of that bit, and the off event on the falling edge.
                var onEvent = new EventDefinition
                {
                    EventID = ++eventID,
                    DigitalChannelID = analogChannel.ID,
                    Label = $"Feedback {i + 1} On",
                    CombineMode = enCombineMode.AND,
                    BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 16))
                    {
                        [DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.DigOut[i]] = enBitState.RisingEdge
                    }
                };

                feedbackEventDetector.Settings.SetEventDefinition(onEvent);

                var offEvent = new EventDefinition
                {
                    EventID = ++eventID,
                    DigitalChannelID = analogChannel.ID,
                    Label = $"Feedback {i + 1} Off",
                    CombineMode = enCombineMode.AND,
                    BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 16))
                    {
                        [DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.DigOut[i]] = enBitState.FallingEdge
                    }
                };

                feedbackEventDetector.Settings.SetEventDefinition(offEvent);
            }
        }

        /// <summary>
        /// Copies the layout-related fields of the given stream settings onto the event output
        /// port's settings. The channel state map goes through Copy(); a null map stays null.
        /// </summary>
        private void HandleModels(StreamSettings streamSettings)
        {
            var outDataPort = Ports.GetDataOutPort(EnStreamType.Event);
            outDataPort.OutPortStreamSettings.ChannelStateMap = streamSettings.ChannelStateMap?.Copy();
            outDataPort.OutPortStreamSettings.MeaLayout = streamSettings.MeaLayout;
            outDataPort.OutPortStreamSettings.DeviceID = streamSettings.DeviceID;
            // streamSettings must be a SampledDataStreamSettings; otherwise the as-cast yields
            // null and reading SelectedArrayIndex throws.
            outDataPort.OutPortStreamSettings.SelectedArrayIndex = (streamSettings as SampledDataStreamSettings).SelectedArrayIndex;
        }

        /// <summary>
        /// Rebuilds the feedback event info stream so that it lists one InfoEvent per detector
        /// event definition. This only mirrors what InitializeFeedbackSettings defined, so it must
        /// run after that method.
        /// </summary>
        private void PopulateDigitalEventsForTrigger()
        {
            ((InfoStreamEvent) feedbackEventStreamSettings.InfoStream).Entities.Clear();
            SetInfoStreamLabel(feedbackEventStreamSettings);
            feedbackEventStreamSettings.InfoStream.Stream = feedbackEventStreamSettings.StreamID.Guid;
            feedbackEventStreamSettings.InfoStream.SourceStream = Guid.Empty;
            feedbackEventStreamSettings.InfoStream.StreamType = enStreamType.Event;

            ((InfoStreamEvent) feedbackEventStreamSettings.InfoStream).DataSubType = enEventSubType.Virtual;

            foreach (var eventDefinition in feedbackEventDetector.Settings.GetEventDefinitions().Values)
            {
                var channel = new InfoChannel();

                // Looks up the analog channel whose ID matches the definition's DigitalChannelID.
                // If none matches, the event keeps a freshly constructed InfoChannel as its
                // source.
                foreach (var analogChannel in ((InfoStreamAnalog) feedbackStreamSettings.InfoStream).Entities.GetItems().Values)
                {
                    if (analogChannel.ID == eventDefinition.DigitalChannelID)
                    {
                        channel.Copy(analogChannel);
                        break;
                    }
                }

                // The event takes its ID and label from the definition, and its group from the
                // matched channel. It is keyed in SourceChannels by that channel's ID.
                var eventInfoItem = new InfoEvent
                {
                    ID = eventDefinition.EventID,
                    Label = eventDefinition.Label,
                    SourceChannels =
                    {
                        [channel.ID] = channel
                    },
                    GroupID = channel.GroupID,
                    RawDataType = enRawDataType.Int
                };

                ((InfoStreamEvent) feedbackEventStreamSettings.InfoStream).Entities.Add(eventInfoItem);
            }
        }

        /// <summary>
        /// Converts a detected event into a DataEvent&lt;int&gt;, casting every Info element to
        /// int. It sends the same event twice on the event output port: once as event timestamps
        /// and once as trigger timestamps, both tagged with the feedback event stream ID.
        /// </summary>
        private void SendEventTimestamps(DigitalEventTool.DetectEventArgs obj)
        {
            var outDataPort = Ports.GetDataOutPort(EnStreamType.Event);

            var dataEvent = new DataEvent<int>(obj.DataEvent.EventID, obj.DataEvent.TimeStamp,
                                               obj.DataEvent.Duration, obj.DataEvent.Last,
                                               Array.ConvertAll(obj.DataEvent.Info, x => (int) x));

            var eventTimestampsEventArgs = new EventTimestampsEventArgs(feedbackEventStreamSettings.StreamID, dataEvent);
            outDataPort.SendEvtNewEventTimestamps(eventTimestampsEventArgs);

            var triggerEventArgs = new TriggerTimestampsEventArgs(feedbackEventStreamSettings.StreamID, dataEvent);
            outDataPort.SendEvtNewTriggerTimestamps(triggerEventArgs);
        }

        /// <summary>
        /// Runs on each timer tick and hands the actual RF check to a new thread, so the timer
        /// callback returns at once. CheckRfStatus itself marshals its UI updates through the
        /// dispatcher.
        /// </summary>
        private void CheckRfTimer(object sender, ElapsedEventArgs e)
        {
            var checkRfThread = new Thread(CheckRfStatus)
            {
                Name = "StartedFromTimerCallback"
            };
            // The apartment state can only be set before Start; setting it after the thread has
            // started throws.
            checkRfThread.SetApartmentState(ApartmentState.STA);
            checkRfThread.Start();
        }

        /// <summary>
        /// Returns the raw electrode layout together with the array index currently selected in it.
        /// </summary>
        public (MeaLayout, int) GetCurrentMeaLayout() => (rawElectrodeStreamSettings.MeaLayout, rawElectrodeStreamSettings.SelectedArrayIndex);

        /// <summary>
        /// Stops the RF status timer through the view model; does nothing if no view model exists
        /// yet.
        /// </summary>
        public void HandleShutdown() => m_DataAcquisitionViewModel?.SetRfTimer(false);

        /// <summary>
        /// Replaces the cached list with one built from the array. CheckSampleRateForDeviceID
        /// indexes this list by instance index; a null array makes ToList throw.
        /// </summary>
        public void InitializeSharedMemoryInfos(SharedMemoryInfo[] sharedMemoryInfos) => m_sharedMemories = sharedMemoryInfos.ToList();

        public void DisplaySuspendLabel(bool suspended) => OnEvtDisplaySuspendLabel(suspended);

        public void DisplaySuspendTime(long suspendTime) => OnEvtDisplaySuspendTime(suspendTime);

        /// <summary>
        /// Only refreshes the cached shared-memory list; the new rates are compared the next time
        /// CheckSampleRateForDeviceID runs.
        /// </summary>
        public void HandleSampleRateChangeOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos) => m_sharedMemories = sharedMemoryInfos.ToList();

        public void HandleDataAcquisitionRunningChangeOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos) => m_sharedMemories = sharedMemoryInfos.ToList();

        /// <summary>
        /// Another instance changed the selected W2100 headstage. If the instrument window is open,
        /// the headstage shown in this instance's W2100 view is restored asynchronously on the UI
        /// thread.
        /// </summary>
        public void HandleW2100HeadstageSelectedChangedOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos)
        {
            // The as-cast yields null when the DAQ view model is not a W2100 one; the ?. call
            // below then skips the restore.
            W2100ConfigCtrlViewModel w2100ConfigCtrlView = m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel;

            if (!Settings.IsInstrumentWindowOpen)
            {
                return;
            }

            //This is only for the UI and has no impact on the MC_Data process. Don't use invoke because the shared memory thread would wait for the UI changes.
            UI.Dispatcher.BeginInvoke(new Action(() =>
            {
                w2100ConfigCtrlView?.RestoreHeadstage();
            }));
        }

        /// <summary>
        /// An audio-settings change in another instance turns this instance's audio setting off;
        /// the shared-memory array is not read.
        /// </summary>
        public void HandleW2100AudioSettingsChangedOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos) => m_DataAcquisitionViewModel.AudioSettingActive = false;

        public long GetTickInMicroSec() => m_DataSource.Property.TickInMicroSec;

        /// <summary>
        /// For USB ME and W2100 devices, fails if any other instance has acquisition running on the
        /// same interface board at a different electrode sample rate. Example: another instance
        /// runs at 20000 Hz and this one is set to 10000 Hz, so a fail tuple naming both rates is
        /// returned. Equal rates, stopped instances and other device types all pass.
        /// </summary>
        private ResultTuple CheckSampleRateForDeviceID()
        {
            if (m_DataSource.DeviceID.IsUsbMeDevice() || m_DataSource.DeviceID.IsW2100Device())
            {
                for (var i = 0; i < m_sharedMemories.Count; i++)
                {
                    // The entry at this instance's own index is skipped so that the instance is
                    // not compared with itself.
                    if (i == GlobalEnvironment.InstanceIndex)
                    {
                        continue;
                    }

                    var sharedMemoryInfo = m_sharedMemories[i];

                    if (sharedMemoryInfo.IsDataAcquisitionStarted &&
                        sharedMemoryInfo.DeviceInfoPartial.IsSameIFB(m_DataSource.DeviceID))
                    {
                        if (sharedMemoryInfo.SampleRate != m_DataSource.Property.SampleRateElectrodes)
                        {
                            var message = string.Format("The data acquisition device is running at a sample rate of {0} Hz in another instance of Multi Channel Experimenter.\n", sharedMemoryInfo.SampleRate)
                                          + string.Format("Start of the data acquisition is not possible with {0} Hz", m_DataSource.Property.SampleRateElectrodes);

                            return ResultTuple.CreateFailTuple(message);
                        }
                    }
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        public List<W2100StgInfo> GetW2100StgInfos() => m_DataSource.W2100Settings.GetW2100StgInfos();

        public void HandleBeforeStimulusDownload(bool fromSleepMode)
        {
            // Downloads that come out of sleep mode leave the sample rate and the timer alone. The
            // matching after-download call must get the same fromSleepMode value, or
            // m_sampleRateBeforeStimulusDownload would be restored without having been saved.
            if (!fromSleepMode)
            {
                // The RF status timer is switched off during the download. CheckRfStatus also
                // checks timer.Enabled and skips its UI update while it is off, so no status is
                // pushed during the transfer.
                timer.Enabled = false;

                //It is needed to set the sample rate down for the file downloads over slow USB connections
                m_sampleRateBeforeStimulusDownload = m_DataSource.GetSampleRate();
                // Lowering the rate to 1000 Hz keeps the slow USB link free for the stimulus file
                // transfer. The previous rate is saved in m_sampleRateBeforeStimulusDownload first,
                // so that HandleAfterStimulusDownload can restore it.
                m_DataSource.SetSampleRate(1000, true);
            }
        }

        /// <summary>
        /// Undoes HandleBeforeStimulusDownload. It restores the saved sample rate and then enables
        /// the RF timer, regardless of whether the timer was running before the download. With
        /// fromSleepMode set, neither value is touched.
        /// </summary>
        public void HandleAfterStimulusDownload(bool fromSleepMode)
        {
            if (!fromSleepMode)
            {
                m_DataSource.SetSampleRate(m_sampleRateBeforeStimulusDownload, true);
                timer.Enabled = true;
            }
        }

        public List<W2100StgInfo> GetMe2100StgInfos() => m_DataSource.DeviceID.Me2100Settings.GetMe2100StgInfos();

        public bool IsW2100DataSource() => m_DataSource.DeviceID.IsW2100Device();

        public DeviceID GetDeviceID() => m_DataSource.DeviceID;

        /// <summary>
        /// Reads the RF status on the worker thread started by CheckRfTimer, then pushes it to the
        /// view model synchronously through Dispatcher.Invoke. A wireless device yields a single
        /// status with an empty charge string. A W2100 device yields one status and charge entry
        /// per connection.
        /// </summary>
        private void CheckRfStatus()
        {
            Tuple<int, Color>[] statusColorTuples;
            string[] stgCharges;

            if (m_DataSource.DeviceID.IsWirelessDevice())
            {
                statusColorTuples = new Tuple<int, Color>[1];
                stgCharges = new string[1];
                statusColorTuples[0] = CheckWpaConnectionRfStatus();
                stgCharges[0] = string.Empty;

                // The timer is checked after the device query. A stimulus download that starts
                // while the query runs therefore still suppresses the UI update.
                if (!timer.Enabled)
                {
                    return;
                }

                // Invoke blocks this worker thread until the view model has applied the colors and
                // charges.
                UI.Dispatcher.Invoke(() =>
                {
                    m_DataAcquisitionViewModel.SetWpaRfConnectionStatusColorAndChargeString(statusColorTuples, stgCharges);
                });

                return;
            }

            // The m_showMe2100ReferenceElectrodeSubtractionStatus flag suppresses the per-STG
            // status poll for W2100. Non-wireless devices that are not W2100 have no RF status to
            // show.
            if (!m_DataSource.DeviceID.IsW2100Device() || m_showMe2100ReferenceElectrodeSubtractionStatus)
            {
                return;
            }

            // Array lengths follow the number of connection states the data source reports.
            CheckWpaConnectionStatusAndCharge(out statusColorTuples, out stgCharges);

            if (timer.Enabled)
            {
                UI.Dispatcher.Invoke(() =>
                {
                    m_DataAcquisitionViewModel.SetWpaRfConnectionStatusColorAndChargeString(statusColorTuples, stgCharges);
                });
            }
        }

        /// <summary>
        /// Maps the wireless RF status word to a status code and a color. Bit 0 clear gives (3,
        /// Red). Bit 0 set with bit 1 clear gives (2, LawnGreen). Both bits set gives (1, Yellow).
        /// A failed status read gives (4, BlueViolet). For example, status 0b11 returns (1,
        /// Yellow). Higher bits are ignored.
        /// </summary>
        private Tuple<int, Color> CheckWpaConnectionRfStatus()
        {
            if (m_DataSource.GetWpaRfConnectionStatus(out uint status).IsOK())
            {
                Color color;

                var isBidirectionalComType = status & 0b1;
                var isConnected = status & 0b10;

                if (isBidirectionalComType == 0)
                {
                    const int statusCode = 3;
                    color = Colors.Red;
                    return Tuple.Create(statusCode, color);
                }

                if (isConnected == 0)
                {
                    const int statusCode = 2;
                    color = Colors.LawnGreen;
                    return Tuple.Create(statusCode, color);
                }

                {
                    const int statusCode = 1;
                    color = Colors.Yellow;
                    return Tuple.Create(statusCode, color);
                }
            }

            {
                const int statusCode = 4;
                System.Windows.Media.Color color = Colors.BlueViolet;
                return Tuple.Create(statusCode, color);
            }
        }

        /// <summary>
        /// Turns each W2100 connection state into a status code and color, and passes the charge
        /// strings from the data source through unchanged.
        /// </summary>
        private void CheckWpaConnectionStatusAndCharge(out Tuple<int, System.Windows.Media.Color>[] statusColorTuple, out string[] chargeString)
        {
            DeviceResult result = m_DataSource.GetW2100ConnectionStatusAndCharge(out DataSource.EnWpaConnectionState[] connectionStates, out chargeString);

            statusColorTuple = new Tuple<int, Color>[connectionStates.Length];

            for (var i = 0; i < connectionStates.Length; i++)
            {
                Color statusColor;
                int rfStatus;

                // A failed query marks every entry as (555, BlueViolet), whatever state was
                // reported for it.
                if (!result.IsOK())
                {
                    statusColor = Colors.BlueViolet;
                    rfStatus = 555;
                }

                else if (connectionStates[i] == DataSource.EnWpaConnectionState.Disconnected)
                {
                    statusColor = Colors.Red;
                    rfStatus = 333;
                }

                else if (connectionStates[i] == DataSource.EnWpaConnectionState.Standby)
                {
                    statusColor = Colors.Yellow;
                    rfStatus = 111;
                }

                else if (connectionStates[i] == DataSource.EnWpaConnectionState.Sampling)
                {
                    statusColor = Colors.LawnGreen;
                    rfStatus = 222;
                }

                else
                {
                    // Any state other than Disconnected, Standby or Sampling falls through to
                    // (444, Brown).
                    statusColor = Colors.Brown;
                    rfStatus = 444;
                }

                statusColorTuple[i] = Tuple.Create(rfStatus, statusColor);
            }
        }

        /// <summary>
        /// Loads the MEA configuration files from the configured paths and returns a fail tuple
        /// carrying the loader's message if loading fails.
        /// </summary>
        private ResultTuple LoadAndApplyMeaConfiguration(bool deviceIDChanged)
        {
            // When isConfigured is set, the configuration is only reloaded if the device ID
            // changed. The current MEA layout is kept either way.
            if (isConfigured)
            {
                if (deviceIDChanged)
                {
                    var resultReloadConfiguration = m_DataSource.LoadConfiguration(DataAcquisitionSettings.PathToConfigFiles, DataAcquisitionSettings.PathToCustomLayouts);

                    if (!resultReloadConfiguration.IsOK())
                    {
                        return ResultTuple.CreateFailTuple(resultReloadConfiguration.Message);
                    }
                }

                // With isConfigured set and no device change, nothing is loaded at all.
                return ResultTuple.CreateOkTuple();
            }

            var resultLoadConfiguration = m_DataSource.LoadConfiguration(DataAcquisitionSettings.PathToConfigFiles, DataAcquisitionSettings.PathToCustomLayouts);

            if (resultLoadConfiguration.IsOK())
            {
                // The default MEA layout is applied only when
                // IsSampleRateAlwaysDependentFromMeaLayoutLibrary returns true. Otherwise the
                // existing layout in rawElectrodeStreamSettings stays as it is.
                if (IsSampleRateAlwaysDependentFromMeaLayoutLibrary())
                {
                    rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetDefaultMeaLayout();
                }
            }

            else
            {
                return ResultTuple.CreateFailTuple(resultLoadConfiguration.Message);
            }


            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Brings the raw electrode stream and the multiwell view in line with the saved settings.
        /// In order: it applies the saved electrode channel state map, updates the layout, falls
        /// back to a dummy layout, initializes the multiwell layout, fixes the selected array
        /// index, reloads the configuration and refreshes the ADC display.
        /// </summary>
        private void UpdateBranelorDisplayControls()
        {
            rawElectrodeStreamSettings.ChannelStateMap = DataAcquisitionSettings.ElectrodeChannelStateMap;

            UpdateMeaLayout();

            if (rawElectrodeStreamSettings.MeaLayout == null)
            {
                // Without a layout, an 8-electrode linear layout marked invalid is used, so the
                // steps below always have a non-null MeaLayout.
                rawElectrodeStreamSettings.MeaLayout = MeaLayout.GetStandardDummyLinearLayout(valid: false, 8, 0, 8, "Wireless_Mock");
            }

            m_DataAcquisitionViewModel.InitializeMultiwellLayout(false, rawElectrodeStreamSettings.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(),
                                         ButtonPanelViewModel.EnButtonPanelType.DataAcquisition);

            if (rawElectrodeStreamSettings.MeaLayout.MultiWellInfo?.MultiLinearLayoutInfo != null)
            {
                // For multi-linear multiwell layouts, the selection is reset to the smallest
                // ArrayIndex among the electrodes. For example, electrodes on arrays 2 and 3
                // select 2. Min throws if the layout has no electrodes.
                DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = rawElectrodeStreamSettings.MeaLayout.electrodes.Min(e => e.ArrayIndex);
            }

            // The selected array index must be copied into rawElectrodeStreamSettings before the
            // device-ID check and the ADC display update, because both read it.
            rawElectrodeStreamSettings.SelectedArrayIndex = DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex;

            // Called with deviceIDChanged false, so when isConfigured is set this returns without
            // loading; its result is not checked here.
            LoadAndApplyMeaConfiguration(deviceIDChanged: false);

            // The ADC display is only refreshed when the saved electrode channel state map was
            // non-null.
            if (rawElectrodeStreamSettings.ChannelStateMap != null)
            {
                UpdateAdcDisplayControl(rawElectrodeStreamSettings);
            }

            // The view model receives the final selected index, which may have been reset above.
            m_DataAcquisitionViewModel.SetSelectedArrayIndex(DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex);
        }

        /// <summary>
        /// Refreshes the display of each of the eight sideband and auxiliary streams, pairing each
        /// stream with its matching ADC channel group from the data source.
        /// </summary>
        private void UpdateAdditionalAdcSettings()
        {
            UpdateAdcDisplayControl(feedbackStreamSettings, m_DataSource.AdcChannelGroups.FeedbackChannelGroup);
            UpdateAdcDisplayControl(stimulusSidebandDataStreamSettings, m_DataSource.AdcChannelGroups.StgChannelGroup);
            UpdateAdcDisplayControl(scuSidebandDataStreamSettings, m_DataSource.AdcChannelGroups.ScuStgChannelGroup);
            UpdateAdcDisplayControl(qualitySidebandDataStreamSettings, m_DataSource.AdcChannelGroups.QualityChannelGroup);
            UpdateAdcDisplayControl(gyroDataStreamSettings, m_DataSource.AdcChannelGroups.GyroChannelGroup);
            UpdateAdcDisplayControl(acceleroDataStreamSettings, m_DataSource.AdcChannelGroups.AccChannelGroup);
            UpdateAdcDisplayControl(opticalCurrentDataStreamSettings, m_DataSource.AdcChannelGroups.OptoStimChannelGroup);
            UpdateAdcDisplayControl(peltavikQualityDataStreamSettings, m_DataSource.AdcChannelGroups.PeltavikQualityChannelGroup);
        }

        /// <summary>
        /// Sets the channel state maps of the auxiliary, digital, feedback, SCU and Peltavik
        /// quality streams. The configured branch restores the saved auxiliary and digital maps.
        /// The unconfigured branch builds digital defaults from the hardware. Feedback, SCU and
        /// quality maps are then built through the helper, written back to DataAcquisitionSettings,
        /// and shown.
        /// </summary>
        private void InitializeChannelStateMapsToDefaultChannels(bool isDeviceConnected)
        {
            if (isConfigured)
            {
                InitAdcDigitalInChannels();

                analogStreamSettings.ChannelStateMap = DataAcquisitionSettings.AuxiliaryChannelStateMap;

                UpdateAuxDisplayControl(DataAcquisitionSettings.AuxiliaryChannelStateMap, m_DataSource.AdcChannelGroups.AnalogChannelGroup);

                // The saved map's channel ID keys are copied into a new list, which resets the
                // digital layout.
                List<int> digitalChannelIDs = new List<int>(DataAcquisitionSettings.DigitalChannelStateMap.ChannelIDs.Keys);
                ResetDigitalLayout(digitalChannelIDs);

                digitalStreamSettings.ChannelStateMap = DataAcquisitionSettings.DigitalChannelStateMap;
            }

            else
            {
                InitAdcDigitalInChannels();

                if (!m_DataSource.DeviceID.IsMea21_256Device())
                {
                    InitAdcDigitalOutDefault();
                }

                // Without a saved configuration, the digital layout is built from the hardware IDs
                // the device reports as available.
                List<int> digOutputChannelIDs = m_DataSource.AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs();
                ResetDigitalLayout(digOutputChannelIDs);

                UpdateDigitalChannelStateMap();
            }

            // MEA21_256 devices get the default digital-out setup and the auxiliary display only
            // in the isConfigured case.
            if (!m_DataSource.DeviceID.IsMea21_256Device())
            {
                UpdateAdcDisplayControl(analogStreamSettings);
            }

            else if (isConfigured)
            {
                InitAdcDigitalOutDefault();
                UpdateAdcDisplayControl(analogStreamSettings);
            }

            UpdateAdcDisplayControl(digitalStreamSettings);

            // The saved feedback map is used only when isConfigured is set and no device is
            // connected. Otherwise the map is rebuilt from the device, and in both cases it is
            // then updated and saved back.
            if (isConfigured && !isDeviceConnected)
            {
                feedbackStreamSettings.ChannelStateMap = DataAcquisitionSettings.FeedbackChannelStateMap;
            }

            else
            {
                m_dacqChannelStateMapHelper.SetFeedbackChannelStateMap(feedbackStreamSettings);
            }

            m_dacqChannelStateMapHelper.SetFeedbackLayout(feedbackStreamSettings, IsW2100MultiWellMode);
            DataAcquisitionSettings.FeedbackChannelStateMap = feedbackStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(feedbackStreamSettings);

            // Only when isConfigured is set and no device is connected does the saved SCU map
            // become the starting point. SetScuChannelStateMap below runs in every case, and its
            // result is written back to the settings.
            if (isConfigured && !isDeviceConnected)
            {
                scuSidebandDataStreamSettings.ChannelStateMap = DataAcquisitionSettings.ScuChannelStateMap;
            }

            m_dacqChannelStateMapHelper.SetScuDataStreamLayout(scuSidebandDataStreamSettings, IsScuStimulatorMultiInstanceMode);
            m_dacqChannelStateMapHelper.SetScuChannelStateMap(scuSidebandDataStreamSettings);
            DataAcquisitionSettings.ScuChannelStateMap = scuSidebandDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(scuSidebandDataStreamSettings);

            // Unlike the feedback and SCU maps, the Peltavik quality map is never restored from
            // settings; it is always rebuilt and then saved.
            m_dacqChannelStateMapHelper.SetPeltavikQualityLayout(peltavikQualityDataStreamSettings);
            m_dacqChannelStateMapHelper.SetPeltavikQualityChannelStateMap(peltavikQualityDataStreamSettings);

            DataAcquisitionSettings.PeltavikQualityChannelStateMap = peltavikQualityDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(peltavikQualityDataStreamSettings);
        }

        /// <summary>
        /// Rebuilds the stimulus sideband, quality, gyro, accelerometer and optical-current
        /// streams. For each stream it sets the layout first, then the channel state map, stores
        /// that map in DataAcquisitionSettings, and refreshes the stream's display.
        /// </summary>
        private void UpdateAllChannelStateMapsForDisplayControls()
        {
            // The sideband layout is derived from the raw electrode settings, so those must
            // already hold the current layout.
            m_dacqChannelStateMapHelper.SetSidebandLayout(stimulusSidebandDataStreamSettings, rawElectrodeStreamSettings, IsW2100MultiWellMode);

            var numberOfArrays = rawElectrodeStreamSettings.MeaLayout.GetNumberOfArrays();
            // The sideband map must be sized to the number of arrays in the current layout, so
            // rawElectrodeStreamSettings.MeaLayout must already be set.
            m_dacqChannelStateMapHelper.SetSidebandChannelStateMap(stimulusSidebandDataStreamSettings, numberOfArrays);

            DataAcquisitionSettings.StgSidebandChannelStateMap = stimulusSidebandDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(stimulusSidebandDataStreamSettings);
            // Initialize event tool since its channel state map have changed since last run
            M2100StimulatorBase.SetupDigitalEventTool(stgSidebandEventDetector, stimulusSidebandDataStreamSettings.MeaLayout, (InfoStreamAnalog) stimulusSidebandDataStreamSettings.InfoStream, false);

            m_dacqChannelStateMapHelper.SetW2100QualityLayout(qualitySidebandDataStreamSettings);
            m_dacqChannelStateMapHelper.SetQualityChannelStateMap(qualitySidebandDataStreamSettings);
            DataAcquisitionSettings.QualitySidebandChannelStateMap = qualitySidebandDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(qualitySidebandDataStreamSettings);

            m_dacqChannelStateMapHelper.SetW2100GyroLayout(gyroDataStreamSettings);
            // Gyro and accelerometer use the data source's upsampled physical unit factors,
            // whereas the optical-current stream uses the plain opto-stim factors.
            gyroDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.UpsampledPhysicalUnitFactorsGyro;
            m_dacqChannelStateMapHelper.SetGyroChannelStateMap(gyroDataStreamSettings);
            DataAcquisitionSettings.GyroChannelStateMap = gyroDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(gyroDataStreamSettings);

            m_dacqChannelStateMapHelper.SetW2100AccLayout(acceleroDataStreamSettings);
            acceleroDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.UpsampledPhysicalUnitFactorsAcc;
            m_dacqChannelStateMapHelper.SetAccChannelStateMap(acceleroDataStreamSettings);
            DataAcquisitionSettings.AccChannelStateMap = acceleroDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(acceleroDataStreamSettings);

            m_dacqChannelStateMapHelper.SetW2100OptoStimLayout(opticalCurrentDataStreamSettings);
            // The handler is set before the channel state map is built, the same order used for
            // the gyro and accelerometer streams.
            opticalCurrentDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsOptoStim;
            m_dacqChannelStateMapHelper.SetOptoStimChannelStateMap(opticalCurrentDataStreamSettings);

            DataAcquisitionSettings.OptoStimChannelStateMap = opticalCurrentDataStreamSettings.ChannelStateMap;
            UpdateAdcDisplayControl(opticalCurrentDataStreamSettings);
        }
    }
}
