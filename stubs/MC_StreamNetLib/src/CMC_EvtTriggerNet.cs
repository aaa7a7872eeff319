// Plain stand-in for MC_StreamNetLib, the outside library through which part 023 reads recordings
// of an older file format (no registry serves it). It reads no such file: OpenFile refuses every
// file, so no stream, chunk or event of it ever exists; the members below are the called ones.
namespace MC_StreamNetLib
{
    public class CMC_EvtTriggerNet : CMC_EventNet
    {
        public int GetTrialNumber() => 0;
        public int GetStimulusNumber() => 0;
        public bool HasEventTimeData() => false;
    }
}
