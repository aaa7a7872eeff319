// Plain stand-in for MC_StreamNetLib, the outside library through which part 023 reads recordings
// of an older file format (no registry serves it). It reads no such file: OpenFile refuses every
// file, so no stream, chunk or event of it ever exists; the members below are the called ones.
using System;

namespace MC_StreamNetLib
{
    public class CMC_StreamNet
    {
        private CMC_StreamNet()
        {
        }

        public string GetBufferID() => string.Empty;
        public string GetName() => string.Empty;
        public int GetSampleRate() => 0;
        public double GetUnitsPerAD() => 0;
        public int GetADZero() => 0;
        public int GetADBits() => 0;
        public short GetChannelCount() => 0;
        public CMC_ChannelNet GetChannel(short index) => throw new ArgumentOutOfRangeException(nameof(index));
        public CMC_ChunkNet GetFirstChunk() => new CMC_ChunkNet();
        public CMC_ChunkNet GetNextChunk(CMC_ChunkNet chunk) => new CMC_ChunkNet();
        public CMC_EventNet GetFirstEvent() => null;
        public CMC_InfoSpikeNet GetInfoSpike() => new CMC_InfoSpikeNet();
    }
}
