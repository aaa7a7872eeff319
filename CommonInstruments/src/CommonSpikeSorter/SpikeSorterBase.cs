/*
 * Runs a per-channel spike sorter on a segment stream of spike cutouts. Each mapped channel first
 * collects a fixed number of template spikes and clusters them in a PCA or SVD feature space. In
 * pass-through mode it then assigns later cutouts to units, and the results go to a segment out
 * port and to the display view models. In-port stream-settings events drive the setup: they copy
 * the channel state map, info stream and layout into the local in-port settings, rebuild the
 * segment-to-hardware-channel map in MakeInfoFromChannelStateMap, and mirror the settings to the
 * out port. Starting processing creates one ChannelSpikeSorter per mapped segment, so that map
 * must exist before start. The static showOnlySpikesOfClustering flag chooses between emitting
 * only clustered spikes and passing every cutout through, and display updates are queued with
 * UIAction.BeginInvoke.
 */
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.NeuroTools.Sorting;
using NorneMex.Core.Instruments.Accessories;
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;
using System.Xml.Linq;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.MeaConfigurations;
using Branelor.DeviceTools;
using BranelorDisplayControls;
using BranelorDisplayControls.SpikeSorterDisplay;
using WelraTra.Helper;
using GalteLio;

namespace CommonInstruments.CommonSpikeSorter
{

    /// <summary>
    /// WPF-based SpikeSorter instrument
    /// </summary>
    public abstract class SpikeSorterBase : DataProcessingInstrument
    {
        /// <summary>
        /// Typed view of the base Settings. The getter is a direct cast, so it throws if Settings
        /// ever holds another type; the constructor stores a SpikeSorterSettings before anything
        /// reads it.
        /// </summary>
        private SpikeSorterSettings SpikeSorterSettings
        {
            get
            {
                return (SpikeSorterSettings)Settings;
            }
            set
            {
                Settings = value;
            }
        }

        #region members

        /// <summary>
        /// Unit ids for the cluster overview: 1..MaximalNumberOfUnits followed by 0 for unsorted
        /// spikes. For example, with 3 units the list is 1, 2, 3, 0.
        /// </summary>
        private readonly List<int> units;
        /// <summary>
        /// One sorter per segment id; its keys are the keys segmentIdToHwId had when
        /// InitializeChannelSpikeSorters last ran.
        /// </summary>
        private readonly Dictionary<int, ChannelSpikeSorter> channelSpikeSorter;
        protected readonly SpikeSorterViewModel spikeSorterViewModel;
        /// <summary>
        /// Spikes a channel collects before its first Sort. SortAndDisplayData clusters at the
        /// moment a channel's count reaches exactly this value.
        /// </summary>
        private readonly int numberOfTemplateSpikes = 50;
        /// <summary>
        /// Settings of the out port. MakeInfoFromChannelStateMap rebuilds its info entities and
        /// progress flag, and SortAndDisplayData sends under its stream id.
        /// </summary>
        private SampledDataStreamSettings spikeCutoutsOutStreamSettings;
        /// <summary>
        /// Maps consecutive segment ids 0, 1, 2, ... to the hardware ids of the selected channels.
        /// Rebuilt by MakeInfoFromChannelStateMap and read by sorter creation, reset and sorting.
        /// </summary>
        private Dictionary<int, int> segmentIdToHwId;

        #endregion members

        #region construction and destruction

        /// <summary>
        /// Settings must be assigned before InitializePorts, the view model and the units list read
        /// SpikeSorterSettings. The display flag is static, so creating any instance puts every
        /// instance back into pass-through mode.
        /// </summary>
        protected SpikeSorterBase()
        {
            SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering = false;
            segmentIdToHwId = new Dictionary<int, int>();
            Settings = new SpikeSorterSettings();
            InitializePorts();
            spikeSorterViewModel = new SpikeSorterViewModel(SpikeSorterSettings);            
            spikeSorterViewModel.eventParameterPointSelection += SpikeSorterViewModel_eventParameterPointSelection;            
            // Unit labels are built only for ids 1..MaximalNumberOfUnits here; the unsorted id 0
            // is added after them so it comes last in the units layout.
            units = Enumerable.Range(1, SpikeSorterSettings.MaximalNumberOfUnits).ToList();
            var unitnames = new Dictionary<int, string>();
            foreach (var unit in units)
            {
                unitnames.Add(unit, string.Format("Unit {0}", unit));
            }
            units.Add(0);
            unitnames.Add(0, "Unsorted");
            // The units display gets one layout entry per label, including "Unsorted".
            var standardLinearLayout = MeaLayout.GetStandardLinearLayout(unitnames, string.Empty, 1);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetLayout(standardLinearLayout.GetDisplayElectrodeArrayLayout(0));
            channelSpikeSorter = new Dictionary<int, ChannelSpikeSorter>();
        }

        private void SpikeSorterViewModel_eventParameterPointSelection(int arg1, List<ClusterData> arg2)
        {
            
        }

        /// <summary>
        /// Rebuilds every sorter from the current segment map. The feature space follows the view
        /// model's selection, each with its own dimension count from settings. Only GMeans (using
        /// the view model's alpha) yields a clustering object; any other choice leaves it null. If
        /// the feature space is neither PCA nor SVD, the space stays null and the dimension stays
        /// Int32.MinValue.
        /// </summary>
        private void InitializeChannelSpikeSorters()
        {
            // Clearing first drops sorters for segments that are no longer mapped.
            channelSpikeSorter.Clear();            
            foreach (var pair in segmentIdToHwId)
            {
                FeatureSpaceType featureSpace = spikeSorterViewModel.SelectedFeatureSpace;
                ClusterAlgorithmType algo = spikeSorterViewModel.SelectedClusterAlgorithm;
                Branelor.MathTools.FeatureSpace.IFeatureSpace space = null;
                int numDimensions = Int32.MinValue;
                switch (featureSpace)
                {
                    case FeatureSpaceType.Pca:
                        space = new Branelor.MathTools.FeatureSpace.PcaFeatureSpace();
                        numDimensions = SpikeSorterSettings.PcaNumberOfMostDescribingDimensions;
                        break;
                    case FeatureSpaceType.Svd:
                        space = new Branelor.MathTools.FeatureSpace.SvdFeatureSpace();
                        numDimensions = SpikeSorterSettings.SvdNumberOfMostDescribingDimensions;
                        break;
                }
                Branelor.MathTools.Clustering.IMultiDimClustering clustering = null;
                if (algo == ClusterAlgorithmType.GMeans)
                {
                    clustering = new Branelor.MathTools.Clustering.GMeans(spikeSorterViewModel.GMeansAlpha);
                }
                int hwid = pair.Value;
                var electrodes = GetSelectedSettingsAsSampledDataStreamSettings()
                                .MeaLayout.GetRecordingElectrodes().Where(e => e.HardwareID == hwid).ToList();
                // Each entry replaces any earlier sorter for the same segment id, so old templates
                // and clusters are lost.
                channelSpikeSorter[pair.Key] = new ChannelSpikeSorter(space, clustering)
                {
                     MostDiscriminantSubspaceDimension = numDimensions
                };
            }
        }

        /// <summary>
        /// Indexes the sorter dictionary by every key of segmentIdToHwId, so each mapped segment
        /// must already have a sorter. DoStartDataProcessing guarantees this by calling
        /// InitializeChannelSpikeSorters first; otherwise a KeyNotFoundException is thrown.
        /// </summary>
        private void ResetChannelSpikeSorters()
        {
            foreach (var pair in segmentIdToHwId)
            {
                channelSpikeSorter[pair.Key].Reset();
            }
        }

        /// <summary>
        /// Points the overview and cluster overview displays at the new array layout, empties both
        /// zoom displays and gives the cluster overview the unit ids. The overlay duration comes
        /// from the time range setting in microseconds, and the focused channel is reset because it
        /// may not exist in the new layout.
        /// </summary>
        private void ConfigureControlsWhenInPortStreamSettingsChanged(DisplayElectrodeArrayLayout newLayout)
        {
            var dataInPorts = Ports.GetDataInPorts();
            var overviewViewModel = spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel;
            overviewViewModel.SetLayout(newLayout);
            var zoomViewModel = spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterZoomDisplayViewModel;
            zoomViewModel.ClearData();
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterClusterOverviewDisplayViewModel.SetLayout(newLayout);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterClusterOverviewDisplayViewModel.SetUnits(units);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterClusterZoomDisplayViewModel.ClearData();
            spikeSorterViewModel.spikeSorterDisplayViewModel.OverlayDuration =
                SpikeSorterSettings.SpikeSorterDisplaySettings.TimeRangeInterval.ActualValueInMicroSeconds;
            spikeSorterViewModel.spikeSorterDisplayViewModel.ResetFocusedChannel();
        }

        /// <summary>
        /// Creates the single segment in port and the single segment out port. The out port starts
        /// with DoesNotSendProgress set; MakeInfoFromChannelStateMap clears it once at least one
        /// channel is selected.
        /// </summary>
        private void InitializePorts()
        {
            var streamSettings = new SampledDataStreamSettings
                (EnStreamType.Segment, EnStreamSpecificType.Segment, "Spike Cutouts",
                isDataSource: true)
            {
                InfoStream = new InfoStreamSegment(),
            };
            AddDataInPort(streamSettings);

            spikeCutoutsOutStreamSettings = new SampledDataStreamSettings
                (EnStreamType.Segment, EnStreamSpecificType.Segment, "Spike Data", isDataSource: true)
                {
                    InfoStream = new InfoStreamSegment(),
                    DoesNotSendProgress = true
                };
            AddDataOutPort(spikeCutoutsOutStreamSettings);
        }

        /// <summary>
        /// Returns the first stream settings on the segment in port, or null when nothing is
        /// connected. Every processing entry point treats null as "nothing to do", and callers cast
        /// the result to SampledDataStreamSettings.
        /// </summary>
        private StreamSettings GetSelectedSettingsAsSampledDataStreamSettings()
        {
            var port = Ports.GetDataInPort(EnStreamType.Segment);
            if (!port.InPortStreamSettings.Any())
            {
                return null;
            }
            var streamSettings = port.InPortStreamSettings.First();
            return streamSettings;
        }

        /// <summary>
        /// Finds the local copy by stream Guid and assumes at least one match exists. A null
        /// incoming map clears the local one. Otherwise the local map is copied from the incoming
        /// one only if it was missing, and is then given the incoming selection.
        /// </summary>
        private void CopyChannelStateMapFromInStreamSettingsChangedEventArgs(StreamSettingsChangedEventArgs args)
        {
            var localSettings = Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings
                .FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (args.StreamSettings.ChannelStateMap == null)
            {
                localSettings[0].ChannelStateMap = null;
                return;
            }
            if (localSettings[0].ChannelStateMap == null)
            {
                localSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }

            localSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
        }

        /// <summary>
        /// Both guards re-read the first in-port settings; a missing layout returns before any
        /// display is touched.
        /// </summary>
        private void SetArrayIndexFromStreamStreamSettingsChanged(StreamSettingsChangedEventArgs e)
        {
            StreamSettings streamSettings = GetSelectedSettingsAsSampledDataStreamSettings();
            if (streamSettings == null)
            {
                return;
            }

            if (GetSelectedSettingsAsSampledDataStreamSettings().MeaLayout == null)
            {
                return;
            }

            var ss = (SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings();
            // Uses the array index currently stored in the local settings.
            SetArrayIndexFromStreamStreamSettingsChanged(e, ss.SelectedArrayIndex);
        }

        /// <summary>
        /// Display layout, pre/post intervals and voltage ranges are refreshed in that order for
        /// the given electrode array.
        /// </summary>
        private void SetArrayIndexFromStreamStreamSettingsChanged(StreamSettingsChangedEventArgs e, int arrayIndex)
        {
            var localSettings = (SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings();
            ConfigureControlsWhenInPortStreamSettingsChanged(localSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
            SetControlsDependingOnInfoStream(e);
            SetInitialUnitDisplaySettings();
        }

        #endregion construction and destruction

        #region interface implementation of Instrument

        /// <summary>
        /// Keeps the view model's displayed name in step with the instrument name.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            spikeSorterViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// The XML string is parsed as a wrapper element, and only its first child node is handed
        /// to FromXmlString. The resulting object becomes both the instrument's Settings and the
        /// view model's settings, so both refer to one instance.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            SpikeSorterSettings settings;
            var tuple = SpikeSorterSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out settings);
            SpikeSorterSettings = settings;
            spikeSorterViewModel.SpikeSorterSettings = settings;
            SpikeSorterSettings.SpikeSorterDisplaySettings = settings.SpikeSorterDisplaySettings;
            UserDefinedInstrumentName = SpikeSorterSettings.UserDefinedName;
            return tuple;
        }

        #endregion interface implementation of Instrument

        #region interface implementation of DataProcessingInstrument

        /// <summary>
        /// With no input stream, start is a no-op returning OK. Otherwise sorters are built and
        /// DoResumeDataProcessing(0) then resets them and clears the display.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            if (GetSelectedSettingsAsSampledDataStreamSettings() == null)
            {
               return ResultTuple.CreateOkTuple();
            }
            InitializeChannelSpikeSorters();
            DoResumeDataProcessing(0);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// In clustered-only mode, streaming emits nothing until a channel reaches the template
        /// count. Here, at stop, channels that ended with too few spikes are sorted on what they
        /// have.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            if(SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering)
            {
                foreach (var keyValue in channelSpikeSorter)
                {
                    List<DataSegment<int>> sortedSegmentList = new List<DataSegment<int>>();
                    List<ClusterData> clusterData = new List<ClusterData>();
                    // Two or fewer spikes are not sorted at all.
                    if (keyValue.Value.NumberOfSpikes <= 2)
                    {
                        continue;
                    }
                    // Channels at or above the template count were already sorted and emitted
                    // during streaming. For example, a channel with 30 spikes is sorted here,
                    // while one with 50 is skipped.
                    if (keyValue.Value.NumberOfSpikes >= numberOfTemplateSpikes)
                    {
                        continue;
                    }
                    foreach (Spike spike in keyValue.Value.Sort(SpikeSorterSettings.MaximalNumberOfUnits))
                    {
                        // Shifted by one so sorted units start at 1 and 0 stays reserved for the
                        // "Unsorted" entry in units.
                        spike.UnitID += 1;
                        // The first three feature coordinates are the x, y, z position in the
                        // cluster display.
                        var xyz = keyValue.Value.GetFeatureCoordinates(spike, 3);
                        clusterData.Add(new ClusterData(xyz[0], xyz[1], xyz[2], spike));
                        // The cutout is keyed by hardware id, while the segment itself carries the
                        // segment id.
                        int hwid = segmentIdToHwId[keyValue.Key];
                        Dictionary<int, int[]> segment = new Dictionary<int, int[]>
                        {
                            [hwid] = spike.Cutout
                        };
                        DataSegment<int> dataSegment = new DataSegment<int>
                        (keyValue.Key, spike.Timestamp, false, segment, spike.UnitID);
                        sortedSegmentList.Add(dataSegment);
                        // One UI update is queued per spike. The lambda captures the two lists by
                        // reference, so it passes their contents at the time it runs.
                        // long.MaxValue is passed as the display time instead of a stream
                        // timestamp.
                        UIAction.BeginInvoke(()=>
                        {
                            spikeSorterViewModel.spikeSorterDisplayViewModel.
                            AddSegmentData(hwid, sortedSegmentList, long.MaxValue);
                            spikeSorterViewModel.spikeSorterDisplayViewModel.
                            AddClusterData(hwid, clusterData, long.MaxValue);
                        });
                    }
                }
            }
            if (!fromRecordingFinished)
            {
                //stop button was pressed so set acquisition to false
                spikeSorterViewModel.IsDataAcquisitionRunning = false;
            }
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Marks acquisition as running, clears the display and resets every sorter, so template
        /// collection starts over and earlier clustering is discarded. Without an input stream,
        /// nothing changes.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            if (GetSelectedSettingsAsSampledDataStreamSettings() == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            spikeSorterViewModel.IsDataAcquisitionRunning = true;
            ClearDisplayData();
            ResetChannelSpikeSorters();
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Data after a cancel is dropped. A stop packet only marks the input stream finished in
        /// the progress handler and sends nothing. Any other event is handed on as a sweeps event.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (GetSelectedSettingsAsSampledDataStreamSettings() == null)
            {
                return;
            }

            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            var stopPackets = dataEventArgs as StopPacketEventsArgs;
            if (stopPackets != null)
            {
                progressHandler.SetStreamFinished(GetSelectedSettingsAsSampledDataStreamSettings().StreamID);
                return;
            }

            var dataSweepsEventArgs = dataEventArgs as DataSweepsEventArgs;
            SortAndDisplayData(dataSweepsEventArgs);
        }

        /// <summary>Processes the <see cref="DataEventArgs"/> into spike cutouts and displays them.</summary>
        /// <param name="dataSweepsEventArgs">Information provided by the in port.</param>
        protected void SortAndDisplayData(DataSweepsEventArgs dataSweepsEventArgs)
        {
            // Keyed by hardware id; true means no segment of that channel has been handled in this
            // batch yet. Entries still true after the loop get an empty update below, so their
            // displays still advance to To.
            var channelsHaveData = new Dictionary<int, bool>(segmentIdToHwId.Count);

            foreach (var hwid in segmentIdToHwId.Values)
            {
                channelsHaveData.Add(hwid, true);
            }
            // Uses the same keys as the input sweeps. Every input key gets a list, which stays
            // empty when nothing is emitted for it.
            Dictionary<int, List<DataSegment<int>>> outputSweeps = new Dictionary<int, List<DataSegment<int>>>();
            foreach (var kvp in dataSweepsEventArgs.Sweeps)
            {                
                outputSweeps[kvp.Key] = new List<DataSegment<int>>();
                if (kvp.Value.Any())
                {
                    // The segment id of the first segment stands for the whole list. Ids missing
                    // from segmentIdToHwId are skipped entirely: no display update, and the output
                    // list stays empty.
                    var segmentId = kvp.Value.First().SegmentID;                    
                    if (segmentIdToHwId.TryGetValue(segmentId, out int hwid))
                    {
                        var clusterData = new List<ClusterData>(kvp.Value.Count);                        
                        foreach (var dataSegment in kvp.Value)
                        {                            
                            // Only the first entry of Segments is used as the cutout.
                            Spike spike = new Spike
                            {
                                Cutout = dataSegment.Segments.First().Value,
                                Timestamp = dataSegment.TimeStamp
                            };
                            // New spikes start as unsorted (0) until a sorter assigns a unit.
                            spike.UnitID = 0;                            
                            // Template phase. With the count of 50, spikes 1..49 are only added to
                            // the sorter: they are passed through with unit 0 in pass-through mode
                            // and dropped in clustered-only mode. Adding spike 50 triggers Sort.
                            if (channelSpikeSorter[segmentId].NumberOfSpikes < numberOfTemplateSpikes)
                            {
                                channelSpikeSorter[segmentId].AddSpike(spike);
                                if (channelSpikeSorter[segmentId].NumberOfSpikes == numberOfTemplateSpikes)
                                {
                                    //we have enough spikes, so start sorting
                                    var spikes = channelSpikeSorter[segmentId].Sort(SpikeSorterSettings.MaximalNumberOfUnits);
                                    // Clustered-only mode emits all template spikes at once, each
                                    // with its own timestamp and its unit shifted by one.
                                    if (SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering)
                                    {
                                        foreach (var sortedSpike in spikes)
                                        {
                                            sortedSpike.UnitID += 1;
                                            var xyz = channelSpikeSorter[segmentId].GetFeatureCoordinates(sortedSpike, 3);
                                            clusterData.Add(new ClusterData(xyz[0], xyz[1], xyz[2], sortedSpike));
                                            Dictionary<int, int[]> segment = new Dictionary<int, int[]>
                                            {
                                                [hwid] = sortedSpike.Cutout
                                            };
                                            outputSweeps[kvp.Key].Add(new DataSegment<int>(segmentId, sortedSpike.Timestamp, false, segment, sortedSpike.UnitID));
                                        }
                                    }
                                    else
                                    {
                                        // Pass-through mode emits only the current (50th) segment,
                                        // still unsorted. The earlier template spikes are not
                                        // re-emitted with their units.
                                        outputSweeps[kvp.Key].Add(new DataSegment<int>(dataSegment.SegmentID, dataSegment.TimeStamp, dataSegment.Last, dataSegment.Segments, spike.UnitID));
                                    }
                                }
                                else if (!SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering)
                                {
                                    outputSweeps[kvp.Key].Add(new DataSegment<int>(dataSegment.SegmentID, dataSegment.TimeStamp, dataSegment.Last, dataSegment.Segments, spike.UnitID));
                                }
                            }
                            else if (!SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering)
                            {
                                // GetUnit's result is shifted by one, matching the template
                                // spikes, so 0 keeps meaning unsorted.
                                spike.UnitID = channelSpikeSorter[segmentId].GetUnit(spike) + 1;
                                var xyz = channelSpikeSorter[segmentId].GetFeatureCoordinates(spike, 3);
                                clusterData.Add(new ClusterData(xyz[0], xyz[1], xyz[2], spike));
                                Dictionary<int, int[]> segment = new Dictionary<int, int[]>
                                {
                                    [hwid] = spike.Cutout
                                };
                                outputSweeps[kvp.Key].Add(new DataSegment<int>(segmentId, spike.Timestamp, false, segment, spike.UnitID));
                            }
                        }
                        // Queued to the UI thread. The lambda reads this iteration's hwid, cluster
                        // list and output list when it runs.
                        UIAction.BeginInvoke(()=>
                        {
                            spikeSorterViewModel.spikeSorterDisplayViewModel.
                            AddSegmentData(hwid, outputSweeps[kvp.Key], dataSweepsEventArgs.To);
                            spikeSorterViewModel.spikeSorterDisplayViewModel.
                            AddClusterData(hwid, clusterData, dataSweepsEventArgs.To);

                        });
                        
                        // This channel has had its update, so it is excluded from the empty
                        // updates below.
                        channelsHaveData[hwid] = false;
                    }
                }
            }

            // Empty updates for channels without data are sent only in pass-through mode.
            if (!SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering)
            {
                foreach (var hwid in channelsHaveData.Keys)
                {
                    if (channelsHaveData[hwid])
                    {
                        UIAction.BeginInvoke(() =>
                        {
                            spikeSorterViewModel.spikeSorterDisplayViewModel.
                           AddSegmentData(hwid, new List<DataSegment<int>>(), dataSweepsEventArgs.To);
                            spikeSorterViewModel.spikeSorterDisplayViewModel.
                            AddClusterData(hwid, new List<ClusterData>(), dataSweepsEventArgs.To);
                        });
                    }
                }
            }            
            
            // The outgoing event reuses the input's From/To under the out stream's id. Each call
            // sends first-data, the sweeps and then progress, in that order.
            var dataSweepsArgs = new DataSweepsEventArgs(spikeCutoutsOutStreamSettings.StreamID, dataSweepsEventArgs.From, dataSweepsEventArgs.To, outputSweeps);
            Ports.GetDataOutPort(EnStreamType.Segment).SendEvtFirstData(new ProgressEventArgs(dataSweepsArgs.To, spikeCutoutsOutStreamSettings.StreamID));
            Ports.GetDataOutPort(EnStreamType.Segment).SendEvtNewDataSweeps(dataSweepsArgs);
            Ports.GetDataOutPort(EnStreamType.Segment).SendEvtProgress(new ProgressEventArgs(dataSweepsArgs.To, spikeCutoutsOutStreamSettings.StreamID));
        }

        protected void ClearDisplayData()
        {
            spikeSorterViewModel.spikeSorterDisplayViewModel.ClearData();
        }

        #endregion interface implementation of DataProcessingInstrument

        #region event handler

        /// <summary>
        /// Each action keeps the local in-port settings, the display and the out port in step.
        /// Where a case calls MakeInfoFromChannelStateMap, the channel map and info stream are
        /// updated first because that method reads them from the local settings, and
        /// CopySettingsToOutPort follows it. notifyOutPort is set to true for every action.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            switch (changedAction)
            {
                // Only the pre/post intervals are refreshed; the segment map is left as it is.
                case EnStreamSettingsChangedAction.ChannelStateChanged:
                    SetControlsDependingOnInfoStream(args);
                    break;
                // New connections also register the stream with the progress handler.
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.AddOrRestoreStream:
                    CopyChannelStateMapFromInStreamSettingsChangedEventArgs(args);
                    SetAndCopyInfoStream(args);
                    SetArrayIndexFromStreamStreamSettingsChanged(args);

                    MakeInfoFromChannelStateMap();
                    CopySettingsToOutPort(args);
                    SetSampleRateAndConversionFactor(args);
                    progressHandler.AddStream(args.StreamSettings);
                    break;
                // A batch edit refreshes info, out-port settings and gains without rebuilding the
                // channel map or segment map.
                case EnStreamSettingsChangedAction.BatchEditReplace:
                    SetAndCopyInfoStream(args);
                    CopySettingsToOutPort(args);
                    SetSampleRateAndConversionFactor(args);
                    break;
                case EnStreamSettingsChangedAction.SwitchedDataSource:
                    var sourceSettings = Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings
                                        .FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    // Unlike CopyChannelStateMapFromInStreamSettingsChangedEventArgs, a switched
                    // source always gets a fresh copy of the incoming map instead of keeping the
                    // local one.
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        sourceSettings[0].ChannelStateMap = null;
                    }
                    else
                    {
                        sourceSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        sourceSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    SetAndCopyMeaLayout(args);
                    SetAndCopyInfoStream(args);
                    SetArrayIndexFromStreamStreamSettingsChanged(args);
                    MakeInfoFromChannelStateMap();
                    CopySettingsToOutPort(args);
                    break;
                // A general change also replaces the MEA layout and updates whether the stream
                // sends progress.
                case EnStreamSettingsChangedAction.Changed:
                    CopyChannelStateMapFromInStreamSettingsChangedEventArgs(args);
                    SetAndCopyMeaLayout(args);
                    SetAndCopyInfoStream(args);
                    SetArrayIndexFromStreamStreamSettingsChanged(args);

                    MakeInfoFromChannelStateMap();
                    CopySettingsToOutPort(args);
                    SetSampleRateAndConversionFactor(args);
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;
                // Removing a stream only unregisters it from progress tracking.
                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.Remove:
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;
                case EnStreamSettingsChangedAction.SelectForOutput:
                    CopyChannelStateMapFromInStreamSettingsChangedEventArgs(args);
                    SetArrayIndexFromStreamStreamSettingsChanged(args);
                    MakeInfoFromChannelStateMap();
                    CopySettingsToOutPort(args);
                    break;
                // Only the array index and the displays change; the segment map and out port are
                // left as they are.
                case EnStreamSettingsChangedAction.ElectrodeArrayIndexChanged:
                    var localSettings = Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings
                                        .FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    localSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    SetArrayIndexFromStreamStreamSettingsChanged(args, args.StreamSettings.SelectedArrayIndex);
                    break;
                // The offset correction is copied to the in-port and out-port settings, and gains
                // are rebuilt through SetSampleRateAndConversionFactor.
                case EnStreamSettingsChangedAction.Ge2100RenormalizationValueChanged:
                    ((SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings()).Ge2100OffsetCorrection
                        = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                    MakeInfoFromChannelStateMap();
                    ((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings).Ge2100OffsetCorrection
                        = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                    SetSampleRateAndConversionFactor(args);
                    break;
                // Like the changed case, but only the correction values are updated, including the
                // one on the display's current gain values; the info stream and gains are not
                // rebuilt.
                case EnStreamSettingsChangedAction.Ge2100RenormalizationValueSet:
                    ((SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings()).Ge2100OffsetCorrection
                        = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                    ((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings).Ge2100OffsetCorrection
                        = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
                    spikeSorterViewModel.spikeSorterDisplayViewModel.GainValues.Ge2100OffsetCorrection =
                        ((SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings()).Ge2100OffsetCorrection;
                    break;
            }
            notifyOutPort = true;
        }

        #endregion event handler

        #region data processing

        /// <summary>
        /// The channel map is copied (null stays null), while the layout, array index, unit info
        /// handler and offset correction are assigned from the incoming settings. args must carry
        /// SampledDataStreamSettings.
        /// </summary>
        protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            var outPort = Ports.GetDataOutPort(EnStreamType.Segment);
            outPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
            outPort.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
            var streamSettings = args.StreamSettings as SampledDataStreamSettings;
            outPort.OutPortStreamSettings.SelectedArrayIndex = streamSettings.SelectedArrayIndex;
            ((SampledDataStreamSettings)outPort.OutPortStreamSettings).PhysicalUnitInfoHandler =
                streamSettings.PhysicalUnitInfoHandler;
            ((SampledDataStreamSettings)outPort.OutPortStreamSettings).Ge2100OffsetCorrection =
                streamSettings.Ge2100OffsetCorrection;
        }

        /// <summary>
        /// The do/while(false) runs its body exactly once. Only the first info entity's intervals
        /// are used for every display, each scaled by 1/1,000,000; for example, a PreInterval of
        /// 500 becomes 0.0005.
        /// </summary>
        private void SetControlsDependingOnInfoStream(StreamSettingsChangedEventArgs e)
        {
            do
            {
                var infochannel = e?.StreamSettings?.InfoStream as Branelor.DataStream.InfoStreamSegment;
                if (infochannel != null && infochannel.Entities.Any())
                {
                    var preInterval = infochannel.Entities.First().PreInterval / 1000000.0;
                    var postInterval = infochannel.Entities.First().PostInterval / 1000000.0;
                    spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel
                        .SetPreAndPostInterval(preInterval, postInterval);
                    spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterZoomDisplayViewModel
                        .SetPreAndPostInterval(preInterval, postInterval);
                    spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel
                        .SetPreAndPostInterval(preInterval, postInterval);
                }
            } while (false);
        }

        /// <summary>
        /// Sets the same symmetric range on the overview, zoom and units displays. For example, a
        /// voltage resolution of 100 µV gives -100 to 100.
        /// </summary>
        private void SetInitialUnitDisplaySettings()
        {
            var overview = spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel;
            var displaySettings = (AnalyzerOverviewZoomDisplaySettings)SpikeSorterSettings.SpikeSorterDisplaySettings;
            overview.SetVoltageRange(-displaySettings.VoltageResolutionInterval.ActualValueInMicroVolt,
                displaySettings.VoltageResolutionInterval.ActualValueInMicroVolt);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterZoomDisplayViewModel.VoltageRange.SetMinMax(-((AnalyzerOverviewZoomDisplaySettings)SpikeSorterSettings.SpikeSorterDisplaySettings).VoltageResolutionInterval.ActualValueInMicroVolt,
                ((AnalyzerOverviewZoomDisplaySettings)SpikeSorterSettings.SpikeSorterDisplaySettings).VoltageResolutionInterval.ActualValueInMicroVolt);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetVoltageRange(-((AnalyzerOverviewZoomDisplaySettings)SpikeSorterSettings.SpikeSorterDisplaySettings).VoltageResolutionInterval.ActualValueInMicroVolt,
                ((AnalyzerOverviewZoomDisplaySettings)SpikeSorterSettings.SpikeSorterDisplaySettings).VoltageResolutionInterval.ActualValueInMicroVolt);
        }

        /// <summary>
        /// Runs only when the incoming settings have a unit info handler. The ADC step factor is
        /// the conversion factor divided by 1,000,000, and gains are then rebuilt from the local
        /// in-port settings.
        /// </summary>
        private void SetSampleRateAndConversionFactor(StreamSettingsChangedEventArgs e)
        {
            var handler = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler;
            if(handler != null)
            {
                spikeSorterViewModel.spikeSorterDisplayViewModel.ElectrodeSampleRate =
                    ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                spikeSorterViewModel.spikeSorterDisplayViewModel.ElectrodeAdcStepFactor =
                    ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                SetGainValues();
            }
        }

        /// <summary>
        /// Replaces the display's gain values only when the local settings are sampled, have a unit
        /// info handler and have a channel map. Otherwise the previous gains stay.
        /// </summary>
        private void SetGainValues()
        {
            var localSettings = GetSelectedSettingsAsSampledDataStreamSettings();
            if (localSettings == null)
            {
                return;
            }
            var localSettingsSDS = localSettings as SampledDataStreamSettings;
            if (localSettingsSDS == null)
            {
                return;
            }
            
            if(localSettingsSDS.PhysicalUnitInfoHandler == null)
            {
                return;
            }
            if (localSettingsSDS.ChannelStateMap == null)
            {
                return;
            }
            spikeSorterViewModel.spikeSorterDisplayViewModel.GainValues = new ElectrodeGains();
            // For each selected channel, the first info entity listing it as a source supplies its
            // calibration: conversion factor divided by 1,000,000, plus the offset. The offset
            // correction is written on every iteration with the same value.
            foreach (var kvpChId in localSettingsSDS.ChannelStateMap.ChannelIDs)
                {
                    if (kvpChId.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        var infoChannel = localSettingsSDS.InfoStream as InfoStreamSegment;
                        Dictionary<int, InfoChannel> sourceChannels = null;
                        foreach (var ic in infoChannel.Entities)
                        {
                            if (ic.SourceChannels.ContainsKey(kvpChId.Key))
                            {
                                sourceChannels = ic.SourceChannels;
                                break;                    
                            }
                        }
                        spikeSorterViewModel.spikeSorterDisplayViewModel.GainValues.CalibrationData[kvpChId.Key] = new ChannelCalibrationData(sourceChannels[kvpChId.Key].ConversionFactor / 1000000, sourceChannels[kvpChId.Key].Offset);                        
                    }                    
                    spikeSorterViewModel.spikeSorterDisplayViewModel.GainValues.Ge2100OffsetCorrection =
                        ((SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings()).Ge2100OffsetCorrection;
                }
            return;
        }

        /// <summary>
        /// Replaces the layout on the local settings with the same stream Guid; at least one match
        /// must exist.
        /// </summary>
        private void SetAndCopyMeaLayout(StreamSettingsChangedEventArgs e)
        {
            var localSettings = Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings
                .FindAll(a => a.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
            localSettings[0].MeaLayout = e.StreamSettings.MeaLayout;
        }

        /// <summary>
        /// The info stream is stored as a copy, while the array index, unit info handler and offset
        /// correction are assigned directly.
        /// </summary>
        private void SetAndCopyInfoStream(StreamSettingsChangedEventArgs e)
        {
            var localSettings = Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings
               .FindAll(a => a.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
            localSettings[0].SelectedArrayIndex = e.StreamSettings.SelectedArrayIndex;
            localSettings[0].InfoStream = e.StreamSettings.InfoStream.Copy();
            ((SampledDataStreamSettings)localSettings[0]).PhysicalUnitInfoHandler =
                    ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler;
            ((SampledDataStreamSettings)localSettings[0]).Ge2100OffsetCorrection =
                        ((SampledDataStreamSettings)e.StreamSettings).Ge2100OffsetCorrection;
        }

        /// <summary>
        /// Makes the stream info which is send as the <see cref="InfoStreamSegment"/> as part of the <see cref="SampledDataStreamSettings"/> from the channel state map.
        /// </summary>
        protected void MakeInfoFromChannelStateMap()
        {            
            // Nothing happens without an input stream.
            var settings = (SampledDataStreamSettings)GetSelectedSettingsAsSampledDataStreamSettings();
            if (settings == null)
            {
                return;
            }
            ((InfoStreamSegment)spikeCutoutsOutStreamSettings.InfoStream).Entities.Clear();
            // Cleared before the map and layout checks. If either is missing, the segment map
            // stays empty and the next start creates no sorters.
            segmentIdToHwId.Clear();
            SetInfoStreamLabel(spikeCutoutsOutStreamSettings);
            spikeCutoutsOutStreamSettings.InfoStream.Stream = spikeCutoutsOutStreamSettings.StreamID.Guid;
            spikeCutoutsOutStreamSettings.InfoStream.SourceStream = settings.StreamID.Guid;
            spikeCutoutsOutStreamSettings.InfoStream.StreamType = enStreamType.Segment;
            ((InfoStreamSegment)spikeCutoutsOutStreamSettings.InfoStream).DataSubType = enSegmentSubType.SpikeCutouts;
            // The out port reports progress only when at least one channel is selected.
            if (settings.ChannelStateMap != null && settings.ChannelStateMap.GetNumberOfSelectedChannels() > 0)
            {
                spikeCutoutsOutStreamSettings.DoesNotSendProgress = false;
            }
            else
            {
                spikeCutoutsOutStreamSettings.DoesNotSendProgress = true;
            }
            if (settings.ChannelStateMap == null)
            {
                return;
            }
            if (settings.MeaLayout == null)
            {
                return;
            }
            // Selected channels get consecutive segment ids in map order. For example, selected
            // hardware ids 12, 40 and 7 become segments 0, 1 and 2, mapped back to 12, 40 and 7.
            int segmentIndex = 0;
            foreach (var kvpChId in settings.ChannelStateMap.ChannelIDs)
            {
                if (kvpChId.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    var infoSegments = ((InfoStreamSegment)settings.InfoStream).Entities.GetItems().Values.ToList();
                    // Picks the input info segment whose first source channel is this hardware id;
                    // one must exist for every selected channel. It is copied so that renumbering
                    // does not change the input's info stream.
                    var localInfoSegment =
                            infoSegments.Where(e => e.SourceChannels.First().Key == kvpChId.Key)
                            .ToList().First().Copy();
                    // The copied info entity gets the new consecutive id, which is also the key
                    // used in segmentIdToHwId and channelSpikeSorter.
                    localInfoSegment.ID = segmentIndex;
                    ((InfoStreamSegment)spikeCutoutsOutStreamSettings.InfoStream).Entities.Add(localInfoSegment);
                    segmentIdToHwId.Add(segmentIndex, kvpChId.Key);
                    ++segmentIndex;
                }
            }
        }

        #endregion data processing
    }
}
