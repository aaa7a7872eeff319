// Stand-in for the device library's queues of acquired channels (the device side, not rebuilt).
// A queue holds either selected channels, keyed by channel number (analog channels first, then
// the digital words), or a run of words of the frame, keyed by word number.
namespace Branelor.Usb
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ChannelBlockNet
    {
        private readonly CBranelorUsbDacqNet dacq;
        private readonly List<Func<NamedDevice, Dictionary<int, int>>> queues = new List<Func<NamedDevice, Dictionary<int, int>>>();

        internal ChannelBlockNet(CBranelorUsbDacqNet dacq)
        {
            this.dacq = dacq;
        }

        internal int Threshold { get; private set; }

        internal int FirstFrame { get; set; }

        public void SetSelectedChannelsQueue(bool[] selectedChannels, int queueSize, int threshold, SampleSizeNet sampleSize,
            SampleDstSizeNet sampleDstSize, int channelsInBlock)
        {
            queues.Clear();
            AddSelectedChannelsQueue(0, 0, selectedChannels, queueSize, threshold, sampleSize, sampleDstSize);
        }

        public void AddSelectedChannelsQueue(int offset, int firstChannel, bool[] selectedChannels, int queueSize, int threshold,
            SampleSizeNet sampleSize, SampleDstSizeNet sampleDstSize)
        {
            int[] channels = Enumerable.Range(0, selectedChannels.Length).Where(i => selectedChannels[i]).Select(i => firstChannel + i).ToArray();
            queues.Add(device => channels.ToDictionary(channel => channel, channel => channel));
        }

        public void AddSelectedChannelsQueue(int offset, int firstWord, int numberOfWords, int queueSize, int threshold,
            SampleSizeNet sampleSize, SampleDstSizeNet sampleDstSize)
        {
            // A word after the analog words is a digital word, i.e. the channel after the analog
            // channels that it is the word of.
            queues.Add(device => Enumerable.Range(firstWord, numberOfWords).ToDictionary(word => word, word =>
            {
                int analogWords = dacq.AnalogWords(device);
                return word < analogWords ? word * device.FrameAnalogChannels / Math.Max(analogWords, 1) : device.FrameAnalogChannels + word - analogWords;
            }));
        }

        public void SetCommonThreshold(int threshold)
        {
            Threshold = threshold;
        }

        public void SetCheckChecksum(uint checksumChannels, uint timestampChannels)
        {
        }

        public Dictionary<int, int[]> ReadFramesDictI32(int queue, int numFrames, out int checksum)
        {
            return ReadFrames(queue, numFrames, out checksum, sample => sample);
        }

        public Dictionary<int, ushort[]> ReadFramesDictUI16(int queue, int numFrames, out int checksum)
        {
            return ReadFrames(queue, numFrames, out checksum, sample => (ushort)sample);
        }

        private Dictionary<int, T[]> ReadFrames<T>(int queue, int numFrames, out int checksum, Func<int, T> convert)
        {
            NamedDevice device = dacq.CheckConnected();
            checksum = 0;
            int first = FirstFrame;
            return queues[queue](device).ToDictionary(key => key.Key,
                key => Enumerable.Range(first, numFrames).Select(frame => convert(device.DeliveredSample(key.Value, frame))).ToArray());
        }
    }
}
