// Stand-in for the device library's stimulators of the W2100 headstages (the device side, not
// rebuilt). Downloaded stimulus data reach the device (NamedDevice.ChannelData, channel 2 * time
// slot + stimulator); the stimulators of the selected time slot start only where a headstage with
// stimulators is selected in it, and run until stopped; while polling, starting and stopping is
// reported through PollStatusEvent, two bits per stimulator.
namespace Branelor.Usb
{
    public class CW2100_StimulatorFunctionNet
    {
        private const long PatternMemoryInBytes = 1 << 16;
        private readonly CBranelorUsbNet device;
        private int timeSlot;
        private bool polling;

        public CW2100_StimulatorFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public event OnPollStatusNet PollStatusEvent;

        public void StartPoll()
        {
            device.CheckConnected();
            polling = true;
        }

        public void StopPoll()
        {
            polling = false;
        }

        public void SelectTimeSlot(int slot)
        {
            device.CheckConnected();
            timeSlot = slot;
        }

        public int GetTimeSlot()
        {
            device.CheckConnected();
            return timeSlot;
        }

        public void SetDigitalStimulatorTrigger(int slot, DigitalStimulatorTriggerEventEnumNet triggerEvent, int channel,
            W2100DigitalSourceEnumNet source, int data) => device.CheckConnected();

        public void SetDigitalStimulatorTriggerSlope(int slot, DigitalStimulatorTriggerEventEnumNet triggerEvent, int channel,
            DigitalStimulatorTriggerSlopeEnumNet slope) => device.CheckConnected();

        public CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData PrepareData(int channel, int[] amplitude, ulong[] duration,
            STG_DestinationEnumNet destination, uint continuousMode)
        {
            return new CStimulusFunctionNet().PrepareData(channel, amplitude, duration, destination);
        }

        public long GetStimulationPatternMemory()
        {
            device.CheckConnected();
            return PatternMemoryInBytes;
        }

        public void SendPreparedData(int channel, CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData data, STG_DestinationEnumNet destination)
        {
            device.CheckConnected().ChannelData[(Channel(channel), destination)] = (data.UnrolledAmplitude, data.UnrolledDuration);
        }

        public void ClearChannelData(int channel)
        {
            NamedDevice named = device.CheckConnected();
            named.ChannelData.Remove((Channel(channel), STG_DestinationEnumNet.TO_CHIP));
            named.ChannelData.Remove((Channel(channel), STG_DestinationEnumNet.TO_OPTO));
        }

        public void SendStart(uint triggerMap)
        {
            NamedDevice named = device.CheckConnected();
            if (named.W2100HeadstageInSlot(timeSlot)?.IdType.NumberOfStimulationChannels > 0)
            {
                named.StartedTriggers |= triggerMap << (2 * timeSlot);
            }

            Poll(named);
        }

        public void SendStop(uint triggerMap)
        {
            NamedDevice named = device.CheckConnected();
            named.StartedTriggers &= ~(triggerMap << (2 * timeSlot));
            Poll(named);
        }

        private uint Channel(int channel) => (uint)(2 * timeSlot + channel);

        private void Poll(NamedDevice named)
        {
            uint pollStatus = 0;
            for (int channel = 0; channel < 8; channel++)
            {
                uint state = (named.StartedTriggers & (1u << channel)) != 0
                    ? (uint)Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING
                    : (uint)Stg200xTriggerStatusEnumNet.CSTG2XX_TS_STOP;
                pollStatus |= state << (2 * channel);
            }

            if (polling)
            {
                PollStatusEvent?.Invoke(pollStatus, new StgStatusNet(), new int[0]);
            }
        }
    }
}
