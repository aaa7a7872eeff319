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

        private readonly object resultLock = new object();
        private readonly SweepAnalyzerOnlineAsciiExport onlineExport = new SweepAnalyzerOnlineAsciiExport();
        private readonly Dictionary<int, List<List<SweepAnalyzerEvent>>> results = new Dictionary<int, List<List<SweepAnalyzerEvent>>>();
        private string exportDataPath;
        private string exportFileNameBase;
        private bool isOnlineExportOpen;

        protected SweepAnalyzerBase()
        {
            Settings = new SweepAnalyzerSettings();
            AddDataInPort(new SampledDataStreamSettings(EnStreamType.Sweep, EnStreamSpecificType.Continuous, "Sweeps", true)
            {
                InfoStream = new InfoStreamSegment()
            });
            sweepAnalyzerViewModel = new SweepAnalyzerViewModel(this);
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
        /// The results since the start: per hardware ID, per sweep, an event per region of interest
        /// and, with two regions, one with the paired pulse ratios.
        /// </summary>
        public IReadOnlyDictionary<int, List<List<SweepAnalyzerEvent>>> Results => results;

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
            return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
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
            RefreshLayout(changedAction == EnStreamSettingsChangedAction.ConnectionAdded);
            notifyOutPort = false;
        }

        private void RefreshLayout(bool reinitialize)
        {
            var streamSettings = GetInPortStreamSettings();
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
                results.Clear();
            }

            if (streamSettings?.MeaLayout != null && SweepAnalyzerSettings.IsOnlineExportEnabled && exportDataPath != null)
            {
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
            double sampleInterval = 1e6 / (double)streamSettings.PhysicalUnitInfoHandler.GetSampleRate();
            double firstSampleTime = -(info?.PreInterval ?? 0);
            foreach (var channel in segment.Segments)
            {
                int arrayIndex = streamSettings.MeaLayout.GetArrayFromHardwareID(channel.Key);
                var rois = GetRois(arrayIndex);
                if (!rois.TryGetValue(channel.Key, out var channelRois) || channelRois.Count == 0)
                {
                    continue;
                }

                double factor = info != null && info.SourceChannels.TryGetValue(channel.Key, out var source) ? source.ConversionFactor / 1e6 : 1;
                var events = SweepAnalyzerAlgorithm.AnalyzeSweep(channel.Key, segment.TimeStamp, channel.Value.Select(v => v * factor).ToArray(), firstSampleTime, sampleInterval, channelRois);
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
                    onlineExport.WriteSweepAnalyzerResultToFile(channelRois.Count, streamSettings.MeaLayout,
                        new Dictionary<int, List<List<SweepAnalyzerEvent>>> { { channel.Key, new List<List<SweepAnalyzerEvent>> { events } } });
                }

                int hwid = channel.Key;
                var sweep = channel.Value;
                UIAction.BeginInvoke(() =>
                {
                    sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.SetSweep(hwid, sweep);
                    sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.AddSweepAnalyzerEvent(events[0]);
                });
            }
        }
    }
}
