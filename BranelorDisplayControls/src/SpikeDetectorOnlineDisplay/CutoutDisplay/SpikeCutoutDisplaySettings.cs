namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// The settings of the spike cutout display: how many cutouts it overlays per channel.
    /// </summary>
    public class SpikeCutoutDisplaySettings
    {
        public const int DefaultNumberOfCutouts = 20;

        public SpikeCutoutDisplaySettings()
        {
            NumberOfCutouts = DefaultNumberOfCutouts;
        }

        public int NumberOfCutouts { get; set; }
    }
}
