/*
 * Unit tests for the data stream types. Two tests cover a ring buffer of timestamped chunks: it
 * drops the oldest chunk once full and serves only new data after a reset. A third checks that a
 * segment stream keeps its segment's source-frame reference both when copied and when written to
 * XML and read back.
 */
using System.IO;
using System.Text;
using System.Xml;
using Branelor.DataStream;
using Xunit;

namespace Tests
{
    public class BranelorDataStreamTests
    {
        /// <summary>
        /// Builds a four-sample chunk stamped at timeStamp whose values run from first to first +
        /// 3. Its first argument is 0, the same position where the event-tool tests pass a channel
        /// ID.
        /// </summary>
        private static DataChunk<int> Chunk(long timeStamp, int first)
        {
            return new DataChunk<int>(0, timeStamp, false, new[] { first, first + 1, first + 2, first + 3 });
        }

        [Fact]
        public void RingBufferKeepsTheNewestChunksAndReadsAcrossChunkBorders()
        {
            var buffer = new RingBuffer<int>(3, 10);
            // Four chunks are written at 0, 40, 80 and 120 into a buffer built with 3 and 10. The
            // expected bounds show that only the last three chunks remain. To = 150 is the last
            // sample of the chunk at 120 when samples are 10 apart.
            for (int i = 0; i < 4; i++) buffer.Write(Chunk(i * 40, i * 4));

            Assert.Equal(40, buffer.From);
            Assert.Equal(150, buffer.To);
            // The range 60 to 100 gives four samples, at 60, 70, 80 and 90. These are indices 2
            // and 3 of the chunk at 40 (values 6 and 7) and the first two of the chunk at 80
            // (values 8 and 9). So the end is exclusive and the read crosses a chunk border.
            Assert.Equal(new[] { 6, 7, 8, 9 }, buffer.Read(60, 100));
            // 130 is the second sample of the chunk at 120, whose values start at 12, so the
            // expected value is 13.
            Assert.Equal(13, buffer.Read(130L));
            // The chunk at 0 has been pushed out, so a range that lies wholly inside it is
            // expected to give null.
            Assert.Null(buffer.Read(0, 40));
        }

        [Fact]
        public void RingBufferReadsTheNewDataAfterAReset()
        {
            var buffer = new RingBuffer<int>(3, 10);
            buffer.Write(Chunk(0, 0));
            Assert.Equal(1, buffer.Read(10L));

            // Both chunks are stamped at 0, so only the value tells them apart. 101 shows that the
            // read after Reset sees the new chunk and not the old value 1.
            buffer.Reset();
            buffer.Write(Chunk(0, 100));
            Assert.Equal(101, buffer.Read(10L));
        }

        [Fact]
        public void ASegmentStreamWithASourceFrameKeepsIdFrameAndCountWhenCopiedAndReadBack()
        {
            var stream = new InfoStreamSegment { Label = "Sweeps" };
            var segment = new InfoSegment { ID = 3, Label = "Segment", SourceFrame = new InfoFrame { ID = 7, Label = "Frame" } };
            segment.SegmentCount = 4;
            stream.Entities.Add(segment);

            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                stream.Write(writer);
            }
            var read = new InfoStreamSegment();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                read.Read(reader);
            }

            // The copied stream and the stream read from XML are checked against the same
            // expectations, including the source frame that the segment refers to.
            foreach (var result in new[] { ((InfoStreamSegment)stream.Copy()).Entities.GetItem(3), read.Entities.GetItem(3) })
            {
                Assert.Equal((3, "Segment", 4), (result.ID, result.Label, result.SegmentCount));
                Assert.Equal((7, "Frame"), (result.SourceFrame.ID, result.SourceFrame.Label));
            }
        }
    }
}
