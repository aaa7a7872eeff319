using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using WelraTra.Helper;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    /// <summary>
    /// The spike detector's display of the raw data: per channel the newest data, the times of the
    /// spikes found in it and the thresholds of the channel; the zoom shows the thresholds of the
    /// focused channel, which the user may drag.
    /// </summary>
    public class RawDataSpikeTsDisplayViewModel : OverviewZoomDisplayViewModel, ISpikeDetectorDisplayViewModel
    {
        /// <summary>
        /// The thresholds of the detector's shown array, by hardware ID.
        /// </summary>
        public readonly IArraySpikeThresholds arraySpikeThresholds;

        private double risingSpikeThreshold;
        private object spikeDetectorDisplayView;

        private double fallingSpikeThreshold;
        private bool showDrawnSpikeOverview;

        public RawDataSpikeTsDisplayViewModel(RawDataSpikeTsDisplaySetting displaySetting, IArraySpikeThresholds arraySpikeThresholds)
        {
            DisplaySetting = displaySetting;
            this.arraySpikeThresholds = arraySpikeThresholds;
        }

        public RawDataSpikeTsDisplaySetting DisplaySetting { get; private set; }

        /// <summary>
        /// The control that draws the display (kept as object, so that the view model loads where
        /// WPF is missing).
        /// </summary>
        public RawDataSpikeTsDisplay SpikeDetectorDisplayView
        {
            get => (RawDataSpikeTsDisplay)spikeDetectorDisplayView;
            set => spikeDetectorDisplayView = value;
        }

        public bool EnableEnhancedAapScan { get; private set; }

        public bool IsMaServer { get; private set; }

        public bool DisableAap { get; private set; }

        public bool ThresholdDetectionActive { get; private set; }

        public bool ShowRisingThreshold { get; private set; }

        public bool ShowFallingThreshold { get; private set; }

        /// <summary>
        /// The thresholds the overview draws, by hardware ID, in µV.
        /// </summary>
        public Dictionary<int, decimal> OverviewRisingThresholds { get; } = new Dictionary<int, decimal>();

        public Dictionary<int, decimal> OverviewFallingThresholds { get; } = new Dictionary<int, decimal>();

        /// <summary>
        /// The times of the spikes in the newest data, by hardware ID, in µs.
        /// </summary>
        public Dictionary<int, List<long>> SpikeTimestamps { get; } = new Dictionary<int, List<long>>();

        /// <summary>
        /// The rising threshold of the focused channel in the zoom, in µV.
        /// </summary>
        public double RisingSpikeThreshold
        {
            get => risingSpikeThreshold;
            set
            {
                risingSpikeThreshold = value;
                OnChanged();
            }
        }

        public double FallingSpikeThreshold
        {
            get => fallingSpikeThreshold;
            set
            {
                fallingSpikeThreshold = value;
                OnChanged();
            }
        }

        public bool ShowDrawnSpikeOverview
        {
            get => showDrawnSpikeOverview;
            set
            {
                showDrawnSpikeOverview = value;
                OnChanged();
            }
        }

        public void SetSpikeDetectorDisplaySettings(RawDataSpikeTsDisplaySetting displaySetting)
        {
            DisplaySetting = displaySetting;
        }

        public void SetChannelLayout(IChannelLayoutDescription layout, bool enableEnhancedAapScan, bool isMaServer, bool disableAap)
        {
            EnableEnhancedAapScan = enableEnhancedAapScan;
            IsMaServer = isMaServer;
            DisableAap = disableAap;
            SpikeTimestamps.Clear();
            SetChannelLayout(layout);
        }

        /// <summary>
        /// Shows the data of <paramref name="packet"/> with the spikes found in it; null when none
        /// were looked for.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> packet, Dictionary<int, List<long>> spikeTimestamps)
        {
            AddElectrodeData(packet);
            SpikeTimestamps.Clear();
            if (spikeTimestamps != null)
            {
                foreach (var channel in spikeTimestamps)
                {
                    SpikeTimestamps[channel.Key] = new List<long>(channel.Value);
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            SpikeTimestamps.Clear();
        }

        public void ThresholdDetectionStatusChanged(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold,
            Dictionary<int, decimal> risingThresholdValues, Dictionary<int, decimal> fallingThresholdValues)
        {
            ThresholdDetectionActive = thresholdDetectionActive;
            ShowRisingThreshold = risingThreshold;
            ShowFallingThreshold = fallingThreshold;
            Copy(risingThresholdValues, OverviewRisingThresholds);
            Copy(fallingThresholdValues, OverviewFallingThresholds);
            CopySpikeThresholdToZoom();
        }

        /// <summary>
        /// Draws the detector's thresholds on the overview.
        /// </summary>
        public void CopySpikeThresholdsToOverview()
        {
            Copy(arraySpikeThresholds?.RisingThresholdValue, OverviewRisingThresholds);
            Copy(arraySpikeThresholds?.FallingThresholdValue, OverviewFallingThresholds);
        }

        /// <summary>
        /// Shows the detector's thresholds of the focused channel in the zoom.
        /// </summary>
        public void CopySpikeThresholdToZoom()
        {
            if (FocusedChannel is int channel && arraySpikeThresholds != null)
            {
                if (arraySpikeThresholds.RisingThresholdValue.TryGetValue(channel, out decimal rising))
                {
                    risingSpikeThreshold = (double)rising;
                }

                if (arraySpikeThresholds.FallingThresholdValue.TryGetValue(channel, out decimal falling))
                {
                    fallingSpikeThreshold = (double)falling;
                }
            }
        }

        private static void Copy(Dictionary<int, decimal> from, Dictionary<int, decimal> to)
        {
            to.Clear();
            foreach (var pair in from ?? Enumerable.Empty<KeyValuePair<int, decimal>>())
            {
                to[pair.Key] = pair.Value;
            }
        }
    }
}
