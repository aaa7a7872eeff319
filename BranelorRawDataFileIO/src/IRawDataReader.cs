using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Reads the recordings of a data file: the raw data files of Reader, and the other formats
    /// that are read through the same calls.
    /// </summary>
    public interface IRawDataReader
    {
        FileHeader FileHdr { get; }
        Dictionary<int, RecordingHeader> RecordingHdr { get; }
        List<int> Recordings { get; }

        void FileOpen(string fileName);
        void FileClose();
        InfoFile GetFileInfo(string fileName);

        bool SetReaderPosition(int recording, Guid stream);
        bool SetReaderPosition(int recording, Guid stream, int id);
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp);
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward);
        bool SetReaderPosition(int recording, Guid stream, long timeStamp);
        bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp);

        DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct;
        DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct;
        DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct;
        DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct;
        List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfAverages, bool forward) where T : struct;
        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct;
        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct;
        List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct;
        DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct;
        DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID);

        List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct;
        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID);
        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to);
        DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo);
        List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo);
        (bool success, List<DataSegment<int>> meanAndVariance) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits);
        (bool success, List<DataAverage<int>> averages) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits);
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct;
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct;
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct;
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct;
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct;
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct;
    }
}
