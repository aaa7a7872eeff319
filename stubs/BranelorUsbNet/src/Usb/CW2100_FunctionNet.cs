// Stand-in for the device library's functions of the W2100 wireless system (the device side, not
// rebuilt): the receiver answers with the headstages it was given (NamedDevice.W2100Headstages),
// lists those that are not selected, selects them into time slots, and keeps the headstage mode
// and, per time slot, the on/off word, the sampling state and the motion sensor settings of the
// headstage selected there; a call for an empty time slot changes nothing and reads 0. Other
// settings are taken and not kept.
namespace Branelor.Usb
{
    using System;
    using System.Linq;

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

        public void DeselectAllHeadstages() => device.CheckConnected().W2100Headstages.ForEach(h => h.TimeSlot = -1);

        /// <summary>
        /// Selects the headstage of the entry into the time slot; one selected there before is
        /// deselected.
        /// </summary>
        public void SelectHeadstage(uint entry, int timeSlot)
        {
            NamedDevice named = device.CheckConnected();
            if (entry >= named.W2100Headstages.Count)
            {
                throw new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No headstage " + entry);
            }

            InSlot(timeSlot, h => h.TimeSlot = -1);
            named.W2100Headstages[(int)entry].TimeSlot = timeSlot;
        }

        /// <summary>
        /// The headstage selected in the time slot (ID 65535 if none): under control while it is
        /// on, sending data while it samples as well.
        /// </summary>
        public HeadStageIDTypeState GetSelectedHeadstageState(int timeSlot)
        {
            W2100Headstage headstage = device.CheckConnected().W2100HeadstageInSlot(timeSlot);
            return headstage == null
                ? new HeadStageIDTypeState()
                : new HeadStageIDTypeState { IdType = headstage.IdType, ControlState = headstage.IsOn, DataState = headstage.IsSampling };
        }

        public HeadStageIDType[] GetAvailableHeadstages(int timeout)
        {
            return device.CheckConnected().W2100Headstages.Where(h => h.TimeSlot < 0).Select(h => h.IdType).ToArray();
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

        public void SetHeadstageOnOff(ushort state, int timeSlot) => InSlot(timeSlot, h => h.OnOff = state);

        public ushort GetHeadstageOnOff(int timeSlot) => FromSlot(timeSlot, h => h.OnOff);

        public void SetHeadstageMeaMode(int timeSlot) => device.CheckConnected();

        public void SetHeadstageOffsetCorrection(bool enable, int timeSlot) => device.CheckConnected();

        public void SetHeadstageSamplingActive(bool active, int timeSlot) => InSlot(timeSlot, h => h.SamplingActive = active);

        public void SetHeadstageToSleep(uint cycles, int timeSlot) => device.CheckConnected();

        public void SetAccelGyroEnabled(W2100_Accel_Gyro_Select_EnumNet sensors, int timeSlot) => InSlot(timeSlot, h => h.AccelGyroEnabled = sensors);

        public W2100_Accel_Gyro_Select_EnumNet GetAccelGyroEnabled(int timeSlot) =>
            device.CheckConnected().W2100HeadstageInSlot(timeSlot)?.AccelGyroEnabled ?? W2100_Accel_Gyro_Select_EnumNet.Off;

        public void SetAccelGyroDesiredRate(int rate, int timeSlot) => InSlot(timeSlot, h => h.AccelGyroDesiredRate = rate);

        public int GetAccelGyroDesiredRate(int timeSlot) => FromSlot(timeSlot, h => h.AccelGyroDesiredRate);

        /// <summary>
        /// The sensors run at the desired rate while one of them is on.
        /// </summary>
        public int GetAccelGyroCurrentRate(int timeSlot) =>
            FromSlot(timeSlot, h => h.AccelGyroEnabled == W2100_Accel_Gyro_Select_EnumNet.Off ? 0 : h.AccelGyroDesiredRate);

        public void SetAccelRange(int rangeInMilliG, int timeSlot) => InSlot(timeSlot, h => h.AccelRangeInMilliG = rangeInMilliG);

        public int GetAccelRange(int timeSlot) => FromSlot(timeSlot, h => h.AccelRangeInMilliG);

        public void SetGyroRange(int rangeInDegreesPerSecond, int timeSlot) => InSlot(timeSlot, h => h.GyroRangeInDegreesPerSecond = rangeInDegreesPerSecond);

        public int GetGyroRange(int timeSlot) => FromSlot(timeSlot, h => h.GyroRangeInDegreesPerSecond);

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

        private void InSlot(int timeSlot, Action<W2100Headstage> set)
        {
            W2100Headstage headstage = device.CheckConnected().W2100HeadstageInSlot(timeSlot);
            if (headstage != null)
            {
                set(headstage);
            }
        }

        private T FromSlot<T>(int timeSlot, Func<W2100Headstage, T> get)
        {
            W2100Headstage headstage = device.CheckConnected().W2100HeadstageInSlot(timeSlot);
            return headstage == null ? default(T) : get(headstage);
        }

        public class AudioChannelsNet
        {
            public W2100DacqGroupChannelEnumNet dacqgroup;
            public int channel;
            public int amplification;
        }
    }
}
