using System.ComponentModel;
using System.Xml.Serialization;

namespace CommonInstruments.CommonSpikeDetector
{
	/// <summary>
	/// This enum is used in the SpikeDetector as well in the SpikeSorter for specifying
	/// different detection methods.
	/// </summary>
	public enum DetectionType
	{
		/// <summary>
		/// The Description texts are shown in the GUI. Changing the member names can break stored
		/// settings that refer to them.
		/// </summary>
		[Description("Threshold")]
		Threshold,

		[Description("Manual Threshold")]
		ManualThreshold,

		[Description("Slope")]
		Slope
	}

	/// <summary>
	/// Chooses whether the slope threshold is given as an amplitude or as a multiple of the
	/// standard deviation.
	/// </summary>
	public enum SlopeDetectionType
	{
		SlopeAmplitude,
		SlopeStdDev
	};
}
