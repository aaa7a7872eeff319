using System.Xml.Serialization;

namespace CommonInstruments.CommonSweeps
{
	/// <summary>
	/// Values relevant to the CommonSweepsView.XAML to control the behaviour of the perisitimulus time averages user control.
	/// </summary>
	public enum AverageType
	{
		/// <summary>
		/// Data preview is shown but no averaging is applied.
		/// </summary>
		Disabled,

		/// <summary>
		/// Averaging will appear as a transparant color behind the data preview.
		/// </summary>
		MovingAverage,

		/// <summary>
		/// The preview window is merged into a single value.
		/// </summary>
		SumUp
	}
}
