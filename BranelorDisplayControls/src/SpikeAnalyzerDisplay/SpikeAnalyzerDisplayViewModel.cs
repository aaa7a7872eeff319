using System.Collections.Generic;
using System.Linq;
using GalteLio.Parameter;

namespace BranelorDisplayControls.SpikeAnalyzerDisplay
{
    /// <summary>
    /// A spike analyzer display: per electrode a curve for each spike analyzer parameter (the curve
    /// index is the parameter's value), a point per spike or per bin at its time in s.
    /// </summary>
    public class SpikeAnalyzerDisplayViewModel : ChannelDisplayViewModel
    {
        private static readonly EnAllSpikeAnalyzerParameter[] AllParameters =
            System.Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().OrderBy(p => (int)p).ToArray();

        public SpikeAnalyzerDisplayViewModel(bool isSpikeDisplay)
            : this(new List<EnAllSpikeAnalyzerParameter>(), new SpikeAnalyzerDisplaySettings(), isSpikeDisplay)
        {
        }

        public SpikeAnalyzerDisplayViewModel(List<EnAllSpikeAnalyzerParameter> parameters, SpikeAnalyzerDisplaySettings displaySettings, bool isSpikeDisplay)
            : base(AllParameters.Select(p => p.ToString()))
        {
            DisplaySettings = displaySettings;
        }

        public SpikeAnalyzerDisplaySettings DisplaySettings { get; }

        public void AddAnalyzerData(int hardwareID, IEnumerable<SpikeAnalyzerData> data)
        {
            foreach (var item in data)
            {
                double x = item.timestamp / 1e6;
                AddPoint(hardwareID, (int)EnAllSpikeAnalyzerParameter.Isi, x, item.isi);
                AddPoint(hardwareID, (int)EnAllSpikeAnalyzerParameter.Frequency, x, item.frequency);
                AddPoint(hardwareID, (int)EnAllSpikeAnalyzerParameter.Number, x, item.number);
            }
        }
    }
}
