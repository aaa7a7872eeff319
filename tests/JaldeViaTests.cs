using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlnoTra.SysaLio;
using Branelor.DeviceTools;
using Branelor.Usb;
using GalteLio.PluginManagement;
using JaldeVia;
using NorneMex.Core.ExtensionDefinitions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Devices are plugged into the USB stand-in, which all tests share, so they run one after the
    /// other and unplug what they plugged in.
    /// </summary>
    [Collection("InstrumentFactory")]
    public class JaldeViaTests
    {
        private const ushort VendorId = 0x1E26;
        private const ushort Mea2100ProductId = 0xC541;

        /// <summary>
        /// Starts the data source on the electrodes, keeps each electrode's samples of its first two
        /// blocks and stops it.
        /// </summary>
        private static Dictionary<int, List<int>> ReceiveTwoBlocks(DataSource dataSource, List<int> electrodes)
        {
            var received = new Dictionary<int, List<int>>();
            var twoBlocks = new CountdownEvent(2);
            dataSource.EvtElectrodeChannelDataI += (sender, e) =>
            {
                foreach (var chunk in e.DataPacket.Data)
                {
                    if (!received.ContainsKey(chunk.Key))
                    {
                        received[chunk.Key] = new List<int>();
                    }

                    received[chunk.Key].AddRange(chunk.Value.Data);
                }

                if (twoBlocks.CurrentCount > 0)
                {
                    twoBlocks.Signal();
                }
            };
            dataSource.SetChannels(electrodes);

            Assert.True(dataSource.Start(true).IsOK());
            Assert.True(twoBlocks.Wait(10000));
            dataSource.SyncStop(DataSource.EnReasonForStop.DacqStopped);

            return received;
        }

        /// <summary>
        /// The data acquisition plug-in as the program loads it, with the devices its metadata names.
        /// </summary>
        private static void LoadDataAcquisitionPlugin()
        {
            // Mono reads the acquisition's metadata, though it does not load the class itself.
            var plugin = (BranelorExtensionMetadataAttribute)typeof(DataAcquisitionSettings).Assembly.GetType("AlnoTra.SysaLio.DataAcquisition")
                .GetCustomAttributes(typeof(BranelorExtensionMetadataAttribute), false).Single();
            InstrumentFactory.GetAllInstrumentDescriptionsWhere = (predicate, onlyValid) => Tuple.Create(
                new List<Tuple<string, IBranelorExtensionMetadata>>(),
                new List<IBranelorExtensionMetadata> { plugin }.Where(m => predicate(m)).ToList());
        }

        /// <summary>
        /// An MEA2100 with a 60 electrode headstage on its first port (serial "-A") and 8 analog
        /// inputs; its five digital words are digital in, feedback and three sideband words.
        /// </summary>
        private static NamedDevice Mea2100(int frames)
        {
            return new NamedDevice(VendorId, Mea2100ProductId, "0001-A")
            {
                DeviceName = "MEA2100",
                AdapterType = AdapterTypeEnumNet.Usb4ChMe60,
                AnalogChannels = 68,
                DigitalChannels = 5,
                Samples = Enumerable.Range(0, 73).Select(channel => Enumerable.Range(0, frames).Select(frame => channel * 100000 + frame).ToArray()).ToArray()
            };
        }

        private static DeviceID ListedDevice()
        {
            LoadDataAcquisitionPlugin();
            var manager = new DeviceManager(null);
            Assert.True(manager.LoadAvailableDataSources(0, false, string.Empty, false, false).IsOK());
            return manager.AvailableDataSourceIDs.Single().Item1;
        }

        [Fact]
        public void DeviceManagerListsNoDeviceUntilOneIsPluggedInAndReportsItsRemoval()
        {
            LoadDataAcquisitionPlugin();
            var manager = new DeviceManager(null);
            var arrived = new List<DeviceID>();
            var removed = new List<DeviceID>();
            manager.EvtDeviceArrival += arrived.Add;
            manager.EvtDeviceRemoval += removed.Add;

            Assert.True(manager.LoadAvailableDataSources(0, false, string.Empty, false, false).IsOK());
            Assert.Empty(manager.AvailableDataSourceIDs);

            NamedDevice device = Mea2100(0);
            NamedDevices.Add(device);
            try
            {
                Assert.Equal(Mea2100ProductId, arrived.Single().ProductID);
                DeviceID listed = manager.AvailableDataSourceIDs.Single().Item1;
                Assert.Equal(("0001-A", 60, 8), (listed.SerialNumber, listed.PropDeviceConfig.ChannelCountHS1, listed.PropDeviceConfig.ChannelCountIF));
            }
            finally
            {
                NamedDevices.Remove(device);
            }

            Assert.Equal("0001-A", removed.Single().SerialNumber);
        }

        /// <summary>
        /// An ME2100 with headstages is listed with the SCU on its interface, which the palette asks
        /// for before it offers an SCU device.
        /// </summary>
        [Fact]
        public void Me2100WithHeadstagesIsListedWithItsScu()
        {
            NamedDevice device = new NamedDevice(VendorId, 0xC546, "0002-A") { DeviceName = "ME2100", AnalogChannels = 8, DigitalChannels = 14 };
            device.ScuHeadstages.Add((0, SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_60_21, "HS-03", 60));
            NamedDevices.Add(device);
            try
            {
                Assert.Equal(DeviceID.EnHeadstageId.SCU, ListedDevice().PropDeviceConfig.HeadstageId);
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void DataSourceOfAnMea2100DeliversTheSamplesHandedToTheDevice()
        {
            // Two blocks of a tenth of a second at the default 10 kHz.
            NamedDevice device = Mea2100(2000);
            NamedDevices.Add(device);
            try
            {
                var dataSource = new DataSource(ListedDevice());
                dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
                Assert.True(dataSource.Initialize(true, false).state.IsOK());
                List<int> electrodes = dataSource.AdcChannelGroups.ElectrodeChannelGroup.GetAvailableHardwareIDs();
                Assert.Equal(60, electrodes.Count);

                Dictionary<int, List<int>> received = ReceiveTwoBlocks(dataSource, electrodes);

                Assert.Equal(electrodes, received.Keys.OrderBy(k => k).ToList());
                Assert.All(electrodes, channel => Assert.Equal(device.Samples[channel], received[channel]));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void DataSourceOfAnUnpluggedDeviceFailsToInitializeButKeepsTheDevice()
        {
            NamedDevice device = Mea2100(0);
            NamedDevices.Add(device);
            DeviceID listed;
            try
            {
                listed = ListedDevice();
            }
            finally
            {
                NamedDevices.Remove(device);
            }

            var dataSource = new DataSource(listed);
            dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
            var (state, needsDeviceDeletion) = dataSource.Initialize(true, false);

            Assert.Equal("Failed to connect: Device not found: MEA2100", state.Message);
            Assert.False(needsDeviceDeletion);
        }

        [Fact]
        public void StimulusSetOnAnMea2100IsStartedOnItsStimulator()
        {
            NamedDevice device = Mea2100(0);
            NamedDevices.Add(device);
            try
            {
                DeviceID deviceID = ListedDevice();
                // A single 60 electrode headstage, with its three stimulators.
                deviceID.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEACardType;
                var stimulator = new StimulatorMEA2100(false, deviceID, false, false, 2);
                Assert.True(stimulator.Initialize(false).IsOK());
                var states = new List<StimulatorMEA2100.StateEventArgs>();
                stimulator.EvtState += states.Add;

                stimulator.SetStimulus(new StimulatorMEA2100.StimulusDefinition
                {
                    StimulusID = 2,
                    StimulusPattern = new List<StimulatorMEA2100.DataPoint> { new StimulatorMEA2100.DataPoint(100, 1000), new StimulatorMEA2100.DataPoint(200, -500) },
                    BlankingMarker = new List<StimulatorMEA2100.DataPoint> { new StimulatorMEA2100.DataPoint(100, 1), new StimulatorMEA2100.DataPoint(200, 1) },
                    SyncSignal = new List<StimulatorMEA2100.DataPoint> { new StimulatorMEA2100.DataPoint(100, 1), new StimulatorMEA2100.DataPoint(200, 1) },
                    LoopStimulus = true,
                    StgMode = enStgMode.Voltage
                });
                stimulator.Start(new List<int> { 2 });

                // Stimulus 2 drives the second stimulator.
                Assert.Equal(0b010u, device.StartedTriggers);
                Assert.Equal(StimulatorMEA2100.enState.Running, states.Last().States[2].TaskStates[StimulatorMEA2100.enTask.Stimulate]);
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// A W2100 receiver (4 x 42 headstage channels, 8 analog inputs, digital in and feedback)
        /// with an opto stimulation headstage in time slot 0 and a recording headstage in time
        /// slot 1.
        /// </summary>
        private static NamedDevice W2100(int frames)
        {
            var device = new NamedDevice(VendorId, 0xC588, "0003")
            {
                DeviceName = "W2100",
                AnalogChannels = 176,
                DigitalChannels = 2,
                Samples = Enumerable.Range(0, 178).Select(channel => Enumerable.Range(0, frames).Select(frame => channel * 100000 + frame).ToArray()).ToArray()
            };
            device.AddW2100Headstage(7, HeadStageIDType.HeadstageTypeEnum.OPTO_WITH_CURRENT_HS, "W2100-HS32-0007", 0);
            device.AddW2100Headstage(9, HeadStageIDType.HeadstageTypeEnum.HeadstageType_EA1X32_Poly2_Standard, "W2100-HS32-0009", 1);
            return device;
        }

        [Fact]
        public void DataSourceOfAW2100ListsItsHeadstagesAndDeliversTheirChannels()
        {
            // Two blocks of a tenth of a second at the default 10 kHz.
            NamedDevice device = W2100(2000);
            NamedDevices.Add(device);
            try
            {
                var dataSource = new DataSource(ListedDevice());
                dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
                Assert.True(dataSource.Initialize(true, false).state.IsOK());
                Assert.True(dataSource.ScanForW2100Headstages().IsOK());

                // Both headstages are listed, selected in the time slots they answer in.
                Assert.Equal(new[] { ("W2100-HS32-0007", 0, EnW2100StimulationType.Opto), ("W2100-HS32-0009", 1, EnW2100StimulationType.None) },
                    dataSource.W2100Settings.GetSelectedW2100HeadstageSettings().Select(s => (s.SerialNumber, s.W2100TimeSlotNumber, s.GetW2100HeadstageType())));

                // The W2100 configuration gives each headstage the default layout of its channel
                // count, from the layouts loaded before the scan.
                Assert.True(dataSource.LoadConfiguration(null, null).IsOK());
                Assert.All(dataSource.W2100Settings.GetSelectedW2100HeadstageSettings(),
                    s => Assert.Equal(32, dataSource.MeaConfiguration.GetDefaultLayoutForChannels(s.NumberOfChannels, false).GetNumberOfAllElectrodes()));
                List<int> electrodes = dataSource.AdcChannelGroups.ElectrodeChannelGroup.GetAvailableHardwareIDs();
                Assert.Equal(128, electrodes.Count);

                Dictionary<int, List<int>> received = ReceiveTwoBlocks(dataSource, electrodes);

                // The 32 electrodes of time slot 0 are the receiver's channels 0-31, those of
                // time slot 1 its channels 42-73; the empty time slots 2 and 3 send zeros.
                Assert.All(Enumerable.Range(0, 32), e => Assert.Equal(device.Samples[e], received[e]));
                Assert.All(Enumerable.Range(0, 32), e => Assert.Equal(device.Samples[42 + e], received[32 + e]));
                Assert.All(Enumerable.Range(64, 64), e => Assert.All(received[e], sample => Assert.Equal(0, sample)));
                Assert.False(device.W2100Headstages.Any(h => h.SamplingActive));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void DataSourceOfAW2100FindsTheLinearLayoutThatASavedSetupNamesForAHeadstage()
        {
            NamedDevice device = W2100(1);
            NamedDevices.Add(device);
            try
            {
                // Started afresh: the layouts are loaded, and no headstage has asked for its default yet.
                var dataSource = new DataSource(ListedDevice());
                dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
                Assert.True(dataSource.Initialize(true, false).state.IsOK());
                Assert.True(dataSource.LoadConfiguration(null, null).IsOK());

                Assert.Equal(32, dataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID("Linear32").GetNumberOfAllElectrodes());
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// A W2100 setup saved in multi headstage mode and opened while the receiver is unplugged
        /// keeps that mode, which the data source then takes from its saved W2100 settings.
        /// </summary>
        [Fact]
        public void SavedW2100DataSourceKeepsItsMultiHeadstageModeWhenTheReceiverIsUnplugged()
        {
            NamedDevice device = W2100(0);
            NamedDevices.Add(device);
            DataSource saved;
            try
            {
                saved = new DataSource(ListedDevice());
                saved.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
                Assert.True(saved.Initialize(true, false).state.IsOK());
                Assert.True(saved.W2100Settings.MultiHeadstageMode);
            }
            finally
            {
                NamedDevices.Remove(device);
            }

            var loaded = new DataSource();
            loaded.FromXmlString(saved.GetXmlString());
            Assert.False(loaded.Initialize(true, false).state.IsOK());

            Assert.Equal((true, true), (loaded.W2100Settings.MultiHeadstageMode, loaded.DeviceID.W2100MultiHeadstageMode));
        }

        /// <summary>
        /// The video sync panel of a W2100 whose serial number names no USB port ("-A" or "-B")
        /// gets a failure, and the device is free again for the next caller.
        /// </summary>
        [Fact]
        public void VideoSyncOfAW2100WhoseSerialNumberNamesNoPortFailsAndFreesTheDevice()
        {
            NamedDevice device = W2100(0);
            NamedDevices.Add(device);
            try
            {
                var dataSource = new DataSource(ListedDevice());
                dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
                Assert.True(dataSource.Initialize(true, false).state.IsOK());

                Assert.False(dataSource.ConfigureVideoSync(true, 25).IsOK());
                Assert.False(dataSource.IsVideoSyncEnabled(out _).Item1.IsOK());
                Assert.True(System.Threading.Tasks.Task.Run(() => dataSource.GetFirmwareInfo()).Wait(10000));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// The W2100 stimulator keeps electrical (Neuro) and light (Opto) stimulators: a voltage
        /// or current stimulation headstage is an electrical one.
        /// </summary>
        [Fact]
        public void VoltageAndCurrentStimulationHeadstagesAreElectricalStimulators()
        {
            Assert.All(new[] { HeadStageIDType.HeadstageTypeEnum.VOLTAGE_STIMULATION_HS, HeadStageIDType.HeadstageTypeEnum.CURRENT_STIMULATION_HS },
                type => Assert.Equal(EnW2100StimulationType.Neuro, W2100Settings.TranslateStimulationHeadstageType(type)));
        }

        [Fact]
        public void W2100StimulatorRunsOnTheHeadstageWithStimulatorsUntilItIsStopped()
        {
            NamedDevice device = W2100(0);
            NamedDevices.Add(device);
            try
            {
                var stimulator = new StimulatorW2100(ListedDevice());
                var states = new List<StimulatorW2100.HeadstageStateEventArgs>();
                stimulator.EvtHeadstageState += states.Add;
                Assert.True(stimulator.Initialize().IsOK());

                // A light pulse of 1 ms on the first stimulator of the opto headstage in time
                // slot 0.
                stimulator.SelectHeadstage(0);
                stimulator.StimulusData = new[] { Tuple.Create(new List<long> { 1000000, 0 }, new List<int> { 5000, 0 }), null };
                Assert.True(stimulator.Download(false, StimulatorW2100.EnStgDestination.Opto).IsOK());
                Assert.True(device.ChannelData.ContainsKey((0u, STG_DestinationEnumNet.TO_OPTO)));
                stimulator.Start(1);

                // The main window shows the stimulator on while a channel of a headstage runs.
                Assert.Equal((true, false), (states.Last().HS1.Channel1Running, states.Last().HS1.Channel2Running));

                // The recording headstage in time slot 1 has no stimulator to start.
                stimulator.SelectHeadstage(1);
                stimulator.Start(1);
                Assert.Equal((true, false), (states.Last().HS1.Channel1Running, states.Last().HS2.Channel1Running));

                stimulator.SelectHeadstage(0);
                stimulator.Stop(1);
                Assert.False(states.Last().HS1.Channel1Running);
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void InListModeEveryStimulatorKeepsTheTriggerSourceOfTheListStimulus()
        {
            NamedDevice device = Mea2100(0);
            NamedDevices.Add(device);
            try
            {
                DeviceID deviceID = ListedDevice();
                deviceID.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEACardType;
                var stimulator = new StimulatorMEA2100(false, deviceID, false, false, 2);
                Assert.True(stimulator.Initialize(false).IsOK());
                stimulator.SetListMode(true, new Dictionary<int, (StimulatorMEA2100.enStartMode, StimulatorMEA2100.EnRetriggerAction)>
                {
                    { 1, (StimulatorMEA2100.enStartMode.DigitalIn3, StimulatorMEA2100.EnRetriggerAction.Restart) },
                    { 2, (StimulatorMEA2100.enStartMode.Software, StimulatorMEA2100.EnRetriggerAction.Restart) }
                });

                // Stimulus 2 does not carry the list, so the source of the list stimulus is read
                // back from the device and set again with the new retrigger mode.
                stimulator.SetStartMode(new List<int> { 2 }, StimulatorMEA2100.enStartMode.Software, StimulatorMEA2100.EnRetriggerAction.Ignore);

                Assert.Equal(new uint[] { 0, 1, 2 }, device.TriggerSources.Keys.OrderBy(trigger => trigger));
                Assert.All(device.TriggerSources.Values, source => Assert.Equal(TriggerSourceEnumNet.enDigitalIn4, source));
                Assert.All(device.RetriggerModes.Values, mode => Assert.Equal(RetriggerActionEnumNet.CSTG2XX_RA_IGNORE, mode.Action));
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        [Fact]
        public void InListModeAStimulusCanBeSetBeforeTheListStimulus()
        {
            NamedDevice device = Mea2100(0);
            NamedDevices.Add(device);
            try
            {
                DeviceID deviceID = ListedDevice();
                deviceID.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEACardType;
                var stimulator = new StimulatorMEA2100(false, deviceID, false, false, 2);
                Assert.True(stimulator.Initialize(false).IsOK());
                stimulator.SetListMode(true, new Dictionary<int, (StimulatorMEA2100.enStartMode, StimulatorMEA2100.EnRetriggerAction)>
                {
                    { 1, (StimulatorMEA2100.enStartMode.DigitalIn3, StimulatorMEA2100.EnRetriggerAction.Restart) },
                    { 2, (StimulatorMEA2100.enStartMode.Software, StimulatorMEA2100.EnRetriggerAction.Restart) }
                });

                // Stimulus 2 first, then the list stimulus 1; starting runs the list stimulus.
                foreach (int stimulusID in new[] { 2, 1 })
                {
                    stimulator.SetStimulus(new StimulatorMEA2100.StimulusDefinition
                    {
                        StimulusID = stimulusID,
                        StimulusPattern = new List<StimulatorMEA2100.DataPoint> { new StimulatorMEA2100.DataPoint(100, 1000), new StimulatorMEA2100.DataPoint(200, -500) },
                        BlankingMarker = new List<StimulatorMEA2100.DataPoint> { new StimulatorMEA2100.DataPoint(100, 1), new StimulatorMEA2100.DataPoint(200, 1) },
                        SyncSignal = new List<StimulatorMEA2100.DataPoint> { new StimulatorMEA2100.DataPoint(100, 1), new StimulatorMEA2100.DataPoint(200, 1) },
                        StgMode = enStgMode.Voltage
                    });
                }
                stimulator.Start(new List<int> { 1, 2 });

                Assert.Equal(0b001u, device.StartedTriggers);
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// An ME2100 data source saved with the SCU headstages of its scan, as the experiment setup
        /// keeps the acquisition's device, reads them back.
        /// </summary>
        [Fact]
        public void SavedMe2100DataSourceReadsBackItsScuHeadstages()
        {
            NamedDevice device = new NamedDevice(VendorId, 0xC546, "0007-A") { DeviceName = "ME2100", AnalogChannels = 8, DigitalChannels = 14 };
            NamedDevices.Add(device);
            try
            {
                var saved = new DataSource(ListedDevice());
                saved.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
                Assert.True(saved.Initialize(true, false).state.IsOK());
                var first = new Me2100HeadstageSetting("HS", 3, "H0001", 2, DeviceID.EnScuHeadstageId.HS12) { HeadstageConnectorIndex = 1 };
                first.ChannelSelection[2] = false;
                saved.DeviceID.Me2100Settings.CreateHeadstageSettingsFromScan(new List<Me2100HeadstageSetting> { first, new Me2100HeadstageSetting("HS", 2, "H0002", 0, DeviceID.EnScuHeadstageId.Scu) });
                saved.Me2100Settings = saved.DeviceID.Me2100Settings;

                var loaded = new DataSource();
                loaded.FromXmlString(saved.GetXmlString());

                foreach (Me2100ScuSettings settings in new[] { loaded.Me2100Settings, loaded.DeviceID.Me2100Settings })
                {
                    Assert.Equal(new[] { "H0001", "H0002" }, settings.HeadstageSettings.Keys);
                    Assert.Equal(new[] { true, true, false }, settings.HeadstageSettings["H0001"].ChannelSelection);
                    Assert.Equal((1, DeviceID.EnScuHeadstageId.HS12), (settings.HeadstageSettings["H0001"].HeadstageConnectorIndex, settings.HeadstageSettings["H0001"].ScuHeadstageId));
                }
            }
            finally
            {
                NamedDevices.Remove(device);
            }
        }

        /// <summary>
        /// The data source's properties written without indentation, so no whitespace lies between
        /// the elements of its physical unit values, read back.
        /// </summary>
        [Fact]
        public void PropertiesWrittenWithoutIndentationReadBack()
        {
            var saved = new PropertyDataSource();
            saved.SetResolutionPerDigitElectrodeGroup(59600, 12, AnalogUnitEnumNet.Volt);
            saved.SetResolutionPerDigitAnalogGroup(27418136, 15, AnalogUnitEnumNet.Volt);
            saved.SetRangesElectrodeGroup(-2000000, 6, 2000000, 6, AnalogUnitEnumNet.Volt);
            saved.SetRangesAnalogGroup(-4000000, 6, 4000000, 6, AnalogUnitEnumNet.Volt);
            var xml = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(xml, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                saved.Write(writer);
            }

            var loaded = new PropertyDataSource();
            loaded.FromXmlString(xml.ToString());

            Assert.Equal((59600, 27418), (loaded.ResolutionPerDigitInPicoVoltElectrodeGroup, loaded.ResolutionPerDigitInPicoVoltAnalogGroup));
            Assert.Equal(("-2000.0 mV to +2000.0 mV", -4000000m), (loaded.VoltageRangesDisplayStringElectrodeGroup, loaded.VoltageRangeMinInMicroVoltAnalogGroup));
        }

        /// <summary>
        /// A data source file whose WPA settings give a Size larger than their headstages still loads
        /// the selected headstage and the W2100 settings that follow them.
        /// </summary>
        [Fact]
        public void WpaSettingsWithATooLargeSizeLeaveTheW2100SettingsAfterThemInPlace()
        {
            var saved = new WpaSettings();
            saved.Settings.Clear();
            saved.Settings.Add(new WpaSetting { SerialNumber = "P0" });
            saved.Settings.Add(new WpaSetting { SerialNumber = "P1" });
            saved.SelectedHeadstageIndex = 1;
            var w2100Settings = new W2100Settings { MultiHeadstageMode = true };
            w2100Settings.Settings.Add("hs1", new WpaSetting { SerialNumber = "W-1" });
            var xml = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(xml, new System.Xml.XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("DataSource");
                saved.Write(writer);
                w2100Settings.Write(writer);
                writer.WriteEndElement();
            }

            var loaded = new DataSource();
            loaded.FromXmlString(xml.ToString().Replace("<Settings Size=\"2\">", "<Settings Size=\"3\">"));

            Assert.Equal((2, 1), (loaded.WpaSettings.Settings.Count, loaded.WpaSettings.SelectedHeadstageIndex));
            Assert.Equal((true, "W-1"), (loaded.W2100Settings.MultiHeadstageMode, loaded.W2100Settings.Settings["hs1"].SerialNumber));
        }
    }
}
