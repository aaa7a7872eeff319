/*
 * Shows the parameters of each detected burst on a single ChannelDisplayViewModel with one curve
 * per EnBurstAnalyzerParameter. The curve names are ordered by the parameters' integer values, and
 * AddBurst uses a parameter's integer value as the curve index, so names and data line up when
 * those values run 0, 1, 2 and so on. SetLayout has to come first: points for a channel without a
 * trace are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace BranelorDisplayControls.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The burst parameter display: per electrode a curve for each burst parameter (the curve index
    /// is the parameter's value), a point per burst at its start in s.
    /// </summary>
    public class BurstAnalyzerParameterDisplayViewModel : ViewModelBase
    {
        public BurstAnalyzerParameterDisplayViewModel() : this(new BurstAnalyzerParameterDisplaySettings())
        {
        }

        public BurstAnalyzerParameterDisplayViewModel(BurstAnalyzerParameterDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            // Names are sorted by integer value, so the k-th curve is named after the parameter
            // with the k-th smallest value.
            BurstAnalyzerParameterOverviewDisplayViewModel = new ChannelDisplayViewModel(
                Enum.GetValues(typeof(EnBurstAnalyzerParameter)).Cast<EnBurstAnalyzerParameter>().OrderBy(p => (int)p).Select(p => p.ToString()));
        }

        public BurstAnalyzerParameterDisplaySettings DisplaySettings { get; private set; }

        public ChannelDisplayViewModel BurstAnalyzerParameterOverviewDisplayViewModel { get; }

        /// <summary>
        /// Passes straight through to the inner display, which keeps the flag.
        /// </summary>
        public bool EnableTracking
        {
            get => BurstAnalyzerParameterOverviewDisplayViewModel.EnableTracking;
            set => BurstAnalyzerParameterOverviewDisplayViewModel.EnableTracking = value;
        }

        public void SetDisplaySettings(BurstAnalyzerParameterDisplaySettings displaySettings, List<EnBurstAnalyzerParameter> parameters)
        {
            DisplaySettings = displaySettings;
        }

        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // Unless reinitialize is set, traces of electrodes that stay in the same array keep
            // their points.
            BurstAnalyzerParameterOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
        }

        /// <summary>
        /// Adds the parameters of a burst of the electrode; the interval to the previous burst only
        /// when there is one.
        /// </summary>
        public void AddBurst(BurstAnalyzerData data)
        {
            // data.Hwid picks the electrode's trace; if the display has no trace for it, AddPoint
            // drops all four points.
            AddBurst(BurstAnalyzerParameterOverviewDisplayViewModel, data.Hwid, data);
        }

        public void ClearData()
        {
            BurstAnalyzerParameterOverviewDisplayViewModel.ClearData();
        }

        private static void AddBurst(ChannelDisplayViewModel display, int id, BurstAnalyzerData data)
        {
            // Each burst adds one point to each of the four curves at the same x, the timestamp
            // divided by 1e6; a timestamp of 2,500,000 gives x = 2.5.
            double x = data.Timestamp / 1e6;
            display.AddPoint(id, (int)EnBurstAnalyzerParameter.Duration, x, data.Duration);
            display.AddPoint(id, (int)EnBurstAnalyzerParameter.Count, x, data.SpikeCount);
            display.AddPoint(id, (int)EnBurstAnalyzerParameter.Frequency, x, data.SpikeFrequency);
            // long.MinValue marks a burst without a previous burst; it is stored as NaN so that it
            // does not show as a huge negative interval.
            display.AddPoint(id, (int)EnBurstAnalyzerParameter.InterBurstInterval, x,
                data.InterBurstInterval == long.MinValue ? double.NaN : data.InterBurstInterval);
        }
    }
}
