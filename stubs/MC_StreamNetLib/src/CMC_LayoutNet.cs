// Plain stand-in for MC_StreamNetLib, the outside library through which part 023 reads recordings
// of an older file format (no registry serves it). It reads no such file: OpenFile refuses every
// file, so no stream, chunk or event of it ever exists; the members below are the called ones.
using System.Collections.Generic;

namespace MC_StreamNetLib
{
    public class CMC_LayoutNet
    {
        public string GetNameOfConfigMEA(ushort mea) => string.Empty;
        public int GetMeaNumber(ushort hwid) => 0;
        public MeaSubTypeNet GetMeaSubType(ushort hwid) => MeaSubTypeNet.st_MEA_Plain_layout;
        public List<int> GetElectrodeChannelHWIDsForMea(int mea) => new List<int>();
        public List<int> GetAnalogChannelHWIDs() => new List<int>();
        public List<int> GetDigitalChannelHWIDs() => new List<int>();
    }
}
