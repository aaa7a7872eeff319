// Stand-in for the device library's preparation of stimulus data for a stimulator's memory (the
// device side, not rebuilt). The stand-in stores every segment as it is given, in one memory word
// of WordSize bytes; the unrolled data is what the stimulator plays, with the loops expanded.
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class CStimulusFunctionNet
    {
        internal const int WordSize = 8;

        /// <summary>
        /// Expands the loops: a segment of duration 0 and value 0 opens a loop, one of duration 0
        /// and value n closes it, so that its segments are played n times (a negative n, the loop
        /// of a whole looped stimulus, plays them once here).
        /// </summary>
        public StimulusDeviceDataAndUnrolledData PrepareData(int channel, int[] amplitude, ulong[] duration, STG_DestinationEnumNet destination)
        {
            var unrolled = new List<(int Amplitude, ulong Duration)>();
            var loopStarts = new Stack<int>();
            for (int i = 0; i < amplitude.Length; i++)
            {
                if (duration[i] != 0)
                {
                    unrolled.Add((amplitude[i], duration[i]));
                }
                else if (amplitude[i] == 0)
                {
                    loopStarts.Push(unrolled.Count);
                }
                else
                {
                    int start = loopStarts.Count > 0 ? loopStarts.Pop() : 0;
                    var cycle = unrolled.GetRange(start, unrolled.Count - start);
                    for (int repeat = 1; repeat < amplitude[i]; repeat++)
                    {
                        unrolled.AddRange(cycle);
                    }
                }
            }

            return new StimulusDeviceDataAndUnrolledData
            {
                UnrolledAmplitude = unrolled.ConvertAll(s => s.Amplitude).ToArray(),
                UnrolledDuration = unrolled.ConvertAll(s => s.Duration).ToArray(),
                DeviceDataLength = amplitude.Length * WordSize
            };
        }

        /// <summary>
        /// Joins blanking and sync into the sideband words: the sync bits as given, and the
        /// blanking switches on bits 0, 3 and 4 where blanking is set. A negative value (the end of
        /// a loop) is kept, and so is the cycle count of a loop's end (a segment of duration 0).
        /// </summary>
        public SidebandData CreateSideband(int[] blanking, int[] sync, ulong[] duration, uint bit0Time, uint bit3Time, uint bit4Time)
        {
            var sideband = new int[sync.Length];
            for (int i = 0; i < sync.Length; i++)
            {
                sideband[i] = sync[i] < 0 || blanking[i] < 0 ? -1 : duration[i] == 0 ? sync[i] : sync[i] | (blanking[i] > 0 ? 0x19 : 0);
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
