/*
 * Finds spikes in incoming sampled electrode data and publishes them as spike timestamps and
 * cutout segments on two out ports, while feeding the raw-data and cutout displays.
 * DoStartDataProcessing arms a new series and, when no statistics exist yet, a statistics phase.
 * DoContinuousWork then keeps a two-packet lookahead buffer: each packet first feeds the
 * statistical estimates until MeasureTime has passed, after which thresholds are computed and
 * every later packet goes through DetectSpikes, UpdateViewModel and SendSpikeData.
 * HandleInPortStreamSettingsChanged reacts to upstream changes by rebuilding the per-array
 * detector parameters (HandleDeviceIDChanged), layouts, gain calibration and out-port settings.
 * The ConfigurationUpdate and ModifyTransferFunction branches share a lock with packet processing
 * so that a settings change never interleaves with a packet.
 */
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using WelraTra.Helper;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay;
using GalteLio;
using NorneMex.Core;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace LorreNia.SyleRex
{
    using CommonInstruments.CommonSpikeDetector;
    using NorneMex;

    /// <summary>
    /// Spike detector plugin to detect spikes on electrode signals
    /// </summary>
    [BranelorExtensionMetadata(
       UniqueName = "SpikeDetector"
       , DisplayName = "Spike Detector"
       , DeviceCategory = "None"
       , PaletteCategory = "Neuro"
       , Guid = "83656E07-850D-4E82-AE3A-488276E6833A"
       , OperationMode = "Experimenter"
       , VersionMajor = 1
       , VersionMinor = 0
       , VersionPatchLevel = 0
       , VersionBuild = "0"
       , ReleaseTag = "Public"
       , StatusTag = "Standard"
       , Cardinality = "Multiple"
       , BundleName = "LorreNia"
       , Author = "Example Instruments Ltd."
       , Copyright = "(c) 2014 - 2018 Example Instruments Ltd. All rights reserved."
       , Url = "http://www.vendor.example"
       , IconImagePath = "Resources/SpikeDetectorIcon.png"
   )]
    public class SpikeDetector : SpikeDetectorBase
    {
        #region Member

        /// <summary>
        /// On true the next incoming data is the first in series
        /// </summary>
        private bool isNextDataPacketFirstOfSeries = false;

        /// <summary>
        /// Locker object to synchronize incoming data processing and settings change handling.
        /// </summary>
        private readonly object syncIncomingDataAndSettingsChanges;

        /// <summary>
        /// Passed with isMaServer and disableAap to the raw-data display's SetChannelLayout each
        /// time SetLayoutToDisplays runs, so they only take effect on the next layout change.
        /// </summary>
        private bool enableEnhancedAapScan = false;

        private bool isMaServer = false;

        private bool disableAap = false;

        #endregion

        #region CurrentSettings evaluation
        /// <summary>
        /// Gets the detector settings for the supplied array index
        /// </summary>
        /// <param name="arrayIndex">The index of the array in the MultiwellArrayInfo for which the settings are requested</param>
        /// <returns>On success the corresponding <see cref="SpikeDetectorParameter"/>, otherwise null</returns>
        public override SpikeDetectorParameter GetDetectorSettings(int arrayIndex)
        {
            // Three cases pick the parameter set. A multi-linear layout is keyed by the multiwell
            // array name for that index. A layout with more than one array is keyed by array name.
            // Anything else, including a single array, returns the first entry. LINQ First throws
            // when DetectorSettings is empty.
            if (GetInPortStreamSettings() != null && GetInPortStreamSettings().MeaLayout?.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                // A name that fails the headstage serial check yields null, and no lookup is
                // attempted.
                if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex)))
                {
                    return null;
                }
                // The same multiwell array name that passed the check above is used as the
                // dictionary key.
                string meaID = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                return SpikeDetectorSettings.DetectorSettings[meaID];
            }
            else if (GetInPortStreamSettings() != null && GetInPortStreamSettings().MeaLayout?.GetNumberOfArrays() > 1)
            {
                // For such layouts HandleDeviceIDChanged fills DetectorSettings with the
                // ElectrodeArrayInfos' ArrayName values, so the name resolved here is looked up
                // among those keys.
                string arrayName = GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                return SpikeDetectorSettings.DetectorSettings[arrayName];
            }
            else
            {
                // In the single-array case HandleDeviceIDChanged keeps exactly one entry, keyed by
                // MeaID, so the index is irrelevant here.
                return SpikeDetectorSettings.DetectorSettings.Values.First();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeDetector"/> class.
        /// Creates the settings, the streams, the view model and the data buffers.
        /// </summary>
        public SpikeDetector()
            : base()
        {
            // Settings is assigned before InitializeStreams runs and before the view model is
            // built, because the view model receives this instance.
            this.Settings = new SpikeDetectorSettings();
            InitializeStreams();
            this.spikeDetectorViewModel = new SpikeDetectorPanelViewModel(this);
            this.detectionDataStore = new DetectionDataStore();
            this.rawDataPackets = new List<RawDataPacket<int>>();
            this.mapChannelIdToTimestampId = new Dictionary<int, int>();
            this.mapChannelIdToSegmentId = new Dictionary<int, int>();
            // This one lock object is shared by DoContinuousWork and by the ConfigurationUpdate
            // and ModifyTransferFunction branches of HandleInPortStreamSettingsChanged.
            this.syncIncomingDataAndSettingsChanges = new object();
        }
        #endregion

        #region xmlSettingsHandling

        /// <summary>
        /// Update settings from XML string
        /// </summary>
        /// <param name="xmlSettingsNodeString">The XML string to read settings from</param>
        /// <param name="pathToConfigFiles">Path to configuration files</param>
        /// <param name="pathToCustomLayouts">Path to custom layout files</param>
        /// <returns>Ok tuple if settings were read from XML string successfully, error tuple otherwise</returns>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            SpikeDetectorSettings newSpikeDetectorSettings;
            // The outer XML element is only a wrapper. Its first child node is serialized back to
            // text and parsed by FromXmlString. XElement.Parse throws on malformed text.
            var resultTuple = SpikeDetectorSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out newSpikeDetectorSettings);
            //Transfer settings to instrument
            this.SpikeDetectorSettings = newSpikeDetectorSettings;
            // The parsed settings are applied without checking resultTuple, and the caller
            // receives the tuple unchanged.
            this.UserDefinedInstrumentName = this.SpikeDetectorSettings.UserDefinedName;

            // When the view model exists, the raw-data and cutout display settings are pushed into
            // their view models. The cutout view model's DisplaySettings is then written back into
            // the new settings, so the stored settings hold what that view model reports after
            // applying them.
            if (this.spikeDetectorViewModel != null)
            {
                //Transfer settings to display
                (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.SetSpikeDetectorDisplaySettings(newSpikeDetectorSettings.SpikeDetectorDisplaySettings.RawDataSpikeTsDisplaySetting);
                (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM.SetSpikeDetectorDisplaySettings(newSpikeDetectorSettings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings);
                //Transfer settings back to instrument
                newSpikeDetectorSettings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM.DisplaySettings;
                this.spikeDetectorViewModel.UserDefinedInstrumentName = this.SpikeDetectorSettings.UserDefinedName;
            }

            return resultTuple;
        }

        /// <summary>
        /// Load the UI
        /// </summary>
        /// <returns>The UI loaded</returns>
        protected override FrameworkElement LoadUI()
        {
            SpikeDetectorUI ui = new SpikeDetectorUI();
            ui.DataContext = null;//avoid to get exception: 'System.InvalidOperationException' was thrown.A DataContext cannot be specified on both a BindingGroup and its owner
            // The panel view model becomes the root context. Each sub-view then gets the specific
            // view model it binds to, and the raw-data view model also receives a reference to its
            // view.
            ui.DataContext = this.spikeDetectorViewModel;
            ui.Display.DataContext = this.spikeDetectorViewModel as SpikeDetectorPanelViewModel;
            ui.Display.RawDataSpikeTsDisplayView.DataContext = (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm;
            ui.Display.SpikeCutoutDisplayView.DataContext = (spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM;
            (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.SpikeDetectorDisplayView = ui.Display.RawDataSpikeTsDisplayView;
            ui.MultiwellLayoutPanel.DataContext = this.spikeDetectorViewModel.MultiwellLayoutViewModel;
            // SetLayout runs only after every DataContext is assigned, so the layout reaches views
            // that are already bound. The focused channel is reset afterward.
            this.SetLayout(false);
            ((spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm as OverviewZoomDisplayViewModel).ResetFocusedChannel();
            return ui;
        }



        /// <summary>
        /// The null-conditional call makes a theme change before the view model exists a no-op.
        /// </summary>
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            this.spikeDetectorViewModel?.ThemeChanged(oldTheme, newTheme);
        }


        #endregion

        #region Overr

        /// <summary>
        /// Set layout to Views which display data
        /// </summary>
        /// <param name="displayLayout">display layout to be used</param>
        private void SetLayoutToDisplays(IChannelLayoutDescription displayLayout)
        {
            // Passes the new channel layout and the three flag fields to the raw-data view model.
            // If the first in-port has stream settings, sample rate, gains and ADC step factor
            // follow.
            RawDataSpikeTsDisplayViewModel ovZoVm = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm;
            ovZoVm.SetChannelLayout(displayLayout, this.enableEnhancedAapScan, this.isMaServer, this.disableAap); //For updating layout in spike detector plugin

            // Only the first data in-port and its first stream setting are consulted. The explicit
            // cast throws InvalidCastException if that setting is not sampled data.
            List<DataInPort> dataInPorts = this.Ports.GetDataInPorts();
            if (dataInPorts[0].InPortStreamSettings.Count > 0)
            {
                SampledDataStreamSettings sampledSettings = (SampledDataStreamSettings)dataInPorts[0].InPortStreamSettings[0];
                if (sampledSettings.PhysicalUnitInfoHandler != null)
                {
                    (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ElectrodeSampleRate = sampledSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    // Gains are rebuilt after the sample rate is set. The ADC step factor that
                    // follows is the stream conversion factor divided by 1,000,000.
                    InitializeRawDataDisplayGainValues();
                    ((spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm as OverviewZoomDisplayViewModel).ElectrodeAdcStepFactor = sampledSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                }
            }
        }

        /// <summary>
        /// Set layout to Views which display data
        /// </summary>
        /// <param name="cutoutVM">The view model of the cutout display</param>
        /// <param name="displayLayout">display layout to be used</param>
        private void SetLayoutToDisplays(SpikeCutoutDisplayViewModel cutoutVM, DisplayElectrodeArrayLayout displayLayout)
        {
            // The cutout view model takes the electrode array layout with the fixed arguments 0
            // and 1000.
            cutoutVM.SetLayout(displayLayout, 0, 1000);
            // Unlike the other overload, this one indexes InPortStreamSettings[0] without a Count
            // check, so it needs at least one in-port stream setting.
            SampledDataStreamSettings sampledSettings = (SampledDataStreamSettings)this.Ports.GetDataInPorts()[0].InPortStreamSettings[0];
            if (sampledSettings.PhysicalUnitInfoHandler != null)
            {
                cutoutVM.ElectrodeSampleRate = sampledSettings.PhysicalUnitInfoHandler.GetSampleRate();
                cutoutVM.ElectrodeAdcStepFactor = sampledSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
            }

            // Called even when PhysicalUnitInfoHandler is null. The method itself returns without
            // changes in that case.
            InitializeRawDataDisplayGainValues();
        }


        /// <summary>
        /// Rebuilds three independent ElectrodeGains objects, one each for the cutout view model,
        /// the raw-data view model and the panel view model. Each gets identical calibration for
        /// every Selected channel, computed as InfoChannel ConversionFactor / 1e6 plus Offset. For
        /// example, ConversionFactor 2000000 and Offset 10 give ChannelCalibrationData(2, 10).
        /// Channels in any other state get no entry.
        /// </summary>
        private void InitializeRawDataDisplayGainValues()
        {
            // Casting a null result yields null, which the next check catches.
            SampledDataStreamSettings inPortStreamSettings = (SampledDataStreamSettings)GetInPortStreamSettings();
            if (inPortStreamSettings != null)
            {
                PhysicalUnitInfoHandler physicalUnitInfoHandler = inPortStreamSettings.PhysicalUnitInfoHandler;
                // Without a channel state map or a unit handler, the view models keep their
                // previous gains.
                if (inPortStreamSettings.ChannelStateMap != null && physicalUnitInfoHandler != null)
                {
                    InfoStreamAnalog info = inPortStreamSettings.InfoStream as InfoStreamAnalog;
                    SpikeCutoutDisplayViewModel cutoutVM = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM;
                    // New objects replace the old ones, so calibration for channels that are no
                    // longer selected disappears.
                    cutoutVM.GainValues = new ElectrodeGains();
                    RawDataSpikeTsDisplayViewModel rawDataSpikeTsDisplayVm = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm;
                    ((OverviewZoomDisplayViewModel)rawDataSpikeTsDisplayVm).GainValues = new ElectrodeGains();
                    (spikeDetectorViewModel as SpikeDetectorPanelViewModel).GainValues = new ElectrodeGains();
                    foreach (KeyValuePair<int, NorneMex.Core.Streams.ChannelStateMap.EnChannelState> channelId in inPortStreamSettings.ChannelStateMap.ChannelIDs)
                    {
                        if (channelId.Value == NorneMex.Core.Streams.ChannelStateMap.EnChannelState.Selected)
                        {
                            // Each Selected channel ID must exist in the analog info stream's
                            // Entities.
                            InfoChannel infoChannel = info.Entities[channelId.Key];
                            cutoutVM.GainValues.CalibrationData[channelId.Key] = new ChannelCalibrationData(infoChannel.ConversionFactor / 1e6, infoChannel.Offset);
                            ((OverviewZoomDisplayViewModel)rawDataSpikeTsDisplayVm).GainValues.CalibrationData[channelId.Key] = new ChannelCalibrationData(infoChannel.ConversionFactor / 1e6, infoChannel.Offset);
                            (spikeDetectorViewModel as SpikeDetectorPanelViewModel).GainValues.CalibrationData[channelId.Key] = new ChannelCalibrationData(infoChannel.ConversionFactor / 1e6, infoChannel.Offset);
                        }
                    }
                    // The offset-correction flag is copied from the in-port settings after the
                    // loop. Writing the in-port flag before calling this method therefore
                    // determines what all three displays use.
                    cutoutVM.GainValues.Ge2100OffsetCorrection = inPortStreamSettings.Ge2100OffsetCorrection;
                    ((OverviewZoomDisplayViewModel)rawDataSpikeTsDisplayVm).GainValues.Ge2100OffsetCorrection = inPortStreamSettings.Ge2100OffsetCorrection;
                    (spikeDetectorViewModel as SpikeDetectorPanelViewModel).GainValues.Ge2100OffsetCorrection = inPortStreamSettings.Ge2100OffsetCorrection;
                }
            }
        }

        #endregion

        #region Data Processing

        /// <summary>
        /// Starts data processing and requests the statistical estimation if no estimates exist yet.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Without in-port stream settings nothing is armed, and Ok is still returned.
            if (this.GetInPortStreamSettings() != null)
            {
                (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).IsDataAcquisitionRunning = true;
                // Makes the next DoContinuousWork call reset per-channel state and the packet
                // buffer.
                this.isNextDataPacketFirstOfSeries = true;
                // Estimates left from an earlier run are reused. Only an empty store triggers a
                // new measurement, and that measurement covers all arrays.
                if (this.detectionDataStore.statValEstimates.Count == 0)
                {
                    this.EstimateStatisticalValues = true;
                    forAllArrays = true;
                }

                // Reuses the resume path to clear the raw-data display and leave offline zoom.
                this.DoResumeDataProcessing(0);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Marks the data acquisition as stopped unless the stop comes from a finished recording.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            // A stop caused by a finished recording leaves IsDataAcquisitionRunning set. Both
            // paths return Ok.
            if (this.GetInPortStreamSettings() != null)
            {
                if (!fromRecordingFinished)
                {
                    (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).IsDataAcquisitionRunning = false;
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Nothing to do on suspend.
        /// </summary>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Clears the raw data display if the instrument window is open.
        /// </summary>
        /// <param name="currentTimeStampInNanoSeconds">The current time stamp in nanoseconds</param>
        /// <returns>Ok tuple</returns>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            // The display is touched only when the instrument window is open. The clearing is
            // dispatched through UIAction.
            if (this.GetInPortStreamSettings() != null)
            {
                if (this.Settings.IsInstrumentWindowOpen)
                {
                    UIAction.Invoke(new Action(() =>
                    {
                        (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.Clear();
                        (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ZoomOffline = false;
                    }));
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Processes the input data to find spikes in it and sends all out port events.
        /// </summary>
        /// <param name="data">The incoming data.</param>
        protected override void DoContinuousWork(DataEventArgs data)
        {
            // Packets are dropped while there is no in-port configuration or after acquisition was
            // canceled.
            if (this.GetInPortStreamSettings() == null) return;
            if (this.IsDataAcquisitionCanceled)
            {
                return;
            }
            // The cast throws if the event carries anything other than a DataPacketEventArgs.
            DataPacketEventArgs dataPacketEventArgs = (DataPacketEventArgs)data;
            // On the first packet of a series, each channel present in the packet gets next
            // detection timestamp 0 and no last value, and the lookahead buffer is emptied. Every
            // known timestamp stream starts its reporting range at this packet's From. Example: a
            // first packet with From 1000 starts every timestamp ID's range at 1000.
            if (this.isNextDataPacketFirstOfSeries)
            {
                this.detectionDataStore.nextDetectionTimeStamp.Clear();
                this.detectionDataStore.lastMeasuredValue.Clear();
                this.rawDataPackets.Clear();

                foreach (int channelId in dataPacketEventArgs.DataPacket.Data.Keys)
                {
                    this.detectionDataStore.nextDetectionTimeStamp[channelId] = 0;
                    this.detectionDataStore.lastMeasuredValue[channelId] = null;
                }

                // Only IDs present in mapChannelIdToTimestampId get a start value. SendSpikeData
                // indexes this map by those IDs.
                this.mapTimestampIdToTimestampFrom = new Dictionary<int, long>();
                foreach (int timestampId in this.mapChannelIdToTimestampId.Values)
                {
                    this.mapTimestampIdToTimestampFrom[timestampId] = dataPacketEventArgs.DataPacket.From;
                }

                this.isNextDataPacketFirstOfSeries = false;
            }

            // While estimation is requested but not yet begun, old estimates are discarded on each
            // packet. The discarding stops once a begin timestamp is set.
            if (this.EstimateStatisticalValues)
            {
                if (this.TsBeginStatEstimation == null)
                {
                    this.detectionDataStore.statValEstimates.Clear();
                }
            }

            lock (syncIncomingDataAndSettingsChanges)
            {
                // Appending under the lock keeps a concurrent ConfigurationUpdate or
                // ModifyTransferFunction from changing settings mid-packet.
                this.rawDataPackets.Add(dataPacketEventArgs.DataPacket);
                if (this.rawDataPackets.Count == 1) return; //Fill buffer to be able to make detection of Spike with maximum timestamp

                //the buffer has reached the size 2, then process
                if (this.rawDataPackets.Count == 2)
                {

                    // With two packets buffered, packet 0 is processed and packet 1 serves as
                    // lookahead. Estimation ends once the processed packet starts at or after
                    // begin + MeasureTime, and thresholds are then computed from the statistics.
                    // Example: begin 0 and MeasureTime 5000 end estimation at the packet whose
                    // From is 5000, and that packet is already detected with the new thresholds.
                    if (this.EstimateStatisticalValues && this.TsBeginStatEstimation != null && rawDataPackets[0].From >= this.TsBeginStatEstimation + this.SpikeDetectorSettings.MeasureTime)
                    {
                        this.EstimateStatisticalValues = false;
                        this.CalcAbsoluteThresholdsFromStatistics(true, true, spikeDetectorViewModel.GainValues);
                    }

                    // During estimation the packet only feeds the statistics and is displayed
                    // without spikes or cutouts.
                    if (this.EstimateStatisticalValues)
                    {
                        // The first packet used for estimation sets the begin time, which stops
                        // the clearing of estimates above.
                        if (this.TsBeginStatEstimation == null) this.tsBeginStatEstimation = this.rawDataPackets[0].From;
                        this.AddDataToStatisticalValEstimates(this.rawDataPackets[0]);

                        UpdateViewModel(this.rawDataPackets[0], null, null);
                    }
                    else
                    {
                        Dictionary<int, List<long>> spikeTimestampsForOneDataPacket;
                        Dictionary<int, List<SpikeCutout>> spikeCutoutsForOneDataPacket;

                        // Detects spikes in buffered packet 0. The returned dictionaries are keyed
                        // by channel ID.
                        this.DetectSpikes(0, out spikeTimestampsForOneDataPacket, out spikeCutoutsForOneDataPacket, this.spikeDetectorViewModel.GainValues);

                        UpdateViewModel(this.rawDataPackets[0], spikeTimestampsForOneDataPacket, spikeCutoutsForOneDataPacket);

                        // For each processed packet, both out ports get FirstData, then the spike
                        // data, then Progress, all carrying the packet's To timestamp.
                        Ports.GetDataOutPort(EnStreamType.TimeStamp).SendEvtFirstData(new ProgressEventArgs(this.rawDataPackets[0].To, this.spikeDetectorTimestampStreamSettings.StreamID));
                        Ports.GetDataOutPort(EnStreamType.Segment).SendEvtFirstData(new ProgressEventArgs(this.rawDataPackets[0].To, this.spikeDetectorSegmentStreamSettings.StreamID));
                        this.SendSpikeData(this.rawDataPackets[0].From, this.rawDataPackets[0].To, spikeTimestampsForOneDataPacket, spikeCutoutsForOneDataPacket);
                        Ports.GetDataOutPort(EnStreamType.TimeStamp).SendEvtProgress(new ProgressEventArgs(this.rawDataPackets[0].To, this.spikeDetectorTimestampStreamSettings.StreamID));
                        Ports.GetDataOutPort(EnStreamType.Segment).SendEvtProgress(new ProgressEventArgs(this.rawDataPackets[0].To, this.spikeDetectorSegmentStreamSettings.StreamID));
                    }
                }
                else if (this.rawDataPackets.Count == 3)
                {

                    // Steady state: the buffer held [p0, p1], so p2 makes three. Packet 1 is
                    // processed with p0 before it and p2 after it. The end-of-estimation test
                    // works as in the two-packet case but uses packet 1's From.
                    if (this.EstimateStatisticalValues && this.TsBeginStatEstimation != null && this.rawDataPackets[1].From >= this.TsBeginStatEstimation + this.SpikeDetectorSettings.MeasureTime)
                    {
                        this.EstimateStatisticalValues = false;
                        this.CalcAbsoluteThresholdsFromStatistics(true, true, spikeDetectorViewModel.GainValues);
                    }

                    if (this.EstimateStatisticalValues)
                    {
                        // Same estimation path as above, applied to the middle packet.
                        if (this.TsBeginStatEstimation == null) this.tsBeginStatEstimation = this.rawDataPackets[1].From;
                        this.AddDataToStatisticalValEstimates(this.rawDataPackets[1]);

                        UpdateViewModel(this.rawDataPackets[1], null, null);
                    }
                    else
                    {
                        Dictionary<int, List<long>> spikeTimestampsForOneDataPacket;
                        Dictionary<int, List<SpikeCutout>> spikeCutoutsForOneDataPacket;

                        //process rawDataPackets[1], from and to between last and current received data packets.
                        this.DetectSpikes(1, out spikeTimestampsForOneDataPacket, out spikeCutoutsForOneDataPacket, this.spikeDetectorViewModel.GainValues);

                        UpdateViewModel(this.rawDataPackets[1], spikeTimestampsForOneDataPacket, spikeCutoutsForOneDataPacket);

                        Ports.GetDataOutPort(EnStreamType.TimeStamp).SendEvtFirstData(new ProgressEventArgs(this.rawDataPackets[1].To, this.spikeDetectorTimestampStreamSettings.StreamID));
                        Ports.GetDataOutPort(EnStreamType.Segment).SendEvtFirstData(new ProgressEventArgs(this.rawDataPackets[1].To, this.spikeDetectorSegmentStreamSettings.StreamID));
                        this.SendSpikeData(this.rawDataPackets[1].From, this.rawDataPackets[1].To, spikeTimestampsForOneDataPacket, spikeCutoutsForOneDataPacket);
                        Ports.GetDataOutPort(EnStreamType.TimeStamp).SendEvtProgress(new ProgressEventArgs(this.rawDataPackets[1].To, this.spikeDetectorTimestampStreamSettings.StreamID));
                        Ports.GetDataOutPort(EnStreamType.Segment).SendEvtProgress(new ProgressEventArgs(this.rawDataPackets[1].To, this.spikeDetectorSegmentStreamSettings.StreamID));
                    }
                    // Shifts the window so that the two newest packets remain. Example: [p0, p1,
                    // p2] becomes [p1, p2], and p3 will then process p2. Each packet is processed
                    // exactly once, one packet late.
                    this.rawDataPackets[0] = this.rawDataPackets[1];
                    this.rawDataPackets[1] = this.rawDataPackets[2];
                    this.rawDataPackets.RemoveAt(2); // delete last item(which is the last added one)
                }
            }
        }

        /// <summary>
        /// Pumps out detected spikes into the output ports
        /// </summary>
        /// 
        /// <param name="timestampsFrom">Marks the timestamp from which the detected events belong to</param>
        /// <param name="timestampTo">Marks the timestamp to which the detected events belong</param>
        /// <param name="spikeTimestamps">The time stamps of the detected spikes</param>
        /// <param name="spikeCutouts">The cutouts of the dectected spikes</param>
        private void SendSpikeData(long timestampsFrom, long timestampTo, Dictionary<int, List<long>> spikeTimestamps, Dictionary<int, List<SpikeCutout>> spikeCutouts)
        {

            // Only channels with at least one spike and a mapped timestamp ID send an event. Their
            // range runs from that ID's previous end, or the series start, to timestampTo, and the
            // start then advances. Example: with the series starting at 1000, spikes in packet
            // [1000, 2000] and then none until packet [3000, 4000], the ranges sent are 1000–2000
            // and 2000–4000.
            foreach (int channelId in spikeTimestamps.Keys)
            {
                int numberTimeStamps = spikeTimestamps[channelId].Count;
                if (numberTimeStamps > 0)
                {
                    if (this.mapChannelIdToTimestampId.ContainsKey(channelId))
                    {
                        int timestampId = this.mapChannelIdToTimestampId[channelId];
                        long[] spikeTimestampsOfChannel = spikeTimestamps[channelId].ToArray();
                        // Each spike time becomes a TimeStamp with a second argument of 0.
                        TimeStamp[] timestampsOfChannel = spikeTimestampsOfChannel.Select(s => new TimeStamp(s, 0)).ToArray();
                        DataTimeStamp dataTimestamp = new DataTimeStamp(timestampId, this.mapTimestampIdToTimestampFrom[timestampId], timestampTo, false, timestampsOfChannel);
                        SpikeTimestampsEventArgs spikeTimestampsArgs = new SpikeTimestampsEventArgs(this.spikeDetectorTimestampStreamSettings.StreamID, dataTimestamp);
                        this.mapTimestampIdToTimestampFrom[timestampId] = timestampTo;
                        this.Ports.GetDataOutPort(EnStreamType.TimeStamp).SendEvtNewSpikeTimestamps(spikeTimestampsArgs);
                    }
                }
            }
            // Every channel that has a segment ID gets an entry, even an empty list. Unlike
            // MakeDataSegments, one sweeps event is sent per call even when nothing was detected.
            var dataSegmentDictionarie = new Dictionary<int, List<DataSegment<int>>>();
            foreach (int channelId in spikeCutouts.Keys)
            {
                int segmentId;
                if (this.mapChannelIdToSegmentId.TryGetValue(channelId, out segmentId))
                {
                    var dataSegments = new List<DataSegment<int>>();

                    foreach (SpikeCutout spikeCutout in spikeCutouts[channelId])
                    {
                        // Each cutout becomes its own segment, with a one-channel value dictionary
                        // stamped with the cutout's timestamp.
                        var valueDictionary = new Dictionary<int, int[]> { { channelId, spikeCutout.Data.ToArray() } };

                        var dataSegment = new DataSegment<int>(segmentId, spikeCutout.Timestamp, false, valueDictionary, 0);
                        dataSegments.Add(dataSegment);
                    }

                    dataSegmentDictionarie.Add(channelId, dataSegments);
                }
            }
            // The sweeps event uses the packet's own From–To range, not the per-ID ranges used for
            // timestamps.
            var dataSweepsEventArgs = new DataSweepsEventArgs(this.spikeDetectorSegmentStreamSettings.StreamID, timestampsFrom, timestampTo, dataSegmentDictionarie);
            this.Ports.GetDataOutPort(EnStreamType.Segment).SendEvtNewDataSweeps(dataSweepsEventArgs);
        }


        /// <summary>
        /// Helper method, builds the data segments of the detected cutouts
        /// </summary>
        /// <param name="spikeCutouts">The cutouts of the detected spikes</param>
        private Dictionary<int, List<DataSegment<int>>> MakeDataSegments(Dictionary<int, List<SpikeCutout>> spikeCutouts)
        {
            // Builds the same segment shape as SendSpikeData for the display. It returns an empty
            // dictionary for null input, which is what estimation-phase calls pass. Channels
            // without a segment ID or without cutouts are omitted.
            var dataSegmentDictionarie = new Dictionary<int, List<DataSegment<int>>>();
            if (spikeCutouts != null)
            {
                foreach (int channelId in spikeCutouts.Keys)
                {
                    if (mapChannelIdToSegmentId.ContainsKey(channelId) && spikeCutouts[channelId].Count > 0)
                    {
                        int segmentId = this.mapChannelIdToSegmentId[channelId];
                        dataSegmentDictionarie[channelId] = new List<DataSegment<int>>();
                        foreach (SpikeCutout spikeCutout in spikeCutouts[channelId])
                        {
                            var valueDictionary = new Dictionary<int, int[]> { [channelId] = spikeCutout.Data.ToArray() };
                            var dataSegment = new DataSegment<int>(segmentId, spikeCutout.Timestamp, false, valueDictionary, 0);
                            dataSegmentDictionarie[channelId].Add(dataSegment);
                        }
                    }
                }
            }
            return dataSegmentDictionarie;
        }

        public override void RecalculateAndDrawSpikes()
        {
        }

        /// <summary>
        /// Helper method, update the spike detector display 
        /// </summary>
        /// <param name="data">The raw data packet to display</param>
        /// <param name="spikeTimestamps">The time stamps of the detected spikes</param>
        /// <param name="spikeCutouts">The cutouts of the detected spikes</param>
        private void UpdateViewModel(RawDataPacket<int> data, Dictionary<int, List<long>> spikeTimestamps,
             Dictionary<int, List<SpikeCutout>> spikeCutouts)
        {

            // With the window closed, neither the raw data nor the cutouts reach the displays.
            if (this.Settings.IsInstrumentWindowOpen)
            {
                // Segments are built on the calling thread. Electrode data goes to the raw-data
                // view model directly, while cutouts go through UIAction.BeginInvoke, and only
                // when there are some.
                Dictionary<int, List<DataSegment<int>>> dataSegmentDictionarie = MakeDataSegments(spikeCutouts);
                (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.AddElectrodeData(data, spikeTimestamps);
                UIAction.BeginInvoke(() =>
                  {
                      if (dataSegmentDictionarie.Count > 0)
                      {
                          (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM.AddCutoutData(dataSegmentDictionarie);
                      }
                  });
            }
        }

        /// <summary>
        /// Handle settings changed events received from the input port.
        /// </summary>
        /// <param name="args">Arguments for the received event.</param>
        /// <param name="changedAction">Details the changes that occurred to the new stream settings</param>
        /// <param name="notifyOutPort">True if the changes shall be propagated to the output port.</param>
        /// <param name="deviceID">The ID of the device which reported the changed settings</param>
        /// <remarks>Arguments for the event (e.g. new settings).</remarks>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            // A stream without a device ID replaces all parameters with dummy ones and returns
            // before any case is handled.
            if (args.StreamSettings.DeviceID == null)
            {
                this.SpikeDetectorSettings.DetectorSettings.Clear();
                this.SpikeDetectorSettings.MakeDummyDetectionParameters();
                notifyOutPort = true;
                return;
            }

            switch (changedAction)
            {
                // For a new connection or configuration, the per-array parameters are rebuilt from
                // the device and layout first. Then come the array selection, the multi-array
                // flag, the sample-rate-dependent values and the manual threshold range, and
                // finally the channel map, out-port settings, layout and progress tracking.
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.NewConfiguration:
                    {
                        SampledDataStreamSettings inSettings = (SampledDataStreamSettings)args.StreamSettings;
                        this.HandleDeviceIDChanged(deviceID, args.StreamSettings.MeaLayout);

                        #region Update view model of array combobox before calling the method to update layout only

                        this.spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        // some Guis need to know if there are multiple arrays to display
                        this.spikeDetectorViewModel.MultiArrayLayout = this.SpikeDetectorSettings.Count > 1;
                        #endregion

                        PhysicalUnitInfoHandler physicalUnitInfoHandler = inSettings.PhysicalUnitInfoHandler;
                        if (physicalUnitInfoHandler != null)
                        {
                            decimal sampleRate = physicalUnitInfoHandler.GetSampleRate();
                            this.UpdateSettingsValuesForSampleRate(sampleRate);
                            this.spikeDetectorViewModel.ManualThresholdMinimum = physicalUnitInfoHandler.VoltageRangeMinimumInMicroVolt;
                            this.spikeDetectorViewModel.ManualThresholdMaximum = physicalUnitInfoHandler.VoltageRangeMaximumInMicroVolt;
                        }

                        this.SetInPortChannelStateMap(args);
                        this.CopySettingsToOutPort(args);

                        // deviceID must be non-null here. The layout keeps stored state only when
                        // deserializing a device without variant headstages.
                        this.SetLayout(deviceID.HasVariantHeadstages() == false && isFromDeserialize == true);
                        // Registers the stream so progress is tracked from this connection on.
                        this.progressHandler.AddStream(args.StreamSettings);
                        this.spikeDetectorViewModel.RefreshGui();
                        break;
                    }
                case EnStreamSettingsChangedAction.ConfigurationUpdate:
                    {
                        // The whole update holds the packet lock, so DoContinuousWork waits until
                        // parameters, maps, layout and sample rate agree. Here the layout is set
                        // before the sample-rate update, the reverse of the new-configuration
                        // order.
                        lock (syncIncomingDataAndSettingsChanges)
                        {
                            this.HandleDeviceIDChanged(deviceID, args.StreamSettings.MeaLayout);
                            this.spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                            this.SetInPortChannelStateMap(args);
                            this.SetInPortMeaLayout(args);
                            this.SetInPortSampledStreamSettings(args);

                            // Derived info is rebuilt after the in-port map, layout and sampled
                            // settings are replaced, and before they are copied to the out ports.
                            this.MakeInfoFromChannelStateMap();

                            this.CopySettingsToOutPort(args);

                            // some Guis need to know if there are multiple arrays to display
                            this.spikeDetectorViewModel.MultiArrayLayout = this.SpikeDetectorSettings.Count > 1;

                            this.SetLayout(isFromDeserialize);

                            var inSettings = (SampledDataStreamSettings)args.StreamSettings;
                            var physicalUnitInfoHandler = inSettings.PhysicalUnitInfoHandler;

                            if (physicalUnitInfoHandler != null)
                            {
                                decimal sampleRateAsDecimal = physicalUnitInfoHandler.GetSampleRate();
                                this.UpdateSettingsValuesForSampleRate(sampleRateAsDecimal);
                            }

                            // Tracks whether the changed stream still sends progress.
                            this.progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                            this.spikeDetectorViewModel.RefreshGui();
                        }
                        break;
                    }
                // This branch runs without the packet lock. The matching in-port setting is found
                // by stream Guid, and at least one must exist.
                case EnStreamSettingsChangedAction.ArrayIndexChanged:
                    {
                        this.HandleDeviceIDChanged(deviceID, args.StreamSettings.MeaLayout);

                        // update view model of array combobox
                        this.spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        // some Guis need to know if there are multiple arrays to display
                        this.spikeDetectorViewModel.MultiArrayLayout = this.SpikeDetectorSettings.Count > 1;

                        //update the view model channel state map
                        List<StreamSettings> inStreamSettings = this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                        // A null upstream map is kept as null. Otherwise a copy receives the
                        // upstream selection.
                        if (args.StreamSettings.ChannelStateMap == null)
                        {
                            inStreamSettings[0].ChannelStateMap = null;
                        }
                        else
                        {
                            inStreamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                            inStreamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                        }

                        //do the post processing for streams of other data types
                        this.MakeInfoFromChannelStateMap();
                        this.SetInPortMeaLayout(args);
                        this.SetInPortSampledStreamSettings(args);
                        this.CopySettingsToOutPort(args);

                        //we need to set the layout on the display, which will erase all loaded data and spikes
                        UIAction.Invoke(
                            () =>
                                {
                                    // SetLayout runs through UIAction, per the existing note that
                                    // it clears loaded data and spikes.
                                    this.SetLayout(isFromDeserialize);
                                });
                        this.spikeDetectorViewModel.RefreshGui();
                        break;
                    }
                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.Deactivate:
                    {
                        // After a disconnect or deactivation, both out ports lose their channel
                        // map and layout, both streams stop sending progress, and the stream
                        // leaves progress tracking. notifyOutPort is still set below.
                        DataOutPort stampStream = Ports.GetDataOutPort(EnStreamType.TimeStamp);
                        stampStream.OutPortStreamSettings.ChannelStateMap = null;
                        stampStream.OutPortStreamSettings.MeaLayout = null;

                        DataOutPort segmentStream = Ports.GetDataOutPort(EnStreamType.Segment);
                        segmentStream.OutPortStreamSettings.ChannelStateMap = null;
                        segmentStream.OutPortStreamSettings.MeaLayout = null;

                        this.spikeDetectorSegmentStreamSettings.DoesNotSendProgress = true;
                        this.spikeDetectorTimestampStreamSettings.DoesNotSendProgress = true;
                        this.progressHandler.RemoveStream(args.StreamSettings.StreamID);
                        break;
                    }
                case EnStreamSettingsChangedAction.SelectionChanged:
                    {
                        //update the view controller
                        this.SetInPortChannelStateMap(args);

                        // Each out port receives its own Copy() of the new map, or null when the
                        // upstream map is null.
                        DataOutPort segmentStream = Ports.GetDataOutPort(EnStreamType.Segment);
                        DataOutPort stampStream = Ports.GetDataOutPort(EnStreamType.TimeStamp);
                        if (args.StreamSettings.ChannelStateMap == null)
                        {
                            segmentStream.OutPortStreamSettings.ChannelStateMap = null;
                            stampStream.OutPortStreamSettings.ChannelStateMap = null;
                        }
                        else
                        {
                            segmentStream.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                            stampStream.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        }

                        this.SetLayout(isFromDeserialize);
                        break;
                    }
                case EnStreamSettingsChangedAction.PhysicalUnitInfoChanged:
                    {
                        // This action dereferences PhysicalUnitInfoHandler without a null check,
                        // so it needs a non-null handler.
                        SampledDataStreamSettings inSettings = (SampledDataStreamSettings)args.StreamSettings;

                        // The new sampled settings are stored and forwarded before the sample rate
                        // is read from them.
                        this.SetInPortSampledStreamSettings(args);
                        this.CopySettingsToOutPort(args);
                        (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ElectrodeSampleRate
                            = inSettings.PhysicalUnitInfoHandler.GetSampleRate();
                        decimal sampleRate = inSettings.PhysicalUnitInfoHandler.GetSampleRate();
                        this.UpdateSettingsValuesForSampleRate(sampleRate);
                        //set spike detection threshold values, which based on sample rate should have been set to Ge2100offsetCorrection false earlier
                        //but no sample rates have been available yet.
                        InitializeRawDataDisplayGainValues();
                        // Gains are rebuilt first because the thresholds are recalculated from the
                        // panel view model's GainValues for all arrays.
                        ReCalcAbsoluteThresholds(true);
                        (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ElectrodeAdcStepFactor = (inSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m);
                        this.MakeInfoFromChannelStateMap();
                        break;
                    }

                // The in-port flag is written before InitializeRawDataDisplayGainValues, because
                // that method reads it from the in-port settings. Only the segment out port
                // receives the flag.
                case EnStreamSettingsChangedAction.Ge2100OffsetCorrectionChanged:
                    {
                        ((SampledDataStreamSettings)(GetInPortStreamSettings())).Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                        ((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings).Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                        //set calibration data to spike detection displays
                        InitializeRawDataDisplayGainValues();
                        // Absolute thresholds for all arrays are recomputed with the rebuilt
                        // gains.
                        ReCalcAbsoluteThresholds(true);
                        (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                        this.MakeInfoFromChannelStateMap();
                        break;
                    }
                case EnStreamSettingsChangedAction.Ge2100OffsetCorrectionChangedRuntime:
                    {
                        // The runtime variant updates only the flags on the existing gain objects
                        // and leaves the calibration data in place. It shifts displayed thresholds
                        // instead of recalculating them.
                        var inSettings = (SampledDataStreamSettings)(GetInPortStreamSettings());
                        inSettings.Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                        ((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings).Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                        (spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM.GainValues.Ge2100OffsetCorrection = inSettings.Ge2100OffsetCorrection;

                        //adapt the thresholds on display
                        var rawDataSpikeTsSpikeDetectorVm = (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm;
                        rawDataSpikeTsSpikeDetectorVm.GainValues.Ge2100OffsetCorrection = inSettings.Ge2100OffsetCorrection;
                        spikeDetectorViewModel.GainValues.Ge2100OffsetCorrection = inSettings.Ge2100OffsetCorrection;
                        // risingThresholds holds the FallingThresholdValue map. Each entry moves
                        // by ConversionFactor × Offset of its channel: subtracted when the
                        // correction is now on, added when it is off. Example: factor 0.5 and
                        // offset 20 shift a threshold by −10 or +10. Every key needs a
                        // CalibrationData entry.
                        var risingThresholds = (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.arraySpikeThresholds.FallingThresholdValue;
                        // Keys are copied into a list first, so the loop does not enumerate the
                        // dictionary it writes to.
                        List<int> fallingChannelIds = new List<int>(risingThresholds.Keys);
                        foreach (int falligChannelId in fallingChannelIds)
                        {
                            risingThresholds[falligChannelId] += rawDataSpikeTsSpikeDetectorVm.GainValues.Ge2100OffsetCorrection ?
                                -((decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[falligChannelId].ConversionFactor * (decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[falligChannelId].Offset) :
                                (decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[falligChannelId].ConversionFactor * (decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[falligChannelId].Offset;
                        }

                        // fallingThresholds holds the RisingThresholdValue map and is shifted the
                        // same way. The changed thresholds are then copied to the overview and
                        // zoom views.
                        var fallingThresholds = (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.arraySpikeThresholds.RisingThresholdValue;
                        List<int> riseingChannelIds = new List<int>(fallingThresholds.Keys);
                        foreach (int risingChannelId in riseingChannelIds)
                        {
                            fallingThresholds[risingChannelId] += rawDataSpikeTsSpikeDetectorVm.GainValues.Ge2100OffsetCorrection ?
                                -((decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[risingChannelId].ConversionFactor * (decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[risingChannelId].Offset) :
                                (decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[risingChannelId].ConversionFactor * (decimal)rawDataSpikeTsSpikeDetectorVm.GainValues.CalibrationData[risingChannelId].Offset;
                        }

                        (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.CopySpikeThresholdsToOverview();
                        (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.CopySpikeThresholdToZoom();

                        (spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                        break;
                    }
                case EnStreamSettingsChangedAction.ModifyTransferFunction:
                    {
                        // Under the packet lock, the selected array index is written into the
                        // matching in-port setting and into both out ports before the electrode
                        // array is selected and the layout rebuilt.
                        SampledDataStreamSettings changedStreamSettings = (SampledDataStreamSettings)args.StreamSettings;
                        // a lock synchronizes packet processing with changing of settings which makes the data method wait until change is finished

                        lock (syncIncomingDataAndSettingsChanges)
                        {
                            ((SampledDataStreamSettings)this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0]).SelectedArrayIndex = changedStreamSettings.SelectedArrayIndex;
                            this.Ports.GetDataOutPort(EnStreamType.TimeStamp).OutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                            this.Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                            this.SetSelectedElectrodeArray(args.StreamSettings.SelectedArrayIndex);

                            #region Update view model
                            this.SetLayout(isFromDeserialize);

                            this.spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                            this.spikeDetectorViewModel.RefreshGui();
                            #endregion
                        }

                        break;
                    }
                // Unhandled actions change nothing but are still reported to the out port.
                default:
                    {
                        break;
                    }
            }
            // notifyOutPort is true on every path, including the early return for a missing device
            // ID.
            notifyOutPort = true;
        }



        /// <summary>
        /// Request re-measure statistical values for threshold calculation.
        /// </summary>
        public override void RemeasureStatisticalValues(bool doForAllArrays)
        {
            // Clearing the begin timestamp makes DoContinuousWork discard the old estimates and
            // restart measuring at the next packet.
            this.EstimateStatisticalValues = true;
            this.tsBeginStatEstimation = null;
            this.forAllArrays = doForAllArrays;
        }

        /// <summary>
        /// Stores the all-arrays choice in the shared field before recomputing thresholds with the
        /// panel view model's gains.
        /// </summary>
        public void ReCalcAbsoluteThresholds(bool doForAllArrays)
        {
            forAllArrays = doForAllArrays;
            this.CalcAbsoluteThresholdsFromStatistics(true, true, (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).GainValues);
        }

        protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout)
        {
            // Null means the electrode array layout has no channel display description. The
            // raw-data focus is then reset, while the cutout display still receives the layout.
            IChannelLayoutDescription channelDisplayLayout = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout);
            if (channelDisplayLayout != null)
            {
                int? newFocusedChannel = null;
                int? oldFocusedChannel = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.FocusedChannel;
                if (oldFocusedChannel != null)
                {
                    var controlLayoutDescription = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ChannelLayoutDescription;
                    var oldFocusedChannelValue = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.FocusedChannel;
                    // The focused channel is mapped while the old ChannelLayoutDescription is
                    // still in place, so the channel in the same slot can be found before
                    // SetLayoutToDisplays replaces the layout.
                    newFocusedChannel = OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(controlLayoutDescription, (int)oldFocusedChannelValue, channelDisplayLayout);
                }

                this.SetLayoutToDisplays(channelDisplayLayout);
                if (newFocusedChannel != null)
                {
                    (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.FocusedChannel = newFocusedChannel;
                }
                else
                {
                    (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ResetFocusedChannel();
                }
            }
            else
            {
                (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).RawDataSpikeTsDisplayVm.ResetFocusedChannel();
            }

            // The cutout display always receives the original electrode array layout, whichever
            // branch ran above.
            var cutoutVM = (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM;
            this.SetLayoutToDisplays(cutoutVM, displayLayout);
        }

        public override void UpdateSpikeDetectorSettings()
        {
            // Derived info is rebuilt, then an XAxisRangeChanged event goes out from the segment
            // port. The cutout x range becomes (PreTrigger + PostTrigger) / 1000, so 1000 and 2000
            // give 3.
            this.MakeInfoFromChannelStateMap();
            var args = new StreamSettingsChangedEventArgs(this.Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings,
               this.Ports.GetDataOutPort(EnStreamType.Segment),
               EnStreamSettingsChangedAction.XAxisRangeChanged);
            args.SourcePort.SendEvtStreamSettingsChanged(args);
            decimal xRangeQk = (this.spikeDetectorViewModel.PreTrigger + this.spikeDetectorViewModel.PostTrigger) / 1000;
            (this.spikeDetectorViewModel as SpikeDetectorPanelViewModel).SpikeCutoutDisplayVM.SetXAxisRange(0, (double)xRangeQk);
        }

        #endregion

        #region channel settings

        /// <summary>
        /// Is used when a new array is selected or a new device is connected in the input port.
        /// </summary>
        /// <param name="deviceID">The ID of the connected device</param>
        /// <param name="meaLayout">The layout of the connected arrays</param>
        private void HandleDeviceIDChanged(DeviceID deviceID, MeaLayout meaLayout)
        {
            // Nothing changes without a device ID or layout, or when variant headstages come
            // without multi-linear info. In those cases the layout flags at the end also keep
            // their old values.
            if (deviceID == null)
            {
                return;
            }
            if (meaLayout == null)
            {
                return;
            }

            bool hasVariantHeadstages = deviceID.HasVariantHeadstages();
            if (hasVariantHeadstages == true && meaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
            {
                return;
            }

            // If the previous layout was already multi-linear, existing parameters are kept and
            // only new valid IDs are added. Otherwise the set is rebuilt from the multi-linear
            // keys.
            if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                if (this.SpikeDetectorSettings.IsMultiLinearLayout == true)
                {
                    var keysInMulWellArrayInfo = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList();
                    this.UpdateDetectionVmsKeepExisting(keysInMulWellArrayInfo);
                }
                else
                {
                    var keysInMulWellArrayInfo = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList();
                    this.UpdateDetectionVmsNew(keysInMulWellArrayInfo);
                }
            }
            else if (meaLayout.GetNumberOfArrays() > 1)
            {
                // A multi-well layout that is already known is rebuilt only when its set of array
                // names differs, ignoring order. Example: existing {A, B} against layout {B, A} is
                // kept, while {A, C} produces fresh defaults for all arrays.
                if (this.SpikeDetectorSettings.IsMultiWellLayout == true)
                {
                    var existingValues = this.SpikeDetectorSettings.DetectorSettings.Keys.ToList();
                    var arrayNamesInLayout = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(x => x.ArrayName).ToList();
                    if (existingValues.OrderBy(x => x).SequenceEqual(arrayNamesInLayout.OrderBy(x => x)) == false)
                    {
                        this.UpdateDetectionVmsNew(arrayNamesInLayout);
                    }
                }
                else
                {
                    var keysInMulWellArrayInfo = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(x => x.ArrayName).ToList();
                    this.UpdateDetectionVmsNew(keysInMulWellArrayInfo);
                }
            }
            else
            {
                // For a single array, one existing parameter set moves to the new MeaID. Any other
                // count, such as coming from a four-array layout, starts from a fresh default.
                this.SpikeDetectorSettings.DetectorSettings = this.SpikeDetectorSettings.DetectorSettings.Count != 1 ?
                    new Dictionary<string, SpikeDetectorParameter> { { meaLayout.MeaID, new SpikeDetectorParameter() } } :
                    new Dictionary<string, SpikeDetectorParameter> { { meaLayout.MeaID, this.SpikeDetectorSettings.DetectorSettings.Values.First() } };
            }

            // The flags are updated last, so the branches above compare against the previous
            // layout's kind.
            this.SpikeDetectorSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
            this.SpikeDetectorSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;
        }

        /// <summary>
        /// Adds default parameters for new IDs that pass the headstage serial check. It never
        /// removes IDs missing from the list, and it skips IDs that already have settings.
        /// </summary>
        private void UpdateDetectionVmsKeepExisting(List<string> meaIDs)
        {
            foreach (string meaID in meaIDs)
            {
                if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaID))
                {
                    continue;
                }
                if (SpikeDetectorSettings.DetectorSettings.ContainsKey(meaID))
                {
                    continue;
                }

                this.SpikeDetectorSettings.DetectorSettings.Add(meaID, new SpikeDetectorParameter());
            }
        }

        /// <summary>
        /// Replaces the whole dictionary, so earlier parameters are dropped. IDs failing the serial
        /// check are skipped, which can leave the dictionary empty, and a duplicate ID makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private void UpdateDetectionVmsNew(List<string> meaIDs)
        {
            this.SpikeDetectorSettings.DetectorSettings = new Dictionary<string, SpikeDetectorParameter>();
            foreach (string meaID in meaIDs)
            {
                if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaID))
                {
                    continue;
                }
                this.SpikeDetectorSettings.DetectorSettings.Add(meaID, new SpikeDetectorParameter());
            }
        }

        #endregion
    }
}
