using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core;
using NorneMex.Core.Instruments;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls;
using GalteLio.Numerics;
using WelraTra.Helper;
using static BranelorUserControls.ButtonPanelViewModel;
using static BranelorUserControls.ButtonPanelItem;
using NorneMex.Core.Instruments.Contracts;

namespace CommonInstruments.CommonSpikeDetector
{
    // Klasse für SpikeDetector
    public abstract class SpikeDetectorBase : DataProcessingInstrument
    {
        /// <summary>
        /// Settings of the segment (cutout) output; MakeInfoFromChannelStateMap casts its
        /// InfoStream to InfoStreamSegment and refills it from the selected channels.
        /// </summary>
        protected SampledDataStreamSettings   spikeDetectorSegmentStreamSettings;
        /// <summary>
        /// Settings of the timestamp output; its InfoStream is rebuilt as an InfoStreamTimeStamp
        /// together with the segment stream, so both outputs always describe the same channels
        /// after a rebuild.
        /// </summary>
        protected StreamSettings              spikeDetectorTimestampStreamSettings;
        /// <summary>
        /// Per-channel detection state that persists across packets: statValEstimates,
        /// nextDetectionTimeStamp and lastMeasuredValue, each keyed by hardware ID and read and
        /// written by the statistics and detection methods below.
        /// </summary>
        protected DetectionDataStore          detectionDataStore;
        /// <summary>
        /// Buffered raw packets. DetectSpikes processes rawDataPackets[index] and also reads index
        /// - 1 and index + 1 to complete cutouts and slope look-back that cross a packet boundary,
        /// so neighbours must still be in the list when a packet is processed.
        /// </summary>
        protected List<RawDataPacket<int>>    rawDataPackets;
        /// <summary>
        /// Hardware ID to timestamp entity ID; only selected channels are present, numbered in
        /// ChannelStateMap order by MakeInfoFromChannelStateMap.
        /// </summary>
        protected Dictionary<int, int>        mapChannelIdToTimestampId;
        /// <summary>
        /// Hardware ID to segment entity ID, filled in the same order as the timestamp map, so a
        /// channel has the same ID in both.
        /// </summary>
        protected Dictionary<int, int>        mapChannelIdToSegmentId;
        protected Dictionary<int, long>       mapTimestampIdToTimestampFrom;
        /// <summary>
        /// When true, the statistics and threshold calculations cover every selected channel of
        /// every array; when false, only the selected channels of the array shown in the view
        /// model.
        /// </summary>
        protected bool                        forAllArrays;
        private bool estimateStatisticalValues;
        /// <summary>
        /// Setting this property also pushes the inverted value to the view model's
        /// NotEstimatingStatisticalValues through UIAction.BeginInvoke, so the view-bound flag is
        /// changed through the UI action helper rather than directly on the calling thread.
        /// </summary>
        protected bool EstimateStatisticalValues
        {
            get { return estimateStatisticalValues; }
            set
            {
                estimateStatisticalValues = value;
                UIAction.BeginInvoke(() =>
                {
                    spikeDetectorViewModel.NotEstimatingStatisticalValues = !value;
                });
            }
        }
        /// <summary>
        /// Start of the statistics estimation as a nullable timestamp; it is only exposed for
        /// reading through TsBeginStatEstimation.
        /// </summary>
        protected long?                       tsBeginStatEstimation;
        /// <summary>
        /// View model shared by the layout, threshold and trigger methods; its SelectedArray
        /// decides which array's parameters most single-array operations use.
        /// </summary>
        protected SpikeDetectorViewModelBase  spikeDetectorViewModel;

        /// <summary>
        /// Hides the base member with a typed view of Settings. The getter casts, so Settings must
        /// hold a SpikeDetectorSettings, otherwise an InvalidCastException is thrown.
        /// </summary>
        public new SpikeDetectorSettings SpikeDetectorSettings
        {
            get => (SpikeDetectorSettings)Settings;
            set => Settings = value;
        }

        public long? TsBeginStatEstimation
        {
            get => tsBeginStatEstimation;
        }
        
        /// <summary>
        /// Parameter set for one array. Detection, threshold calculation and info-stream building
        /// look it up per channel through the array that owns the hardware ID, so channels on
        /// different arrays can use different parameters.
        /// </summary>
        public abstract SpikeDetectorParameter GetDetectorSettings(int arrayIndex);

        /// <summary>
        /// Asks the subclass to collect statistics again; the flag says whether every array or only
        /// the shown one is affected.
        /// </summary>
        public abstract void RemeasureStatisticalValues(bool forAllArrays);

        /// <summary>
        /// Lets the subclass switch its electrode display; SetSelectedElectrodeArray calls it with
        /// the layout of one array.
        /// </summary>
        protected abstract void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout);
        /// <summary>
        /// Subclass hook that recomputes and redraws detected spikes after parameters change.
        /// </summary>
        public abstract void RecalculateAndDrawSpikes();

        /// <summary>
        /// Subclass hook that pushes changed detector settings into its own state.
        /// </summary>
        public abstract void UpdateSpikeDetectorSettings();

        // Stream Settings werden eingerichtet
        protected void InitializeStreams()
        {
            // Describes the raw electrode input. The settings read later come from the port's
            // InPortStreamSettings list, which the SetInPort* methods update when the upstream
            // stream changes.
            SampledDataStreamSettings raw = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.Raw, "Raw Data", true)
            {
                InfoStream = new Branelor.DataStream.InfoStreamAnalog()
            };

            // The segment output starts with DoesNotSendProgress set; MakeInfoFromChannelStateMap
            // clears it once at least one channel is selected.
            spikeDetectorSegmentStreamSettings = new SampledDataStreamSettings(EnStreamType.Segment, EnStreamSpecificType.Segment, "Spike Data", true)
            {
                InfoStream = new Branelor.DataStream.InfoStreamSegment(),
                DoesNotSendProgress = true
            };
            // The segment output is added before the raw input and the timestamp output, which
            // fixes the port order.
            AddDataOutPort(spikeDetectorSegmentStreamSettings);

            AddDataInPort(raw);

            // The timestamp output follows the same progress rule as the segment output and is
            // registered last.
            spikeDetectorTimestampStreamSettings = new StreamSettings(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spike Timestamps", true)
            {
                InfoStream = new Branelor.DataStream.InfoStreamTimeStamp(),
                DoesNotSendProgress = true
            };
            this.AddDataOutPort(spikeDetectorTimestampStreamSettings);
        }

        // die Stream-Settings des eingehenden Analog-Datenstroms werden heim Eingang von RawDataPackets benötigt   
        protected StreamSettings GetInPortStreamSettings()
        {
            // die SpikeDetector-Application hat nur 1 InputPort
            DataInPort inport = Ports.GetDataInPort(EnStreamType.Electrode);
            // es ist nur 1 StreamSettings vorhanden
            if (inport.InPortStreamSettings.Count > 0)
            {
                // den Verweis liefern
                return inport.InPortStreamSettings[0];
            }
            else
            {                
                // Null means no upstream stream is attached yet. SetLayout,
                // CalcAbsoluteThresholdsFromStatistics, MakeInfoFromChannelStateMap and
                // ApplyAbsoluteThreshold check for it; DetectSpikes, the statistics collection and
                // SetSelectedElectrodeArray must only run once a stream is attached.
                return null;
            }
        }

        // das Layout wird beim Eingang des ersten Raw-Streams bestimmt
        protected void SetLayout(bool isFromDeserialize)
        {
            // Without an input stream or without an MEA layout the method leaves the settings and
            // the button panel unchanged.
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings != null)
            {
                var layout = GetInPortStreamSettings().MeaLayout;
                if (layout != null)
                {
                    // The following accesses need the input settings to be
                    // SampledDataStreamSettings; another StreamSettings type would give null here.
                    SampledDataStreamSettings inportStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

                    // The display is switched to the array chosen upstream before the button panel
                    // is rebuilt for that array.
                    SetSelectedElectrodeArray(inportStreamSettings.SelectedArrayIndex);
                    
                    // isSameSetup has to be computed before MeaID is overwritten below.
                    bool isSameSetup = SpikeDetectorSettings.MultiwellLayoutSettings.MeaID == layout.MeaID;

                    // True only for the same MEA, a saved channel map, and either no input map or
                    // an input map with the same channel count and the same selected hardware IDs.
                    bool isSameChannelSetup = IsSameChannelSetup(isSameSetup, inportStreamSettings);
                    
                    // Einstellungen für das Multiwell-Settings
                    SpikeDetectorSettings.MultiwellLayoutSettings.MeaID = layout.MeaID;
                    // The panel shows one array at a time, so row and column are reset to 0 and
                    // only the array index identifies it.
                    SpikeDetectorSettings.MultiwellLayoutSettings.SelecteArrayColumn = 0;
                    SpikeDetectorSettings.MultiwellLayoutSettings.SelecteArrayRow = 0;
                    SpikeDetectorSettings.MultiwellLayoutSettings.SelectedArrayIndex = inportStreamSettings.SelectedArrayIndex;
                    // Layouts without a well name for this index keep their previous title.
                    try
                    {
                        var wellName = layout.GetMultiwellArrayNameFromArrayIndex(inportStreamSettings.SelectedArrayIndex);
                        SpikeDetectorSettings.MultiwellLayoutSettings.Title = wellName;
                    }
                    catch(Exception)
                    {
                    }

                    // A one-array layout shows the states of every channel in the map; a
                    // multi-array layout shows the hardware IDs of the selected sub-array and
                    // marks IDs missing from the input map as NotAvailable.
                    if (layout.GetNumberOfArrays() == 1)
                    {
                        // IsSingleWellFromMultiWell is cleared on the extracted layout before it
                        // is passed to the panel.
                        var singleLayout = MeaLayout.GetMeaLayoutForArray(inportStreamSettings.SelectedArrayIndex, layout);
                        
                        singleLayout.IsSingleWellFromMultiWell = false;

                        // On a fresh connection the input's channel states are shown and stored in
                        // the settings; after deserialization the saved states win if the channel
                        // setup is unchanged, otherwise the input's states replace them.
                        if (!isFromDeserialize)
                        {
                            // Button states start as Enabled, with null passed as the second
                            // argument of InitButtonStates.
                            SpikeDetectorSettings.MultiwellLayoutSettings.InitButtonStates(singleLayout, null, EnMeaButtonState.Enabled);
                            spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(false, singleLayout, SpikeDetectorSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.Enabled);

                            // Panel index 0 is used because the panel holds only this one array.
                            if (inportStreamSettings.ChannelStateMap != null)
                                foreach (var channelId in inportStreamSettings.ChannelStateMap.ChannelIDs)
                                    spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channelId.Key, channelId.Value);

                            // Änderung
                            SpikeDetectorSettings.ChannelStateMap = inportStreamSettings.ChannelStateMap;
                        }
                        else
                        {
                            // Here the first InitializeLayout argument depends on whether the
                            // saved MEA matches, while the fresh path passes false. After the map
                            // exchange that follows, the input settings and the detector settings
                            // refer to the same ChannelStateMap object.
                            spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(!isSameSetup, singleLayout, SpikeDetectorSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.Enabled);

                            // Änderung
                            if (isSameChannelSetup)
                                inportStreamSettings.ChannelStateMap = SpikeDetectorSettings.ChannelStateMap;
                            else
                                SpikeDetectorSettings.ChannelStateMap = inportStreamSettings.ChannelStateMap;

                            // This needs a non-null ChannelStateMap in the settings after the
                            // assignment above.
                            foreach (var channelId in SpikeDetectorSettings.ChannelStateMap.ChannelIDs)
                                     spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channelId.Key, channelId.Value);
                        }

                    } else
                    { 
                        // GetMeaLayoutForArray extracts the selected sub-array, so the loops below
                        // read its hardware IDs as array 0 of that sub-layout.
                        var subArrayLayout = MeaLayout.GetMeaLayoutForArray(inportStreamSettings.SelectedArrayIndex, layout);

                        if (!isFromDeserialize)
                        {
                            SpikeDetectorSettings.MultiwellLayoutSettings.InitButtonStates(subArrayLayout, null, EnMeaButtonState.Enabled);
                            spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(false, subArrayLayout, SpikeDetectorSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.Enabled);

                            // Every hardware ID of the sub-array gets a button state, so channels
                            // the input does not report are still shown, as NotAvailable.
                            foreach (var hwid in subArrayLayout.GetHardwareIDsForArray(0))
                            {
                                if (inportStreamSettings.ChannelStateMap != null && inportStreamSettings.ChannelStateMap.ChannelIDs.ContainsKey(hwid))
                                    spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, inportStreamSettings.ChannelStateMap.ChannelIDs[hwid]);                                
                                else
                                    spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, ChannelStateMap.EnChannelState.NotAvailable);
                            }

                            // Änderung
                            SpikeDetectorSettings.ChannelStateMap = inportStreamSettings.ChannelStateMap;
                        }
                        else
                        {
                            // Same as the single-array branch: after deserialization, the saved
                            // channel map replaces the input's map only when the channel setup
                            // matches.
                            spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(!isSameSetup, subArrayLayout, SpikeDetectorSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.Enabled);
                            
                            // Änderung
                            if (isSameChannelSetup)
                                inportStreamSettings.ChannelStateMap = SpikeDetectorSettings.ChannelStateMap;
                            else
                                SpikeDetectorSettings.ChannelStateMap = inportStreamSettings.ChannelStateMap;

                            // Membership is checked in the input map but the state is read from
                            // the saved map; after the assignment above both fields refer to the
                            // same map object, so the two lookups agree.
                            foreach (var hwid in subArrayLayout.GetHardwareIDsForArray(0))
                            {
                                if (inportStreamSettings.ChannelStateMap != null && inportStreamSettings.ChannelStateMap.ChannelIDs.ContainsKey(hwid))
                                    spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, SpikeDetectorSettings.ChannelStateMap.ChannelIDs[hwid]);
                                else
                                    spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, ChannelStateMap.EnChannelState.NotAvailable);
                            }

                        }
                    }
                }
            }
        }
        // prüft ob die Ch-IDs innerhalb der Channel-StateMaps übereinstimmen
        private bool IsSameChannelSetup(bool isSameSetup, SampledDataStreamSettings inportStreamSettings)
        {
            // Different MEAs never count as the same setup. A missing saved map does not count as
            // matching; a missing input map does.
            if (!isSameSetup)
                return false;

            // A missing saved map means nothing to restore, so the input's map is taken over.
            if (SpikeDetectorSettings.ChannelStateMap == null)
                return false;

            // With no input map the saved map is kept and written into the input settings.
            if (inportStreamSettings.ChannelStateMap == null)
                return true;

            // Maps of different size are treated as different setups before any per-channel
            // comparison.
            if (inportStreamSettings.ChannelStateMap.GetNumberOfChannels() != SpikeDetectorSettings.ChannelStateMap.GetNumberOfChannels())
                return false;

            // CompareSelectedHwIDs returns two collections of differing hardware IDs; the setup
            // matches only when both are empty.
            var selectedChannelChanges = inportStreamSettings.ChannelStateMap.CompareSelectedHwIDs(SpikeDetectorSettings.ChannelStateMap);
            return selectedChannelChanges.Item1.Count == 0 && selectedChannelChanges.Item2.Count == 0;
        }

        // berechnet anhand der ermittelten Statistischen-Werte (Mittelwert und Standardabweichung) die Schwellwerte in ADC-Einheit
        public void CalcAbsoluteThresholdsFromStatistics(bool calculateRisingThresholds, bool calculateFallingThresholds, GalteLio.ElectrodeGains gainValues)
        {
            // Nothing is calculated while no input stream is attached; in that case the view is
            // not refreshed either.
            if (GetInPortStreamSettings() != null)
            {
                var sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

                List<int> selectedHwIds;

                if (forAllArrays)
                {
                    // All selected channels of the whole map, across arrays.
                    selectedHwIds = sampledDataStreamSettings.ChannelStateMap.ChannelIDs.Where(e => e.Value == ChannelStateMap.EnChannelState.Selected).Select(e => e.Key).ToList();
                    // forAllArrays is a one-shot flag that is cleared here.
                    // AddDataToStatisticalValEstimates reads it too, so the two calls have to
                    // happen in the right order.
                    forAllArrays = false;
                }
                else
                    selectedHwIds = sampledDataStreamSettings.MeaLayout.GetHardwareIDsForArray(spikeDetectorViewModel.SelectedArray).Where(x => sampledDataStreamSettings.ChannelStateMap.ChannelIDs[x] == ChannelStateMap.EnChannelState.Selected).ToList();
                
                // Each channel's parameters come from the array that owns it, so in all-array mode
                // every array's threshold dictionaries are updated. In single-array mode a layout
                // hardware ID missing from the ChannelStateMap makes the selection lookup throw.
                foreach (int hwid in selectedHwIds)
                {
                    int arrayIndex = sampledDataStreamSettings.MeaLayout.GetArrayFromHardwareID(hwid);
                    // The parameter object is modified in place; the threshold dictionaries it
                    // holds are the ones DetectSpikes reads.
                    var settings = GetDetectorSettings(arrayIndex);
                    
                    // The two flags let a caller refresh only one direction and leave the other
                    // direction's stored values untouched.
                    if (calculateRisingThresholds)
                    {
                        if (settings.RisingThreshold)
                        {
                            // Manual mode keeps any value already present and only writes the
                            // default of 120 for channels without one; the value is stored in the
                            // same units as the computed thresholds.
                            if (settings.Detection == DetectionType.ManualThreshold)
                            {
                                if(!settings.RisingThresholdValue.ContainsKey(hwid))
                                    settings.RisingThresholdValue[hwid] = 120;
                            }
                            else if (settings.Detection == DetectionType.Threshold)
                            {
                                // Channels without collected statistics keep their previous
                                // threshold.
                                if (detectionDataStore.statValEstimates.ContainsKey(hwid))
                                {
                                    // Example: mean 2, RisingStdDevFactor 5 and standard deviation
                                    // 10 give 52 ADC counts; with conversion factor 0.1 and no
                                    // offset correction the stored threshold is 5.2.
                                    var value = detectionDataStore.statValEstimates[hwid].Mean +
                                      (double)settings.RisingStdDevFactor * detectionDataStore.statValEstimates[hwid].StandardDeviation;
                                    // The converted value is stored as decimal in physical units;
                                    // DetectSpikes converts it back to ADC counts with
                                    // ConvertPhysicalValueToAdcValue.
                                    settings.RisingThresholdValue[hwid] = (decimal) ConvertAdcValueToPhysicalValue(value, gainValues.CalibrationData[hwid]);
                                }
                            }
                        }
                        else
                        {
                            // When a direction is disabled, its stored value is removed, which
                            // also turns that direction off in DetectSpikes.
                            if (settings.RisingThresholdValue.ContainsKey(hwid))
                                settings.RisingThresholdValue.Remove(hwid);

                        }
                    }
                       
                    // Falling thresholds use the same formula with FallingStdDevFactor. The
                    // standard-deviation term is added, so the result lies below the mean only
                    // when that factor is negative.
                    if(calculateFallingThresholds)
                    {
                        if (settings.FallingThreshold)
                        {
                            if (settings.Detection == DetectionType.ManualThreshold)
                            {
                                // Default for manual falling thresholds, written only where no
                                // value exists yet.
                                if(!settings.FallingThresholdValue.ContainsKey(hwid)) 
                                    settings.FallingThresholdValue[hwid] = -120;
                            }
                            else if (settings.Detection == DetectionType.Threshold)
                            {
                                if (detectionDataStore.statValEstimates.ContainsKey(hwid))
                                {
                                    // Example: mean 2, FallingStdDevFactor -5 and standard
                                    // deviation 10 give -48 ADC counts before conversion.
                                    double value = detectionDataStore.statValEstimates[hwid].Mean + (double)settings.FallingStdDevFactor *
                                            detectionDataStore.statValEstimates[hwid].StandardDeviation;
                                    settings.FallingThresholdValue[hwid] = (decimal) ConvertAdcValueToPhysicalValue(value, gainValues.CalibrationData[hwid]);
                                }
                            }
                        }
                        else 
                        {
                            // A disabled falling direction loses its stored value, so DetectSpikes
                            // sees no falling threshold for this channel.
                            if (settings.FallingThresholdValue.ContainsKey(hwid))
                                settings.FallingThresholdValue.Remove(hwid);
                        }
                    }
                }                
                // The view is refreshed once after all channels are processed, not per channel.
                spikeDetectorViewModel.RefreshGui();
            }
        }

        /// <summary>
        /// The input settings are looked up on each call; if there are none, or they are not
        /// SampledDataStreamSettings, no offset is applied and only the conversion factor is used.
        /// </summary>
        double ConvertAdcValueToPhysicalValue(double val, GalteLio.ChannelCalibrationData calData) 
        {
            var sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            // ADC to physical: the offset is subtracted only when Ge2100OffsetCorrection is set,
            // then the result is scaled. With offset 10 and factor 0.5, an ADC value of 30 gives
            // 10.
            return ((val - (sampledDataStreamSettings?.Ge2100OffsetCorrection == true ? calData.Offset : 0)) * calData.ConversionFactor);
        }

        /// <summary>
        /// DetectSpikes uses this to turn stored physical thresholds and slope amplitudes into ADC
        /// counts. Math.Round rounds midpoints to the even integer by default, so 30.5 becomes 30
        /// and 31.5 becomes 32.
        /// </summary>
        int ConvertPhysicalValueToAdcValue(double val, GalteLio.ChannelCalibrationData calData)
        {
            var sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            // The inverse of the above, rounded to the nearest ADC count. With the same
            // calibration, 10 gives 30.
            return (int) Math.Round((val / calData.ConversionFactor) + (sampledDataStreamSettings?.Ge2100OffsetCorrection == true ? calData.Offset : 0));
        }

        // Daten für die Statistische Auswertung werden laufend gesammelt
        protected void AddDataToStatisticalValEstimates(RawDataPacket<int> data)
        {
            // The channel selection repeats the one in CalcAbsoluteThresholdsFromStatistics, but
            // here forAllArrays is only read, so it stays set until the threshold calculation
            // clears it.
            var sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            List<int> selectedHwIds;

            if (forAllArrays)                             
                selectedHwIds = sampledDataStreamSettings.ChannelStateMap.ChannelIDs.Where(e => e.Value == ChannelStateMap.EnChannelState.Selected).Select(e => e.Key).ToList();
            else 
                selectedHwIds = sampledDataStreamSettings.MeaLayout.GetHardwareIDsForArray(spikeDetectorViewModel.SelectedArray).Where(x => sampledDataStreamSettings.ChannelStateMap.ChannelIDs[x] == ChannelStateMap.EnChannelState.Selected).ToList();
                        

            // Only channels present in both the packet and the selection are added; other channels
            // of the packet are ignored.
            UpdateStatisticalValEstimates(data.Data, selectedHwIds);
        }

        /// <summary>
        /// selectedHwIds is a List, so each packet channel costs a linear search.
        /// </summary>
        void UpdateStatisticalValEstimates(Dictionary<int, DataChunk<int>> data, List<int> selectedHwIds)
        {
            foreach (var item in data)
            {
                if (selectedHwIds.Contains(item.Key))
                {
                    // Statistics objects are created on the first packet that contains a selected
                    // channel; channels never seen here have no estimate, which threshold and
                    // slope-deviation modes treat as missing.
                    if (!detectionDataStore.statValEstimates.ContainsKey(item.Key))
                        detectionDataStore.statValEstimates[item.Key] = new DescriptiveStatistics();

                    // The statistics accumulate across packets and are not reset here.
                    detectionDataStore.statValEstimates[item.Key].Add(item.Value.Data);
                }
            }
        }

        /// <summary>
        /// Fills spikeTimeStamps and spikeCutouts for rawDataPackets[index] and advances
        /// nextDetectionTimeStamp and lastMeasuredValue. Both output dictionaries get an entry for
        /// every channel of the packet, empty if nothing is found. Only selected channels whose
        /// next detection time lies before the packet's To are processed, and detectionDataStore
        /// must hold entries for each of them.
        /// </summary>
        protected void DetectSpikes(int index, out Dictionary<int, List<long>> spikeTimeStamps, out Dictionary<int, List<SpikeCutout>> spikeCutouts, GalteLio.ElectrodeGains gainValues)
        {

            // These values are declared outside the channel loop, so a channel without its own
            // threshold keeps the value left by an earlier channel. Only the is*Threshold flags
            // keep that value from being used.
            int thresholdRise = 0;
            int thresholdFall = 0;
            int minSlopeAmplitude = 0;
            int minSlopeRaiseTimeFrames = 0;
            int maxSlopeRaiseTimeFrames = 0;
            bool isRisingThreshold = false;
            bool isFallingThreshold = false;
            // Despite its name, headerJumpUs holds a frame count once it is computed below.
            int headerJumpUs = 0;

            // SampleRate berechnen
            var streamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
            // Microseconds per sample, truncated to an integer. At 25 kHz this is 40 µs; at 30 kHz
            // it truncates 33.3 to 33, so later timestamps drift slightly.
            int timeStampIncrementUs = (int)(1000000 / streamSettings.PhysicalUnitInfoHandler.GetSampleRate());

            // The out dictionaries are always new objects, so results from earlier calls are never
            // mixed in.
            spikeTimeStamps = new Dictionary<int, List<long>>();
            spikeCutouts = new Dictionary<int, List<SpikeCutout>>();
            // Creating empty lists for every packet channel lets callers index both results by any
            // channel of the packet, selected or not.
            foreach (var hwid in rawDataPackets[index].Data.Keys)
            {
                spikeTimeStamps[hwid] = new List<long>();
                spikeCutouts[hwid] = new List<SpikeCutout>();
            }
            // alle relevanten Kanäle überprüfen...
            foreach (var chanDataPair in rawDataPackets[index].Data)
            {
                {
                    // Falls der Kanal markiert ist, soll er vermessen werden
                    if (streamSettings.ChannelStateMap.ChannelIDs.ContainsKey(chanDataPair.Key) && streamSettings.ChannelStateMap.ChannelIDs[chanDataPair.Key] == ChannelStateMap.EnChannelState.Selected)
                    {
                        // Nur zum Detektions-Zeitpunk dieses ChannelData-Packets sollen die Spikes detektiert werden.
                        if (detectionDataStore.nextDetectionTimeStamp[chanDataPair.Key] < rawDataPackets[index].To)
                        {
                            // einlesen der Settings die pq zur SerialNr gehören
                            int detectorArrayIndex = streamSettings.MeaLayout.GetArrayFromHardwareID(chanDataPair.Key);
                            // The microsecond settings below are turned into frames with integer
                            // division. At 40 µs per sample a 1000 µs pre-trigger gives 25 frames,
                            // and 1030 µs also gives 25.
                            SpikeDetectorParameter settingsByArrayIndex = GetDetectorSettings(detectorArrayIndex);

                            // DeadTimeInFrames
                            int deadTimeFrames = (int)settingsByArrayIndex.DeadTime / timeStampIncrementUs;
                            // PreTriggerInFrames
                            int preTriggerFrames = (int)settingsByArrayIndex.PreTrigger / timeStampIncrementUs;
                            // PostTriggerInFrames
                            int postTriggerFrames = (int)settingsByArrayIndex.PostTrigger / timeStampIncrementUs;

                            // headerJumpUs: do not calculate spikes until this time
                            long headerJumpUsLong = detectionDataStore.nextDetectionTimeStamp[chanDataPair.Key] - rawDataPackets[index].From;

                            // Example: next detection at From + 1000 µs with 40 µs per sample
                            // gives 25, so the scan starts at frame 25. A next-detection time at
                            // or before From gives 0, which starts a full scan with the boundary
                            // check against the previous packet.
                            headerJumpUs = headerJumpUsLong <= 0 ? 0 : (int)(headerJumpUsLong / timeStampIncrementUs);

                            // Slope-Detection soll durchgeführt werden
                            if (settingsByArrayIndex.Detection == DetectionType.ManualThreshold || settingsByArrayIndex.Detection == DetectionType.Threshold)
                            {
                                // A direction is active only when a value is stored for this
                                // channel; the threshold calculation and ApplyAbsoluteThreshold
                                // remove values for disabled directions.
                                isRisingThreshold = settingsByArrayIndex.RisingThresholdValue.ContainsKey(chanDataPair.Key);
                                if (isRisingThreshold)
                                    thresholdRise = ConvertPhysicalValueToAdcValue((double)settingsByArrayIndex.RisingThresholdValue[chanDataPair.Key], gainValues.CalibrationData[chanDataPair.Key]);

                                // The falling threshold is converted with the channel's own
                                // calibration, as the rising one is.
                                isFallingThreshold = settingsByArrayIndex.FallingThresholdValue.ContainsKey(chanDataPair.Key);
                                if (isFallingThreshold)
                                    thresholdFall = ConvertPhysicalValueToAdcValue((double)settingsByArrayIndex.FallingThresholdValue[chanDataPair.Key], gainValues.CalibrationData[chanDataPair.Key]);

                                // A threshold channel that has neither a rising nor a falling
                                // value gets no detection, and its last value is not stored.
                                if (!isRisingThreshold && !isFallingThreshold) continue;
                            }
                            else if (settingsByArrayIndex.Detection == DetectionType.Slope)
                            {
                                // Rise-time bounds are converted from microseconds to frames;
                                // IsSpikePeak returns false for every frame when the maximum is
                                // not above the minimum.
                                minSlopeRaiseTimeFrames = (int) settingsByArrayIndex.MinSlopeRaiseTime / timeStampIncrementUs;
                                maxSlopeRaiseTimeFrames = (int) settingsByArrayIndex.MaxSlopeRaiseTime / timeStampIncrementUs;

                                // In amplitude mode the physical MinSlopeAmplitude is converted to
                                // ADC counts with the calibration of this channel.
                                if (settingsByArrayIndex.SlopeDetection == SlopeDetectionType.SlopeAmplitude) 
                                    minSlopeAmplitude = ConvertPhysicalValueToAdcValue((double)settingsByArrayIndex.MinSlopeAmplitude, gainValues.CalibrationData[chanDataPair.Key]);
                                else if (settingsByArrayIndex.SlopeDetection == SlopeDetectionType.SlopeStdDev)  
                                {
                                    if (detectionDataStore.statValEstimates.ContainsKey(chanDataPair.Key))
                                    {
                                        // The slope amplitude in standard-deviation mode is mean +
                                        // factor * sd, in ADC units, from the running estimate.
                                        // Without an estimate the channel is skipped.
                                        minSlopeAmplitude = (int)Math.Round(detectionDataStore.statValEstimates[chanDataPair.Key].Mean + (double)settingsByArrayIndex.MinSlopeStdDev * detectionDataStore.statValEstimates[chanDataPair.Key].StandardDeviation);
                                    }
                                    else
                                        continue;
                                }
                            }

                            List<int> frameIdcs;

                            // Threshold modes compare consecutive samples of the current packet,
                            // and at frame 0 the stored last sample of the previous packet.
                            if (settingsByArrayIndex.Detection == DetectionType.ManualThreshold || settingsByArrayIndex.Detection == DetectionType.Threshold)
                            {
                                // lastMeasuredValue carries the final sample of the previous
                                // packet, so a crossing right at the packet boundary is still
                                // detected.
                                frameIdcs = DetectThresholdCrossings(chanDataPair.Value.Data, thresholdRise, isRisingThreshold, thresholdFall, isFallingThreshold, deadTimeFrames, headerJumpUs, detectionDataStore.lastMeasuredValue[chanDataPair.Key]);
                            }
                            else if (settingsByArrayIndex.Detection == DetectionType.Slope)
                            {                              
                                // Slope detection reads the packets directly because its look-back
                                // may reach into rawDataPackets[index - 1].
                                frameIdcs = GetSpikePeaks(index, chanDataPair.Key, minSlopeRaiseTimeFrames, maxSlopeRaiseTimeFrames, minSlopeAmplitude, deadTimeFrames, headerJumpUs);
                            }
                            else 
                            { 
                                // Other detection types find no spikes, but the channel's last
                                // sample is still stored below.
                                frameIdcs = new List<int>(); 
                            }

                            // Each hit publishes a timestamp and pushes nextDetectionTimeStamp to
                            // tsPeak + DeadTime in microseconds, which a later packet turns back
                            // into a frame offset through headerJumpUs.
                            foreach (var frameIdx in frameIdcs)
                            {
                                // Peak wurde detektiert, wir dokumentieren den Zeitstempel des Peaks
                                long tsPeak = rawDataPackets[index].From + (frameIdx * timeStampIncrementUs);

                                // Zeitstempel zur Liste hinzufügen
                                spikeTimeStamps[chanDataPair.Key].Add(tsPeak);

                                // Room for pre + post + 1 samples: the peak sample plus the
                                // windows before and after it. With 25 pre-trigger and 50
                                // post-trigger frames a complete cutout holds 76 samples.
                                SpikeCutout cutout = new SpikeCutout()
                                {
                                    Data = new List<int>(preTriggerFrames + postTriggerFrames + 1)
                                };

                                // Ausschnitt aus ChannelDataPacket holen...
                                if (frameIdx - preTriggerFrames >= 0)
                                {
                                    // Case 1: the pre-trigger window starts inside the current
                                    // packet.
                                    int[] currentRawData = rawDataPackets[index].Data[chanDataPair.Key].Data;

                                    // The whole window ends inside the current packet, so it is
                                    // copied in one pass.
                                    if (frameIdx + postTriggerFrames <= currentRawData.Length - 1)
                                    {
                                        // Copies frameIdx - pre through frameIdx + post inclusive;
                                        // the peak sample is at position pre in the cutout.
                                        for (int dataIndex = frameIdx - preTriggerFrames; dataIndex <= frameIdx + postTriggerFrames; dataIndex++)
                                        {
                                            cutout.Data.Add(currentRawData[dataIndex]);
                                        }
                                    }
                                    else
                                    {
                                        // Peak liegt am Ende des aktuellen Packetes, ein Teil der (Vor-)Daten muss in diesem Packet liegen, 
                                        // ein Teil im folgenden Packet
                                        if (index < rawDataPackets.Count - 1)
                                        {
                                            // The cutout continues from the current packet into
                                            // rawDataPackets[index + 1].
                                            int[] nextRawData = rawDataPackets[index + 1].Data[chanDataPair.Key].Data;

                                            // The window overruns the end of the current packet;
                                            // the overflow frameIdx + post - Length must fit
                                            // inside the next packet, otherwise the cutout stays
                                            // empty and no segment is stored.
                                            if (frameIdx + postTriggerFrames - currentRawData.Length <= nextRawData.Length - 1)
                                            {
                                                // Example: Length 1000, frameIdx 980, pre 25, post
                                                // 50. Indices 955..999 (45 samples) come from this
                                                // packet and 0..30 (31 samples) from the next, 76 in
                                                // all.
                                                for (int dataIndex = frameIdx - preTriggerFrames; dataIndex < currentRawData.Length; dataIndex++)
                                                {
                                                    cutout.Data.Add(currentRawData[dataIndex]);
                                                }
                                                // The upper bound is the overflow past the current
                                                // packet's end, taken from the start of the next
                                                // packet.
                                                for (int dataIndex = 0; dataIndex <= frameIdx + postTriggerFrames - currentRawData.Length; dataIndex++)
                                                {
                                                    cutout.Data.Add(nextRawData[dataIndex]);
                                                }

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Peak liegt am Beginn des aktuellen Packetes, ein Teil der (Vor-)Daten muss im vorherigen Packet, 
                                    // ein Teil im aktuellen Packet liegen
                                    if (index > 0)
                                    {
                                        // Negative indices are mapped into the previous packet:
                                        // offset -k reads previousRawData[Length - k]. With 5
                                        // pre-trigger frames and frameIdx 2, offsets -3..-1 come
                                        // from the previous packet and 0..2+post from the current
                                        // one.
                                        int[] previousRawData = rawDataPackets[index - 1].Data[chanDataPair.Key].Data;
                                        // Case 2: the pre-trigger window starts before frame 0, so
                                        // its first part must come from rawDataPackets[index - 1];
                                        // for index 0 no cutout is built.
                                        int[] currentRawData = rawDataPackets[index].Data[chanDataPair.Key].Data;
                                        // The cutout is only built if the previous packet has
                                        // enough samples for the pre-trigger part and the
                                        // post-trigger part fits in the current packet.
                                        if ((frameIdx + postTriggerFrames <= currentRawData.Length - 1) && (previousRawData.Length + frameIdx - preTriggerFrames >= 0))
                                        {
                                            // The count taken from the previous packet is pre -
                                            // frameIdx; with pre 5 and frameIdx 2 that is 3
                                            // samples.
                                            for (int dataIndex = frameIdx - preTriggerFrames; dataIndex <= -1; dataIndex++)
                                            {
                                                cutout.Data.Add(previousRawData[previousRawData.Length + dataIndex]);
                                            }
                                            // The remainder, frames 0 through frameIdx + post,
                                            // comes from the current packet.
                                            for (int dataIndex = 0; dataIndex <= frameIdx + postTriggerFrames; dataIndex++)
                                            {
                                                cutout.Data.Add(currentRawData[dataIndex]);
                                            }
                                        }
                                        else
                                        {
                                            // Peak liegt am Ende des aktuellen Packetes, ein Teil der (Vor-)Daten muss in diesem Packet liegen, 
                                            // ein Teil im folgenden Packet
                                            int[] nextRawData = index < rawDataPackets.Count - 1 ? rawDataPackets[index + 1].Data[chanDataPair.Key].Data : null;

                                            // Three-part cutout: the tail of the previous packet,
                                            // the whole current packet, and the head of the next
                                            // packet, for a window wider than the current packet.
                                            if (index < rawDataPackets.Count - 1 && (previousRawData.Length + frameIdx - preTriggerFrames >= 0) && frameIdx + postTriggerFrames - currentRawData.Length <= nextRawData.Length - 1)
                                            {
                                                // Here the window needs samples from both
                                                // neighbours; all three packets must be present and
                                                // large enough, otherwise the cutout stays empty.
                                                for (int dataIndex = frameIdx - preTriggerFrames; dataIndex <= -1; dataIndex++)
                                                {
                                                    cutout.Data.Add(previousRawData[previousRawData.Length + dataIndex]);
                                                }
                                                // The whole current packet lies inside the window
                                                // and is copied completely.
                                                for (int dataIndex = 0; dataIndex <= currentRawData.Length-1; dataIndex++)
                                                {
                                                    cutout.Data.Add(currentRawData[dataIndex]);
                                                }
                                                // The part after the current packet's end is taken
                                                // from the start of the next packet, as in case 1.
                                                for (int dataIndex = 0; dataIndex <= frameIdx + postTriggerFrames- currentRawData.Length; dataIndex++)
                                                {
                                                    cutout.Data.Add(nextRawData[dataIndex]);
                                                }
                                            }
                                        }
                                    }
                                }
                                // An empty cutout means the window could not be assembled from the
                                // neighbouring packets. The timestamp is still published, but no
                                // segment is stored.
                                if (cutout.Data.Count != 0)
                                {
                                    // Timestamp setzen
                                    cutout.Timestamp = tsPeak;
                                    // Cutout speichern
                                    spikeCutouts[chanDataPair.Key].Add(cutout);
                                }

                                // Zeitpunkt der nächsten Detektions-Phase einstellen.
                                detectionDataStore.nextDetectionTimeStamp[chanDataPair.Key] = tsPeak + settingsByArrayIndex.DeadTime;
                            }

                            // Letzter Wert im aktuellen Packet...
                            detectionDataStore.lastMeasuredValue[chanDataPair.Key] = chanDataPair.Value.Data[chanDataPair.Value.Data.Length - 1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns frame indices in data where a threshold is crossed, starting at the frame offset
        /// given in headerJumpUs and skipping dead time after each hit. The caller turns each index
        /// into a timestamp and a cutout.
        /// </summary>
        List<int> DetectThresholdCrossings(int[] data, int thresholdRise, bool isRisingThreshold, int thresholdFall, bool isFallingThreshold, int deadTimeFrames, int headerJumpUs, int? lastValue)
        {
            List<int> result = new List<int>();

            // A dead time of zero is raised to 1 so that each crossing is counted once.
            if (deadTimeFrames == 0)
                deadTimeFrames = 1;

            // headerJumpUs here is already a frame count, not microseconds.
            int i = headerJumpUs;
            if (headerJumpUs == 0)
            {
                // At frame 0 the crossing is tested against the previous packet's last sample.
                // Without a previous value, detection starts at frame 1 because data[i - 1] is
                // needed.
                if (lastValue.HasValue && ThresholdHasBeenCrossed(isRisingThreshold, isFallingThreshold, lastValue.Value, data[0], thresholdRise, thresholdFall))
                {
                    // A crossing between the previous packet and frame 0 is reported at frame 0.
                    result.Add(0);
                    // After a hit at frame 0 the scan resumes at deadTimeFrames, while hits inside
                    // the loop resume at hit + deadTimeFrames + 1; with dead time 25 these are
                    // frames 25 and 26 after the hit.
                    i = deadTimeFrames;
                }
                else
                {
                    // Without a usable previous sample the boundary cannot be tested, so the first
                    // comparison is data[0] with data[1].
                    i = 1;
                }
            }

            // If the start frame is at or beyond data.Length, the loop does not run and no
            // crossing is returned.
            for (; i < data.Length; i++)
            {
                // Each comparison uses two consecutive samples, so a signal that stays above the
                // threshold counts only once.
                if (ThresholdHasBeenCrossed(isRisingThreshold, isFallingThreshold, data[i - 1], data[i], thresholdRise, thresholdFall))
                {
                    result.Add(i);
                    // Together with the loop's i++, this skips deadTimeFrames + 1 frames after
                    // each hit.
                    i += deadTimeFrames;
                }
            }

            // Indices are in ascending order because the scan only moves forward.
            return result;
        }

        /// <summary>
        /// Scans one channel of rawDataPackets[index] for slope peaks with IsSpikePeak, starting at
        /// the headerJumpUs frame offset and skipping deadTimeFrames + 1 frames after each peak.
        /// </summary>
        List<int> GetSpikePeaks(int index, int chId, int minSlopeRaiseTimeFrames, int maxSlopeRaiseTimeFrames, int minSlopeAmplitude, int deadTimeFrames, int headerJumpUs)
        {
            List<int> result = new List<int>();

            // A dead time of zero becomes 1, as in DetectThresholdCrossings.
            if (deadTimeFrames == 0)
                deadTimeFrames = 1;

            // For later packets the scan may start at 0 because IsSpikePeak reads look-back
            // samples from rawDataPackets[index - 1].
            int i = headerJumpUs;
            // For the first packet there is no earlier packet to look back into, so the scan
            // starts at maxSlopeRaiseTimeFrames to keep every index inside this packet.
            if (headerJumpUs == 0 && index == 0)
                i = maxSlopeRaiseTimeFrames;

            // The end test reads the packet length on every pass; the packet is not changed during
            // the scan.
            for (; i < rawDataPackets[index].Data[chId].Data.Length; i++)
            {
                if(IsSpikePeak(index, chId, i, minSlopeRaiseTimeFrames, maxSlopeRaiseTimeFrames, minSlopeAmplitude))
                { 
                    result.Add(i);
                    // Together with the loop's i++, the next tested frame is the peak +
                    // deadTimeFrames + 1.
                    i += deadTimeFrames;
                }
            }

            return result;
        }

        /// <summary>
        /// A peak is reported at slopeStart when the value at slopeStart - (max - min) rose by more
        /// than minAmplitude above the value at slopeStart - max, while the value at slopeStart
        /// stays below that base plus minAmplitude.
        /// </summary>
        bool IsSpikePeak(int index, int chId, int slopeStart, int minSlopeRaise, int maxSlopeRaise, int minAmplitude)
        {
            // A window whose maximum does not exceed its minimum is empty, so no peak can be
            // found.
            if (maxSlopeRaise <= minSlopeRaise)
                return false;

            // Wert vor dem Anstieg (ggf. aus dem vorherigen Packet)
            int valueBeforeSlope;
            // Negative offsets read from the end of the previous packet, so this needs index > 0
            // whenever slopeStart < maxSlopeRaise.
            if (slopeStart - maxSlopeRaise >= 0)
                valueBeforeSlope = rawDataPackets[index].Data[chId].Data[slopeStart - maxSlopeRaise];
            else
                valueBeforeSlope = rawDataPackets[index - 1].Data[chId].Data[slopeStart - maxSlopeRaise + rawDataPackets[index - 1].Data[chId].Data.Length];

            // The mid point of the slope lies maxSlopeRaise - minSlopeRaise frames before
            // slopeStart.
            int valueInSlope;
            // Example: max 10, min 4 and slopeStart 3 give offset 3 - 6 = -3, which reads the
            // previous packet at Length - 3.
            if (slopeStart - (maxSlopeRaise - minSlopeRaise) < 0)
                valueInSlope = rawDataPackets[index - 1].Data[chId].Data[slopeStart - (maxSlopeRaise - minSlopeRaise) + rawDataPackets[index - 1].Data[chId].Data.Length];
            else
                valueInSlope = rawDataPackets[index].Data[chId].Data[slopeStart - (maxSlopeRaise - minSlopeRaise)];

            // The end point is always in the current packet because slopeStart is a valid index of
            // this packet.
            int endPoint = rawDataPackets[index].Data[chId].Data[slopeStart];

            // Example with minAmplitude 20 and valueBeforeSlope 100: valueInSlope 130 with
            // endPoint 110 is a peak; endPoint 125 is not, because 125 is not below 120.
            if (endPoint < (valueBeforeSlope + minAmplitude))
            {
                return (valueInSlope - valueBeforeSlope) > minAmplitude;
            }
            return false;
        }

        /// <summary>
        /// Rising means at or below the threshold, then strictly above it. Falling means at or
        /// above, then strictly below. Either direction counts as a crossing.
        /// </summary>
        bool ThresholdHasBeenCrossed(bool isRisingThreshold, bool isFallingThreshold, int valueBefore, int valueAfter, int thresholdRise, int thresholdFall)
        {
            // Rising is tested first; with both directions enabled, the first one that matches
            // returns true.
            if (isRisingThreshold)
            {
                if (valueBefore <= thresholdRise && valueAfter > thresholdRise)
                {
                    return true;
                }
            }
            if (isFallingThreshold)
            {
                // Example with threshold -50: before -40 and after -60 is a crossing; before -50
                // and after -50 is not, because the new value must be strictly below.
                if (valueBefore >= thresholdFall && valueAfter < thresholdFall)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One cutout: raw ADC samples copied from the packets and the peak time, which is the
        /// packet's From plus frame index times microseconds per sample.
        /// </summary>
        protected class SpikeCutout
        {
            public long Timestamp { get; set; }

            public List<int> Data { get; set; }
        }

        /// <summary>
        /// Switches the subclass display to one array's layout; the input stream settings and their
        /// MEA layout must be present.
        /// </summary>
        protected void SetSelectedElectrodeArray(int arrayIndex)
        {
            StreamSettings streamSettings = GetInPortStreamSettings();
            UpdateDisplayLayoutTo(streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
        }

        /// <summary>
        /// Mirrors an upstream settings change onto both output ports. Each port receives the
        /// result of its own ChannelStateMap.Copy() call, and a null input map clears both ports'
        /// maps.
        /// </summary>
        protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            DataOutPort outputPortSegment = this.Ports.GetDataOutPort(EnStreamType.Segment);
            DataOutPort outputPortTimestamp = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
            if (args.StreamSettings.ChannelStateMap != null)
            {
                outputPortSegment.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                outputPortTimestamp.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }
            else
            {
                outputPortSegment.OutPortStreamSettings.ChannelStateMap = null;
                outputPortTimestamp.OutPortStreamSettings.ChannelStateMap = null;
            }

            // Both output ports are given the same MeaLayout reference as the input.
            outputPortSegment.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
            outputPortTimestamp.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;

            // Only the segment port receives PhysicalUnitInfoHandler and Ge2100OffsetCorrection;
            // the timestamp port gets the map, the layout and the array index. The incoming
            // settings must be SampledDataStreamSettings.
            var settings = args.StreamSettings as SampledDataStreamSettings;
            (outputPortSegment.OutPortStreamSettings as SampledDataStreamSettings).PhysicalUnitInfoHandler = settings.PhysicalUnitInfoHandler;
            // The selected array index is passed to both outputs.
            outputPortSegment.OutPortStreamSettings.SelectedArrayIndex = settings.SelectedArrayIndex;
            outputPortTimestamp.OutPortStreamSettings.SelectedArrayIndex = settings.SelectedArrayIndex;
            (outputPortSegment.OutPortStreamSettings as SampledDataStreamSettings).Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
        }

        /// <summary>
        /// Toggling a channel rebuilds the output info streams and sends a separate copy of the map
        /// on each output port.
        /// </summary>
        public void UpdateChannelSelected(int hwid, bool selected)
        {
            // Writes the new state into the input map, rebuilds the output info streams, copies
            // the map to both outputs and notifies downstream.
            StreamSettings inStreamSettings = GetInPortStreamSettings();
            // The input map must be present here, because the state is written into it directly.
            inStreamSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Unselected;

            // The info streams and the channel-to-ID maps are rebuilt before the change events are
            // sent.
            MakeInfoFromChannelStateMap();

            var outputPortSegment = this.Ports.GetDataOutPort(EnStreamType.Segment);
            var outputPortTimestamp = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
            if (inStreamSettings.ChannelStateMap != null)
            {
                outputPortSegment.OutPortStreamSettings.ChannelStateMap = inStreamSettings.ChannelStateMap.Copy();
                outputPortTimestamp.OutPortStreamSettings.ChannelStateMap = inStreamSettings.ChannelStateMap.Copy();
            }
            else
            {
                outputPortSegment.OutPortStreamSettings.ChannelStateMap = null;
                outputPortTimestamp.OutPortStreamSettings.ChannelStateMap = null;
            }

            // Each output port sends its own ChannelStateMapChanged event, segment first, then
            // timestamp.
            StreamSettingsChangedEventArgs argsSegment = new StreamSettingsChangedEventArgs(outputPortSegment.OutPortStreamSettings, outputPortSegment, EnStreamSettingsChangedAction.ChannelStateMapChanged);
            argsSegment.SourcePort.SendEvtStreamSettingsChanged(argsSegment);

            StreamSettingsChangedEventArgs argsTimestamp = new StreamSettingsChangedEventArgs(outputPortTimestamp.OutPortStreamSettings, outputPortTimestamp, EnStreamSettingsChangedAction.ChannelStateMapChanged);
            argsTimestamp.SourcePort.SendEvtStreamSettingsChanged(argsTimestamp);
        }

        /// <summary>
        /// The input entry is matched by stream GUID and only the first match is updated; inPort[0]
        /// throws if no entry has that GUID.
        /// </summary>
        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> inPort = this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            ((SampledDataStreamSettings)inPort[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            inPort[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            // The info stream is replaced by the result of InfoStream.Copy() from the event.
            inPort[0].InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        /// <summary>
        /// Takes over an upstream channel map; a null map clears the input map, and the output info
        /// streams are rebuilt in both cases.
        /// </summary>
        protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> inPort = this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (args.StreamSettings.ChannelStateMap != null)
            {
                // An empty input map is seeded with a copy and then merged with the incoming
                // selection.
                if (inPort[0].ChannelStateMap == null)
                    inPort[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                // GenerateMapWithSelection is called with the incoming map, including right after
                // seeding with a copy of it.
                inPort[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }
            else
            {
                inPort[0].ChannelStateMap = null;
            }

            // With a null map the rebuild clears all entities and the ID maps and sets both
            // outputs to send no progress.
            MakeInfoFromChannelStateMap();
        }

        protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> inPort = this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            // Only the layout reference is replaced; the info streams are not rebuilt here.
            inPort[0].MeaLayout = args.StreamSettings.MeaLayout;
        }

        protected void MakeInfoFromChannelStateMap()
        {
            // Without an input stream nothing is rebuilt and the previous entities stay in place.
            StreamSettings inStreamSettings = GetInPortStreamSettings();
            if (inStreamSettings != null)
            {
                SampledDataStreamSettings sampledDataStreamSettings = inStreamSettings as SampledDataStreamSettings;

                ((InfoStreamTimeStamp)spikeDetectorTimestampStreamSettings.InfoStream).Entities.Clear();
                ((InfoStreamSegment)spikeDetectorSegmentStreamSettings.InfoStream).Entities.Clear();
                // The ID maps are cleared together with the entities so that IDs restart at 0 and
                // stay in step with them.
                mapChannelIdToTimestampId.Clear();
                mapChannelIdToSegmentId.Clear();

                SetInfoStreamLabel(spikeDetectorTimestampStreamSettings);
                // Each output info stream refers to its own stream GUID and names the raw input
                // stream as its source.
                spikeDetectorTimestampStreamSettings.InfoStream.Stream = spikeDetectorTimestampStreamSettings.StreamID.Guid;
                spikeDetectorTimestampStreamSettings.InfoStream.SourceStream = sampledDataStreamSettings.StreamID.Guid;
                spikeDetectorTimestampStreamSettings.InfoStream.StreamType = Branelor.DataStream.enStreamType.TimeStamp;
                ((InfoStreamTimeStamp)spikeDetectorTimestampStreamSettings.InfoStream).DataSubType = Branelor.DataStream.enTimeStampSubType.enNone;

                SetInfoStreamLabel(spikeDetectorSegmentStreamSettings);
                spikeDetectorSegmentStreamSettings.InfoStream.Stream = spikeDetectorSegmentStreamSettings.StreamID.Guid;
                spikeDetectorSegmentStreamSettings.InfoStream.SourceStream = sampledDataStreamSettings.StreamID.Guid;
                spikeDetectorSegmentStreamSettings.InfoStream.StreamType = Branelor.DataStream.enStreamType.Segment;
                ((InfoStreamSegment)spikeDetectorSegmentStreamSettings.InfoStream).DataSubType = Branelor.DataStream.enSegmentSubType.enVoltage;

                // With no selected channels, the outputs report no progress.
                if (sampledDataStreamSettings.ChannelStateMap != null && sampledDataStreamSettings.ChannelStateMap.GetNumberOfSelectedChannels() > 0)
                {
                    spikeDetectorTimestampStreamSettings.DoesNotSendProgress = false;
                    spikeDetectorSegmentStreamSettings.DoesNotSendProgress   = false;
                }
                else
                {
                    spikeDetectorTimestampStreamSettings.DoesNotSendProgress = true;
                    spikeDetectorSegmentStreamSettings.DoesNotSendProgress   = true;
                }


                // Entities are only created when both the map and the layout exist; with a map but
                // no layout the outputs have no entities while progress may still be enabled
                // above.
                if (sampledDataStreamSettings.ChannelStateMap != null && sampledDataStreamSettings.MeaLayout != null)
                {

                    // Timestamp and segment IDs are numbered 0..n-1 in ChannelStateMap order, so
                    // both maps give a channel the same index.
                    int idCtr = 0;
					foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> item in sampledDataStreamSettings.ChannelStateMap.ChannelIDs)
					{
						if (item.Value == ChannelStateMap.EnChannelState.Selected)
						{
							// Each timestamp entity carries a copy of the input channel's info for
							// this hardware ID and takes over its group and label.
							InfoChannel tempChannel = new InfoChannel();
							tempChannel.Copy(((InfoStreamAnalog)sampledDataStreamSettings.InfoStream).Entities.GetItem(item.Key));

							// The timestamp unit is built from seconds with exponent -6.
							InfoTimeStamp tempTimeStamp = new InfoTimeStamp() { ID = idCtr, SourceChannels = { [item.Key] = tempChannel }, GroupID = tempChannel.GroupID, Unit = new Unit(enUnit.Second, -6), Label = tempChannel.Label };
							((InfoStreamTimeStamp)spikeDetectorTimestampStreamSettings.InfoStream).Entities.Add(tempTimeStamp);

							// Add throws on a duplicate key, which the Clear above prevents on
							// rebuild.
							mapChannelIdToTimestampId.Add(item.Key, idCtr);
							idCtr++;
						}
					}

					// Example: selected channels 12, 15 and 40 get IDs 0, 1 and 2 in both the
					// timestamp and the segment maps.
					idCtr = 0;
					foreach (var item in sampledDataStreamSettings.ChannelStateMap.ChannelIDs)
					{
						if (item.Value == ChannelStateMap.EnChannelState.Selected)
						{

							// The owning array's settings supply the pre- and post-intervals for
							// this channel's segment entity.
							int arrayIndex = sampledDataStreamSettings.MeaLayout.GetArrayFromHardwareID(item.Key);
							var currSpikeDetectorSettings = GetDetectorSettings(arrayIndex);

							InfoChannel channel = new InfoChannel();
							channel.Copy(((InfoStreamAnalog)sampledDataStreamSettings.InfoStream).Entities.GetItem(item.Key));

							// PreInterval and PostInterval are copied from the trigger settings at
							// rebuild time, so a later trigger change appears in the info stream
							// only after the next rebuild.
							InfoSegment tempSegment = new InfoSegment() { ID = idCtr, SegmentType = enSegmentType.enSpike, GroupID = channel.GroupID, PostInterval = currSpikeDetectorSettings.PostTrigger, PreInterval = currSpikeDetectorSettings.PreTrigger, SourceChannels = { [item.Key] = channel }, Label = channel.Label };


							((InfoStreamSegment)spikeDetectorSegmentStreamSettings.InfoStream).Entities.Add(tempSegment);

							// Same IDs as in the timestamp loop because both loops walk the same
							// map in the same order.
							mapChannelIdToSegmentId.Add(item.Key, idCtr);
							idCtr++;

						}
					}

				}
            }
        }

        /// <summary>
        /// Below 10 kHz, the trigger times are truncated to whole milliseconds, for example 1500 µs
        /// becomes 1000 µs, and post-trigger is at least 1 ms.
        /// </summary>
        protected void UpdateSettingsValuesForSampleRate(decimal sampleRate)
        {
            // Only sample rates below 10 kHz change the stored trigger settings; at higher rates
            // only the view model's steps and minimum are set.
            if (sampleRate < 10000m)
            {
                foreach (SpikeDetectorParameter s in SpikeDetectorSettings.DetectorSettings.Values)
                {
                    // The trigger times are reduced to whole milliseconds for every array's
                    // parameters, not only the shown one.
                    s.PreTrigger = ((s.PreTrigger / 1000) * 1000);
                    s.PostTrigger = ((s.PostTrigger / 1000) * 1000);
                    // A post-trigger below 1000 µs truncates to 0, so it is raised to 1000.
                    if (s.PostTrigger == 0)
                        s.PostTrigger = 1000;
                }

                // The view model's increments and minimum are in milliseconds: 1 below 10 kHz and
                // 0.1 otherwise.
                this.spikeDetectorViewModel.PreTriggerIncrement = 1;
                // The view model shows milliseconds, so the microsecond settings are divided by
                // 1000.
                this.spikeDetectorViewModel.PreTrigger = (decimal)(GetDetectorSettings(this.spikeDetectorViewModel.SelectedArray).PreTrigger / 1000);
                this.spikeDetectorViewModel.PostTriggerMinimum = 1;
                // The view model receives the truncated values of the selected array.
                this.spikeDetectorViewModel.PostTrigger = (decimal)(GetDetectorSettings(this.spikeDetectorViewModel.SelectedArray).PostTrigger / 1000);
                this.spikeDetectorViewModel.PostTriggerIncrement = 1;
            }
            else
            {
                // At 10 kHz and above the stored trigger values are left unchanged.
                this.spikeDetectorViewModel.PreTriggerIncrement = 0.1m;
                this.spikeDetectorViewModel.PostTriggerIncrement = 0.1m;
                this.spikeDetectorViewModel.PostTriggerMinimum = 0.1m;
            }
        }

        /// <summary>
        /// Updates the view model name, relabels both output info streams and sends a
        /// SettingsUpdated event on each output port that exists, so downstream receives the new
        /// labels.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            this.spikeDetectorViewModel.UserDefinedInstrumentName = this.UserDefinedInstrumentName;
            SetInfoStreamLabel(this.spikeDetectorTimestampStreamSettings);
            SetInfoStreamLabel(this.spikeDetectorSegmentStreamSettings);
            DataOutPort outSegmentPort = this.Ports.GetDataOutPort(EnStreamType.Segment);
            // A missing port is skipped, so this handler can run before the ports exist.
            if (outSegmentPort != null)
            {
                StreamSettingsChangedEventArgs argsSegmentSettings = new StreamSettingsChangedEventArgs(outSegmentPort.OutPortStreamSettings, outSegmentPort, EnStreamSettingsChangedAction.SettingsUpdated);
                outSegmentPort.SendEvtStreamSettingsChanged(argsSegmentSettings);
            }

            DataOutPort outTimestampPort = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
            if (outTimestampPort != null)
            {
                StreamSettingsChangedEventArgs argsTimestampSettings = new StreamSettingsChangedEventArgs(outTimestampPort.OutPortStreamSettings, outTimestampPort, EnStreamSettingsChangedAction.SettingsUpdated);
                outTimestampPort.SendEvtStreamSettingsChanged(argsTimestampSettings);
            }
        }

        /// <summary>
        /// Writes manual rising and falling thresholds, in the same units as the computed ones, for
        /// the selected channels of the shown array; DetectSpikes converts them to ADC counts.
        /// </summary>
        public void ApplyAbsoluteThreshold(decimal risingThresholdValue, decimal fallingThresholdValue)
        {
            var streamSettings = GetInPortStreamSettings();

            // Without an input stream the values are not stored and the view is not refreshed.
            if (streamSettings == null)
                return;

            // Thresholds are set only on the selected channels of the array shown.
            var selectedHwIds = streamSettings.MeaLayout.GetHardwareIDsForArray(spikeDetectorViewModel.SelectedArray).Where(x => streamSettings.ChannelStateMap.ChannelIDs[x] == ChannelStateMap.EnChannelState.Selected).ToList();

            // Values are written into the selected array's settings, while the enable flags are
            // read from each channel's own array settings.
            var settings = GetDetectorSettings(spikeDetectorViewModel.SelectedArray);

            // For each channel the stored value is written if its direction is enabled, and
            // removed otherwise.
            foreach (int hwid in selectedHwIds)
            {
                // The enable flag comes from the channel's own array, even though the value goes
                // into the shown array's settings; both are the same array for channels of the
                // shown array.
                var risingThreshold = GetDetectorSettings(streamSettings.MeaLayout.GetArrayFromHardwareID(hwid)).RisingThreshold;

                if (risingThreshold)
                    settings.RisingThresholdValue[hwid] = risingThresholdValue;
                else if (settings.RisingThresholdValue.ContainsKey(hwid))
                    settings.RisingThresholdValue.Remove(hwid);
           

                // The falling direction follows the same rule, with its flag also taken from the
                // channel's own array.
                if (GetDetectorSettings(streamSettings.MeaLayout.GetArrayFromHardwareID(hwid)).FallingThreshold)
                    settings.FallingThresholdValue[hwid] = fallingThresholdValue;
                else if (settings.FallingThresholdValue.ContainsKey(hwid))
                    settings.FallingThresholdValue.Remove(hwid);
            }
            // The view is refreshed once after every channel has been written.
            spikeDetectorViewModel.RefreshGui();
        }

        /// <summary>
        /// Calls SetAllParametersTo on each stored parameter object instead of replacing the
        /// dictionary entries; the output info streams are not rebuilt here.
        /// </summary>
        public void ApplySelectedSpikeDetectorToAllArrays()
        {
            foreach (var detectorSettings in this.SpikeDetectorSettings.DetectorSettings)
            {
                // Every array, including the selected one, takes the selected array's parameters.
                detectorSettings.Value.SetAllParametersTo(this.GetDetectorSettings(spikeDetectorViewModel.SelectedArray));
            }
        }

    }
}
