namespace GalteLio.Parameter
{
    /// <summary>
    /// enum of all burst analyzer parameter (have been output in "statistics" export format)
    /// </summary>
    public enum EnBurstAnalyzerParameter
    {
        /// <summary>
        /// note! the value of the attribute determinates the order in which the data is outputted.
        /// </summary>
        [ParameterDescription("Duration", 1000.0, "ms", 2)]
        Duration = 0,

        /// <summary>
        /// Output order follows the attribute: Count first, then Duration and Interburst Interval,
        /// then Frequency.
        /// </summary>
        [ParameterDescription("Count", 1, "-", 0)]
        Count = 1,

        [ParameterDescription("Frequency", 1.0, "Hz", 3)]
        Frequency = 2,

        [ParameterDescription("Interburst Interval", 1000.0, "ms", 2)]
        InterBurstInterval = 3
    }
}
