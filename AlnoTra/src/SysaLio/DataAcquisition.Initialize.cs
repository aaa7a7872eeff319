/*
 * Initializes the data acquisition instrument for a given device and prepares the methods that
 * configure its output streams. Initialize stores the mode flags and settings paths, then creates
 * or reuses m_DataSource through CreateNewDataSourceOnInit. Everything it builds afterwards reads
 * that field: the view model, feedback, dig-out and channel state map helpers, and the event
 * subscriptions in PerformConfigServices. It then switches to idle and reconfigures the IO boxes,
 * and its result sets isDeviceAvailableOnStart. The static helpers fill InfoChannel entries with
 * conversion factor, unit exponent, tick and label from a stream's PhysicalUnitInfoHandler and
 * MeaLayout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using Tools = Branelor.Tools;

namespace AlnoTra.SysaLio
{
	public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
	{
        #region DataAcquisition Class Overrides

        /// <summary>
        /// Returns the result of the idle transition if that fails, otherwise the result of the
        /// IO-box reconfiguration. It returns a failure tuple if multi-instance preparation found
        /// no connected headstage or a file was missing. Order matters: the data source must be
        /// settled before the view model, helpers and event subscriptions capture m_DataSource.
        /// </summary>
        public Tools.ResultTuple Initialize(bool forceNewDevID,
                                            DeviceID deviceId,
                                            DeviceManager deviceManager,
                                            string configurationFilePath,
                                            string userConfigFile,
                                            string customLayoutDir,
                                            string pathToRackSettingFiles,
                                            string firmwarePath,
                                            string replayerDataFilePath,
                                            string simulationFilename,
                                            bool tradeFairMode,
                                            bool useLinearAmplifierLayoutSettings,
                                            bool isSingleMultiWellMode,
                                            bool isMe2100MultiInstanceMode,
                                            bool scuStimulatorMultiMode,
                                            bool enableAccelerator,
                                            bool enableImpossibleMode,
                                            bool enableHighQuality)
        {
            this.enableAccelerator = enableAccelerator;
            this.enableImpossibleMode = enableImpossibleMode;
            this.enableHighQuality = enableHighQuality;

            this.isW2100MultiWell = isSingleMultiWellMode;
            this.isMe2100MultiInstance = isMe2100MultiInstanceMode;
            this.IsScuStimulatorMultiInstanceMode = scuStimulatorMultiMode;

            // Paths are stored on the settings object before anything reads configuration,
            // firmware or calibration files.
            DataAcquisitionSettings.PathToConfigFiles = configurationFilePath;
			DataAcquisitionSettings.UserConfigFilePath = userConfigFile;
			DataAcquisitionSettings.FirmwareFilePath = firmwarePath;
			DataAcquisitionSettings.PathToCustomLayouts = customLayoutDir;
			DataAcquisitionSettings.GE2100CalibrationFilePath = pathToRackSettingFiles;
			_traceSwitch.Level = GlobalEnvironment.TraceLevel;

			Tools.ResultTuple result;
			var isOkToInitialize = true;

			// Can replace m_DataSource and clear isOkToInitialize. The returned flag is true only
			// when a new data source was forced, and it is passed on to StateChangeToIdle.
			var forceNewDevIdLocal = CreateNewDataSourceOnInit(forceNewDevID, deviceId, ref isOkToInitialize);

			this.m_ManagerInstance = deviceManager;
			this.m_ManagerInstance.EvtDeviceArrival += OnDeviceArrival;
			this.m_ManagerInstance.EvtDeviceRemoval += OnDeviceRemoval;

			this.isUsbMeLinearLayout = useLinearAmplifierLayoutSettings;

			// Built after CreateNewDataSourceOnInit so it receives the current data source rather
			// than the one from an earlier initialization.
			m_DataAcquisitionViewModel = new DataAcquisitionViewModel(this, DataAcquisitionSettings, m_DataSource);

            DacqRtFeedback = new DacqRealtimeFeedback(m_DataAcquisitionViewModel, DataAcquisitionSettings, rawElectrodeStreamSettings);

			// dig out
			m_dacqDigOutHelper = new DacqDigOutHelper(m_DataSource, scuStimulatorMultiMode, GetBitInfos());
            m_dacqChannelStateMapHelper = new DacqChannelStateMapHelper(m_DataSource);

            ReadAndSetEarlyDataAcquirerSettings();

			timer.Enabled = false;

            // Subscriptions are attached before StateChangeToIdle and the IO-box reconfiguration
            // run.
            PerformConfigServices();

            try
			{
				// On failure the method returns at once and skips the IO-box setup, marking the
				// device unavailable.
				var stateResult = StateChangeToIdle(forceNewDevIdLocal);
				if(!stateResult.IsOK())
				{
					isDeviceAvailableOnStart = false;
					return stateResult;
				}

                if (deviceId != null && deviceId.IsW2100Device())
				{
					var sharedMemoryInfoList = m_sharedMemories;
                    // For a W2100 device, an instance with a nonzero InstanceIndex takes its
                    // sample rate from the first shared memory entry. A rate of 0 there leaves the
                    // data source's rate unchanged.
                    if (GlobalEnvironment.InstanceIndex != 0)    //slave
					{
                        if (sharedMemoryInfoList[0].SampleRate != 0)
                        {
                            m_DataSource.SetSampleRate(sharedMemoryInfoList[0].SampleRate, false);
                        }
					}
				}

				// isOkToInitialize is false only when PrepareConnectionToMultiInstanceDevice found
				// no connected headstage. In that case no reconfiguration is attempted.
				if(isOkToInitialize)
				{
					// ME2100 - always reset and apply state machine settings
					result = ReconfigureIOBoxesAggregatedList(replayerDataFilePath, simulationFilename, tradeFairMode, false);
				}
				else
				{
					// If DeviceID is null, the null-conditional yields null and the message
					// carries no serial number.
					result = Tools.ResultTuple.CreateFailTuple("Headstage " + m_DataSource.DeviceID?.Me2100Settings.SelectedMultiInstanceSerialNumber + " not present");
				}
			}
			catch(FileNotFoundException ex)
			{
				// Only FileNotFoundException is converted to a failure tuple; other exceptions
				// propagate to the caller.
				result = Tools.ResultTuple.CreateFailTuple("File not found: " + ex.Message);
			}

			// Also reached on the failure paths above, so availability always mirrors the returned
			// result except on an early return or exception.
			isDeviceAvailableOnStart = result.IsOK();
			return result;
		}

		/// <summary>
		/// Routes each data source event to its handler, so m_DataSource must already be assigned.
		/// The handler names do not follow the event names one to one, so check the pairing before
		/// changing a handler.
		/// </summary>
		private void PerformConfigServices()
		{
			m_DataSource.EvtDataLoss += OnDataLoss;
			m_DataSource.EvtDeviceError += OnDeviceError;
			m_DataSource.EvtDataSegmentTick += OnSegmentTick;
			m_DataSource.EvtElectrodeChannelDataI += MeaAnalogSettings_EvtAcquisition;
			m_DataSource.EvtAuxiliaryChannelDataI += auxAnalogSettings_EvtAcquisition;
			m_DataSource.EvtDigitalChannelDataI += DigitalEventSettings_EvtAcquisition;
			m_DataSource.EvtFeedbackChannelDataI += MeaAnalogOverviewSettings_EvtAcquisition;
			m_DataSource.EvtStgStatusChannelDataI += AuxAnalogOverviewSettings_EvtAcquisition;
			m_DataSource.EvtScuStatusChannelDataI += ParentOnDataAcquired;
			m_DataSource.EvtQualityChannelDataI += ParentOnContinuousData;
            m_DataSource.EvtAccChannelDataI += ParentOnTriggerData;
            m_DataSource.EvtGyroChannelDataI += ParentOnTriggerOutData;
            m_DataSource.EvtOptoStimCurrentChannelDataI += ParentOnAnalogData;
            m_DataSource.EvtPeltavikQualityChannelDataI += ParentOnAnalogTriggerData;

            m_DataSource.EvtState += OnEvtMeasurementStateChanged;
            m_DataSource.EvtMiniRecordingFinished += DataSource_EvtMiniRecordingFinished;
		}

        /// <summary>
        /// Relays the data source's mini recording event to this instrument's own subscribers. With
        /// none attached, the null-conditional makes it a no-op.
        /// </summary>
        private void DataSource_EvtMiniRecordingFinished()
        {
            EvtMiniRecordingFinished?.Invoke();
        }

        /// <summary>
        /// With a null deviceID nothing changes and false is returned, leaving isOkToInitialize
        /// true. Example: forceNewDevID false and no existing data source creates a new source and
        /// returns false. forceNewDevID true always creates one and returns true.
        /// </summary>
        private bool CreateNewDataSourceOnInit(bool forceNewDevID, DeviceID deviceID, ref bool isOkToInitialize)
        {
            if (deviceID == null)
                return false;

            var forceNewDevIdLocal = (m_DataSource == null) || forceNewDevID;
            if (forceNewDevIdLocal)
            {
                m_DataSource = new DataSource(deviceID);
                DataAcquisitionSettings.UserDefinedName = deviceID.ProductName;

                // Only a forced rebuild copies Me2100Settings across. A source created because
                // none existed keeps whatever the DataSource constructor set up.
                if (forceNewDevID)
                {
                    m_DataSource.Me2100Settings = deviceID.Me2100Settings;
                    return true;
                }

                // A newly created source skips the USB info, SCU channel and multi-instance steps
                // below, so isOkToInitialize stays true.
                return false;
            }

            // When reusing the source, USB info is filled in only if missing, so existing USB info
            // is kept.
            if (m_DataSource.DeviceID.DeviceUsbInfo == null)
            {
                m_DataSource.DeviceID.DeviceUsbInfo = deviceID.DeviceUsbInfo;
            }

            if (deviceID.IsScuDevice())
            {
                SetSelectedChannelsFromScanDeviceID(deviceID);
            }

            // Multi-instance preparation runs only on this reuse path and is the only place that
            // can set isOkToInitialize to false.
            isOkToInitialize = PrepareConnectionToMultiInstanceDevice();
            return false;
        }

        /// <summary>
        /// Carries the channel selection of headstages already known to the data source over to the
        /// matching headstages of the scan result, then adopts the scan's settings. Headstages
        /// present only in the old settings are dropped. Those present only in the scan keep their
        /// scanned selection.
        /// </summary>
        private void SetSelectedChannelsFromScanDeviceID(DeviceID scanDeviceID)
        {
            foreach (var headstage in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
            {
                if (scanDeviceID.Me2100Settings.HeadstageSettings.ContainsKey(headstage.Key))
                {
                    // Copies by index up to the old selection's count, so the scanned selection
                    // list must be at least that long or the indexer throws.
                    for (int channelId = 0; channelId < headstage.Value.ChannelSelection.Count; channelId++)
                    {
                        scanDeviceID.Me2100Settings.HeadstageSettings[headstage.Key].ChannelSelection[channelId] = headstage.Value.ChannelSelection[channelId];
                    }
                }
            }

            m_DataSource.DeviceID.Me2100Settings = scanDeviceID.Me2100Settings;
        }

        /// <summary>
        /// Reports true when the default MEA layout's array type name differs from the layout
        /// currently set on the raw electrode stream.
        /// </summary>
        private bool IsHeadstageOptimized()
        {
            bool isOptimized = false;
            if (m_DataSource.MeaConfiguration.GetDefaultMeaLayout().ArrayTypeName !=
                rawElectrodeStreamSettings.MeaLayout.ArrayTypeName)
            {
                isOptimized = true;
            }

            return isOptimized;
        }
        
        /// <summary>
        /// Removes the BioAnalogData output port for some device types, then sets up feedback,
        /// status, digital, auxiliary, dig-out and quality channels according to what the device
        /// type supports.
        /// </summary>
        private void ReconfigureVersions(bool isUsbMeLinearLayout)
        {

            // USB-ME 64/128/256 lose the BioAnalogData port only with the linear layout. USB-ME
            // 16/32 and CI4600VDI always lose it. Other devices keep it. A missing port is
            // ignored.
            if (m_DataSource.DeviceID.IsUsbMe64Device() || m_DataSource.DeviceID.IsUsbMe128Device() || m_DataSource.DeviceID.IsUsbMe256Device())
            {
                if (isUsbMeLinearLayout)
                {
                    // remove stream
                    var outPort = Ports.GetDataOutPort(EnStreamType.BioAnalogData);
                    if (outPort != null)
                        RemoveDataOutPort(outPort);
                }
            }
            else if (m_DataSource.DeviceID.IsUsbMe16Device() || m_DataSource.DeviceID.IsUsbMe32Device())
            {
                var outPort = Ports.GetDataOutPort(EnStreamType.BioAnalogData);
                if (outPort != null)
                    RemoveDataOutPort(outPort);
            }
            else if (m_DataSource.DeviceID.IsCi4600VDIDevice())
            {
                var outPort = Ports.GetDataOutPort(EnStreamType.BioAnalogData);
                if (outPort != null)
                    RemoveDataOutPort(outPort);
            }

            // Feedback is always reconfigured first, and its buffer is unchecked when the device
            // reports no realtime feedback.
            ReconfigureFeedback();
            if (!m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
            {
                UncheckFeedbackBuffer();
            }

            // W2100 devices skip STG status, digital and SCU stream setup; their auxiliary
            // channels are read by every layout update of their headstages' scan.
            if (!m_DataSource.DeviceID.IsW2100Device())
            {
                ReconfigureStgStatus();
                UpdateDigitalChannelStateMap();
                ReconfigureScuHardware();
            }

            // Runs for every device type, W2100 included.
            UpdateAuxiliaryChannelStateMap();

            // Dig-out and quality channels are set up only for devices outside the W2100, MEA21
            // (all three variants) and SCU types.
            if (!(m_DataSource.DeviceID.IsW2100Device() || m_DataSource.DeviceID.IsMea21Device() || m_DataSource.DeviceID.IsMea21LiteDevice() || m_DataSource.DeviceID.IsMea21_256Device() || m_DataSource.DeviceID.IsScuDevice()))
            {
                ReconfigureDigitalOutChannels();
                ReconfigureQualityChannels();
            }
        }

        /// <summary>
        /// Narrows an SCU device in ME2100 multi-instance mode to one headstage. Returns false only
        /// when no headstage is connected; other devices and modes always return true.
        /// </summary>
        private bool PrepareConnectionToMultiInstanceDevice()
        {
            var isOkToInitialize = true;

            if (isMe2100MultiInstance && m_DataSource.DeviceID.IsScuDevice())
            {
                bool selectedDeviceIsConnected = false;
                foreach (var headstage in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
                {
                    if (m_DataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber == headstage.Value.SerialNumber &&
                        headstage.Value.Connected)
                    {
                        selectedDeviceIsConnected = true;
                        break;
                    }
                }

                // If the selected serial is connected, every other headstage is marked
                // disconnected and unselected but stays in the dictionary.
                if (selectedDeviceIsConnected)
                {
                    foreach (var headstage in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
                    {
                        if (m_DataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber != headstage.Value.SerialNumber)
                        {
                            headstage.Value.Connected = false;
                            headstage.Value.Selected = false;
                        }
                    }
                }
                else
                {
                    bool headstageConnected = false;
                    foreach (var headstage in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
                    {
                        if (headstage.Value.Connected)
                        {
                            headstageConnected = true;
                            break;
                        }
                    }

                    // Otherwise the first connected headstage, in dictionary enumeration order,
                    // becomes the selected one and the only entry left.
                    if (headstageConnected)
                    {
                        foreach (var headstage in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
                        {
                            if (headstage.Value.Connected)
                            {
                                // The break right after Clear and Add is required: a Dictionary
                                // enumerator throws on the next MoveNext once the collection has
                                // changed. The KeyValuePair copy still holds the key and value
                                // being re-added.
                                m_DataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber = headstage.Value.SerialNumber;
                                m_DataSource.DeviceID.Me2100Settings.HeadstageSettings.Clear();
                                m_DataSource.DeviceID.Me2100Settings.HeadstageSettings.Add(headstage.Key, headstage.Value);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // No headstage connected, so Initialize will report the selected headstage
                        // as not present.
                        isOkToInitialize = false;
                    }
                }
            }

            return isOkToInitialize;
        }

        /// <summary>
        /// In trade fair mode the raw electrode layout is left as it is. The auxiliary analog
        /// layout is replaced in the non-linear branch regardless of that mode.
        /// </summary>
        private void ReconfigureLayout(bool isUsbMeLinearLayout)
        {
            if (isUsbMeLinearLayout)
            {
                if (!isTradeFair)
                {
                    // Looks the layout up by the predefined ID "Linear64".
                    rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID("Linear64");
                }
            }
            else
            {
                if (!isTradeFair)
                {
                    rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetDefaultLayoutLayout();
                }
                analogStreamSettings.MeaLayout = MeaLayout.GetStandardDummyLinearLayout(true, 4, 60, 8, "Aux");
            }
        }

        #endregion

        /// <summary>
        /// Gives the auxiliary analog stream two layouts: DisplayMeaLayout covers only the selected
        /// auxiliary hardware IDs, while MeaLayout covers all of them. This lets display and data
        /// mapping differ.
        /// </summary>
        private void ReconfigureStreamSettingsMapping()
        {
            var channelMappings = DataAcquisitionSettings.GetSelectedAuxiliaryHardwareIDs();

            // Each entry is copied into a new Tuple keyed by hardware ID. Add throws on a
            // duplicate key, which cannot occur when the source is itself keyed by ID.
            Dictionary<int, Tuple<bool, string>> lastDigOutChannelMappings = new Dictionary<int, Tuple<bool, string>>();
            foreach (var auxiliaryChannel in channelMappings)
            {
                lastDigOutChannelMappings.Add(auxiliaryChannel.Key, Tuple.Create(auxiliaryChannel.Value.Item1, auxiliaryChannel.Value.Item2));
            }

            analogStreamSettings.DisplayMeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(lastDigOutChannelMappings);
            Dictionary<int, Tuple<bool, string>> all = DataAcquisitionSettings.GetAllAuxiliaryHardwareIDs();
            analogStreamSettings.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(all);
        }

        /// <summary>
        /// Refreshes unit, factor and tick on the existing entities. The InfoStream must be an
        /// InfoStreamAnalog or the cast throws.
        /// </summary>
        private void SetPhysicalUnitInfos(SampledDataStreamSettings streamSettings)
        {
            foreach (var channelInfo in ((InfoStreamAnalog)streamSettings.InfoStream).Entities)
            {
                SetPhysicalUnitInfo(streamSettings.PhysicalUnitInfoHandler, channelInfo);
            }
        }

        /// <summary>
        /// Updates only the tick of each existing entity, and requires an InfoStreamAnalog just
        /// like SetPhysicalUnitInfos.
        /// </summary>
        private void ConfigureAuxiliaryStreamInfos(SampledDataStreamSettings streamSettings)
        {
            foreach (var channelInfo in ((InfoStreamAnalog)streamSettings.InfoStream).Entities)
            {
                ConfigureAuxiliaryInfoStreamInfos(streamSettings.PhysicalUnitInfoHandler, channelInfo);
            }
        }

        /// <summary>
        /// Rebuilds the stream's channel list from scratch: one InfoChannel per active channel in
        /// ChannelStateMap that also has an electrode in MeaLayout. A null ChannelStateMap leaves
        /// the list empty.
        /// </summary>
        private void ConfigureInfoStream(SampledDataStreamSettings streamSettings)
        {
            // The label is set first and the stream GUIDs are reset to Guid.Empty before the raw
            // data type is chosen.
            base.SetInfoStreamLabel(streamSettings);

            // set Raw data type
            streamSettings.InfoStream.Stream = Guid.Empty;
            streamSettings.InfoStream.SourceStream = Guid.Empty;

            SetRawDataType(streamSettings);

            ((InfoStreamAnalog)streamSettings.InfoStream).Entities.Clear();

            if (streamSettings.ChannelStateMap != null)
            {
                foreach (var channel in streamSettings.ChannelStateMap.ChannelIDs)
                {
                    if (channel.Value == ChannelStateMap.EnChannelState.Active)
                    {
                        // The ID is assigned before SetPhysicalUnitInfo, which sets ADC bits,
                        // factor, tick and unit. The defaults below do not touch those fields.
                        var info = new InfoChannel { ID = channel.Key };

                        SetPhysicalUnitInfo(streamSettings.PhysicalUnitInfoHandler, info);

                        // Standard defaults
                        info.ADZero = 0;
                        info.HighPassFilterCutOffFrequency = -1;
                        info.HighPassFilterOrder = -1;
                        info.HighPassFilterType = string.Empty;
                        info.Label = string.Empty;

                        // Channels without an electrode for their hardware ID are dropped, so
                        // inactive and unmapped channels never appear in the stream.
                        var electrode = streamSettings.MeaLayout.GetElectrodeFromHardwareID(channel.Key);
                        if (electrode != null)
                        {
                            info.GroupID = streamSettings.MeaLayout.GetArrayID(channel.Key);
                            info.ElectrodeGroup = streamSettings.MeaLayout.GetElectrodeGroupID(channel.Key);
                            // With multi-linear layout info the label is the headstage serial, a
                            // space and the electrode name, for example "1234 E5". Otherwise it is
                            // the electrode name alone.
                            info.Label = ((streamSettings.MeaLayout.MultiWellInfo?.MultiLinearLayoutInfo != null) ? 
                                streamSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumberForHwID(channel.Key) + " " : "") + 
                                electrode.Name;
                            info.LowPassFilterCutOffFrequency = -1;
                            info.LowPassFilterOrder = -1;
                            info.LowPassFilterType = string.Empty;
                            info.RawDataType = enRawDataType.Int;  //higher resolution, better precision for downsampled signals - errors in data processing chain
                            ((InfoStreamAnalog)streamSettings.InfoStream).Entities.Add(info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no handler the channel gets factor 0, tick 0 and a unitless Unit with exponent 0.
        /// The ADC bits are not set in that case.
        /// </summary>
        private static void SetPhysicalUnitInfo(PhysicalUnitInfoHandler physicalUnitInfo, InfoChannel info)
        {
            if (physicalUnitInfo == null)
            {
                info.ConversionFactor = 0L;
                info.Tick = 0;
                info.Unit = new Unit(enUnit.UnitNone, 0);
                return;
            }

            info.ADCBits = physicalUnitInfo.NumberOfAdcBits;

            decimal conversionFactor = physicalUnitInfo.GetConversionFactor();
            // Initial value by truncation; one of the branches below always overwrites it.
            info.ConversionFactor = (long) conversionFactor;

            (long ConversionFactor, int Exponent, string UnitLiteral) conversionFactorWithExponent = physicalUnitInfo.ConversionFactors.GetConversionFactorAsLongIntegralWithExp();
            // Factors below 1 whose integral form is also below 1 are scaled by 10^9 and the
            // exponent is lowered by 9. For example, 0.0000125 gives 12500 with exponent e−9.
            // Digits past the ninth decimal place are truncated.
            if (conversionFactor < decimal.One && conversionFactorWithExponent.ConversionFactor < 1)
            {
                int maxDecimalPlaces = 9;
                conversionFactor *= (long)Math.Pow(10, maxDecimalPlaces);
                info.ConversionFactor = (long)conversionFactor;
                conversionFactorWithExponent.Exponent -= maxDecimalPlaces;
            }
            else
            {
                // Otherwise the integral factor from the handler is used as returned, with its
                // exponent.
                info.ConversionFactor = conversionFactorWithExponent.ConversionFactor;
            }

            if (physicalUnitInfo.GetSampleRate() != 0.0M)
            {
                // Tick is 1,000,000 divided by the sample rate, truncated. At 25000 it is 40; at
                // 30000 it is 33. A rate of 0 leaves Tick as it was.
                info.Tick = (long)(1000000M / physicalUnitInfo.GetSampleRate());
            }

            // Only "V", "A", "g" and "°/s" map to a unit; every other string gives UnitNone.
            enUnit unit = enUnit.UnitNone;
			if(physicalUnitInfo.Unit == "V")
			{
				unit = enUnit.UnitV;
			}
            else if(physicalUnitInfo.Unit == "A")
            {
                unit = enUnit.UnitA;
            }
            else if (physicalUnitInfo.Unit == "g")
            {
                unit = enUnit.UnitG;
            }
            else if (physicalUnitInfo.Unit == "°/s")
            {
                unit = enUnit.UnitRps;
            }
            else if (physicalUnitInfo.Unit == "unknown" || physicalUnitInfo.Unit == "N/A")
            {
                //in case we have no connection or no channels are selected, we just indicate a raw value, have a look at scu or real-time feedback back for example.
                unit = enUnit.UnitNone;
            }
            else
            {
                unit = enUnit.UnitNone;
            }
			// Uses the exponent as adjusted by the scaling branch above.
			info.Unit = new Unit(unit, conversionFactorWithExponent.Exponent);
		}

		/// <summary>
		/// Marks the stream as analog and sets the analog sub type by specific stream type. Types
		/// that only return keep their existing sub type; the existing comment above refers to the
		/// type set in the editor.
		/// </summary>
		private static void SetRawDataType(SampledDataStreamSettings streamSettings)
        {
            //defaut -> type set in editor
            InfoStreamBase infoStream = streamSettings.InfoStream;
            infoStream.StreamType = enStreamType.Analog;
            // Every case except GyroData returns. GyroData uses break and falls through to the
            // Mapping assignment after the switch.
            switch (streamSettings.StreamID.SpecificType)
            {
                default:
                    return;

                case EnStreamSpecificType.BioAnalogData:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.SpikeContinuous;
                    return;

                case EnStreamSpecificType.MappingData:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.Mapping;
                    return;

                case EnStreamSpecificType.SampledDataStream1:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.None;
                    return;

                case EnStreamSpecificType.SampledDataStream2:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.None;
                    return;

                case EnStreamSpecificType.SampledDataStream3:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.None;
                    return;

                case EnStreamSpecificType.SampledDataStream4:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.None;
                    return;

                case EnStreamSpecificType.SampledDataStream5:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.None;
                    return;

                case EnStreamSpecificType.OptoStimData:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.None;
                    return;

                case EnStreamSpecificType.FeedbackData:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.Mapping;
                    return;

                case EnStreamSpecificType.AccData:
                    ((InfoStreamAnalog)streamSettings.InfoStream).DataSubType = enAnalogSubType.Mapping;
                    return;

                case EnStreamSpecificType.GyroData:
                    break;
                case EnStreamSpecificType.SpikeData:
                    return;
                case EnStreamSpecificType.LfpData:
                    return;
                case EnStreamSpecificType.DigOutData:
                    return;
                case EnStreamSpecificType.StgStatusData:
                    return;
                case EnStreamSpecificType.QualityData:
                    return;
                case EnStreamSpecificType.ScuStatusData:
                    return;
                case EnStreamSpecificType.PeltavikQualityData:
                    return;
                case EnStreamSpecificType.ImpedanceData:
                    return;
            }

            var dataStream = (InfoStreamAnalog)streamSettings.InfoStream;
            dataStream.DataSubType = enAnalogSubType.Mapping;
        }

        /// <summary>
        /// Sets only the tick, using the same 1,000,000 ÷ rate rule as SetPhysicalUnitInfo. Unlike
        /// that method it has no null check, so the handler must not be null.
        /// </summary>
        private static void ConfigureAuxiliaryInfoStreamInfos(PhysicalUnitInfoHandler physicalUnitInfo, InfoChannel info)
        {
            if (physicalUnitInfo.GetSampleRate() != 0.0M)
            {
                info.Tick = (long)(1000000M / physicalUnitInfo.GetSampleRate());
            }
        }
    }
}
