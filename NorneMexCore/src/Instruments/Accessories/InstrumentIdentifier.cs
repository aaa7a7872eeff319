using System;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Identifies an instrument in an experiment: the plug-in it comes from (unique name and Guid)
    /// and its instance number among the instruments of that plug-in. Two identifiers are equal
    /// when Guid and instance are equal.
    /// </summary>
    public class InstrumentIdentifier
    {
        public InstrumentIdentifier()
        {
            UniqueName = string.Empty;
        }

        public InstrumentIdentifier(int instance)
            : this()
        {
            Instance = instance;
        }

        public InstrumentIdentifier(string uniqueName, Guid guid, int instance)
        {
            UniqueName = uniqueName;
            Guid = guid;
            Instance = instance;
        }

        /// <summary>
        /// Identifies instance <paramref name="instance"/> of the plug-in that <paramref name="metadata"/> describes.
        /// </summary>
        public InstrumentIdentifier(ExtensionDefinitions.IBranelorExtensionMetadata metadata, int instance)
            : this(metadata.UniqueName, Guid.Parse(metadata.Guid), instance)
        {
            version = metadata.VersionMajor + "." + metadata.VersionMinor + "." + metadata.VersionPatchLevel;
        }

        /// <summary>
        /// The plug-in's version, as major.minor.patch level, when the identifier was made from
        /// its metadata; empty otherwise.
        /// </summary>
        private readonly string version = string.Empty;

        public string UniqueName { get; set; }

        public Guid Guid { get; set; }

        public int Instance { get; set; }

        public string GetStandardVersionString()
        {
            return version;
        }

        /// <summary>
        /// The instrument's label in stream labels: its unique name followed by its instance number.
        /// </summary>
        public string GetLabel()
        {
            return UniqueName + Instance;
        }

        /// <summary>
        /// True when both identify instruments of the same plug-in, whatever their instances.
        /// </summary>
        public bool EqualsWithoutInstance(InstrumentIdentifier other)
        {
            return other != null && Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj)
        {
            return obj is InstrumentIdentifier other && Guid.Equals(other.Guid) && Instance == other.Instance;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode() ^ Instance;
        }

        public override string ToString()
        {
            return UniqueName + " " + Instance;
        }
    }
}
