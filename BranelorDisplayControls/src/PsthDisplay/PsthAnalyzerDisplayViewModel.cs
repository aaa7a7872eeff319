using System;
using System.Linq;
using GalteLio.Parameter;

namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The PSTH analyzer display: per electrode a curve for each PSTH analyzer parameter (the curve
    /// index is the parameter's value), a point per trigger at its time in s.
    /// </summary>
    public class PsthAnalyzerDisplayViewModel : ChannelDisplayViewModel
    {
        public PsthAnalyzerDisplayViewModel(bool isOnline) : this(new PsthAnalyzerDisplaySettings(), isOnline)
        {
        }

        public PsthAnalyzerDisplayViewModel(PsthAnalyzerDisplaySettings displaySettings, bool isOnline)
            : base(Enum.GetValues(typeof(EnPsthAnalyzerParameter)).Cast<EnPsthAnalyzerParameter>().OrderBy(p => (int)p).Select(p => p.ToString()))
        {
            DisplaySettings = displaySettings;
        }

        public PsthAnalyzerDisplaySettings DisplaySettings { get; }

        public void AddAnalyzerData(int hardwareID, PsthAnalyzerData data)
        {
            double x = data.Timestamp / 1e6;
            AddPoint(hardwareID, (int)EnPsthAnalyzerParameter.NumberOfSpikes, x, data.NumberOfSpikes);
            AddPoint(hardwareID, (int)EnPsthAnalyzerParameter.MeanSpikeFrequency, x, data.MeanSpikeFrequency);
            AddPoint(hardwareID, (int)EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike, x, data.RelativeTimestampOfFirstSpike);
        }
    }
}
