/*
 * View model behind the options window: it holds the data-folder paths, the recorder's
 * free-disk-space text and the theme choice, and it exposes commands that change or open those
 * folders and apply a theme. Every path setter passes its value through MakePathExistent, so
 * assigning a path may create a directory on disk or replace it with a fallback folder. Changing a
 * path opens a folder browser owned by the dialog window, and a type string that two switch
 * statements map to the matching property selects which path. Theme application goes through two
 * delegates the owner must assign, and without either of them the apply command stays disabled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using BranelorWpfFolderBrowser;
using WpfTools.MVVM;

namespace ExperimenterMain.OptionsDialog
{
    public class DlgOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Owner window for the folder browser; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private readonly System.Windows.Window optionsDialogWindow;
        private string pathToReplayerDataFiles;
        private string pathToRackFiles;
        private string pathToStimulusFiles;
        private string pathToRecorderDataFiles;
        private string availableRecorderDiskSpace;
        private string pathToCustomLayoutFiles;
        /// <summary>
        /// Current theme choice; SelectedTheme and CurrentThemeUri both read it, and it stays null
        /// after the settings constructor until SelectedTheme is assigned.
        /// </summary>
        private ThemeInfo selectedTheme;
        private bool isCustomLayoutEnabled;

        /// <summary>
        /// Assigned by SetupCommands in both constructors, each pairing an Execute handler with a
        /// CanExecute handler.
        /// </summary>
        public System.Windows.Input.ICommand CmdChangeRecorderPath { get; set; }
        public System.Windows.Input.ICommand CmdChangeReplayerPath { get; set; }
        public System.Windows.Input.ICommand CmdChangeRackPath { get; set; }
        public System.Windows.Input.ICommand CmdChangeStimulatorPath { get; set; }
        public System.Windows.Input.ICommand CmdChangeCustomLayoutPath { get; set; }
        public System.Windows.Input.ICommand CmdApplySelectedTheme { get; set; }
        public System.Windows.Input.ICommand CmdOpenInExplorerRecorderPath { get; set; }
        public System.Windows.Input.ICommand CmdOpenInExplorerRackPath { get; set; }
        public System.Windows.Input.ICommand CmdOpenInExplorerStimulatorPath { get; set; }
        public System.Windows.Input.ICommand CmdOpenInExplorerCustomLayoutPath { get; set; }

        /// <summary>
        /// Hooks supplied by the owner: one applies a theme, the other reports whether a theme
        /// differs from the one in use. OnApplySelectedThemeCanExecute reads both.
        /// </summary>
        public System.Action<Theme> ApplyThemeAction { get; set; }
        public System.Func<Theme, bool> IsSelectedThemeDifferentFromCurrent { get; set; }

        /// <summary>
        /// Plain properties with no change notification; the settings constructor leaves both
        /// false.
        /// </summary>
        public bool IsThemeSelectionEnabled { get; set; }
        public bool IsReplayerPathEnabled { get; set; }

        /// <summary>
        /// Taken from the settings in one constructor and empty in the other.
        /// </summary>
        public string IniFilePath { get; }

        /// <summary>
        /// Display text such as "5 GB free", produced by CalcRecorderDiskSpace.
        /// </summary>
        public string AvailableRecorderDiskSpace
        {
            get => availableRecorderDiskSpace;
            set
            {
                availableRecorderDiskSpace = value;
                OnChanged("AvailableRecorderDiskSpace");
            }
        }

        /// <summary>
        /// Like every path setter, this stores the result of MakePathExistent rather than the raw
        /// value, so the bound value can differ from what was assigned.
        /// </summary>
        public string PathToRackFiles
        {
            get => pathToRackFiles;
            set
            {
                pathToRackFiles = MakePathExistent(value);
                OnChanged("PathToRackFiles");
            }
        }

        /// <summary>
        /// Directory.Exists is false for null, empty or malformed paths, so those values go through
        /// TryToCreateDirectory.
        /// </summary>
        private string MakePathExistent(string path)
        {
            return Directory.Exists(path) ? path :
                TryToCreateDirectory(path);
        }

        /// <summary>
        /// Tries to create the folder and returns the same path on success; creating a folder that
        /// already exists does not fail.
        /// </summary>
        private string TryToCreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return path;
            }
            catch (System.Exception)
            {
                // On any failure, including the ArgumentException raised for an empty path, this
                // returns a folder from ConfigFileHelper built from the Personal special folder
                // and the executing assembly's name. That folder is neither checked nor created
                // here.
                return
                    ConfigFileHelper.GetSpecialFolderCompanyProductPath(
                        System.Environment.SpecialFolder.Personal,
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
            }
        }

        public string PathToRecorderDataFiles
        {
            get => pathToRecorderDataFiles;
            set
            {
                pathToRecorderDataFiles = MakePathExistent(value);
                OnChanged("PathToRecorderDataFiles");
            }
        }

        public string PathToReplayerDataFiles
        {
            get => pathToReplayerDataFiles;
            set
            {
                pathToReplayerDataFiles = MakePathExistent(value);
                OnChanged("PathToReplayerDataFiles");
            }
        }

        public string PathToStimulusFiles
        {
            get => pathToStimulusFiles;
            set
            {
                pathToStimulusFiles = MakePathExistent(value);
                OnChanged("PathToStimulusFiles");
            }
        }

        public string PathToCustomLayoutFiles
        {
            get => pathToCustomLayoutFiles;
            set
            {
                pathToCustomLayoutFiles = MakePathExistent(value);
                OnChanged("PathToCustomLayoutFiles");
            }
        }

        /// <summary>
        /// Fixed list built in each constructor, with RedLight listed before Standard.
        /// </summary>
        public List<ThemeInfo> AvailableThemes { get; }

        public ThemeInfo SelectedTheme
        {
            get => selectedTheme;
            set
            {
                // Compares only the Theme values, so assigning an entry with the same Theme as the
                // current one raises no notifications. Value is dereferenced, so it must not be
                // null.
                if (selectedTheme?.Theme != value.Theme)
                {
                    selectedTheme = value;
                    OnChanged("SelectedTheme");
                    // CurrentThemeUri is derived from selectedTheme, so it needs its own
                    // notification to refresh.
                    OnChanged("CurrentThemeUri");
                }
            }
        }

        /// <summary>
        /// Maps the selection to a theme resource file name; it returns an empty string when
        /// nothing is selected or the theme is not listed.
        /// </summary>
        public string CurrentThemeUri
        {
            get
            {
                switch (selectedTheme?.Theme)
                {
                    case Theme.Standard:
                        return "StandardTheme.xaml";
                    case Theme.RedLight:
                        return "RedLightTheme.xaml";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Snapshot of the settings flag taken at construction; it is false with the parameterless
        /// constructor.
        /// </summary>
        public bool IsCustomLayout => isCustomLayoutEnabled;

        /// <summary>
        /// Pairs a Theme value with its display label, which is computed once in the constructor.
        /// </summary>
        public class ThemeInfo
        {
            public ThemeInfo(Theme theme)
            {
                Theme = theme;
                ThemeString = GetLightProfileString(theme);
            }

            public Theme Theme { get; }
            public string ThemeString { get; }
        }

        /// <summary>
        /// Any Theme other than RedLight gets the label "Standard".
        /// </summary>
        private static string GetLightProfileString(Theme theme)
        {
            switch (theme)
            {
                case Theme.Standard:
                    return "Standard";
                case Theme.RedLight:
                    return "Red Light";
                default:
                    return "Standard";
            }
        }

        /// <summary>
        /// No settings or window are given, so the paths stay null and IniFilePath is empty, while
        /// the theme starts as Standard with selection enabled.
        /// </summary>
        public DlgOptionsViewModel()
        {
            SetupCommands();
            IsThemeSelectionEnabled = true;
            selectedTheme = new ThemeInfo(Theme.Standard);
            IniFilePath = string.Empty;
            AvailableThemes = new List<ThemeInfo>
            {
                new ThemeInfo(Theme.RedLight),
                new ThemeInfo(Theme.Standard)
            };
        }

        /// <summary>
        /// Because each path setter may create a directory or substitute the fallback, building
        /// this model can touch the file system.
        /// </summary>
        public DlgOptionsViewModel(ApplicationSettings appSettings,
            System.Windows.Window optionsDialogWindow)
        {
            PathToRackFiles = appSettings.PathToRackFiles;
            PathToRecorderDataFiles = appSettings.PathToRecorderDataFiles;
            PathToReplayerDataFiles = appSettings.PathToReplayerDataFiles;
            PathToStimulusFiles = appSettings.PathToStimulusFiles;
            PathToCustomLayoutFiles = appSettings.PathToCustomLayoutFiles;
            // This must follow the recorder path assignment, because CalcRecorderDiskSpace reads
            // the pathToRecorderDataFiles field.
            AvailableRecorderDiskSpace = CalcRecorderDiskSpace();
            // Only read later, as the owner passed to the folder browser's ShowDialog.
            this.optionsDialogWindow = optionsDialogWindow;
            SetupCommands();

            IniFilePath = appSettings.GetIniFilePath();
            isCustomLayoutEnabled = appSettings.IsCustomLayoutEnabled;
            AvailableThemes = new List<ThemeInfo>
            {
                new ThemeInfo(Theme.RedLight),
                new ThemeInfo(Theme.Standard)
            };
        }

        private void SetupCommands()
        {
            CmdChangeRecorderPath = new ActionCommand(OnChangeRecorderPathExecute, OnChangeRecorderPathCanExecute);
            CmdChangeReplayerPath = new ActionCommand(OnChangeReplayerPathExecute, OnChangeReplayerPathCanExecute);
            CmdChangeRackPath = new ActionCommand(OnChangeRackPathExecute, OnChangeRackPathCanExecute);
            CmdChangeStimulatorPath = new ActionCommand(OnChangeStimulatePathExecute, OnChangeStimulatorPathCanExecute);
            CmdChangeCustomLayoutPath = new ActionCommand(OnChangeCustomLayoutPathExecute, OnChangeCustomLayoutPathCanExecute);
            CmdApplySelectedTheme = new ActionCommand(OnApplySelectedThemeExecute, OnApplySelectedThemeCanExecute);
            CmdOpenInExplorerRecorderPath = new ActionCommand(OnOpenInExplorerRecorderPathExecute, OnOpenInExplorerRecorderPathCanExecute);
            CmdOpenInExplorerRackPath = new ActionCommand(OnOpenInExplorerRackPathExecute, OnOpenInExplorerRackPathCanExecute);
            CmdOpenInExplorerStimulatorPath = new ActionCommand(OnOpenInExplorerStimulatorPathExecute, OnOpenInExplorerStimulatorPathCanExecute);
            CmdOpenInExplorerCustomLayoutPath = new ActionCommand(OnOpenInExplorerCustomLayoutPathExecute, OnOpenInExplorerCustomLayoutPathCanExecute);
        }

        private bool OnOpenInExplorerCustomLayoutPathCanExecute(object e)
        {
            return true;
        }

        /// <summary>
        /// Opens Explorer with the custom-layout folder as the /root argument.
        /// </summary>
        private void OnOpenInExplorerCustomLayoutPathExecute(object e)
        {
            try
            {
                // Only InvalidOperationException and FileNotFoundException are swallowed here;
                // other exceptions from Process.Start propagate.
                Process.Start("explorer.exe", "/root," + PathToCustomLayoutFiles);
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }

        private bool OnChangeCustomLayoutPathCanExecute(object e)
        {
            return true;
        }

        private void OnChangeCustomLayoutPathExecute(object e)
        {
            ExecuteChangePathFromParameter(dataPathTypeParameter: "CustomLayout");
        }

        /// <summary>
        /// Both delegates are needed: the &amp;&amp; short-circuits on a missing action, and a
        /// missing comparison delegate yields null, which becomes false.
        /// </summary>
        private bool OnApplySelectedThemeCanExecute(object e)
        {
            return ApplyThemeAction != null && (IsSelectedThemeDifferentFromCurrent?.Invoke(SelectedTheme.Theme) ?? false);
        }

        /// <summary>
        /// Passes the selected Theme to the owner's delegate; this model does not load the theme
        /// itself.
        /// </summary>
        private void OnApplySelectedThemeExecute(object e)
        {
            if (ApplyThemeAction != null)
            {
                ApplyThemeAction(SelectedTheme.Theme);
            }
            else
            {
                // With no action assigned, the request is only traced and nothing changes.
                Trace.TraceInformation("OnApplySelectedThemeExecute with ApplyThemeAction == null");
            }
        }

        private bool OnOpenInExplorerRackPathCanExecute(object e)
        {
            return true;
        }
        /// <summary>
        /// Same Explorer pattern as the custom-layout handler, for the rack folder.
        /// </summary>
        private void OnOpenInExplorerRackPathExecute(object e)
        {
            try
            {
                Process.Start("explorer.exe", "/root," + PathToRackFiles);
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }

        private bool OnOpenInExplorerStimulatorPathCanExecute(object e)
        {
            return true;
        }

        /// <summary>
        /// Same Explorer pattern, applied to the stimulus folder.
        /// </summary>
        private void OnOpenInExplorerStimulatorPathExecute(object e)
        {
            try
            {
                Process.Start("explorer.exe", "/root," + PathToStimulusFiles);
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }

        private bool OnOpenInExplorerRecorderPathCanExecute(object e)
        {
            return true;
        }

        /// <summary>
        /// Same Explorer pattern, applied to the recorder folder.
        /// </summary>
        private void OnOpenInExplorerRecorderPathExecute(object e)
        {
            try
            {
                Process.Start("explorer.exe", "/root," + PathToRecorderDataFiles);
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }

        private bool OnChangeRackPathCanExecute(object e)
        {
            return true;
        }

        private void OnChangeRackPathExecute(object e)
        {
            ExecuteChangePathFromParameter(dataPathTypeParameter: "Rack");
        }

        private bool OnChangeStimulatorPathCanExecute(object e)
        {
            return true;
        }

        private void OnChangeStimulatePathExecute(object e)
        {
            ExecuteChangePathFromParameter(dataPathTypeParameter: "Stimulator");
        }

        private bool OnChangeReplayerPathCanExecute(object e)
        {
            return true;
        }

        private void OnChangeReplayerPathExecute(object e)
        {
            ExecuteChangePathFromParameter(dataPathTypeParameter: "Replayer");
        }

        private bool OnChangeRecorderPathCanExecute(object e)
        {
            return true;
        }

        private void OnChangeRecorderPathExecute(object e)
        {
            ExecuteChangePathFromParameter(dataPathTypeParameter: "Recorder");
        }

        /// <summary>
        /// The type key drives three steps: choosing the starting folder, building the title, and
        /// writing the chosen folder back to the matching property.
        /// </summary>
        private void ExecuteChangePathFromParameter(string dataPathTypeParameter)
        {
            var folderChooser = new WPFFolderBrowserDialog();
            SetFolderBrowserInitialDirectory(dataPathTypeParameter, folderChooser);
            // For "Rack" the title reads "Choose Rack Data File Directory".
            folderChooser.Title = "Choose " + dataPathTypeParameter + " Data File Directory";
            // ShowDialog returns bool?, and only an explicit true applies the selection, so
            // cancelling leaves the path unchanged.
            if (folderChooser.ShowDialog(optionsDialogWindow) == true)
            {
                SetPathsFolderChosen(dataPathTypeParameter, folderChooser);
            }
        }

        /// <summary>
        /// Keys must match those in SetFolderBrowserInitialDirectory and the change handlers; an
        /// unrecognised key matches no case and changes nothing.
        /// </summary>
        private void SetPathsFolderChosen(string dataPathTypeParameter, WPFFolderBrowserDialog folderChooser)
        {
            switch (dataPathTypeParameter)
            {
                case "Recorder":
                    PathToRecorderDataFiles = folderChooser.FileName;
                    // Recomputed after the setter, which may have replaced the chosen folder with
                    // the fallback, so the figure reflects the stored path.
                    AvailableRecorderDiskSpace = CalcRecorderDiskSpace();
                    break;
                case "Replayer":
                    PathToReplayerDataFiles = folderChooser.FileName;
                    break;
                case "Stimulator":
                    PathToStimulusFiles = folderChooser.FileName;
                    break;
                case "Rack":
                    PathToRackFiles = folderChooser.FileName;
                    break;
                case "CustomLayout":
                    PathToCustomLayoutFiles = folderChooser.FileName;
                    break;
            }
        }

        /// <summary>
        /// An unknown key leaves InitialDirectory at the browser's default.
        /// </summary>
        private void SetFolderBrowserInitialDirectory(string dataPathTypeParameter, WPFFolderBrowserDialog folderChooser)
        {
            switch (dataPathTypeParameter)
            {
                case "Recorder":
                    folderChooser.InitialDirectory = PathToRecorderDataFiles;
                    break;
                case "Replayer":
                    folderChooser.InitialDirectory = PathToReplayerDataFiles;
                    break;
                case "Rack":
                    folderChooser.InitialDirectory = PathToRackFiles;
                    break;
                case "Stimulator":
                    folderChooser.InitialDirectory = PathToStimulusFiles;
                    break;
                case "CustomLayout":
                    folderChooser.InitialDirectory = PathToCustomLayoutFiles;
                    break;
            }
        }

        /// <summary>
        /// Reads the backing field rather than the setting, so the text follows whatever the setter
        /// stored.
        /// </summary>
        private string CalcRecorderDiskSpace()
        {
            return $"{CalcDiskSpaceAvailable(pathToRecorderDataFiles)} GB free";
        }

        /// <summary>
        /// Asks DiskFreeSpace.GetDiskFreeSpaceEx for the free bytes available at the given folder;
        /// the -1 initialisers only exist to satisfy the out parameters.
        /// </summary>
        private long CalcDiskSpaceAvailable(string direction)
        {
            long freeBytesAvailable = -1;
            var totalNumberOfBytes = -1L;
            var totalNumberOfFreeBytes = -1L;
            DiskFreeSpace.GetDiskFreeSpaceEx(direction, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
            // Integer division truncates to whole binary gigabytes: 5,500,000,000 bytes becomes
            // 5,371,093, then 5,245, then 5, giving "5 GB free".
            return freeBytesAvailable / 1024 / 1024 / 1024;
        }
    }
}
