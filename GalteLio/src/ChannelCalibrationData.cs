namespace GalteLio
{
    /// <summary>
    /// Converts the ADC values of one channel to physical values: (value - Offset) *
    /// ConversionFactor, the offset applying where offset correction is on.
    /// </summary>
    public class ChannelCalibrationData
    {
        public ChannelCalibrationData(double conversionFactor, double offset)
        {
            ConversionFactor = conversionFactor;
            Offset = offset;
        }

        public double ConversionFactor { get; }

        public double Offset { get; }
    }
}
