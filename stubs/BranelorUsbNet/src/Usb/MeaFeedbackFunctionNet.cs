// Stand-in for the device library's realtime feedback functions of an MEA device (the device side,
// not rebuilt): the stand-in device has no feedback processor. Switching the feedback on starts
// its sample timer, which the device keeps (NamedDevice.FeedbackTimerRunning) and the sample timer
// query reads back, answering that no feedback firmware runs; other settings are taken and not
// kept.
namespace Branelor.Usb
{
    public class MeaFeedbackFunctionNet
    {
        private readonly CBranelorUsbNet device;

        internal MeaFeedbackFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public uint FeedbackGetSampleTimerCount(out uint count, out uint period, out bool running)
        {
            running = device.CheckConnected().FeedbackTimerRunning;
            count = 0;
            period = 0;
            return 1;
        }

        public void FeedbackSetAnalogSource(AnalogSourceEnumNet source, uint numberOfChannels, uint firstChannel) => device.CheckConnected();

        /// <summary>
        /// On is 1 (enable) or 2 (zero enable); 0 and 3 disable.
        /// </summary>
        public void FeedbackSetFeedback(byte on, ushort digitalOutMask, ushort digitalInMask) =>
            device.CheckConnected().FeedbackTimerRunning = on == 1 || on == 2;

        public void FeedbackSetIIRFilterParameter(byte filter, int length, double[] parameters) => device.CheckConnected();

        public void FeedbackSetCreateFilter(byte filter, CCreateFilterNet createFilter) => device.CheckConnected();

        public void FeedbackSetFilterOff() => device.CheckConnected();

        public void FeedbackSetGlobalChannelFilter(sbyte filter, ushort firstChannel, ushort lastChannel) => device.CheckConnected();

        public void FeedbackSetChannelFilter(short channel, sbyte filter) => device.CheckConnected();

        public void FeedbackSetNumberOfSpikeDetectors(ushort number) => device.CheckConnected();

        public void FeedbackSetNumberOfRateDetectors(ushort number) => device.CheckConnected();

        public void FeedbackSetNumberOfRateCounter(ushort number) => device.CheckConnected();

        public void FeedbackSetNumberOfTriggers(ushort number) => device.CheckConnected();

        public void FeedbackSetNumberOfLogics(ushort number) => device.CheckConnected();

        public void FeedbackSetTriggerTotzeitFactor(ushort trigger, ushort factor) => device.CheckConnected();

        public void FeedbackSetSpikeDetectorThreshold(ushort position, ushort sourceChannel, ushort resultChannel, ushort trigger,
            ushort deadTime, int threshold1, int threshold2, short slope) => device.CheckConnected();

        public void FeedbackSetRateCounter(ushort position, ushort sourceChannel, ushort resultChannel) => device.CheckConnected();

        public void FeedbackSetRateDetector(ushort position, ushort resultChannel, ushort trigger, ushort deadTime, ushort pulses,
            uint duration1, uint duration2) => device.CheckConnected();

        public void FeedbackSetLogic(ushort position, ushort[] sourceChannels, ushort resultChannel, uint lookup) => device.CheckConnected();

        public void FeedbackSetTrigger(ushort position, ushort sourceChannel, ushort resultChannel, ushort trigger, ushort deadTime) =>
            device.CheckConnected();

        public void FeedbackSetDigitalMapping(ushort channel, ushort outMapping, ushort inMapping) => device.CheckConnected();
    }
}
