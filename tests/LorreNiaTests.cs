using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.DataDisplay;
using BranelorDisplayControls.DigitalInDisplay;
using BranelorDisplayControls.FilterDisplay;
using BranelorDisplayControls.LongtermDisplayDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay;
using BranelorDisplayControls.SweepsDisplay;
using BranelorUserControls.BitmaskButtonPanel;
using GalteLio;
using GalteLio.PluginManagement;
using LorreNia.SolmeLix;
using LorreNia.SybeVik;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using WelraTra.Helper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The LorreNia plug-in. Its instrument classes override members with WPF types, which Mono
    /// cannot load: their metadata is read off the classes, and their processing is tested through
    /// the classes they hand their data to.
    /// </summary>
    public class LorreNiaTests
    {
        private static readonly Assembly Plugin = typeof(ManualEventItem).Assembly;

        /// <summary>
        /// Electrodes 10 to 13 in two rows and two columns: 10 and 11 in the first column.
        /// </summary>
        private static DisplayElectrodeArrayLayout ArrayLayout() =>
            MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 10, "A" }, { 11, "B" }, { 12, "C" }, { 13, "D" } }, "Test", 2)
                .GetDisplayElectrodeArrayLayout(0);

        private static RawDataPacket<int> Packet(long from, long to, params (int id, int[] data)[] channels) =>
            new RawDataPacket<int>(from, to, channels.ToDictionary(c => c.id, c => new DataChunk<int>(c.id, from, false, c.data)));

        private static ResultTuple CheckMetadata(IBranelorExtensionMetadata metadata) =>
            (ResultTuple)typeof(InstrumentBootstrapper).GetMethod("CheckMetadata", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { metadata });

        private static IEnumerable<Type> Ancestors(Type type)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType)
            {
                yield return t;
            }
        }

        [Fact]
        public void EveryInstrumentOfThePluginIsFoundAndItsMetadataAccepted()
        {
            Type[] types;
            try
            {
                types = Plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The WPF controls of the plug-in do not load here; its instrument classes do.
                types = e.Types.Where(t => t != null).ToArray();
            }

            var instruments = types.Select(t => (type: t, metadata: t.GetCustomAttribute<BranelorExtensionMetadataAttribute>())).Where(i => i.metadata != null).ToList();

            Assert.Equal(new[] { "BurstAnalyzer", "CrossChannelInstrument", "DigitalEventDetector", "FilterInstrument", "LongtermDisplay", "PSTH", "SpikeAnalyzer",
                "SpikeDetector", "SpikeSorter", "SweepAnalyzer", "Sweeps", "TriggerGenerator" }, instruments.Select(i => i.metadata.UniqueName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(instruments, i =>
            {
                Assert.True(CheckMetadata(i.metadata).IsOK(), i.metadata.UniqueName + ": " + CheckMetadata(i.metadata).Message);
                Assert.Contains(typeof(DataProcessingInstrument), Ancestors(i.type));
            });
            Assert.Equal(instruments.Count, instruments.Select(i => new Guid(i.metadata.Guid)).Distinct().Count());
        }

        [Fact]
        public void FilterDisplayShowsRawAndFilteredDataOfTheLayoutsElectrodesInMicroVolt()
        {
            var display = new FilterDisplayViewModel(new FilterDisplaySettings()) { ElectrodeSampleRate = 10000, FilteredElectrodeSampleRate = 10000, ElectrodeAdcStepFactor = 0.5m };
            display.GainValues.CalibrationData[11] = new ChannelCalibrationData(2, 0);
            display.SetChannelLayout(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(ArrayLayout()), true, false, false);
            display.ResetFocusedChannel();
            var filter = FilterFactoryNet.CreateFilter(FamilyType.Butterworth, FilterType.High_Pass, new ParamsNet { SampleRate = 10000, Frequency = 300, Order = 2 });
            var raw = Packet(1000000, 1001000, (10, Enumerable.Repeat(100, 1000).ToArray()), (11, new[] { 7, 8 }));
            var filtered = raw.Data[10].Data.ToArray();
            filter.Process(filtered);

            display.AddElectrodeData(raw, Packet(1000000, 1001000, (10, filtered)));

            Assert.Equal(new[] { 10, 11, 12, 13 }, display.DisplayItems.Select(i => i.ID).OrderBy(i => i));
            Assert.Equal(10, display.FocusedChannel);
            var trace = display.DisplayItems.Single(i => i.ID == 10).Data;
            Assert.Equal(50, trace.YValues[0]);
            Assert.Equal(1.0001, trace.XValues[1], 6);
            Assert.Equal(new double[] { 14, 16 }, display.DisplayItems.Single(i => i.ID == 11).Data.YValues);
            Assert.InRange(display.FilteredData[10].YValues.Last(), -1, 1);
            Assert.False(display.FilteredData.ContainsKey(11));
        }

        [Fact]
        public void SpikeDetectorDisplaysShowTheSpikesTheThresholdsAndTheNewestCutouts()
        {
            var thresholds = new Thresholds();
            thresholds.RisingThresholdValue[12] = 40;
            thresholds.FallingThresholdValue[12] = -40;
            var raw = new RawDataSpikeTsDisplayViewModel(new RawDataSpikeTsDisplaySetting(), thresholds) { ElectrodeAdcStepFactor = 1 };
            raw.SetChannelLayout(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(ArrayLayout()), false, false, false);
            raw.FocusedChannel = 12;

            raw.AddElectrodeData(Packet(0, 300, (12, new[] { 0, -60, 0 })), new Dictionary<int, List<long>> { { 12, new List<long> { 100 } } });
            raw.CopySpikeThresholdsToOverview();
            raw.CopySpikeThresholdToZoom();

            Assert.Equal(new long[] { 100 }, raw.SpikeTimestamps[12]);
            Assert.Equal(-60, raw.DisplayItems.Single(i => i.ID == 12).Data.YValues[1]);
            Assert.Equal(-40, raw.OverviewFallingThresholds[12]);
            Assert.Equal(40, raw.RisingSpikeThreshold);

            var cutouts = new SpikeCutoutDisplayViewModel(new SpikeCutoutDisplaySettings { NumberOfCutouts = 2 }) { ElectrodeAdcStepFactor = 0.1m };
            cutouts.AddCutoutData(new Dictionary<int, List<DataSegment<int>>>
            {
                { 12, Enumerable.Range(1, 3).Select(i => new DataSegment<int>(0, i * 1000, false, new Dictionary<int, int[]> { { 12, new[] { -10 * i } } })).ToList() }
            });

            Assert.Equal(new[] { -2.0, -3.0 }, cutouts.Cutouts[12].Select(c => c[0]));
        }

        [Fact]
        public void CrossChannelOutputDisplayHoldsSeriesOnlyOnceDataIsShown()
        {
            var output = new DataDisplayViewModel(new DataDisplaySettings());
            output.SetChannelLayout(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(ArrayLayout()), true, false, false);
            Assert.Empty(output.RenderableSeriesViewModels);

            output.AddElectrodeData(Packet(0, 100, (13, new[] { 1, 2 }), (99, new[] { 5 })));

            Assert.Single(output.RenderableSeriesViewModels);
            output.Clear();
            Assert.Empty(output.RenderableSeriesViewModels);
        }

        [Fact]
        public void SweepsDisplayOverlaysTheNewestSweepsAndShowsTheAverage()
        {
            var sweeps = new SweepsDisplayViewModel(new SweepsDisplaySettings { OverlayNumber = 2 });

            for (int i = 1; i <= 3; i++)
            {
                sweeps.AddSegmentData(5, new DataSegment<int>(0, i, false, new Dictionary<int, int[]> { { 5, new[] { i } }, { 6, new[] { -i } } }));
            }

            sweeps.AddSegmentData(7, new DataSegment<int>(0, 4, false, new Dictionary<int, int[]> { { 5, new[] { 9 } } }));
            var average = new DataAverage<int>(0, 0, 10, false, new[] { 4, 5 }, new[] { 1, 1 }, 3);
            var averages = new SweepsDisplayViewModel(new SweepsDisplaySettings());
            averages.AddAverageData(5, average);

            Assert.Equal(new[] { 2, 3 }, sweeps.SweepsOverviewDisplayViewModel.Sweeps[5].Select(s => s[0]));
            Assert.False(sweeps.SweepsOverviewDisplayViewModel.Sweeps.ContainsKey(7));
            Assert.Equal(new[] { 4, 5 }, averages.SweepsZoomDisplayViewModel.Sweeps[5].Single());
            Assert.Same(average, averages.Averages[5]);
        }

        [Fact]
        public void LongtermDisplayKeepsTheLowestAndHighestValueOfEachPacketPerElectrode()
        {
            var viewModel = new LongtermDisplayViewModel(new LongtermDisplayDisplaySettings());
            var layout = MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 10, "A" }, { 11, "B" } }, "Test", 2);
            viewModel.SetLayout(true, 0, "Test", layout);
            viewModel.LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.GainValues.CalibrationData[10] = new ChannelCalibrationData(0.5, 0);
            viewModel.ElectrodeSampleFrequency = 25000;

            viewModel.AddData(Packet(2000000, 2001000, (10, new[] { 4, -8, 6 }), (42, new[] { 1 })));

            var overview = viewModel.LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel;
            var series = overview.GetTraceViewModelForDisplay(10).RenderableSeriesViewModels;
            Assert.Equal(new[] { -4.0 }, series[LongtermDisplayOverviewDisplayViewModel.MinimumSeries].DataSeries.YValues);
            Assert.Equal(new[] { 3.0 }, series[LongtermDisplayOverviewDisplayViewModel.MaximumSeries].DataSeries.YValues);
            Assert.Equal(2.0, series[0].DataSeries.XValues[0]);
            Assert.Equal(25000, viewModel.LongtermDisplayDisplayViewModel.LongtermDisplayZoomViewModel.ElectrodeSampleFrequency);
            viewModel.ClearData();
            Assert.Equal(0, series[0].DataSeries.Count);
        }

        [Fact]
        public void DigitalEventDetectorDisplaysShowTheInputBitsAndTheEventsOfTheirTimeRange()
        {
            var input = new DigitalInputDisplayViewModel(3, new DigitalInDisplaySettings());
            input.SetSampleRate(1000);
            input.AddDigitalData(Packet(0, 3000, (0, new[] { 0b101, 0b010, 0b001 })));

            Assert.Equal(new double[] { 1, 0, 1 }, input.Bits[0].YValues);
            Assert.Equal(new double[] { 0, 1, 0 }, input.Bits[1].YValues);
            Assert.Equal(0.002, input.Bits[2].XValues[2]);

            var events = new SingleChannelEventDisplayViewModel(new SingleChannelEventDisplaySettings { TimeRangeInMicroSeconds = 1000 });
            events.AddEventData(new List<long> { 100, 1500, 2600 });
            events.CurrentToTimeStamp = 3000;

            Assert.Equal(new long[] { 2600 }, events.Events);
            events.ResetView();
            Assert.Empty(events.Events);
        }

        [Fact]
        public void BitMaskPanelReportsOnlyTheButtonsTheUserChanges()
        {
            var settings = new BitMaskButtonPanelSettings(4);
            var panel = new BitMaskButtonPanelViewModel();
            var reported = new List<BitMaskButtonPanelChangedEventArgs>();
            panel.Initialize(settings);
            panel.EvtButtonChanged += reported.Add;

            panel.Buttons[2].BitState = (int)BitMaskButtonState.SUPPRESS;
            settings.BitMaskSettings[3].BitState = (int)BitMaskButtonState.ENTER;
            panel.UpdateButtonStates(settings);

            var change = Assert.Single(reported);
            Assert.Equal((2, (int)BitMaskButtonState.SUPPRESS), (change.ButtonIndex, change.ButtonState));
            Assert.Equal(new[] { "0", "1", "2", "3" }, panel.Buttons.Select(b => b.Label));
            Assert.Equal((int)BitMaskButtonState.ENTER, panel.Buttons[3].BitState);
        }

        [Fact]
        public void AManualTriggerButtonHandsItsIndexToTheTriggerStateUntilItIsTaken()
        {
            Type stateType = Plugin.GetType("LockedState", true);
            object state = Activator.CreateInstance(stateType);
            Tuple<bool, int> Snapshot() => (Tuple<bool, int>)stateType.GetMethod("GetSnapshot").Invoke(state, null);
            var button = new ManualEventItemVm(new ManualEventItem(3, 3, "Third"));
            button.EvtManualEvent += index => stateType.GetMethod("SetValue").Invoke(state, new object[] { index });

            Assert.Equal(Tuple.Create(false, -1), Snapshot());
            button.CmdManualEvent.Execute(null);

            Assert.Equal(Tuple.Create(true, 3), Snapshot());
            stateType.GetMethod("Reset").Invoke(state, null);
            Assert.Equal(Tuple.Create(false, -1), Snapshot());
        }

        [Fact]
        public void TheFocusKeepsItsSlotInANewLayoutElseGoesToTheFirstChannel()
        {
            var old = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(ArrayLayout());
            var moved = new ChannelLayoutDescription(2, 2, new Dictionary<int, List<Tuple<int, int>>>
            {
                { 20, new List<Tuple<int, int>> { Tuple.Create(1, 1) } },
                { 21, new List<Tuple<int, int>> { Tuple.Create(0, 1) } }
            });

            Assert.Equal(20, OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(old, 13, moved));
            Assert.Equal(21, OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(old, 10, moved));
            Assert.Null(OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(old, 10, new ChannelLayoutDescription()));
            Assert.Null(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(new DisplayElectrodeArrayLayout()));

            var display = new DataDisplayViewModel(new DataDisplaySettings());
            display.SetChannelLayout(new ChannelLayoutDescription(), false, false, false);
            display.ResetFocusedChannel();
            Assert.Null(display.FocusedChannel);
        }

        [Fact]
        public void SamplesAreCalibratedWithTheOffsetOnlyWhenItIsCorrected()
        {
            var gains = new ElectrodeGains();
            gains.CalibrationData[1] = new ChannelCalibrationData(0.5, 10);

            Assert.Equal(50, OverviewZoomDisplayViewModel.ToMicroVolt(gains, 2, 1, 100));
            gains.Ge2100OffsetCorrection = true;
            Assert.Equal(45, OverviewZoomDisplayViewModel.ToMicroVolt(gains, 2, 1, 100));
            Assert.Equal(200, OverviewZoomDisplayViewModel.ToMicroVolt(gains, 2, 7, 100));
        }

        /// <summary>
        /// The thresholds a spike detector hands its display.
        /// </summary>
        private class Thresholds : IArraySpikeThresholds
        {
            public Dictionary<int, decimal> RisingThresholdValue { get; } = new Dictionary<int, decimal>();

            public Dictionary<int, decimal> FallingThresholdValue { get; } = new Dictionary<int, decimal>();
        }

        // The digital event detector: Mono does not load it (its members carry WPF types), so this
        // runs its entity rule as far as the channel state map it reads.

        [Fact]
        public void TheDigitalChannelsOfTheAcquisitionAreOnForTheDetectorsEventEntity()
        {
            // As the acquisition marks its digital channels; the detector builds its event entity
            // for the first channel in state Selected and sends progress while one is selected.
            var digital = new NorneMex.Core.Streams.ChannelStateMap();
            digital.Add(100, NorneMex.Core.Streams.ChannelStateMap.EnChannelState.VisibleEnabled);
            digital.Add(101, NorneMex.Core.Streams.ChannelStateMap.EnChannelState.VisibleEnabled);

            Assert.Equal(100, digital.ChannelIDs.First(c => c.Value == NorneMex.Core.Streams.ChannelStateMap.EnChannelState.Selected).Key);
            Assert.Equal(2, digital.GetNumberOfSelectedChannels());
        }

        /// <summary>
        /// Each <c>{Binding X}</c> of the plug-in's instrument views names a public property of the
        /// view model that the instrument makes their DataContext (WPF drops a wrong name silently);
        /// the trigger generator's rows bind to its trigger time and manual event item types.
        /// </summary>
        [Theory]
        [InlineData("020_LorreNia/src/LorreNia/PriteZa/BurstAnalyzerUI.xaml", "CommonInstruments.CommonBurstAnalyzer.BurstAnalyzerViewModel, CommonInstruments", null)]
        [InlineData("020_LorreNia/src/LorreNia/SolveNex/DigitalEventDetectorUI.xaml", "LorreNia.SolveNex.DigitalEventDetectorViewModel, LorreNia", null)]
        [InlineData("020_LorreNia/src/LorreNia/SyleRex/SpikeDetectorUI.xaml", "SpikeDetectorPanelViewModel, LorreNia", null)]
        [InlineData("020_LorreNia/src/LorreNia/MinoFen/SpikeSorterUI.xaml", "CommonInstruments.CommonSpikeSorter.SpikeSorterViewModel, CommonInstruments", null)]
        [InlineData("020_LorreNia/src/LorreNia/SolmeLix/LongtermDisplayUI.xaml", "LorreNia.SolmeLix.LongtermDisplayViewModel, LorreNia", null)]
        [InlineData("020_LorreNia/src/LorreNia/VeltaLor/TimerTriggerUI.xaml", "TriggerGeneratorViewModel, LorreNia", "TriggerGeneratorViewModel+EventTimeItem, LorreNia;LorreNia.SybeVik.ManualEventItemVm, LorreNia")]
        [InlineData("020_LorreNia/src/LorreNia/TelneTec/SweepAnalyzerUI.xaml", "CommonInstruments.CommonSweepAnalyzer.SweepAnalyzerViewModel, CommonInstruments", null)]
        [InlineData("020_LorreNia/src/LorreNia/BranelorSweeps/SweepsUI.xaml", "CommonInstruments.CommonSweeps.SweepsViewModel, CommonInstruments", null)]
        [InlineData("020_LorreNia/src/LorreNia/DalbeTix/SpikeAnalyzerUI.xaml", "CommonInstruments.CommonSpikeAnalyzer.SpikeAnalyzerViewModel, CommonInstruments", null)]
        [InlineData("020_LorreNia/src/LorreNia/SelraNor/CrossChannelInstrumentUI.xaml", "LorreNia.SelraNor.CrossChannelInstrumentViewModel, LorreNia", null)]
        [InlineData("020_LorreNia/src/LorreNia/VelneVel/PsthInstrumentUI.xaml", "CommonInstruments.CommonPSTH.PsthInstrumentViewModel, CommonInstruments", null)]
        [InlineData("020_LorreNia/src/LorreNia/MineRix/FilterInstrumentUI.xaml", "LorreNia.MineRix.FilterInstrumentViewModel, LorreNia", null)]
        public void InstrumentViewBindingsNamePublicMembersOfTheirViewModels(string xaml, string viewModel, string itemType)
        {
            AlnoTraTests.AssertBindingsNameMembers(xaml, viewModel, itemType);
        }
    }
}
