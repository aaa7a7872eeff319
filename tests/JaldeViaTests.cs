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
        public void StimulusDownloadedToAnMea2100ReachesTheStimulatorAndStarts()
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
                Assert.Equal((true, true), stimulator.DownloadStimulus(2));
                stimulator.Start(new List<int> { 2 });

                // Stimulus 2 drives the second stimulator; a looped pattern is framed by a leading
                // empty segment and a trailing end-of-loop marker.
                var sent = device.ChannelData[(1u, STG_DestinationEnumNet.CSTG2XX_DD_VOLTAGE)];
                Assert.Equal(new[] { 0, 1000, -500, -1 }, sent.Amplitude);
                Assert.Equal(new ulong[] { 0, 100, 200, 0 }, sent.Duration);
                Assert.Equal(0b010u, device.StartedTriggers);
                Assert.Equal(StimulatorMEA2100.enState.Running, states.Last().States[2].TaskStates[StimulatorMEA2100.enTask.Stimulate]);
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
    }
}
