namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// The settings of the spike cutout display.
    /// </summary>
    public class SpikeCutoutDisplaySettings
    {
    }
}
