using System.Collections.Generic;
using Branelor.DataStream;
using WelraTra.Helper;

namespace BranelorDisplayControls.FilterDisplay
{
    /// <summary>
    /// The filter display: the raw data of each channel with its filtered data, which may have a
    /// lower sample rate.
    /// </summary>
    public class FilterDisplayViewModel : OverviewZoomDisplayViewModel
    {
        private object filterDisplayView;

        public FilterDisplayViewModel(FilterDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public FilterDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// The control that draws the display (kept as object, so that the view model loads where
        /// WPF is missing).
        /// </summary>
        public FilterDisplay FilterDisplayView
        {
            get => (FilterDisplay)filterDisplayView;
            set => filterDisplayView = value;
        }

        public decimal FilteredElectrodeSampleRate { get; set; }

        public bool UsePhysicalUnits { get; private set; }

        public bool UseAnalogUnits { get; private set; }

        /// <summary>
        /// The newest filtered data by hardware ID.
        /// </summary>
        public Dictionary<int, DataSeries> FilteredData { get; } = new Dictionary<int, DataSeries>();

        public void SetFilterDisplaySettings(FilterDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        /// <summary>
        /// Shows the channels of <paramref name="layout"/>; with <paramref name="settingChanged"/>
        /// the filtered data shown so far is dropped.
        /// </summary>
        public void SetChannelLayout(IChannelLayoutDescription layout, bool settingChanged, bool usePhysicalUnits, bool useAnalogUnits)
        {
            UsePhysicalUnits = usePhysicalUnits;
            UseAnalogUnits = useAnalogUnits;
            if (settingChanged)
            {
                FilteredData.Clear();
            }

            SetChannelLayout(layout);
        }

        public void AddElectrodeData(RawDataPacket<int> rawData, RawDataPacket<int> filteredData)
        {
            AddElectrodeData(rawData);
            foreach (var item in DisplayItems)
            {
                if (filteredData.Data.TryGetValue(item.ID, out var chunk))
                {
                    if (!FilteredData.TryGetValue(item.ID, out var series))
                    {
                        series = new DataSeries();
                        FilteredData[item.ID] = series;
                    }

                    Show(series, item.ID, filteredData.From, chunk.Data, FilteredElectrodeSampleRate);
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            FilteredData.Clear();
        }
    }
}
