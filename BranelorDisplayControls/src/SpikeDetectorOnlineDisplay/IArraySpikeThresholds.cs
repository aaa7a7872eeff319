using System.Collections.Generic;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// The spike thresholds of the shown array, per hardware ID, that the display draws.
    /// </summary>
    public interface IArraySpikeThresholds
    {
        Dictionary<int, decimal> RisingThresholdValue { get; }

        Dictionary<int, decimal> FallingThresholdValue { get; }
    }
}
