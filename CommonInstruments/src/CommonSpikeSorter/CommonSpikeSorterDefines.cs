using CommonInstruments.CommonSpikeSorter;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CommonInstruments.CommonSpikeSorter
{
	/// <summary>
	/// This enumeration defines different wavelet transform methods that will be available in the GUI of the spike sorter.
	/// </summary>
	public enum DwtType
	{
		/// <summary>
		/// The Description texts are what the spike sorter GUI displays for each option.
		/// </summary>
		[Description("Haar")]
		Haar,

		[Description("Daubechies")]
		Daub
	}

	/// <summary>
	/// Types of daubechies wavelets that will be available in the GUI of the spike sorter.<p/>
	/// (Only valid, if you also used "Daub" as wavelet type.)
	/// </summary>
	public enum DaubType
	{
		/// <summary>
		/// Only used when the wavelet type is Daub. The number in the name is kept as it stands.
		/// </summary>
		[Description("Daub4")]
		Daub4,
		[Description("Daub6")]
		Daub6,
		[Description("Daub8")]
		Daub8
	}

	/// <summary>
	/// This enumeration defines the different types of metrics for choosing the linkage.
	/// </summary>
	public enum HacType
	{
		/// <summary>
		/// Linkage rule for hierarchical agglomerative clustering. Ward merges the clusters that
		/// give the smallest increase in variance.
		/// </summary>
		[Description("Single Linkage")]
		SingleLinkage,

		[Description("Complete Linkage")]
		CompleteLinkage,

		[Description("Average Linkage")]
		AverageLinkage,

		[Description("Weighted Linkage")]
		WeightedLinkage,

		[Description("Ward")]
		Ward
	}

	public enum ClusterAlgorithmType
	{
		/// <summary>
		/// Only one clustering algorithm is offered. The member name may be stored in saved
		/// settings.
		/// </summary>
		[Description("G-Means")]
		GMeans,
	}

	/// <summary>
	/// This enumeration defines the feature space types that will be available in the GUI of the spike sorter.
	/// </summary>
	public enum FeatureSpaceType
	{
		/// <summary>
		/// Method used to reduce spike waveforms to features before clustering.
		/// </summary>
		[Description("PCA")]
		Pca,

		[Description("SVD")]
		Svd
	}
}
