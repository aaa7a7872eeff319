// Plain stand-in for MC_StreamNetLib, the outside library through which part 023 reads recordings
// of an older file format (no registry serves it). It reads no such file: OpenFile refuses every
// file, so no stream, chunk or event of it ever exists; the members below are the called ones.
namespace MC_StreamNetLib
{
    /// <summary>
    /// An event of a stream; a new one is the null event that ends a stream.
    /// </summary>
    public class CMC_EventNet
    {
        public bool IsNull() => true;
        public bool Next() => false;
        public CMC_TimeStampNet GetTimeStamp() => new CMC_TimeStampNet();
    }
}
