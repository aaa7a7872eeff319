/*
 * Drives the replayer panel. It exposes the replayer's settings as bindable properties and runs
 * the file-open dialog. The chosen file, extension and electrode array are passed to the replayer,
 * and array selections in the multiwell layout are forwarded to it. It also supplies the data
 * display with a threshold source that reports detection as inactive. Property setters write into
 * the settings object taken from the replayer. Derived shortened values are re-notified alongside
 * their source.
 */
using AlnoTra.NorteTec.OpenFileDialog;
using BranelorDisplayControls.DaqDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using BranelorUserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using WpfTools.MVVM;
using static BranelorUserControls.ButtonPanelViewModel;

namespace AlnoTra.NorteTec
{
    public class ReplayerViewModel : ViewModelBase, IArraySpikeThresholds
    {
        private readonly ReplayerSettings _cachedSettings;
        
        private string _userDefinedInstrumentName;
        private readonly Replayer _replayer;
        private ICommand _cmdFileOpen;
        private MultiwellLayoutViewModel _multiwellLayoutViewModel;
        private string _htmlFilename;

        public string UserDefinedInstrumentName
        {
            // A null name shows as "Recorder"; an empty string is kept as set.
            get => _userDefinedInstrumentName ?? "Recorder";
            set
            {
                _userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
            }
        }

        public ICommand CmdFileOpen
        {
            get => _cmdFileOpen;
            set => _cmdFileOpen = value;
        }

        public MultiwellLayoutViewModel MultiwellLayoutViewModel
        {
            get => _multiwellLayoutViewModel;
            set => _multiwellLayoutViewModel = value;
        }

        public string PathToDataFiles
        {
            get => _cachedSettings.PathToDataFiles;
            set
            {
                _cachedSettings.PathToDataFiles = value;
                OnChanged(nameof(PathToDataFiles));
                // The shortened path is derived from PathToDataFiles, so it must be re-notified
                // too.
                OnChanged(nameof(ShortenedPathToDataFiles));
            }
        }

        public string ShortenedPathToDataFiles
        {
            // Paths are shortened to at most 45 characters for display.
            get => Branelor.Tools.StringTools.ShortenPathname(_cachedSettings.PathToDataFiles, 45);
        }

        public string DateTimeStart
        {
            get => _cachedSettings.DateTimeStart;
            set
            {
                _cachedSettings.DateTimeStart = value;
                OnChanged(nameof(DateTimeStart));
            }
        }

        public string DateTimeStop
        {
            get => _cachedSettings.DateTimeStop;
            set
            {
                _cachedSettings.DateTimeStop = value;
                OnChanged(nameof(DateTimeStop));
            }
        }

        public string SwVersion
        {
            get => _cachedSettings.SwVersion;
            set
            {
                _cachedSettings.SwVersion = value;
                OnChanged(nameof(SwVersion));
            }
        }

        public string HtmlFilename
        {
            get => _htmlFilename;
            set
            {
                _htmlFilename = value;
                OnChanged(nameof(HtmlFilename));
            }
        }

        public DaqDisplayViewModel DaqDisplayVm { get; private set; }

        /// <summary>
        /// The display time span is 7200 seconds, which is two hours.
        /// </summary>
        private int _displayTimeInSec = 7200;

        /// <summary>
        /// Built without a replayer: no threshold source is passed to the display, and no
        /// array-selection handler is attached.
        /// </summary>
        public ReplayerViewModel()
        {
            _cachedSettings = new ReplayerSettings();
            DaqDisplayVm = new DaqDisplayViewModel(_cachedSettings.DaqDisplaySettings, _displayTimeInSec, false, false, null, false, null, null, null);
            
            CmdFileOpen = new ActionCommand(this.CmdFileOpenDialog, this.CanCmdFileOpen);
            this.MultiwellLayoutViewModel = new MultiwellLayoutViewModel();
            MultiwellLayoutViewModel.InitNotSetLayout(EnButtonPanelType.Vertical);
            // Assigned to the field directly, so DaqDisplayVm.IsDataAcquisitionRunning is not
            // touched during construction.
            _replayerIsNotRunning = true;
        }

        public ReplayerViewModel(Replayer replayer) 
        {
            _cachedSettings = replayer.ReplayerSettings;
            _replayer = replayer;
            // Passes this instance as the threshold source, with zeroed tuples for the remaining
            // display parameters.
            DaqDisplayVm = new DaqDisplayViewModel(_cachedSettings.DaqDisplaySettings, _displayTimeInSec, false, false, this, false,
                new Tuple<int, int, int>(0, 0, 0), new Tuple<int, int, int>(0, 0, 0), new Tuple<int, int>(0, 0));
            
            CmdFileOpen = new ActionCommand(this.CmdFileOpenDialog, this.CanCmdFileOpen);
            this.MultiwellLayoutViewModel = new MultiwellLayoutViewModel();
            MultiwellLayoutViewModel.InitNotSetLayout(EnButtonPanelType.Vertical);
            // Array clicks in the layout panel go straight to the replayer through
            // SetElectrodeArray.
            this.MultiwellLayoutViewModel.EvtSelectedElectrodeArrayChanged += this.SetElectrodeArray;
            _replayerIsNotRunning = true;
        }
        private bool CanCmdFileOpen(object arg)
        {
            return true;
        }

        private void CmdFileOpenDialog(object obj)
        {
            DlgOpenFile win = new DlgOpenFile(_replayer);
            var controlsVm = new DlgOpenFileViewModel(_cachedSettings.PathToDataFiles, _cachedSettings.PathToConfigFiles);

            var fileNames = this.GetAvailableDataNames();
            controlsVm.AvailableFileNames = new ObservableCollection<string>(fileNames);
            if (fileNames.Count > 0)
            {
                // Pre-selecting the first file triggers the dialog model's settings loading, so
                // layout and array names are filled before the window appears. Settings files are
                // listed before .mcd files, so the first settings file is chosen when one exists.
                controlsVm.SelectedFileName = fileNames[0];
            }

            win.DataContext = controlsVm;
            win.Owner = Application.Current.MainWindow;

            var result = win.ShowDialog();
            // Proceeds only when the user confirmed with OK; closing or cancelling yields false or
            // null.
            if (result.HasValue && result.GetValueOrDefault())
            {
                if (controlsVm.SelectedFileName == string.Empty)
                {
                    return;
                }

                // For example, "run.mcd" becomes the name "run" and the extension ".mcd".
                string filename = Path.GetFileNameWithoutExtension(controlsVm.SelectedFileName);
                string fileExtension = Path.GetExtension(controlsVm.SelectedFileName);

                // An array name is sent only for multiwell files, where the layout type is
                // nonzero; single-well files get an empty string.
                _replayer.OpenFile(filename, fileExtension,
                    controlsVm.MultiWellLayoutType == 0 ? string.Empty : controlsVm.SelectedArrayName,
                    controlsVm.SelectedArrayIndex);
            }
        }
        
        private List<string> GetAvailableDataNames()
        {
            List<string> list = new List<string>();

            // Scans only the top level of the data folder and returns bare file names without
            // paths.
            DirectoryInfo di = new DirectoryInfo(this.PathToDataFiles);
            // A missing folder yields an empty list, and the dialog then opens with nothing
            // selected.
            if (!di.Exists)
            {
                Branelor.Tools.ResultTuple resTuple = Branelor.Tools.ResultTuple.CreateFailTuple("directory does not exist");
                return list;
            }

            FileInfo[] tmp = di.GetFiles("*." + Branelor.DataInterface.SettingsFileHandler.SettingsExtension);
            foreach (FileInfo fi in tmp)
            {
                // The exact comparison is needed because Windows pattern matching also returns
                // files whose extension merely starts with the pattern's extension.
                if (fi.Extension == "." + Branelor.DataInterface.SettingsFileHandler.SettingsExtension)
                {
                    string filename = Path.GetFileName(fi.FullName);
                    list.Add(filename);
                }
            }

            tmp = di.GetFiles("*.mcd");
            for (int i = 0; i < tmp.Length; i++)
            {
                if (tmp[i].Extension == ".mcd")
                {
                    string filename = Path.GetFileName(tmp[i].FullName);
                    list.Add(filename);
                }
            }

            return list;
        }

        private void SetElectrodeArray(int i)
        {
            _replayer.SetSelectedElectrodeArray(i);
        }

        #region IArraySpikeThresholds implementation for DaqDisplay
        /// <summary>
        /// Detection is always reported inactive, and each access returns a new empty dictionary,
        /// so the display draws no thresholds.
        /// </summary>
        public bool ThresholdDetectionActive => false;
        public System.Collections.Generic.Dictionary<int, decimal> RisingThresholdValue => new System.Collections.Generic.Dictionary<int, decimal>();
        public System.Collections.Generic.Dictionary<int, decimal> FallingThresholdValue => new System.Collections.Generic.Dictionary<int, decimal>();
        #endregion
        
        private bool _replayerIsNotRunning;
        public bool ReplayerIsNotRunning
        {
            get { return _replayerIsNotRunning; }
            set
            {
                _replayerIsNotRunning = value;
                // The display's acquisition flag is kept as the inverse of this property.
                DaqDisplayVm.IsDataAcquisitionRunning = !value;
                OnChanged(nameof(ReplayerIsNotRunning));
            }
        }

        public string FileName
        {
            get { return _cachedSettings.FileName; }
            set
            {
                _cachedSettings.FileName = value;
                OnChanged(nameof(FileName));
                // ShortenedFileName is derived from FileName and is cut to 45 characters.
                OnChanged(nameof(ShortenedFileName));
            }
        }
        
        public string ShortenedFileName
        {
            get => Branelor.Tools.StringTools.ShortenPathname(_cachedSettings.FileName, 45);
        }

        public string ProductName
        {
            get => _cachedSettings.ProductName;
            set
            {
                _cachedSettings.ProductName = value;
                OnChanged(nameof(ProductName));
            }
        }

        public void RisingThresholdChanged()
        {
        }

        public void FallingThresholdChanged()
        {
        }
    }
}
