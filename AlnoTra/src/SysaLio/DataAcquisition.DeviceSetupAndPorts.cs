/*
 * Prepares and drives a device's data acquisition for each hardware family. It downloads and
 * starts or stops digital-out stimulator sequences, sets up SCU/virtual, W2100 and Ci4600 VDI
 * devices, resets per-stream device IDs and physical units, and removes or notifies data-out
 * ports. All of these methods share m_DataSource as the hardware source, and they push results
 * into m_DataAcquisitionViewModel, the stream settings fields, DataAcquisitionSettings and timer.
 * Setup reads isConfigured to decide whether existing headstage layouts are kept or replaced.
 * ResetPhysicalDevice is the one place where call order is spelled out, because later steps read
 * values written by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Interop;
using System.Windows;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using AlnoTra.SysaLio.DaqConfiguration;
using BranelorDisplayControls.Common;
using WelraTra.Helper;
using GalteLio.InstrumentManagement;
using GalteLio.IPC.DigitalOut;
using GalteLio.Layout;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using YAXLib;
using Cursors = System.Windows.Input.Cursors;
using MeaLayout = Branelor.MeaConfigurations.MeaLayout;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MeaIdentifier = GalteLio.Layout.MeaIdentifier;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDaqW2100Stimulator
    {
        private DeviceResult DownloadDigitalOutStimulatorData(BitInfo bitInfo,
            StimulusInfo stimulusInfo)
        {
            var digitalOutPulseLines = stimulusInfo.DigitalOutPulseLines;

            var values = new List<int>();
            var times = new List<UInt64>();

            for (var i = 0; i < digitalOutPulseLines.Count; i++)
            {
                // Several groups beginning on the same line still add only one begin marker, and a
                // group whose Begin is not a valid line index adds none.
                var startingGroups = stimulusInfo.Groups.Where(x => x.Begin == i).ToList();

                if (startingGroups.Any())
                {
                    times.Add(0);
                    values.Add(0);
                }

                var line = digitalOutPulseLines[i];

                // The opening marker here and the RowRepeat count written after the pulses bracket
                // the line's pulses, so both checks must stay on the same condition.
                if (line.RowRepeat.HasValue)
                {
                    times.Add(0);
                    values.Add(0);
                }

                foreach (var pulse in line.DigitalOutPulses)
                {
                    // A pulse missing either its duration or its value is dropped entirely,
                    // keeping the two lists aligned.
                    if (pulse.Duration == null || pulse.Value == null) continue;
                    // Evaluated left to right: Duration times UnitFactor, then times 1000. A
                    // Duration of 5 with UnitFactor 1000 becomes 5,000,000.
                    times.Add(pulse.Duration.Value * (UInt64) pulse.UnitFactor * 1000);
                    values.Add((int) pulse.Value);
                }

                if (line.RowRepeat.HasValue)
                {
                    times.Add(0);
                    values.Add(line.RowRepeat.Value);
                }

                var endingGroups = stimulusInfo.Groups.Where(x => x.End == i).ToList();

                // When several groups end on this line, only the first one's Repeat is written,
                // and a null Repeat counts as 1.
                if (endingGroups.Any())
                {
                    times.Add(0);
                    values.Add(endingGroups.First().Repeat ?? 1);
                }
            }

            return m_DataSource.DownloadDigitalOutStimulatorData(bitInfo.Bit, values.ToArray(), times.ToArray());
        }

        /// <summary>
        /// Picks the start/stop call that matches the device family. Guards are tried top to bottom
        /// and the first match wins, so reordering cases can change which call a device gets.
        /// Success is silent, while any failure, including the unsupported-device default, is shown
        /// to the user as a message box and not returned.
        /// </summary>
        public void DigitalOutStimulatorStartStop(BitInfo bitInfo, bool start)
        {
            DeviceResult result;
            switch (m_DataSource.DeviceID)
            {
                case var x when x.IsMea21Device() || x.IsMea21LiteDevice():
                    result = m_DataSource.SetMea2100DigitalOutStimulatorStartStop(bitInfo.Bit, start);
                    break;
                case var x when x.IsMea21_256Device():
                    result = m_DataSource.SetMea2100_256_DigitalOutStimulatorStartStop(bitInfo.Bit, start);
                    break;
                case var x when x.IsScuDevice():
                    result = m_DataSource.SetMe2100DigitalOutStimulatorStartStop(bitInfo.Bit, start);
                    break;
                case var x when x.IsW2100Device():
                    result = m_DataSource.SetW2100DigitalOutStimulatorStartStop(bitInfo.Bit, start);
                    break;
                default:
                    result = DeviceResult.CreateFailResult("DigitalOutStimulatorStartStop doesn't support this device.");
                    break;
            }

            if (result.IsOK()) return;
            MessageBox.Show(result.Message);
        }

        /// <summary>
        /// Removes the data output port of a given stream type and stream specific type.
        /// </summary>
        /// <param name="streamType">The stream type.</param>
        /// <param name="specificStreamType">The stream specific type.</param>
        private void RemoveDataOutPort(EnStreamType streamType, EnStreamSpecificType specificStreamType)
        {
            // Does nothing when no port with this type pair exists, so the wrappers below can be
            // called whether or not the port was created.
            DataOutPort outPort = Ports.GetDataOutPort(streamType, specificStreamType);

            if (outPort == null) return;
            RemoveDataOutPort(outPort);
        }

        private void RemoveRawPort()
        {
            RemoveDataOutPort(EnStreamType.RAW_STREAM, EnStreamSpecificType.RAW_DATA);
        }

        private void RemoveAccelerationXAxisPort()
        {
            RemoveDataOutPort(EnStreamType.SENSOR_STREAM, EnStreamSpecificType.ACCELERATION_X_AXIS);
        }

        private void RemoveAccelerationYAxisPort()
        {
            RemoveDataOutPort(EnStreamType.SENSOR_STREAM, EnStreamSpecificType.ACCELERATION_Y_AXIS);
        }

        private void RemoveAccelerationZAxisPort()
        {
            RemoveDataOutPort(EnStreamType.SENSOR_STREAM, EnStreamSpecificType.ACCELERATION_Z_AXIS);
        }

        /// <summary>
        /// Gyro ports are looked up under RAW_STREAM, but acceleration ports are looked up under
        /// SENSOR_STREAM. The notify methods further down use the same pairs, so a change to one
        /// pair must be made in both places.
        /// </summary>
        private void RemoveGyroAngularRateXPort()
        {
            RemoveDataOutPort(EnStreamType.RAW_STREAM, EnStreamSpecificType.GYRO_ANGULAR_RATE_X_AXIS);
        }

        private void RemoveGyroAngularRateYPort()
        {
            RemoveDataOutPort(EnStreamType.RAW_STREAM, EnStreamSpecificType.GYRO_ANGULAR_RATE_Y_AXIS);
        }

        private void RemoveGyroAngularRateZPort()
        {
            RemoveDataOutPort(EnStreamType.RAW_STREAM, EnStreamSpecificType.GYRO_ANGULAR_RATE_Z_AXIS);
        }

        private void RemoveOptostimPort()
        {
            RemoveDataOutPort(EnStreamType.OPTO_STIMULATION_STREAM, EnStreamSpecificType.OPTO_STIMULATION);
        }

        /// <summary>
        /// Runs only on devices with realtime feedback. The feedback settings and the view model
        /// receive the same MeaLayout from rawElectrodeStreamSettings.
        /// </summary>
        private void InitializeDataAcquisitionSettings()
        {
            var isRealtimeFeedbackAvailable = m_DataSource.DeviceID.IsRealtimeFeedbackAvailable();
            if (isRealtimeFeedbackAvailable)
            {
                // The casts to StreamSettings throw InvalidCastException if
                // rawElectrodeStreamSettings holds any other type.
                DataAcquisitionSettings.RealtimeFeedbackSettings.Initialize(
                    ((StreamSettings) rawElectrodeStreamSettings).MeaLayout,
                    ((StreamSettings) rawElectrodeStreamSettings).ChannelStateMap);
                m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.MeaLayout = ((StreamSettings) rawElectrodeStreamSettings).MeaLayout;
            }
        }

        /// <summary>
        /// Scans for WPA headstages and reports the outcome as a ResultTuple. On failure the
        /// headstage list is reset to empty and the scan message is returned. On success the view
        /// model consumes the scan, and timer is switched on only while the instrument window is
        /// open; otherwise it is left as it was.
        /// </summary>
        private ResultTuple MeasureWpaHeadstageLayout()
        {
            var scanResult = m_DataSource.ScanForWpaHeadstages();

            // Check for errors
            if (!scanResult.IsOK())
            {
                m_DataAcquisitionViewModel.InitEmptyHeadstageItems();
                // Here timer.Enabled takes the value of m_hideStreams, not a fixed value.
                timer.Enabled = m_hideStreams;

                return ResultTuple.CreateFailTuple(scanResult.Message);
            }

            m_DataAcquisitionViewModel.OnWpaScanHeadstagesExecuted(null);

            if (DataAcquisitionSettings.IsInstrumentWindowOpen)
                timer.Enabled = true;
            return ResultTuple.CreateOkTuple();
        }

        #region Virtual2100 Device

        /// <summary>
        /// Sets up the selected MEA, display layout, headstages, DAC/ADC ranges and, for GE2100,
        /// calibration. Non-SCU devices return OK at once with nothing changed.
        /// </summary>
        private ResultTuple InitializeMe2100VirtualDevice()
        {
            var deviceResult = ResultTuple.CreateOkTuple();

            if (!m_DataSource.DeviceID.IsScuDevice()) return deviceResult;

            // The selected MEA comes from rawElectrodeStreamSettings' layout, but the display
            // layout is built from analogStreamSettings' DisplayMeaLayout, display index 0.
            DataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(((StreamSettings) rawElectrodeStreamSettings).MeaLayout.MeaID, ((StreamSettings) rawElectrodeStreamSettings).MeaLayout.MeaName);
            IChannelLayoutDescription channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(((StreamSettings) analogStreamSettings).DisplayMeaLayout.GetDisplayElectrodeArrayLayout(0));

            UpdateAnalogDisplayLayout(m_DataAcquisitionViewModel.DaqDisplayViewModel, channelLayoutDescription);

            // Default headstage layouts are created only when isConfigured is false and none
            // exist yet, so existing selections are kept.
            if (!isConfigured && DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages == null)
            {
                var meaLayout = new MeaLayoutsForHeadstages()
                {
                    DefaultMeaID = new MeaIdentifier()
                    {
                        MeaID = DataAcquisitionSettings.SelectedMeaID.MeaID,
                        MeaName = DataAcquisitionSettings.SelectedMeaID.MeaName
                    }
                };

                DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages = meaLayout;
            }

            // A failed headstage scan is only recorded here. The range setup and GE2100
            // calibration below still run, and the failure is returned at the end.
            var re = m_DataAcquisitionViewModel.ScanMe2100Headstages(true, isConfigured, isMe2100MultiInstance);
            if (!re.IsOK()) deviceResult = ResultTuple.CreateFailTuple(re.Message);

            var range = m_DataSource.GetScuDacRange();
            m_DataAcquisitionViewModel.SetW2100DacRange(range);

            m_DataAcquisitionViewModel.InitAnalogOutAdcRangeInfos(m_DataSource.Property.VoltageRangeMinInMicroVoltElectrodeGroup,
                m_DataSource.Property.VoltageRangeMaxInMicroVoltElectrodeGroup);

            var scuRange = m_DataSource.GetScuAnalogOutAdcRange();
            m_DataAcquisitionViewModel.SetScuAnalogOutAdcRange(scuRange);
            m_DataAcquisitionViewModel.UpdateScuAnalogOutEnabled();

            // Has a single case and no default, so every device other than GE2100 skips hardware
            // calibration.
            switch (m_DataSource.DeviceID)
            {
                case var x when x.IsGe2100Device():
                    var ge2100CalibSettings = GetGe2100CalibSettings();
                    m_DataSource.SetGe2100HwCalibrationParams(ge2100CalibSettings);
                    break;
            }

            return deviceResult;
        }

        /// <summary>
        /// Builds calibration settings from the device's Me2100 headstage settings. Each headstage
        /// is added only if it has a resistor value, paired with the vds/vgs chosen by
        /// GetCalibValues, and headstages without a resistor entry are skipped.
        /// </summary>
        private GE2100CalibSettings GetGe2100CalibSettings()
        {
            var result = new GE2100CalibSettings(m_DataSource.DeviceID.Me2100Settings);
            var resistorValues = m_DataSource.GetGe2100ResistorSettings();
            foreach (var kvp in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
            {
                if (!resistorValues.ContainsKey(kvp.Key))
                    continue;
                var resistValue = resistorValues[kvp.Key];
                (int vds, int vgs) = GetCalibValues(kvp.Key, kvp.Value.HeadstageConnectorIndex);
                result.AddCalibValues(kvp.Key, new GE2100CalibValues(resistValue, vds, vgs));
            }

            return result;
        }

        /// <summary>
        /// Returns the stored vds/vgs for a headstage serial, or the fallback pair (100000,
        /// -100000). Example: stored connector 2 with (5,7) gives (5,7) for connector 2 but the
        /// fallback for connector 3. A stored (0,0) gives the fallback, while (5,0) is returned as
        /// is, because only both values being zero triggers the fallback.
        /// </summary>
        private (int vds, int vgs) GetCalibValues(string hsSerial, int connectorIndex)
        {
            (int calibConnectorIndex, GE2100CalibValues me21Calib) = m_DataSource.GE2100CalibSettings.Ge2100Calib[hsSerial];

            if (calibConnectorIndex != connectorIndex)
                return (100000, -100000);

            return me21Calib.Vds == 0 && me21Calib.Vgs == 0
                ? (100000, -100000)
                : (me21Calib.Vds, me21Calib.Vgs);
        }

        #endregion

        #region W2100 MC_Rack Device

        /// <summary>
        /// When isConfigured is false, the headstage layouts are always replaced by a new default
        /// built from the currently selected MEA.
        /// </summary>
        private ResultTuple InitializeW2100McRackDevice()
        {
            if (!isConfigured)
            {
                DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages = new MeaLayoutsForHeadstages
                {
                    DefaultMeaID = new MeaIdentifier()
                    {
                        MeaID = DataAcquisitionSettings.SelectedMeaID.MeaID,
                        MeaName = DataAcquisitionSettings.SelectedMeaID.MeaName
                    }
                };
            }

            // The headstage scan result alone decides this method's return value. The DAC range
            // and headstage mode queries below never turn it into a failure.
            var hsLayoutResult = m_DataAcquisitionViewModel.ScanW2100Headstages(true, isConfigured);

            // A failed scan always disables the timer. A successful scan sets it to m_hideStreams
            // only while the window is open; otherwise the timer is left unchanged.
            if (hsLayoutResult.IsOK())
            {
                if (DataAcquisitionSettings.IsInstrumentWindowOpen)
                    timer.Enabled = m_hideStreams;
            }
            else
                timer.Enabled = false;

            // Only receivers with analog out read the DAC range. On other W2100 variants the view
            // model keeps whatever range it already had.
            if (m_DataSource.DeviceID.IsW2100ReceiverAnalogOut()) // W2100_V1X & W2100_V2X
            {
                var rangeMax = m_DataSource.GetW2100DacRange();
                m_DataAcquisitionViewModel.SetW2100DacRange(rangeMax);
            }

            // If the mode query succeeds, the headstage selector is shown only in multi-well mode
            // with a multi-well headstage mounted. If it fails, the mounted flag is ignored and
            // multi-well mode alone decides.
            var getHeadstageModeResult = m_DataSource.GetW2100HeadstageMode(out bool anyMultiWellHsMounted);
            if (getHeadstageModeResult.IsOK())
            {
                m_DataAcquisitionViewModel.DaqViewModel.IsW2100SelectDisplayHeadstageVisible =
                    IsW2100MultiWellMode && anyMultiWellHsMounted;
            }
            else
                m_DataAcquisitionViewModel.DaqViewModel.IsW2100SelectDisplayHeadstageVisible =
                    IsW2100MultiWellMode;

            return hsLayoutResult.IsOK()
                ? ResultTuple.CreateOkTuple()
                : ResultTuple.CreateFailTuple(hsLayoutResult.Message);
        }

        #endregion

        #region Ci4600 VDI Device

        /// <summary>
        /// Loads the Ci4600 VDI parameters into the module without clearing them, then has the
        /// config view model take those parameters and apply hardware defaults before the sample
        /// rate is set. The cast throws if DaqViewModel is not a Ci4600VDIConfigCtrlViewModel, and
        /// the method always returns OK.
        /// </summary>
        private ResultTuple InitializeCi4600VDIDevice()
        {
            var dataAcquisitionModule = m_DataSource;

            bool clearParameters = false;
            var localTraceSwitch = _traceSwitch;

            dataAcquisitionModule.InitializeCi4600VDIParameters(clearParameters, localTraceSwitch);

            var ci4600VDIModuleViewModel = (Ci4600VDIConfigCtrlViewModel)m_DataAcquisitionViewModel.DaqViewModel;
            ci4600VDIModuleViewModel.InitializeParameters(m_DataSource.Ci4600VDI);
            ci4600VDIModuleViewModel.SetHardwareDefaultValues();
            m_DataSource.SetSampleRate(31250, true);

            return ResultTuple.CreateOkTuple();
        }

        #endregion

        #region Initialize/Reset Device

        /// <summary>
        /// m_firmwareUpdateRunning stays true for the duration of the call. If FirmwareUpdate
        /// throws, it is never reset to false.
        /// </summary>
        private void UpdateW2100Firmware(bool checkOnly = false)
        {
            m_firmwareUpdateRunning = true;
            var updateResult = m_DataSource.FirmwareUpdate(DataAcquisitionSettings.FirmwareFilePath, checkOnly);
            // In check-only mode, a non-OK result is reported as an available update and the
            // result message is not shown. In full mode it is reported as a failed update,
            // together with the message.
            if (!updateResult.IsOK())
            {
                if (checkOnly)
                    MessageBox.Show(
                        "A firmware update for the W2100 is available. Please use the W2100 Config tool to update IFB, Receiver, and Headstages");
                else
                    MessageBox.Show("Firmware update failed: " + updateResult.Message);
            }

            m_firmwareUpdateRunning = false;
        }

        private void ResetStreamSettings()
        {
            // Auxiliary channel settings are created from the analog channel group only when none
            // exist, so settings already loaded or configured are kept.
            if (DataAcquisitionSettings.AuxiliaryChannelsSettings == null)
                DataAcquisitionSettings.AuxiliaryChannelsSettings = new AuxiliaryChannelsSettings(
                    m_DataSource.AdcChannelGroups.AnalogChannelGroup, m_DataSource.PhysicalUnitFactorsAuxiliary);
        }

        private void ResetPhysicalUnits()
        {
            // Electrode and auxiliary streams get their own factors. Digital, feedback, all
            // sideband and peltavik quality streams share the digital factors. Gyro and
            // acceleration use the upsampled sets, and optical current uses the opto-stim factors.
            rawElectrodeStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsElectrodes;
            analogStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsAuxiliary;
            digitalStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsDigital;
            feedbackStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsDigital;
            stimulusSidebandDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsDigital;
            scuSidebandDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsDigital;
            qualitySidebandDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsDigital;
            gyroDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.UpsampledPhysicalUnitFactorsGyro;
            acceleroDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.UpsampledPhysicalUnitFactorsAcc;
            opticalCurrentDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsOptoStim;
            peltavikQualityDataStreamSettings.PhysicalUnitInfoHandler = m_DataSource.PhysicalUnitFactorsDigital;
        }

        /// <summary>
        /// Replaces the digital stream's layout with a standard linear layout built from the given
        /// hardware IDs, so any earlier digital layout is discarded.
        /// </summary>
        private void ResetDigitalLayout(List<Int32> availableDigitalHardwareIDs)
        {
            ((StreamSettings) digitalStreamSettings).MeaLayout =
                MeaLayout.GetStandardValidLinearLayout(availableDigitalHardwareIDs, "Digital", "Single", 8);
        }

        /// <summary>
        /// Each stream gets its own DeviceID copy built from m_DataSource.DeviceID, rather than one
        /// shared instance.
        /// </summary>
        private void ResetDeviceId()
        {
            ((StreamSettings) rawElectrodeStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) analogStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) digitalStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) feedbackStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) stimulusSidebandDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) scuSidebandDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) qualitySidebandDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) gyroDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) acceleroDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) opticalCurrentDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
            ((StreamSettings) peltavikQualityDataStreamSettings).DeviceID = new DeviceID(m_DataSource.DeviceID);
        }

        #endregion

        /// <summary>
        /// Passes the device type and the current bit infos from DigitalOutSettings, so it should
        /// be called after those bit infos change.
        /// </summary>
        internal void UpdateDigitalOutSelection()
        {
            var deviceType = m_DataSource.DeviceID.GetVirtualVirtualDevice();
            m_dacqDigitalOutControl.NotifyDigitalOutSelectionChanged(deviceType,
                DataAcquisitionSettings.DigitalOutSettings.BitInfos);
        }

        /// <summary>
        /// Order matters. Auxiliary settings must exist before ResetViewModelSettings passes them
        /// to m_DataAcquisitionViewModel, and the physical units must be set before
        /// rawElectrodeStreamSettings' voltage range is read there. The firmware call only checks
        /// on W2100 devices and performs a full update otherwise.
        /// </summary>
        private void ResetPhysicalDevice()
        {
            UpdateW2100Firmware(m_DataSource.DeviceID.IsW2100Device());

            ResetStreamSettings();

            ResetPhysicalUnits();

            ResetViewModelSettings();
        }

        private void ResetViewModelSettings()
        {
            // The manual threshold limits come from the electrode stream's voltage range. This
            // relies on ResetPhysicalUnits having already set that stream's
            // PhysicalUnitInfoHandler.
            if (m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
            {
                m_DataAcquisitionViewModel.InitializeRealtimeFeedbackViewModel();

                m_DataAcquisitionViewModel.SetRealtimeFeedbackManualThresholdLimits(
                    rawElectrodeStreamSettings.PhysicalUnitInfoHandler.VoltageRangeMinimumInMicroVolt,
                    rawElectrodeStreamSettings.PhysicalUnitInfoHandler.VoltageRangeMaximumInMicroVolt);
            }

            // This step runs for every device, whether or not it has realtime feedback, and passes
            // the auxiliary settings that ResetStreamSettings guarantees are present.
            m_DataAcquisitionViewModel.SetAnalogChannelsSettings(DataAcquisitionSettings.AuxiliaryChannelsSettings);

            m_DataAcquisitionViewModel.UserDefinedGain = m_DataSource.GetUserDefinedGainForElectrodes(false);
        }

        #region Notify instrumanet

        /// <summary>
        /// Looks up the port by stream type only. A missing port is a no-op, and the event carries
        /// the port's own current OutPortStreamSettings together with the kind of change.
        /// </summary>
        private void NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType portStreamType,
            EnStreamSettingsChangedAction specificChange)
        {
            var changedPort = Ports.GetDataOutPort(portStreamType);

            if (changedPort == null) return;

            var settingsChanged = new StreamSettingsChangedEventArgs(changedPort.OutPortStreamSettings, changedPort,
                specificChange);
            changedPort.SendEvtStreamSettingsChanged(settingsChanged);
        }

        private void NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType portStreamType,
            EnStreamSpecificType portStreamSpecificType,
            EnStreamSettingsChangedAction specificChange)
        {
            // Same as the type-only overload, but the lookup also matches the specific stream
            // type, so only that one port is notified.
            var changedPort = Ports.GetDataOutPort(portStreamType, portStreamSpecificType);

            if (changedPort == null) return;

            var settingsChanged = new StreamSettingsChangedEventArgs(changedPort.OutPortStreamSettings, changedPort,
                specificChange);
            changedPort.SendEvtStreamSettingsChanged(settingsChanged);
        }

        /// <summary>
        /// Notifies the port about timed spike stream settings changed.
        /// </summary>
        private void NotifyPortAboutTimedSpikeStreamSettingsChanged(
            EnStreamSettingsChangedAction specificChange = EnStreamSettingsChangedAction.DATA_FILTER_CHANGED)
        {
            // The default action is DATA_FILTER_CHANGED, so callers that omit it report a filter
            // change.
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.TIMED_SPIKE_STREAM, specificChange);
        }

        private void NotifyPortAboutSensorStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.SENSOR_STREAM, specificChange);
        }

        private void NotifyPortAboutAuxiliaryStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.RAW_STREAM,
                EnStreamSpecificType.ANALOG_NO_FILTER, specificChange);
        }

        private void NotifyPortAboutRawStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.RAW_STREAM,
                EnStreamSpecificType.RAW_DATA, specificChange);
        }

        private void NotifyPortAboutGyroAngularRateXStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.RAW_STREAM,
                EnStreamSpecificType.GYRO_ANGULAR_RATE_X_AXIS, specificChange);
        }

        private void NotifyPortAboutGyroAngularRateYStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.RAW_STREAM,
                EnStreamSpecificType.GYRO_ANGULAR_RATE_Y_AXIS, specificChange);
        }

        private void NotifyPortAboutGyroAngularRateZStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.RAW_STREAM,
                EnStreamSpecificType.GYRO_ANGULAR_RATE_Z_AXIS, specificChange);
        }

        /// <summary>
        /// Notifies the port about digital signal output stream settings changed.
        /// </summary>
        private void NotifyPortAboutDigitalSignalOutputStreamSettingsChanged(
            EnStreamSettingsChangedAction specificChange =
                EnStreamSettingsChangedAction.REAL_TIME_DETECTION_CHANGED)
        {
            // The default action is REAL_TIME_DETECTION_CHANGED.
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.RAW_STREAM,
                EnStreamSpecificType.REALTIME_SPIKE_MARKERS, specificChange);
        }

        private void NotifyPortAboutAccelerationXStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.SENSOR_STREAM,
                EnStreamSpecificType.ACCELERATION_X_AXIS, specificChange);
        }

        private void NotifyPortAboutAccelerationYStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.SENSOR_STREAM,
                EnStreamSpecificType.ACCELERATION_Y_AXIS, specificChange);
        }

        private void NotifyPortAboutAccelerationZStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(EnStreamType.SENSOR_STREAM,
                EnStreamSpecificType.ACCELERATION_Z_AXIS, specificChange);
        }

        /// <summary>
        /// Sends the same action through ten port lookups. The realtime spike marker port is not
        /// among them and is reached only through
        /// NotifyPortAboutDigitalSignalOutputStreamSettingsChanged. Ports that do not exist are
        /// skipped silently.
        /// </summary>
        private void NotifyAllPortsAboutStreamSettingsChanged(EnStreamSettingsChangedAction specificChange)
        {
            NotifyPortAboutTimedSpikeStreamSettingsChanged(specificChange);
            NotifyPortAboutSensorStreamSettingsChanged(specificChange);
            NotifyPortAboutAuxiliaryStreamSettingsChanged(specificChange);
            NotifyPortAboutRawStreamSettingsChanged(specificChange);
            NotifyPortAboutGyroAngularRateXStreamSettingsChanged(specificChange);
            NotifyPortAboutGyroAngularRateYStreamSettingsChanged(specificChange);
            NotifyPortAboutGyroAngularRateZStreamSettingsChanged(specificChange);
            NotifyPortAboutAccelerationXStreamSettingsChanged(specificChange);
            NotifyPortAboutAccelerationYStreamSettingsChanged(specificChange);
            NotifyPortAboutAccelerationZStreamSettingsChanged(specificChange);
        }

        #endregion
    }
}
