using System;

namespace GalteLio.Parameter
{
    /// <summary>
    /// enum of all spike analyzer bin parameter
    /// </summary>
    [Serializable]
    public enum EnSpikeAnalyzerBinParameter
    {
        /// <summary>
        /// note! the value of the attribute defines the order in which the data is outputed.
        /// </summary>
        [ParameterDescription("Frequency", 1.0, "Hz", 3)]
        Frequency = 1,

        /// <summary>
        /// The values start at 1, not 0, so a default of 0 is not a defined member.
        /// </summary>
        [ParameterDescription("Number", 1.0, "-", 0)]
        Number = 2
    }
}
