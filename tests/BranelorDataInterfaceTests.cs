/*
 * Tests of the data interface. AbetEventDataReader opens a recording and adds a behaviour system's
 * markers as event streams, fitted to the session that the recording's start and stop triggers
 * mark. Record writes an electrode stream as the recorder does, a data file plus a settings file
 * beside it, which the other tests read back with Reader, open through SettingsFileHandler, and
 * replay through a Dispatcher. Each test works in its own temporary directory, which the
 * constructor creates and Dispose deletes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Dispatcher;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using LanreRex;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    public class BranelorDataInterfaceTests : IDisposable
    {
        /// <summary>
        /// Event streams that WriteTriggeredRecording writes and AbetEventDataReader is given to
        /// find the session's start and end.
        /// </summary>
        private static readonly Guid StartTrigger = new Guid("5b0f52e4-0c4e-4c57-8f1d-3a1d00000001");
        private static readonly Guid StopTrigger = new Guid("5b0f52e4-0c4e-4c57-8f1d-3a1d00000002");

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "abet-" + Guid.NewGuid().ToString("N"));

        public BranelorDataInterfaceTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// A recording whose start and stop trigger streams mark a session of 60 s, from 1 s to 61 s.
        /// </summary>
        private static void WriteTriggeredRecording(string file)
        {
            var writer = new Writer { Magic = "RAW_DATA" };
            writer.Open(file);
            writer.WriteFileHdr(new FileHeader { Guid = Guid.NewGuid() });
            var hdr = new RecordingHeader { RecordingID = 0, TimeStamp = 0 };
            foreach (var stream in new[] { StartTrigger, StopTrigger })
            {
                hdr.AddEventStream(stream, Guid.Empty, enEventSubType.Time, stream == StartTrigger ? "Start" : "Stop");
                hdr.AddEventStreamEntity(stream, new InfoEvent { ID = 0, RawDataType = enRawDataType.Int });
            }
            writer.WriteRecordingHdr(hdr);
            // Timestamps are in microseconds: the start trigger is at 1 s and the stop trigger at
            // 61 s.
            writer.WriteEvent(StartTrigger, 0, 1000000, 0, new int[0], 4);
            writer.WriteEvent(StopTrigger, 0, 61000000, 0, new int[0], 4);
            // The recording runs on for 1 s after the stop trigger.
            writer.FinishRecording(62000000);
            writer.Close();
        }

        [Fact]
        public void EventsOfTheBehaviourSessionAreAddedToTheRecordingOnItsClock()
        {
            var recording = Path.Combine(_dir, "session.msrd");
            WriteTriggeredRecording(recording);
            // The behaviour system's clock counted 30 s for the same session.
            var events = Path.Combine(_dir, "session.xml");
            File.WriteAllText(events,
                "<LiEvent SessionDuration=\"30000000\">" +
                "<Marker Name=\"Lever\" StartTime=\"3000000\" Duration=\"500000\" />" +
                "<Marker Name=\"Light\" StartTime=\"4000000\" Duration=\"0\" />" +
                "<Marker Name=\"Lever\" StartTime=\"9000000\" Duration=\"250000\" />" +
                "</LiEvent>");

            // The test expects marker times and durations multiplied by 2, the ratio of the 60 s
            // between the triggers to the 30 s SessionDuration: 3,000,000 becomes 6,000,000,
            // 9,000,000 becomes 18,000,000, and 500,000 becomes 1,000,000.
            var reader = new AbetEventDataReader(events, StartTrigger, StopTrigger);
            reader.FileOpen(recording);

            // The test expects Lever on ABET channel 0 and Light on channel 1.
            var lever = AbetGuidManager.GetGuidForAbetChannel(0);
            var light = AbetGuidManager.GetGuidForAbetChannel(1);
            var header = reader.RecordingHdr[0];
            Assert.Equal("Lever", header.EventStreams[lever].Label);
            Assert.Equal("Light", header.EventStreams[light].Label);
            Assert.True(header.ContainsEntity(lever, 0));

            var presses = reader.GetEvents<int>(0, lever, 0);
            Assert.Equal(new long[] { 6000000, 18000000 }, presses.Select(e => e.TimeStamp));
            Assert.Equal(new long[] { 1000000, 500000 }, presses.Select(e => e.Duration));
            // Only the last press carries the Last flag.
            Assert.True(presses.Last().Last);
            // With these arguments only the first press, at 6,000,000, is returned.
            Assert.Equal(new long[] { 6000000 }, reader.GetDataEvents(0, lever, 0, 0, 10000000, 62000000, false).Select(e => e.TimeStamp));
            // The trigger streams the recording already held can still be read, with the start
            // event at 1 s.
            Assert.Equal(1000000, Assert.Single(reader.GetEvents<int>(0, StartTrigger, 0)).TimeStamp);
            reader.FileClose();
        }

        private static readonly List<int> HardwareIDs = Enumerable.Range(0, 8).ToList();
        /// <summary>
        /// Only channels 1, 2 and 5 of the 8 hardware IDs are switched on and recorded.
        /// </summary>
        private static readonly List<int> Recorded = new List<int> { 1, 2, 5 };

        /// <summary>
        /// The electrode stream as the acquisition hands it to the recorder: a linear layout of 8
        /// channels, the channel map made by GenerateMapFromHwIDs with channels 1, 2 and 5 on, and
        /// their channel infos.
        /// </summary>
        private static SampledDataStreamSettings ElectrodeStream()
        {
            var stream = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Electrode Raw Data")
            {
                InfoStream = new InfoStreamAnalog { Label = "Electrode Raw Data" },
                MeaLayout = MeaLayout.GetStandardValidLinearLayout(HardwareIDs, "Linear", "Linear", 4)
            };
            // 10 kHz means Tick 100, and each 1 ms packet holds the 10 samples that Samples
            // produces.
            stream.PhysicalUnitInfoHandler.SetSampleRate(10000);
            stream.ChannelStateMap.GenerateMapFromHwIDs(HardwareIDs, Recorded);
            // Channel infos exist only for the recorded channels, which Record's GetItem lookups
            // depend on.
            foreach (int id in Recorded)
            {
                ((InfoStreamAnalog)stream.InfoStream).Entities.Add(new InfoChannel { ID = id, Label = "E" + id, RawDataType = enRawDataType.Int, Tick = 100 });
            }

            return stream;
        }

        /// <summary>
        /// Every value tells its channel and packet apart: id*1000 + from/100 + i, so channel 5 at
        /// from 1000 gives 5010 to 5019.
        /// </summary>
        private static int[] Samples(int id, long from) => Enumerable.Range(0, 10).Select(i => id * 1000 + (int)from / 100 + i).ToArray();

        /// <summary>
        /// Writes two packets of 1 ms of the stream into one file in the form RecorderBase writes: the
        /// header takes the channels of the layout that the channel map holds as csSelected, every
        /// channel of a packet is written with the sample size of its header entry, and the settings
        /// file beside the data file holds the stream settings. Returns the base name.
        /// </summary>
        private string Record(SampledDataStreamSettings stream)
        {
            string baseName = Path.Combine(_dir, "Recording");
            Guid guid = stream.StreamID.Guid;
            var writer = new Writer { Magic = "MULTI_CHANNEL_SUITE" };
            writer.Open(baseName + "." + StreamSettingsPersistent.SampledDataFileExtension);
            writer.WriteFileHdr(new FileHeader { Guid = Guid.NewGuid(), MeaName = stream.MeaLayout.MeaName, MeaLayout = stream.MeaLayout.MeaID });
            var header = new RecordingHeader { RecordingID = 0, RecordingType = string.Empty, TimeStamp = 0, Label = string.Empty, Comment = string.Empty };
            header.AddAnalogStream(guid, stream.InfoStream.SourceStream, enAnalogSubType.sgRawDataAnalog, stream.InfoStream.Label);
            // The header lists the hardware IDs of array 0 whose state is csSelected, here 1, 2
            // and 5, in the layout's order.
            foreach (int id in stream.MeaLayout.GetHardwareIDsForArray(0).Where(id => stream.ChannelStateMap.ChannelIDs[id] == ChannelStateMap.EnChannelState.csSelected))
            {
                header.AddAnalogStreamChannel(guid, ((InfoStreamAnalog)stream.InfoStream).Entities.GetItem(id));
            }

            writer.WriteRecordingHdr(header);
            foreach (long from in new long[] { 0, 1000 })
            {
                foreach (int id in Recorded)
                {
                    // Each channel is written with the sample size of its header entry, not a
                    // fixed 4.
                    writer.WriteAnalog(guid, id, from, Samples(id, from), header.AnalogStreams[guid].Entities.GetItem(id).RawDataBytes);
                }
            }

            // Two packets of 1000 ticks each end the recording at 2000.
            writer.FinishRecording(2000);
            writer.Close();

            // The settings file has a RecorderSettings root holding the XML header and the stream
            // settings, and sits beside the data file under the same base name.
            var settings = new StreamSettingsPersistent(new DataFileInfo { AllInOneFile = true, DeviceID = new DeviceID() });
            settings.AllSettings.Add(stream);
            new XElement("RecorderSettings", XElement.Parse(new RecorderSettingsXmlHeader { Guid = Guid.NewGuid() }.GetXmlString()), XElement.Parse(settings.ToXmlString()))
                .Save(baseName + "." + SettingsFileHandler.SettingsExtension);
            // Returns only the file name, "Recording", which is what SettingsFileHandler expects
            // together with the directory.
            return Path.GetFileName(baseName);
        }

        [Fact]
        public void TheWriterAndReaderOfARecordingAndItsSettingsFileKeepTheSelectedChannelsAndTheirSamples()
        {
            SampledDataStreamSettings stream = ElectrodeStream();
            Record(stream);

            var reader = new Reader();
            reader.FileOpen(Path.Combine(_dir, "Recording.msrd"));
            // The IDs are sorted before comparing, so the test does not depend on the header's
            // order.
            Assert.Equal(Recorded, reader.RecordingHdr[0].AnalogStreams[stream.StreamID.Guid].Entities.GetIDs().OrderBy(id => id));
            // Channel 5's chunks joined: 5000 to 5009, then 5010 to 5019.
            Assert.Equal(Samples(5, 0).Concat(Samples(5, 1000)), reader.GetChannelData<int>(0, stream.StreamID.Guid, 5).SelectMany(chunk => chunk.Value));
            reader.FileClose();
        }

        [Fact]
        public void ASettingsFileWhoseExperimentInstrumentHasNoInstanceStillOpens()
        {
            string baseName = Record(ElectrodeStream());
            string path = Path.Combine(_dir, baseName + "." + SettingsFileHandler.SettingsExtension);
            XDocument doc = XDocument.Load(path);
            // The added Instrument has an ID but no instance element, which is the case this test
            // covers.
            doc.Root.Add(new XElement("Experiment", new XElement("Instruments", new XElement("Instrument",
                new XElement("ID", new XElement("UniqueName", "DataAcquisition"), new XElement("DisplayName", "Data Acquisition"))))));
            doc.Save(path);

            Assert.True(new SettingsFileHandler(_dir, _dir).OpenSettingsFile(baseName, out StreamSettingsPersistent settings, true, out ExperimentSettingsInfo esi).IsOK());
            Assert.Single(settings.AllSettings);
            // The instrument's unique and display names are still read from the ID.
            Assert.Equal(("DataAcquisition", "Data Acquisition"), Assert.Single(esi.GetInstrumentNames()));
        }

        [Fact]
        public void ARecordingReplaysThroughTheDispatcherWithItsLayoutUsable()
        {
            string baseName = Record(ElectrodeStream());

            // The replayer reads the settings file, takes the layout of the streams and opens the data file.
            Assert.True(new SettingsFileHandler(_dir, _dir).OpenSettingsFile(baseName, out StreamSettingsPersistent settings, false, out _).IsOK());
            SampledDataStreamSettings electrode = settings.AllSettings.OfType<SampledDataStreamSettings>().Single();
            MeaLayout layout = StreamSettings.GetMeaLayout(settings.AllSettings);
            Assert.Equal(HardwareIDs, layout.GetHardwareIDsForArray(0));
            Assert.Equal(8, layout.Electrodes(0).Count);
            // The test expects the display layout to place hardware ID 5 at row 1, column 1.
            Assert.Equal(5, layout.GetDisplayElectrodeArrayLayout(0).GetHwIDFromRowColumn(1, 1));

            var dispatcher = new Dispatcher { FileMagic = "MULTI_CHANNEL_SUITE" };
            // A BlockingCollection lets the handler add packets without a lock.
            var packets = new BlockingCollection<RawDataPacket<int>>();
            var stopped = new ManualResetEventSlim();
            dispatcher.EvtRawDataInt32 += (stream, packet) => packets.Add(packet);
            dispatcher.EvtState += (sender, e) => stopped.Set();
            // The data file name comes from the settings, so the replay opens the file Record
            // wrote.
            Assert.True(dispatcher.FileOpen(Path.Combine(_dir, settings.GetDataFileName(baseName, string.Empty, null))).IsOK());
            // Replays every channel that the channel map holds as selected, here 1, 2 and 5.
            dispatcher.Replay(0, new List<(Guid StreamGuid, List<int> ChannelIDs)> { (electrode.StreamID.Guid, electrode.ChannelStateMap.GetSelectedChannelIDs()) });
            Assert.True(stopped.Wait(5000));
            Assert.Equal(new long[] { 0, 1000 }, packets.Select(p => p.From));
            // Channel 2's samples across both packets: 2000 to 2009, then 2010 to 2019.
            Assert.Equal(Samples(2, 0).Concat(Samples(2, 1000)), packets.SelectMany(p => p.Data[2].Data));
            dispatcher.FileClose();
        }
    }
}
