// Stand-in for one wireless headstage that a W2100 receiver finds (the device side, not rebuilt):
// its identification, the time slot it is selected in, and the state the program sets on it and
// reads back.
namespace Branelor.Usb
{
    public class W2100Headstage
    {
        internal W2100Headstage(HeadStageIDType idType, int timeSlot)
        {
            IdType = idType;
            TimeSlot = timeSlot;
        }

        public HeadStageIDType IdType { get; }

        /// <summary>
        /// The time slot the headstage is selected in; -1 while it is found but not selected.
        /// </summary>
        public int TimeSlot { get; internal set; }

        /// <summary>
        /// The on/off word: bit 0 powers the headstage, the bits above it drive its LEDs. A new
        /// headstage is on with its LEDs off.
        /// </summary>
        public ushort OnOff { get; internal set; } = 1;

        public bool SamplingActive { get; internal set; }

        public W2100_Accel_Gyro_Select_EnumNet AccelGyroEnabled { get; internal set; } = W2100_Accel_Gyro_Select_EnumNet.Off;

        public int AccelGyroDesiredRate { get; internal set; }

        public int AccelRangeInMilliG { get; internal set; }

        public int GyroRangeInDegreesPerSecond { get; internal set; }

        /// <summary>
        /// A headstage that is on answers the receiver's control; it sends data while its
        /// sampling is active as well.
        /// </summary>
        internal bool IsOn => (OnOff & 1) != 0;

        internal bool IsSampling => IsOn && SamplingActive;
    }
}
