// Stand-in for the device library's preparation of stimulus data for a stimulator's memory (the
// device side, not rebuilt). The stand-in stores every segment as it is given, in one memory word
// of WordSize bytes, so the unrolled data equals the given data.
namespace Branelor.Usb
{
    public class CStimulusFunctionNet
    {
        internal const int WordSize = 8;

        public StimulusDeviceDataAndUnrolledData PrepareData(int channel, int[] amplitude, ulong[] duration, STG_DestinationEnumNet destination)
        {
            return new StimulusDeviceDataAndUnrolledData
            {
                UnrolledAmplitude = (int[])amplitude.Clone(),
                UnrolledDuration = (ulong[])duration.Clone(),
                DeviceDataLength = amplitude.Length * WordSize
            };
        }

        /// <summary>
        /// Joins blanking and sync into the sideband words: the sync bits as given, and the
        /// blanking switches on bits 0, 3 and 4 where blanking is set. A negative value (the end of
        /// a loop) is kept.
        /// </summary>
        public SidebandData CreateSideband(int[] blanking, int[] sync, ulong[] duration, uint bit0Time, uint bit3Time, uint bit4Time)
        {
            var sideband = new int[sync.Length];
            for (int i = 0; i < sync.Length; i++)
            {
                sideband[i] = sync[i] < 0 || blanking[i] < 0 ? -1 : sync[i] | (blanking[i] > 0 ? 0x19 : 0);
            }

            return new SidebandData { Sideband = sideband, Duration = (ulong[])duration.Clone() };
        }

        public class StimulusDeviceDataAndUnrolledData
        {
            public int[] UnrolledAmplitude { get; set; }

            public ulong[] UnrolledDuration { get; set; }

            public long DeviceDataLength { get; set; }
        }

        public class SidebandData
        {
            public int[] Sideband { get; set; } = new int[0];

            public ulong[] Duration { get; set; } = new ulong[0];
        }
    }
}
