namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// The settings of a cross-channel operation, kept per array with the instrument's settings.
	/// </summary>
	public abstract class CrossChannelOperationSettings
	{
		public abstract CrossChannelOperationTypeEnum Type { get; }

		public abstract CrossChannelOperationSettings GetDeepCopy();
	}
}
