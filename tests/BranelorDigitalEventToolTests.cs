/*
 * Unit tests for the digital event detector and its settings. Each detection test builds a tool
 * for digital channel 5 with 8 bits and collects every EvtDetect call into a list. It then feeds
 * packets of 16-bit samples spaced 10 apart and compares the reported event IDs and timestamps.
 * The settings tests check that event definitions and output stream entities follow the channels
 * of the input stream, and that the template XML round trip restores them and raises one reset.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Branelor.DataStream;
using Branelor.DigitalEventTool;
using Xunit;

namespace Tests
{
    public class BranelorDigitalEventToolTests
    {
        /// <summary>
        /// Every channel gets Tick 10 and the UShort raw type, matching the 10-unit sample spacing
        /// that Packet assumes.
        /// </summary>
        private static InfoStreamAnalog DigitalStream(params int[] channelIDs)
        {
            var stream = new InfoStreamAnalog { StreamType = enStreamType.Analog, DataSubType = enAnalogSubType.Digital, Label = "Digital" };
            foreach (var id in channelIDs)
                stream.Entities.Add(new InfoChannel { ID = id, Tick = 10, RawDataType = enRawDataType.UShort, Label = "D" + id });
            return stream;
        }

        private static EventDefinition Definition(int eventID, int channel, enCombineMode mode, params enBitState[] states)
        {
            // In BitStates, position i gives the state wanted for bit i. Ignore leaves a bit out
            // of the match.
            return new EventDefinition { EventID = eventID, DigitalChannelID = channel, Label = "E" + eventID, CombineMode = mode, BitStates = new List<enBitState>(states) };
        }

        private static RawDataPacket<uint> Packet(long from, int channel, params uint[] samples)
        {
            var data = new Dictionary<int, DataChunk<uint>> { { channel, new DataChunk<uint>(channel, from, false, samples) } };
            // The packet ends at from + 10 × sample count, so five samples from 1000 cover 1000 to
            // 1050.
            return new RawDataPacket<uint>(from, from + samples.Length * 10, data);
        }

        private static (DigitalEventTool tool, List<DigitalEventTool.DetectEventArgs> found) Tool(params EventDefinition[] definitions)
        {
            var tool = new DigitalEventTool(0, "Detector", false);
            // SetDigitalBits and SetInputStream run before the definitions are added, because
            // SetEventDefinition checks the definition's channel against the input stream.
            tool.SetDigitalBits(8);
            Assert.True(tool.Settings.SetInputStream(DigitalStream(5)));
            foreach (var d in definitions) tool.Settings.SetEventDefinition(d);
            var found = new List<DigitalEventTool.DetectEventArgs>();
            // Detection events are collected in arrival order, which the assertions compare
            // against directly.
            tool.EvtDetect += found.Add;
            tool.Start();
            return (tool, found);
        }

        [Fact]
        public void ToolDetectsEdgesOfTheDefinedBitsWithSampleTimeStamps()
        {
            var (tool, found) = Tool(
                Definition(1, 5, enCombineMode.OR, enBitState.Ignore, enBitState.RisingEdge),
                Definition(2, 5, enCombineMode.OR, enBitState.Ignore, enBitState.FallingEdge));

            // Bit 1 of 0, 2, 3, 1, 0 at 1000–1040 reads 0, 1, 1, 0, 0. It rises at 1010 (event 1)
            // and falls at 1030 (event 2).
            tool.Work(Packet(1000, 5, 0, 2, 3, 1, 0));
            // The sample 2 at 1050 sets bit 1 again after the 0 at 1040. Firing event 1 here shows
            // that the previous sample's state is carried across packets.
            tool.Work(Packet(1050, 5, 2));

            Assert.Equal(new[] { 1, 2, 1 }, found.ConvertAll(e => e.DataEvent.EventID));
            Assert.Equal(new long[] { 1010, 1030, 1050 }, found.ConvertAll(e => e.DataEvent.TimeStamp));
            Assert.All(found, e => Assert.Equal(tool.Settings.OutputStreamEvent.Stream, e.Stream));
        }

        [Fact]
        public void AndPatternFiresOnceOnEntryAndAgainOnlyAfterItWasLeft()
        {
            var (tool, found) = Tool(Definition(7, 5, enCombineMode.AND, enBitState.RisingEdge, enBitState.FallingEdge));

            // The pattern is bit 0 high and bit 1 low. It holds at 0 and 10, is left at 20 when
            // bit 1 goes high, and holds again at 30. It is left at 40 when bit 0 drops and holds
            // again at 50. So events are expected at 0, 30 and 50 only.
            tool.Work(Packet(0, 5, 1, 1, 3, 1, 0, 1));

            Assert.Equal(new long[] { 0, 30, 50 }, found.ConvertAll(e => e.DataEvent.TimeStamp));
            // The Info of the first event matches the sample value 1 seen at timestamp 0.
            Assert.Equal(new uint[] { 1 }, found[0].DataEvent.Info);
        }

        [Fact]
        public void SettingsKeepOnlyDefinitionsOfDigitalChannelsTheyKnow()
        {
            var settings = new SettingsDigitalEventTool();
            var electrodes = DigitalStream(5);
            electrodes.DataSubType = enAnalogSubType.Electrode;
            // A stream of electrode subtype is refused even though its channels look the same as
            // the digital ones.
            Assert.False(settings.SetInputStream(electrodes));

            Assert.True(settings.SetInputStream(DigitalStream(5)));
            settings.SetEventDefinition(Definition(1, 5, enCombineMode.OR, enBitState.RisingEdge));
            // Channel 9 is not in the input stream, so this definition is expected to be dropped
            // without creating an output entity.
            settings.SetEventDefinition(Definition(2, 9, enCombineMode.OR, enBitState.RisingEdge));

            Assert.Equal(new[] { 1 }, settings.GetEventDefinitions().Keys);
            Assert.Equal(new[] { 1 }, settings.OutputStreamEvent.Entities.GetIDs());
            // Each kept definition becomes an output stream entity with the same ID, and its raw
            // type is taken from the input channel.
            Assert.Equal(enRawDataType.UShort, settings.OutputStreamEvent.Entities.GetItem(1).RawDataType);
        }

        [Fact]
        public void RemovingTheLastDefinitionOfAChannelStopsItsDetection()
        {
            var (tool, found) = Tool(Definition(1, 5, enCombineMode.OR, enBitState.RisingEdge));

            // Once its definition is gone, channel 5 is no longer watched, and the output entity
            // is removed as well.
            tool.Settings.RemoveEventDefinition(1);
            tool.Work(Packet(0, 5, 0, 1));

            Assert.Empty(found);
            Assert.Empty(tool.Settings.OutputStreamEvent.Entities.GetIDs());
        }

        [Fact]
        public void DefinitionMovedToAnotherChannelIsDetectedOnThatChannelOnly()
        {
            var (tool, found) = Tool(Definition(1, 5, enCombineMode.OR, enBitState.RisingEdge));
            Assert.True(tool.Settings.SetInputStream(DigitalStream(5, 6)));

            // Redefining ID 1 on channel 6 replaces the definition on channel 5. A rising edge on
            // 5 is then ignored, while the edge at 110 on channel 6 is reported.
            tool.Settings.SetEventDefinition(Definition(1, 6, enCombineMode.OR, enBitState.RisingEdge));
            tool.Work(Packet(0, 5, 0, 1));
            tool.Work(Packet(100, 6, 0, 1));

            Assert.Equal(new long[] { 110 }, found.ConvertAll(e => e.DataEvent.TimeStamp));
        }

        [Fact]
        public void InputStreamWithoutChannelsDropsAllDefinitions()
        {
            var (tool, found) = Tool(Definition(1, 5, enCombineMode.OR, enBitState.RisingEdge));

            // The entity collection is cleared directly, without a new SetInputStream call. The
            // settings are still expected to drop their definitions, so they must react to changes
            // in that collection.
            tool.Settings.InputStreamDigital.Entities.Clear();

            Assert.Empty(tool.Settings.GetEventDefinitions());
        }

        [Fact]
        public void TemplateRoundTripRestoresChannelsAndDefinitions()
        {
            var settings = new SettingsDigitalEventTool();
            // Initialize sets the bit count that is later expected back as DigitalBits from the
            // template.
            settings.Initialize(8);
            settings.SetInputStream(DigitalStream(5, 6));
            settings.SelectedChannels = new List<int> { 6 };
            settings.SetEventDefinition(Definition(3, 6, enCombineMode.AND, enBitState.Ignore, enBitState.FallingEdge));

            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
                settings.WriteTemplate(writer);

            var read = new SettingsDigitalEventTool();
            // The reading side gets a digital stream without channels. Yet the selectable channels
            // 5 and 6 are still expected after ReadTemplate, so they come from the template.
            read.SetInputStream(DigitalStream());
            int resets = 0;
            // Reading the template is expected to raise EvtReset exactly once.
            read.EvtReset += _ => resets++;
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
                read.ReadTemplate(reader);

            Assert.Equal(1, resets);
            Assert.Equal(8, read.DigitalBits);
            Assert.Equal(new[] { 6 }, read.SelectedChannels);
            Assert.Equal(new[] { 5, 6 }, read.SelectableChannels);
            var definition = read.GetEventDefinition(3);
            Assert.Equal(enCombineMode.AND, definition.CombineMode);
            Assert.Equal(new List<enBitState> { enBitState.Ignore, enBitState.FallingEdge }, definition.BitStates);
            Assert.Equal("E3", read.OutputStreamEvent.Entities.GetItem(3).Label);
        }

        [Fact]
        public void ReadingSomethingElseThanTheSettingsIsRefused()
        {
            var settings = new SettingsDigitalEventTool();
            // Any root element other than the settings' own is refused with a
            // FieldAccessException.
            using (var reader = XmlReader.Create(new StringReader("<Other/>")))
                Assert.Throws<System.FieldAccessException>(() => settings.ReadTemplate(reader));
        }
    }
}
