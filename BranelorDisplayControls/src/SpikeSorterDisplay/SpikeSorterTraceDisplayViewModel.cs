using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// A display of spike cutouts per cell of a layout (an electrode or a unit), with the time around
    /// the spike and the voltage range it shows.
    /// </summary>
    public class SpikeSorterTraceDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// When set, the sorter shows only the spikes it clustered, and no unsorted ones.
        /// </summary>
        public static bool showOnlySpikesOfClustering;

        public SpikeSorterTraceDisplayViewModel()
        {
            Segments = new Dictionary<int, List<DataSegment<int>>>();
            VoltageRange = new ValueRange();
        }

        public DisplayElectrodeArrayLayout Layout { get; private set; }

        public double PreInterval { get; private set; }

        public double PostInterval { get; private set; }

        public ValueRange VoltageRange { get; }

        /// <summary>
        /// The cutouts shown, by cell (hardware ID or unit).
        /// </summary>
        public Dictionary<int, List<DataSegment<int>>> Segments { get; }

        public void SetLayout(DisplayElectrodeArrayLayout layout)
        {
            Layout = layout;
            ClearData();
            OnChanged(nameof(Layout));
        }

        public void SetPreAndPostInterval(double preInterval, double postInterval)
        {
            PreInterval = preInterval;
            PostInterval = postInterval;
        }

        public void SetVoltageRange(double minimum, double maximum)
        {
            VoltageRange.SetMinMax(minimum, maximum);
        }

        public void AddSegments(int cell, IEnumerable<DataSegment<int>> segments)
        {
            if (!Segments.TryGetValue(cell, out var list))
            {
                list = new List<DataSegment<int>>();
                Segments[cell] = list;
            }

            list.AddRange(segments);
        }

        public void ClearData()
        {
            Segments.Clear();
        }

        /// <summary>
        /// The number of cutouts shown in all cells.
        /// </summary>
        public int Count => Segments.Values.Sum(l => l.Count);
    }
}
