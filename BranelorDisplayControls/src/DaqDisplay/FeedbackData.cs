using System.Collections.Generic;

namespace BranelorDisplayControls.DaqDisplay
{
    /// <summary>
    /// The newest bits of one feedback digital output, per associated electrode, that the display
    /// shows beside the electrode data.
    /// </summary>
    public class FeedbackData
    {
        public FeedbackData(bool isRtFeedbackOn, long timestampFirstValue, Dictionary<int, int[]> bitData, int sampleBufferSize)
        {
            IsRtFeedbackOn = isRtFeedbackOn;
            TimestampFirstValue = timestampFirstValue;
            BitData = bitData;
            SampleBufferSize = sampleBufferSize;
        }

        public bool IsRtFeedbackOn { get; }

        public long TimestampFirstValue { get; }

        public Dictionary<int, int[]> BitData { get; }

        public int SampleBufferSize { get; }
    }
}
