using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Writes the recordings of one raw data file
    /// </summary>
    public interface IWriter
    {
        void WriteRecordingHdr(RecordingHeader hdr);
        void WriteAnalog<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct;
        void WriteSegment<T>(Guid stream, int id, Int64 timeStamp, Dictionary<Int32, T[]> data, Int32 typeSize, Int32 tag = -1) where T : struct;
        void WriteEvent<T>(Guid stream, int id, Int64 timeStamp, Int64 duration, T[] data, Int32 typeSize) where T : struct;
        void WriteTimeStamp(Guid stream, int id, Int64 from, Int64 to, TimeStamp[] data);
        void WriteAverage<T>(Guid stream, int id, Int64 from, Int64 to, T[] mean, T[] stddev, Int32 samples, Int32 typeSize) where T : struct;
        void FinishRecording(long duration);
        void Close();
    }
}
