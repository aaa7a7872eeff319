/*
 * Checks the LorreNia plug-in from outside, mostly through reflection. It finds every class that
 * carries the extension metadata attribute and runs the bootstrapper's private metadata check on
 * each. It feeds packets to the long-term display's view model and reads back its minimum and
 * maximum series, wires a manual trigger button to the plug-in's internal trigger state, and
 * checks each instrument view's XAML bindings against its view model. The helpers at the top build
 * packets and reach non-public members, and the tests share no mutable state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls.LongtermDisplayDisplay;
using GalteLio;
using GalteLio.PluginManagement;
using LorreNia.SolmeLix;
using LorreNia.SybeVik;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The LorreNia plug-in. Its instrument classes override the WPF LoadUI, which Mono cannot
    /// load: their metadata is read off the classes, and their processing is tested through their
    /// bases in 003 (CommonInstrumentsTests) and the first-commit classes they hand their data to,
    /// as far as Mono loads those.
    /// </summary>
    public class LorreNiaTests
    {
        /// <summary>
        /// The plug-in assembly is located through a public type it defines, so no file path is
        /// needed.
        /// </summary>
        private static readonly Assembly Plugin = typeof(ManualEventItem).Assembly;

        /// <summary>
        /// Each channel becomes one chunk keyed by its id, and every chunk starts at the packet's
        /// own start time.
        /// </summary>
        private static RawDataPacket<int> Packet(long from, long to, params (int id, int[] data)[] channels) =>
            new RawDataPacket<int>(from, to, channels.ToDictionary(c => c.id, c => new DataChunk<int>(c.id, from, false, c.data)));

        /// <summary>
        /// The check is private and static, so it is found by name and invoked with a null target;
        /// if it is renamed, GetMethod returns null and the Invoke call throws.
        /// </summary>
        private static ResultTuple CheckMetadata(IBranelorExtensionMetadata metadata) =>
            (ResultTuple)typeof(InstrumentBootstrapper).GetMethod("CheckMetadata", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { metadata });

        /// <summary>
        /// Yields the base types only, from the direct base up to object; the type itself is not
        /// included, so a class is never counted as its own ancestor.
        /// </summary>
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
                // GetTypes throws as a whole as soon as one type of the assembly fails to load.
                types = Plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The WPF controls of the plug-in do not load here; its instrument classes do.
                types = e.Types.Where(t => t != null).ToArray();
            }

            // Classes without the attribute get a null metadata value and are dropped here, so
            // only attributed classes count as instruments.
            var instruments = types.Select(t => (type: t, metadata: t.GetCustomAttribute<BranelorExtensionMetadataAttribute>())).Where(i => i.metadata != null).ToList();

            // The names are sorted ordinally before comparing, so this expected list must stay in
            // ordinal order, and it names exactly twelve instruments; adding or removing an
            // instrument means editing it.
            Assert.Equal(new[] { "BurstAnalyzer", "CrossChannelInstrument", "DigitalEventDetector", "FilterInstrument", "LongtermDisplay", "PSTH", "SpikeAnalyzer",
                "SpikeDetector", "SpikeSorter", "SweepAnalyzer", "Sweeps", "TriggerGenerator" }, instruments.Select(i => i.metadata.UniqueName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(instruments, i =>
            {
                // The check runs a second time only to build the failure message.
                Assert.True(CheckMetadata(i.metadata).IsOK(), i.metadata.UniqueName + ": " + CheckMetadata(i.metadata).Message);
                // An instrument may derive from DataProcessingInstrument through any number of
                // intermediate classes.
                Assert.Contains(typeof(DataProcessingInstrument), Ancestors(i.type));
            });
            // Parsing each Guid string throws on a malformed value, and comparing the count of
            // distinct Guids with the instrument count fails on any duplicate.
            Assert.Equal(instruments.Count, instruments.Select(i => new Guid(i.metadata.Guid)).Distinct().Count());
        }

        [Fact]
        public void LongtermDisplayShowsTheLowestAndHighestValueOfEachPacketPerElectrode()
        {
            // As LongtermDisplay builds and feeds its view model: its settings' display settings,
            // the stream's layout, the selected channels' gains, the sample rate, then each packet.
            var settings = new LongtermDisplaySettings();
            var viewModel = new LongtermDisplayViewModel(settings.LongtermDisplayDisplaySettings);
            var display = viewModel.LongtermDisplayDisplayViewModel;
            display.SetDisplaySettings(settings.LongtermDisplayDisplaySettings);
            // Only channels 10 and 11 are in the layout; channel 42 in the first packet has no
            // place in it.
            viewModel.SetLayout(true, 0, "Test", MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 10, "A" }, { 11, "B" } }, "Test", 2));
            // Gains are 0.5 for channel 10 and 2 for channel 11, both with an offset of 0.
            display.LongtermDisplayOverviewDisplayViewModel.GainValues.CalibrationData[10] = new ChannelCalibrationData(0.5, 0);
            display.LongtermDisplayOverviewDisplayViewModel.GainValues.CalibrationData[11] = new ChannelCalibrationData(2, 0);
            viewModel.ElectrodeSampleFrequency = 25000;

            // Channel 10's raw values 4, -8 and 6 become a minimum of -8 × 0.5 = -4 and a maximum
            // of 6 × 0.5 = 3; channel 11's values 1 and 3 become 2 and 6.
            viewModel.AddData(Packet(2000000, 2001000, (10, new[] { 4, -8, 6 }), (11, new[] { 1, 3 }), (42, new[] { 1 })));
            // This packet carries only channel 10, whose single value 2 gives 1 as both its
            // minimum and maximum, so channel 11 keeps a single point.
            viewModel.AddData(Packet(3000000, 3001000, (10, new[] { 2 })));

            var first = display.LongtermDisplayOverviewDisplayViewModel.GetTraceViewModelForDisplay(10).RenderableSeriesViewModels;
            var second = display.LongtermDisplayOverviewDisplayViewModel.GetTraceViewModelForDisplay(11).RenderableSeriesViewModels;
            Assert.Equal(new[] { -4.0, 1.0 }, first[LongtermDisplayOverviewDisplayViewModel.MinimumSeries].DataSeries.YValues);
            Assert.Equal(new[] { 3.0, 1.0 }, first[LongtermDisplayOverviewDisplayViewModel.MaximumSeries].DataSeries.YValues);
            // The X values are the packet start times divided by 1,000,000: 2000000 gives 2 and
            // 3000000 gives 3.
            Assert.Equal(new[] { 2.0, 3.0 }, first[0].DataSeries.XValues);
            // This relies on channel 11 having exactly two series, the minimum first and the
            // maximum second.
            Assert.Equal(new[] { 2.0, 6.0 }, second.Select(s => s.DataSeries.YValues.Single()));
            Assert.Equal(25000, display.LongtermDisplayZoomViewModel.ElectrodeSampleFrequency);
            viewModel.ClearData();
            // The series captured before ClearData are emptied in place, which shows the view
            // model keeps the same series objects across a clear.
            Assert.Equal(0, first[0].DataSeries.Count);
        }

        [Fact]
        public void AManualTriggerButtonHandsItsIndexToTheTriggerStateUntilItIsTaken()
        {
            // The trigger state type is looked up by its simple name, and with throwOnError set a
            // missing type fails here instead of giving null.
            Type stateType = Plugin.GetType("LockedState", true);
            object state = Activator.CreateInstance(stateType);
            // A snapshot is a pair of a flag and an index; before anything is set it is (false,
            // -1).
            Tuple<bool, int> Snapshot() => (Tuple<bool, int>)stateType.GetMethod("GetSnapshot").Invoke(state, null);
            var button = new ManualEventItemVm(new ManualEventItem(3, 3, "Third"));
            // The handler stores whatever index the button raises, as the trigger generator would.
            button.EvtManualEvent += index => stateType.GetMethod("SetValue").Invoke(state, new object[] { index });

            Assert.Equal(Tuple.Create(false, -1), Snapshot());
            // Executing the command raises the button's event with its item's index, which is 3
            // here.
            button.CmdManualEvent.Execute(null);

            Assert.Equal(Tuple.Create(true, 3), Snapshot());
            // Reset returns the state to (false, -1), so a trigger is taken only once.
            stateType.GetMethod("Reset").Invoke(state, null);
            Assert.Equal(Tuple.Create(false, -1), Snapshot());
        }

        /// <summary>
        /// Each <c>{Binding X}</c> of the plug-in's instrument views names a public property of the
        /// view model that the instrument makes their DataContext (WPF drops a wrong name silently);
        /// the trigger generator's rows bind to its trigger time and manual event item types.
        /// </summary>
        [Theory]
        [InlineData("LorreNia/src/LorreNia/PriteZa/BurstAnalyzerUI.xaml", "CommonInstruments.CommonBurstAnalyzer.BurstAnalyzerViewModel, CommonInstruments", null)]
        [InlineData("LorreNia/src/LorreNia/SolveNex/DigitalEventDetectorUI.xaml", "LorreNia.SolveNex.DigitalEventDetectorViewModel, LorreNia", null)]
        [InlineData("LorreNia/src/LorreNia/SyleRex/SpikeDetectorUI.xaml", "SpikeDetectorPanelViewModel, LorreNia", null)]
        [InlineData("LorreNia/src/LorreNia/MinoFen/SpikeSorterUI.xaml", "CommonInstruments.CommonSpikeSorter.SpikeSorterViewModel, CommonInstruments", null)]
        [InlineData("LorreNia/src/LorreNia/SolmeLix/LongtermDisplayUI.xaml", "LorreNia.SolmeLix.LongtermDisplayViewModel, LorreNia", null)]
        [InlineData("LorreNia/src/LorreNia/VeltaLor/TimerTriggerUI.xaml", "TriggerGeneratorViewModel, LorreNia", "TriggerGeneratorViewModel+EventTimeItem, LorreNia;LorreNia.SybeVik.ManualEventItemVm, LorreNia")]
        [InlineData("LorreNia/src/LorreNia/TelneTec/SweepAnalyzerUI.xaml", "CommonInstruments.CommonSweepAnalyzer.SweepAnalyzerViewModel, CommonInstruments", null)]
        [InlineData("LorreNia/src/LorreNia/BranelorSweeps/SweepsUI.xaml", "CommonInstruments.CommonSweeps.SweepsViewModel, CommonInstruments", null)]
        [InlineData("LorreNia/src/LorreNia/DalbeTix/SpikeAnalyzerUI.xaml", "CommonInstruments.CommonSpikeAnalyzer.SpikeAnalyzerViewModel, CommonInstruments", null)]
        [InlineData("LorreNia/src/LorreNia/SelraNor/CrossChannelInstrumentUI.xaml", "LorreNia.SelraNor.CrossChannelInstrumentViewModel, LorreNia", null)]
        [InlineData("LorreNia/src/LorreNia/VelneVel/PsthInstrumentUI.xaml", "CommonInstruments.CommonPSTH.PsthInstrumentViewModel, CommonInstruments", null)]
        [InlineData("LorreNia/src/LorreNia/MineRix/FilterInstrumentUI.xaml", "LorreNia.MineRix.FilterInstrumentViewModel, LorreNia", null)]
        public void InstrumentViewBindingsNamePublicMembersOfTheirViewModels(string xaml, string viewModel, string itemType)
        {
            // The item types arrive as one string separated by semicolons, and the "+" in a name
            // marks a nested type.
            AlnoTraTests.AssertBindingsNameMembers(xaml, viewModel, itemType);
        }
    }
}
