/*
 * Turns each incoming sweep into per-channel measurements and keeps them for display and export,
 * with derived classes supplying the regions of interest through GetRois. The constructor
 * registers one sweep input port and wires the view model's export and region-count events.
 * Stream-settings and region-count changes both redraw through RefreshLayout. Starting processing
 * clears stored results and opens online result files when export is enabled, a path is set and a
 * layout exists; stopping closes them. DoContinuousWork analyzes each channel that has regions,
 * stores the events under resultLock, writes them online and queues the first event to the
 * display, and ExportResults later replays the stored results into new files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using WelraTra.Helper;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// Base of the sweep analyzer: measures each sweep it receives within the regions of interest
    /// of its electrode, and with two regions the paired pulse ratios, shows and exports the
    /// results.
    /// </summary>
    public abstract class SweepAnalyzerBase : DataProcessingInstrument, IDataExportInstrument
    {
        protected readonly SweepAnalyzerViewModel sweepAnalyzerViewModel;

        /// <summary>
        /// Guards results, which DoStartDataProcessing clears, DoContinuousWork fills and
        /// ExportResults reads, so these never touch the dictionary at the same time.
        /// </summary>
        private readonly object resultLock = new object();
        private readonly SweepAnalyzerOnlineAsciiExport onlineExport = new SweepAnalyzerOnlineAsciiExport();
        /// <summary>
        /// Keyed by hardware channel ID; each inner list holds the events of one sweep, appended in
        /// arrival order, so two sweeps on channel 5 give results[5] two lists.
        /// </summary>
        private readonly Dictionary<int, List<List<SweepAnalyzerEvent>>> results = new Dictionary<int, List<List<SweepAnalyzerEvent>>>();
        private string exportDataPath;
        private string exportFileNameBase;
        /// <summary>
        /// Set only after the files opened in DoStartDataProcessing, so sweeps are written and the
        /// exporter is closed only while it is open.
        /// </summary>
        private bool isOnlineExportOpen;

        protected SweepAnalyzerBase()
        {
            Settings = new SweepAnalyzerSettings();
            AddDataInPort(new SampledDataStreamSettings(EnStreamType.Sweep, EnStreamSpecificType.Continuous, "Sweeps", true)
            {
                InfoStream = new InfoStreamSegment()
            });
            sweepAnalyzerViewModel = new SweepAnalyzerViewModel(this);
            sweepAnalyzerViewModel.EvtExportResults += ExportResults;
            // The region set is resized before the refresh, which reinitializes the layout because
            // the regions changed.
            sweepAnalyzerViewModel.EvtNumberOfRoisChanged += number =>
            {
                SweepAnalyzerSettings.AddOrRemoveRois(number);
                RefreshLayout(true);
            };
        }

        public SweepAnalyzerSettings SweepAnalyzerSettings
        {
            get => (SweepAnalyzerSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// Keyed by hardware channel ID; DoContinuousWork skips channels missing here or with an
        /// empty list.
        /// </summary>
        protected abstract Dictionary<int, List<Roi>> GetRois(int arrayIndex);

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
            var inPort = Ports.GetDataInPort(EnStreamType.Sweep);
            // Null when nothing is connected; every caller checks this before using the layout.
            return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // Only the first child node of the parsed XML goes to the settings parser, and
            // settings and name are replaced only when parsing succeeds.
            var result = SweepAnalyzerSettings.FromXmlString(System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SweepAnalyzerSettings settings);
            if (result.IsOK())
            {
                SweepAnalyzerSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
            }

            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            sweepAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only a new connection reinitializes the layout; nothing is forwarded downstream.
            RefreshLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded);
            notifyOutPort = false;
        }

        private void RefreshLayout(bool reinitialize)
        {
            var streamSettings = GetInPortStreamSettings();
            // Without a layout or with no regions there is nothing to draw, so the view keeps its
            // previous layout.
            if (streamSettings?.MeaLayout != null && SweepAnalyzerSettings.RoiDictionary.Count > 0)
            {
                sweepAnalyzerViewModel.SetLayout(reinitialize, streamSettings.SelectedArrayIndex, GetRois(streamSettings.SelectedArrayIndex), streamSettings.MeaLayout);
            }
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            var streamSettings = GetInPortStreamSettings();
            lock (resultLock)
            {
                // Drops results of a previous run so a later export covers only this run.
                results.Clear();
            }

            if (streamSettings?.MeaLayout != null && SweepAnalyzerSettings.IsOnlineExportEnabled && exportDataPath != null)
            {
                // A base file name from the settings takes precedence over the one given through
                // SetExportFileNameBase.
                onlineExport.OpenAnalyzerResultFiles(isOfflineInstrument, ID?.Instance ?? 0, UserDefinedInstrumentName, exportDataPath,
                    string.IsNullOrEmpty(SweepAnalyzerSettings.BaseFileName) ? exportFileNameBase : SweepAnalyzerSettings.BaseFileName, streamSettings);
                onlineExport.WriteParameterAndUnitLines(isOfflineInstrument, UserDefinedInstrumentName, streamSettings, SweepAnalyzerSettings);
                isOnlineExportOpen = true;
            }

            sweepAnalyzerViewModel.IsEnabled = false;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            if (isOnlineExportOpen)
            {
                onlineExport.Close(fromRecordingFinished);
                isOnlineExportOpen = false;
            }

            sweepAnalyzerViewModel.IsEnabled = true;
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

        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            // A stop packet only marks its stream finished in the progress handler; it carries no
            // sweep.
            if (dataArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(dataArgs.StreamID);
                return;
            }

            var streamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
            if (!(dataArgs is DataSegmentEventArgs segmentArgs) || IsDataAcquisitionCanceled || streamSettings?.MeaLayout == null)
            {
                return;
            }

            var segment = segmentArgs.Segment;
            var info = (streamSettings.InfoStream as InfoStreamSegment)?.Entities.FirstOrDefault(e => e.ID == segment.SegmentID);
            // 1e6 divided by the sample rate; a rate of 10000 gives 100.
            double sampleInterval = 1e6 / (double)streamSettings.PhysicalUnitInfoHandler.GetSampleRate();
            foreach (var channel in segment.Segments)
            {
                int arrayIndex = streamSettings.MeaLayout.GetArrayFromHardwareID(channel.Key);
                var rois = GetRois(arrayIndex);
                if (!rois.TryGetValue(channel.Key, out var channelRois) || channelRois.Count == 0)
                {
                    continue;
                }

                // Each value is scaled by the source channel's conversion factor over 1e6, or left
                // unchanged when no info entry matches the segment or channel; a factor of 2000
                // scales by 0.002.
                double factor = info != null && info.SourceChannels.TryGetValue(channel.Key, out var source) ? source.ConversionFactor / 1e6 : 1;
                // Without segment info the pre-interval is taken as 0.
                var events = SweepAnalyzerAlgorithm.AnalyzeSweep(channel.Key, segment.TimeStamp, channel.Value.Select(v => v * factor).ToArray(), info?.PreInterval ?? 0, sampleInterval, channelRois);
                lock (resultLock)
                {
                    if (!results.TryGetValue(channel.Key, out var list))
                    {
                        list = new List<List<SweepAnalyzerEvent>>();
                        results[channel.Key] = list;
                    }

                    list.Add(events);
                }

                if (isOnlineExportOpen)
                {
                    // Only this sweep is written, wrapped as a one-channel, one-sweep dictionary,
                    // with this channel's own region count.
                    onlineExport.WriteSweepAnalyzerResultToFile(channelRois.Count, streamSettings.MeaLayout,
                        new Dictionary<int, List<List<SweepAnalyzerEvent>>> { { channel.Key, new List<List<SweepAnalyzerEvent>> { events } } });
                }

                // Queued to the UI thread so the data thread does not wait; only the first event
                // of the sweep is shown.
                UIAction.BeginInvoke(() => sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.AddSweepAnalyzerEvent(events[0]));
            }
        }

        /// <summary>
        /// Writes the results of every electrode, or of the chosen ones, a line per sweep, with the
        /// exporter of the online export.
        /// </summary>
        private void ExportResults(SweepExportEventArgs args)
        {
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout == null)
            {
                return;
            }

            var exporter = new SweepAnalyzerOnlineAsciiExport();
            // A separate exporter is used here, falling back to the Personal folder and the name
            // SweepAnalyzer when no path or name is set.
            exporter.OpenAnalyzerResultFiles(isOfflineInstrument, ID?.Instance ?? 0, UserDefinedInstrumentName, exportDataPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                string.IsNullOrEmpty(SweepAnalyzerSettings.BaseFileName) ? exportFileNameBase ?? "SweepAnalyzer" : SweepAnalyzerSettings.BaseFileName, streamSettings);
            exporter.WriteParameterAndUnitLines(isOfflineInstrument, UserDefinedInstrumentName, streamSettings, SweepAnalyzerSettings);
            // The lock is held for the whole write, so incoming sweeps wait until the export ends.
            lock (resultLock)
            {
                // With args.All every stored channel is written; otherwise only channels matching
                // the first item of a selected tuple.
                foreach (var channel in results.Where(r => args.All || args.SelectedChannels.Any(c => c.Item1 == r.Key)))
                {
                    foreach (var events in channel.Value)
                    {
                        // The region count comes from the settings here, not from each channel's
                        // list as on the online path.
                        exporter.WriteSweepAnalyzerResultToFile(SweepAnalyzerSettings.NumberOfRois, streamSettings.MeaLayout,
                            new Dictionary<int, List<List<SweepAnalyzerEvent>>> { { channel.Key, new List<List<SweepAnalyzerEvent>> { events } } });
                    }
                }
            }

            exporter.Close(false);
        }
    }
}
