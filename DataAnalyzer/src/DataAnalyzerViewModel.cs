/*
 * Exposes the analyzer's settings to the settings view: instrument name, a fixed list of binning
 * times, the selected binning time and trace visibility, each reading and writing straight through
 * to the current DataAnalyzerSettings. Trace changes are also forwarded to the display view model,
 * which this class creates and owns. SetDataAnalyzerSettings swaps in loaded settings and
 * reapplies every bound value.
 */
using System.Collections.Generic;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using System;
using WpfTools.MVVM;

namespace DataAnalyzer
{
    public class DataAnalyzerViewModel : ViewModelBase
    {
        private DataAnalyzerSettings dataAnalyzerSettings;
        /// <summary>
        /// Stays null when built with the parameterless constructor.
        /// </summary>
        private readonly DataAnalyzerInstrument dataAnalyzerInstrument;
        private string userDefinedInstrumentName;
        private bool isUserSettingGuiEnabled;

        #region bindings

        public ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerDisplayViewModel DisplayViewModel { get; set; }

        /// <summary>
        /// Falls back to "Data Analyzer" when no name is set; the setter also signals the shortened
        /// name, which depends on it.
        /// </summary>
        public string UserDefinedInstrumentName
        {
            get
            {
                if (userDefinedInstrumentName == null)
                {
                    return "Data Analyzer";
                }
                return userDefinedInstrumentName;
            }

            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }

        }
        /// <summary>
        /// Name truncated by StringTools.TruncateWithEllipses to a length of 16.
        /// </summary>
        public string ShortenedUserDefinedInstrumentName => StringTools.TruncateWithEllipses(UserDefinedInstrumentName, 16);

        public List<BinningTime> AvailableBinningTimes { get; set; }

        /// <summary>
        /// Looks up the entry whose interval equals the stored BinningTime; yields null when the
        /// stored value is not in the list.
        /// </summary>
        public BinningTime SelectedBinningTime
        {
            get
            {
                return BinningTime.GetFromTime(dataAnalyzerSettings.BinningTime, AvailableBinningTimes);
            }
            set
            {
                // Throws on null; SetSelectedBinningTime skips saved times that match no list
                // entry.
                dataAnalyzerSettings.BinningTime = value.Interval;
            }
        }

        /// <summary>
        /// Each trace flag is stored in the display settings and sent to the display view model to
        /// show or hide that trace.
        /// </summary>
        public bool IsMinTraceVisible 
        { 
            get 
            { 
                return dataAnalyzerSettings.DisplaySettings.IsMinTraceVisible;
            }
            set
            {
                dataAnalyzerSettings.DisplaySettings.IsMinTraceVisible = value;
                DisplayViewModel.SetMinTraceVisible(value);
            }
        }

        public bool IsMaxTraceVisible
        {
            get
            {
                return dataAnalyzerSettings.DisplaySettings.IsMaxTraceVisible;
            }
            set
            {
                dataAnalyzerSettings.DisplaySettings.IsMaxTraceVisible = value;
                DisplayViewModel.SetMaxTraceVisible(value);
            }
        }

        public bool IsPeakPeakTraceVisible
        {
            get
            {
                return dataAnalyzerSettings.DisplaySettings.IsPeakPeakTraceVisible;
            }
            set
            {
                dataAnalyzerSettings.DisplaySettings.IsPeakPeakTraceVisible = value;
                DisplayViewModel.SetPeakPeakTraceVisible(value);
            }
        }

        public bool IsUserSettingGuiEnabled
        {
            get
            {
                return isUserSettingGuiEnabled;
            }
            set
            {
                isUserSettingGuiEnabled = value;
                OnChanged(nameof(IsUserSettingGuiEnabled));
            }
        }

        #endregion

        #region construction

        /// <summary>
        /// Uses fresh default settings and no instrument.
        /// </summary>
        public DataAnalyzerViewModel()
        {
            dataAnalyzerSettings = new DataAnalyzerSettings();
            InitializeDataAnalyzerViewModel();
        }

        public DataAnalyzerViewModel(DataAnalyzerSettings settings, DataAnalyzerInstrument dataAnalyzer)
        {
            dataAnalyzerSettings = settings;
            this.dataAnalyzerInstrument = dataAnalyzer;
            InitializeDataAnalyzerViewModel();
        }

        #endregion

        #region initialization

        /// <summary>
        /// Binning times are created before the display view model, which is built on this settings
        /// object's DisplaySettings.
        /// </summary>
        private void InitializeDataAnalyzerViewModel()
        {
            CreateBinningTimes();
            this.DisplayViewModel = new ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerDisplayViewModel(dataAnalyzerSettings.DisplaySettings);
            DisplayViewModel.EvtZoomDisplayIndexChanged += DisplayViewModel_EvtZoomDisplayIndexChanged;
        }

        private void DisplayViewModel_EvtZoomDisplayIndexChanged(Tuple<int, int> obj)
        {

        }

        #endregion

        /// <summary>
        /// Fills the fixed list of intervals from 20 ms to 1 min.
        /// </summary>
        private void CreateBinningTimes()
        {
            AvailableBinningTimes = new List<BinningTime>();

            // ordered acc. to display string!
            AddBinningTime(20, "20 ms");
            AddBinningTime(50, "50 ms");
            AddBinningTime(100, "100 ms");
            AddBinningTime(200, "200 ms");
            AddBinningTime(300, "300 ms");
            AddBinningTime(400, "400 ms");
            AddBinningTime(500, "500 ms");
            AddBinningTime(1000, "1 s");
            AddBinningTime(2000, "2 s");
            AddBinningTime(2500, "2.5 s");
            AddBinningTime(5000, "5 s");
            AddBinningTime(10000, "10 s");
            AddBinningTime(30000, "30 s");
            AddBinningTime(60000, "1 min");

            // Index 7 is the 1000 ms entry; the setter writes 1000 into the settings, replacing
            // their BinningTime.
            SelectedBinningTime = AvailableBinningTimes[7];
        }

        private void AddBinningTime(int interval, string displayString)
        {
            var binningTime = new BinningTime(interval, displayString);
            AvailableBinningTimes.Add(binningTime);
        }

        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            this.DisplayViewModel.OverviewDisplayViewModel.SetLayout(displayLayout);
        }

        /// <summary>
        /// Selects the entry matching time; a value not in the list, e.g. 150, leaves the selection
        /// and the settings unchanged.
        /// </summary>
        public void SetSelectedBinningTime(int time)
        {
            BinningTime binningTime = BinningTime.GetFromTime(time, AvailableBinningTimes);
            if (binningTime != null)
            {
                SelectedBinningTime = binningTime;
            }
        }

        /// <summary>
        /// Replaces the settings reference first, so the lookups and property setters below act on
        /// das. Each trace assignment writes the same value back and forwards it to the display.
        /// The display then receives das's full display settings, and setting the name raises its
        /// change notices.
        /// </summary>
        public void SetDataAnalyzerSettings(DataAnalyzerSettings das, string userDefinedName)
        {
            dataAnalyzerSettings = das;
            SetSelectedBinningTime(das.BinningTime);

            IsMinTraceVisible = das.DisplaySettings.IsMinTraceVisible;
            IsMaxTraceVisible = das.DisplaySettings.IsMaxTraceVisible;
            IsPeakPeakTraceVisible = das.DisplaySettings.IsPeakPeakTraceVisible;

            DisplayViewModel.SetDisplaySettings(das.DisplaySettings);
            UserDefinedInstrumentName = userDefinedName;
        }

    }
}
