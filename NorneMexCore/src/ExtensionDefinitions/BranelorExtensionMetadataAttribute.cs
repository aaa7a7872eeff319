/*
 * Lets a plug-in class declare its MEF export and its descriptive metadata in one attribute.
 * Because the attribute carries MetadataAttribute and implements the metadata interface, its
 * properties become the export's metadata under their names, so a catalog can read them through
 * IBranelorExtensionMetadata.
 */
using System;
using System.ComponentModel.Composition;
using NorneMex.Core.Instruments.Contracts;

namespace NorneMex.Core.ExtensionDefinitions
{
    /// <summary>
    /// Marks an instrument class of a plug-in: MEF exports the class as IMultichannelSuiteInstrument
    /// with the values set here as its IBranelorExtensionMetadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BranelorExtensionMetadataAttribute : ExportAttribute, IBranelorExtensionMetadata
    {
        public BranelorExtensionMetadataAttribute()
            : base(typeof(IMultichannelSuiteInstrument))
        {
        }

        /// <summary>
        /// These are set as named arguments where the attribute is applied; a string left out stays
        /// null and a version number left out stays 0.
        /// </summary>
        public string UniqueName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string DeviceCategory { get; set; }

        public string PaletteCategory { get; set; }

        public string Guid { get; set; }

        public string OperationMode { get; set; }

        public int VersionMajor { get; set; }

        public int VersionMinor { get; set; }

        public int VersionPatchLevel { get; set; }

        public string VersionBuild { get; set; }

        public string ReleaseTag { get; set; }

        public string StatusTag { get; set; }

        /// <summary>
        /// Read back with ExtensionEnumerations.ParseCardinalityString, where any text other than
        /// an exact member name gives NONE.
        /// </summary>
        public string Cardinality { get; set; }

        public string SupportedDevices { get; set; }

        public string BundleName { get; set; }

        public string Author { get; set; }

        public string Copyright { get; set; }

        public string Url { get; set; }

        public string IconImagePath { get; set; }
    }
}
