/*
 * Keeps the newest spike cutouts per hardware ID, converted to µV and capped by the settings'
 * cutout count, along with the layout and axis ranges the view draws with. SetLayout resets the
 * cutouts, and AddCutoutData appends and trims them. Conversion uses GainValues and
 * ElectrodeAdcStepFactor as they are when the data arrives, so later changes to them do not alter
 * cutouts already stored.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using GalteLio;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// The display of the spike cutouts: per electrode of the shown array the newest cutouts (as
    /// many as the settings ask for), in µV.
    /// </summary>
    public class SpikeCutoutDisplayViewModel : ViewModelBase
    {
        public SpikeCutoutDisplayViewModel(SpikeCutoutDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public SpikeCutoutDisplaySettings DisplaySettings { get; private set; }

        public DisplayElectrodeArrayLayout Layout { get; private set; }

        public int VoltageMinimum { get; private set; }

        public int VoltageMaximum { get; private set; }

        public double XAxisMinimum { get; private set; }

        public double XAxisMaximum { get; private set; }

        public decimal ElectrodeSampleRate { get; set; }

        public decimal ElectrodeAdcStepFactor { get; set; }

        public ElectrodeGains GainValues { get; set; } = new ElectrodeGains();

        /// <summary>
        /// The cutouts shown by hardware ID, oldest first, in µV.
        /// </summary>
        public Dictionary<int, List<double[]>> Cutouts { get; } = new Dictionary<int, List<double[]>>();

        public void SetSpikeDetectorDisplaySettings(SpikeCutoutDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        /// <summary>
        /// Shows the electrodes of <paramref name="layout"/> with the voltage range from
        /// <paramref name="voltageMinimum"/> to <paramref name="voltageMaximum"/>.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout layout, int voltageMinimum, int voltageMaximum)
        {
            Layout = layout;
            VoltageMinimum = voltageMinimum;
            VoltageMaximum = voltageMaximum;
            // A new layout discards every stored cutout, including those of electrodes the old and
            // new layouts share.
            ClearAllData();
            OnChanged(nameof(Layout));
        }

        public void SetXAxisRange(double minimum, double maximum)
        {
            XAxisMinimum = minimum;
            XAxisMaximum = maximum;
            OnChanged(nameof(XAxisMaximum));
        }

        public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> cutouts)
        {
            foreach (var channel in cutouts)
            {
                // An entry is made for every key in the input, even when none of its segments
                // yields samples.
                if (!Cutouts.TryGetValue(channel.Key, out var shown))
                {
                    shown = new List<double[]>();
                    Cutouts[channel.Key] = shown;
                }

                foreach (var segment in channel.Value)
                {
                    // Only the samples a segment holds under this channel's own hardware ID are
                    // taken; segments without them are skipped.
                    if (segment.Segments.TryGetValue(channel.Key, out int[] samples))
                    {
                        // Each sample goes through the channel's calibration if GainValues has
                        // one, and is otherwise multiplied by the step factor. Each cutout gets a
                        // new array.
                        shown.Add(samples.Select(value => OverviewZoomDisplayViewModel.ToMicroVolt(GainValues, ElectrodeAdcStepFactor, channel.Key, value)).ToArray());
                    }
                }

                // Trims the oldest first. With 20 allowed and 18 shown, adding 5 gives 23, so the
                // first 3 are removed; a setting of 0 empties the list.
                if (shown.Count > DisplaySettings.NumberOfCutouts)
                {
                    shown.RemoveRange(0, shown.Count - DisplaySettings.NumberOfCutouts);
                }
            }
        }

        public void ClearAllData()
        {
            Cutouts.Clear();
        }
    }
}
