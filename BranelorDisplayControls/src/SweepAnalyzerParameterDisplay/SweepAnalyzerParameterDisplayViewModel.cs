using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using ExampleUserControls.Utilities;
using GalteLio.Parameter;

namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// The sweep parameter display: per electrode a curve for each sweep parameter (the curve index
    /// is the parameter's value), a point per sweep at its trigger time in s. The choice of
    /// parameters holds the paired pulse ratios only with two regions of interest.
    /// </summary>
    public class SweepAnalyzerParameterDisplayViewModel : ChannelDisplayViewModel
    {
        private static readonly EnSweepAnalyzerParameter[] AllParameters =
            Enum.GetValues(typeof(EnSweepAnalyzerParameter)).Cast<EnSweepAnalyzerParameter>().OrderBy(p => (int)p).ToArray();

        public SweepAnalyzerParameterDisplayViewModel() : this(1, new SweepAnalyzerParameterDisplaySettings())
        {
        }

        public SweepAnalyzerParameterDisplayViewModel(int numberOfRois, SweepAnalyzerParameterDisplaySettings displaySettings)
            : base(AllParameters.Select(p => p.ToString()))
        {
            DisplaySettings = displaySettings;
            ParametersList = AllParameters
                .Where(p => numberOfRois == 2 || p < EnSweepAnalyzerParameter.PairedPulseMinimum)
                .Select(p => new ParameterInfo(ParameterHelper.GetDescription(p).NameForExport, new List<EnSweepAnalyzerParameter> { p }))
                .ToList();
        }

        public SweepAnalyzerParameterDisplaySettings DisplaySettings { get; }

        public List<ParameterInfo> ParametersList { get; }

        /// <summary>
        /// Raised when an electrode is selected (true) or deselected for export, with its place in
        /// the display and its name.
        /// </summary>
        public event Action<Tuple<bool, DisplayIdent, string>> EvtChannelSelectedForExport;

        public void AddSweepAnalyzerEvent(SweepAnalyzerEvent analyzerEvent)
        {
            double x = analyzerEvent.Timestamp / 1e6;
            foreach (var value in analyzerEvent.ParameterValues)
            {
                AddPoint(analyzerEvent.Hwid, (int)value.Key, x, value.Value);
            }
        }
    }
}
