/*
 * Detects single-channel bursts and network bursts in a stream of spike timestamps. At start,
 * DoStartDataProcessing maps each timestamp ID to its hardware ID and CreateDetectors builds a
 * BurstDetector per mapped channel and a NetworkBurstDetector per array. DoContinuousWork feeds
 * each block of spikes to its channel's detector and to the detector of that channel's array.
 * Progress packets queued by HandleEvtProgress then advance all detectors through
 * AdvanceDetectors. Each ended burst reaches OnBurstEnd, which hands it to the network detector,
 * the online export and the display. DoStopDataProcessing flushes everything and closes the
 * export. The detector dictionaries and lastProgress are shared between these paths under
 * detectorLock.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.NeuroTools;
using Branelor.Tools;
using BranelorDisplayControls.BurstAnalyzerDisplay;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using GalteLio.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using WelraTra.Helper;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Base of the burst analyzer: finds the bursts in the spike timestamps of each channel and the
    /// network bursts of each array, shows them, and exports them.
    /// </summary>
    public abstract class BurstAnalyzerBase : DataProcessingInstrument, IDataExportInstrument
    {
        /// <summary>
        /// Created in the constructor; its export request is routed to ExportResults, and it is
        /// disabled while processing runs.
        /// </summary>
        protected readonly BurstAnalyzerViewModel burstAnalyzerViewModel;

        /// <summary>
        /// Guards burstDetectors, networkBurstDetectors and lastProgress. Start, stop and the
        /// continuous-work path all touch these, and they may run on different threads.
        /// </summary>
        private readonly object detectorLock = new object();
        /// <summary>
        /// Keyed by timestamp ID (the info entity ID), the same key as timeStampIdToHwId.
        /// </summary>
        private readonly Dictionary<int, BurstDetector> burstDetectors = new Dictionary<int, BurstDetector>();
        /// <summary>
        /// Keyed by array index; CreateDetectors adds at most one per array.
        /// </summary>
        private readonly Dictionary<int, NetworkBurstDetector> networkBurstDetectors = new Dictionary<int, NetworkBurstDetector>();
        private readonly BurstAnalyzerOnlineAsciiExport onlineExport = new BurstAnalyzerOnlineAsciiExport();
        /// <summary>
        /// Rebuilt from the in-port info stream on every stream-settings change with a layout and
        /// at every start. Spikes whose ID is missing here are dropped.
        /// </summary>
        private BiDirectionalDictionary<int, long> timeStampIdToHwId = new BiDirectionalDictionary<int, long>();
        private string exportDataPath;
        private string exportFileNameBase;
        /// <summary>
        /// True only between opening the files at start and closing them at stop; OnBurstEnd and
        /// OnNetworkBurst write to the export only while it is set.
        /// </summary>
        private bool isOnlineExportOpen;
        /// <summary>
        /// The progress of the previous packet, so the next packet's duration is the difference.
        /// For example, 1,000,000 then 1,500,000 gives 500,000. It is reset to 0 in
        /// CreateDetectors, so the first packet's duration is its whole progress.
        /// </summary>
        private long lastProgress;

        protected BurstAnalyzerBase()
        {
            Settings = new BurstAnalyzerSettings();
            AddDataInPort(new StreamSettings(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spike Timestamps", true)
            {
                InfoStream = new InfoStreamTimeStamp()
            });
            burstAnalyzerViewModel = new BurstAnalyzerViewModel(this);
            // The export config chosen in the view model goes straight to ExportResults.
            burstAnalyzerViewModel.EvtExportResults += (sender, args) => ExportResults(args.Config);
        }

        public BurstAnalyzerSettings BurstAnalyzerSettings
        {
            // Settings is set to a BurstAnalyzerSettings in the constructor, so this cast holds
            // unless a different type is assigned to Settings.
            get => (BurstAnalyzerSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// Returning null for an array leaves its channels without a burst detector, so their
        /// spikes are ignored and the array gets no network detector.
        /// </summary>
        public abstract BurstDetectorSettings GetDetectorSettings(int arrayIndex);

        /// <summary>
        /// Returning null or another type leaves the array without network burst detection; its
        /// channel bursts are still found.
        /// </summary>
        public abstract NetworkBurstDetectorSettings GetNetworkBurstDetectorSettings(int arrayIndex);

        public void SetExportDataPath(string path)
        {
            exportDataPath = path;
        }

        public void SetExportFileNameBase(string fileName)
        {
            exportFileNameBase = fileName;
        }

        protected StreamSettings GetInPortStreamSettings()
        {
            var inPort = Ports.GetDataInPort(EnStreamType.TimeStamp);
            // Only the first connected stream is used; null when nothing is connected.
            return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // The settings are read from the first child node of the given XML node. On a failed
            // result nothing is changed and the failure is returned.
            var result = BurstAnalyzerSettings.FromXmlString(System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out BurstAnalyzerSettings settings);
            if (result.IsOK())
            {
                BurstAnalyzerSettings = settings;
                // The instrument and its view model share one settings object, so edits in the
                // view model reach the detectors built at the next start.
                burstAnalyzerViewModel.BurstAnalyzerSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
            }

            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            burstAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize = false, DeviceID deviceID = null)
        {
            // Keeps the progress handler's set of streams in line with the connections, so that
            // GetMinimalProgress waits only for connected streams.
            if (changedAction == EnStreamSettingsChangedAction.ConnectionAdded)
            {
                progressHandler.AddStream(args.StreamSettings);
            }
            else if (changedAction == EnStreamSettingsChangedAction.ConnectionRemoved)
            {
                progressHandler.RemoveStream(args.StreamSettings.StreamID);
            }

            var streamSettings = GetInPortStreamSettings();
            // Without a layout the mapping and the view model's layout keep their previous state.
            if (streamSettings?.MeaLayout != null)
            {
                timeStampIdToHwId = GetTimeStampIdToHwId(streamSettings);
                burstAnalyzerViewModel.SetLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded, streamSettings.SelectedArrayIndex, streamSettings.MeaLayout);
            }

            // Stream-setting changes are always passed on to the out port.
            notifyOutPort = true;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            var streamSettings = GetInPortStreamSettings();
            // Without a layout the start succeeds but builds no detectors, opens no export and
            // leaves the view model enabled.
            if (streamSettings?.MeaLayout == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            // The mapping is refreshed before CreateDetectors, which iterates it to decide which
            // channels get detectors.
            timeStampIdToHwId = GetTimeStampIdToHwId(streamSettings);
            lock (detectorLock)
            {
                CreateDetectors(streamSettings.MeaLayout);
            }

            // The displays are cleared on the UI thread, queued, so the processing thread does not
            // wait for them.
            UIAction.BeginInvoke(() =>
            {
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.ClearData();
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.ClearData();
                burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.ClearData();
            });
            // Online export needs both the setting and a path from SetExportDataPath. The
            // settings' base file name wins over exportFileNameBase, and instance 0 is used when
            // there is no ID.
            if (BurstAnalyzerSettings.IsOnlineExportEnabled && exportDataPath != null)
            {
                onlineExport.OpenAnalyzerResultFiles(isOfflineInstrument, ID?.Instance ?? 0, UserDefinedInstrumentName, exportDataPath,
                    string.IsNullOrEmpty(BurstAnalyzerSettings.BaseFileName) ? exportFileNameBase : BurstAnalyzerSettings.BaseFileName, streamSettings);
                onlineExport.WriteParameterAndUnitLines(isOfflineInstrument, UserDefinedInstrumentName, streamSettings, BurstAnalyzerSettings);
                isOnlineExportOpen = true;
            }

            // Settings are locked in the view model while processing runs; DoStopDataProcessing
            // enables them again.
            burstAnalyzerViewModel.IsEnabled = false;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            lock (detectorLock)
            {
                // Channel detectors are flushed before the network detectors analyse, so any burst
                // a flush ends and OnBurstEnd collects is part of the final network analysis.
                foreach (var detector in burstDetectors.Values)
                {
                    detector.Flush();
                }

                foreach (var networkDetector in networkBurstDetectors.Values)
                {
                    networkDetector.AnalyzeCollectedBursts();
                    networkDetector.Flush();
                }
            }

            if (isOnlineExportOpen)
            {
                // The export is completed in this order: burst data, then the aggregated bursts
                // computed from the final detector state, then closing the files.
                var streamSettings = GetInPortStreamSettings();
                onlineExport.WriteBurstAnalyserData(streamSettings.MeaLayout);
                onlineExport.ExportAggregatedBurst(streamSettings, timeStampIdToHwId, burstDetectors, networkBurstDetectors);
                onlineExport.Close(fromRecordingFinished);
                isOnlineExportOpen = false;
            }

            burstAnalyzerViewModel.IsEnabled = true;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Queues the progress behind the spikes sent before it, so that it is handled after them.
        /// </summary>
        protected override void HandleEvtProgress(ProgressEventArgs progressEventArgs)
        {
            // Nothing is queued once adding to the queue is closed or not allowed. The packet
            // carries the smallest progress over all streams (for example 2 s when streams stand
            // at 2 s and 3 s), so detectors never advance past the slowest stream.
            if (IsAddToDataQueueAllowed && ContinuousWorkItems?.IsAddingCompleted == false)
            {
                ContinuousWorkItems.Add(new ProgressPacketEventArgs(progressEventArgs.StreamID, progressHandler.GetMinimalProgress()));
            }
        }

        /// <summary>
        /// A block of spikes (sent only for a channel that spiked) goes to its channel's detector;
        /// the progress, sent once per packet, advances every channel's detector to it, after which
        /// each array's network bursts are analysed once.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            // Stop packets are handled even after a cancel, so the progress handler still learns
            // that the stream has ended.
            if (dataArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(dataArgs.StreamID);
                return;
            }

            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            if (dataArgs is ProgressPacketEventArgs progress)
            {
                lock (detectorLock)
                {
                    // The packet duration is the distance from the previous progress; lastProgress
                    // is updated under the same lock so the next packet measures from here.
                    AdvanceDetectors(progress.Progress, progress.Progress - lastProgress, burstDetectors.Values, networkBurstDetectors.Values);
                    lastProgress = progress.Progress;
                }

                return;
            }

            if (!(dataArgs is SpikeTimestampsEventArgs spikes))
            {
                return;
            }

            // The layout is read before the lock; it is needed only to find the array of the
            // channel's hardware ID.
            var layout = GetInPortStreamSettings()?.MeaLayout;
            int id = spikes.Timestamp.TimeStampID;
            lock (detectorLock)
            {
                // Spikes of a channel without a detector (its array has no settings) or without a
                // hardware ID are dropped.
                if (!burstDetectors.TryGetValue(id, out var detector) || !timeStampIdToHwId.TryGetValue(id, out long hwid))
                {
                    return;
                }

                detector.AddTimestamps(spikes.Timestamp.TimeStamps);
                // The spikes also go to the network detector of the channel's array, if that array
                // has one, keyed by hardware ID.
                if (networkBurstDetectors.TryGetValue(layout.GetArrayFromHardwareID((int)hwid), out var networkDetector))
                {
                    networkDetector.AddTimeStamps((int)hwid, spikes.Timestamp.TimeStamps);
                }
            }
        }

        /// <summary>
        /// At the progress of a packet: advances every channel's detector to it, so that the burst of
        /// a channel that fell silent ends in time, then analyses each array's network bursts once.
        /// </summary>
        public static void AdvanceDetectors(long progress, long packetDuration, IEnumerable<BurstDetector> detectors, IEnumerable<NetworkBurstDetector> networkDetectors)
        {
            // All channel detectors advance first, then each network detector analyses and
            // advances, so a burst ended by silence is collected before its array is analysed.
            foreach (var detector in detectors)
            {
                detector.SetCurrentTimestamp(progress);
            }

            foreach (var networkDetector in networkDetectors)
            {
                networkDetector.AnalyzeCollectedBursts();
                // The network detector gets both the current time and the length of the packet
                // that led to it.
                networkDetector.SetCurrentTimestamp(progress, packetDuration);
            }
        }

        /// <summary>
        /// A burst detector per timestamp channel and a network burst detector per array, with the
        /// settings of their array.
        /// </summary>
        private void CreateDetectors(MeaLayout layout)
        {
            // Detectors from a previous run are discarded, and lastProgress restarts at 0 with
            // them.
            burstDetectors.Clear();
            networkBurstDetectors.Clear();
            lastProgress = 0;
            foreach (var pair in timeStampIdToHwId)
            {
                int hwid = (int)pair.Value;
                int arrayIndex = layout.GetArrayFromHardwareID(hwid);
                var settings = GetDetectorSettings(arrayIndex);
                // A channel whose array has no detector settings gets no detector, and its array
                // gets no network detector from it.
                if (settings == null)
                {
                    continue;
                }

                var detector = new BurstDetector(pair.Key)
                {
                    MaxIntervalStart = settings.MaxIntervalStart,
                    MaxIntervalEnd = settings.MaxIntervalEnd,
                    MinIntervalBetween = settings.MinIntervalBetween,
                    MinDuration = settings.MinDuration,
                    MinSpikeCount = settings.MinSpikeCount
                };
                // hwid and arrayIndex are locals of this iteration, so each handler reports its
                // own channel. e.Item2 is passed on as the inter-burst interval.
                detector.EvtBurstEnd += (sender, e) => OnBurstEnd(hwid, arrayIndex, e.Item1.Burst, e.Item2);
                burstDetectors[pair.Key] = detector;

                // The first channel of an array that has network settings creates the array's
                // detector. Its decision delay is derived from that channel's detector settings,
                // which belong to the same array.
                if (!networkBurstDetectors.ContainsKey(arrayIndex) && GetNetworkBurstDetectorSettings(arrayIndex) is NetworkBurstDetectorSettings networkSettings)
                {
                    var networkDetector = new NetworkBurstDetector(arrayIndex)
                    {
                        MinChannelsActive = networkSettings.MinChannelsActive,
                        MinSimultaneousChannels = networkSettings.MinSimultaneousChannels,
                        SpikeCountMode = networkSettings.SpikeCountMode,
                        MaxSpikeBurstDecisionDelay = NetworkBurstDetectorSettings.GetMaxSpikeBurstDecisionDelay(settings)
                    };
                    // The channel count is every mapped channel on this array; for example, 30 of
                    // 60 mapped channels on array 1 give 30.
                    networkDetector.SetNumberOfChannels(timeStampIdToHwId.Count(p => layout.GetArrayFromHardwareID((int)p.Value) == arrayIndex));
                    networkDetector.EvtNetworkBurstDetected += (sender, e) => OnNetworkBurst(arrayIndex, e.eventArgs.NetworkBurst, e.interBurstInterval);
                    networkBurstDetectors[arrayIndex] = networkDetector;
                }
            }
        }

        private void OnBurstEnd(int hwid, int arrayIndex, Burst burst, long interBurstInterval)
        {
            // For a channel burst, the data's ID is the hardware ID; in OnNetworkBurst it is the
            // array index.
            var data = new BurstAnalyzerData(hwid, burst.Timestamp, burst.Duration, burst.SpikeCount, burst.SpikeFrequency, interBurstInterval);
            if (networkBurstDetectors.TryGetValue(arrayIndex, out var networkDetector))
            {
                // Every ended channel burst is collected for its array; the network analysis runs
                // at the next progress or at stop.
                networkDetector.CollectBurst(hwid, burst);
            }

            if (isOnlineExportOpen)
            {
                onlineExport.AddBurstAnalyserData(false, GetInPortStreamSettings().MeaLayout, data);
            }

            UIAction.BeginInvoke(() =>
            {
                // Times are divided by 1e6 for the display, so a burst at 2,500,000 lasting
                // 500,000 shows at 2.5 with width 0.5.
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AddPoint(hwid, 0, burst.Timestamp / 1e6, burst.Duration / 1e6);
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.AddBurst(data);
            });
        }

        private void OnNetworkBurst(int arrayIndex, Burst burst, long interBurstInterval)
        {
            var data = new BurstAnalyzerData(arrayIndex, burst.Timestamp, burst.Duration, burst.SpikeCount, burst.SpikeFrequency, interBurstInterval);
            if (isOnlineExportOpen)
            {
                onlineExport.AddBurstAnalyserData(true, GetInPortStreamSettings().MeaLayout, data);
            }

            // Network bursts go only to the parameter display, not to the burst plot.
            UIAction.BeginInvoke(() => burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.AddNetworkBurst(arrayIndex, data));
        }

        private void ExportResults(BurstAsciiExportConfig config)
        {
            var streamSettings = GetInPortStreamSettings();
            // Without a layout nothing is exported.
            if (streamSettings?.MeaLayout == null)
            {
                return;
            }

            // The exporter works on the live detectors and mapping of the last run.
            var exporter = new BurstAsciiExporter
            {
                BurstAnalyzerViewModel = burstAnalyzerViewModel,
                BurstDetectors = burstDetectors,
                NetworkBurstDetectors = networkBurstDetectors,
                TimeStampIdToHwId = timeStampIdToHwId
            };
            int arrayIndex = streamSettings.SelectedArrayIndex;
            var electrodes = ElectrodeHelper.GetSelectedMeaElectrodesForArray(streamSettings.ChannelStateMap, streamSettings.MeaLayout, arrayIndex);
            // The folder is the export path, else the user's Personal folder. The name is the
            // settings' base name, else exportFileNameBase, else "BurstAnalyzer", plus ".txt"; for
            // example, no path or names gives "BurstAnalyzer.txt" in Personal.
            string fileName = System.IO.Path.Combine(exportDataPath ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                (string.IsNullOrEmpty(BurstAnalyzerSettings.BaseFileName) ? exportFileNameBase ?? "BurstAnalyzer" : BurstAnalyzerSettings.BaseFileName) + ".txt");
            exporter.ExportBurstAnalyzerSettings(fileName, electrodes, streamSettings.MeaLayout, arrayIndex, config);
        }

        /// <summary>
        /// The hardware ID of each timestamp channel, from the source channel of its info entity.
        /// </summary>
        private static BiDirectionalDictionary<int, long> GetTimeStampIdToHwId(StreamSettings streamSettings)
        {
            var map = new BiDirectionalDictionary<int, long>();
            // A stream whose info is not InfoStreamTimeStamp yields an empty map, which leaves
            // CreateDetectors nothing to build.
            if (streamSettings.InfoStream is InfoStreamTimeStamp info)
            {
                foreach (var entity in info.Entities)
                {
                    // Entities without source channels are left out, so their spikes are later
                    // dropped; only the first source channel key is used as the hardware ID.
                    if (entity.SourceChannels != null && entity.SourceChannels.Count > 0)
                    {
                        map.Add(entity.ID, entity.SourceChannels.Keys.First());
                    }
                }
            }

            return map;
        }
    }
}
