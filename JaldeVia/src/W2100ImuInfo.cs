namespace JaldeVia
{
    /// <summary>
    /// The IMU of one selected W2100 headstage: its state, sample rates and ranges, from which the
    /// physical units of the acceleration and gyroscope channels are derived.
    /// </summary>
    public class W2100ImuInfo
    {
        public string SerialNumber { get; set; }

        public EnW2100ImuStatusType ImuStatus { get; set; }

        public int TimeslotNumber { get; set; }

        public int CurrentSampleRate { get; set; }

        public int DesiredSampleRate { get; set; }

        public int AccelerationRangeInMilliG { get; set; }

        public int GyroscopeRangeInDegreesPerSecond { get; set; }

        /// <summary>
        /// Resolution of the IMU's samples.
        /// </summary>
        public int ADCBits { get; set; } = 16;

        public bool HeadstageHasImu => ImuStatus != EnW2100ImuStatusType.Off;
    }
}
