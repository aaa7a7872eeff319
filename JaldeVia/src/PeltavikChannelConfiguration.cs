/*
 * Public constant channel counts: one digital and one quality channel, none for feedback A,
 * feedback B or side band.
 */
#pragma warning disable 1591

namespace JaldeVia
{
	public class PeltavikChannelConfiguration
	{
		public const int NumberOfDigitalChannels  = 1;
		public const int NumberOfFeedbackChannelsA = 0;
		public const int NumberOfFeedbackChannelsB = 0;
		public const int NumberOfSideBandChannels = 0;
		public const int NumberOfQualityChannels = 1;
	}
}
