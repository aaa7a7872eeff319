namespace LorreNia.Properties
{
    /// <summary>
    /// The texts of the plug-in's instruments.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The start of the label of a manual trigger, followed by its number.
        /// </summary>
        internal static string ManualItemPrefix => "Manual ";

        /// <summary>
        /// The name of the one-channel layout of the trigger generator's events.
        /// </summary>
        internal static string CONFIG_TRIGGER_GENERATOR_LAYOUT_NAME => "Trigger Generator";
    }
}
