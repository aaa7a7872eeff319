namespace LorreNia.SolveNex
{
    /// <summary>
    /// The names of the digital event detector's streams and events.
    /// </summary>
    internal static class StringResources
    {
        internal const string AnalogSampledDataName = "Digital Data";

        internal const string DigitalEvents = "Digital Events";

        /// <summary>
        /// Follows the instrument's name in the label of its events.
        /// </summary>
        internal const string DigitalEvent = " Digital Event";
    }
}
