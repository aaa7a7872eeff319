namespace NorneMex.Core.ExtensionDefinitions
{
    /// <summary>
    /// The metadata of an instrument plug-in, read from its BranelorExtensionMetadata attribute
    /// without creating the instrument.
    /// </summary>
    public interface IBranelorExtensionMetadata
    {
        string UniqueName { get; }

        string DisplayName { get; }

        string Description { get; }

        /// <summary>
        /// One of the strings of ExtensionEnumerations.GetDeviceCategoryString.
        /// </summary>
        string DeviceCategory { get; }

        string PaletteCategory { get; }

        string Guid { get; }

        string OperationMode { get; }

        int VersionMajor { get; }

        int VersionMinor { get; }

        int VersionPatchLevel { get; }

        string VersionBuild { get; }

        string ReleaseTag { get; }

        string StatusTag { get; }

        /// <summary>
        /// "Single" or "Multiple": how many instances an experiment may hold.
        /// </summary>
        string Cardinality { get; }

        /// <summary>
        /// The devices the plug-in supports, as "[(vendor, product);(vendor, product);...]".
        /// </summary>
        string SupportedDevices { get; }

        string BundleName { get; }

        string Author { get; }

        string Copyright { get; }

        string Url { get; }

        string IconImagePath { get; }
    }
}
