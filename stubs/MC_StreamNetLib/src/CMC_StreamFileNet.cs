// Plain stand-in for MC_StreamNetLib, the outside library through which part 023 reads recordings
// of an older file format (no registry serves it). It reads no such file: OpenFile refuses every
// file, so no stream, chunk or event of it ever exists; the members below are the called ones.
using System;
using System.IO;

namespace MC_StreamNetLib
{
    public class CMC_StreamFileNet
    {
        public FileOpenResultNet OpenFile(string fileName)
        {
            return File.Exists(fileName) ? FileOpenResultNet.FileOpenResult_UnknownFormat : FileOpenResultNet.FileOpenResult_FileNotFound;
        }

        public CMC_TimeStampNet GetStartTime() => new CMC_TimeStampNet();
        public CMC_TimeStampNet GetStopTime() => new CMC_TimeStampNet();
        public CMC_LayoutNet GetLayout() => new CMC_LayoutNet();
        public int GetSourceType() => 0;
        public short GetTotalChannels() => 0;
        public short GetElectrodeChannels() => 0;
        public int GetSoftwareVersionMajor() => 0;
        public int GetSoftwareVersionMinor() => 0;
        public string GetDataSourceName() => string.Empty;
        public string GetComment() => string.Empty;
        public int GetHeaderVersion() => 0;
        public int GetRecordingMode() => 0;
        public int GetSweepCount() => 0;
        public int GetStreamCount() => 0;
        public CMC_StreamNet GetStream(int index) => throw new ArgumentOutOfRangeException(nameof(index));
    }
}
