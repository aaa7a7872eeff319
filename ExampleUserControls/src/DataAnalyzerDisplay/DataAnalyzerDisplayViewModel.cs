/*
 * Coordinates a two-level data analyzer display: an overview grid of per-channel trace view
 * models, and one zoom view model that mirrors a channel picked from that grid. Incoming voltage
 * data goes through AddAnalyzerData to the overview and, for the selected channel, to the zoom
 * view, where raw samples are also turned into a spectrum. Selection events from the overview copy
 * the chosen channel's traces into the zoom view and report the old and new hardware IDs. Time and
 * voltage range choices are applied to the child view models and written back to the stored
 * settings object, so settings must be assigned before any range or resolution member is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using ExampleUserControls.Utilities;
using TellaNo;
using Microsoft.Win32;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    public class DataAnalyzerDisplayViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Settings object that supplies the initial range selections and receives every applied
        /// axis and voltage range back through the Set*Range helpers.
        /// </summary>
        private DataAnalyzerDisplaySettings dataAnalyzerDisplaySettings;
        private IRange currentXAxisRange;
        /// <summary>
        /// The overview and the zoom each keep their own time interval and their own lower and
        /// upper voltage range selections, so the two displays can be scaled independently.
        /// </summary>
        private DataAnalyzerDisplayTimeResolutionInterval overviewTimeResolutionInterval;
        private LowerVoltageRanges overviewLowerVoltageRanges;
        private UpperVoltageRanges overviewUpperVoltageRanges;
        private DataAnalyzerDisplayTimeResolutionInterval zoomTimeResolutionInterval;
        private LowerVoltageRanges zoomLowerVoltageRanges;
        private UpperVoltageRanges zoomUpperVoltageRanges;
        /// <summary>
        /// When true, AddAnalyzerData and AddAnalyzerAverageData stop feeding the zoom view, which
        /// keeps the data it already holds while the overview goes on updating.
        /// </summary>
        private bool zoomOffline;
        #endregion


        #region Properties
        public bool ZoomOffline
        {
            get => zoomOffline;
            set
            {
                zoomOffline = value;
                OnChanged("ZoomOffline");
            }
        }

        /// <summary>
        /// Raised on each channel selection with (previous zoom hardware ID, newly selected
        /// hardware ID); the first item is -1 when no channel was zoomed before.
        /// </summary>
        public event Action<Tuple<int, int>> EvtZoomDisplayIndexChanged;

        public DataAnalyzerParameterDisplayViewModel ZoomDisplayViewModel { get; set; }

        public DataAnalyzerOverviewDisplayViewModel OverviewDisplayViewModel { get; set; }

        public bool IsDataAcquisitionRunning { get; set; }

        public IRange TimeResolutionInterval
        {
            get => currentXAxisRange;
            set
            {
                if (Equals(currentXAxisRange, value))
                    return;

                currentXAxisRange = value;
            }
        }

        /// <summary>
        /// Descriptions offered for selection; OverviewTimeResolution accepts only one of these
        /// strings.
        /// </summary>
        public List<string> OverviewTimeResolutionList => overviewTimeResolutionInterval.GetAllDescriptions();

        public string OverviewTimeResolution
        {
            get => overviewTimeResolutionInterval.ActualDescription;
            set
            {
                // Unknown descriptions are ignored silently, leaving the interval, the axis and
                // the settings untouched and raising no change notification.
                if (overviewTimeResolutionInterval.ContainsDescription(value))
                {
                    overviewTimeResolutionInterval.SelectTimeRange(value);
                    // The newly selected interval in seconds becomes the overview x-axis width and
                    // is stored in OverviewXAxisRange.
                    SetOverviewXAxisRange(overviewTimeResolutionInterval.ActualValueInSeconds);
                    OnChanged("OverviewTimeResolution");
                }
            }
        }

        public string OverviewLowerVoltageResolution => overviewLowerVoltageRanges.ActualDescription;

        public string OverviewUpperVoltageResolution => overviewUpperVoltageRanges.ActualDescription;

        public List<string> ZoomTimeResolutionList => zoomTimeResolutionInterval.GetAllDescriptions();

        public string ZoomTimeResolution
        {
            get => zoomTimeResolutionInterval.ActualDescription;
            set
            {
                // Same validation and write-back as OverviewTimeResolution, but applied to the
                // zoom view and ZoomXAxisRange.
                if (zoomTimeResolutionInterval.ContainsDescription(value))
                {
                    zoomTimeResolutionInterval.SelectTimeRange(value);
                    SetZoomXAxisRange(zoomTimeResolutionInterval.ActualValueInSeconds);
                    OnChanged("ZoomTimeResolution");
                }
            }
        }

        public string ZoomLowerVoltageResolution => zoomLowerVoltageRanges.ActualDescription;

        public string ZoomUpperVoltageResolution => zoomUpperVoltageRanges.ActualDescription;
        #endregion

        #region Command Property
        public ICommand CmdExportZoomTraces { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Parameterless construction leaves the settings and all range fields unset;
        /// SetDisplaySettings must run before any member that reads the resolution or range fields.
        /// </summary>
        public DataAnalyzerDisplayViewModel()
        {
            InitializeDataAnalyzerDisplayViewModel();
        }

        public DataAnalyzerDisplayViewModel(DataAnalyzerDisplaySettings dataAnalyzerDisplaySettings)
        {
            this.dataAnalyzerDisplaySettings = dataAnalyzerDisplaySettings;

            // The child view models must exist before the trace visibility calls below, which set
            // values on both of them.
            InitializeDataAnalyzerDisplayViewModel();

            // Only the selections are taken here; unlike SetDisplaySettings, no voltage or x-axis
            // range is pushed to the child view models at construction.
            overviewTimeResolutionInterval = dataAnalyzerDisplaySettings.TimeResolutionInterval;
            overviewLowerVoltageRanges = dataAnalyzerDisplaySettings.LowerVoltageRanges;
            overviewUpperVoltageRanges = dataAnalyzerDisplaySettings.UpperVoltageRanges;

            zoomTimeResolutionInterval = dataAnalyzerDisplaySettings.ZoomTimeResolutionInterval;
            zoomLowerVoltageRanges = dataAnalyzerDisplaySettings.ZoomLowerVoltageRanges;
            zoomUpperVoltageRanges = dataAnalyzerDisplaySettings.ZoomUpperVoltageRanges;

            SetMinTraceVisible(dataAnalyzerDisplaySettings.IsMinTraceVisible);
            SetMaxTraceVisible(dataAnalyzerDisplaySettings.IsMaxTraceVisible);
            SetPeakPeakTraceVisible(dataAnalyzerDisplaySettings.IsPeakPeakTraceVisible);

            IsDataAcquisitionRunning = false;
            // ExportZoomTracesCanExecute disables export while IsDataAcquisitionRunning is true.
            CmdExportZoomTraces = new ActionCommand(ExportZoomTracesExecuted, ExportZoomTracesCanExecute);
        }

        private bool ExportZoomTracesCanExecute(object arg)
        {
            return !IsDataAcquisitionRunning;
        }

        /// <summary>
        /// Asks for a target file and hands the path to the zoom view model; ShowDialog returns
        /// false or null on cancel, so only an explicit OK exports traces.
        /// </summary>
        private void ExportZoomTracesExecuted(object obj)
        {
            var saveFileDialog = new SaveFileDialog();

            saveFileDialog.DefaultExt = ".txt.";
            saveFileDialog.Filter = "Export Files (*.txt)|*.txt";
            saveFileDialog.Filter += "|All files (*.*)|*.*";

            bool? userClickedOk = saveFileDialog.ShowDialog();

            if (userClickedOk == true)
            {
                ZoomDisplayViewModel.ExportTraces(saveFileDialog.FileName);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates both child view models and subscribes to the overview's selection event; each
        /// call replaces the previous instances, so each constructor runs it once.
        /// </summary>
        private void InitializeDataAnalyzerDisplayViewModel()
        {
            ZoomDisplayViewModel = new DataAnalyzerParameterDisplayViewModel();

            OverviewDisplayViewModel = new DataAnalyzerOverviewDisplayViewModel();
            OverviewDisplayViewModel.EvtChannelDisplaySelected += OverviewDisplayViewModel_EvtChannelDisplaySelected;
        }

        private void OverviewDisplayViewModel_EvtChannelDisplaySelected(DisplayIdent displayIdent)
        {
            // Deselects the overview cell of the channel currently zoomed before selecting the new
            // one, so this path leaves only the new cell marked selected.
            if (ZoomDisplayViewModel.DisplayIdent != null)
            {
                var overviewVm = OverviewDisplayViewModel.GetTraceViewModelForDisplay(ZoomDisplayViewModel.DisplayIdent);

                //dafür brauchts da normalerweise eine if Abfrage
                if (overviewVm != null)
                    overviewVm.Selected = false;
            }

            // Looks up the first overview view model for the new hardware ID; the zoom view is
            // then cleared and refilled from that cell's min, max and peak-peak series.
            var vm = OverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);

            vm.Selected = true;

            ResetZoomedView();
            CopyTraceDataFromViewModelToZoomDisplayViewModel(vm);

            // The event is raised before DisplayIdent is replaced, so the old hardware ID is still
            // available; switching from channel 5 to 12 sends (5, 12), and a first selection of 12
            // sends (-1, 12).
            if (ZoomDisplayViewModel.DisplayIdent != null)
            {
                OnEvtZoomDisplayIndexChanged(Tuple.Create(ZoomDisplayViewModel.DisplayIdent.HardwareID, displayIdent.HardwareID));
            }
            else
            {
                OnEvtZoomDisplayIndexChanged(Tuple.Create(-1, displayIdent.HardwareID));
            }

            // The zoom view takes on the overview cell's identity, which from now on picks the
            // channel that AddAnalyzerData and AddAnalyzerAverageData route to it.
            ZoomDisplayViewModel.DisplayIdent = vm.DisplayIdent;
            ZoomDisplayViewModel.DisplayName = vm.DisplayName;
        }

        /// <summary>
        /// Copies the X and Y values of each of the three trace series from an overview cell into
        /// the zoom view, so the zoom shows the data recorded before the selection.
        /// </summary>
        private void CopyTraceDataFromViewModelToZoomDisplayViewModel(DataAnalyzerParameterDisplayViewModel displayVm)
        {
            var minXValues = displayVm.MinValues.XValues;
            var minYvalues = displayVm.MinValues.YValues;
            ZoomDisplayViewModel.AddMinValuesData(minXValues, minYvalues);

            var maxXValues = displayVm.MaxValues.XValues;
            var maxYvalues = displayVm.MaxValues.YValues;
            ZoomDisplayViewModel.AddMaxValuesData(maxXValues, maxYvalues);

            var peakpeakXValues = displayVm.PeakPeakValues.XValues;
            var peakpeakYValues = displayVm.PeakPeakValues.YValues;
            ZoomDisplayViewModel.AddPeakPeakValuesData(peakpeakXValues, peakpeakYValues);
        }

        /// <summary>
        /// Clears the zoom traces and every overview cell, and resets the overview timestamp to
        /// zero.
        /// </summary>
        public void ClearAllData()
        {
            ZoomDisplayViewModel.ClearAllData();
            OverviewDisplayViewModel.ClerAllData();
        }

        private void ResetZoomedView()
        {
            ZoomDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// Replaces the settings and re-applies everything: both voltage ranges, both x-axis ranges
        /// and trace visibility; each Set*Range call also writes the applied value back to the new
        /// settings object.
        /// </summary>
        public void SetDisplaySettings(DataAnalyzerDisplaySettings analyzerDisplaySettings)
        {
            dataAnalyzerDisplaySettings = analyzerDisplaySettings;

            overviewTimeResolutionInterval = dataAnalyzerDisplaySettings.TimeResolutionInterval;
            overviewLowerVoltageRanges = dataAnalyzerDisplaySettings.LowerVoltageRanges;
            overviewUpperVoltageRanges = dataAnalyzerDisplaySettings.UpperVoltageRanges;
            SetOverviewVoltageRange(overviewLowerVoltageRanges.ActualValueInMicroVolt, overviewUpperVoltageRanges.ActualValueInMicroVolt);
            SetOverviewXAxisRange(overviewTimeResolutionInterval.ActualValueInSeconds);

            zoomTimeResolutionInterval = dataAnalyzerDisplaySettings.ZoomTimeResolutionInterval;
            zoomLowerVoltageRanges = dataAnalyzerDisplaySettings.ZoomLowerVoltageRanges;
            zoomUpperVoltageRanges = dataAnalyzerDisplaySettings.ZoomUpperVoltageRanges;
            SetZoomVoltageRange(zoomLowerVoltageRanges.ActualValueInMicroVolt, zoomUpperVoltageRanges.ActualValueInMicroVolt);
            // The zoom axis is set through SetZoomXAxisRangeFromZero here, whereas the
            // ZoomTimeResolution setter uses SetZoomXAxisRange.
            SetZoomXAxisRangeFromZero(zoomTimeResolutionInterval.ActualValueInSeconds);

            SetMinTraceVisible(dataAnalyzerDisplaySettings.IsMinTraceVisible);
            SetMaxTraceVisible(dataAnalyzerDisplaySettings.IsMaxTraceVisible);
            SetPeakPeakTraceVisible(dataAnalyzerDisplaySettings.IsPeakPeakTraceVisible);
        }

        /// <summary>
        /// The overview receives every channel; the zoom view receives only the entry keyed by the
        /// selected hardware ID, so voltageData must hold timestamps and values for that ID
        /// whenever a channel is zoomed and ZoomOffline is false.
        /// </summary>
        public void AddAnalyzerData(VoltageData voltageData, System.Numerics.Complex[] rawData, decimal sampleRate)
        {
            OverviewDisplayViewModel.AddAnalyzerData(voltageData);
            // Each display scrolls with the latest timestamp using its own time interval, so the
            // overview and zoom windows can differ in width.
            OverviewDisplayViewModel.SetCurrentTimestamp(voltageData.LastTimestamp, overviewTimeResolutionInterval.ActualValueInSeconds);

            if (ZoomDisplayViewModel.DisplayIdent != null && !zoomOffline)
            {
                ZoomDisplayViewModel.AddAnalyzerData(
                    voltageData.VoltageDataTimestamps[ZoomDisplayViewModel.DisplayIdent.HardwareID],
                    voltageData.VoltageDataLists[ZoomDisplayViewModel.DisplayIdent.HardwareID]
                );

                ZoomDisplayViewModel.SetCurrentTimestamp(voltageData.LastTimestamp, zoomTimeResolutionInterval.ActualValueInSeconds);

                // Fourier.Forward transforms rawData in place without scaling, so the caller's
                // array holds the spectrum afterwards; a null or empty array skips the FFT, and
                // rawData is used only for a zoomed channel while not offline.
                if (rawData != null && rawData.Length > 0)
                {
                    MathNet.Numerics.IntegralTransforms.Fourier.Forward(rawData, MathNet.Numerics.IntegralTransforms.FourierOptions.NoScaling);
                    ZoomDisplayViewModel.AddFftData(rawData, sampleRate);
                }
            }
        }

        /// <summary>
        /// Average data goes only to the zoom view, for the selected channel and while not offline;
        /// the overview never receives it.
        /// </summary>
        public void AddAnalyzerAverageData(AverageVoltageData averageVoltageData)
        {
            if (ZoomDisplayViewModel.DisplayIdent != null && !zoomOffline)
            {
                ZoomDisplayViewModel.AddAverageData(averageVoltageData.AverageData[ZoomDisplayViewModel.DisplayIdent.HardwareID]);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void IncreaseLowerOverviewVoltageResolution()
        {
            // HasSuccessor keeps the step inside the available ranges, so at the last entry the
            // call does nothing; the other seven step methods follow the same pattern with their
            // own bound.
            if (overviewLowerVoltageRanges.HasSuccessor)
            {
                overviewLowerVoltageRanges++;
                // The notification comes before the range is applied; the chart limits are then
                // rebuilt from both the current lower and upper values and saved to the settings.
                OnChanged("OverviewLowerVoltageResolution");
                SetOverviewVoltageRange(overviewLowerVoltageRanges.ActualValueInMicroVolt, overviewUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void DecreaseLowerOverviewVoltageResolution()
        {
            if (overviewLowerVoltageRanges.HasPredecessor)
            {
                overviewLowerVoltageRanges--;
                OnChanged("OverviewLowerVoltageResolution");
                SetOverviewVoltageRange(overviewLowerVoltageRanges.ActualValueInMicroVolt, overviewUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void IncreaseUpperOverviewVoltageResolution()
        {
            if (overviewUpperVoltageRanges.HasSuccessor)
            {
                overviewUpperVoltageRanges++;
                OnChanged("OverviewUpperVoltageResolution");
                SetOverviewVoltageRange(overviewLowerVoltageRanges.ActualValueInMicroVolt, overviewUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void DecreaseUpperOverviewVoltageResolution()
        {
            if (overviewUpperVoltageRanges.HasPredecessor)
            {
                overviewUpperVoltageRanges--;
                OnChanged("OverviewUpperVoltageResolution");
                SetOverviewVoltageRange(overviewLowerVoltageRanges.ActualValueInMicroVolt, overviewUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void IncreaseLowerZoomVoltageResolution()
        {
            if (zoomLowerVoltageRanges.HasSuccessor)
            {
                zoomLowerVoltageRanges++;
                OnChanged("ZoomLowerVoltageResolution");
                SetZoomVoltageRange(zoomLowerVoltageRanges.ActualValueInMicroVolt, zoomUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void DecreaseLowerZoomVoltageResolution()
        {
            if (zoomLowerVoltageRanges.HasPredecessor)
            {
                zoomLowerVoltageRanges--;
                OnChanged("ZoomLowerVoltageResolution");
                SetZoomVoltageRange(zoomLowerVoltageRanges.ActualValueInMicroVolt, zoomUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void IncreaseUpperZoomVoltageResolution()
        {
            if (zoomUpperVoltageRanges.HasSuccessor)
            {
                zoomUpperVoltageRanges++;
                OnChanged("ZoomUpperVoltageResolution");
                SetZoomVoltageRange(zoomLowerVoltageRanges.ActualValueInMicroVolt, zoomUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000: Objekte verwerfen")]
        public void DecreaseUpperZoomVoltageResolution()
        {
            if (zoomUpperVoltageRanges.HasPredecessor)
            {
                zoomUpperVoltageRanges--;
                OnChanged("ZoomUpperVoltageResolution");
                SetZoomVoltageRange(zoomLowerVoltageRanges.ActualValueInMicroVolt, zoomUpperVoltageRanges.ActualValueInMicroVolt);
            }
        }

        /// <summary>
        /// Applies the microvolt limits to every overview cell and records them in the settings;
        /// for example min 50 and max 200 give each cell a 50..200 y-range.
        /// </summary>
        private void SetOverviewVoltageRange(int min, int max)
        {
            OverviewDisplayViewModel.SetVoltageRange(min, max);

            dataAnalyzerDisplaySettings.OverviewLowerVoltageRange = min;
            dataAnalyzerDisplaySettings.OverviewUpperVoltageRange = max;
        }

        private void SetZoomVoltageRange(int min, int max)
        {
            ZoomDisplayViewModel.SetVoltageRange(min, max);

            dataAnalyzerDisplaySettings.ZoomLowerVoltageRange = min;
            dataAnalyzerDisplaySettings.ZoomUpperVoltageRange = max;
        }

        /// <summary>
        /// Both x-axis helpers pass the width in seconds on to their view model and then store it
        /// on the settings.
        /// </summary>
        private void SetOverviewXAxisRange(decimal range)
        {
            OverviewDisplayViewModel.SetXAxisRange(range);
            dataAnalyzerDisplaySettings.OverviewXAxisRange = range;
        }

        private void SetZoomXAxisRange(decimal range)
        {
            ZoomDisplayViewModel.SetXAxisRange(range);
            dataAnalyzerDisplaySettings.ZoomXAxisRange = range;
        }

        private void SetZoomXAxisRangeFromZero(decimal range)
        {
            ZoomDisplayViewModel.SetXAxisRangeFromZero(range);
            dataAnalyzerDisplaySettings.ZoomXAxisRange = range;
        }

        /// <summary>
        /// Trace visibility is shared: each switch sets the overview cells and the zoom view to the
        /// same value.
        /// </summary>
        public void SetMinTraceVisible(bool value)
        {
            OverviewDisplayViewModel.SetMinTraceVisible(value);
            ZoomDisplayViewModel.IsMinTraceVisible = value;
        }

        public void SetMaxTraceVisible(bool value)
        {
            OverviewDisplayViewModel.SetMaxTraceVisible(value);
            ZoomDisplayViewModel.IsMaxTraceVisible = value;
        }

        public void SetPeakPeakTraceVisible(bool value)
        {
            OverviewDisplayViewModel.SetPeakPeakTraceVisible(value);
            ZoomDisplayViewModel.IsPeakPeakTraceVisible = value;
        }

        protected virtual void OnEvtZoomDisplayIndexChanged(Tuple<int, int> obj)
        {
            EvtZoomDisplayIndexChanged?.Invoke(obj);
        }
        #endregion
    }
}
