using System.Windows.Controls;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// The spike detector's display: the raw data with spike marks above the cutouts. A renderer: a
    /// plain control holding its two views.
    /// </summary>
    public class SpikeDetectorDisplay : UserControl
    {
        public SpikeDetectorDisplay()
        {
            var panel = new StackPanel();
            panel.Children.Add(RawDataSpikeTsDisplayView);
            panel.Children.Add(SpikeCutoutDisplayView);
            Content = panel;
        }

        public RawDataSpikeTsDisplay RawDataSpikeTsDisplayView { get; } = new RawDataSpikeTsDisplay();

        public SpikeCutoutDisplay SpikeCutoutDisplayView { get; } = new SpikeCutoutDisplay();
    }
}
