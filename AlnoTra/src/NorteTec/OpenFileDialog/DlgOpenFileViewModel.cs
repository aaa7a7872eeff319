/*
 * Backs the file-open dialog with the list of available file names and, for the chosen file, its
 * multiwell layout type and electrode array names. Selecting a file name runs the loading logic.
 * It opens the matching settings file from the data and config paths, copies the layout type, and
 * fills ArrayNames in array-index order. It also resets the selected index to the first array. The
 * two paths are fixed at construction, so the parameterless constructor leaves them null.
 */
using BranelorDisplayControls.DaqDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;

using BranelorUserControls;

using System.Collections.ObjectModel;
using System.IO;

using static BranelorUserControls.ButtonPanelViewModel;

using WpfTools.MVVM;

using Branelor.DataInterface;
using NorneMex.Core.Streams;
using Branelor.MeaConfigurations;


namespace AlnoTra.NorteTec.OpenFileDialog
{
    public class DlgOpenFileViewModel: ViewModelBase
    {
        private readonly string _pathToDataFiles;
        private readonly string _pathToConfigFiles;

        private string _selectedFilename;
        private int _multiWellLayoutType;
        /// <summary>
        /// Observable so the view updates when array names are added or cleared.
        /// </summary>
        private ObservableCollection<string> _availableFileNames;
        private ObservableCollection<string> _arrayNames;
        private string _selectedArrayName;
        private int _selectedArrayIndex;

        public ObservableCollection<string> AvailableFileNames
        {
            get
            {
                return this._availableFileNames;
            }
            set
            {
                this._availableFileNames = value;
            }
        }

        public int MultiWellLayoutType
        {
            get
            {
                return this._multiWellLayoutType;
            }
            set {
                this._multiWellLayoutType = value;
                OnChanged(nameof(MultiWellLayoutType));
            }   
        }

        public ObservableCollection<string> ArrayNames
        {
            get => _arrayNames;
            set => _arrayNames = value;
        }

        public string SelectedArrayName
        {
            get => _selectedArrayName;
            set => _selectedArrayName = value;
        }

        public int SelectedArrayIndex
        {
            get => _selectedArrayIndex;
            set => _selectedArrayIndex = value;
        }

        public string SelectedFileName
        {
            get
            {
                return this._selectedFilename;
            }
            set
            {
                this._selectedFilename = value;
                // For .mcd files no settings file is read, so ArrayNames, MultiWellLayoutType and
                // SelectedArrayIndex keep whatever values they already had.
                if (Path.GetExtension(this._selectedFilename) == ".mcd") 
                {
                    return;
                }
                // Cleared before loading so that names from a previous selection never mix with
                // the new file's arrays. The list also stays empty if opening fails.
                this.ArrayNames.Clear();
                if (this._selectedFilename != string.Empty)
                {
                    var extensionObj = new SettingsFileHandler(this._pathToDataFiles, this._pathToConfigFiles);
                    
                    // The settings file is looked up by bare name; for example "run.xyz" is opened
                    // as "run".
                    var result = extensionObj.OpenSettingsFile(Path.GetFileNameWithoutExtension(this._selectedFilename),
                        out StreamSettingsPersistent settings, false, out ExperimentSettingsInfo info);
                    if (result.IsOK()) 
                    { 
                    // Goes through the property setter so the view is notified of the new layout
                    // type.
                    MultiWellLayoutType = settings.RecorderDataFileSettings.MultiwellType;
                        MeaLayout meaLayout = StreamSettings.GetMeaLayout(settings.AllSettings);
                        if (meaLayout != null)
                        {
                            // Array index i maps to position i in ArrayNames, which keeps
                            // SelectedArrayIndex and the list aligned.
                            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
                            {
                                this.ArrayNames.Add(meaLayout.GetArrayNameFromArrayIndex(i));
                            }
                        }
                        
                        // The backing property raises no notification itself, so one is raised
                        // explicitly here.
                        SelectedArrayIndex = 0;
                        OnChanged(nameof(SelectedArrayIndex));
                    }
                }  
            }
        }

        public DlgOpenFileViewModel()
        {
            this.AvailableFileNames = new ObservableCollection<string>();
            this.ArrayNames = new ObservableCollection<string>();
        }

        public DlgOpenFileViewModel(string dataFilePath, string configFilePath)
        {
            this._pathToDataFiles = dataFilePath;
            this._pathToConfigFiles = configFilePath;
            this.AvailableFileNames = new ObservableCollection<string>();
            this.ArrayNames = new ObservableCollection<string>();
        }
    }
}
