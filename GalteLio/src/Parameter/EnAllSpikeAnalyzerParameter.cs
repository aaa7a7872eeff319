using System;

namespace GalteLio.Parameter
{
    /// <summary>
    /// enum of all spike analyzer parameter (have been output in "statistics" export format)
    /// </summary>
    [Serializable]
    public enum EnAllSpikeAnalyzerParameter
    {
        /// <summary>
        /// note! the value of the attribute determinates the order in which the data is outputted.
        /// </summary>
        [ParameterDescription("Isi", 1000.0, "ms", 2)]
        Isi = 0,

        /// <summary>
        /// The fourth argument sets the output order, not the enum value, so Number (1) comes first
        /// and Frequency (3) last.
        /// </summary>
        [ParameterDescription("Frequency", 1.0, "Hz", 3)]
        Frequency = 1,

        [ParameterDescription("Number", 1, "-", 1)]
        Number = 2
    }
}
