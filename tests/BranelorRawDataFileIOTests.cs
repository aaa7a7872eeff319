/*
 * Writes a small recording with the Writer and checks what the Reader gives back. WriteRecording
 * builds one recording with two electrode channels, one digital event and two spike time stamps,
 * and each test writes it into its own temporary folder. The first test reads the file back and
 * checks headers, stream types, channel samples, events and time stamps. The second checks that
 * reading another file's info leaves the open file readable. The third checks that a text file and
 * a truncated recording both throw ExcFileIO and leave the reader closed. Dispose removes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes into its own folder and tests
    /// cannot see each other's files.
    /// </summary>
    public class BranelorRawDataFileIOTests : IDisposable
    {
        /// <summary>
        /// The writer and the tests address the three streams by these fixed GUIDs, so the values
        /// only have to stay distinct and the same on both sides.
        /// </summary>
        internal static readonly Guid AnalogStream = new Guid("0b1e3a52-4c1b-4a7e-9d30-0a0a0a0a0a01");
        internal static readonly Guid EventStream = new Guid("0b1e3a52-4c1b-4a7e-9d30-0a0a0a0a0a02");
        internal static readonly Guid TimeStampStream = new Guid("0b1e3a52-4c1b-4a7e-9d30-0a0a0a0a0a03");

        /// <summary>
        /// The "N" format is the GUID as 32 hex digits without hyphens, which gives each instance a
        /// new folder name.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rec-" + Guid.NewGuid().ToString("N"));
        private readonly string _file;

        public BranelorRawDataFileIOTests()
        {
            Directory.CreateDirectory(_dir);
            _file = Path.Combine(_dir, "recording.msrd");
        }

        public void Dispose()
        {
            // Lets finalizers of objects no longer referenced run before the recursive delete,
            // which fails while any file in the folder is still held open.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes one recording the way the recorder does: two electrode channels sampled at 10 kHz
        /// in two chunks each, one digital event and two spike time stamps.
        /// </summary>
        internal static void WriteRecording(string file, Guid fileGuid)
        {
            // The tests read this magic back through FileHdr.Magic and through GetFileInfo's
            // FileID.
            var writer = new Writer { Magic = "RAW_DATA" };
            writer.Open(file);
            // The caller passes fileGuid so the read-back test can compare it with FileHdr.Guid.
            writer.WriteFileHdr(new FileHeader { MeaName = "60MEA200/30iR", DateTicks = new DateTime(2024, 5, 6, 7, 8, 9).Ticks, Guid = fileGuid, ProgramName = "Tests", ProgramVersion = "1.0" });

            // Recording 0 is the only one written, which is why reader.Recordings is expected to
            // be exactly { 0 }.
            var hdr = new RecordingHeader { RecordingID = 0, TimeStamp = 0, Label = "first" };
            hdr.AddAnalogStream(AnalogStream, Guid.Empty, enAnalogSubType.Electrode, "Electrode Raw Data");
            // Tick 100 per sample is what the read-back test expects for channel 4, and it fixes
            // the time layout: a chunk of four samples spans 4 × 100 = 400.
            foreach (var id in new[] { 3, 4 })
                hdr.AddAnalogStreamChannel(AnalogStream, new InfoChannel { ID = id, Label = "E" + id, RawDataType = enRawDataType.Int, Tick = 100, ConversionFactor = 59605, Unit = new Unit(enUnit.V, -12) });
            hdr.AddEventStream(EventStream, Guid.Empty, enEventSubType.DigitalPort, "Digital Events");
            hdr.AddEventStreamEntity(EventStream, new InfoEvent { ID = 1, Label = "Bit 0", RawDataType = enRawDataType.Int });
            // The time stamp stream names AnalogStream as its source stream, and its single entity
            // uses channel ID 3 like the electrode it belongs to.
            hdr.AddTimeStampStream(TimeStampStream, AnalogStream, enTimeStampSubType.tsSpikes, "Spike Timestamps");
            hdr.AddTimeStampStreamEntity(TimeStampStream, new InfoTimeStamp { ID = 3, Label = "E3" });
            writer.WriteRecordingHdr(hdr);

            // The first chunk of each channel starts at time 0; the second follows at 400.
            writer.WriteAnalog(AnalogStream, 3, 0, new[] { 1, 2, 3, 4 }, 4);
            writer.WriteAnalog(AnalogStream, 4, 0, new[] { -1, -2, -3, -4 }, 4);
            // The event starts at 150, lasts 20 and carries the info value 7, which GetEvents is
            // expected to return unchanged.
            writer.WriteEvent(EventStream, 1, 150, 20, new[] { 7 }, 4);
            // Each second chunk starts at 400, right where the first one ends, so the reader can
            // join both chunks into one run of eight samples from time 0.
            writer.WriteAnalog(AnalogStream, 3, 400, new[] { 5, 6, 7, 8 }, 4);
            writer.WriteAnalog(AnalogStream, 4, 400, new[] { -5, -6, -7, -8 }, 4);
            // Both spikes carry tag 3 and fall within the 0 to 800 range given here.
            writer.WriteTimeStamp(TimeStampStream, 3, 0, 800, new[] { new TimeStamp(120, 3), new TimeStamp(560, 3) });
            // 800 becomes the recording's Duration, which is the end of the second chunks (400 +
            // 400).
            writer.FinishRecording(800);
            writer.Close();
        }

        [Fact]
        public void WhatWriterWritesReaderReadsBack()
        {
            var fileGuid = Guid.NewGuid();
            WriteRecording(_file, fileGuid);

            var reader = new Reader();
            reader.FileOpen(_file);
            Assert.Equal("RAW_DATA", reader.FileHdr.Magic);
            Assert.Equal(fileGuid, reader.FileHdr.Guid);
            Assert.Equal("60MEA200/30iR", reader.FileHdr.MeaName);
            Assert.Equal(new[] { 0 }, reader.Recordings);

            var hdr = reader.RecordingHdr[0];
            Assert.Equal(800, hdr.Duration);
            Assert.Equal(enStreamType.Analog, hdr.GetStreamType(AnalogStream));
            Assert.Equal(enStreamType.Event, hdr.GetStreamType(EventStream));
            Assert.Equal(enStreamType.TimeStamp, hdr.GetStreamType(TimeStampStream));
            Assert.Equal(enTimeStampSubType.tsSpikes, hdr.TimeStampStreams[TimeStampStream].DataSubType);
            var channel = hdr.AnalogStreams[AnalogStream].Entities.GetItem(4);
            Assert.Equal(new[] { 3, 4 }, hdr.AnalogStreams[AnalogStream].Entities.GetIDs().OrderBy(i => i));
            Assert.Equal(100, channel.Tick);
            Assert.Equal(new Unit(enUnit.V, -12), channel.Unit);
            Assert.Equal("E4", channel.Label);
            // Two chunks of four samples give a size of 8 for channel 4.
            Assert.Equal(8, hdr.GetSize(AnalogStream, 4));

            // The result is keyed by the start time of each run of samples; both chunks come back
            // joined under key 0.
            var data = reader.GetChannelData<int>(0, AnalogStream, 4);
            Assert.Equal(new[] { -1, -2, -3, -4, -5, -6, -7, -8 }, data[0]);
            // Reading channel 3 from 200 to 500 gives the samples at 200, 300 and 400, which are 3
            // and 4 from the first chunk and 5 from the second. They are keyed by 200, and the
            // sample at 500 (value 6) is not included.
            Assert.Equal(new[] { 3, 4, 5 }, reader.GetChannelData<int>(0, AnalogStream, 3, 200, 500)[200]);

            var ev = Assert.Single(reader.GetEvents<int>(0, EventStream, 1));
            Assert.Equal(150, ev.TimeStamp);
            Assert.Equal(20, ev.Duration);
            Assert.Equal(new[] { 7 }, ev.Info);

            var stamps = reader.GetTimeStamps(0, TimeStampStream, 3);
            Assert.Equal(new long[] { 120, 560 }, stamps.Select(t => t.Timestamp));
            Assert.All(stamps, t => Assert.Equal(3, t.Tag));
            reader.FileClose();
        }

        [Fact]
        public void FileInfoOfAnotherFileLeavesTheOpenFileReadable()
        {
            WriteRecording(_file, Guid.NewGuid());
            var other = Path.Combine(_dir, "other.msrd");
            WriteRecording(other, Guid.NewGuid());
            var reader = new Reader();
            reader.FileOpen(_file);

            // GetFileInfo is given another path while _file is open; the following read checks it
            // did not replace or close the open file.
            InfoFile info = reader.GetFileInfo(other);

            Assert.Equal("RAW_DATA", info.FileID);
            Assert.Equal(new[] { -1, -2, -3, -4, -5, -6, -7, -8 }, reader.GetChannelData<int>(0, AnalogStream, 4)[0]);
            reader.FileClose();
        }

        [Fact]
        public void AFileThatIsNoRecordingOrIsCutShortIsRefused()
        {
            var text = Path.Combine(_dir, "values.csv");
            // A small CSV text file, which FileOpen must refuse.
            File.WriteAllText(text, "Channel;Time;Value\r\n1;0;0\r\n");
            var reader = new Reader();
            Assert.Throws<ExcFileIO>(() => reader.FileOpen(text));
            // A refused open must leave IsFileOpen false.
            Assert.False(reader.IsFileOpen);

            WriteRecording(_file, Guid.NewGuid());
            var bytes = File.ReadAllBytes(_file);
            var cut = Path.Combine(_dir, "cut.msrd");
            // Only the first half of a valid recording's bytes is kept, so the headers may begin
            // correctly but the file ends early.
            File.WriteAllBytes(cut, bytes.Take(bytes.Length / 2).ToArray());
            // A new reader, so nothing left over from the first failed open can affect the second.
            reader = new Reader();
            Assert.Throws<ExcFileIO>(() => reader.FileOpen(cut));
            Assert.False(reader.IsFileOpen);
        }
    }
}
