/*
 * Counts the spikes of each electrode in a window around each trigger and analyses them per region
 * of interest. DoStartDataProcessing builds the single sweep trigger setup and its interval
 * handler, maps hardware IDs to timestamp entity IDs and makes fresh histograms and spike lists.
 * DoContinuousWork then receives spike blocks, which it appends per entity, and progress packets
 * queued by HandleEvtProgress. On each progress it takes the trigger intervals reached so far,
 * counts each through CountTrigger and prunes spikes no pending window can use. The lists,
 * histograms, map, results and trigger number are shared under dataLock, and every view update
 * goes through UIAction.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using CommonInstruments.CommonRecorder;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using WelraTra.Helper;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Base of the PSTH instrument: counts the spikes of each electrode around each trigger in bins
    /// of <see cref="BinWidthInMicroSeconds"/>, from PreTrigger ms before to PostTrigger ms after the
    /// trigger, and analyses the spikes in the regions of interest of each electrode.
    /// </summary>
    public abstract class PsthInstrumentBase : DataProcessingInstrument, IDataExportInstrument
    {
        /// <summary>
        /// The width of a histogram bin: 1 ms.
        /// </summary>
        public const long BinWidthInMicroSeconds = 1000;

        /// <summary>
        /// Shared with derived instruments; the constructor subscribes its export request to
        /// ExportResults.
        /// </summary>
        protected readonly PsthInstrumentViewModel psthInstrumentViewModel;

        /// <summary>
        /// Guards the spike lists, histograms, ID map, analyzer results and trigger number, which
        /// the processing thread and CreateParameterDataForElectrode both use.
        /// </summary>
        private readonly object dataLock = new object();
        private readonly PsthAnalyzer psthAnalyzer = new PsthAnalyzer();
        private readonly PsthAnalyzerOnlineAsciiExport onlineExport = new PsthAnalyzerOnlineAsciiExport();
        /// <summary>
        /// Absolute spike times per timestamp entity ID, kept only as long as a pending trigger
        /// window may still reach them.
        /// </summary>
        private readonly Dictionary<int, List<long>> spikes = new Dictionary<int, List<long>>();
        /// <summary>
        /// Analyzer results per hardware ID, one entry added per counted trigger for each electrode
        /// the analyzer reports.
        /// </summary>
        private readonly Dictionary<int, List<PsthAnalyzerData>> analyzerResults = new Dictionary<int, List<PsthAnalyzerData>>();
        /// <summary>
        /// One histogram per mapped hardware ID, replaced at each start.
        /// </summary>
        private Dictionary<int, PsthHistogram> histograms = new Dictionary<int, PsthHistogram>();
        /// <summary>
        /// Hardware ID of an entity's first source channel mapped to that timestamp entity's ID;
        /// spikes arrive by entity ID, while histograms, raster and results use the hardware ID.
        /// </summary>
        private Dictionary<int, int> hwIdToTimestampId = new Dictionary<int, int>();
        /// <summary>
        /// Number of the last counted trigger, reset to 0 at start, so the first trigger is row 1
        /// of the raster.
        /// </summary>
        private int triggerNumber;
        private string exportDataPath;
        private string exportFileNameBase;
        /// <summary>
        /// True only while the online export files opened at start are open; stop closes them once.
        /// </summary>
        private bool isOnlineExportOpen;

        protected PsthInstrumentBase()
        {
            // Settings must be set before the view model is built, because UpdatePreAndPostTrigger
            // reads the window through PsthSettings and TriggerConfiguration.
            Settings = new PsthInstrumentSettings();
            AddDataInPort(new StreamSettings(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spike Timestamps", true)
            {
                InfoStream = new InfoStreamTimeStamp()
            });
            AddTriggerInPort(new StreamSettings(EnStreamType.Event, EnStreamSpecificType.AnalogEvents, "Trigger", true), EnPortMultiplicity.Unlimited);
            psthInstrumentViewModel = new PsthInstrumentViewModel(this);
            psthInstrumentViewModel.EvtExportResults += args => ExportResults(args.Config);
            psthInstrumentViewModel.UpdatePreAndPostTrigger(PreTrigger, PostTrigger);
        }

        public PsthInstrumentSettings PsthSettings
        {
            // The cast throws if Settings holds another settings type; TriggerConfiguration
            // further needs at least one entry in TriggerSetupDictionary, since First throws on an
            // empty collection.
            get => (PsthInstrumentSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The trigger configuration the settings keep the chosen trigger and the window in.
        /// </summary>
        private TriggerConfiguration TriggerConfiguration => PsthSettings.TriggerSetupDictionary.Values.First().TriggerConfig1;

        /// <summary>
        /// The time counted before each trigger, in ms; one the settings do not offer falls back to
        /// the default.
        /// </summary>
        private long PreTrigger => PsthSettings.AvailablePreTrigger.Contains(TriggerConfiguration.PreTriggerTimeMilliSec)
            ? TriggerConfiguration.PreTriggerTimeMilliSec : PsthInstrumentSettings.DefaultPreTrigger;

        /// <summary>
        /// Same fallback as PreTrigger: a configured post-trigger time missing from
        /// AvailablePostTrigger is replaced by DefaultPostTrigger.
        /// </summary>
        private long PostTrigger => PsthSettings.AvailablePostTrigger.Contains(TriggerConfiguration.PostTriggerTimeMilliSec)
            ? TriggerConfiguration.PostTriggerTimeMilliSec : PsthInstrumentSettings.DefaultPostTrigger;

        /// <summary>
        /// Returns, per hardware ID, the ROIs of the array; CountTrigger finds the settings key by
        /// reference equality, so the dictionary returned must be the very instance stored as
        /// RoisPerChannel in the settings.
        /// </summary>
        protected abstract Dictionary<int, List<Roi>> GetRois(int arrayIndex);

        /// <summary>
        /// A null path keeps the online export closed at start and makes ExportResults fall back to
        /// the user's Personal folder.
        /// </summary>
        public void SetExportDataPath(string path)
        {
            exportDataPath = path;
        }

        /// <summary>
        /// Used as base file name only when the analyzer settings give none.
        /// </summary>
        public void SetExportFileNameBase(string fileName)
        {
            exportFileNameBase = fileName;
        }

        protected StreamSettings GetInPortStreamSettings()
        {
            // The first stream connected to the timestamp port, or null when nothing is connected.
            var inPort = Ports.GetDataInPort(EnStreamType.TimeStamp);
            return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        /// <summary>
        /// Chooses the event that triggers; null for none.
        /// </summary>
        public void SetTriggerEventInfo(TriggerStreamEntityInfo info)
        {
            // Clearing with null leaves no stream ID and the entity ID -1.
            TriggerConfiguration.EventStreamIDStart = info?.StreamInfo?.TriggerStreamID;
            TriggerConfiguration.EventEntityIDStart = info?.InfoEvent?.ID ?? -1;
        }

        /// <summary>
        /// Sets the time counted before and after each trigger, in ms.
        /// </summary>
        public void SetPreAndPostTrigger(long pre, long post)
        {
            // The pre-trigger time is narrowed to int, the post-trigger time is kept as long; the
            // view model is not updated here.
            TriggerConfiguration.PreTriggerTimeMilliSec = (int)pre;
            TriggerConfiguration.PostTriggerTimeMilliSec = post;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // The settings element is the first child node of the given element; on failure the
            // current settings stay unchanged.
            var result = PsthInstrumentSettings.FromXmlString(System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out PsthInstrumentSettings settings);
            if (result.IsOK())
            {
                PsthSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                // The window is re-evaluated from the new settings, so values not offered fall
                // back to the defaults shown.
                psthInstrumentViewModel.UpdatePreAndPostTrigger(PreTrigger, PostTrigger);
            }

            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            psthInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            if (changedAction == EnStreamSettingsChangedAction.ConnectionAdded)
            {
                // The progress handler tracks every connected stream, so the minimal progress
                // covers them all.
                progressHandler.AddStream(args.StreamSettings);
            }
            else if (changedAction == EnStreamSettingsChangedAction.ConnectionRemoved)
            {
                progressHandler.RemoveStream(args.StreamSettings.StreamID);
            }

            var streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout != null)
            {
                psthInstrumentViewModel.PsTsDisplayViewModel.Spikes.SetLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded, streamSettings.SelectedArrayIndex, streamSettings.MeaLayout);
            }

            // The ROI layout is set only when the settings hold at least one ROI set.
            if (streamSettings?.MeaLayout != null && PsthSettings.PsthAnalyzerSettings.RoiDictionary.Count > 0)
            {
                psthInstrumentViewModel.SetLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded, streamSettings, GetRois(streamSettings.SelectedArrayIndex));
            }

            notifyOutPort = false;
        }

        /// <summary>
        /// Offers the events of the connected trigger stream; the one the settings keep is chosen if
        /// the stream has it, else the first.
        /// </summary>
        public override void HandleTriggerInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only the first connected trigger stream is used, though the port accepts any number.
            var triggerStream = Ports.GetTriggerInPort().InPortStreamSettings.FirstOrDefault();
            if (triggerStream?.InfoStream is InfoStreamEvent infoStream && infoStream.Entities.Count > 0)
            {
                // The stored entity is kept only if the stream ID still matches and the stream
                // still has that entity; otherwise the first entity is chosen.
                var chosen = (triggerStream.StreamID.Equals(TriggerConfiguration.EventStreamIDStart) ? infoStream.Entities.FirstOrDefault(e => e.ID == TriggerConfiguration.EventEntityIDStart) : null)
                    ?? infoStream.Entities.First();
                var streamInfo = new TriggerStreamInfo(triggerStream.StreamID, args.SourcePort?.ID.ParentInstrument?.ID, infoStream);
                psthInstrumentViewModel.InitTriggerStreamInfo(GetInPortStreamSettings()?.SelectedArrayIndex ?? 0, chosen.GroupID, chosen.ID, streamInfo, infoStream, deviceID);
                // The stored selection is taken back from the view model's selection after
                // initialising it.
                SetTriggerEventInfo(psthInstrumentViewModel.SelectedTriggerStreamEntityInfo);
            }
            else
            {
                psthInstrumentViewModel.InitEmptyTriggerStreamInfo();
                SetTriggerEventInfo(null);
            }

            notifyOutPorts = false;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            var streamSettings = GetInPortStreamSettings();
            var triggerStream = Ports.GetTriggerInPort().InPortStreamSettings.FirstOrDefault();
            // Without a layout or a trigger stream no trigger setup is made and start still
            // reports success.
            if (streamSettings?.MeaLayout == null || triggerStream == null)
            {
                triggerSetups = null;
                return ResultTuple.CreateOkTuple();
            }

            var setup = new TriggerSetup();
            setup.TriggerConfig1.TriggerType = EnTriggerType.SWEEP;
            setup.TriggerConfig1.TriggerMode = EnTriggerMode.Timer;
            setup.TriggerConfig1.EventStreamIDStart = TriggerConfiguration.EventStreamIDStart ?? triggerStream.StreamID;
            setup.TriggerConfig1.EventEntityIDStart = TriggerConfiguration.EventEntityIDStart;
            setup.TriggerConfig1.PreTriggerTimeMilliSec = (int)PreTrigger;
            setup.TriggerConfig1.PostTriggerTimeMilliSec = PostTrigger;
            setup.AddContinuousStream(streamSettings.StreamID);
            triggerSetups = new List<TriggerSetup> { setup };
            // One sweep interval handler matching the single setup; DoContinuousWork only reads
            // the first handler.
            TriggerIntervalHandlers1 = new List<TriggerIntervalHandler> { new SweepTriggerIntervalHandler(PostTrigger, PreTrigger) };

            // Reset under the lock so CreateParameterDataForElectrode sees either the old or the
            // new state.
            lock (dataLock)
            {
                hwIdToTimestampId = GetHwIdToTimestampId(streamSettings);
                // Each histogram has (PreTrigger + PostTrigger) * 1000 / 1000 bins, e.g. 100 ms
                // before and 400 ms after give 500 bins of 1 ms.
                histograms = hwIdToTimestampId.Keys.ToDictionary(id => id, id => new PsthHistogram(PreTrigger, PostTrigger, BinWidthInMicroSeconds));
                spikes.Clear();
                analyzerResults.Clear();
                foreach (var pair in hwIdToTimestampId)
                {
                    spikes[pair.Value] = new List<long>();
                    analyzerResults[pair.Key] = new List<PsthAnalyzerData>();
                }

                triggerNumber = 0;
            }

            psthAnalyzer.SetSettings(PsthSettings.PsthAnalyzerSettings);
            // The view is reset asynchronously on the UI thread.
            UIAction.BeginInvoke(() =>
            {
                psthInstrumentViewModel.InitTriggerCounter(1, 0);
                psthInstrumentViewModel.PsTsDisplayViewModel.Spikes.ClearData();
                psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.ClearData();
            });
            // Online export opens only when enabled and an export path is set; an empty settings
            // base name falls back to exportFileNameBase.
            if (PsthSettings.PsthAnalyzerSettings.IsOnlineExportEnabled && exportDataPath != null)
            {
                onlineExport.OpenAnalyzerResultFiles(isOfflineInstrument, ID?.Instance ?? 0, UserDefinedInstrumentName, exportDataPath,
                    string.IsNullOrEmpty(PsthSettings.PsthAnalyzerSettings.BaseFileName) ? exportFileNameBase : PsthSettings.PsthAnalyzerSettings.BaseFileName, streamSettings);
                onlineExport.WriteParameterAndUnitLines(isOfflineInstrument, UserDefinedInstrumentName, streamSettings, PsthSettings);
                isOnlineExportOpen = true;
            }

            // The view is disabled while processing runs and enabled again at stop.
            psthInstrumentViewModel.IsEnabled = false;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            if (isOnlineExportOpen)
            {
                onlineExport.Close(fromRecordingFinished);
                isOnlineExportOpen = false;
            }

            psthInstrumentViewModel.IsEnabled = true;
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
                // The packet carries the event's stream ID but the minimal progress over all
                // tracked streams; queued behind earlier blocks, it reaches DoContinuousWork after
                // their spikes.
                ContinuousWorkItems.Add(new ProgressPacketEventArgs(progressEventArgs.StreamID, progressHandler.GetMinimalProgress()));
            }
        }

        /// <summary>
        /// Keeps the spikes of each block; at the progress of the spike stream, counts each trigger
        /// whose window it has passed. Nothing is counted while the stream has sent no progress.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            if (dataArgs is StopPacketEventsArgs)
            {
                // Checked before the cancel test, so a finished stream is recorded even after
                // cancelling.
                progressHandler.SetStreamFinished(dataArgs.StreamID);
                return;
            }

            if (IsDataAcquisitionCanceled || TriggerIntervalHandlers1 == null)
            {
                return;
            }

            if (dataArgs is SpikeTimestampsEventArgs spikeArgs)
            {
                lock (dataLock)
                {
                    // Blocks for entity IDs not in the map from start are dropped.
                    if (spikes.TryGetValue(spikeArgs.Timestamp.TimeStampID, out var list))
                    {
                        list.AddRange(spikeArgs.Timestamp.TimeStamps.Select(t => t.Timestamp));
                    }
                }

                return;
            }

            // Anything else, and a progress of zero or less, is ignored.
            if (!(dataArgs is ProgressPacketEventArgs progress) || progress.Progress <= 0)
            {
                return;
            }

            List<WorkingInterval> intervals;
            lock (dataLock)
            {
                // Triggers whose window ends by this progress are counted now, in the order the
                // handler returns them.
                intervals = TriggerIntervalHandlers1[0].GetIntervalsUpTo(progress.Progress);
                foreach (var interval in intervals)
                {
                    CountTrigger(interval);
                }

                // A trigger still pending has its start plus PostTrigger after progress, so its
                // window begins after keepFrom; e.g. progress 2,000,000 µs with 100 + 400 ms gives
                // keepFrom 1,500,000, and older spikes can no longer fall in any window.
                long keepFrom = progress.Progress - (PreTrigger + PostTrigger) * 1000;
                foreach (var list in spikes.Values)
                {
                    list.RemoveAll(t => t < keepFrom);
                }
            }

            if (intervals.Count > 0)
            {
                // The counts are cloned so the UI thread reads arrays the next triggers do not
                // increment.
                var copies = histograms.ToDictionary(h => h.Key, h => (long[])h.Value.Counts.Clone());
                UIAction.BeginInvoke(() =>
                {
                    for (int i = 0; i < intervals.Count; i++)
                    {
                        // The counter rises once per trigger counted in this progress step.
                        psthInstrumentViewModel.IncrementTriggerCounter(0);
                    }

                    psthInstrumentViewModel.PsthDisplayViewModel.SetHistograms(copies);
                });
            }
        }

        /// <summary>
        /// Adds the spikes of the trigger's window to the histograms and the raster, and analyses
        /// them.
        /// </summary>
        private void CountTrigger(WorkingInterval interval)
        {
            // The number is taken now so the UI call below captures this trigger's row.
            int number = ++triggerNumber;
            var spikesPerTimestampId = new Dictionary<int, TimeStamp[]>();
            var raster = new Dictionary<int, List<long>>();
            foreach (var pair in hwIdToTimestampId)
            {
                // AddTrigger bins the entity's absolute spikes and returns the counted ones
                // relative to the trigger, in µs.
                var relative = histograms[pair.Key].AddTrigger(interval.TriggerStart, spikes[pair.Value]);
                // The analyzer gets the relative times keyed by entity ID; the raster keeps them
                // keyed by hardware ID.
                spikesPerTimestampId[pair.Value] = relative.Select(t => new TimeStamp(t, 0)).ToArray();
                raster[pair.Key] = relative;
            }

            UIAction.BeginInvoke(() =>
            {
                foreach (var channel in raster)
                {
                    foreach (long t in channel.Value)
                    {
                        // Relative µs are divided by 1000, giving ms on the raster axis, e.g.
                        // -2500 µs becomes -2.5.
                        psthInstrumentViewModel.PsTsDisplayViewModel.Spikes.AddPoint(channel.Key, 0, t / 1000.0, number);
                    }
                }
            });

            var layout = GetInPortStreamSettings()?.MeaLayout;
            if (layout == null)
            {
                return;
            }

            for (int arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
            {
                var rois = GetRois(arrayIndex);
                // Arrays whose ROI dictionary is not one of the settings' ROI sets are skipped.
                string key = PsthSettings.PsthAnalyzerSettings.RoiDictionary.FirstOrDefault(r => r.Value.RoisPerChannel == rois).Key;
                if (key == null)
                {
                    continue;
                }

                // Only electrodes with at least one ROI are analysed.
                var map = hwIdToTimestampId.Where(p => rois.ContainsKey(p.Key) && rois[p.Key].Count > 0).ToDictionary(p => p.Key, p => p.Value);
                psthAnalyzer.AnalyzeSpikes(key, interval.TriggerStart, spikesPerTimestampId, map, out var results);
                foreach (var result in results)
                {
                    // Result keys index the per-hardware-ID lists made at start.
                    analyzerResults[result.Key].Add(result.Value);
                    // Each UI call captures its own result, since the foreach variable is fresh
                    // per iteration.
                    UIAction.BeginInvoke(() => psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.AddAnalyzerData(result.Key, result.Value));
                }

                if (isOnlineExportOpen)
                {
                    // The results of each array are written to the open online export after its
                    // analysis.
                    onlineExport.Update(null, layout, results);
                }
            }
        }

        /// <summary>
        /// The analyzer results of the electrode, one per trigger.
        /// </summary>
        public PsthParameterData CreateParameterDataForElectrode(MeaElectrode electrode)
        {
            var data = new PsthParameterData();
            lock (dataLock)
            {
                // An unknown electrode yields data without timestamps or parameters.
                if (!analyzerResults.TryGetValue(electrode.HardwareID, out var results))
                {
                    return data;
                }

                // Trigger times go from µs to s, e.g. 2,500,000 becomes 2.5.
                data.Timestamps = results.Select(r => r.Timestamp / 1e6).ToList();
                data.Parameter.Add(new PsthParameterValues(new PsthParameterDescription(EnPsthAnalyzerParameter.NumberOfSpikes), results.Select(r => r.NumberOfSpikes).ToList()));
                data.Parameter.Add(new PsthParameterValues(new PsthParameterDescription(EnPsthAnalyzerParameter.MeanSpikeFrequency), results.Select(r => r.MeanSpikeFrequency).ToList()));
                data.Parameter.Add(new PsthParameterValues(new PsthParameterDescription(EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike), results.Select(r => r.RelativeTimestampOfFirstSpike).ToList()));
            }

            return data;
        }

        private void ExportResults(PsthAnalyzerAsciiExportConfig config)
        {
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout == null)
            {
                return;
            }

            int arrayIndex = streamSettings.SelectedArrayIndex;
            var electrodes = ElectrodeHelper.GetSelectedMeaElectrodesForArray(streamSettings.ChannelStateMap, streamSettings.MeaLayout, arrayIndex);
            // The file is the export path, or the Personal folder, joined with the settings base
            // name, else exportFileNameBase, else "PSTH", plus ".txt", e.g. "PSTH.txt".
            string fileName = System.IO.Path.Combine(exportDataPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                (string.IsNullOrEmpty(PsthSettings.PsthAnalyzerSettings.BaseFileName) ? exportFileNameBase ?? "PSTH" : PsthSettings.PsthAnalyzerSettings.BaseFileName) + ".txt");
            // Only the selected electrodes of the selected array are exported.
            new PsthAnalyzerAsciiExporter().ExportAllToFile(this, fileName, electrodes, streamSettings.MeaLayout, arrayIndex, config);
        }

        private static Dictionary<int, int> GetHwIdToTimestampId(StreamSettings streamSettings)
        {
            var map = new Dictionary<int, int>();
            // Non-timestamp info yields an empty map, so start makes no histograms.
            if (streamSettings.InfoStream is InfoStreamTimeStamp info)
            {
                foreach (var entity in info.Entities)
                {
                    if (entity.SourceChannels != null && entity.SourceChannels.Count > 0)
                    {
                        // Only the first source channel counts, entities without one are skipped,
                        // and a later entity with the same hardware ID replaces an earlier one.
                        map[entity.SourceChannels.Keys.First()] = entity.ID;
                    }
                }
            }

            return map;
        }
    }
}
