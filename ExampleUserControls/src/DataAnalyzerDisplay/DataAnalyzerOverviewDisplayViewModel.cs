/*
 * Holds the grid of per-channel trace view models that make up the overview display, and fans
 * data, ranges, timestamps and visibility out to every cell. SetLayout builds the cells row by row
 * from a display layout and indexes them by hardware ID, so AddAnalyzerData can route each
 * channel's data to the cells that show it. Selection clicks arrive through
 * OnEvtChannelDisplaySelected and are raised again as EvtChannelDisplaySelected for the owning
 * display view model, which looks the cells up with GetTraceViewModelForDisplay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ExampleUserControls.Utilities;
using TellaNo;
using SciChart.Data.Model;
using WpfTools.MVVM;
using MeaDisplayLayout = Branelor.MeaConfigurations.DisplayElectrodeArrayLayout;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    public class DataAnalyzerOverviewDisplayViewModel : ViewModelBase
    {
        #region Fields
        private int rows;

        private int columns;

        /// <summary>
        /// Maps a hardware ID to every cell showing it; a list is kept because the same ID can come
        /// back for more than one grid position, and each such cell receives the data.
        /// </summary>
        private readonly Dictionary<int, List<DataAnalyzerParameterDisplayViewModel>> idxChannelIdToDisplayVm;
        /// <summary>
        /// Latest timestamp passed to SetCurrentTimestamp, divided by 1,000,000 to give the start
        /// of the x-axis in seconds; zero until data arrives and again after ClerAllData.
        /// </summary>
        private long currentTimestamp;
        #endregion

        #region Properties
        public event Action<DisplayIdent> EvtChannelDisplaySelected;
        public int Rows
        {
            get => rows;
            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        public int Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        public ObservableCollection<DataAnalyzerParameterDisplayViewModel> DisplayItems { get; set; }
        #endregion

        #region Constructor
        public DataAnalyzerOverviewDisplayViewModel()
        {
            DisplayItems = new ObservableCollection<DataAnalyzerParameterDisplayViewModel>();
            idxChannelIdToDisplayVm = new Dictionary<int, List<DataAnalyzerParameterDisplayViewModel>>();

            rows = 1;
            columns = 1;
            currentTimestamp = 0;
        }
        #endregion

        #region Methods
        /// <summary>
        ///     Baut die Anzeigeelemente nach dem Layout des MEA auf.
        /// </summary>
        /// <param name="displayLayout">Das MeaDisplayLayout für den MEA</param>
        public void SetLayout(MeaDisplayLayout displayLayout)
        {
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;

            // Both the cells and the index are rebuilt, so view models from an earlier layout no
            // longer receive data.
            DisplayItems.Clear();

            idxChannelIdToDisplayVm.Clear();

            var displayMap = displayLayout.GetChannelDisplayNames(false);

            for (int i = 0; i < displayLayout.DisplayLayoutRows; i++)
            {
                for (int j = 0; j < displayLayout.DisplayLayoutColumns; j++)
                {
                    var hardwareId = displayLayout.GetHwIDFromRowColumn(i, j);
                    DataAnalyzerParameterDisplayViewModel vm = new DataAnalyzerParameterDisplayViewModel();

                    // Cells with hardware ID -1 still get a view model with a null DisplayIdent,
                    // keeping DisplayItems in row-major order with Rows times Columns entries.
                    if (hardwareId != -1)
                    {
                        var displayIdent = new DisplayIdent(i, j, hardwareId);
                        vm.DisplayIdent = displayIdent;
                        vm.Visibility = hardwareId == -1 ? Visibility.Hidden : Visibility.Visible;
                        // Channels missing from the name map get an empty display name.
                        vm.DisplayName = displayMap.ContainsKey(hardwareId) ? displayMap[hardwareId] : string.Empty;
                        DisplayItems.Add(vm);

                        //Die Trace ViewModels zum globalen Display merken, damit sie bei Bedarf ausselektiert werden können
                        if (idxChannelIdToDisplayVm.ContainsKey(hardwareId))
                        {
                            idxChannelIdToDisplayVm[hardwareId].Add(vm);
                        }
                        else
                        {
                            idxChannelIdToDisplayVm[hardwareId] = new List<DataAnalyzerParameterDisplayViewModel>(){vm};
                        }
                    }
                    else
                    {
                        vm.DisplayIdent = null;
                        DisplayItems.Add(vm);
                    }
                }
            }
        }

        public void ClerAllData()
        {
            currentTimestamp = 0;
            foreach (var item in DisplayItems)
            {
                item.ClearAllData();
            }
        }

        public void SetVoltageRange(int min, int max)
        {
            foreach (var item in DisplayItems)
            {
                // Each cell gets its own DoubleRange; for min 50 and max 200, every cell's y-range
                // becomes 50..200.
                IRange<double> voltageRange = new DoubleRange(min, max);
                item.VoltageRange = voltageRange;
            }
        }

        public void AddAnalyzerData(VoltageData voltageData)
        {
            /*
                    * Das VoltageData Objekt enthält Spannungsdaten von allen Trace Typen
                    * (Min, Max und PeakPeak). Die hardwareId des Channels ist der key im Dictionary.
                    */
            foreach (var voltageDataItem in voltageData.VoltageDataLists)
            {
                // Channels with no cell in the layout are skipped; VoltageDataTimestamps must
                // contain every key found in VoltageDataLists.
                if (idxChannelIdToDisplayVm.ContainsKey(voltageDataItem.Key))
                {
                    foreach (DataAnalyzerParameterDisplayViewModel agg in idxChannelIdToDisplayVm[voltageDataItem.Key])
                    {
                        agg.AddAnalyzerData(voltageData.VoltageDataTimestamps[voltageDataItem.Key], voltageDataItem.Value);
                    }
                }
            }
        }

        public void SetXAxisRange(decimal range)
        {
            foreach (var displayVm in DisplayItems)
            {
                // Example: a currentTimestamp of 2,500,000 and a range of 10 give an x-axis from
                // 2.5 to 12.5 seconds.
                var xAxisRange = new DoubleRange(currentTimestamp / 1e6, (double)(range + (decimal)currentTimestamp / 1000000));
                displayVm.XAxisRange = xAxisRange;
            }
        }

        public void SetCurrentTimestamp(long ts, decimal xAxisRangeInSeconds)
        {
            // Stores the timestamp for later SetXAxisRange calls, then forwards it with the window
            // width to each cell.
            currentTimestamp = ts;

            foreach (var displayVm in DisplayItems)
            {
                displayVm.SetCurrentTimestamp(ts, xAxisRangeInSeconds);
            }
        }

        public DataAnalyzerParameterDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // Returns only the first cell for the ID, or null if the ID has no cell.
            if (idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
                return idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();

            return null;
        }

        public void SetMinTraceVisible(bool value)
        {
            foreach (var item in DisplayItems)
            {
                item.IsMinTraceVisible = value;
            }
        }

        public void SetMaxTraceVisible(bool value)
        {
            foreach (var item in DisplayItems)
            {
                item.IsMaxTraceVisible = value;
            }
        }

        public void SetPeakPeakTraceVisible(bool value)
        {
            foreach (var item in DisplayItems)
            {
                item.IsPeakPeakTraceVisible = value;
            }
        }

        /// <summary>
        /// Called by the view's code-behind on a chart click; passes the clicked cell's identity on
        /// to subscribers.
        /// </summary>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }
        #endregion
    }
}
