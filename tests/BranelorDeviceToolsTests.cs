/*
 * Unit tests for the device tools. They check the conversion factor arithmetic of a physical unit
 * handler. They also check XML round trips of SCU headstage settings and of a whole device ID,
 * each read back through an XmlReader already placed on its root element. Channel group tests
 * trace how hardware IDs are handed out consecutively from group sizes, or taken from a map of
 * channel states.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Xunit;

namespace Tests
{
    public class BranelorDeviceToolsTests
    {
        /// <summary>
        /// Writes as the data source does, indented and without declaration.
        /// </summary>
        private static string Write(System.Action<XmlWriter> write)
        {
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                write(writer);
            }

            return text.ToString();
        }

        /// <summary>
        /// MoveToContent skips the XML declaration and any whitespace, so the Read methods under
        /// test start on their own root element.
        /// </summary>
        private static XmlReader Reader(string xml)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void RawValuesConvertWithTheFactorOfResolutionRangeAndGain()
        {
            var handler = new PhysicalUnitInfoHandler { Unit = "V", Exponent = -12 };

            // The expected factor 30517.578125 equals 2,000,000,000 / 65536, which has 2^16 as the
            // divisor.
            handler.SetConversionFactor(16, 1, 1m);

            Assert.Equal(30517.578125m, handler.GetConversionFactor());
            // In integral form the six fractional digits move into the exponent: 30517.578125 ×
            // 10^-12 becomes 30517578125 × 10^-18.
            Assert.Equal((30517578125L, -18, "V"), handler.GetConversionFactorAsLongIntegralWithExp());

            // After this call the factor 30517.5 equals 61035 / 2, the raw value passed here
            // divided by the gain.
            handler.SetUserDefinedGainAndUpdateConversionFactor(2m, 61035);

            Assert.Equal(30517.5m, handler.GetConversionFactor());
            // With only one fractional digit left, the exponent drops by one: 30517.5 × 10^-12
            // becomes 305175 × 10^-13.
            Assert.Equal((305175L, -13, "V"), handler.GetConversionFactorAsLongIntegralWithExp());
        }

        [Fact]
        public void HandlerSavedAsXmlLoadsBackWithItsRangeAndRangeUnit()
        {
            // The writer below uses default settings and so includes an XML declaration, which
            // Reader skips.
            var handler = new PhysicalUnitInfoHandler { Unit = "V", Exponent = -12, SampleRate = 20000, RangeMinimum = -5, RangeMaximum = 5, RangeUnit = "mV" };
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
                handler.Write(writer);

            var loaded = new PhysicalUnitInfoHandler();
            loaded.Read(Reader(text.ToString()));

            Assert.Equal((20000m, -5m, 5m, "mV"), (loaded.SampleRate, loaded.RangeMinimum, loaded.RangeMaximum, loaded.RangeUnit));
        }

        [Fact]
        public void ScuSettingsSavedAsXmlLoadBackWithTheirHeadstages()
        {
            var settings = new Me2100ScuSettings("ME2100") { IsMe2100MultiInstanceMode = true, SuspendModeEnabled = true, SuspendModeAcqDuration = 60 };
            // The label "HS" with 4 reads back as "HS 4", and ChannelSelection has four entries.
            // Clearing index 1 gives the pattern {true, false, true, true} expected after loading.
            var first = new Me2100HeadstageSetting("HS", 4, "H0001", 2, DeviceID.EnScuHeadstageId.HS12) { HeadstageConnectorIndex = 2 };
            first.ChannelSelection[1] = false;
            // Two headstages are created from the scan list. They are expected back keyed by
            // serial and in the same order, H0001 before H0002.
            settings.CreateHeadstageSettingsFromScan(new[] { first, new Me2100HeadstageSetting("HS", 2, "H0002", 0, DeviceID.EnScuHeadstageId.Scu) }.ToList());

            var loaded = new Me2100ScuSettings();
            // settings.Write is passed as the writer callback, so the XML is indented and has no
            // declaration.
            loaded.Read(Reader(Write(settings.Write)));

            Assert.Equal(new[] { "H0001", "H0002" }, loaded.HeadstageSettings.Keys);
            Me2100HeadstageSetting hs = loaded.HeadstageSettings["H0001"];
            Assert.Equal(new[] { true, false, true, true }, hs.ChannelSelection);
            Assert.Equal(("HS 4", 2, DeviceID.EnScuHeadstageId.HS12), (hs.Label, hs.HeadstageConnectorIndex, hs.ScuHeadstageId));
            // The device name given to the constructor must come back from XML, along with the
            // multi-instance and suspend flags.
            Assert.Equal((true, true, 60, "ME2100"), (loaded.IsMe2100MultiInstanceMode, loaded.SuspendModeEnabled, loaded.SuspendModeAcqDuration, loaded.DeviceName));
        }

        [Fact]
        public void ScuSettingsKeepTheirModeAndWhichHeadstagesAreSelected()
        {
            var settings = new Me2100ScuSettings("ME2100") { MultiHeadstageMode = false };
            // The second headstage is stored as neither selected nor connected. Only the first
            // then counts as selected after loading.
            var second = new Me2100HeadstageSetting("HS", 2, "H0002", 0, DeviceID.EnScuHeadstageId.Scu) { Selected = false, Connected = false };
            settings.CreateHeadstageSettingsFromScan(new[] { new Me2100HeadstageSetting("HS", 4, "H0001", 2, DeviceID.EnScuHeadstageId.HS12), second }.ToList());

            var loaded = new Me2100ScuSettings();
            loaded.Read(Reader(Write(settings.Write)));

            Assert.False(loaded.MultiHeadstageMode);
            Assert.Equal((true, true), (loaded.HeadstageSettings["H0001"].Selected, loaded.HeadstageSettings["H0001"].Connected));
            Assert.Equal((false, false), (loaded.HeadstageSettings["H0002"].Selected, loaded.HeadstageSettings["H0002"].Connected));
            Assert.Equal(1, loaded.GetNumberOfSelectedMe2100Headstages());
        }

        [Fact]
        public void ChannelGroupsTakeConsecutiveHardwareIDsInGroupOrder()
        {
            var groups = new AdcChannelGroups();

            // The expected IDs give 60 electrode channels, 68 − 8, at 0–59. Analog channels take
            // 60–67 and the single digital channel takes 68. ID 69 belongs to none of the checked
            // groups, and STG channels take 70–73. The total of 74 is 60 + 8 + 1 + 1 + 4.
            groups.SetHwChannelIDs(68, 8, 1, 1, 4, 0, 0, 0, 0, 0);

            Assert.Equal(Enumerable.Range(0, 60), groups.ElectrodeChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(60, 8), groups.AnalogChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(new[] { 68 }, groups.DigitalChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(70, 4), groups.StgChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(74, groups.TotalNumberOfChannels);

            // Disabling one electrode channel keeps it among the available IDs but removes it from
            // the selected ones, leaving 59 of 60.
            groups.ElectrodeChannelGroup.EnableChannel(5, false);

            Assert.False(groups.ElectrodeChannelGroup.IsChannelEnabled(5));
            Assert.Equal(59, groups.ElectrodeChannelGroup.GetSelectedHardwareIDs().Count);
        }

        [Fact]
        public void ChannelGroupSetFromChannelStatesCountsThem()
        {
            var groups = new AdcChannelGroups();
            groups.SetHwChannelIDs(4, 0, 1, 0, 0, 0, 0, 0, 0, 0);

            // The map replaces the electrode group's IDs. Its six entries include the disabled IDs
            // 1 and 9 and the IDs 8 and 9 outside the earlier range.
            groups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Electrode, new Dictionary<int, bool> { { 0, true }, { 1, false }, { 2, true }, { 3, true }, { 8, true }, { 9, false } });

            Assert.Equal(6, groups.ElectrodeChannelGroup.NumberOfChannels);
            // NumberOfChannels counts every entry of the map whether enabled or not. The total of
            // 7 is those 6 plus the single digital channel.
            Assert.Equal(7, groups.TotalNumberOfChannels);
            Assert.Equal(new[] { 0, 2, 3, 8 }, groups.ElectrodeChannelGroup.GetSelectedHardwareIDs());
        }

        [Fact]
        public void DeviceIsFoundAgainFromItsInstrumentNameAndItsSavedXml()
        {
            // An ME2100 with two SCU headstages, one channel of the first deselected.
            var device = new DeviceID("Vendor", "ME2100", "ME2100-System", "00123-A", "1", "", 0x1E26, 0xC546, 0x100, DeviceID.EnBranelorBusType.BranelorUsbBus);
            // VirtualDevice is the field that differs in the copy below. The checks show it takes
            // part in Equals but can be left out when comparing name strings.
            device.PropDeviceConfig.VirtualDevice = 1;
            device.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEA60;
            var first = new Me2100HeadstageSetting("HS", 4, "H0001", 2, DeviceID.EnScuHeadstageId.HS12) { HeadstageConnectorIndex = 2 };
            first.ChannelSelection[1] = false;
            device.Me2100Settings.CreateHeadstageSettingsFromScan(new[] { first, new Me2100HeadstageSetting("HS", 2, "H0002", 0, DeviceID.EnScuHeadstageId.Scu) }.ToList());

            // The device is rebuilt from its name-conforming string with "HS7" passed in. Equals
            // is still expected to hold, and the rebuilt ID must still be recognised as an SCU
            // device.
            DeviceID fromName = DeviceID.FromNameConformingString(device.ToNameConformingString("HS7"));
            var other = new DeviceID(device);
            other.PropDeviceConfig.VirtualDevice = 0;

            Assert.True(device.Equals(fromName));
            Assert.True(fromName.IsScuDevice());
            Assert.False(device.Equals(other));
            Assert.True(DeviceID.NameConformingStringEqualsWithoutVirtualDevice(device.ToNameConformingString(), other.ToNameConformingString()));

            var loaded = new DeviceID();
            // The device XML is wrapped in a DataSource element and followed by a sibling Next
            // element. This tells whether Read consumes exactly the device element.
            XmlReader reader = Reader("<DataSource>" + Write(device.Write) + "<Next/></DataSource>");
            // Reader leaves the reader on DataSource, and this Read moves it onto the device's own
            // element, where DeviceID.Read expects to start.
            reader.Read();
            loaded.Read(reader);
            // One more Read must land on Next. So DeviceID.Read is expected to stop on the last
            // node of its element, letting an enclosing reader carry on with the following
            // siblings.
            reader.Read();

            Assert.Equal("Next", reader.Name);
            Assert.True(device.Equals(loaded));
            Assert.Equal((device.DeviceName, device.BcdDevice, device.PropDeviceConfig.AdapterType), (loaded.DeviceName, loaded.BcdDevice, loaded.PropDeviceConfig.AdapterType));
            Assert.Equal(new[] { "H0001", "H0002" }, loaded.Me2100Settings.HeadstageSettings.Keys);
            Me2100HeadstageSetting hs = loaded.Me2100Settings.HeadstageSettings["H0001"];
            Assert.Equal(new[] { true, false, true, true }, hs.ChannelSelection);
            Assert.Equal((2, DeviceID.EnScuHeadstageId.HS12), (hs.HeadstageConnectorIndex, hs.ScuHeadstageId));
        }
    }
}
