namespace Branelor.DeviceTools
{
    /// <summary>
    /// The stimulator of one headstage: its type, its timeslot (or SCU connector) and the ranges
    /// and resolutions that stimulation data is converted with.
    /// </summary>
    public class W2100StgInfo
    {
        public string SerialNumber { get; set; }

        public EnW2100StimulationType StimulationType { get; set; }

        public int TimeslotNumber { get; set; }

        public int ConsecutiveHeadstageIndex { get; set; }

        public int CurrentRangeInNanoAmp { get; set; }

        public int CurrentResolutionInNanoAmp { get; set; }

        public int VoltageRangeInMicroVolt { get; set; }

        public int VoltageResolutionInMicroVolt { get; set; }

        public int TimeResolutionInNanoSeconds { get; set; }

        public int DacVoltageRange { get; set; }

        public int DacVoltageResolution { get; set; }

        public int DacCurrentRange { get; set; }

        public int DacCurrentResolution { get; set; }

        public int DacBits { get; set; }
    }
}
