namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// The burst display: per electrode, the bursts as points at their start (s) with their
    /// duration (s).
    /// </summary>
    public class BurstAnalyzerDisplayViewModel : ChannelDisplayViewModel
    {
        public BurstAnalyzerDisplayViewModel() : this(new BurstAnalyzerDisplaySettings())
        {
        }

        public BurstAnalyzerDisplayViewModel(BurstAnalyzerDisplaySettings displaySettings) : base(new[] { "Bursts" })
        {
            DisplaySettings = displaySettings;
        }

        public BurstAnalyzerDisplaySettings DisplaySettings { get; private set; }

        public void SetDisplaySettings(BurstAnalyzerDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }
    }
}
