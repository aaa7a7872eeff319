// Stand-in for the device library's data acquisition of a USB device (the device side, not
// rebuilt). Once started, the device delivers the samples it was handed (NamedDevice.Samples),
// a block of the common threshold at a time, until they are used up.
namespace Branelor.Usb
{
    using System.Collections.Generic;
    using System.Threading;

    public class CBranelorUsbDacqNet : CBranelorUsbNet
    {
        private readonly OnChannelDataNet onChannelData;
        private DataModeEnumNet dataMode = DataModeEnumNet.MCDAQLib_DATAMODE_16BIT;
        private volatile bool acquiring;

        public CBranelorUsbDacqNet(OnChannelDataNet onChannelData, OnErrorNet onError)
        {
            this.onChannelData = onChannelData;
            ChannelBlock = new ChannelBlockNet(this);
            HWInfo = new HWInfoNet(this);
        }

        public ChannelBlockNet ChannelBlock { get; }

        public HWInfoNet HWInfo { get; }

        /// <summary>
        /// All three arguments are ignored in this stub; only the connection is checked, so no
        /// sample rate is stored or reported later.
        /// </summary>
        public void SetSamplerate(int sampleRate, int oversampling, uint virtualDevice) => CheckConnected();

        public void SetDataMode(DataModeEnumNet mode, uint virtualDevice)
        {
            CheckConnected();
            dataMode = mode;
        }

        public DataModeEnumNet GetDataMode(uint virtualDevice)
        {
            CheckConnected();
            return dataMode;
        }

        /// <summary>
        /// Words per frame: the analog channels take one word each, one and a half in float
        /// resolution and two in integer resolution; the digital words follow.
        /// </summary>
        public void GetChannelLayout(out int analogChannels, out int digitalChannels, out int checksumChannels,
            out int timestampChannels, out int channelsInBlock, uint virtualDevice)
        {
            NamedDevice device = CheckConnected();
            analogChannels = AnalogWords(device);
            digitalChannels = device.DigitalChannels;
            checksumChannels = 0;
            timestampChannels = 0;
            channelsInBlock = analogChannels + digitalChannels;
        }

        /// <summary>
        /// The trigger arguments and virtualDevice are ignored in this stub; delivery starts at
        /// once on a background thread.
        /// </summary>
        public void StartDacq(int triggerChannel, int triggerMask, int triggerValue, int triggerPeriod, uint virtualDevice)
        {
            NamedDevice device = CheckConnected();
            acquiring = true;
            new Thread(() => Deliver(device)) { IsBackground = true, Name = "BranelorUsbNet.Dacq" }.Start();
        }

        public void StopDacq(uint virtualDevice)
        {
            CheckConnected();
            acquiring = false;
        }

        public void SetDigitalSource<T>(DigitalTargetEnumNet target, int channel, DigitalSource<T> source, int offset)
        {
            CheckConnected().DigitalSources[(target, channel)] = (source, offset);
        }

        public void GetDigitalSource<T>(DigitalTargetEnumNet target, int channel, out DigitalSource<T> source, out int offset)
        {
            CheckConnected().DigitalSources.TryGetValue((target, channel), out (object Source, int Offset) set);
            source = set.Source as DigitalSource<T> ?? new DigitalSource<T>(default(T));
            offset = set.Offset;
        }

        public void SetDigitalOutGlobalRepeat(int channel, bool globalRepeat)
        {
            CheckConnected().DigitalOutGlobalRepeat[channel] = globalRepeat;
        }

        /// <summary>
        /// Keeps the pulse pattern downloaded to the digital out stimulator of a digital output.
        /// </summary>
        public void SetDigitalOutStimulatorData(int channel, int[] values, ulong[] durations)
        {
            CheckConnected().DigitalOutData[channel] = ((int[])values.Clone(), (ulong[])durations.Clone());
        }

        public override void Disconnect()
        {
            acquiring = false;
            base.Disconnect();
        }

        internal int AnalogWords(NamedDevice device)
        {
            switch (dataMode)
            {
                case DataModeEnumNet.MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_FLOAT_RESOLUTION:
                    return device.FrameAnalogChannels * 3 / 2;
                case DataModeEnumNet.MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION:
                    return device.FrameAnalogChannels * 2;
                default:
                    return device.FrameAnalogChannels;
            }
        }

        private void Deliver(NamedDevice device)
        {
            int frames = device.NumberOfFrames();
            int blockSize = ChannelBlock.Threshold;
            // In this stub, frames left after the last full block of Threshold frames are never
            // delivered, and a Threshold of 0 delivers nothing.
            for (int frame = 0; acquiring && blockSize > 0 && frame + blockSize <= frames; frame += blockSize)
            {
                ChannelBlock.FirstFrame = frame;
                onChannelData?.Invoke(this, -1, blockSize);
            }
        }
    }
}
