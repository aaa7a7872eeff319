using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using AlnoTra.Common2100Stimulator;
using AlnoTra.DraneDor;
using AlnoTra.FenriDex;
using AlnoTra.PellaRa;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Dispatcher;
using Branelor.RawDataFileIO;
using Branelor.StimulationTool;
using Branelor.Usb;
using GalteLio.PluginManagement;
using JaldeVia;
using NorneMex.Core.ExtensionDefinitions;
using Xunit;
using YAXLib;

// Windows Forms under Mono is not safe for controls made on several threads at once (the stimulation
// tool's views), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests that share the instrument factory and the device stand-in. They run alone: the
    /// stimulation tool is a Windows Forms control, which Mono can't build on two threads at once.
    /// </summary>
    [CollectionDefinition("InstrumentFactory", DisableParallelization = true)]
    public class InstrumentFactoryCollection
    {
    }

    /// <summary>
    /// The instruments of the plug-in show WPF controls, so Mono loads none of them: the jobs are
    /// run through the classes they hand their work to. Devices are plugged into the USB stand-in,
    /// which all tests share.
    /// </summary>
    [Collection("InstrumentFactory")]
    public class AlnoTraTests : IDisposable
    {
        /// <summary>
        /// Vendor ID of every NamedDevice the tests plug in; Plug writes the same value literally
        /// into SupportedDevices, so changing it here means changing it there too.
        /// </summary>
        private const ushort VendorId = 0x1E26;
        /// <summary>
        /// GUID of the electrode stream that WriteRecording declares; Channel3 selects it for
        /// replay, and the first replay test asserts that every packet carries it.
        /// </summary>
        private static readonly Guid ElectrodeStream = new Guid("5d1c8d7e-2b3a-4c55-9e61-0a0a0a0a0b01");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh directory;
        /// WriteRecording always uses the name run.msrd, so a second call in the same test
        /// overwrites the first file.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alnotra-" + Guid.NewGuid().ToString("N"));

        public AlnoTraTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Collecting garbage and waiting for finalizers means any finalizer that releases a
            // file in the directory has run before the recursive delete starts.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes electrode data the way the recorder does: chunks of 4 samples at 10 kHz of the
        /// channels 3 and 4, channel 4 holding the negated values of channel 3.
        /// </summary>
        private string WriteRecording(string magic, int chunks)
        {
            // The magic is written into the file header, and a Dispatcher compares it with its
            // FileMagic: the third test shows that a file with another magic is refused.
            string file = Path.Combine(_dir, "run.msrd");
            var writer = new Writer { Magic = magic };
            writer.Open(file);
            writer.WriteFileHdr(new FileHeader { Guid = Guid.NewGuid(), ProgramName = "Tests", ProgramVersion = "1.0" });
            var hdr = new RecordingHeader { RecordingID = 0, TimeStamp = 0, Label = "run" };
            // One analog electrode stream holding channels 3 and 4, each with Tick 100, which
            // matches 10 kHz when ticks are microseconds.
            hdr.AddAnalogStream(ElectrodeStream, Guid.Empty, enAnalogSubType.Electrode, "Electrode Raw Data");
            foreach (var id in new[] { 3, 4 })
                hdr.AddAnalogStreamChannel(ElectrodeStream, new InfoChannel { ID = id, Label = "E" + id, RawDataType = enRawDataType.Int, Tick = 100, ConversionFactor = 59605, Unit = new Unit(enUnit.V, -12) });
            writer.WriteRecordingHdr(hdr);
            // Chunk c starts at timestamp c*400, because 4 samples times Tick 100 is 400; with
            // chunks = 2, channel 3 gets [1,2,3,4] at 0 and [5,6,7,8] at 400.
            for (int chunk = 0; chunk < chunks; chunk++)
            {
                int[] samples = Enumerable.Range(chunk * 4 + 1, 4).ToArray();
                // The last argument is the sample size in bytes, the same value Record in the data
                // interface tests takes from RawDataBytes.
                writer.WriteAnalog(ElectrodeStream, 3, chunk * 400, samples, 4);
                writer.WriteAnalog(ElectrodeStream, 4, chunk * 400, samples.Select(s => -s).ToArray(), 4);
            }

            // The recording ends right after the last chunk: 800 for 2 chunks, 400 for 1.
            writer.FinishRecording(chunks * 400);
            writer.Close();
            return file;
        }

        /// <summary>
        /// Selection list for Replay that takes the electrode stream but only channel 3, so channel
        /// 4's negated samples should never arrive.
        /// </summary>
        private static List<(Guid StreamGuid, List<int> ChannelIDs)> Channel3()
        {
            return new List<(Guid StreamGuid, List<int> ChannelIDs)> { (ElectrodeStream, new List<int> { 3 }) };
        }

        [Fact]
        public void ReplayerSendsTheRecordedPacketsOfTheChosenChannelsAndStopsAtTheEnd()
        {
            // FileMagic must equal the magic WriteRecording wrote, or FileOpen refuses the file.
            var dispatcher = new Dispatcher { FileMagic = "MULTI_CHANNEL_SUITE" };
            dispatcher.FileOpen(WriteRecording("MULTI_CHANNEL_SUITE", 2));
            var packets = new List<RawDataPacket<int>>();
            var stopped = new ManualResetEventSlim();
            dispatcher.EvtRawDataInt32 += (stream, packet) => { Assert.Equal(ElectrodeStream, stream); packets.Add(packet); };
            // The test does not assume the replay is over when Replay returns; it waits up to 10 s
            // for the EnStop state.
            dispatcher.EvtState += (sender, e) => { if (e.State == DispatcherBase.enState.EnStop) stopped.Set(); };

            Assert.True(dispatcher.IsFileOpen);
            dispatcher.Replay(0, Channel3());

            Assert.True(stopped.Wait(10000));
            // Two chunks become two packets whose From and To follow the c*400 timestamps written
            // by WriteRecording.
            Assert.Equal(new[] { (0L, 400L), (400L, 800L) }, packets.Select(p => (p.From, p.To)));
            Assert.All(packets, p => Assert.Equal(new[] { 3 }, p.Data.Keys));
            // Concatenating the packets' channel 3 data gives back the written samples 1 to 8 in
            // order.
            Assert.Equal(Enumerable.Range(1, 8), packets.SelectMany(p => p.Data[3].Data));
        }

        [Fact]
        public void ReplayUntilStopRunsTheFileAgainWithTheTimeGoingOnUntilStopped()
        {
            // ReplayUntilStop restarts the file at its end, and IncrementTimeAfterEachLoop shifts
            // each new pass by the file's length instead of restarting at 0.
            var dispatcher = new Dispatcher { FileMagic = "MULTI_CHANNEL_SUITE", ReplayUntilStop = true, IncrementTimeAfterEachLoop = true };
            dispatcher.FileOpen(WriteRecording("MULTI_CHANNEL_SUITE", 1));
            var froms = new List<long>();
            // Counts the first three packets; with one chunk of 400 ticks, these are expected at
            // From 0, 400 and 800.
            var threePasses = new CountdownEvent(3);
            bool stopReported = false;
            // The guard is needed because more packets can arrive before Stop, and calling Signal
            // on a CountdownEvent already at zero throws InvalidOperationException.
            dispatcher.EvtRawDataInt32 += (stream, packet) => { froms.Add(packet.From); if (threePasses.CurrentCount > 0) threePasses.Signal(); };
            dispatcher.EvtState += (sender, e) => stopReported = true;

            dispatcher.Replay(0, Channel3());
            Assert.True(threePasses.Wait(10000));
            dispatcher.Stop();

            Assert.Equal(new long[] { 0, 400, 800 }, froms.Take(3));
            // stopReported is set by any state event, so this asserts that neither the looping nor
            // Stop raised one.
            Assert.False(stopReported);
        }

        [Fact]
        public void ReplayerLeavesAMissingFileOrAFileOfAnotherProgramClosedAndStopsAtOnce()
        {
            var dispatcher = new Dispatcher { FileMagic = "MULTI_CHANNEL_SUITE" };
            // A valid file opens first, so the later failures are seen closing an open file rather
            // than just failing on an empty dispatcher.
            Assert.True(dispatcher.FileOpen(WriteRecording("MULTI_CHANNEL_SUITE", 1)).IsOK());
            int packets = 0;
            int stops = 0;
            dispatcher.EvtRawDataInt32 += (stream, packet) => packets++;
            dispatcher.EvtState += (sender, e) => stops++;

            // Opening another file closes the one before, so the recording can be written anew.
            var missing = dispatcher.FileOpen(Path.Combine(_dir, "missing.msrd"));
            Assert.False(missing.IsOK());
            // The error message names the missing file.
            Assert.Contains("missing.msrd", missing.Message);
            Assert.False(dispatcher.IsFileOpen);

            var foreign = dispatcher.FileOpen(WriteRecording("RAW_DATA", 1));
            Assert.False(foreign.IsOK());
            // The rejection message names the magic the dispatcher expects, not the one in the
            // file.
            Assert.Contains("MULTI_CHANNEL_SUITE", foreign.Message);
            Assert.False(dispatcher.IsFileOpen);

            // With no file open, Replay raises exactly one state event and sends no packets.
            dispatcher.Replay(0, Channel3());
            Assert.Equal(1, stops);
            Assert.Equal(0, packets);
        }

        /// <summary>
        /// The stimulator instrument's part past its window: it holds the stimulation tool and the
        /// device and joins them as the instruments do when they are initialized (Stimulator.
        /// Initialize): the default stimulators, the tool's events, the device's output range and
        /// the electrodes of the MEA's layout.
        /// </summary>
        private sealed class ToolStimulator : M2100StimulatorBase
        {
            /// <summary>
            /// Builds the parts in order: the global environment, then the MEA2100 stimulator for
            /// the device (its Initialize must succeed), then the tool with three default
            /// stimulators, blanking, event subscriptions, the idle state, the device's output
            /// ranges and the layout, and finally the device's events.
            /// </summary>
            public ToolStimulator(DeviceID deviceID, Branelor.MeaConfigurations.MeaLayout layout)
            {
                SetGlobalEnvironment(new NorneMex.Utilities.GlobalEnvironment("Tests", new Version(1, 0), System.Reflection.ProcessorArchitecture.MSIL));
                stg2100 = new StimulatorMEA2100(false, deviceID, false, false, Stimulator.NumberOfME2100StimulatorsPerHeadstage);
                Assert.True(stg2100.Initialize(false).IsOK());
                stimulationTool = new StimulationTool(new ConfigStimulationTool { DownloadAndStart = true }, null);
                // These base-class lists start out empty here rather than null.
                enableRecordingOnStimulator2100EvtSelection = new List<int>();
                deselectedElectrodeIDs = new List<int>();
                // Stimulators 1 to 3 get DefaultStimulator settings tied to the layout's MEA ID.
                for (int id = 1; id <= 3; id++)
                    stimulationTool.SetStimulator(DefaultStimulator(id, layout.MeaID));
                stimulationTool.SetArtefactSuppression(SettingsStimulator.enArtefactSuppression.Blanking);
                SubscribeToStimulationToolEvents();
                stimulationTool.SetStimulatorState(StimulationTool.enState.Idle);
                // Current and voltage ranges are cast to int; the resolutions are passed
                // unchanged.
                stimulationTool.SetOutputCapabilities((int)stg2100.Property.CurrentRange, stg2100.Property.CurrentResolution,
                    (int)stg2100.Property.VoltageRange, stg2100.Property.VoltageResolution);
                // meaLayout must be set before SetLayout, because the Electrodes property passed
                // to it reads meaLayout.
                meaLayout = layout;
                arrayIndex = 0;
                stimulationTool.SetLayout(Electrodes, layout.MeaID, layout.MeaName, null, 0);
                SubscribeToStgEvents(stg2100);
            }

            public StimulationTool Tool => stimulationTool;

            /// <summary>
            /// Builds a new list on each read from array 0 of the layout: each InfoSite takes its
            /// hardware ID from the layout and 1-based grid positions, so GridColumn 0 becomes
            /// GridX 1.
            /// </summary>
            public List<Branelor.InstrumentBase.InfoSite> Electrodes => meaLayout.Electrodes(0).Select(e => new Branelor.InstrumentBase.InfoSite
            {
                ID = meaLayout.GetHardwareID(0, e.ID), Name = e.Name, GridX = e.GridColumn + 1, GridY = e.GridRow + 1
            }).ToList();

            /// <summary>
            /// A stimulator as Stimulator.SetDefaultStimulators gives it.
            /// </summary>
            public static SettingsStimulator DefaultStimulator(int id, string meaID) => new SettingsStimulator(id)
            {
                SerialNumber = meaID, MarkerPortID = -1, OutputMode = enOutputMode.Voltage,
                RetriggerAction = SettingsStimulator.enRetriggerAction.Restart, StartMode = SettingsStimulator.enStartMode.DigitalInput,
                StimulatorProtocol = enStimulatorProtocol.Step, Tick = 20, TriggerPortID = 0, FeedbackPortID = 0, DataAcquisitionTick = 50
            };

            /// <summary>
            /// Overridden with empty bodies, so these base-class hooks do nothing in the tests.
            /// </summary>
            public override void EnableUserInput(bool enable)
            {
            }

            protected override void StimulationTool_EvtStimulusSelection(StimulationTool.StimulusSelectionEventArgs obj)
            {
            }
        }

        /// <summary>
        /// Plugs in a device the plug-in supports and returns its ID as the device manager lists
        /// it; the caller unplugs it.
        /// </summary>
        private static DeviceID Plug(NamedDevice device, string uniqueName)
        {
            // The description's SupportedDevices pairs the vendor with the device's product ID as
            // four hex digits; for 0xC541 it reads "[(0x1E26, 0xC541)]".
            var plugin = new BranelorExtensionMetadataAttribute
            {
                UniqueName = uniqueName,
                DeviceCategory = ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition),
                SupportedDevices = $"[(0x1E26, 0x{device.ProductId:X4})]"
            };
            // Replaces the static lookup for the rest of the run. It returns an empty first list
            // and the single description only if the caller's predicate accepts it, so only the
            // plugged device's category and ID can match.
            InstrumentFactory.GetAllInstrumentDescriptionsWhere = (predicate, onlyValid) => Tuple.Create(
                new List<Tuple<string, IBranelorExtensionMetadata>>(),
                new List<IBranelorExtensionMetadata> { plugin }.Where(m => predicate(m)).ToList());
            NamedDevices.Add(device);
            var manager = new DeviceManager(null);
            // The device manager builds its data source list from the devices in NamedDevices and
            // the description installed above.
            Assert.True(manager.LoadAvailableDataSources(0, false, string.Empty, false, false).IsOK());
            // Single throws unless exactly one data source is listed, which is why each test
            // removes its device in finally.
            return manager.AvailableDataSourceIDs.Single().Item1;
        }

        [Fact]
        public void StimulusOfTwoIdenticalPulsesInTheStimulatorsToolIsPreviewedAsTwoPulses()
        {
            var device = new NamedDevice(VendorId, 0xC541, "0002-A") { DeviceName = "MEA2100", AdapterType = AdapterTypeEnumNet.Usb4ChMe60, AnalogChannels = 68, DigitalChannels = 5 };
            try
            {
                DeviceID deviceID = Plug(device, "Stimulator");
                // The adapter type is changed on the returned DeviceID before the stimulator is
                // built from it.
                deviceID.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEACardType;
                var stimulator = new ToolStimulator(deviceID, Branelor.MeaConfigurations.MeaLayout.GetStandardValidLinearLayout(Enumerable.Range(0, 60).ToList(), "Linear", "Linear", 16));

                // Stimulator 2 is handed to the tool with two electrodes and a biphasic pulse of two
                // identical cycles, as the instrument hands over a stimulator; its electrodes go to
                // the device, and the stimulus is previewed once the stimulator is selected.
                var stimulus = ToolStimulator.DefaultStimulator(2, "Linear60");
                // Takes over the range that the tool holds for stimulator 2, which the constructor
                // set up after SetOutputCapabilities.
                stimulus.Range = stimulator.Tool.Settings.Stimulators[2].Range;
                ((PrimitiveBiPhasicPulse)stimulus.AddPrimitive(0, enPrimitiveType.BiPhasicPulse)[0]).Cycles = 2;
                // The first two electrodes of the layout become the stimulator's sites.
                stimulus.AddSites(stimulator.Electrodes.Take(2).ToList(), false);
                stimulator.Tool.SetStimulator(stimulus);
                stimulator.Tool.SelectionView.SetNewMeaArray(2);

                // The preview is the chart named tChartStimulus in the definition view, and
                // Series[1] is the plotted stimulus.
                var preview = ((Steema.TeeChart.TChart)stimulator.Tool.StimulusDefinitionView.Controls.Find("tChartStimulus", true).Single()).Series[1];
                // Two cycles of the pulse: each phase appears as two points at the same level, so
                // one cycle is -1000, -1000, 1000, 1000, framed by 0 at the start and the end.
                Assert.Equal(new double[] { 0, -1000, -1000, 1000, 1000, -1000, -1000, 1000, 1000, 0 }, preview.YValues);
                // The last X value is compared to 6 decimal places.
                Assert.Equal(0.8, preview.XValues.Last(), 6);
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// A list-mode restart clicked in the tool after the device was removed reaches no device.
        /// </summary>
        [Fact]
        public void ListModeRestartAfterTheDeviceIsRemovedReachesNoDevice()
        {
            var device = new NamedDevice(VendorId, 0xC541, "0002-A") { DeviceName = "MEA2100", AdapterType = AdapterTypeEnumNet.Usb4ChMe60, AnalogChannels = 68, DigitalChannels = 5 };
            try
            {
                DeviceID deviceID = Plug(device, "Stimulator");
                deviceID.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEACardType;
                var stimulator = new ToolStimulator(deviceID, Branelor.MeaConfigurations.MeaLayout.GetStandardValidLinearLayout(Enumerable.Range(0, 60).ToList(), "Linear", "Linear", 16));
                // List mode is on when HandleRemove takes the device away, and the restart button
                // is clicked only after that.
                stimulator.Tool.SetListMode(true);
                stimulator.HandleRemove();

                // The view is put in a shown form because Button.PerformClick raises Click only
                // when the button can be selected.
                using (var window = new System.Windows.Forms.Form())
                {
                    window.Controls.Add(stimulator.Tool.SelectionView);
                    window.Show();
                    var restart = (System.Windows.Forms.Button)stimulator.Tool.SelectionView.Controls.Find("btnRestart", true).Single();
                    // Record.Exception returns null when the click throws nothing.
                    Assert.Null(Record.Exception(() => restart.PerformClick()));
                }
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void W2100NeuroStimulusIsDownloadedToTheChipOfTheSelectedHeadstage()
        {
            var device = new NamedDevice(VendorId, 0xC588, "0003") { DeviceName = "W2100", AnalogChannels = 32, DigitalChannels = 1 };
            try
            {
                var stg = new StimulatorW2100(Plug(device, "W2100Stimulator"));
                Assert.True(stg.Initialize().IsOK());
                var neuro = new NeuroStimulatorProperty();
                // Pattern 0 is repeated twice, which is why the expected amplitude and duration
                // lists hold the same four segments two times.
                neuro.Pattern[0].Repeat = 2;

                stg.SelectHeadstage(1);
                // Only the first entry carries a stimulus; the second is null.
                stg.StimulusData = new[] { neuro.GenerateStimulus(0), null };
                Assert.True(stg.Download(false, StimulatorW2100.EnStgDestination.Neuro).IsOK());

                // A biphasic 200 µs pulse of 100 µA, 10 ms and then 10 s of rest, in a loop run
                // twice, as the stimulator plays it.
                var sent = device.ChannelData[(2u, STG_DestinationEnumNet.TO_CHIP)];
                Assert.Equal(new[] { -100000, 100000, 0, 0, -100000, 100000, 0, 0 }, sent.Amplitude);
                Assert.Equal(new ulong[] { 200, 200, 10000, 10000000, 200, 200, 10000, 10000000 }, sent.Duration);
                Assert.False(device.ChannelData.ContainsKey((3u, STG_DestinationEnumNet.TO_CHIP)));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void StimulatorSettingsKeepTheStimuliAndModesButNotTheListMode()
        {
            var tool = new StimulationTool(new ConfigStimulationTool());
            // Stimulators 1 to 3 are created with the same three arguments.
            for (int id = 1; id <= 3; id++)
                tool.SetStimulator(id, 20, 2000000, 571);
            // Stimulator 1 in current mode is expected to load back as StgMode Current.
            tool.Settings.Stimulators[1].OutputMode = enOutputMode.Current;
            tool.SetArtefactSuppression(SettingsStimulator.enArtefactSuppression.Blanking);
            tool.Settings.Stimulators[1].AddPrimitive(0, enPrimitiveType.Sinus);
            tool.Settings.ListModeEnabled = true;
            // List mode is saved as on in both places, yet the assertions below expect it off
            // after loading.
            var saved = new StimulatorSettings { SettingsStimulationTool = tool.Settings, UserDefinedName = "Stim A", IsListModeActive = true };

            var loadedTool = new StimulationTool(new ConfigStimulationTool());
            var loaded = new StimulatorSettings { SettingsStimulationTool = loadedTool.Settings };
            // The saved XML is wrapped in a Settings root before it is loaded.
            Assert.True(loaded.LoadFromXmlString("<Settings>" + saved.GetXmlString() + "</Settings>").IsOK());

            Assert.Equal("Stim A", loaded.UserDefinedName);
            Assert.Equal(M2100StimulatorSettings.enStgMode.Current, loaded.StgMode);
            Assert.True(loaded.Blanking);
            // DedicatedStimulationElectrodes is never set, so it is expected to load as false.
            Assert.False(loaded.DedicatedStimulationElectrodes);
            Assert.Equal(enPrimitiveType.Sinus, loadedTool.Settings.Stimulators[1].GetPrimitive(0).PrimitiveType);
            Assert.False(loaded.IsListModeActive);
            Assert.False(loadedTool.Settings.ListModeEnabled);
            // A Blanking value that is not a boolean makes FromXmlString fail and leaves its out
            // value null.
            Assert.False(StimulatorSettings.FromXmlString("<StimulatorSettings><Blanking>maybe</Blanking></StimulatorSettings>", out var broken).IsOK());
            Assert.Null(broken);
        }

        [Fact]
        public void ScuStimulatorSettingsKeepTheInstanceModeAndTheStimuli()
        {
            var tool = new StimulationTool(new ConfigStimulationTool());
            tool.SetStimulator(9, 20, 2000000, 571);
            // Mode 2 and multi-instance are values other than the defaults of a new object, so the
            // round trip shows they are kept.
            var saved = new ME2100ScuStimulatorSettings { SettingsStimulationTool = tool.Settings, ScuStimulatorMode = 2, IsScuStimulatorMultiInstance = true, UserDefinedName = "SCU" };

            var loaded = new ME2100ScuStimulatorSettings { SettingsStimulationTool = new StimulationTool(new ConfigStimulationTool()).Settings };
            Assert.True(loaded.LoadFromXmlString("<Settings>" + saved.GetXmlString() + "</Settings>").IsOK());

            Assert.Equal((2, true, "SCU"), (loaded.ScuStimulatorMode, loaded.IsScuStimulatorMultiInstance, loaded.UserDefinedName));
            // Stimulator 9 comes back through the settings of the new tool.
            Assert.Contains(9, loaded.SettingsStimulationTool.Stimulators.Keys);
        }

        [Fact]
        public void W2100StimulusFileKeepsThePatternAndTheTriggers()
        {
            var neuro = new NeuroStimulatorProperty();
            // Pattern 1 and start trigger 0 are changed away from their defaults, so reading them
            // back proves they went through the file.
            neuro.Pattern[1].AmplitudePulse = 42000;
            neuro.Pattern[1].SetPulseForm(enPulseForm.MonophasicPos);
            neuro.StartTrigger[0].SetTriggerFromString("Dig In Bit 5");
            string file = Path.Combine(_dir, "stimulus.nsf");
            using (XmlWriter writer = XmlWriter.Create(file))
            {
                new YAXSerializer(typeof(NeuroStimulatorProperty)).Serialize(neuro, writer);
            }

            NeuroStimulatorProperty read;
            using (XmlReader reader = XmlReader.Create(file))
            {
                read = (NeuroStimulatorProperty)new YAXSerializer(typeof(NeuroStimulatorProperty)).Deserialize(reader);
            }

            Assert.Equal(42000, read.Pattern[1].AmplitudePulse);
            Assert.Equal(enPulseForm.MonophasicPos, read.Pattern[1].GetPulseForm());
            Assert.Equal("Dig In Bit 5", read.StartTrigger[0].GetSelectedTriggerAS());
            // The trigger type is derived from the label: "Dig In Bit 5" yields DigIn.
            Assert.Equal(StimulatorW2100.enTrigger.DigIn, read.StartTrigger[0].TriggerType);
        }

        [Fact]
        public void TriggerLabelsNameTheSourceAndAnUnknownLabelMeansManual()
        {
            var trigger = new Trigger();
            // With true, the list starts with Manual, Feedback and then the digital input bits;
            // with false it has 17 entries.
            Assert.Equal(new[] { "Manual", "Feedback", "Dig In Bit 0" }, trigger.GetAvailableTriggerAS(true).Take(3));
            Assert.Equal(17, trigger.GetAvailableTriggerAS(false).Count);

            trigger.SetTriggerFromString("Feedback");
            Assert.Equal((StimulatorW2100.enTrigger.Feedback, "Feedback"), (trigger.TriggerType, trigger.GetSelectedTriggerAS()));
            // A label the trigger does not know sets Manual.
            trigger.SetTriggerFromString("anything else");
            Assert.Equal(StimulatorW2100.enTrigger.Manual, trigger.TriggerType);
            // Toggling the edge of a new trigger returns Falling.
            Assert.Equal(StimulatorW2100.enEdge.Falling, trigger.ToggleTriggerEdge());
        }

        [Fact]
        public void NaturalSortComparerOrdersNumbersByValue()
        {
            var names = new List<string> { "Stim 10", "Stim2", "Stim 1", "A" };
            names.Sort(new NaturalSortComparer<string>());
            // Numbers are compared by value, so "Stim2" comes before "Stim 10", and "A" sorts
            // first.
            Assert.Equal(new[] { "A", "Stim 1", "Stim2", "Stim 10" }, names);
        }

        /// <summary>
        /// Each <c>{Binding X}</c> of the plug-in's views names a public property of the view model
        /// that the code makes its DataContext (WPF drops a wrong name silently); the channel rows of
        /// the analog channels dialog bind to their row type.
        /// </summary>
        [Theory]
        [InlineData("AlnoTra/src/SysaLio/SysaLioUI.xaml", "AlnoTra.SysaLio.DataAcquisitionViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DaqConfiguration/Me2100ConfigCtrl.xaml", "AlnoTra.SysaLio.DaqConfiguration.Me2100ConfigCtrlViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DaqConfiguration/W2100ConfigCtrl.xaml", "AlnoTra.SysaLio.DaqConfiguration.W2100ConfigCtrlViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DaqConfiguration/MeaConfigCtrl.xaml", "AlnoTra.SysaLio.DaqConfiguration.MeaConfigCtrlViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/RealtimeFeedback/RealtimeFeedbackControl.xaml", "AlnoTra.SysaLio.RealtimeFeedback.RealtimeFeedbackViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DigitalOut/DigitalOutSelect.xaml", "AlnoTra.SysaLio.DigitalOut.DigitalOutSelectViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DigitalOut/DigitalOutGenerator.xaml", "AlnoTra.SysaLio.DigitalOut.DigitalOutGeneratorViewModel, AlnoTra", "AlnoTra.SysaLio.DigitalOut.DigitalOutStimulusViewModel, AlnoTra")]
        [InlineData("AlnoTra/src/SysaLio/DisplayLayout/DlgSaveDisplayLayoutAs.xaml", "AlnoTra.SysaLio.DisplayLayout.DlgSaveDisplayLayoutAsViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DisplayLayout/DlgDisplayLayout.xaml", "AlnoTra.SysaLio.DisplayLayout.DlgDisplayLayoutViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/SysaLio/DlgAnalogChannels.xaml", "AlnoTra.SysaLio.AnalogChannelsViewModel, AlnoTra", "AlnoTra.SysaLio.AnalogChannelConfigInfo, AlnoTra")]
        [InlineData("AlnoTra/src/SysaLio/DlgDisplayHardwareSettings.xaml", "AlnoTra.SysaLio.HardwareInfoDialog.DisplayHardwareSettingsViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/CommonInstruments/CommonRecorder/BranelorRecorderUI.xaml", "CommonInstruments.CommonRecorder.RecorderViewModel, CommonInstruments", null)]
        [InlineData("AlnoTra/src/DraneDor/NeuroStimulatorCtrl.xaml", "AlnoTra.DraneDor.NeuroStimulatorCtrlViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/DraneDor/W2100StimulatorUI.xaml", "AlnoTra.DraneDor.W2100StimulatorViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/FenriDex/ME2100ScuStimulatorUI.xaml", "AlnoTra.FenriDex.ME2100ScuStimulatorViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/PellaRa/StimulatorUI.xaml", "AlnoTra.PellaRa.StimulatorViewModel, AlnoTra", null)]
        [InlineData("AlnoTra/src/NorteTec/ReplayerUI.xaml", "AlnoTra.NorteTec.ReplayerViewModel, AlnoTra", null)]
        public void ViewBindingsNamePublicMembersOfTheirViewModels(string xaml, string viewModel, string itemType)
        {
            // xaml is a path from the repository root, viewModel and itemType are "Namespace.Type,
            // Assembly" names, and a null itemType skips everything inside templates.
            AssertBindingsNameMembers(xaml, viewModel, itemType);
        }

        /// <summary>
        /// Walks up from the test assembly's directory (its CodeBase URI turned into a local path)
        /// until a directory holds Program.sln; Lazy computes this once per run.
        /// </summary>
        private static readonly Lazy<string> RepositoryRoot = new Lazy<string>(() =>
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(AlnoTraTests).Assembly.CodeBase).LocalPath));
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
                dir = dir.Parent;
            return dir.FullName;
        });

        /// <summary>
        /// Loaded only on the first fallback to source scanning; it reads every .cs file under the
        /// root except those whose path contains /obj/ or /bin/.
        /// </summary>
        private static readonly Lazy<List<string>> SourceFiles = new Lazy<List<string>>(() =>
            Directory.EnumerateFiles(RepositoryRoot.Value, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains("/obj/") && !f.Contains("/bin/")).Select(File.ReadAllText).ToList());

        /// <summary>
        /// Asserts that the first segment of each binding path in <paramref name="xaml"/> (a path from
        /// the repository root) names a public property of <paramref name="viewModel"/>
        /// ("Namespace.Type, Assembly"), and inside a DataTemplate one of <paramref name="itemType"/>
        /// (not checked when null; a view with templates of several types lists them separated by ';').
        /// Bindings with an ElementName, RelativeSource or Source, and those
        /// below an element whose DataContext is bound, are skipped. A type that Mono can't reflect
        /// over (it uses WPF) is checked against the public property declarations in the source of
        /// its class and its base classes.
        /// </summary>
        internal static void AssertBindingsNameMembers(string xaml, string viewModel, string itemType = null)
        {
            // Counting the checked bindings makes a file with none fail, so a wrong path or a file
            // that binds nothing is not passed silently.
            int count = 0;
            foreach (System.Xml.Linq.XElement element in System.Xml.Linq.XDocument.Load(Path.Combine(RepositoryRoot.Value, xaml)).Descendants())
            {
                // Elements under any DataTemplate, whatever its prefix, are checked against the
                // item type; all others against the view model.
                string type = element.Ancestors().Any(a => a.Name.LocalName.EndsWith("DataTemplate")) ? itemType : viewModel;
                // Only ancestors are looked at: an element's own DataContext="{Binding X}" is
                // still checked, because WPF resolves it against the outer context.
                if (type == null || element.Ancestors().Any(a => (string)a.Attribute("DataContext") is string d && d.StartsWith("{Binding")))
                    continue;
                foreach (System.Xml.Linq.XAttribute attribute in element.Attributes())
                {
                    string name = BindingPathHead(attribute.Value);
                    if (name == null)
                        continue;
                    count++;
                    // Passes if any of the ';'-separated types has the property.
                    Assert.True(type.Split(';').Any(t => HasPublicProperty(t, name)), $"{xaml}: {attribute.Name.LocalName}=\"{attribute.Value}\" names no public member of {type}");
                }
            }

            Assert.True(count > 0, xaml + " binds nothing");
        }

        /// <summary>The first segment of a binding's path; null for no binding, or one to another source.</summary>
        private static string BindingPathHead(string value)
        {
            // Attribute values that are not a whole {Binding ...} markup extension are ignored.
            if (!value.StartsWith("{Binding") || !value.EndsWith("}"))
                return null;
            var parts = new List<string>();
            // Parsing starts at 8, the length of "{Binding", and the loop stops before the closing
            // brace.
            int depth = 0, start = 8;
            for (int i = start; i < value.Length - 1; i++)
            {
                // depth tracks nested braces, so "{Binding Name, Converter={StaticResource C}}"
                // splits into "Name" and "Converter={StaticResource C}" and not inside the inner
                // braces.
                depth += value[i] == '{' ? 1 : value[i] == '}' ? -1 : 0;
                if (value[i] == ',' && depth == 0)
                {
                    parts.Add(value.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }

            parts.Add(value.Substring(start, value.Length - 1 - start).Trim());
            string path = null;
            foreach (string part in parts)
            {
                int eq = part.IndexOf('=');
                // A part without '=' is the positional path; in "{Binding Name}" it is "Name".
                // "{Binding}" gives an empty path and so null.
                string key = eq < 0 ? "Path" : part.Substring(0, eq).Trim();
                // Bindings to another element, a relative source or an explicit source are not
                // bound to the DataContext and are skipped.
                if (key == "ElementName" || key == "RelativeSource" || key == "Source")
                    return null;
                if (key == "Path")
                    path = eq < 0 ? part : part.Substring(eq + 1).Trim();
            }

            // Only the first segment counts: "Items[0].Name" gives "Items".
            string head = path?.Split('.', '[')[0];
            // An attached-property path such as "(Grid.Row)" yields "(Grid" and is skipped.
            return string.IsNullOrEmpty(head) || head.StartsWith("(") ? null : head;
        }

        private static bool HasPublicProperty(string typeName, string name)
        {
            try
            {
                // With throwOnError true, a type that cannot be loaded throws. GetProperties also
                // returns inherited public instance properties.
                return Type.GetType(typeName, true).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Any(p => p.Name == name);
            }
            catch (Exception)
            {
                // Drops the assembly part and keeps the name after the last '.' or '+', so
                // "AlnoTra.SysaLio.AnalogChannelConfigInfo, AlnoTra" becomes
                // "AnalogChannelConfigInfo".
                string type = typeName.Split(',')[0];
                return DeclaresPublicProperty(type.Substring(type.LastIndexOfAny(new[] { '.', '+' }) + 1), name);
            }
        }

        private static bool DeclaresPublicProperty(string className, string name)
        {
            foreach (string text in SourceFiles.Value)
            {
                // Matches "class Name", an optional ": Base" whose first listed type is captured
                // in group 2, and everything up to the opening brace of the class.
                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, $@"\bclass\s+{className}\b(\s*:\s*([\w.]+))?[^{{]*{{"))
                {
                    int end = match.Index + match.Length;
                    // Counts braces from just after the opening brace to find where the class body
                    // ends; braces inside strings or comments are counted too.
                    for (int depth = 1; depth > 0 && end < text.Length; end++)
                        depth += text[end] == '{' ? 1 : text[end] == '}' ? -1 : 0;
                    string body = text.Substring(match.Index, end - match.Index);
                    // Requires "public", no ; { } ( ) or = before the name, then '{' or '=>',
                    // which matches property declarations but not fields or methods. Nested
                    // classes' members also count, because the body includes them.
                    if (System.Text.RegularExpressions.Regex.IsMatch(body, $@"\bpublic\b[^;{{}}()=]*\s{name}\s*({{|=>)")
                        || (match.Groups[2].Success && DeclaresPublicProperty(match.Groups[2].Value.Split('.').Last(), name)))
                        return true;
                }
            }

            return false;
        }
    }
}
