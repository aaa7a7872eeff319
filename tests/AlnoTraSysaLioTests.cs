/*
 * Tests the data acquisition plug-in's parts against USB devices described by NamedDevice objects,
 * which are registered in the static NamedDevices list. Device tests follow one order: add a
 * device to NamedDevices, list it through a DeviceManager or connect its DataSource, exercise the
 * part under test, then remove the device in a finally block. Assertions read back what the parts
 * wrote onto the NamedDevice (DigitalSources, DigitalOutGlobalRepeat) or delivered through
 * DataSource events. ListedDevice replaces the static
 * InstrumentFactory.GetAllInstrumentDescriptionsWhere hook, and NamedDevices is static as well.
 * Putting the class in the "InstrumentFactory" xUnit collection keeps it from running in parallel
 * with other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AlnoTra.SysaLio;
using AlnoTra.SysaLio.DigitalOut;
using AlnoTra.SysaLio.RealtimeFeedback;
using AlnoTra.SysaLio.W2100VideoSync;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Usb;
using GalteLio.Parameter;
using GalteLio.PluginManagement;
using JaldeVia;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Mono does not create the data acquisition instrument (its field of its WPF view, SysaLioUI,
    /// needs PresentationFramework, which Mono does not have): its jobs are
    /// run through the classes it hands them to (the digital out helper on the data source of a
    /// device plugged into the USB stand-in, its settings, the realtime feedback settings and the
    /// video sync assignment). The USB stand-in is shared by all tests.
    /// </summary>
    [Collection("InstrumentFactory")]
    public class AlnoTraSysaLioTests
    {
        /// <summary>
        /// Shared by the MEA2100, ME2100 and MEA2100-256 descriptions in this class; only the
        /// product ID and serial number differ between them.
        /// </summary>
        private const ushort VendorId = 0x1E26;
        private const ushort Mea2100ProductId = 0xC541;

        /// <summary>
        /// Builds a new description on each call, so one test's Samples or recorded DigitalSources
        /// never reach another test.
        /// </summary>
        private static NamedDevice Mea2100()
        {
            // BcdDevice 0x0300 is the version the generator test lowers on the listed DeviceID to
            // hide the Digital Out Generator.
            return new NamedDevice(VendorId, Mea2100ProductId, "0001-A")
            {
                DeviceName = "MEA2100",
                BcdDevice = 0x0300,
                AdapterType = AdapterTypeEnumNet.Usb4ChMe60,
                AnalogChannels = 68,
                DigitalChannels = 5
            };
        }

        /// <summary>
        /// The device as the data acquisition plug-in lists it, with the devices its metadata names.
        /// </summary>
        private static DeviceID ListedDevice()
        {
            // Mono reads the acquisition's metadata, though it does not load the class itself.
            var plugin = (BranelorExtensionMetadataAttribute)typeof(DataAcquisitionSettings).Assembly.GetType("AlnoTra.SysaLio.DataAcquisition")
                .GetCustomAttributes(typeof(BranelorExtensionMetadataAttribute), false).Single();
            // Replaces the static hook so the factory knows only the acquisition plug-in's
            // metadata, filtered by the caller's predicate. The onlyValid flag is ignored and the
            // first list of the tuple is always empty. The assignment outlives the call, so later
            // tests in the collection see it too.
            InstrumentFactory.GetAllInstrumentDescriptionsWhere = (predicate, onlyValid) => Tuple.Create(
                new List<Tuple<string, IBranelorExtensionMetadata>>(),
                new List<IBranelorExtensionMetadata> { plugin }.Where(m => predicate(m)).ToList());
            // AvailableDataSourceIDs.Single() throws unless exactly one device is listed. This is
            // why every test removes its device in finally before another test registers one.
            var manager = new DeviceManager(null);
            Assert.True(manager.LoadAvailableDataSources(0, false, string.Empty, false, false).IsOK());
            // Item1 of the listed entry is the DeviceID that DataSource, settings and view models
            // take.
            return manager.AvailableDataSourceIDs.Single().Item1;
        }

        /// <summary>
        /// The data source of the listed device, set up on the bus the instrument chooses.
        /// </summary>
        private static DataSource ConnectedDataSource()
        {
            var dataSource = new DataSource(ListedDevice());
            // The bus is chosen before Initialize, which sets up the connection on it.
            dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
            Assert.True(dataSource.Initialize(true, false).state.IsOK());
            return dataSource;
        }

        /// <summary>
        /// Looks up what drives a digital target channel by its (target, channel) key in the
        /// device's DigitalSources. It throws if the channel was never configured, and the cast
        /// fails for sources that are not MEA2100 ones. It returns the source together with its
        /// offset, so one Assert.Equal checks both.
        /// </summary>
        private static (MEA2100DigitalSourceEnumNet Source, int Offset) Source(NamedDevice device, DigitalTargetEnumNet target, int channel)
        {
            var set = device.DigitalSources[(target, channel)];
            return (((DigitalSource<MEA2100DigitalSourceEnumNet>)set.Source).Source, set.Offset);
        }

        /// <summary>
        /// The streams the acquisition takes from its data source and sends on, each through the out
        /// port of its stream: electrodes, analog inputs, digital inputs, realtime feedback and
        /// stimulator sideband. Mono does not load the acquisition, so the packets are read where it
        /// takes them.
        /// </summary>
        [Fact]
        public void EveryStreamTheAcquisitionSendsOnCarriesTheDevicesSamplesInOrder()
        {
            // The MEA2100 is given 68 analog and 5 digital channels, numbered 0–72. The test
            // expects 0–59 as electrodes, 60–67 as analog inputs, 68 as digital input, 69 as
            // feedback and 70–72 as sideband. Each sample is channel × 100000 + frame, so channel
            // 59 frame 3 is 5900003, and any swap of channels or frames shows up in the
            // comparison.
            NamedDevice device = Mea2100();
            // A tenth of a second at the default 10 kHz, twice.
            device.Samples = Enumerable.Range(0, 73).Select(channel => Enumerable.Range(0, 2000).Select(frame => channel * 100000 + frame).ToArray()).ToArray();
            // Registered before ConnectedDataSource lists it; removed in finally whatever the
            // outcome.
            NamedDevices.Add(device);
            try
            {
                DataSource dataSource = ConnectedDataSource();
                // received gathers each channel's samples across all packets in arrival order.
                // streams records which channel keys arrived through which event.
                var received = new Dictionary<int, List<int>>();
                var streams = new Dictionary<string, HashSet<int>>();
                // Counts down once per block, on the sideband packet that closes it.
                var twoBlocks = new CountdownEvent(2);
                // Returns one handler per stream name. All handlers share the lock on received,
                // since the events can arrive while the test thread reads.
                Action<object, DataSource.DataIEventArgs> Collect(string stream) => (sender, e) =>
                {
                    lock (received)
                    {
                        foreach (var chunk in e.DataPacket.Data)
                        {
                            (received.ContainsKey(chunk.Key) ? received[chunk.Key] : received[chunk.Key] = new List<int>()).AddRange(chunk.Value.Data);
                            (streams.ContainsKey(stream) ? streams[stream] : streams[stream] = new HashSet<int>()).Add(chunk.Key);
                        }

                        // The sideband comes last in each block.
                        if (stream == "Sideband" && twoBlocks.CurrentCount > 0)
                        {
                            // Checking CurrentCount first keeps Signal from throwing once the
                            // count is already zero, which a third block arriving before SyncStop
                            // would otherwise cause.
                            twoBlocks.Signal();
                        }
                    }
                };
                // Every handler is attached before Start, so the first block is not missed.
                dataSource.EvtElectrodeChannelDataI += Collect("Electrode");
                dataSource.EvtAuxiliaryChannelDataI += Collect("Analog");
                dataSource.EvtDigitalChannelDataI += Collect("Digital");
                dataSource.EvtFeedbackChannelDataI += Collect("Feedback");
                dataSource.EvtStgStatusChannelDataI += Collect("Sideband");
                // Two electrodes and the first analog input enabled, as a fresh acquisition does.
                dataSource.SetChannels(new List<int> { 3, 59, 60, 68 });

                Assert.True(dataSource.Start(true).IsOK());
                // The 10-second timeout makes a missing block fail the test instead of hanging it.
                Assert.True(twoBlocks.Wait(10000));
                // Stopped before asserting so no further packet changes the collections being
                // checked.
                dataSource.SyncStop(DataSource.EnReasonForStop.DacqStopped);

                lock (received)
                {
                    // Feedback (69) and sideband (70–72) arrive although only 3, 59, 60 and 68
                    // were selected. The selected channels arrive in the stream of their kind.
                    Assert.Equal(
                        new Dictionary<string, int[]> { { "Electrode", new[] { 3, 59 } }, { "Analog", new[] { 60 } }, { "Digital", new[] { 68 } }, { "Feedback", new[] { 69 } }, { "Sideband", new[] { 70, 71, 72 } } },
                        streams.ToDictionary(stream => stream.Key, stream => stream.Value.OrderBy(channel => channel).ToArray()));
                    // Each channel must equal all 2000 samples of the device, so both blocks must
                    // have arrived complete, in order, and nothing more.
                    Assert.All(received, channel => Assert.Equal(device.Samples[channel.Key], channel.Value));
                }
            }
            finally
            {
                // Without this, the next ListedDevice would find two devices and fail on Single.
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// An ME2100 lists the headstages it finds that fit it, and its data source has the device
        /// deliver their electrodes, ahead of the analog inputs; a headstage of another device is
        /// left out.
        /// </summary>
        [Fact]
        public void Me2100DeliversTheElectrodesOfTheHeadstagesThatFitIt()
        {
            // ME2100 description with no electrodes of its own; its electrodes come from the
            // headstages listed below.
            var device = new NamedDevice(VendorId, 0xC546, "0002-A") { DeviceName = "ME2100", AnalogChannels = 8, DigitalChannels = 14 };
            // HS-01 has a MEA2100-60 headstage ID and 60 electrodes; per the test, this is the one
            // kept.
            device.ScuHeadstages.Add((0, SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_60_21, "HS-01", 60));
            // HS-09 has a headstage ID of another device, so none of its 10 electrodes may appear.
            device.ScuHeadstages.Add((3, SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_10LP_21, "HS-09", 10));
            // 82 channels of 1000 frames each, using the same channel × 100000 + frame pattern.
            device.Samples = Enumerable.Range(0, 82).Select(channel => Enumerable.Range(0, 1000).Select(frame => channel * 100000 + frame).ToArray()).ToArray();
            NamedDevices.Add(device);
            try
            {
                DataSource dataSource = ConnectedDataSource();
                var received = new Dictionary<int, List<int>>();
                // A set event, unlike the countdown above, tolerates being set again by later
                // blocks.
                var block = new ManualResetEventSlim();
                Action<object, DataSource.DataIEventArgs> collect = (sender, e) =>
                {
                    lock (received)
                    {
                        foreach (var chunk in e.DataPacket.Data)
                        {
                            (received.ContainsKey(chunk.Key) ? received[chunk.Key] : received[chunk.Key] = new List<int>()).AddRange(chunk.Value.Data);
                        }
                    }
                };
                dataSource.EvtElectrodeChannelDataI += collect;
                dataSource.EvtAuxiliaryChannelDataI += collect;
                // The analog inputs come after the electrodes in each block.
                dataSource.EvtAuxiliaryChannelDataI += (sender, e) => block.Set();
                // 0–59 are HS-01's 60 electrodes and 60 is the first analog input, which follows
                // them.
                dataSource.SetChannels(Enumerable.Range(0, 61).ToList());

                Assert.True(dataSource.Start(true).IsOK());
                Assert.True(block.Wait(10000));
                dataSource.SyncStop(DataSource.EnReasonForStop.DacqStopped);

                // Headstage settings are keyed by serial number; HS-09 is absent because its ID
                // does not fit an ME2100.
                Assert.Equal(new[] { "HS-01" }, dataSource.DeviceID.Me2100Settings.HeadstageSettings.Keys);
                lock (received)
                {
                    Assert.Equal(Enumerable.Range(0, 61), received.Keys.OrderBy(channel => channel));
                    // Only the received prefix is compared, because more than one block may arrive
                    // before SyncStop.
                    Assert.All(received, channel => Assert.Equal(device.Samples[channel.Key].Take(channel.Value.Count), channel.Value));
                }
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void DigitalOutsOfAnMea2100AreDrivenByTheSourcesChosenInTheSettings()
        {
            NamedDevice device = Mea2100();
            NamedDevices.Add(device);
            try
            {
                DataSource dataSource = ConnectedDataSource();
                var settings = new DigitalOutSettings();
                // InitInfos creates one BitInfo per digital out of the listed device; bits not set
                // below keep their initial instrument.
                settings.InitInfos(dataSource.DeviceID);
                settings.BitInfos[0].DigitalOutInstrument = EnDigitalOutInstrument.DigitalOutStimulator;
                // Bit 5 belongs to the second instance (bits 4 to 7).
                settings.BitInfos[5].DigitalOutInstrument = EnDigitalOutInstrument.Stimulator2;
                settings.BitInfos[8].DigitalOutInstrument = EnDigitalOutInstrument.RtFeedback;

                // ConfigureDigitalOuts writes each bit's source onto the device, which records it
                // in DigitalSources.
                new DacqDigOutHelper(dataSource, false, settings.BitInfos).ConfigureDigitalOuts(false);

                const DigitalTargetEnumNet digitalOut = DigitalTargetEnumNet.BranelorUsbDigitalTargetDigitalOutChannel;
                // All 16 outputs receive a source, including those with no instrument chosen.
                Assert.Equal(16, device.DigitalSources.Count);
                Assert.Equal((MEA2100DigitalSourceEnumNet.CustomDig_0_UWired, 0), Source(device, digitalOut, 0));
                // Bit 1 was left unchosen, and its source is CustomCL_0_UWired.
                Assert.Equal((MEA2100DigitalSourceEnumNet.CustomCL_0_UWired, 0), Source(device, digitalOut, 1));
                // A stimulator instance's bit takes the stimulator's sync sideband bit as offset.
                Assert.Equal((MEA2100DigitalSourceEnumNet.DigOutStimulator05_DigOut03, StimulatorMEA2100.SideBandBitForSyncChannel), Source(device, digitalOut, 5));
                Assert.Equal((MEA2100DigitalSourceEnumNet.BRANELORCombinedTrigger69_36, 0), Source(device, digitalOut, 8));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void DigitalOutGeneratorIsStartedByTheChosenTriggerAndRepeats()
        {
            NamedDevice device = Mea2100();
            NamedDevices.Add(device);
            try
            {
                DataSource dataSource = ConnectedDataSource();
                // An empty bit list suffices, because the trigger method is called directly with
                // each bit.
                var helper = new DacqDigOutHelper(dataSource, false, new List<BitInfo>());

                // The first BitInfo argument is the bit, which is also the start and stop channel
                // checked below: here bit 3, started by digital input 3 and repeating.
                DeviceResult byDigitalIn = helper.SetDigitalOutStartAndStopTriggerAndRepeat(
                    new BitInfo(3, 0, EnDigitalOutInstrument.DigitalOutStimulator),
                    new StimulusInfo { StartTrigger = EnStartStopTrigger.DigIn3, GlobalRepeat = true });
                DeviceResult byAcquisition = helper.SetDigitalOutStartAndStopTriggerAndRepeat(
                    new BitInfo(4, 1, EnDigitalOutInstrument.DigitalOutStimulator),
                    new StimulusInfo { StartTrigger = EnStartStopTrigger.Dacq, GlobalRepeat = false });

                Assert.True(byDigitalIn.IsOK() && byAcquisition.IsOK());
                // One source starts and stops the pattern; the acquisition trigger takes the
                // instance's own sideband.
                Assert.Equal((MEA2100DigitalSourceEnumNet.DigitalIn3, 0), Source(device, DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, 3));
                // Digital input triggers set no stop source; the stop channel gets
                // CustomCL_0_UWired.
                Assert.Equal((MEA2100DigitalSourceEnumNet.CustomCL_0_UWired, 0), Source(device, DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, 3));
                // The acquisition trigger's offset is the device's virtual device index, read back
                // rather than assumed.
                int instance = dataSource.DeviceID.GetVirtualVirtualDevice();
                Assert.Equal((MEA2100DigitalSourceEnumNet.CustomDig_1_UWired, instance), Source(device, DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, 4));
                Assert.Equal((MEA2100DigitalSourceEnumNet.CustomDig_1_UWired, instance), Source(device, DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, 4));
                // GlobalRepeat of each stimulus is stored per bit: true for bit 3, false for bit
                // 4.
                Assert.Equal(new Dictionary<int, bool> { { 3, true }, { 4, false } }, device.DigitalOutGlobalRepeat);
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void ConfiguringDigitalOutsStopsAtAnOutputTheDeviceCannotDrive()
        {
            NamedDevice device = Mea2100();
            NamedDevices.Add(device);
            try
            {
                DataSource dataSource = ConnectedDataSource();
                // Only the W2100 has a video sync.
                var bitInfos = new List<BitInfo>
                {
                    new BitInfo(0, 0, EnDigitalOutInstrument.Zero),
                    new BitInfo(1, 0, EnDigitalOutInstrument.VideoSync),
                    new BitInfo(2, 0, EnDigitalOutInstrument.DigitalOutStimulator)
                };

                // Bit 0 is configured, bit 1 fails because an MEA2100 has no video sync, and bit 2
                // is never reached even though the MEA2100 can drive it.
                new DacqDigOutHelper(dataSource, false, bitInfos).ConfigureDigitalOuts(false);

                Assert.Equal(new[] { 0 }, device.DigitalSources.Keys.Select(k => k.Channel));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// The MEA2100 (or the given device) as the data acquisition plug-in lists it, unplugged
        /// again afterwards.
        /// </summary>
        private static DeviceID ListedMea2100(NamedDevice device = null)
        {
            // Defaults to a fresh MEA2100. The DeviceID is still used after the device is
            // unregistered, because the tests below only read from it.
            device = device ?? Mea2100();
            NamedDevices.Add(device);
            try
            {
                return ListedDevice();
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void DigitalOutGeneratorIsOfferedFromMea2100Firmware300On()
        {
            DeviceID deviceID = ListedMea2100();

            // The result is keyed by instrument, and the order of its keys is part of the
            // assertion below.
            var current = DigitalOutSettings.GetAvailableDigitalOutInstruments(deviceID, 0, DataSource.EnStimulationLayoutConfiguration.Unknown, false);
            // Changed on the listed DeviceID, not on the NamedDevice, to a version below the
            // 0x0300 set by Mea2100().
            deviceID.BcdDevice = 0x0299;
            var older = DigitalOutSettings.GetAvailableDigitalOutInstruments(deviceID, 0, DataSource.EnStimulationLayoutConfiguration.Unknown, false);

            Assert.Equal(
                new List<EnDigitalOutInstrument> { EnDigitalOutInstrument.Zero, EnDigitalOutInstrument.DigitalOutStimulator, EnDigitalOutInstrument.Stimulator1, EnDigitalOutInstrument.Stimulator2, EnDigitalOutInstrument.Stimulator3, EnDigitalOutInstrument.RtFeedback },
                current.Keys.ToList());
            Assert.DoesNotContain(EnDigitalOutInstrument.DigitalOutStimulator, older.Keys);
            // Exactly one instrument, the generator, is lost; all others stay offered.
            Assert.Equal(current.Count - 1, older.Count);
        }

        /// <summary>
        /// The output selection of new settings on an MEA2100-256 offers each bit the instruments of
        /// the first stimulation layout, with "None" selected.
        /// </summary>
        [Fact]
        public void DigitalOutSelectionOfNewMea2100x256SettingsOffersTheFirstLayout()
        {
            // An MEA2100-256 description with the same version as the MEA2100, listed through
            // ListedMea2100.
            DeviceID deviceID = ListedMea2100(new NamedDevice(VendorId, 0xC545, "0004-A") { DeviceName = "MEA2100-256", BcdDevice = 0x0300 });

            var settings = new DataAcquisitionSettings();
            settings.DigitalOutSettings.InitInfos(deviceID);
            DigitalOutSelectViewModel select = new DigitalOutViewModel(settings.DigitalOutSettings, deviceID, false).DigitalOutSelectViewModel;
            // The argument 0 selects the first stimulation layout, whose instruments each bit then
            // offers.
            select.CreateVMs(0);

            // Item2 of each instrument tuple is its display text.
            Assert.Equal("None", select.BitInfoVMs[0].SelectedDigitalOutInstrument.Item2);
            Assert.Contains("Digital Out Generator", select.BitInfoVMs[0].AvailableDigitalOutInstruments.Select(i => i.Item2));
        }

        /// <summary>
        /// The generator's grid of a bit edits that bit's stimulus: its rows are the stimulus's pulse
        /// lines and its tag the stimulus's index, under which the grid keeps repeat groups and the
        /// preview draws; the edit enables the download.
        /// </summary>
        [Fact]
        public void DigitalOutGeneratorGridEditsThePulseLinesOfItsBit()
        {
            DeviceID deviceID = ListedMea2100();

            var settings = new DigitalOutSettings();
            settings.InitInfos(deviceID);
            // Only bit 2 uses the generator, so only its grid is checked.
            settings.BitInfos[2].DigitalOutInstrument = EnDigitalOutInstrument.DigitalOutStimulator;
            // The 0 is passed through as given; the generator reads and edits the stimulus infos
            // of these settings.
            var generator = new DigitalOutGeneratorViewModel(settings, 0, deviceID);
            generator.CreateVMs();

            DigitalOutStimulusViewModel grid = generator.DigitalOutStimulusViewModels[2];
            // Row 1, pulse 0: value 1 for a duration of 2.
            grid.Items[1].DigitalOutPulses[0].ValueString = "1";
            grid.Items[1].DigitalOutPulses[0].DurationString = "2";
            grid.Items[1].RowRepeatString = "3";
            // The tag of bit 2's grid is the stimulus index; a GroupInfo is added to that
            // stimulus, and the preview of that tag is then redrawn.
            generator.GetStimulusInfos()[grid.DataGridTag].Groups.Add(new GroupInfo(0, 1, 2));
            generator.DigitalOutGeneratorDisplayViewModel.CreateVM(grid.DataGridTag);

            // A 2 ms pulse, three times in its row, the group of rows twice: high until 12 ms.
            Assert.Equal(12000.0, generator.DigitalOutGeneratorDisplayViewModel.Traces.Single().RenderableSeriesViewModels[0].DataSeries.XValues.Last());
            // The settings' list itself, so edits in the grid need no copying back.
            Assert.Same(settings.StimulusInfos[2].DigitalOutPulseLines, grid.Items);
            // An edit in the grid makes the Download command executable.
            Assert.True(generator.Download.CanExecute(null));
        }

        /// <summary>
        /// Saves the settings as the experiment file holds them: inside the instrument's
        /// "Settings" element.
        /// </summary>
        private static string Saved(DataAcquisitionSettings settings)
        {
            // The loader expects this wrapper: LoadFromXmlString takes the Settings element with
            // the settings element inside it.
            return new XElement("Settings", XElement.Parse(settings.GetXmlString())).ToString();
        }

        [Fact]
        public void SettingsAreSavedAndLoaded()
        {
            // Every part of the settings gets a value that differs from a new object, so the round
            // trip proves each one is saved.
            var settings = new DataAcquisitionSettings { UserDefinedName = "Rig 2" };
            settings.SelectedMeaID.MeaID = "60MEA200/30iR";
            settings.SelectedMeaID.MeaName = "60MEA";
            settings.SelectedMeaLayoutsForHeadstages = new MeaLayoutsForHeadstages();
            settings.SelectedMeaLayoutsForHeadstages.SetDefaultLayout(settings.SelectedMeaID);
            // Adds a layout for headstage serial 0001-A, index 0, with 60 electrode channels,
            // based on the default layout.
            settings.SelectedMeaLayoutsForHeadstages.AddDefault("0001-A", 0, 60);
            settings.DigitalOutSettings.BitInfos.Add(new BitInfo(2, 0, EnDigitalOutInstrument.Stimulator2));
            settings.DigitalOutSettings.StimulusInfos.Add(new StimulusInfo { StartTrigger = EnStartStopTrigger.DigIn3, GlobalRepeat = true });
            settings.VideoSyncSettings.IsEnabled = true;
            settings.VideoSyncSettings.FrameRate = 25;
            settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.TimeWindow = 80;

            var loaded = new DataAcquisitionSettings();
            // The values are read into a separate new object, so nothing comes from shared
            // instances.
            var result = loaded.SettingsXmlHandler.LoadFromXmlString(Saved(settings));

            Assert.True(result.IsOK(), result.Message);
            // Saving writes version 3, and loading reports the version it read.
            Assert.Equal(3, loaded.VersionDeserialized);
            Assert.Equal(("Rig 2", "60MEA200/30iR", "60MEA"), (loaded.UserDefinedName, loaded.SelectedMeaID.MeaID, loaded.SelectedMeaID.MeaName));
            // The headstage layout keeps both the MEA it was given and its channel count.
            Assert.Equal(("60MEA200/30iR", 60), (loaded.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos["0001-A"].Mea.MeaID, loaded.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos["0001-A"].NumberOfElectrodeChannels));
            BitInfo bit = loaded.DigitalOutSettings.BitInfos.Single();
            Assert.Equal((2, EnDigitalOutInstrument.Stimulator2), (bit.Bit, bit.DigitalOutInstrument));
            StimulusInfo stimulus = loaded.DigitalOutSettings.StimulusInfos.Single();
            Assert.Equal((EnStartStopTrigger.DigIn3, true), (stimulus.StartTrigger, stimulus.GlobalRepeat));
            Assert.Equal((true, 25), (loaded.VideoSyncSettings.IsEnabled, loaded.VideoSyncSettings.FrameRate));
            Assert.Equal(80, loaded.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.TimeWindow);
        }

        [Fact]
        public void SettingsOfVersion1GiveEveryHeadstageTheSavedMea()
        {
            var settings = new DataAcquisitionSettings();
            settings.SelectedMeaID.MeaID = "120MEA200/30iR";
            settings.SelectedMeaID.MeaName = "120MEA";
            // Saves version-3 XML first, then rewrites the Version element of the single child
            // element to 1.
            XElement saved = XElement.Parse(Saved(settings));
            saved.Elements().Single().Element("Version").Value = "1";

            var loaded = new DataAcquisitionSettings();
            Assert.True(loaded.SettingsXmlHandler.LoadFromXmlString(saved.ToString()).IsOK());
            // Added only after loading: a version-1 file gives every later headstage the single
            // saved MEA.
            loaded.SelectedMeaLayoutsForHeadstages.AddDefault("0002-B", 1, 120);

            Assert.Equal(1, loaded.VersionDeserialized);
            Assert.Equal("120MEA200/30iR", loaded.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos["0002-B"].Mea.MeaID);
        }

        [Fact]
        public void BrokenSettingsAreRefusedAndTheCurrentOnesKept()
        {
            var settings = new DataAcquisitionSettings { UserDefinedName = "Current" };
            settings.VideoSyncSettings.FrameRate = 40;

            // The element name is unknown and the version is not a number.
            var result = settings.SettingsXmlHandler.LoadFromXmlString("<Settings><Unknown><Version>x</Version></Unknown></Settings>");

            Assert.False(result.IsOK());
            // A failed load changes no value of the settings it was called on.
            Assert.Equal(("Current", 40), (settings.UserDefinedName, settings.VideoSyncSettings.FrameRate));
        }

        [Fact]
        public void RealtimeFeedbackSettingsAreKeptForTheSameChannelsAndRebuiltForOthers()
        {
            // Three electrodes with hardware IDs 10, 11 and 12, named A, B and C.
            MeaLayout layout = MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 10, "A" }, { 11, "B" }, { 12, "C" } }, "Test", 3);
            var channels = new ChannelStateMap();
            // The same IDs are passed in both lists; otherChannels below lacks 12.
            channels.GenerateMapFromHwIDs(new List<int> { 10, 11, 12 }, new List<int> { 10, 11, 12 });
            var otherChannels = new ChannelStateMap();
            otherChannels.GenerateMapFromHwIDs(new List<int> { 10, 11 }, new List<int> { 10, 11 });
            var settings = new RealtimeFeedbackSettings();
            settings.Initialize(layout, channels);
            // The threshold for hardware ID 11 and the selection of every channel are the states
            // that must survive re-initialization.
            settings.RealtimeFeedbackDetectionSettings.RisingThresholdValue[11] = 42m;
            settings.RealtimeFeedbackLogicSettings.ChannelStateMap[0].SetAllChannelsSelected(true);

            // With unchanged channels, the detection and logic settings are kept as they are.
            settings.CheckedInitialization(layout, channels, channels);
            Assert.Equal(42m, settings.RealtimeFeedbackDetectionSettings.RisingThresholdValue[11]);
            Assert.Equal(new List<int> { 10, 11, 12 }, settings.RealtimeFeedbackLogicSettings.ChannelStateMap[0].GetSelectedChannelIDs());

            // A different channel set discards all thresholds and leaves one channel map with only
            // 10 and 11, none selected.
            settings.CheckedInitialization(layout, otherChannels, otherChannels);
            Assert.Empty(settings.RealtimeFeedbackDetectionSettings.RisingThresholdValue);
            Assert.Equal(new[] { 10, 11 }, settings.RealtimeFeedbackLogicSettings.ChannelStateMap.Single().ChannelIDs.Keys);
            Assert.Empty(settings.RealtimeFeedbackLogicSettings.ChannelStateMap.Single().GetSelectedChannelIDs());
        }

        /// <summary>
        /// An electrode clicked in the feedback panel while none of the listed arrays is selected
        /// is refused: the button goes back to its state before the click.
        /// </summary>
        [Fact]
        public void FeedbackElectrodeClickWhileNoArrayIsSelectedIsRefused()
        {
            NamedDevice device = Mea2100();
            NamedDevices.Add(device);
            try
            {
                MeaLayout layout = MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 10, "A" }, { 11, "B" } }, "Test", 2);
                var channels = new ChannelStateMap();
                // Hardware IDs 10 and 11, the same on both lists.
                channels.GenerateMapFromHwIDs(new List<int> { 10, 11 }, new List<int> { 10, 11 });
                var settings = new DataAcquisitionSettings();
                settings.RealtimeFeedbackSettings.Initialize(layout, channels);
                var panelStates = settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0];
                // Every button of the first panel starts out Selected.
                panelStates.InitButtonStates(layout, null, BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Selected);
                // ListedDevice finds the MEA2100 registered above.
                var feedback = new RealtimeFeedbackViewModel(settings, ListedDevice()) { MeaLayout = layout };
                // No listed array is on connector 3, so nothing is selected.
                feedback.SetSelectedItem(3);
                BranelorUserControls.ButtonPanelItem button = panelStates.MeaButtonStates[11];
                // Clicks the electrode 11 button to NotSelected; the view model handler is then
                // expected to undo this.
                button.Click(BranelorUserControls.ButtonPanelItem.EnMeaButtonState.NotSelected);

                feedback.OnEvtPanelButtonClicked(button);

                // The click is refused and the button goes back to Selected.
                Assert.Equal((false, BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Selected), (button.ButtonClickSucceeded, button.ButtonState));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void VideoSyncAssignmentOfDigitalOutsToCameraInputsIsKeptAndRestored()
        {
            // These are static arrays, so the same DigIn and DigOut objects appear in every
            // collection, and Assert.Same can compare them.
            DigIn[] digIns = W2100DigIO.DigInChannels;
            DigOut[] digOuts = W2100DigIO.DigOutChannels;
            var assignment = new W2100VideoSyncSettings().DigOutAssignment;
            // By default the first input drives the first output, of two inputs and four outputs.
            Assert.Equal(new[] { 0, 1 }, assignment.VideoDigInOutAssignments.Select(a => a.DigIn.ChannelIndex));
            Assert.Same(digIns[0], assignment.GetAssignedDigIn(digOuts[0]));
            Assert.Same(W2100DigIO.UndefinedDigIn, assignment.GetAssignedDigIn(digOuts[1]));

            // Input 5 and output 9 are added before they are assigned, since an assignment needs
            // both in the collection.
            assignment.AddDigIn(digIns[5]);
            assignment.AddDigOut(digOuts[9]);
            assignment.AssignDigInAndDigOut(digIns[5], digOuts[9]);
            assignment.AssignDigInAndDigOut(digIns[1], digOuts[2]);
            // The map from outputs to inputs is what a restored collection is built from.
            Dictionary<DigOut, DigIn> saved = assignment.GetDigOutToDigInAssignment();

            var restored = new W2100VideoDigInOutAssignmentCollection();
            restored.InitializeFromAssignment(saved);

            // The map holds 16 outputs, and outputs without an input are entries too.
            Assert.Equal(16, saved.Count);
            // The restored collection recreates inputs 0, 1 and 5 from the assignments alone.
            Assert.Equal(new[] { 0, 1, 5 }, restored.VideoDigInOutAssignments.Select(a => a.DigIn.ChannelIndex).OrderBy(i => i));
            Assert.Same(digIns[5], restored.GetAssignedDigIn(digOuts[9]));
            Assert.Same(digIns[1], restored.GetAssignedDigIn(digOuts[2]));
            Assert.Same(digIns[0], restored.GetAssignedDigIn(digOuts[0]));
            // Inputs and outputs in use are not offered again.
            Assert.DoesNotContain(digIns[5], restored.AvailableDigIns);
            Assert.DoesNotContain(digOuts[9], restored.AvailableDigOuts);
        }

        [Fact]
        public void VideoSyncOutputsOfARemovedInputAreUnassignedAndOneInputStays()
        {
            DigIn[] digIns = W2100DigIO.DigInChannels;
            DigOut[] digOuts = W2100DigIO.DigOutChannels;
            // A new collection holds inputs 0 and 1, as the default assignment above does.
            var assignment = new W2100VideoDigInOutAssignmentCollection();
            var removed = new List<int>();
            assignment.EvtDigInSelectionChanged += (sender, e) => removed.Add(e.DigIn.ChannelIndex);

            // Removing input 0 clears its output and offers the input again.
            assignment.RemoveDigIn(digIns[0]);
            Assert.Same(W2100DigIO.UndefinedDigIn, assignment.GetAssignedDigIn(digOuts[0]));
            Assert.Contains(digIns[0], assignment.AvailableDigIns);

            // Input 1 is the last one left, so it stays, and no event is raised for it.
            assignment.RemoveDigIn(digIns[1]);
            Assert.Equal(new[] { 1 }, assignment.VideoDigInOutAssignments.Select(a => a.DigIn.ChannelIndex));
            // The event fires only for the removal that happened.
            Assert.Equal(new[] { 0 }, removed);

            // Input 0 is no longer in the collection, so it cannot be assigned.
            Assert.Throws<ArgumentException>(() => assignment.AssignDigInAndDigOut(digIns[0], digOuts[0]));
            // Output 12 was never added to this collection.
            Assert.Throws<ArgumentException>(() => assignment.AssignDigInAndDigOut(digIns[1], digOuts[12]));
        }

        /// <summary>
        /// The acquisition's handlers of headstage devices (ME2100, W2100) are not loaded by Mono;
        /// this one keeps what the acquisition's view model hands them.
        /// </summary>
        private class HeadstageDaqViewModel : DaqViewModel
        {
            /// <summary>
            /// Gives the base class a new settings object and the layout; both nulls are passed as
            /// they are.
            /// </summary>
            public HeadstageDaqViewModel(MeaLayout layout)
                : base(null, null, new DataAcquisitionSettings(), layout)
            {
                // Creates MultiwellButtonPanelViewModel, which ClickPanelButton reads.
                InitMultiwellButtonPanelVM();
            }

            /// <summary>
            /// The arguments of the last single click handled, or null if none.
            /// </summary>
            public BranelorUserControls.ButtonChangedEventArgs Handled { get; private set; }

            protected override void HandleChannelSelection(BranelorUserControls.ButtonChangedEventArgs changedEventArgs, int multiwellArrayIndex) => Handled = changedEventArgs;

            /// <summary>
            /// Only single clicks are checked, so a selection of many channels is ignored here.
            /// </summary>
            protected override void HandleSelectionOfManyChannels(List<BranelorUserControls.ButtonChangedEventArgs> changedButtons)
            {
            }
        }

        /// <summary>
        /// A click on the button of an electrode of the second headstage, in the panel the
        /// acquisition fills with that headstage's array, names that headstage and the electrode's
        /// ID within it; with a single headstage, whose layout's array the acquisition names after
        /// it, it names that headstage.
        /// </summary>
        [Fact]
        public void PanelButtonClickNamesTheHeadstageOfTheElectrode()
        {
            var multiLinear = new MultiLinearLayoutInfo();
            // HS-01 has hardware IDs 0 and 1, with offset 0.
            multiLinear.Add("HS-01", Enumerable.Range(0, 2).Select(i => new MultiLinearLayoutInfo.MultiLinearChannel(i, 0, "A" + i, MeaElectrode.EnElectrodeType.Recording)).ToList());
            // HS-02 has hardware IDs 32 and 33, with offset 32.
            multiLinear.Add("HS-02", Enumerable.Range(32, 2).Select(i => new MultiLinearLayoutInfo.MultiLinearChannel(i, 32, "B" + i, MeaElectrode.EnElectrodeType.Recording)).ToList());
            MeaLayout layout = DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "Wireless", "Wireless_MultiHeadstage", multiLinear, true);
            // Hardware ID 33 in array 1 is HS-02's, and without its offset it is 33 − 32 = 1.
            Assert.Equal(("HS-02", 33, 1), ClickPanelButton(layout, 1, 33));

            MeaLayout single = MeaLayout.GetStandardValidLinearLayout(Enumerable.Range(0, 2).ToList(), "Linear", "Linear", 2);
            // The acquisition names a single headstage's array after it, and the click must report
            // that name.
            single.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName = "HS-03";
            // With no offset, hardware ID 1 stays 1.
            Assert.Equal(("HS-03", 1, 1), ClickPanelButton(single, 0, 1));
        }

        private static (string, int, int) ClickPanelButton(MeaLayout layout, int arrayIndex, int hardwareID)
        {
            // A new view model per call, so Handled reflects only this click.
            var viewModel = new HeadstageDaqViewModel(layout);
            var panel = viewModel.MultiwellButtonPanelViewModel;
            // An empty state dictionary and a Selector panel on the given array; the window size
            // is not used by the click.
            panel.Initialize(new System.Windows.Size(), new BranelorUserControls.ButtonPanelSettings(layout, arrayIndex, false), new Dictionary<int, BranelorUserControls.MeaButtonStateInfo>(),
                BranelorUserControls.ButtonPanelViewModel.EnButtonPanelType.Selector, false, false);

            // Single throws unless exactly one button has the hardware ID, so the ID must belong
            // to the chosen array.
            panel.ClickButton(panel.Buttons.Single(b => b.HardwareID == hardwareID), BranelorUserControls.ButtonPanelItem.EnMeaButtonState.NotSelected);

            // Reads the serial number, the hardware ID and the ID without offset that the click
            // handed on.
            return (viewModel.Handled.SerialNumber, viewModel.Handled.HardwareID, viewModel.Handled.HardwareIDWithoutOffset);
        }
    }
}
