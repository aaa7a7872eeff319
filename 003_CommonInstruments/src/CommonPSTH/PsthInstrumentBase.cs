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

        protected readonly PsthInstrumentViewModel psthInstrumentViewModel;

        private readonly object dataLock = new object();
        private readonly PsthAnalyzer psthAnalyzer = new PsthAnalyzer();
        private readonly Dictionary<int, List<long>> spikes = new Dictionary<int, List<long>>();
        private readonly Dictionary<int, long> progressPerTimestampID = new Dictionary<int, long>();
        private readonly Dictionary<int, List<PsthAnalyzerData>> analyzerResults = new Dictionary<int, List<PsthAnalyzerData>>();
        private Dictionary<int, PsthHistogram> histograms = new Dictionary<int, PsthHistogram>();
        private Dictionary<int, int> hwIdToTimestampId = new Dictionary<int, int>();
        private TriggerStreamEntityInfo triggerEventInfo;
        private long preTrigger = PsthInstrumentSettings.DefaultPreTrigger;
        private long postTrigger = PsthInstrumentSettings.DefaultPostTrigger;
        private string exportDataPath;
        private string exportFileNameBase;

        protected PsthInstrumentBase()
        {
            Settings = new PsthInstrumentSettings();
            AddDataInPort(new StreamSettings(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spike Timestamps", true)
            {
                InfoStream = new InfoStreamTimeStamp()
            });
            AddTriggerInPort(new StreamSettings(EnStreamType.Event, EnStreamSpecificType.AnalogEvents, "Trigger", true), EnPortMultiplicity.Unlimited);
            psthInstrumentViewModel = new PsthInstrumentViewModel(this);
            psthInstrumentViewModel.EvtExportResults += args => ExportResults(args.Config);
        }

        public PsthInstrumentSettings PsthSettings
        {
            get => (PsthInstrumentSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The number of triggers counted since the start.
        /// </summary>
        public int TriggerCount { get; private set; }

        /// <summary>
        /// The spike counts per bin of each electrode since the start, by hardware ID; bin 0 begins
        /// PreTrigger ms before the trigger.
        /// </summary>
        public IReadOnlyDictionary<int, long[]> Histograms => histograms.ToDictionary(h => h.Key, h => h.Value.Counts);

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
            var inPort = Ports.GetDataInPort(EnStreamType.TimeStamp);
            return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        /// <summary>
        /// Chooses the event that triggers; null for none.
        /// </summary>
        public void SetTriggerEventInfo(TriggerStreamEntityInfo info)
        {
            triggerEventInfo = info;
        }

        /// <summary>
        /// Sets the time counted before and after each trigger, in ms.
        /// </summary>
        public void SetPreAndPostTrigger(long pre, long post)
        {
            preTrigger = pre;
            postTrigger = post;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            var result = PsthInstrumentSettings.FromXmlString(System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out PsthInstrumentSettings settings);
            if (result.IsOK())
            {
                PsthSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
            }

            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            psthInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout != null && PsthSettings.PsthAnalyzerSettings.RoiDictionary.Count > 0)
            {
                psthInstrumentViewModel.SetLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded, streamSettings, GetRois(streamSettings.SelectedArrayIndex));
            }

            notifyOutPort = false;
        }

        /// <summary>
        /// Offers the events of the connected trigger stream, the first one chosen.
        /// </summary>
        public override void HandleTriggerInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize, DeviceID deviceID)
        {
            var triggerStream = Ports.GetTriggerInPort().InPortStreamSettings.FirstOrDefault();
            if (triggerStream?.InfoStream is InfoStreamEvent infoStream && infoStream.Entities.Count > 0)
            {
                var first = infoStream.Entities.First();
                var streamInfo = new TriggerStreamInfo(triggerStream.StreamID, args.SourcePort?.ID.ParentInstrument?.ID, infoStream);
                psthInstrumentViewModel.InitTriggerStreamInfo(GetInPortStreamSettings()?.SelectedArrayIndex ?? 0, first.GroupID, first.ID, streamInfo, infoStream, deviceID);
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
            if (streamSettings?.MeaLayout == null || triggerStream == null)
            {
                triggerSetups = null;
                return ResultTuple.CreateOkTuple();
            }

            var setup = new TriggerSetup();
            setup.TriggerConfig1.TriggerType = EnTriggerType.SWEEP;
            setup.TriggerConfig1.TriggerMode = EnTriggerMode.Timer;
            setup.TriggerConfig1.EventStreamIDStart = triggerEventInfo?.StreamID ?? triggerStream.StreamID;
            setup.TriggerConfig1.EventEntityIDStart = triggerEventInfo?.InfoEvent?.ID ?? -1;
            setup.TriggerConfig1.PreTriggerTimeMilliSec = (int)preTrigger;
            setup.TriggerConfig1.PostTriggerTimeMilliSec = postTrigger;
            setup.AddContinuousStream(streamSettings.StreamID);
            triggerSetups = new List<TriggerSetup> { setup };
            TriggerIntervalHandlers1 = new List<TriggerIntervalHandler> { new SweepTriggerIntervalHandler(postTrigger, preTrigger) };

            lock (dataLock)
            {
                hwIdToTimestampId = GetHwIdToTimestampId(streamSettings);
                histograms = hwIdToTimestampId.Keys.ToDictionary(id => id, id => new PsthHistogram(preTrigger, postTrigger, BinWidthInMicroSeconds));
                spikes.Clear();
                progressPerTimestampID.Clear();
                analyzerResults.Clear();
                foreach (var pair in hwIdToTimestampId)
                {
                    spikes[pair.Value] = new List<long>();
                    progressPerTimestampID[pair.Value] = long.MinValue;
                    analyzerResults[pair.Key] = new List<PsthAnalyzerData>();
                }

                TriggerCount = 0;
            }

            psthAnalyzer.SetSettings(PsthSettings.PsthAnalyzerSettings);
            UIAction.BeginInvoke(() =>
            {
                psthInstrumentViewModel.InitTriggerCounter(1, 0);
                psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.ClearData();
            });
            psthInstrumentViewModel.IsEnabled = false;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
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

        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            if (dataArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(dataArgs.StreamID);
                return;
            }

            if (!(dataArgs is SpikeTimestampsEventArgs spikeArgs) || IsDataAcquisitionCanceled || TriggerIntervalHandlers1 == null)
            {
                return;
            }

            List<WorkingInterval> intervals;
            lock (dataLock)
            {
                int id = spikeArgs.Timestamp.TimeStampID;
                if (!spikes.ContainsKey(id))
                {
                    return;
                }

                spikes[id].AddRange(spikeArgs.Timestamp.TimeStamps.Select(t => t.Timestamp));
                progressPerTimestampID[id] = Math.Max(progressPerTimestampID[id], spikeArgs.Timestamp.To);
                long progress = progressPerTimestampID.Values.Min();
                intervals = TriggerIntervalHandlers1[0].GetIntervalsUpTo(progress);
                foreach (var interval in intervals)
                {
                    CountTrigger(interval);
                }

                long keepFrom = progress - (preTrigger + postTrigger) * 1000;
                foreach (var list in spikes.Values)
                {
                    list.RemoveAll(t => t < keepFrom);
                }
            }

            if (intervals.Count > 0)
            {
                var copies = histograms.ToDictionary(h => h.Key, h => (long[])h.Value.Counts.Clone());
                UIAction.BeginInvoke(() =>
                {
                    for (int i = 0; i < intervals.Count; i++)
                    {
                        psthInstrumentViewModel.IncrementTriggerCounter(0);
                    }

                    psthInstrumentViewModel.PsthDisplayViewModel.SetHistograms(-preTrigger, BinWidthInMicroSeconds / 1000.0, copies);
                });
            }
        }

        /// <summary>
        /// Adds the spikes of the trigger's window to the histograms and analyses them.
        /// </summary>
        private void CountTrigger(WorkingInterval interval)
        {
            TriggerCount++;
            var spikesPerTimestampId = new Dictionary<int, TimeStamp[]>();
            foreach (var pair in hwIdToTimestampId)
            {
                var relative = spikes[pair.Value].Where(t => t >= interval.CurrentStart && t < interval.CurrentStop).Select(t => t - interval.TriggerStart).ToList();
                histograms[pair.Key].AddTrigger(relative);
                spikesPerTimestampId[pair.Value] = relative.Select(t => new TimeStamp(t, 0)).ToArray();
            }

            var layout = GetInPortStreamSettings()?.MeaLayout;
            if (layout == null)
            {
                return;
            }

            for (int arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
            {
                var rois = GetRois(arrayIndex);
                string key = PsthSettings.PsthAnalyzerSettings.RoiDictionary.FirstOrDefault(r => r.Value.RoisPerChannel == rois).Key;
                if (key == null)
                {
                    continue;
                }

                var map = hwIdToTimestampId.Where(p => rois.ContainsKey(p.Key) && rois[p.Key].Count > 0).ToDictionary(p => p.Key, p => p.Value);
                psthAnalyzer.AnalyzeSpikes(key, interval.TriggerStart, spikesPerTimestampId, map, out var results);
                foreach (var result in results)
                {
                    analyzerResults[result.Key].Add(result.Value);
                    UIAction.BeginInvoke(() => psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.AddAnalyzerData(result.Key, result.Value));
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
                if (!analyzerResults.TryGetValue(electrode.HardwareID, out var results))
                {
                    return data;
                }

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
            string fileName = System.IO.Path.Combine(exportDataPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                (string.IsNullOrEmpty(PsthSettings.PsthAnalyzerSettings.BaseFileName) ? exportFileNameBase ?? "PSTH" : PsthSettings.PsthAnalyzerSettings.BaseFileName) + ".txt");
            new PsthAnalyzerAsciiExporter().ExportAllToFile(this, fileName, electrodes, streamSettings.MeaLayout, arrayIndex, config);
        }

        private static Dictionary<int, int> GetHwIdToTimestampId(StreamSettings streamSettings)
        {
            var map = new Dictionary<int, int>();
            if (streamSettings.InfoStream is InfoStreamTimeStamp info)
            {
                foreach (var entity in info.Entities)
                {
                    if (entity.SourceChannels != null && entity.SourceChannels.Count > 0)
                    {
                        map[entity.SourceChannels.Keys.First()] = entity.ID;
                    }
                }
            }

            return map;
        }
    }
}
