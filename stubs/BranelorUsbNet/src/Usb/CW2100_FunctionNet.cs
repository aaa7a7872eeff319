// Stand-in for the device library's functions of the W2100 wireless system (the device side, not
// rebuilt): no headstage answers the stand-in, so every time slot is empty; settings are taken and
// not kept, apart from the headstage mode.
namespace Branelor.Usb
{
    public class CW2100_FunctionNet
    {
        private readonly CBranelorUsbNet device;

        public CW2100_FunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
            PulseGenerator = new PulseGeneratorNet(device);
        }

        public PulseGeneratorNet PulseGenerator { get; }

        public bool GetMultiHeadstageMode() => device.CheckConnected().W2100MultiHeadstageMode;

        public void SetMultiHeadstageMode(bool multiHeadstageMode) => device.CheckConnected().W2100MultiHeadstageMode = multiHeadstageMode;

        public void DeselectAllHeadstages() => device.CheckConnected();

        public void SelectHeadstage(uint entry, int timeSlot) =>
            throw new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No headstage " + entry);

        public HeadStageIDTypeState GetSelectedHeadstageState(int timeSlot)
        {
            device.CheckConnected();
            return new HeadStageIDTypeState();
        }

        public HeadStageIDType[] GetAvailableHeadstages(int timeout)
        {
            device.CheckConnected();
            return new HeadStageIDType[0];
        }

        public BatteryState GetBatteryState(int timeSlot)
        {
            device.CheckConnected();
            return new BatteryState();
        }

        public void SetSelectedChannels(byte[] selectedChannels, int timeSlot) => device.CheckConnected();

        public AudioChannelsNet[] GetAudioChannels()
        {
            device.CheckConnected();
            return new AudioChannelsNet[2];
        }

        public void SetAudioChannels(AudioChannelsNet[] channels) => device.CheckConnected();

        public void SetHeadstageOnOff(ushort state, int timeSlot) => device.CheckConnected();

        public ushort GetHeadstageOnOff(int timeSlot)
        {
            device.CheckConnected();
            return 0;
        }

        public void SetHeadstageMeaMode(int timeSlot) => device.CheckConnected();

        public void SetHeadstageOffsetCorrection(bool enable, int timeSlot) => device.CheckConnected();

        public void SetHeadstageSamplingActive(bool active, int timeSlot) => device.CheckConnected();

        public void SetHeadstageToSleep(uint cycles, int timeSlot) => device.CheckConnected();

        public void SetAccelGyroEnabled(W2100_Accel_Gyro_Select_EnumNet sensors, int timeSlot) => device.CheckConnected();

        public W2100_Accel_Gyro_Select_EnumNet GetAccelGyroEnabled(int timeSlot)
        {
            device.CheckConnected();
            return W2100_Accel_Gyro_Select_EnumNet.Off;
        }

        public void SetAccelGyroDesiredRate(int rate, int timeSlot) => device.CheckConnected();

        public int GetAccelGyroDesiredRate(int timeSlot)
        {
            device.CheckConnected();
            return 0;
        }

        public int GetAccelGyroCurrentRate(int timeSlot)
        {
            device.CheckConnected();
            return 0;
        }

        public void SetAccelRange(int rangeInMilliG, int timeSlot) => device.CheckConnected();

        public int GetAccelRange(int timeSlot)
        {
            device.CheckConnected();
            return 0;
        }

        public void SetGyroRange(int rangeInDegreesPerSecond, int timeSlot) => device.CheckConnected();

        public int GetGyroRange(int timeSlot)
        {
            device.CheckConnected();
            return 0;
        }

        public CFilterPropertyNet[] GetFilterProperties(W2100DacqGroupChannelEnumNet group)
        {
            device.CheckConnected();
            return new CFilterPropertyNet[0];
        }

        public void SetDacRange(AnalogOutDacRangeEnumNet range) => device.CheckConnected();

        public AnalogOutDacRangeEnumNet GetDacRange()
        {
            device.CheckConnected();
            return default(AnalogOutDacRangeEnumNet);
        }

        public class AudioChannelsNet
        {
            public W2100DacqGroupChannelEnumNet dacqgroup;
            public int channel;
            public int amplification;
        }
    }
}
