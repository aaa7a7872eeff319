// Plain stand-in for MC_StreamNetLib, the outside library through which part 023 reads recordings
// of an older file format (no registry serves it). It reads no such file: OpenFile refuses every
// file, so no stream, chunk or event of it ever exists; the members below are the called ones.
namespace MC_StreamNetLib
{
    /// <summary>
    /// A chunk of multiplexed samples; a new one is the null chunk that ends a stream.
    /// </summary>
    public class CMC_ChunkNet
    {
        public bool IsNull() => true;
        public int GetSize() => 0;
        public void ReadData(short[] data)
        {
        }
        public CMC_TimeStampNet GetTimeStampFrom() => new CMC_TimeStampNet();
    }
}
