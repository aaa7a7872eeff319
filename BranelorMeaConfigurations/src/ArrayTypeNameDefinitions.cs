namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// This class is used as namespace for often-used constants that
    /// indicates the type of the array that was selected
    /// </summary>
    public static class ArrayTypeNameDefinitions
    {
        /// <summary>
        /// These values are compared as strings, so changing one breaks matching on existing names.
        /// </summary>
        public const string MEA = "MEA";
        public const string Linear = "Linear";
        public const string Single = "Single";
        public const string CrossChannelArray = "XCT";
    }
}
