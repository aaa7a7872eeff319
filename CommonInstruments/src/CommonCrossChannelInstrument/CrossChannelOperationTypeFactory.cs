/*
 * Builds the cross-channel operation that matches a settings object's type and hands it those
 * settings; ComplexReference and PairwiseChannel get their own operations, and every other type
 * falls back to the simple reference operation.
 */
namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// Makes the operation that belongs to a settings object, with these settings.
	/// </summary>
	public static class CrossChannelOperationTypeFactory
	{
		public static CrossChannelOperationType GetCrossChannelOperationType(CrossChannelOperationSettings settings)
		{
			CrossChannelOperationType operation;
			// A null settings object throws here.
			switch (settings.Type)
			{
				case CrossChannelOperationTypeEnum.ComplexReference:
					operation = new ComplexReferenceOperation();
					break;
				case CrossChannelOperationTypeEnum.PairwiseChannel:
					operation = new PairwiseChannelOperation();
					break;
				default:
					operation = new SimpleReferenceOperation();
					break;
			}

			operation.Settings = settings;
			return operation;
		}
	}
}
