/*
 * Unit tests for MEA electrode layouts. Some tests write layout and channel-routing XML files into
 * a temporary directory. They then check how hardware IDs map to wells, electrodes and display
 * grid cells. Others build multi-headstage layouts in memory and store them inside recording
 * stream settings. They edit the stored XML to test which missing elements fail the read and which
 * fall back to defaults. The last test loads a whole directory for two devices, checking which
 * predefined, linear and custom layouts each one is offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own directory, and Dispose
    /// deletes it again.
    /// </summary>
    public class BranelorMeaConfigurationsTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form makes the directory name unique, so runs in parallel or left over
        /// from a crash do not share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "layouts-" + Guid.NewGuid().ToString("N"));

        public BranelorMeaConfigurationsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the layout and routing files written into the
            // directory.
            Directory.Delete(_dir, true);
        }

        private static XElement Electrode(int id, string name, int column, string type)
        {
            return new XElement("Electrode", new XElement("ID", id), new XElement("Name", name), new XElement("ArrayIndex", 0),
                new XElement("DisplayGridColumn", column), new XElement("DisplayGridRow", 0), new XElement("Group", 0),
                new XElement("PosX", 0), new XElement("PosY", 0), new XElement("PosZ", 0), new XElement("Diameter", 30),
                new XElement("ElectrodeType", type));
        }

        private static XElement Array(int index, string name)
        {
            return new XElement("Array", new XElement("ArrayIndex", index), new XElement("ArrayName", name),
                new XElement("ArrayLabelPrefix", name), new XElement("ArrayGridColumn", index), new XElement("ArrayGridRow", 0),
                new XElement("DisplayGridColumns", 2), new XElement("DisplayGridRows", 1));
        }

        /// <summary>
        /// Writes a two-well layout file with electrodes 0 ("11", recording) and 1 ("21", reference)
        /// in each well, routed by a routing file: well A from hardware IDs 10, 11 and well B from 20, 21.
        /// </summary>
        private string WriteTwoWellLayout(XElement custom = null)
        {
            // Passing a custom element switches to a one-well layout with the MEA ID Custom2,
            // marked as custom, that names the routing "Standard". Without it the layout has two
            // wells and the MEA ID Test4, using the TwoWells routing.
            string routingName = custom == null ? "TwoWells" : "Standard";
            var layout = new XElement("MeaLayout",
                new XElement("Header", new XElement("Version", 1), new XElement("FileDate", "2020-01-01"), new XElement("MeaID", custom == null ? "Test4" : "Custom2"),
                    new XElement("MeaName", custom == null ? "Test 4" : "Custom 2"), new XElement("ArrayTypeName", "MEA"), new XElement("IsCustom", custom != null)),
                custom,
                new XElement("Multiwell", new XElement("ArrayGridColumns", 2), new XElement("ArrayGridRows", 1),
                    new XElement("ChannelRouting", routingName), new XElement("ChannelRoutingNumChannels", 2), new XElement("NamePrefix", "W"),
                    new XElement("ElectrodeArrays", custom == null ? new[] { Array(0, "A"), Array(1, "B") } : new[] { Array(0, "A") })),
                new XElement("ElectrodeLayout", new XElement("Electrodes", Electrode(0, "11", 0, "Recording"), Electrode(1, "21", 1, "Reference"))));
            string file = Path.Combine(_dir, custom == null ? "Test4.xml" : "Custom2.xml");
            layout.Save(file);

            // Each tuple is (hardware ID, array index, electrode ID). It routes hardware 10 and 11
            // to electrodes 0 and 1 of well A, and 20 and 21 to those of well B.
            var channels = new[] { (10, 0, 0), (11, 0, 1), (20, 1, 0), (21, 1, 1) }.Select(c =>
                new XElement("Channel", new XElement("ID", c.Item1), new XElement("ArrayIndex", c.Item2), new XElement("ElectrodeID", c.Item3)));
            // The routing file is written whichever variant is chosen, and its name matches the
            // ChannelRouting value of the two-well layout.
            new XElement("BranelorMeaChannelRouting", new XElement("Header", new XElement("MeaID", "Test4"), new XElement("Version", 1)),
                new XElement("Channels", channels)).Save(Path.Combine(_dir, "TwoWells.xml"));
            return file;
        }

        [Fact]
        public void LayoutFileRoutesHardwareChannelsToTheElectrodesOfEachWell()
        {
            var layout = new MeaLayout();

            Assert.True(layout.Load(WriteTwoWellLayout()).IsOK());

            Assert.Equal(2, layout.GetNumberOfArrays());
            // Array 1, electrode 1 resolves through the routing to hardware ID 21.
            Assert.Equal(21, layout.GetHardwareID(1, 1));
            Assert.Equal(0, layout.GetElectrodeIDForArray(1, 20));
            // The name combines the array label prefix "B" with the electrode name "11".
            Assert.Equal("B11", layout.GetElectrodeFromHardwareID(20).Name);
            Assert.Equal(0, layout.GetArrayFromHardwareID(11));
            Assert.Equal(1, layout.GetArrayFromHardwareID(21));
            Assert.Equal(new List<int> { 10, 11 }, layout.GetHardwareIDsForArray(0));
            // Each well has one recording electrode and one reference electrode, and only the
            // recording ones are counted.
            Assert.Equal(2, layout.GetNumberOfRecordingElectrodes());
            // Electrode 0 sits in grid column 0, row 0, so that cell of well B shows hardware ID
            // 20.
            Assert.Equal(20, layout.GetDisplayElectrodeArrayLayout(1).GetHwIDFromRowColumn(0, 0));
        }

        private static MeaLayout TwoHeadstageLayout()
        {
            var multiLinear = new MultiLinearLayoutInfo();
            // Each headstage becomes one array, keyed by its serial. In the second headstage, 32
            // appears both as the hardware ID and as the value that GetHardwareIDWithoutOffset
            // subtracts.
            multiLinear.Add("HS-1", new List<MultiLinearLayoutInfo.MultiLinearChannel>
            {
                new MultiLinearLayoutInfo.MultiLinearChannel(0, 0, "A_1", MeaElectrode.EnElectrodeType.Recording),
                new MultiLinearLayoutInfo.MultiLinearChannel(1, 0, "A_2", MeaElectrode.EnElectrodeType.Stimulation)
            });
            multiLinear.Add("HS-2", new List<MultiLinearLayoutInfo.MultiLinearChannel>
            {
                new MultiLinearLayoutInfo.MultiLinearChannel(32, 32, "B_1", MeaElectrode.EnElectrodeType.Stimulation)
            });
            return DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "Wireless", "Wireless_MultiHeadstage", multiLinear, true);
        }

        /// <summary>
        /// Stores the layout in the stream settings of a recording, as the recorder writes them
        /// beside the data file, and reads the XML back as the replayer does.
        /// </summary>
        private static ResultTuple ReadBackFromStreamSettings(MeaLayout layout, Action<XElement> edit, out MeaLayout readLayout)
        {
            var settings = new StreamSettingsPersistent();
            settings.AllSettings.Add(new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Electrode Raw Data") { MeaLayout = layout });
            // The settings are serialised as a whole, and the layout is then reached inside the
            // resulting XML.
            XElement xml = XElement.Parse(settings.ToXmlString());
            // The edit callback lets a test remove elements before reading back. An empty lambda
            // gives a plain round trip.
            edit(xml);
            ResultTuple result = StreamSettingsPersistent.FromXmlString(xml.ToString(), out StreamSettingsPersistent read, null);
            // On a failed read the out value can be null, and the test for missing electrodes
            // expects null here. Single requires exactly the one settings entry added above.
            readLayout = read?.AllSettings.Single().MeaLayout;
            return result;
        }

        [Fact]
        public void LayoutStoredInStreamSettingsReadsBackWithItsElectrodesAndRouting()
        {
            MeaLayout original = TwoHeadstageLayout();

            var result = ReadBackFromStreamSettings(original, xml => { }, out MeaLayout loaded);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal(original.MeaID, loaded.MeaID);
            Assert.Equal(original.MeaName, loaded.MeaName);
            Assert.True(loaded.IsW2100Multiwell);
            Assert.Equal(2, loaded.GetNumberOfArrays());
            Assert.Equal(new[] { "HS-1", "HS-2" }, loaded.GetSerialNumbers());
            Assert.Equal(new List<int> { 32 }, loaded.GetHardwareIDsForArray(1));
            Assert.Equal(1, loaded.GetArrayFromHardwareID(32));
            Assert.Equal("B_1", loaded.GetElectrodeFromHardwareID(32).Name);
            // The B_1 channel was created with 32 as its second value, so 32 − 32 leaves 0.
            Assert.Equal(0, loaded.GetHardwareIDWithoutOffset(32));
            Assert.Equal(32, loaded.GetDisplayElectrodeArrayLayout(1).GetHwIDFromRowColumn(0, 0));
            // Hardware ID 1 is A_2, which was created as a stimulation electrode.
            Assert.Equal(MeaElectrode.EnElectrodeType.Stimulation, loaded.GetMultiLinearLayoutInfo().GetElectrodeTypeFromHardwareID(1));
            // Electrodes are compared field by field and in order, so a reordered list would also
            // fail.
            Assert.Equal(
                original.electrodes.Select(e => (e.ID, e.Name, e.HardwareID, e.ArrayIndex, e.GridRow, e.GridColumn, e.ElectrodeType, e.HardwareIDOffset)),
                loaded.electrodes.Select(e => (e.ID, e.Name, e.HardwareID, e.ArrayIndex, e.GridRow, e.GridColumn, e.ElectrodeType, e.HardwareIDOffset)));
        }

        [Fact]
        public void MissingElementsOfAStoredLayoutFailTheReadOrTakeTheirDefaultAsTheirAttributesSay()
        {
            // Without the stored types, B_1 at hardware ID 32 reads back as a recording electrode,
            // although it was written as stimulation.
            Assert.True(ReadBackFromStreamSettings(TwoHeadstageLayout(), xml => xml.Descendants("EnElectrodeType").Remove(), out MeaLayout withoutTypes).IsOK());
            Assert.Equal(MeaElectrode.EnElectrodeType.Recording, withoutTypes.GetMultiLinearLayoutInfo().GetElectrodeTypeFromHardwareID(32));

            // A missing MultiWellInfo is a warning, which reading stream settings lets pass.
            Assert.True(ReadBackFromStreamSettings(TwoHeadstageLayout(), xml => xml.Descendants("MultiWellInfo").Remove(), out MeaLayout withoutWells).IsOK());
            Assert.False(withoutWells.HasValidMultiWellInfo);

            // Removing the electrode list is an error, not a default. The message names the
            // missing element and no layout is returned.
            var result = ReadBackFromStreamSettings(TwoHeadstageLayout(), xml => xml.Descendants("Electrodes").Remove(), out MeaLayout withoutElectrodes);

            Assert.False(result.IsOK());
            Assert.Contains("Electrodes", result.Message);
            Assert.Null(withoutElectrodes);
        }

        [Fact]
        public void CombinedLayoutKeepsTheHeadstagesAfterOneWithoutLayoutInPlace()
        {
            var multiLinear = new MultiLinearLayoutInfo();
            multiLinear.Add("HS-1", new List<MultiLinearLayoutInfo.MultiLinearChannel>
            {
                new MultiLinearLayoutInfo.MultiLinearChannel(0, 0, "A_1", MeaElectrode.EnElectrodeType.Recording),
                new MultiLinearLayoutInfo.MultiLinearChannel(1, 0, "A_2", MeaElectrode.EnElectrodeType.Recording)
            });
            multiLinear.Add("HS-2", new List<MultiLinearLayoutInfo.MultiLinearChannel>
            {
                new MultiLinearLayoutInfo.MultiLinearChannel(32, 32, "B_1", MeaElectrode.EnElectrodeType.Recording),
                new MultiLinearLayoutInfo.MultiLinearChannel(33, 32, "B_2", MeaElectrode.EnElectrodeType.Recording)
            });

            // The first headstage is given an empty layout name. The second array is still
            // expected at index 1 with IDs 32 and 33, leaving array 0 empty instead of shifting
            // the arrays down.
            MeaLayout combined = new DataSourceMeaConfiguration().CombinePredefined(multiLinear, false, new List<string> { "", "Linear2" }, "ME21Combi", "ME21Combi");

            Assert.Empty(combined.GetHardwareIDsForArray(0));
            Assert.Equal(new List<int> { 32, 33 }, combined.GetHardwareIDsForArray(1));
            // The multi-linear info passed in still lists all four hardware IDs after combining.
            Assert.Equal(new List<int> { 0, 1, 32, 33 }, multiLinear.GetAllHardwareIDs());
        }

        [Fact]
        public void ArrayWithoutOwnLayoutShowsEightChannelsPerRow()
        {
            var multiLinear = new MultiLinearLayoutInfo();
            multiLinear.Add("HS-1", Enumerable.Range(0, 12).Select(id => new MultiLinearLayoutInfo.MultiLinearChannel(id, 0, "A_" + id, MeaElectrode.EnElectrodeType.Recording)).ToList());
            var layout = new MeaLayout { MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, "W") };

            ElectrodeArrayInfo single = MultiWellInfo.GetDummyInfo(32, 0, "MEA").MultiwellArrayInfo.ElectrodeArrayInfos[0];

            // Twelve channels in eight columns need two rows, because 12 / 8 is rounded up.
            Assert.Equal((8, 2), (layout.DisplayGridColumns(0), layout.DisplayGridRows(0)));
            // A 32-channel dummy array also uses eight columns, giving 32 / 8 = 4 rows.
            Assert.Equal((8, 4), (single.DisplayGridColumns, single.DisplayGridRows));
        }

        [Fact]
        public void DataSourceOffersLinearLayoutsFileLayoutsAndOnlyTheCustomLayoutsOfItsDevice()
        {
            WriteTwoWellLayout();
            // The device fields of the custom layout match mea2100 below: vendor 1E26, product
            // C541, BCD 0100.
            var custom = new XElement("Custom", new XAttribute("Version", 1), new XElement("DeviceName", "MEA2100"),
                new XElement("VendorID", "1E26"), new XElement("ProductID", "C541"), new XElement("BCDDevice", "0100"),
                new XElement("AdapterType", "N/A"), new XElement("MaxParallelMEAConnectors", 1), new XElement("Connector", ""),
                new XElement("ConnectorNumberOfChannels", 2), new XElement("Comment", ""));
            WriteTwoWellLayout(custom);
            var mea2100 = new DeviceID("Vendor", "MEA2100", "MEA2100", "1234", "1", "", 0x1E26, 0xC541, 0x100, DeviceID.EnBranelorBusType.BranelorUsbBus);
            mea2100.PropDeviceConfig.ChannelCountHS1 = 32;
            // The copy differs only in product ID, so the custom layout's device fields no longer
            // match it.
            var w2100 = new DeviceID(mea2100) { ProductID = 0xC588 };

            var configuration = new DataSourceMeaConfiguration();
            Assert.True(configuration.Load(mea2100, _dir).IsOK());
            configuration.AddCustomLayouts(mea2100, _dir);
            var other = new DataSourceMeaConfiguration();
            // The null directory loads no file layouts for this configuration. Only
            // AddCustomLayouts sees the directory.
            other.Load(w2100, null);
            other.AddCustomLayouts(w2100, _dir);

            // The default is expected to be Linear32 for a device whose ChannelCountHS1 is 32.
            Assert.Equal("Linear32", configuration.GetDefaultMeaLayout().MeaID);
            // The file layout Test4 is listed first and the custom layout second.
            Assert.Equal(new[] { "Test4", "Custom2" }, configuration.GetAvailableLayoutMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage.Daq).Select(l => l.meaID));
            Assert.Equal(2, configuration.GetPredefinedMeaLayoutFromID("Test4").GetNumberOfArrays());
            // Custom layouts get a " (C)" suffix on their display name when offered for a channel
            // count.
            Assert.Contains(configuration.GetAvailableMeaIDsForChannels(2, DataSourceMeaConfiguration.EnLayoutUsage.Daq), l => l.meaName == "Custom 2 (C)");
            // The second device has no file layouts and no matching custom layout, so nothing is
            // offered for two channels.
            Assert.Empty(other.GetAvailableMeaIDsForChannels(2, DataSourceMeaConfiguration.EnLayoutUsage.Daq));
        }
    }
}
