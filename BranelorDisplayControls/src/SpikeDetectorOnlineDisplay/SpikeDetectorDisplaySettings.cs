using BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// The settings of the spike detector's displays: the raw data with spike marks and the cutouts.
    /// </summary>
    public class SpikeDetectorDisplaySettings
    {
        public SpikeDetectorDisplaySettings()
        {
            RawDataSpikeTsDisplaySetting = new RawDataSpikeTsDisplaySetting();
            SpikeCutoutDisplaySettings = new SpikeCutoutDisplaySettings();
        }

        public RawDataSpikeTsDisplaySetting RawDataSpikeTsDisplaySetting { get; set; }

        public SpikeCutoutDisplaySettings SpikeCutoutDisplaySettings { get; set; }
    }
}
