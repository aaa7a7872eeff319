using System.Collections.Generic;
using System.Linq;

namespace BranelorDisplayControls
{
    /// <summary>
    /// The curves a display shows for one channel (or one array), a curve per parameter.
    /// </summary>
    public class TraceViewModel
    {
        public TraceViewModel(int id, string label, IEnumerable<string> seriesNames)
        {
            ID = id;
            Label = label;
            RenderableSeriesViewModels = seriesNames.Select(n => new RenderableSeriesViewModel(n)).ToList();
        }

        /// <summary>
        /// The hardware ID of the channel, or the index of the array.
        /// </summary>
        public int ID { get; }

        public string Label { get; }

        public List<RenderableSeriesViewModel> RenderableSeriesViewModels { get; }

        public void Clear()
        {
            foreach (var series in RenderableSeriesViewModels)
            {
                series.DataSeries.Clear();
            }
        }
    }
}
