using System;

namespace GalteLio.Parameter
{
    /// <summary>
    /// enum of all psth analyzer parameter (have been output in "statistics" export format)
    /// </summary>
    [Serializable]
    public enum EnPsthAnalyzerParameter
    {
        /// <summary>
        /// note! the value of the attribute defines the order in which the data is outputted.
        /// </summary>
        [ParameterDescription("Number", 1.0, "-", 0)]
        NumberOfSpikes = 0,

        /// <summary>
        /// The enum values run 0 to 2, but the output order comes from the attribute.
        /// </summary>
        [ParameterDescription("Mean Frequency", 1.0, "Hz", 3)]
        MeanSpikeFrequency = 1,

        [ParameterDescription("Relative Timestamp of First Spike", 1000.0, "ms", 3)]
        RelativeTimestampOfFirstSpike = 2
    }
}
