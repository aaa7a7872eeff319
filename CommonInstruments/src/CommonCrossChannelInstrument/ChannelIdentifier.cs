namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// A channel of a cross-channel operation: its hardware ID and its label.
	/// </summary>
	public class ChannelIdentifier
	{
		public ChannelIdentifier()
		{
		}

		public ChannelIdentifier(int id, string label)
		{
			ID = id;
			Label = label;
		}

		public int ID { get; set; }

		public string Label { get; set; }
	}
}
