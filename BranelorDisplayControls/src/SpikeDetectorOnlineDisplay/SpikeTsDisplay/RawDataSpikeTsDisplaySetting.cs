namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    /// <summary>
    /// The settings of the display of raw data with spike marks.
    /// </summary>
    public class RawDataSpikeTsDisplaySetting
    {
    }
}
