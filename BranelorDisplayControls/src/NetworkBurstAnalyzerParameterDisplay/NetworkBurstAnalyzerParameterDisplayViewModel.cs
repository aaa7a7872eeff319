/*
 * Holds, per array of an electrode layout, a trace whose curves are the burst analyzer parameters,
 * and fills each trace with one point per network burst. SetLayout must run first, because it
 * builds the traces that AddNetworkBurst looks up by array index; until then every burst is
 * dropped. Within a trace, each curve sits at the position of its parameter in SeriesNames, and
 * AddNetworkBurst reaches it through the parameter's integer value. ClearData empties the points
 * but keeps the traces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.BurstAnalyzerParameterDisplay;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The network burst parameter display: per array of the layout a trace with a curve for each
    /// burst parameter, a point per network burst.
    /// </summary>
    public class NetworkBurstAnalyzerParameterDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Ordered by integer value so that a name's position matches the index AddNetworkBurst
        /// uses. The query is deferred, so it runs again each time a trace enumerates it.
        /// </summary>
        private static readonly IEnumerable<string> SeriesNames =
            Enum.GetValues(typeof(EnBurstAnalyzerParameter)).Cast<EnBurstAnalyzerParameter>().OrderBy(p => (int)p).Select(p => p.ToString());

        public NetworkBurstAnalyzerParameterDisplayViewModel() : this(new NetworkBurstAnalyzerParameterDisplaySettings())
        {
        }

        public NetworkBurstAnalyzerParameterDisplayViewModel(NetworkBurstAnalyzerParameterDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            NetworkBurstAnalyzerParameterZoomDisplayViewModelItems = new List<TraceViewModel>();
        }

        public NetworkBurstAnalyzerParameterDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// A trace per array, by array index.
        /// </summary>
        public List<TraceViewModel> NetworkBurstAnalyzerParameterZoomDisplayViewModelItems { get; }

        public bool EnableTracking { get; set; }

        public void SetDisplaySettings(NetworkBurstAnalyzerParameterDisplaySettings displaySettings, List<EnBurstAnalyzerParameter> parameters)
        {
            DisplaySettings = displaySettings;
        }

        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // A null layout counts as zero arrays, so the traces are cleared unless there were
            // already none.
            int arrays = meaLayout?.GetNumberOfArrays() ?? 0;
            // The same array count without reinitialize keeps the existing traces, names and
            // points. For example, a second call for a two-array layout while two traces exist
            // returns here.
            if (!reinitialize && NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Count == arrays)
            {
                return;
            }

            NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Clear();
            for (int i = 0; i < arrays; i++)
            {
                NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Add(new TraceViewModel(i, meaLayout.GetArrayNameFromArrayIndex(i), SeriesNames));
            }
        }

        /// <summary>
        /// Adds a network burst of array <paramref name="arrayIndex"/>.
        /// </summary>
        public void AddNetworkBurst(int arrayIndex, BurstAnalyzerData data)
        {
            // A burst for an array outside the built traces is dropped without notice.
            if (arrayIndex < 0 || arrayIndex >= NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Count)
            {
                return;
            }

            var trace = NetworkBurstAnalyzerParameterZoomDisplayViewModelItems[arrayIndex];
            // Converts the timestamp from µs to s, so 2,500,000 gives 2.5.
            double x = data.Timestamp / 1e6;
            trace.RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.Duration].DataSeries.Append(x, data.Duration);
            trace.RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.Count].DataSeries.Append(x, data.SpikeCount);
            trace.RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.Frequency].DataSeries.Append(x, data.SpikeFrequency);
            // long.MinValue marks an absent interval, which becomes NaN so the point has no value.
            trace.RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.InterBurstInterval].DataSeries.Append(x,
                data.InterBurstInterval == long.MinValue ? double.NaN : data.InterBurstInterval);
        }

        public void ClearData()
        {
            foreach (var trace in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                trace.Clear();
            }
        }
    }
}
