namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// This class contains only static constants. They represent the possible
    /// creation types (see <see cref="ElectrodeArrayInfo"/>)
    /// </summary>
    public static class ArrayCreationType
    {
        /// <summary>
        /// The array was prespecified in software/config files
        /// </summary>
        public const string Prespecified = "";
        /// <summary>
        /// These short codes are stored as strings, so renaming them breaks files saved with the
        /// old values.
        /// </summary>
        public const string SimpleReference = "SimRef";
        public const string ComplexReference = "ComRef";
        public const string PairwiseChannelOperation = "PwCO";
    }
}
