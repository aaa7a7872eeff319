using System.Collections.Generic;

namespace BranelorDisplayControls
{
    /// <summary>
    /// What a spike detector tells its display about the thresholds it detects with.
    /// </summary>
    public interface ISpikeDetectorDisplayViewModel
    {
        /// <summary>
        /// Whether threshold lines apply, which directions are on, and the thresholds per hardware ID.
        /// </summary>
        void ThresholdDetectionStatusChanged(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold,
            Dictionary<int, decimal> risingThresholdValues, Dictionary<int, decimal> fallingThresholdValues);

        void CopySpikeThresholdsToOverview();
    }
}
