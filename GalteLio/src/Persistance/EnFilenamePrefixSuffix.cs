namespace GalteLio.Persistance
{
    /// <summary>
    /// Options for adding a date or date-and-time to saved file names.
    /// </summary>
    public enum EnFilenamePrefixSuffix
    {
        /// <summary>
        /// Value 0, so an unset field defaults to adding nothing.
        /// </summary>
        None,
        Date,
        DateTime,

        /// <summary>
        /// A running number, so that every recording file is numbered.
        /// </summary>
        AppendNumber
    }
}
