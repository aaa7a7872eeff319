using System;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using LanreRex;
using Xunit;

namespace Tests
{
    public class BranelorDataInterfaceTests : IDisposable
    {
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
            writer.WriteEvent(StartTrigger, 0, 1000000, 0, new int[0], 4);
            writer.WriteEvent(StopTrigger, 0, 61000000, 0, new int[0], 4);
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

            var reader = new AbetEventDataReader(events, StartTrigger, StopTrigger);
            reader.FileOpen(recording);

            var lever = AbetGuidManager.GetGuidForAbetChannel(0);
            var light = AbetGuidManager.GetGuidForAbetChannel(1);
            var header = reader.RecordingHdr[0];
            Assert.Equal("Lever", header.EventStreams[lever].Label);
            Assert.Equal("Light", header.EventStreams[light].Label);
            Assert.True(header.ContainsEntity(lever, 0));

            var presses = reader.GetEvents<int>(0, lever, 0);
            Assert.Equal(new long[] { 6000000, 18000000 }, presses.Select(e => e.TimeStamp));
            Assert.Equal(new long[] { 1000000, 500000 }, presses.Select(e => e.Duration));
            Assert.True(presses.Last().Last);
            Assert.Equal(1000000, Assert.Single(reader.GetEvents<int>(0, StartTrigger, 0)).TimeStamp);
            reader.FileClose();
        }
    }
}
