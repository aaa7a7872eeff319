using System.Collections.Generic;
using System.Collections.ObjectModel;
using Branelor.MeaConfigurations;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using WpfTools.MVVM;

namespace BranelorDisplayControls
{
    /// <summary>
    /// A display with a trace per electrode of the shown array, each trace with the same curves.
    /// The display control draws the traces; this holds them.
    /// </summary>
    public class ChannelDisplayViewModel : ViewModelBase
    {
        private readonly List<string> seriesNames;
        private Theme currentTheme;

        public ChannelDisplayViewModel(IEnumerable<string> seriesNames)
        {
            this.seriesNames = new List<string>(seriesNames);
            Traces = new ObservableCollection<TraceViewModel>();
        }

        public ObservableCollection<TraceViewModel> Traces { get; }

        public int ArrayIndex { get; private set; }

        /// <summary>
        /// Whether the display follows the newest data.
        /// </summary>
        public bool EnableTracking { get; set; }

        public Theme CurrentTheme
        {
            get => currentTheme;
            set
            {
                currentTheme = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Makes a trace for every electrode of array <paramref name="arrayIndex"/>; traces of
        /// electrodes that stay keep their data unless <paramref name="reinitialize"/> is set.
        /// </summary>
        public virtual void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            var old = new Dictionary<int, TraceViewModel>();
            if (!reinitialize && arrayIndex == ArrayIndex)
            {
                foreach (var trace in Traces)
                {
                    old[trace.ID] = trace;
                }
            }

            ArrayIndex = arrayIndex;
            Traces.Clear();
            if (meaLayout == null)
            {
                return;
            }

            foreach (int hardwareID in meaLayout.GetHardwareIDsForArray(arrayIndex))
            {
                Traces.Add(old.TryGetValue(hardwareID, out var trace)
                    ? trace
                    : new TraceViewModel(hardwareID, meaLayout.GetElectrodeFromHardwareID(hardwareID)?.Name, seriesNames));
            }
        }

        /// <summary>
        /// The trace of the channel, or null if the display shows none for it.
        /// </summary>
        public TraceViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            foreach (var trace in Traces)
            {
                if (trace.ID == hardwareID)
                {
                    return trace;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a point to curve <paramref name="seriesIndex"/> of the channel's trace, if it is shown.
        /// </summary>
        public void AddPoint(int hardwareID, int seriesIndex, double x, double y)
        {
            GetTraceViewModelForDisplay(hardwareID)?.RenderableSeriesViewModels[seriesIndex].DataSeries.Append(x, y);
        }

        public void ClearData()
        {
            foreach (var trace in Traces)
            {
                trace.Clear();
            }
        }
    }
}
