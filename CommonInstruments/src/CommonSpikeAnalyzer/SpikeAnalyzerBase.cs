/*
 * Analyses a stream of spike timestamps per timestamp entity and keeps the results for display and
 * export. DoStartDataProcessing maps each entity ID to the first key of its source channels, sets
 * up one analyzer per entity and opens the online export. DoContinuousWork then takes the queued
 * packets in order: it feeds spikes and progress to the analyzer, stores the spike and bin
 * results, appends them to the export and posts them to the view keyed by that ID.
 * DoStopDataProcessing closes the remaining bins and the export. The Create methods read the
 * stored results under the same lock for the exporters.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using WelraTra.Helper;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// Base of the spike analyzer: analyses the spike timestamps of each channel (inter-spike
    /// intervals, instantaneous frequency, spikes per bin, interval histogram), shows the results
    /// and exports them.
    /// </summary>
    public abstract class SpikeAnalyzerBase : DataProcessingInstrument, IDataExportInstrument
    {
        protected readonly SpikeAnalyzerViewModel spikeAnalyzerViewModel;

        /// <summary>
        /// Guards analyzer, spikeResults and binResults, which DoContinuousWork writes while the
        /// Create methods and the histogram lookup read them.
        /// </summary>
        private readonly object resultLock = new object();
        private readonly Analyzer analyzer = new Analyzer();
        private readonly SpikeAnalyzerOnlineAsciiExport onlineExport = new SpikeAnalyzerOnlineAsciiExport();
        /// <summary>
        /// Keyed by entity ID, with one entry per analysed spike; binResults holds one entry per
        /// closed bin. Both are emptied and refilled with one list per entity at each start.
        /// </summary>
        private readonly Dictionary<int, List<SpikeAnalyzerData>> spikeResults = new Dictionary<int, List<SpikeAnalyzerData>>();
        private readonly Dictionary<int, List<SpikeAnalyzerData>> binResults = new Dictionary<int, List<SpikeAnalyzerData>>();
        /// <summary>
        /// Maps entity ID to hardware ID. It is rebuilt on each in-port change and at start, and
        /// TryGetTimeStampID searches it by value.
        /// </summary>
        private Dictionary<int, int> timeStampIdToHwId = new Dictionary<int, int>();
        /// <summary>
        /// Null turns the online export off; ExportResults then falls back to the Personal folder.
        /// </summary>
        private string exportDataPath;
        private string exportFileNameBase;
        /// <summary>
        /// Set only once the export files are open and cleared at stop; every Append and the
        /// histogram append check it.
        /// </summary>
        private bool isOnlineExportOpen;

        protected SpikeAnalyzerBase()
        {
            // Settings is assigned before the view model is built around this instance.
            Settings = new SpikeAnalyzerSettings();
            AddDataInPort(new StreamSettings(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spike Timestamps", true)
            {
                InfoStream = new InfoStreamTimeStamp()
            });
            spikeAnalyzerViewModel = new SpikeAnalyzerViewModel(this);
            spikeAnalyzerViewModel.EvtExportResults += args => ExportResults(args.Config);
        }

        public SpikeAnalyzerSettings SpikeAnalyzerSettings
        {
            // The cast throws if Settings holds anything other than a SpikeAnalyzerSettings.
            get => (SpikeAnalyzerSettings)Settings;
            set => Settings = value;
        }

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
            // Only the first connected stream is used; returns null when nothing is connected.
            return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // The given node is the outer element, and its first child is what FromXmlString
            // parses. On failure the current settings stay as they are.
            var result = SpikeAnalyzerSettings.FromXmlString(System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SpikeAnalyzerSettings settings);
            if (result.IsOK())
            {
                SpikeAnalyzerSettings = settings;
                spikeAnalyzerViewModel.SetBinTime(settings.BinTime);
                UserDefinedInstrumentName = settings.UserDefinedName;
            }

            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            spikeAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            if (changedAction == EnStreamSettingsChangedAction.ConnectionAdded)
            {
                // The progress handler tracks each connected stream, so the minimal progress
                // covers all of them.
                progressHandler.AddStream(args.StreamSettings);
            }
            else if (changedAction == EnStreamSettingsChangedAction.ConnectionRemoved)
            {
                progressHandler.RemoveStream(args.StreamSettings.StreamID);
            }

            var streamSettings = GetInPortStreamSettings();
            // The map and the layout are refreshed on any change while a layout exists; SetLayout
            // is told whether a connection was added.
            if (streamSettings?.MeaLayout != null)
            {
                timeStampIdToHwId = GetTimeStampIdToHwId(streamSettings);
                spikeAnalyzerViewModel.SetLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded, streamSettings);
            }

            notifyOutPort = true;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout == null)
            {
                // Without a layout the run starts with no analyzers and empty result maps.
                return ResultTuple.CreateOkTuple();
            }

            timeStampIdToHwId = GetTimeStampIdToHwId(streamSettings);
            lock (resultLock)
            {
                analyzer.Clear();
                spikeResults.Clear();
                binResults.Clear();
                foreach (int id in timeStampIdToHwId.Keys)
                {
                    analyzer.AddAnalyzer(id);
                    spikeResults[id] = new List<SpikeAnalyzerData>();
                    binResults[id] = new List<SpikeAnalyzerData>();
                }

                analyzer.SetSettings(SpikeAnalyzerSettings);
                // SetSettings comes before Reset, and the first bin starts at time 0, so bin ends
                // are counted from there.
                analyzer.Reset();
                analyzer.SetStartTimeForFirstBin(0);
            }

            // Clearing is queued to the UI thread and may run after this method returns.
            UIAction.BeginInvoke(() =>
            {
                spikeAnalyzerViewModel.SpikeAnalyzerDisplayViewModel.ClearData();
                spikeAnalyzerViewModel.SpikeAnalyzerBinDisplayViewModel.ClearData();
            });
            if (SpikeAnalyzerSettings.IsOnlineExportEnabled && exportDataPath != null)
            {
                onlineExport.OpenAnalyzerResultFiles(isOfflineInstrument, ID?.Instance ?? 0, UserDefinedInstrumentName, exportDataPath,
                    string.IsNullOrEmpty(SpikeAnalyzerSettings.BaseFileName) ? exportFileNameBase : SpikeAnalyzerSettings.BaseFileName, streamSettings);
                onlineExport.WriteParameterAndUnitLines(isOfflineInstrument, UserDefinedInstrumentName, streamSettings, SpikeAnalyzerSettings);
                isOnlineExportOpen = true;
            }

            // Re-enabled in DoStopDataProcessing.
            spikeAnalyzerViewModel.IsEnabled = false;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            // Closes the bins that end by the progress all streams have reached, before the
            // histogram is appended and the files are closed.
            AddMissingBins(progressHandler.GetMinimalProgress());
            if (isOnlineExportOpen)
            {
                onlineExport.AppendHistogram(GetInPortStreamSettings(), this, SpikeAnalyzerAsciiExporter.ExportHistograms);
                onlineExport.Close(fromRecordingFinished);
                isOnlineExportOpen = false;
            }

            spikeAnalyzerViewModel.IsEnabled = true;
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
            if (IsAddToDataQueueAllowed && ContinuousWorkItems?.IsAddingCompleted == false)
            {
                // Queues the minimal progress over all streams rather than this event's own, so
                // bins close only where every stream has arrived. Nothing is queued once adding
                // has been completed.
                ContinuousWorkItems.Add(new ProgressPacketEventArgs(progressEventArgs.StreamID, progressHandler.GetMinimalProgress()));
            }
        }

        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            // Checked first, so a stream is marked finished even after a cancel.
            if (dataArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(dataArgs.StreamID);
                return;
            }

            // A progress packet that arrives after a cancel falls through to the next check, which
            // returns because it is not a spike packet.
            if (dataArgs is ProgressPacketEventArgs progress && !IsDataAcquisitionCanceled)
            {
                AddMissingBins(progress.Progress);
                return;
            }

            if (!(dataArgs is SpikeTimestampsEventArgs spikes) || IsDataAcquisitionCanceled)
            {
                return;
            }

            SpikeAnalyzerEvent spikeEvent;
            SpikeAnalyzerEvent binEvent;
            lock (resultLock)
            {
                analyzer.AnalyzeSpikes(spikes, out spikeEvent, out binEvent);
                if (spikeEvent == null)
                {
                    // There is no result for this packet, so nothing is stored, exported or shown.
                    return;
                }

                spikeResults[spikeEvent.ID].AddRange(spikeEvent.AnalyzerData);
                // A bin event is expected with every spike event, since only spikeEvent is checked
                // for null.
                binResults[binEvent.ID].AddRange(binEvent.AnalyzerData);
            }

            if (isOnlineExportOpen)
            {
                onlineExport.Append(timeStampIdToHwId, GetInPortStreamSettings().MeaLayout, spikeEvent, binEvent);
            }

            // Looked up outside the lock; the lambda captures the events and the hardware ID.
            int hwid = timeStampIdToHwId[spikeEvent.ID];
            UIAction.BeginInvoke(() =>
            {
                spikeAnalyzerViewModel.SpikeAnalyzerDisplayViewModel.AddAnalyzerData(hwid, spikeEvent.AnalyzerData);
                spikeAnalyzerViewModel.SpikeAnalyzerBinDisplayViewModel.AddAnalyzerData(hwid, binEvent.AnalyzerData);
                // The histograms are read again, under the lock, when the UI runs this callback.
                spikeAnalyzerViewModel.SpikeAnalyzerHistoDisplayViewModel.SetHistograms(GetHistogramsByHardwareID());
            });
        }

        /// <summary>
        /// Closes the bins of every channel that end by <paramref name="progress"/>: those after a
        /// channel's last spike and those of a channel that did not spike.
        /// </summary>
        private void AddMissingBins(long progress)
        {
            Dictionary<int, SpikeAnalyzerEvent> missingBins;
            lock (resultLock)
            {
                // Collected under the lock; the export and UI steps run after the lock is
                // released.
                missingBins = analyzer.GetAnalyzerDataForMissingBins(progress);
                foreach (var bins in missingBins.Values)
                {
                    binResults[bins.ID].AddRange(bins.AnalyzerData);
                }
            }

            // Empty bin lists were still added above, but they are neither exported nor shown.
            foreach (var bins in missingBins.Values.Where(b => b.AnalyzerData.Count > 0))
            {
                if (isOnlineExportOpen)
                {
                    // Paired with an empty spike event, so only bins are appended.
                    onlineExport.Append(timeStampIdToHwId, GetInPortStreamSettings().MeaLayout, new SpikeAnalyzerEvent(bins.ID, new List<SpikeAnalyzerData>()), bins);
                }

                int hwid = timeStampIdToHwId[bins.ID];
                UIAction.BeginInvoke(() => spikeAnalyzerViewModel.SpikeAnalyzerBinDisplayViewModel.AddAnalyzerData(hwid, bins.AnalyzerData));
            }
        }

        /// <summary>
        /// The number of spikes of each electrode since the start.
        /// </summary>
        public List<(MeaElectrode element, long numberOfSpikes)> CreateNumericalResultsData(List<MeaElectrode> electrodes)
        {
            lock (resultLock)
            {
                // An electrode without a timestamp entity gets 0; the result follows the order of
                // electrodes.
                return electrodes.Select(e => (e, TryGetTimeStampID(e.HardwareID, out int id) ? analyzer.GetTotalNumberOfSpikes(id) : 0L)).ToList();
            }
        }

        /// <summary>
        /// The inter-spike interval histogram: per column its interval (ms) and the count of each
        /// electrode.
        /// </summary>
        public List<((long start, long end) interval, List<long> numberOfSpikes)> CreateHistogramData(List<MeaElectrode> electrodes)
        {
            var result = new List<((long, long), List<long>)>();
            lock (resultLock)
            {
                var histograms = electrodes.Select(e => TryGetTimeStampID(e.HardwareID, out int id) ? analyzer.GetHistogram(id) : null).ToList();
                // The longest histogram sets the column count; having none at all gives 0 columns
                // and an empty result.
                int columns = histograms.Where(h => h != null).Select(h => h.Length).DefaultIfEmpty(0).Max();
                // The column width in ms uses integer division; with a width of 1000 µs, column 2
                // spans (2, 3).
                long width = SpikeAnalyzerAlgorithm.histogramColumnWidthInMicroSecs / 1000;
                for (int column = 0; column < columns; column++)
                {
                    // Electrodes without a histogram count 0 in every column.
                    result.Add(((column * width, (column + 1) * width), histograms.Select(h => h == null ? 0 : h[column]).ToList()));
                }
            }

            return result;
        }

        /// <summary>
        /// The inter-spike interval and instantaneous frequency of each spike of the electrode, with
        /// its time in s.
        /// </summary>
        public (List<double> timeValues, List<((EnSpikeAnalyzerParameter, ParameterDescription), List<double>)> parameterNameValues) CreateParameterDataForElectrode(MeaElectrode electrode)
        {
            lock (resultLock)
            {
                // Returns (null, null) when the electrode has no entity, or when no run has set up
                // its list.
                if (!TryGetTimeStampID(electrode.HardwareID, out int id) || !spikeResults.TryGetValue(id, out var data))
                {
                    return (null, null);
                }

                // Timestamps are divided by 1e6, so 2,500,000 becomes 2.5 s.
                return (data.Select(d => d.timestamp / 1e6).ToList(), new List<((EnSpikeAnalyzerParameter, ParameterDescription), List<double>)>
                {
                    ((EnSpikeAnalyzerParameter.Isi, ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Isi)), data.Select(d => d.isi).ToList()),
                    ((EnSpikeAnalyzerParameter.Frequency, ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Frequency)), data.Select(d => d.frequency).ToList())
                });
            }
        }

        /// <summary>
        /// The frequency and number of spikes of each bin of the electrode, with the end of the bin
        /// in s.
        /// </summary>
        public (List<double> timeValues, List<((EnSpikeAnalyzerBinParameter, ParameterDescription), List<double>)> parameterNameValues) CreateBinnedParameterDataForElectrode(MeaElectrode electrode)
        {
            lock (resultLock)
            {
                if (!TryGetTimeStampID(electrode.HardwareID, out int id) || !binResults.TryGetValue(id, out var data))
                {
                    return (null, null);
                }

                return (data.Select(d => d.timestamp / 1e6).ToList(), BinParameters(data));
            }
        }

        /// <summary>
        /// Per bin end (s), the bin parameters of each electrode that has that bin.
        /// </summary>
        public List<(double timeStamp, List<(MeaElectrode element, List<(EnSpikeAnalyzerBinParameter parameter, ParameterDescription description, double value)>)> parameterList)> CreateBinnedParameterData(List<MeaElectrode> electrodes)
        {
            // Keyed by bin end, so rows come out in ascending time; an electrode without that bin
            // is left out of the row.
            var rows = new SortedDictionary<long, List<(MeaElectrode, List<(EnSpikeAnalyzerBinParameter, ParameterDescription, double)>)>>();
            lock (resultLock)
            {
                foreach (var electrode in electrodes)
                {
                    if (!TryGetTimeStampID(electrode.HardwareID, out int id) || !binResults.TryGetValue(id, out var data))
                    {
                        continue;
                    }

                    foreach (var bin in data)
                    {
                        if (!rows.TryGetValue(bin.timestamp, out var row))
                        {
                            row = new List<(MeaElectrode, List<(EnSpikeAnalyzerBinParameter, ParameterDescription, double)>)>();
                            rows[bin.timestamp] = row;
                        }

                        row.Add((electrode, new List<(EnSpikeAnalyzerBinParameter, ParameterDescription, double)>
                        {
                            (EnSpikeAnalyzerBinParameter.Frequency, ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Frequency), bin.frequency),
                            (EnSpikeAnalyzerBinParameter.Number, ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Number), bin.number)
                        }));
                    }
                }
            }

            // Converts bin ends to seconds, as the per-electrode methods do.
            return rows.Select(r => (r.Key / 1e6, r.Value)).ToList();
        }

        /// <summary>
        /// Builds two series, frequency and number, each with one value per bin in the order of
        /// data.
        /// </summary>
        private static List<((EnSpikeAnalyzerBinParameter, ParameterDescription), List<double>)> BinParameters(List<SpikeAnalyzerData> data)
        {
            return new List<((EnSpikeAnalyzerBinParameter, ParameterDescription), List<double>)>
            {
                ((EnSpikeAnalyzerBinParameter.Frequency, ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Frequency)), data.Select(d => d.frequency).ToList()),
                ((EnSpikeAnalyzerBinParameter.Number, ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Number)), data.Select(d => d.number).ToList())
            };
        }

        private Dictionary<int, long[]> GetHistogramsByHardwareID()
        {
            lock (resultLock)
            {
                // Keyed by hardware ID, and entities without a histogram are left out. Each array
                // is cloned, so later counts in the analyzer do not change what the view has
                // received.
                return timeStampIdToHwId.Where(p => analyzer.GetHistogram(p.Key) != null)
                    .ToDictionary(p => p.Value, p => (long[])analyzer.GetHistogram(p.Key).Clone());
            }
        }

        private bool TryGetTimeStampID(int hardwareID, out int id)
        {
            // A linear scan over the values; the first entity in enumeration order with that
            // hardware ID wins, and -1 is returned when there is none.
            foreach (var pair in timeStampIdToHwId)
            {
                if (pair.Value == hardwareID)
                {
                    id = pair.Key;
                    return true;
                }
            }

            id = -1;
            return false;
        }

        private void ExportResults(SpikeAnalyzerAsciiExportConfig config)
        {
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout == null)
            {
                // Without a layout nothing is exported.
                return;
            }

            int arrayIndex = streamSettings.SelectedArrayIndex;
            var electrodes = ElectrodeHelper.GetSelectedMeaElectrodesForArray(streamSettings.ChannelStateMap, streamSettings.MeaLayout, arrayIndex);
            // Example: with no path set, an empty BaseFileName and no base name set, the file is
            // SpikeAnalyzer.txt in the Personal folder.
            string fileName = System.IO.Path.Combine(exportDataPath ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                (string.IsNullOrEmpty(SpikeAnalyzerSettings.BaseFileName) ? exportFileNameBase ?? "SpikeAnalyzer" : SpikeAnalyzerSettings.BaseFileName) + ".txt");
            new SpikeAnalyzerAsciiExporter().ExportAllToFile(this, fileName, electrodes, streamSettings.MeaLayout, arrayIndex, config);
        }

        private static Dictionary<int, int> GetTimeStampIdToHwId(StreamSettings streamSettings)
        {
            var map = new Dictionary<int, int>();
            if (streamSettings.InfoStream is InfoStreamTimeStamp info)
            {
                foreach (var entity in info.Entities)
                {
                    // Entities with no source channel are skipped; a stream whose info is not
                    // InfoStreamTimeStamp gives an empty map.
                    if (entity.SourceChannels != null && entity.SourceChannels.Count > 0)
                    {
                        map[entity.ID] = entity.SourceChannels.Keys.First();
                    }
                }
            }

            return map;
        }
    }
}
