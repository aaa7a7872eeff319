/*
 * Checks the common analysis instruments with small inputs whose results can be worked out by
 * hand. It covers XML round trips of settings; burst and network-burst detection driven by spike
 * time stamps and progress; PSTH and spike-analyzer binning; the filter; cross-channel references;
 * averaging of sweeps and sweep analysis; spike detection and sorting; and recorder file names and
 * links. Instruments whose full classes need a view are tested through small subclasses of their
 * bases that add only what the test calls. Connect links a source port to an instrument as the
 * instrument control does. Spikes builds time stamps as milliseconds × 1000, and progress uses the
 * same units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.DspFilterNet;
using Branelor.MeaConfigurations;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.FeatureSpace;
using Branelor.NeuroTools;
using Branelor.NeuroTools.Sorting;
using Branelor.Tools;
using CommonInstruments.CommonBurstAnalyzer;
using CommonInstruments.CommonCrossChannelInstrument;
using CommonInstruments.CommonFilterInstrument;
using CommonInstruments.CommonPSTH;
using CommonInstruments.CommonRecorder;
using CommonInstruments.CommonSpikeAnalyzer;
using CommonInstruments.CommonSpikeDetector;
using CommonInstruments.CommonSpikeSorter;
using CommonInstruments.CommonSweepAnalyzer;
using CommonInstruments.CommonSweeps;
using GalteLio;
using GalteLio.Persistance;
using GalteLio.Parameter;
using LorreNia.MineRix;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    public class CommonInstrumentsTests
    {
        /// <summary>
        /// 10 kHz, used for the electrode streams and the test signals, so one sample covers 100
        /// time-stamp units.
        /// </summary>
        private const int SampleRate = 10000;

        [Fact]
        public void SpikeDetectorSettingsKeepTheThresholdsOfEachDetectorThroughXml()
        {
            var settings = new SpikeDetectorSettings();
            // The "DummySerial" entry already exists in new settings, so its channel 7 threshold
            // and detection type can be set directly.
            settings.DetectorSettings["DummySerial"].FallingThresholdValue[7] = -42.5m;
            settings.DetectorSettings["DummySerial"].Detection = DetectionType.Slope;

            // The read settings come back through the out parameter; the result must be OK.
            Assert.True(SpikeDetectorSettings.FromXmlString(settings.GetXmlString(), out var read).IsOK());

            Assert.Equal(-42.5m, read.DetectorSettings["DummySerial"].FallingThresholdValue[7]);
            Assert.Equal(DetectionType.Slope, read.DetectorSettings["DummySerial"].Detection);
            // Display settings that were never set must still exist after the read.
            Assert.NotNull(read.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings);
        }

        /// <summary>
        /// Builds a burst detector for channel 1 with the default rules of BurstDetectorSettings.
        /// It adds each finished burst, with its interval to the burst before, to found.
        /// </summary>
        private static BurstDetector Detector(List<(BurstDetectorAlgorithm.BurstEventArgs burst, long interval)> found)
        {
            var settings = new BurstDetectorSettings(true);
            var detector = new BurstDetector(1)
            {
                MaxIntervalStart = settings.MaxIntervalStart,
                MaxIntervalEnd = settings.MaxIntervalEnd,
                MinIntervalBetween = settings.MinIntervalBetween,
                MinDuration = settings.MinDuration,
                MinSpikeCount = settings.MinSpikeCount,
            };
            detector.EvtBurstEnd += (s, e) => found.Add(e);
            return detector;
        }

        /// <summary>
        /// Turns milliseconds into time stamps with tag 0, multiplying by 1000.
        /// </summary>
        private static TimeStamp[] Spikes(params long[] milliseconds) => milliseconds.Select(t => new TimeStamp(t * 1000, 0)).ToArray();

        [Fact]
        public void BurstAnalyzerFindsTheBurstsOfASpikeTrainByItsRules()
        {
            var found = new List<(BurstDetectorAlgorithm.BurstEventArgs burst, long interval)>();
            var detector = Detector(found);

            // Defaults: spikes at most 50 ms apart, at least 4 spikes lasting 50 ms, 100 ms between bursts.
            detector.AddTimestamps(Spikes(0, 20, 40, 60, 80, 500, 1000, 1010, 1030, 1050, 1070, 1090));
            // A current time long after the last spike lets the detector close the second burst.
            detector.SetCurrentTimestamp(2000000);

            Assert.Equal(2, found.Count);
            // The first burst runs from 0 to 80 ms with 5 spikes, so its duration is 80,000. The
            // spike at 500 ms is alone and belongs to no burst.
            Assert.Equal((0L, 80000L, 5), (found[0].burst.Burst.Timestamp, found[0].burst.Burst.Duration, found[0].burst.Burst.SpikeCount));
            Assert.Equal((1000000L, 90000L, 6), (found[1].burst.Burst.Timestamp, found[1].burst.Burst.Duration, found[1].burst.Burst.SpikeCount));
            Assert.Equal(long.MinValue, found[0].interval);
            // The first burst has no burst before it, so its interval is long.MinValue. The
            // second's interval runs from the first's end to its own start: 1,000,000 - 80,000 =
            // 920,000.
            Assert.Equal(920000, found[1].interval);
            Assert.Equal(12, detector.NumberOfSpikes);
            Assert.Equal(2, detector.NumberOfBursts);
            // 11 of the 12 spikes are in bursts; only the spike at 500 ms is not.
            Assert.Equal(100 * 11 / 12.0, detector.PercentageSpikesInBursts, 6);
        }

        [Fact]
        public void BurstsThatAreTooShortTooSparseOrTooCloseAreRejectedOrJoined()
        {
            var found = new List<(BurstDetectorAlgorithm.BurstEventArgs burst, long interval)>();
            var detector = Detector(found);

            // Three spikes only; four spikes within 30 ms; then two bursts 60 ms apart, joined.
            detector.AddTimestamps(Spikes(0, 20, 40, 500, 510, 520, 530, 1000, 1020, 1040, 1060, 1120, 1140, 1160, 1180));
            // Flush closes the pending burst without a later time stamp.
            detector.Flush();

            var burst = Assert.Single(found).burst.Burst;
            // Only the joined burst is left, from 1000 to 1180 ms: 180,000 long with 4 + 4 spikes.
            Assert.Equal(1000000, burst.Timestamp);
            Assert.Equal(180000, burst.Duration);
            Assert.Equal(8, burst.SpikeCount);
        }

        [Fact]
        public void NetworkBurstIsFoundAtThePacketsProgressAfterItsChannelsFellSilent()
        {
            // Three channels in packets of 100 ms, a block only for a channel that spiked, as the spike
            // detector sends them: channels 0 and 1 burst together at 1 s and then fall silent.
            var settings = new BurstDetectorSettings(true);
            // The decision delay is derived from the same burst settings the channel detectors
            // use.
            var network = new NetworkBurstDetector(0)
            {
                MinChannelsActive = 2,
                MinSimultaneousChannels = 2,
                SpikeCountMode = NetworkBurstDetectorAlgorithm.enSpikeCountMode.TotalSpikeCount,
                MaxSpikeBurstDecisionDelay = NetworkBurstDetectorSettings.GetMaxSpikeBurstDecisionDelay(settings),
            };
            network.SetNumberOfChannels(3);
            var found = new List<Burst>();
            network.EvtNetworkBurstDetected += (s, e) => found.Add(e.eventArgs.NetworkBurst);
            // The lambda's own channel parameter is captured, so each detector hands its bursts to
            // the network detector under its own index.
            var detectors = Enumerable.Range(0, 3).Select(channel =>
            {
                var detector = Detector(new List<(BurstDetectorAlgorithm.BurstEventArgs burst, long interval)>());
                detector.EvtBurstEnd += (s, e) => network.CollectBurst(channel, e.Item1.Burst);
                return detector;
            }).ToList();
            // Blocks are keyed by the progress in ms at which their packet arrives; channel 2
            // sends its single spike at 250 ms with the packet ending at 300.
            var blocks = new Dictionary<long, (int channel, long[] milliseconds)[]>
            {
                { 300, new[] { (2, new long[] { 250 }) } },
                { 1100, new[] { (0, new long[] { 1000, 1020, 1040, 1060 }), (1, new long[] { 1010, 1030, 1050, 1070 }) } },
            };

            for (long progress = 100; progress <= 1300; progress += 100)
            {
                // Each packet's spikes go to the channel's burst detector and to the network
                // detector alike, as the spike detector feeds both.
                foreach (var (channel, milliseconds) in blocks.TryGetValue(progress, out var packet) ? packet : new (int, long[])[0])
                {
                    detectors[channel].AddTimestamps(Spikes(milliseconds));
                    network.AddTimeStamps(channel, Spikes(milliseconds));
                }

                // Progress is passed in the same × 1000 units as the spikes. It is advanced even
                // in packets without spikes, which is what lets the silent channels' bursts end
                // and the network burst be decided.
                BurstAnalyzerBase.AdvanceDetectors(progress * 1000, 100000, detectors, new[] { network });
            }

            // From the first to the last spike of the two bursts, all eight spikes of the array in it,
            // their rate per channel of the array.
            var burst = Assert.Single(found);
            Assert.Equal((1000000L, 70000L, 8), (burst.Timestamp, burst.Duration, burst.SpikeCount));
            // 8 spikes over 0.07 s across 3 channels is about 38.1 per second per channel.
            Assert.Equal(8 / 0.07 / 3, burst.SpikeFrequency, 6);

            // Spikes older than twice the decision delay (300 ms) have left the spike cache.
            var helper = typeof(NetworkBurstDetector).GetField("spikeCountHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(network);
            Assert.DoesNotContain(250000L, (List<long>)helper.GetType().GetField("spikeCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper));
        }

        [Fact]
        public void AggregatedBurstExportGivesAChannelWithoutSpikeTimestampsARowOfItsOwn()
        {
            // Electrodes 1 to 3 selected; the spike stream holds timestamps of 1 and 3 only.
            var hardwareIDs = new List<int> { 0, 1, 2 };
            var map = new ChannelStateMap();
            map.GenerateMapFromHwIDs(hardwareIDs, hardwareIDs);
            // Electrodes 1 to 3 of a linear layout over hardware IDs 0 to 2.
            var electrodes = ElectrodeHelper.GetSelectedMeaElectrodesForArray(map, MeaLayout.GetStandardValidLinearLayout(hardwareIDs, "Linear", "Linear", 3), 0);
            // Detector IDs 10 and 12 map to hardware IDs 0 and 2, so electrode 2 has no detector.
            var ids = new BiDirectionalDictionary<int, long>();
            ids.Add(10, 0);
            ids.Add(12, 2);
            var detectors = new Dictionary<int, BurstDetector> { { 10, new BurstDetector(10) }, { 12, new BurstDetector(12) } };
            var export = new System.Text.StringBuilder();
            // The exporter is looked up by its full type name through reflection and ExportBursts
            // is invoked as a static method.
            typeof(BurstDetector).Assembly.GetType("CommonInstruments.CommonBurstAnalyzer.BurstAsciiExporter", true).GetMethod("ExportBursts")
                .Invoke(null, new object[] { electrodes, export, new BranelorDisplayControls.BurstAnalyzerDisplay.AggregatedBurstExportConfig(), ids, detectors });

            var lines = export.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // The three electrode rows are the three lines before the last line of the split.
            var rows = lines.Skip(lines.Length - 4).Take(3).ToList();
            Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.Split('\t')[0]));
            // Electrodes with a detector get rows of eight tab-separated fields; electrode 2 gets
            // a row holding only its name.
            Assert.Equal(new[] { 8, 1, 8 }, rows.Select(r => r.Split('\t').Length));
        }

        [Fact]
        public void TotalSpikeCountOfABurstReachingPastTheCountedSpikesCountsEachSpikeOnce()
        {
            // As NetworkBurstDetector feeds its helper: spikes at 10, 20 and 30 ms and a burst from
            // 10 ms are counted; then spikes at 40 and 50 ms come in, and a burst from 10 to 45 ms
            // holds the spikes at 10, 20, 30 and 40 ms.
            var helper = Activator.CreateInstance(typeof(NetworkBurstDetector).Assembly.GetType("CommonInstruments.CommonBurstAnalyzer.TotalSpikeCountHelper", true));
            object Call(string name, params object[] args) => helper.GetType().GetMethod(name).Invoke(helper, args);
            Call("AddTimestamps", 0, Spikes(10, 20, 30));
            Call("UpdateSpikeCache");
            // A burst starting at 10 ms on channel 0.
            Call("UpdateSpikeCountsForPendingActivity", new List<ChannelBurstActivity> { new ChannelBurstActivity(10000, new List<int> { 0 }) });
            Call("UpdateEndCount");
            Call("AddTimestamps", 0, Spikes(40, 50));
            Call("UpdateSpikeCache");

            // The spike at 10 ms was counted before and must not be counted again, and the spike
            // at 50 ms lies past the burst's end at 45 ms. That leaves 10, 20, 30 and 40 ms: 4
            // spikes.
            Assert.Equal(4, Call("GetSpikeCount", 10000L, 45000L, new List<ChannelBurstActivity>()));
        }

        [Fact]
        public void BurstAnalyzerSettingsWithoutSpikeBurstSettingsKeepTheirNetworkBurstSettings()
        {
            // Saved without spike-burst settings; on reading, they must be created anew while the
            // network settings under "SN1" are kept.
            var saved = new BurstAnalyzerSettings { DetectorSettings = null };
            saved.NetworkBurstDetectorSettings = new Dictionary<string, NetworkBurstDetectorSettings> { { "SN1", new NetworkBurstDetectorSettings(true) { MinChannelsActive = 7 } } };

            Assert.True(saved.FromXmlString(saved.GetXmlString(), out var read).IsOK());

            Assert.Equal(7, read.NetworkBurstDetectorSettings["SN1"].MinChannelsActive);
            Assert.NotNull(read.DetectorSettings);
        }

        [Fact]
        public void PsthCountsEachTriggersSpikesOnceTheProgressHasPassedItsWindow()
        {
            // 10 ms before and 50 ms after triggers at 500 and 1200 ms; electrode 11 does not spike.
            var handler = new SweepTriggerIntervalHandler(50, 10);
            // A 10 ms pre and 50 ms post window, split into 60 bins as the checks below expect, so
            // one bin spans 1 ms.
            var histograms = new[] { 10, 11 }.ToDictionary(hw => hw, hw => new PsthHistogram(10, 50, PsthInstrumentBase.BinWidthInMicroSeconds));
            var spikes = new Dictionary<int, long[]>
            {
                { 10, new long[] { 495, 505, 540, 560, 1190, 1210, 1249 }.Select(ms => ms * 1000).ToArray() },
                { 11, new long[0] },
            };
            handler.AddTriggerEvent(500000, null);
            handler.AddTriggerEvent(1200000, null);
            var relative = new List<long>();
            // Feeds every trigger whose window the progress has passed to both histograms;
            // AddTrigger returns the spike times relative to the trigger.
            void Count(long progress)
            {
                foreach (var interval in handler.GetIntervalsUpTo(progress))
                {
                    relative.AddRange(histograms[10].AddTrigger(interval.TriggerStart, spikes[10]));
                    Assert.Empty(histograms[11].AddTrigger(interval.TriggerStart, spikes[11]));
                }
            }

            // At progress 0 no window has ended.
            Count(0);
            Assert.Empty(relative);
            // At 1.2 s only the first window (490 to 550 ms) has passed. Spikes at 495, 505 and
            // 540 ms give -5000, 5000 and 40000; 560 ms is outside. The second window ends at 1250
            // ms, so it waits.
            Count(1200000);
            Assert.Equal(new long[] { -5000, 5000, 40000 }, relative);
            Count(1500000);
            // The second trigger adds 1190, 1210 and 1249 ms as -10000, 10000 and 49000, so the
            // window's edge at -10 ms counts.
            Assert.Equal(new long[] { -5000, 5000, 40000, -10000, 10000, 49000 }, relative);
            Assert.Equal(60, histograms[10].Counts.Length);
            // A relative time t falls in bin (t + 10 ms) / 1 ms: -5 ms goes to bin 5, 40 ms to bin
            // 50 and 49 ms to bin 59.
            Assert.Equal(new[] { 0, 5, 15, 20, 50, 59 }, Enumerable.Range(0, 60).Where(bin => histograms[10].Counts[bin] == 1));
            Assert.Equal(6, histograms[10].Counts.Sum());
            Assert.Equal(0, histograms[11].Counts.Sum());
        }

        [Fact]
        public void PsthAnalyzerMeasuresTheSpikesInTheRegionOfInterest()
        {
            var settings = new PsthAnalyzerSettings();
            // The region of interest is set for channel 5 of array "MEA".
            settings.RoiDictionary["MEA"] = new RoiMap { RoisPerChannel = new Dictionary<int, List<Roi>> { { 5, new List<Roi> { new Roi(2000000, 4000000) } } } };
            var analyzer = new PsthAnalyzer();
            analyzer.SetSettings(settings);

            // Channel 5 reads its spikes from index 0 of the spike dictionary, as the mapping
            // passed after it says.
            analyzer.AnalyzeSpikes("MEA", 7000000, new Dictionary<int, TimeStamp[]> { { 0, new[] { new TimeStamp(1000, 0), new TimeStamp(2000, 0), new TimeStamp(2500, 0), new TimeStamp(4000, 0) } } },
                new Dictionary<int, int> { { 5, 0 } }, out var data);

            // The test expects two spikes, the first at 2000: the spike at 1000 lies before the
            // region and the one at 4000, at its end, is not counted.
            Assert.Equal(2, data[5].NumberOfSpikes);
            Assert.Equal(2000, data[5].RelativeTimestampOfFirstSpike);
            Assert.Equal(2000, data[5].MeanSpikeFrequency, 6);
        }

        [Fact]
        public void SpikeAnalyzerGivesIntervalsAndBinCountsOfTheTimestampsItReceives()
        {
            var analyzer = new Analyzer();
            analyzer.AddAnalyzer(3);
            // As the expected bin ends show, a BinTime of 100,000,000 gives bins 100,000 apart in
            // time-stamp units, that is 100 ms.
            analyzer.SetSettings(new SpikeAnalyzerSettings { BinTime = 100000000 });
            analyzer.Reset();
            analyzer.SetStartTimeForFirstBin(0);

            // One block for channel 3 covering 0 to 250 ms.
            var args = new SpikeTimestampsEventArgs(new StreamID(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spikes", Guid.NewGuid()), new DataTimeStamp(3, 0, 250000, false, Spikes(10, 30, 60, 120, 210)));
            analyzer.AnalyzeSpikes(args, out var spikes, out var bins);

            // The first spike has no interval before it, hence NaN. The others are 20, 30, 60 and
            // 90 ms apart, and 1 / 20 ms gives the 50 Hz checked next.
            Assert.Equal(new[] { double.NaN, 20000, 30000, 60000, 90000 }, spikes.AnalyzerData.Select(d => d.isi));
            Assert.Equal(50, spikes.AnalyzerData[1].frequency, 6);
            // Spikes at 10, 30 and 60 ms fall in the first bin and 120 ms in the second. The bin
            // from 200 to 300 ms is not closed at 250 ms, so 210 ms is not reported yet.
            Assert.Equal(new[] { 3.0, 1.0 }, bins.AnalyzerData.Select(d => d.number));
            Assert.Equal(new long[] { 100000, 200000 }, bins.AnalyzerData.Select(d => d.timestamp));
            Assert.Equal(5, analyzer.GetTotalNumberOfSpikes(3));
            Assert.Equal(1, analyzer.GetHistogram(3)[2]);
        }

        [Fact]
        public void SpikeAnalyzerClosesTheBinsOfSilentChannelsAndAfterTheLastSpikeAtTheProgress()
        {
            // Bins of 200 ms, packets of 100 ms; a block only for a channel that spiked.
            var analyzer = new Analyzer();
            var bins = new Dictionary<int, List<SpikeAnalyzerData>>();
            foreach (int id in new[] { 0, 1, 2 })
            {
                analyzer.AddAnalyzer(id);
                bins[id] = new List<SpikeAnalyzerData>();
            }

            analyzer.SetSettings(new SpikeAnalyzerSettings { BinTime = 200000000 });
            analyzer.Reset();
            analyzer.SetStartTimeForFirstBin(0);
            var stream = new StreamID(EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, "Spikes", Guid.NewGuid());
            var blocks = new Dictionary<long, (int id, long from, long[] milliseconds)[]>
            {
                { 100, new[] { (0, 0L, new long[] { 50 }) } },
                { 200, new[] { (0, 100L, new long[] { 150 }), (1, 0L, new long[] { 120 }) } },
                { 500, new[] { (0, 200L, new long[] { 450 }) } },
            };

            for (long progress = 100; progress <= 1000; progress += 100)
            {
                foreach (var (id, from, milliseconds) in blocks.TryGetValue(progress, out var packet) ? packet : new (int, long, long[])[0])
                {
                    // Each block spans from its start to the current progress; the bins it closes
                    // are kept for its channel.
                    analyzer.AnalyzeSpikes(new SpikeTimestampsEventArgs(stream, new DataTimeStamp(id, from * 1000, progress * 1000, false, Spikes(milliseconds))), out _, out var binEvent);
                    bins[id].AddRange(binEvent.AnalyzerData);
                }

                // Bins of channels that sent no block are closed here, up to the progress.
                foreach (var missing in analyzer.GetAnalyzerDataForMissingBins(progress * 1000))
                {
                    bins[missing.Key].AddRange(missing.Value.AnalyzerData);
                }
            }

            // Whether a channel spiked or not, every channel ends with the same five bins ending
            // at 200 to 1000 ms.
            Assert.All(bins.Values, b => Assert.Equal(new long[] { 200000, 400000, 600000, 800000, 1000000 }, b.Select(d => d.timestamp)));
            // Channel 0 has 50 and 150 ms in its first bin and 450 ms in its third.
            Assert.Equal(new[] { 2.0, 0, 1, 0, 0 }, bins[0].Select(d => d.number));
            Assert.Equal(new[] { 1.0, 0, 0, 0, 0 }, bins[1].Select(d => d.number));
            Assert.Equal(new[] { 0.0, 0, 0, 0, 0 }, bins[2].Select(d => d.number));
            // Two spikes in a 0.2 s bin is 10 per second.
            Assert.Equal(10, bins[0][0].frequency, 6);
        }

        /// <summary>
        /// A stream of the electrodes 1, 2 and 3 at 10 kHz, of which 1 and 2 are selected.
        /// </summary>
        private static SampledDataStreamSettings Electrodes(EnStreamType type, EnStreamSpecificType specificType, InfoStreamBase info)
        {
            var stream = new SampledDataStreamSettings(type, specificType, "Electrodes", true)
            {
                InfoStream = info,
                MeaLayout = MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 1, "A" }, { 2, "B" }, { 3, "C" } }, "Test", 3),
            };
            // This rate is read from the stream; one test lowers it to 500 Hz after building the
            // stream.
            stream.PhysicalUnitInfoHandler.SetSampleRate(SampleRate);
            stream.ChannelStateMap.Add(1, ChannelStateMap.EnChannelState.Selected);
            stream.ChannelStateMap.Add(2, ChannelStateMap.EnChannelState.Selected);
            // Channel 3 is in the stream but deselected, so the instruments leave it out.
            stream.ChannelStateMap.Add(3, ChannelStateMap.EnChannelState.Deselected);
            return stream;
        }

        /// <summary>
        /// Links a source of the stream to the instrument as InstrumentControl links them: the in
        /// port of the stream's type is asked, then connected, which hands the instrument
        /// ConnectionAdded.
        /// </summary>
        private static void Connect(DataProcessingInstrument instrument, StreamSettings stream)
        {
            // A GalteLioTestInstrument with a single out port of unlimited multiplicity serves as
            // the source.
            var source = new GalteLioTestInstrument();
            source.Ports.AddDataOutPort(source, EnPortMultiplicity.Unlimited, stream);
            DataOutPort outPort = source.Ports.GetDataOutPorts().Last();
            DataInPort inPort = instrument.Ports.GetDataInPort(outPort.ID.StreamType, outPort.ID.StreamSpecificType);
            Assert.True(inPort.CanConnectToOutPort(outPort).IsOK());
            inPort.HandleConnectToOutPort(instrument, outPort, false, null);
        }

        /// <summary>
        /// The filter as far as Mono loads it: FilterInstrument (020) overrides the WPF LoadUI, so
        /// its base runs here with what FilterInstrument adds for a single array, its one set of
        /// filter parameters and a start that sets up the filters (its resume's SetDspFilter).
        /// </summary>
        private class FilterOfOneArray : FilterInstrumentBase
        {
            public FilterOfOneArray()
            {
                InitializeStreams();
                Settings = new FilterSettings();
            }

            /// <summary>
            /// Every array uses the first filter parameter set, the same set a test changes through
            /// FilterSettings.
            /// </summary>
            public override FilterParameter GetFilterParameter(int arrayIndex) => FilterSettings.FilterParameters.First().Value;

            /// <summary>
            /// Exposes the protected GetFilteredData.
            /// </summary>
            public DataPacketEventArgs Filter(RawDataPacket<int> packet) => GetFilteredData(packet);

            /// <summary>
            /// What FilterInstrument does when its settings change: the factor for the input rate,
            /// checked against the filter families of its view model.
            /// </summary>
            public void UpdateDownSampling(decimal inputSampleRate)
            {
                filterInstrumentViewModel = new FilterViewModelWithoutView(this);
                SetDownSampleFactor(inputSampleRate);
            }

            private class FilterViewModelWithoutView : FilterInstrumentViewModelBase
            {
                public FilterViewModelWithoutView(FilterInstrumentBase filter) : base(filter)
                {
                }

                public override void ThemeChanged(NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme oldTheme, NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme newTheme)
                {
                }
            }

            protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout)
            {
            }

            /// <summary>
            /// The start returns what SetDspFilter returns, so a filter it cannot build fails
            /// StartDataProcessing with the message from SetDspFilter.
            /// </summary>
            protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args) => SetDspFilter();

            protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished) => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoSuspendDataProcessing() => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds) => ResultTuple.CreateOkTuple();

            protected override void DoContinuousWork(DataEventArgs dataArgs)
            {
            }

            public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
            {
                // Every stream change is passed on to the out port.
                notifyOutPort = true;
            }
        }

        [Fact]
        public void FilterFiltersEachSelectedChannelOfAPacketAndLeavesOutTheOthers()
        {
            // Its default filter: a second-order Butterworth high-pass at 200 Hz.
            var filter = new FilterOfOneArray();
            Connect(filter, Electrodes(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, new InfoStreamAnalog()));
            Assert.True(filter.StartDataProcessing(false, null).IsOK());
            int[] offset = Enumerable.Repeat(1000, 2000).ToArray();
            int[] sine = Enumerable.Range(0, 2000).Select(i => (int)(1000 * Math.Sin(2 * Math.PI * 2000 * i / SampleRate))).ToArray();
            // 2000 samples at 10 kHz span 0.2 s, matching the packet's 0 to 200,000. Channel 3 is
            // deselected and channel 42 is not in the stream.
            var raw = new RawDataPacket<int>(0, 200000, new[] { (1, offset), (2, sine), (3, offset), (42, offset) }.ToDictionary(c => c.Item1, c => new DataChunk<int>(c.Item1, 0, false, c.Item2)));

            var filtered = filter.Filter(raw);

            Assert.Equal(filter.Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings.StreamID, filtered.StreamID);
            Assert.Equal((0L, 200000L), (filtered.DataPacket.From, filtered.DataPacket.To));
            Assert.Equal(new[] { 1, 2 }, filtered.DataPacket.Data.Keys.OrderBy(k => k));
            // The high-pass takes the constant level of 1000 down to about 0.
            Assert.InRange(filtered.DataPacket.Data[1].Data.Last(), -1, 1);
            // After the first 1000 samples, the 2 kHz sine is well above the cut-off and keeps its
            // amplitude of about 1000.
            Assert.InRange(filtered.DataPacket.Data[2].Data.Skip(1000).Max(), 950, 1050);
            // The raw packet stays as it came, for the other instruments it reaches.
            Assert.All(raw.Data[1].Data, v => Assert.Equal(1000, v));
        }

        [Fact]
        public void FilterWithACutoffAtNyquistFailsTheStartWithTheReason()
        {
            // The cut-off spinner's top value, 5000 Hz, is Nyquist at 10 kHz.
            var filter = new FilterOfOneArray();
            filter.FilterSettings.FilterParameters.First().Value.Frequency = 5000;
            Connect(filter, Electrodes(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, new InfoStreamAnalog()));

            ResultTuple result = filter.StartDataProcessing(false, null);

            Assert.False(result.IsOK());
            Assert.Equal("The filter frequency must lie between 0 and half the sample rate", result.Message);
        }

        [Fact]
        public void FilterDownSamplingAnInputBelow1kHzKeepsEverySample()
        {
            // 500 Hz with the default high-pass at 200 Hz: the output rate is raised to 1000 Hz,
            // above the input rate, so there is nothing to leave out.
            var filter = new FilterOfOneArray();
            var stream = Electrodes(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, new InfoStreamAnalog());
            stream.PhysicalUnitInfoHandler.SetSampleRate(500);
            Connect(filter, stream);
            Assert.True(filter.StartDataProcessing(false, null).IsOK());
            filter.FilterSettings.DownSamplingEnabled = true;
            filter.UpdateDownSampling(500);
            // 100 samples per selected channel, all zero.
            var raw = new RawDataPacket<int>(0, 200000, new[] { 1, 2 }.ToDictionary(id => id, id => new DataChunk<int>(id, 0, false, new int[100])));

            var filtered = filter.Filter(raw);

            // Down-sampling stays enabled, but with nothing to leave out every channel keeps its
            // 100 samples.
            Assert.True(filter.FilterSettings.DownSamplingEnabled);
            Assert.All(filtered.DataPacket.Data.Values, chunk => Assert.Equal(100, chunk.Data.Length));
        }

        [Fact]
        public void NotchRemovesItsFrequencyAndAFilterRefusesACutoffAboveNyquist()
        {
            // A 50 Hz notch at 10 kHz; Process filters the array in place.
            var notch = FilterFactoryNet.CreateFilter(FamilyType.Notch, FilterType.None, new ParamsNet { SampleRate = SampleRate, Frequency = 50 });
            var mains = Enumerable.Range(0, 20000).Select(i => (int)(1000 * Math.Sin(2 * Math.PI * 50 * i / SampleRate))).ToArray();
            notch.Process(mains);
            // After 1.5 s of the 2 s signal, the 1000-high 50 Hz sine is down to at most 30.
            Assert.InRange(mains.Skip(15000).Max(), 0, 30);

            // A cut-off of 6000 Hz lies above Nyquist, which is 5000 Hz at 10 kHz.
            Assert.Throws<ArgumentException>(() => FilterFactoryNet.CreateFilter(FamilyType.Bessel, FilterType.Low_Pass, new ParamsNet { SampleRate = SampleRate, Frequency = 6000, Order = 2 }));
        }

        [Fact]
        public void SpikeSorterSeparatesTwoSpikeShapesIntoTwoUnits()
        {
            var sorter = new ChannelSpikeSorter(new PcaFeatureSpace(), new GMeans(0.001)) { MostDiscriminantSubspaceDimension = 3 };
            // A fixed seed makes the noise, and so the sorting, the same in every run.
            var random = new Random(1);
            // A dip centred on sample 10 with a depth of 100 or 300, plus noise from -5 to 5; the
            // upper bound of Next is exclusive.
            int[] Shape(int depth) => Enumerable.Range(0, 30).Select(i => (int)(-depth * Math.Exp(-(i - 10) * (i - 10) / 8.0) + random.Next(-5, 6))).ToArray();
            for (int i = 0; i < 50; i++)
            {
                // Even time stamps get the shallow shape and odd ones the deep shape, so parity
                // tells which shape each spike had.
                sorter.AddSpike(new Spike { Cutout = Shape(i % 2 == 0 ? 100 : 300), Timestamp = i });
            }

            // At most four units are allowed, but the two shapes must end up in exactly two units,
            // one each.
            var sorted = sorter.Sort(4);

            var small = sorted.Where(s => s.Timestamp % 2 == 0).Select(s => s.UnitID).Distinct().ToList();
            var large = sorted.Where(s => s.Timestamp % 2 == 1).Select(s => s.UnitID).Distinct().ToList();
            Assert.Single(small);
            Assert.Single(large);
            Assert.NotEqual(small[0], large[0]);
            // A new deep spike must be assigned the deep shape's unit.
            Assert.Equal(large[0], sorter.GetUnit(new Spike { Cutout = Shape(300) }));
        }

        [Fact]
        public void SweepsAverageTheLastSweepsOfEachChannel()
        {
            // Five sweeps of 300 samples on two channels, averaged over the last five as SweepsBase
            // averages each channel: channel 10 holds a pulse of -50 µV, channel 11 10 µV times the
            // number of the sweep.
            var averagers = new[] { 10, 11 }.ToDictionary(hw => hw, hw => new Averager(AverageType.AverageLastN, 5));
            for (int sweep = 1; sweep <= 5; sweep++)
            {
                // IsCompleted stays false until the fifth sweep has been added.
                Assert.False(averagers[10].IsCompleted);
                var pulse = new int[300];
                pulse[150] = -50;
                averagers[10].AddItem(pulse);
                averagers[11].AddItem(Enumerable.Repeat(10 * sweep, 300).ToArray());
            }

            Assert.All(averagers.Values, a => Assert.True(a.IsCompleted));
            Assert.Equal(5, averagers[11].GetNumberOfSamples());
            long[] mean = averagers[11].GetMean();
            // The mean of 10, 20, 30, 40 and 50 is 30 at every sample.
            Assert.All(mean, m => Assert.Equal(30, m));
            Assert.All(averagers[11].GetStdDeviation(mean), s => Assert.Equal(15, s));
            Assert.Equal(-50, averagers[10].GetMean()[150]);
            // Channel 10's pulse is the same in every sweep, so its standard deviation is 0.
            Assert.Equal(0, averagers[10].GetStdDeviation(averagers[10].GetMean())[150]);

            // A sixth sweep replaces the first.
            averagers[11].AddItem(Enumerable.Repeat(60, 300).ToArray());
            // The window now holds 20 to 60, whose mean is 200 / 5 = 40.
            Assert.Equal(40, averagers[11].GetMean()[0]);
        }

        [Fact]
        public void SweepAnalyzerMeasuresTheRegionsBeforeAndAfterTheTriggerAndThePairedPulseRatio()
        {
            // 10 kHz, the sweep beginning 10 ms before the trigger, as SweepsBase sets its PreInterval;
            // a negative pulse of -100 µV 5 ms before the trigger and one of -50 µV 5 ms after it, each
            // falling over 1 ms.
            var samples = new double[300];
            // Each dip falls by one step per sample for 10 samples. At 10 kHz, one sample is 100
            // µs and the trigger sits at sample 100.
            for (int i = 0; i < 10; i++)
            {
                samples[40 + i] = -10 * (i + 1);
                samples[140 + i] = -5 * (i + 1);
            }

            // One region from 10 ms before the trigger to the trigger and one from the trigger to
            // 20 ms after, in nanoseconds.
            var rois = new List<Roi> { new Roi(-10000000, 0), new Roi(0, 20000000) };
            var events = SweepAnalyzerAlgorithm.AnalyzeSweep(4, 123, samples, 10, 100, rois);

            // One result for each region plus a third holding the paired-pulse values.
            Assert.Equal(3, events.Count);
            Assert.Equal(-100, events[0].ParameterValues[EnSweepAnalyzerParameter.Minimum]);
            // The first minimum is at sample 49, and (49 - 100) × 100 µs = -5100. The second is at
            // sample 149, giving 4900.
            Assert.Equal(-5100, events[0].ParameterValues[EnSweepAnalyzerParameter.TimeMinimum]);
            Assert.Equal(100, events[0].ParameterValues[EnSweepAnalyzerParameter.PeakPeak]);
            Assert.Equal(-50, events[1].ParameterValues[EnSweepAnalyzerParameter.Minimum]);
            Assert.Equal(4900, events[1].ParameterValues[EnSweepAnalyzerParameter.TimeMinimum]);
            // The area is the sum of -10 to -100, which is -550, times 0.1 ms: -55.
            Assert.Equal(-55, events[0].ParameterValues[EnSweepAnalyzerParameter.Area], 6);
            // From 10 % to 90 % of the -100 dip, the signal goes from -10 to -90 over 8 samples
            // (0.8 ms): -80 / 0.0008 s = -100,000.
            Assert.Equal(-100000, events[0].ParameterValues[EnSweepAnalyzerParameter.Slope1090], 0);
            Assert.Equal(500, events[2].ParameterValues[EnSweepAnalyzerParameter.PairedPulseMinimum], 6);
        }

        [Fact]
        public void SweepAnalyzerGivesNoValuesForARegionOutsideTheSweep()
        {
            // The region from 5 to 6 ms lies past the end of a 10-sample sweep, so it has no
            // values and Maximum is NaN.
            var events = SweepAnalyzerAlgorithm.AnalyzeSweep(4, 0, new double[10], 0, 100, new List<Roi> { new Roi(5000000, 6000000) });

            Assert.True(double.IsNaN(Assert.Single(events).ParameterValues[EnSweepAnalyzerParameter.Maximum]));
        }

        [Fact]
        public void RecorderNamesItsFileAfterPrefixBaseNameAndSuffixAndReadsItsSettingsBack()
        {
            var settings = new RecorderSettings { BaseFileName = "Run", PathToDataFiles = "data", Suffix = EnFilenamePrefixSuffix.Date, AllInOneFile = true };

            string path = settings.CreateActualFileNameWithPath();

            // With a date suffix, the name is the base name, an underscore and the current date as
            // yyyy-MM-dd, under the data path.
            Assert.Equal(System.IO.Path.Combine("data", "Run_" + DateTime.Now.ToString("yyyy-MM-dd")), path);
            // With SkipFileNameCreation set, ActualFileName is used as given.
            settings.SkipFileNameCreation = true;
            settings.ActualFileName = "Given";
            Assert.Equal(System.IO.Path.Combine("data", "Given"), settings.CreateActualFileNameWithPath());

            var read = new RecorderSettings();
            // LoadFromXmlString needs the settings wrapped in a Recorder element.
            Assert.True(read.LoadFromXmlString("<Recorder>" + settings.GetXmlString() + "</Recorder>").IsOK());
            Assert.Equal("Run", read.BaseFileName);
            Assert.True(read.AllInOneFile);
            Assert.Equal(EnFilenamePrefixSuffix.Date, read.Suffix);
            // A trigger setup exists after loading even though none was set.
            Assert.NotNull(read.TriggerSetup);
        }

        /// <summary>
        /// The recorder as far as Mono loads it: Recorder (021) adds to its base only its WPF view
        /// and the name of its original file.
        /// </summary>
        private class RecorderWithoutView : RecorderBase
        {
            public RecorderTriggerSetupViewModel Triggers => recorderViewModel.TriggerSetupViewModel;

            public TriggerSetup Setup => triggerSetups.First();

            /// <summary>
            /// No test here sets an original file name; a call would throw.
            /// </summary>
            public override void SetOriginalFileName(string originalFileName) => throw new NotSupportedException();

            protected override void SetOriginalFileNameInExperimentElement(System.Xml.Linq.XElement experimentElement)
            {
            }
        }

        private static Tuple<NorneMex.Core.ExtensionDefinitions.IBranelorExtensionMetadata, IMultichannelSuiteInstrument> Listed(string uniqueName, IMultichannelSuiteInstrument instrument)
        {
            // A new GUID for each listed instrument; the unique name is what the instrument
            // control lists it by.
            var metadata = new NorneMex.Core.ExtensionDefinitions.BranelorExtensionMetadataAttribute { UniqueName = uniqueName, DisplayName = uniqueName, Guid = Guid.NewGuid().ToString(), DeviceCategory = "None" };
            return Tuple.Create((NorneMex.Core.ExtensionDefinitions.IBranelorExtensionMetadata)metadata, instrument);
        }

        [Fact]
        public void LinkedRecorderTakesTheStreamsAsInputAndOffersTheEventsNamedAfterTheirInstrumentUntilUnlinked()
        {
            // An acquisition's electrodes and its feedback events, linked as InstrumentControl links them.
            var events = new StreamSettings(EnStreamType.Event, EnStreamSpecificType.DigitalEventMe2100Feedback, "Feedback Events")
            {
                InfoStream = new InfoStreamEvent { Entities = { new InfoEvent { ID = 1, Label = "Feedback 1 On", RawDataType = enRawDataType.Int } } },
            };
            var source = new GalteLioTestDataSource();
            source.Ports.AddDataOutPort(source, EnPortMultiplicity.Unlimited, Electrodes(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, new InfoStreamAnalog()));
            source.Ports.AddDataOutPort(source, EnPortMultiplicity.Unlimited, events);
            var recorder = new RecorderWithoutView();
            // Both recorders here get their environment before Initialize.
            recorder.SetGlobalEnvironment(new NorneMex.Utilities.GlobalEnvironment("Tests", new Version(1, 0), ProcessorArchitecture.MSIL));
            Assert.True(recorder.Initialize(System.IO.Path.GetTempPath(), "1.0", System.IO.Path.GetTempPath(), 10, false).IsOK());
            bool? hasValidInput = null;
            // Keeps HasValidInput from the last input change.
            recorder.EvtRecorderInputChanged += e => hasValidInput = e.HasValidInput;
            var control = new GalteLio.InstrumentManagement.InstrumentControl();
            Assert.True(control.AddInstrument(Listed("TestSource", source), false, null).IsOK());
            Assert.True(control.AddInstrument(Listed("Recorder", recorder), false, null).IsOK());

            Assert.True(control.ConnectDataProcessingInstruments(source, EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, recorder, null, out _).IsOK());
            // Linking the electrode stream is enough to give the recorder valid input.
            Assert.True(hasValidInput);
            Assert.True(control.ConnectDataProcessingInstruments(source, EnStreamType.Event, EnStreamSpecificType.DigitalEventMe2100Feedback, recorder, null, out _).IsOK());
            // The trigger choice names the event stream with the instance of the instrument sending it.
            Assert.Equal("Feedback Events (1)", Assert.Single(recorder.Triggers.TriggerStreamEntityInfos.Infos).DisplayName);
            // The event shown as chosen is the one the trigger setup holds.
            Assert.Equal(1, recorder.Setup.StartTriggerConfiguration.EventEntityIDStart);

            // Removing the event link must take the event stream's entities off the trigger
            // choices.
            Assert.True(control.DisconnectInstruments(control.GetConnections().Single(c => c.OutPortID.StreamType == EnStreamType.Event)).IsOK());
            Assert.Empty(recorder.Triggers.TriggerStreamEntityInfos.Infos);
        }

        [Fact]
        public void RecorderLinkRestoredFromASavedSetupFindsTheSavedStreamOfTheInstrumentSendingIt()
        {
            // The acquisition's electrodes linked to the recorder, and the setup saved.
            var (control, source, recorder) = RecorderDiagram(null, null);
            Assert.True(control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, recorder.Item2, null, out _).IsOK());
            var connection = control.GetConnections().Single();

            // Loaded into a new diagram: its instruments keep their saved IDs, the recorder its settings.
            var (loadedControl, loadedSource, loadedRecorder) = RecorderDiagram(source, recorder);
            // The saved connection names the saved instrument IDs, which the new instruments took
            // through SetID, so it can be added and linked again.
            loadedControl.AddConnection(connection);
            Assert.True(loadedControl.ConnectDataProcessingInstrumentsFromConnection(connection).IsOK());

            // The saved stream, of the same instrument, is the one linked now: it is recorded, once.
            TriggerSetup setup = ((RecorderWithoutView)loadedRecorder.Item2).Setup;
            // The setup holds exactly one stream, and it belongs to the loaded source.
            Assert.Equal(loadedSource.Item2.ID, Assert.Single(setup.GetAllStreamIDs()).StreamID.SourceInstrumentID);
            Assert.True(setup.IsContinuousStream(loadedSource.Item2.Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings.StreamID));
        }

        private static (GalteLio.InstrumentManagement.InstrumentControl control, Tuple<NorneMex.Core.ExtensionDefinitions.IBranelorExtensionMetadata, IMultichannelSuiteInstrument> source,
            Tuple<NorneMex.Core.ExtensionDefinitions.IBranelorExtensionMetadata, IMultichannelSuiteInstrument> recorder) RecorderDiagram(
            Tuple<NorneMex.Core.ExtensionDefinitions.IBranelorExtensionMetadata, IMultichannelSuiteInstrument> savedSource,
            Tuple<NorneMex.Core.ExtensionDefinitions.IBranelorExtensionMetadata, IMultichannelSuiteInstrument> savedRecorder)
        {
            // Loading needs both the saved source and the saved recorder; only the source is
            // checked.
            bool load = savedSource != null;
            var source = new GalteLioTestDataSource();
            source.Ports.AddDataOutPort(source, EnPortMultiplicity.Unlimited, Electrodes(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, new InfoStreamAnalog()));
            var recorder = new RecorderWithoutView();
            if (load)
            {
                // The saved recorder's settings are applied first, then both instruments take the
                // saved instance IDs.
                Assert.True(recorder.SetSettingsFromXmlString(savedRecorder.Item2.Settings.GetXmlString(), null, null).IsOK());
                source.SetID(savedSource.Item1, savedSource.Item2.ID.Instance);
                recorder.SetID(savedRecorder.Item1, savedRecorder.Item2.ID.Instance);
            }

            recorder.SetGlobalEnvironment(new NorneMex.Utilities.GlobalEnvironment("Tests", new Version(1, 0), ProcessorArchitecture.MSIL));
            Assert.True(recorder.Initialize(System.IO.Path.GetTempPath(), "1.0", System.IO.Path.GetTempPath(), 10, false).IsOK());
            var control = new GalteLio.InstrumentManagement.InstrumentControl();
            // The saved metadata is reused, so the new control lists the instruments under the
            // names they had.
            var listedSource = Tuple.Create(savedSource?.Item1 ?? Listed("TestSource", source).Item1, (IMultichannelSuiteInstrument)source);
            var listedRecorder = Tuple.Create(savedRecorder?.Item1 ?? Listed("Recorder", recorder).Item1, (IMultichannelSuiteInstrument)recorder);
            // The load flag tells the control that the instruments come from a saved setup.
            Assert.True(control.AddInstrument(listedSource, load, null).IsOK());
            Assert.True(control.AddInstrument(listedRecorder, load, null).IsOK());
            return (control, listedSource, listedRecorder);
        }

        private static RawDataPacket<int> Packet(params (int id, int[] data)[] channels)
        {
            // A packet from 0 to 300 holding the given channels' samples.
            return new RawDataPacket<int>(0, 300, channels.ToDictionary(c => c.id, c => new DataChunk<int>(c.id, 0, false, c.data)));
        }

        /// <summary>
        /// Channels 1 to 3 labelled A to C; each access builds a new list.
        /// </summary>
        private static List<ChannelIdentifier> Domain => new List<ChannelIdentifier> { new ChannelIdentifier(1, "A"), new ChannelIdentifier(2, "B"), new ChannelIdentifier(3, "C") };

        [Fact]
        public void CrossChannelComplexReferenceSubtractsTheAverageOfTheReferenceChannels()
        {
            var settings = new ComplexReferenceSettings(Domain);
            // Channel 2 is matched by both ID and label. The next call matches channel 3 by label
            // alone, since ID 99 does not exist.
            Assert.True(settings.TryToAddReferenceChannel(new ChannelIdentifier(2, "B"), ComplexReferenceSettings.MatchMode.All));
            Assert.True(settings.TryToAddReferenceChannel(new ChannelIdentifier(99, "C"), ComplexReferenceSettings.MatchMode.AtLeastLabel));
            var operation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(settings);

            var output = operation.Process(Packet((1, new[] { 100, 0, 7 }), (2, new[] { 40, 10, 3 }), (3, new[] { 61, 20, 5 })), null);

            // The reference is the mean of channels 2 and 3 at each sample: 50.5, 15 and 4.
            // Channel 1 becomes 50, -15 and 3, and channel 2 becomes -10, -5 and -1.
            Assert.Equal(new[] { 50, -15, 3 }, output[1].Data);
            Assert.Equal(new[] { -10, -5, -1 }, output[2].Data);
        }

        [Fact]
        public void CrossChannelSimpleReferenceAndPairwiseOperationsSubtractTheirChannels()
        {
            var simple = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(new SimpleReferenceSettings(3, "C", Domain));
            var pairwise = new PairwiseChannelSettings();
            pairwise.AddPair(new ChannelIdentifier(1, "A"), new ChannelIdentifier(2, "B"));
            var packet = Packet((1, new[] { 10, 20 }), (2, new[] { 1, 2 }), (3, new[] { 5, 5 }));

            var referenced = simple.Process(packet, null);
            var differences = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(pairwise).Process(packet, null);

            Assert.Equal(new[] { 1, 2 }, referenced.Keys.OrderBy(k => k));
            // Channel 3 is subtracted from the others: 10 - 5 = 5 and 20 - 5 = 15. The reference
            // channel itself is left out of the output.
            Assert.Equal(new[] { 5, 15 }, referenced[1].Data);
            // The only pair gives channel 1 minus channel 2: 9 and 18.
            Assert.Equal(new[] { 9, 18 }, Assert.Single(differences).Value.Data);
            Assert.IsType<PairwiseChannelOperation>(CrossChannelOperationTypeFactory.GetCrossChannelOperationType(pairwise));
        }

        [Fact]
        public void CrossChannelSettingsKeepTheOperationOfEachArrayThroughXml()
        {
            var complex = new ComplexReferenceSettings(Domain);
            complex.TryToAddReferenceChannel(new ChannelIdentifier(3, "C"), ComplexReferenceSettings.MatchMode.ID);
            var settings = new CrossChannelInstrumentSettings();
            settings.CrossChannelOperationSettingsPerArray["MEA"] = complex;
            settings.CrossChannelOperationSettingsPerArray["Other"] = new SimpleReferenceSettings(1, "A", Domain);

            Assert.True(CrossChannelInstrumentSettings.FromXmlString(settings.GetXmlString(), out var read).IsOK());

            var readComplex = Assert.IsType<ComplexReferenceSettings>(read.CrossChannelOperationSettingsPerArray["MEA"]);
            // The complex reference keeps its one reference channel and its three-channel domain.
            Assert.Equal(3, Assert.Single(readComplex.ReferenceChannels).ID);
            Assert.Equal(3, readComplex.ChannelDomain.Count);
            Assert.Equal(1, ((SimpleReferenceSettings)read.CrossChannelOperationSettingsPerArray["Other"]).ReferenceChannel.ID);
        }

        /// <summary>Each binding of the instruments' dialogs names a public member of its view model.</summary>
        [Theory]
        [InlineData("CommonInstruments/src/CommonRecorder/TriggerConfigurationDialog/DlgTriggerConfiguration.xaml", "CommonInstruments.CommonRecorder.TriggerConfigurationDialog.DlgTriggerConfigurationViewModel, CommonInstruments", null)]
        [InlineData("CommonInstruments/src/CommonSpikeAnalyzer/SpikeAnalyzerAsciiExportDialog.xaml", "CommonInstruments.CommonSpikeAnalyzer.SpikeAnalyzerAsciiExportDialogViewModel, CommonInstruments", null)]
        public void DialogBindingsNamePublicMembersOfTheirViewModels(string xaml, string viewModel, string itemType)
        {
            // The view model type is named with its assembly, and itemType is null in both cases.
            AlnoTraTests.AssertBindingsNameMembers(xaml, viewModel, itemType);
        }

        /// <summary>
        /// The spike detector as far as Mono loads it: SpikeDetector (020) overrides the WPF
        /// LoadUI, so its base runs here as SpikeDetector sets it up, with the detector settings
        /// of its one array.
        /// </summary>
        private class SpikeDetectorOfOneArray : SpikeDetectorBase
        {
            public SpikeDetectorOfOneArray()
            {
                Settings = new SpikeDetectorSettings();
                InitializeStreams();
                // SpikeDetector's view model, which takes the detector by its WPF-bound type.
                spikeDetectorViewModel = (SpikeDetectorViewModelBase)Activator.CreateInstance(typeof(LorreNia.SybeVik.ManualEventItem).Assembly.GetType("SpikeDetectorPanelViewModel", true));
                // The view model's private spikeDetector field is set by reflection so that the
                // view model points to this instance.
                typeof(SpikeDetectorViewModelBase).GetField("spikeDetector", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(spikeDetectorViewModel, this);
                // DetectSpikes reads these stores, so they are created here empty.
                detectionDataStore = new DetectionDataStore();
                rawDataPackets = new List<RawDataPacket<int>>();
                mapChannelIdToTimestampId = new Dictionary<int, int>();
                mapChannelIdToSegmentId = new Dictionary<int, int>();
            }

            public DetectionDataStore Store => detectionDataStore;

            public List<RawDataPacket<int>> Packets => rawDataPackets;

            /// <summary>
            /// Feeds the noise statistics that CalcAbsoluteThresholdsFromStatistics turns into
            /// thresholds.
            /// </summary>
            public void Measure(RawDataPacket<int> packet) => AddDataToStatisticalValEstimates(packet);

            public Dictionary<int, List<long>> Detect(int index, ElectrodeGains gains, out Dictionary<int, List<int[]>> cutouts)
            {
                DetectSpikes(index, out var timestamps, out var spikeCutouts, gains);
                // Each cut-out's samples are copied into an array, keyed by channel.
                cutouts = spikeCutouts.ToDictionary(c => c.Key, c => c.Value.Select(cutout => cutout.Data.ToArray()).ToList());
                return timestamps;
            }

            /// <summary>
            /// Every array uses the single entry of the detector settings.
            /// </summary>
            public override SpikeDetectorParameter GetDetectorSettings(int arrayIndex) => SpikeDetectorSettings.DetectorSettings.Values.First();

            public override void RemeasureStatisticalValues(bool forAllArrays)
            {
            }

            protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout)
            {
            }

            public override void RecalculateAndDrawSpikes()
            {
            }

            public override void UpdateSpikeDetectorSettings()
            {
            }

            protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args) => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished) => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoSuspendDataProcessing() => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds) => ResultTuple.CreateOkTuple();

            protected override void DoContinuousWork(DataEventArgs dataArgs)
            {
            }

            public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
            {
                notifyOutPort = true;
            }
        }

        [Fact]
        public void SpikeDetectorFindsTheSpikesOfTheSelectedChannelsBeyondTheThresholdItSetsFromTheirNoise()
        {
            // Defaults: a falling threshold at 5 standard deviations of the noise, 3 ms dead time,
            // cut-outs from 1 ms before to 2 ms after a spike; 10 kHz, 0.5 µV a step.
            var detector = new SpikeDetectorOfOneArray();
            Connect(detector, Electrodes(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, new InfoStreamAnalog()));
            var gains = new ElectrodeGains();
            foreach (int id in new[] { 1, 2, 3 })
            {
                // 0.5 µV per step with no offset, for all three electrodes.
                gains.CalibrationData[id] = new ChannelCalibrationData(0.5, 0);
            }

            // 100 samples span 10,000 time units, so frame f of a packet is at from + 100 × f.
            RawDataPacket<int> Packet(long from, Func<int, int[]> data) => new RawDataPacket<int>(from, from + 10000, new[] { 1, 2, 3 }.ToDictionary(id => id, id => new DataChunk<int>(id, from, false, data(id))));
            int[] Samples(int level, params (int frame, int value)[] dips)
            {
                int[] samples = Enumerable.Repeat(level, 100).ToArray();
                foreach (var (frame, value) in dips)
                {
                    samples[frame] = value;
                }

                return samples;
            }

            // As SpikeDetector measures the noise (±20 steps: a threshold of -101 steps), then sets
            // the thresholds, then takes each packet once the next has come.
            detector.Measure(Packet(0, id => Enumerable.Range(0, 100).Select(i => i % 2 == 0 ? 20 : -20).ToArray()));
            detector.CalcAbsoluteThresholdsFromStatistics(true, true, gains);
            // On channel 2, the dip to -80 does not cross the -101 threshold, but the dip at frame
            // 95 does (9500). Channels 1 and 3 dip at frames 30, 55 and 70, but channel 3 is
            // deselected.
            var first = Packet(0, id => id == 2 ? Samples(0, (50, -80), (95, -300)) : Samples(0, (30, -300), (55, -300), (70, -300)));
            // The second packet starts at 10,000. Channel 2 sits at level 7 and dips at frames 10
            // and 40 (11,000 and 14,000).
            detector.Packets.AddRange(new[] { first, Packet(10000, id => Samples(id == 2 ? 7 : 0, (10, -300), (40, -300))) });
            // Each channel starts with no dead time pending and no previous value.
            foreach (int id in first.Data.Keys)
            {
                detector.Store.nextDetectionTimeStamp[id] = 0;
                detector.Store.lastMeasuredValue[id] = null;
            }

            // Packet 0 is detected with packet 1 already there, so cut-outs near its end can reach
            // into packet 1.
            var spikes = detector.Detect(0, gains, out var cutouts);
            var next = detector.Detect(1, gains, out _);

            // A spike within the dead time of the last is passed over, also across packets.
            Assert.Equal(new long[] { 3000, 7000 }, spikes[1]);
            Assert.Equal(new long[] { 9500 }, spikes[2]);
            Assert.Empty(spikes[3]);
            // Channel 2's dip at 11,000 is within 3 ms of 9500 and is skipped; 14,000 is kept.
            Assert.Equal(new long[] { 14000 }, next[2]);
            // Each cut-out is 10 samples before the spike, the spike, and 20 after: 31 samples
            // with the dip at index 10.
            Assert.All(cutouts[1], cutout => Assert.Equal(Samples(0, (10, -300)).Take(31), cutout));
            // A spike near the end of a packet is cut out of it and the next.
            int[] across = Assert.Single(cutouts[2]);
            // The spike at frame 95 is cut out from frame 85 to frame 15 of the next packet. Index
            // 14 is frame 99 (0); index 15 is the next packet's frame 0 (7); index 25 is its frame
            // 10 (-300); index 30 is its frame 15 (7).
            Assert.Equal(new[] { -300, 0, 7, -300, 7 }, new[] { across[10], across[14], across[15], across[25], across[30] });
            Assert.Equal(31, across.Length);
        }

        /// <summary>
        /// The spike sorter as far as Mono loads it: SpikeSorter (020) adds to its base only its
        /// view, whose WPF type Mono does not load.
        /// </summary>
        private class SpikeSorterWithoutView : SpikeSorterBase
        {
        }

        [Fact]
        public void ConnectedSpikeSorterMapsEachSelectedChannelsCutoutsAndSortsTwoSpikeShapesIntoTwoUnits()
        {
            // The cut-outs as the spike detector sends them: a segment for each selected channel.
            var stream = Electrodes(EnStreamType.Segment, EnStreamSpecificType.Segment, new InfoStreamSegment());
            foreach (int id in new[] { 1, 2 })
            {
                ((InfoStreamSegment)stream.InfoStream).Entities.Add(new InfoSegment { ID = id - 1, SegmentType = enSegmentType.enSpike, PreInterval = 1000, PostInterval = 2000, SourceChannels = { [id] = new InfoChannel { ID = id, ConversionFactor = 500000 } } });
            }

            var sorter = new SpikeSorterWithoutView();
            Connect(sorter, stream);

            StreamSettings sorted = sorter.Ports.GetDataOutPort(EnStreamType.Segment).OutPortStreamSettings;
            var segments = ((InfoStreamSegment)sorted.InfoStream).Entities.GetItems();
            // The sorter's out port keeps segment 0 on channel 1 and segment 1 on channel 2.
            Assert.Equal(new[] { 1, 2 }, new[] { 0, 1 }.Select(id => segments[id].SourceChannels.Single().Key));
            Assert.False(sorted.DoesNotSendProgress);

            // The start sets up a sorter for each mapped segment with the default feature space,
            // SVD. SortAndDisplayData hands each packet's results to the display through UIAction,
            // which needs WPF, so segment 1's sorter is fed here as it feeds it: the first 50
            // spikes are the templates that it sorts.
            Assert.True(sorter.StartDataProcessing(false, null).IsOK());
            // The private per-segment sorter dictionary is read by name through reflection, so
            // renaming it breaks this test.
            var sorters = (Dictionary<int, ChannelSpikeSorter>)typeof(SpikeSorterBase).GetField("channelSpikeSorter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sorter);
            Assert.Equal(new[] { 0, 1 }, sorters.Keys.OrderBy(k => k));
            var random = new Random(2);
            // 31-sample shapes match the detector's cut-out length, and seed 2 fixes the noise.
            int[] Shape(int depth) => Enumerable.Range(0, 31).Select(i => (int)(-depth * Math.Exp(-(i - 10) * (i - 10) / 8.0) + random.Next(-5, 6))).ToArray();
            for (int i = 0; i < 50; i++)
            {
                sorters[1].AddSpike(new Spike { Cutout = Shape(i % 2 == 0 ? 100 : 300), Timestamp = i });
            }

            // Results are grouped by time stamp parity: 0 for the shallow shape and 1 for the deep
            // one.
            var units = sorters[1].Sort(((SpikeSorterSettings)sorter.Settings).MaximalNumberOfUnits).ToLookup(s => s.Timestamp % 2, s => s.UnitID);

            Assert.Single(units[0].Distinct());
            Assert.Single(units[1].Distinct());
            Assert.NotEqual(units[0].First(), units[1].First());
            Assert.Equal(units[1].First(), sorters[1].GetUnit(new Spike { Cutout = Shape(300) }));
        }
    }

    /// <summary>
    /// The file names of the recorder, made by its RecorderSettings.
    /// </summary>
    public class CommonRecorderTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, created in the constructor and deleted with its
        /// contents in Dispose.
        /// </summary>
        private readonly string _dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "recorder-" + Guid.NewGuid().ToString("N"));

        public CommonRecorderTests()
        {
            System.IO.Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(_dir, true);
        }

        [Fact]
        public void AppendNumberNumbersEveryRecordingFromTheFirstOnPastThoseInTheDataFolder()
        {
            var settings = new RecorderSettings { BaseFileName = "Run", PathToDataFiles = _dir, Suffix = EnFilenamePrefixSuffix.AppendNumber };

            // With no file in the folder yet, numbering starts at 0001; creating the name does not
            // create a file.
            Assert.Equal(System.IO.Path.Combine(_dir, "Run_0001"), settings.CreateActualFileNameWithPath());
            System.IO.File.WriteAllText(System.IO.Path.Combine(_dir, "Run_0001.msrs"), string.Empty);
            // A file named like the first, with the .msrs extension, moves the number on to 0002.
            Assert.Equal(System.IO.Path.Combine(_dir, "Run_0002"), settings.CreateActualFileNameWithPath());

            settings.Suffix = EnFilenamePrefixSuffix.Date;
            settings.Prefix = EnFilenamePrefixSuffix.AppendNumber;
            settings.CreateActualFileName();
            // CreateActualFileName sets the name without the path. The number now comes first, and
            // since no file in the folder has this form, it starts again at 0001.
            Assert.Equal("0001_Run_" + DateTime.Now.ToString("yyyy-MM-dd"), settings.ActualFileName);
        }
    }
}
