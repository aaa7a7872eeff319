/*
 * Assembly metadata is kept as internal string constants, which the language allows as attribute
 * arguments because they are fixed at compile time.
 */
namespace System
{
	internal static class AssemblyVersionInformation
	{
		internal const string AssemblyTitle = "MeaConfigurations";
		internal const string AssemblyDescription = "Library that handles the different MEA configurations.";
		internal const string Guid = "cdae0bfb-366f-403d-8c17-50c92d1d8ba0";
		internal const string AssemblyProduct = "MeaConfigurations";
		internal const string AssemblyCompany = "Northwind Instruments";
		internal const string AssemblyCopyright = "Copyright 2015-2018";
		internal const string AssemblyMetadata_GitHash = "cffb5ef";
		/// <summary>
		/// Both version strings hold the same four-part value, so each change must be made in both
		/// places.
		/// </summary>
		internal const string AssemblyVersion = "1.1.7.74";
		internal const string AssemblyFileVersion = "1.1.7.74";
	}
}
