/*
 * Loads the program's settings from three INI files when constructed and writes chosen groups of
 * them back on request. The constructor reads the special-application file beside the executable
 * first, because the edition it yields decides ProgramName, which in turn locates the user and
 * common INI files. The common values are read last, since their reconciliation branches on that
 * edition. Window geometry is kept per instance in a section named GUI plus the instance index and
 * is loaded only through SetInstanceIndex. Each Save method sets its keys and then saves the whole
 * file.
 */
using GalteLio.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Branelor.DeviceTools;
using Branelor.Tools;

namespace ExperimenterMain
{
    /// <summary>
    /// Properties with a private setter get their values only from the INI files during
    /// construction; those with a public setter can be changed by callers, and some of them are
    /// written back by the Save methods.
    /// </summary>
    public class ApplicationSettings
    {
        //-- GUI -------------------------------------------------------------------------------
        //
        public bool RestoreMainWindow
        {
            // Read from the shared GUI section with default true; since it has no public setter,
            // SaveGuiToIni writes back exactly the value that was loaded.
            get;
            private set;
        }
        public bool RestoreDockingManager
        {
            get;
            private set;
        }
        public string GuiTheme
        {
            get;
            set;
        }
        public int WindowHeight
        {
            // Window geometry and state stay 0 until SetInstanceIndex loads them from the
            // per-instance section; from then on, missing keys fall back to the defaults in
            // GetUserIniInstance.
            get;
            set;
        }
        public int WindowWidth
        {
            get;
            set;
        }
        public int WindowTop
        {
            get;
            set;
        }
        public int WindowLeft
        {
            get;
            set;
        }
        public int WindowState
        {
            get;
            set;
        }

        //--- General -------------------------------------------------------------------------
        //
        public int MaxInstanceCount
        {
            // Read from the General section with default 8; nothing in this class writes it back.
            get;
            private set;
        }

        //--- Configs -------------------------------------------------------------------------
        //
        public string PathToRackFiles
        {
            // Each path is loaded from the Config section in the user file, with a default under
            // the user's Personal special folder; only six of these paths are written back by
            // SavePathsToIni, and PathToAnalyzerExportFiles is neither loaded nor saved here.
            get;
            set;
        }
        public string PathToRecorderDataFiles
        {
            get;
            set;
        }
        public string PathToReplayerDataFiles
        {
            get;
            set;
        }
        public string PathToAnalyzerExportFiles
        {
            get;
            set;
        }
        public string PathToUserConfigFiles
        {
            get;
            set;
        }
        public string PathToStimulusFiles
        {
            get;
            set;
        }
        public string PathToCustomLayoutFiles
        {
            get;
            set;
        }

        public bool LoadExpSetupsRecursive
        {
            get;
            set;
        }

        //--- Help ----------------------------------------------------------------------------
        //
        public string HelpFileName
        {
            get;
            set;
        }
        //
        //--- Recorder ------------------------------------------------------------------------
        //
        public int NumberOfSegmentsToAccumulate
        {
            // Read from the Recorder section with default 10 and never written back by this class.
            get;
            private set;
        }
        //
        //--- Diagram -------------------------------------------------------------------------
        //
        public int DiagramConnectorType
        {
            // Read as a plain int from the GUI section with default 2.
            get;
            private set;
        }
        public bool IsLineRoutingEnabled
        {
            get;
            private set;
        }
        public bool IsCustomLayoutEnabled
        {
            get;
            private set;
        }

        //--- Options -------------------------------------------------------------------------
        //
        public bool IgnoreMea2100_256_HeadstageType
        {
            get;
            private set;
        }

        //--- Multi Well Mode -------------------------------------------------------------
        //
        public bool IsW2100MultiWellMode
        {
            // Returns true regardless of any INI content; no key or setter stands behind it.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Stored in the common INI file rather than the user one; during loading its value also
        /// forces ScuStimulatorMode, see GetCommonIniValues.
        /// </summary>
        public bool IsMe2100MultiInstanceMode
        {
            get;
            set;
        }


        //--- Multi Instance Mode -------------------------------------------------------------
        //
        public bool IsScuStimulatorMultiInstanceMode
        {
            get
            {
                // ScuStimulatorMode is an int, so these checks compare it against int constants of
                // EnScuStimulatorMode; a stored value matching neither constant makes both checks
                // false.
                return ScuStimulatorMode == EnScuStimulatorMode.MultiInstance;
            }
        }

        public bool IsScuStimulatorFirstInstanceMode
        {
            get
            {
                return ScuStimulatorMode == EnScuStimulatorMode.FirstInstance;
            }
        }

        /// <summary>
        /// Read from the common INI and then adjusted against IsMe2100MultiInstanceMode by
        /// GetCommonIniValues; assigning it later skips that adjustment, and SaveCommonOptionsToIni
        /// stores whatever value it holds.
        /// </summary>
        public int ScuStimulatorMode
        {
            get;
            set;
        }

        public GeneralTools.EnEdition ExperimenterEdition
        {
            // Set only by GetSpecialIniValues, which must run before anything reads ProgramName.
            get; private set;
        }

        public string ProgramName
        {
            get
            {
                // Recomputed from ExperimenterEdition on every access, so it changes together with
                // the edition.
                return GeneralTools.GetExperimenterProductName(ExperimenterEdition);
            }
        }
        //--- Files -------------------------------------------------------------------------
        //
        private const string AppIniUserFileName = "Multi Channel Experimenter.ini";
        private const string AppIniCommonFileName = "Multi Channel Experimenter Global.ini";
        private const string AppIniSpecialApplication = "SpecialApplication.ini";
        /// <summary>
        /// Full path of the user INI file, kept so GetIniFilePath can return it.
        /// </summary>
        private string userIniFilePath;
        private readonly IniFileHandler userIniFileHandler;
        private readonly IniFileHandler commonIniFileHandler;
        private readonly IniFileHandler specialIniFileHandler;
        /// <summary>
        /// Stays 0 until SetInstanceIndex is called, so the section GUI0 is used by default.
        /// </summary>
        private int instanceIndex;


        //--- GUI params ----------------------------------------------------------------------
        //
        private const string GuiSection = "GUI";


        private string GuiSectionInstance
        {
            get
            {
                // Appends the index to the section name, e.g. instanceIndex 3 gives GUI3, so each
                // instance keeps its own window geometry while theme and restore flags stay in the
                // shared GUI section.
                return GuiSection + instanceIndex;
            }
        }

        public bool WarnForOldExperimentSetup
        {
            get;
            set;
        }
        public bool DemoEnabled
        {
            get;
            private set;
        }

        /// <summary>
        /// Only loaded from the user file with default false, and written back unchanged by
        /// SaveGuiToIni.
        /// </summary>
        public bool ExperimentalFeatures
        {
            get;
            private set;
        }

        public static string AssemblyDirectory
        {
            get
            {
                // Directory of the executing assembly's file; SpecialApplication.ini is looked up
                // below it rather than in a per-user folder.
                return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        public static string ConfigurationFilePath
        {
            get
            {
                // Resolves to the ConfigFiles subfolder of the assembly directory.
                return Path.Combine(AssemblyDirectory, configurationFileDirectory);
            }
        }

        static private string configurationFileDirectory = "ConfigFiles";

        //--- General params --------------------------------------------------------------
        //
        private const string GeneralSection = "General";
        //--- Config params ----------------------------------------------------------------
        //
        private const string ConfigSection = "Config";
        //--- Recorder params --------------------------------------------------------------
        //
        private const string RecorderSection = "Recorder";


        /// <summary>
        /// Holds the numbered video sync server host keys and the last host used.
        /// </summary>
        private const string RemoteSection = "Remote";
        //

        //--- Special application handling
        private const string SpecialSection = "SpecialApplication";
        public List<string> KnownVideoSyncServerHostnames
        {
            get;
            set;
        }
        public string LastVideoSyncServerHostname
        {
            get;
            set;
        }

        public string AnalyzerExportFileNameBase
        {
            get;
            set;
        }

        /// <summary>
        /// Read from the common INI with default 1000000000; SaveCommonOptionsToIni does not write
        /// it back.
        /// </summary>
        public ulong MinimalPagefileSize
        {
            get;
            set;
        }

        //
        //--- Public Methods ----------------------------------------------------------------
        public ApplicationSettings()
        {
            // The special file must be read first, because it yields ExperimenterEdition, and both
            // ConfigFileHelper instances below depend on it through ProgramName.
            string fileSpecialApp = Path.Combine(ConfigurationFilePath, AppIniSpecialApplication);
            specialIniFileHandler = new IniFileHandler(fileSpecialApp, false);

            GetSpecialIniValues();

            ConfigFileHelper configFileHelper = new ConfigFileHelper(AppIniUserFileName, ProgramName);
            // The user file name is requested twice: once to keep the path for GetIniFilePath and
            // once to open the handler.
            userIniFilePath = configFileHelper.GetUserAppDataIniFileName(true);
            userIniFileHandler = new IniFileHandler(configFileHelper.GetUserAppDataIniFileName(true), false);

            GetUserIniValues();

            // Common values come last because GetCommonIniValues branches on the edition read
            // above.
            ConfigFileHelper configCommonFileHelper = new ConfigFileHelper(AppIniCommonFileName, ProgramName);
            string commonIni = configCommonFileHelper.GetCommonAppDataIniFileName(true);
            commonIniFileHandler = new IniFileHandler(commonIni, false);

            GetCommonIniValues();

            // Fixed in code rather than read from any INI file, and not saved.
            AnalyzerExportFileNameBase = "BranelorAnalyzerRecording";

        }
        //------------------------------------------------------------
        public String GetIniFilePath()
        {
            return userIniFilePath;
        }

        //------------------------------------------------------------
        public void SetInstanceIndex(int index)
        {
            // The index must be stored before GetUserIniInstance runs, since that method reads
            // from the section GuiSectionInstance builds from it; calling again with another index
            // reloads geometry from that instance's section.
            instanceIndex = index;
            GetUserIniInstance();
        }
        //------------------------------------------------------------
        public void SaveGuiToIni()
        {
            // Shared flags go to the GUI section and geometry to the per-instance section; the
            // private-set flags are written back as they were loaded, so the file keeps them.
            userIniFileHandler[GuiSection].SetBool("RestoreMainWindow", RestoreMainWindow);
            userIniFileHandler[GuiSection].SetBool("RestoreDockingManager", RestoreDockingManager);
            userIniFileHandler[GuiSectionInstance].SetInt("WindowHeight", WindowHeight);
            userIniFileHandler[GuiSectionInstance].SetInt("WindowWidth", WindowWidth);
            userIniFileHandler[GuiSectionInstance].SetInt("WindowTop", WindowTop);
            userIniFileHandler[GuiSectionInstance].SetInt("WindowLeft", WindowLeft);
            userIniFileHandler[GuiSectionInstance].SetInt("WindowState", WindowState);
            userIniFileHandler[GuiSection].SetString("GuiTheme", GuiTheme);
            userIniFileHandler[GuiSection].SetBool("WarnForOldExperimentSetup", WarnForOldExperimentSetup);
            userIniFileHandler[GuiSection].SetBool("ExperimentalFeatures", ExperimentalFeatures);

            // Nothing reaches disk until Save; every Save method in this class ends with this
            // call.
            userIniFileHandler.Save();
        }
        //------------------------------------------------------------
        public void SavePathsToIni()
        {
            // Only these six Config keys are written; the other Config keys read at load time keep
            // whatever the file already holds.
            userIniFileHandler[ConfigSection].SetString("PathToRackFiles", PathToRackFiles);
            userIniFileHandler[ConfigSection].SetString("PathToRecorderDataFiles", PathToRecorderDataFiles);
            userIniFileHandler[ConfigSection].SetString("PathToReplayerDataFiles", PathToReplayerDataFiles);
            userIniFileHandler[ConfigSection].SetString("PathToUserConfigFiles", PathToUserConfigFiles);
            userIniFileHandler[ConfigSection].SetString("PathToStimulusFiles", PathToStimulusFiles);
            userIniFileHandler[ConfigSection].SetString("PathToCustomLayoutFiles", PathToCustomLayoutFiles);

            userIniFileHandler.Save();
        }
        //------------------------------------------------------------
        public bool IsUsbMeLinearLayout(DeviceID deviceID)
        {
            String deviceSection = GetUsbMeDeviceSection(deviceID);
            // A missing section and a missing LinearLayout key both give true, so a device with no
            // saved entry is treated as linear.
            if (userIniFileHandler.HasSection(deviceSection))
            {
                return userIniFileHandler[deviceSection].GetBool("LinearLayout", true);
            }
            else
            {
                return true;
            }
        }
        //------------------------------------------------------------
        public void SetUsbMeLinearLayout(DeviceID deviceID, bool isLinearlayout)
        {
            String deviceSection = GetUsbMeDeviceSection(deviceID);
            // Writes under the section built from vendor, product and serial number and saves at
            // once, so each device keeps its own layout choice.
            userIniFileHandler[deviceSection].SetBool("LinearLayout", isLinearlayout);

            userIniFileHandler.Save();
        }

        public void SaveKnownVideoHostsToIni()
        {
            // Host i is written as key VideoSyncServerHostName_i, the same numbering that
            // GetUserIniValues reads back from index 0 upward.
            for (int i = 0; i < KnownVideoSyncServerHostnames.Count; ++i)
            {
                userIniFileHandler[RemoteSection].SetString("VideoSyncServerHostName_" + i, KnownVideoSyncServerHostnames[i]);
            }
            // A null last host is stored as Localhost, which matches the load default.
            userIniFileHandler[RemoteSection].SetString("LastVideoSyncServerHostName", LastVideoSyncServerHostname ?? "Localhost");

            userIniFileHandler.Save();
        }

        public void SaveCommonOptionsToIni()
        {
            // Both values are stored as they are now; the rule pairing them is applied again only
            // when GetCommonIniValues next loads them.
            commonIniFileHandler[ConfigSection].SetInt("ScuStimulatorMode", ScuStimulatorMode);
            commonIniFileHandler[ConfigSection].SetBool("IsMe2100MultiInstanceMode", IsMe2100MultiInstanceMode);

            commonIniFileHandler.Save();
        }

        //
        //
        //--- Private Methods -----------------------------------------------------------------
        //
        private String GetUsbMeDeviceSection(DeviceID deviceID)
        {
            // Vendor and product IDs are formatted as uppercase hex and the serial number as is,
            // e.g. vendor 0x1A2B, product 0x10 and serial ABC give the section 1A2B_10_ABC.
            String deviceSection = String.Format("{0:X}_{1:X}_{2}", deviceID.VendorID, deviceID.ProductID, deviceID.SerialNumber);
            return deviceSection;
        }

        //------------------------------------------------------------
        private void GetUserIniInstance()
        {
            // Restore window position
            WindowState = userIniFileHandler[GuiSectionInstance].GetInt("WindowState", 0);
            // When the instance section lacks a key, the defaults are a 900 by 600 window at 0,0
            // with state 0.
            WindowHeight = userIniFileHandler[GuiSectionInstance].GetInt("WindowHeight", 600);
            WindowWidth = userIniFileHandler[GuiSectionInstance].GetInt("WindowWidth", 900);
            WindowTop = userIniFileHandler[GuiSectionInstance].GetInt("WindowTop", 0);
            WindowLeft = userIniFileHandler[GuiSectionInstance].GetInt("WindowLeft", 0);
        }
        //------------------------------------------------------------
        private void GetSpecialIniValues()
        {
            // Enum.Parse throws when the Application value names no EnEdition member (the match is
            // case-sensitive), which aborts the constructor; a missing key falls back to the
            // Experimenter edition.
            ExperimenterEdition = (GeneralTools.EnEdition)Enum.Parse(typeof(GeneralTools.EnEdition), specialIniFileHandler[SpecialSection].GetString("Application", GeneralTools.EnEdition.Experimenter.ToString()));
            DemoEnabled = specialIniFileHandler[SpecialSection].GetBoolean("EnableDemoMode", false);
        }
        private void GetUserIniValues()
        {
            // Each value falls back to the given default when its key is absent from the user
            // file; sections are mixed, e.g. IsCustomLayoutEnabled comes from Config while the
            // other diagram settings come from GUI.
            RestoreMainWindow = userIniFileHandler[GuiSection].GetBool("RestoreMainWindow", true);
            RestoreDockingManager = userIniFileHandler[GuiSection].GetBool("RestoreDockingManager", true);
            WarnForOldExperimentSetup = userIniFileHandler[GuiSection].GetBool("WarnForOldExperimentSetup", true);
            ExperimentalFeatures = userIniFileHandler[GuiSection].GetBool("ExperimentalFeatures", false);
            GuiTheme = userIniFileHandler[GuiSection].GetString("GuiTheme", "Standard");
            MaxInstanceCount = userIniFileHandler[GeneralSection].GetInt("MaxInstanceCount", 8);

            HelpFileName = userIniFileHandler[GeneralSection].GetValue<string>("HelpFileName", "Default.htm");

            NumberOfSegmentsToAccumulate = userIniFileHandler[RecorderSection].GetInt("NumberOfSegmentsToAccumulate", 10);

            DiagramConnectorType = userIniFileHandler[GuiSection].GetInt("DiagramConnectorType", 2);
            IsLineRoutingEnabled = userIniFileHandler[GuiSection].GetBool("IsLineRoutingEnabled", false);
            IsCustomLayoutEnabled = userIniFileHandler[ConfigSection].GetBool("IsCustomLayoutEnabled", true);

            IgnoreMea2100_256_HeadstageType = userIniFileHandler[ConfigSection].GetBool("IgnoreMea2100_256_HeadstageType", false);

            // Every path default is a folder under the user's Personal special folder built from
            // ProgramName, except custom layouts, which pass CustomLayouts in place of
            // ProgramName.
            PathToRackFiles = userIniFileHandler[ConfigSection].GetValue<string>("PathToRackFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            PathToRecorderDataFiles = userIniFileHandler[ConfigSection].GetValue<string>("PathToRecorderDataFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            PathToReplayerDataFiles = userIniFileHandler[ConfigSection].GetValue<string>("PathToReplayerDataFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            PathToUserConfigFiles = userIniFileHandler[ConfigSection].GetValue<string>("PathToUserConfigFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            PathToStimulusFiles = userIniFileHandler[ConfigSection].GetValue<string>("PathToStimulusFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            PathToCustomLayoutFiles = userIniFileHandler[ConfigSection].GetValue<string>("PathToCustomLayoutFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, "CustomLayouts"));

            LoadExpSetupsRecursive = userIniFileHandler[ConfigSection].GetBool("LoadExpSetupsRecursive", true);

            // The host list is rebuilt from scratch on each load.
            KnownVideoSyncServerHostnames = new List<string>();
            // Reads consecutive keys from index 0 and stops at the first missing index, so keys
            // _0, _1 and _3 load only the first two; empty values are skipped without ending the
            // loop.
            for (int i = 0; userIniFileHandler[RemoteSection].HasKey("VideoSyncServerHostName_" + i); ++i)
            {
                string hostName = userIniFileHandler[RemoteSection].GetString("VideoSyncServerHostName_" + i, null);
                if (!string.IsNullOrEmpty(hostName))
                {
                    KnownVideoSyncServerHostnames.Add(hostName);
                }
            }
            LastVideoSyncServerHostname = userIniFileHandler[RemoteSection].GetString("LastVideoSyncServerHostName", "Localhost");
        }
        private void GetCommonIniValues()
        {
            IsMe2100MultiInstanceMode = commonIniFileHandler[ConfigSection].GetBoolean("IsMe2100MultiInstanceMode", false);

            // Every edition, listed or not, runs the same branch, because Experimenter shares its
            // body with default.
            switch (ExperimenterEdition)
            {
                case GeneralTools.EnEdition.Experimenter:
                default:
                    // A missing key defaults to SingleInstance; the checks below then bring the
                    // stimulator mode in line with IsMe2100MultiInstanceMode.
                    ScuStimulatorMode = commonIniFileHandler[ConfigSection].GetInt("ScuStimulatorMode", EnScuStimulatorMode.SingleInstance);

                    if (IsMe2100MultiInstanceMode)
                    {
                        // Multiinstance without setting is not allowed. One instance must be set to multi instance.
                        //
                        if (ScuStimulatorMode == EnScuStimulatorMode.SingleInstance)
                        {
                            // Example: with multi-instance on, a stored SingleInstance becomes
                            // MultiInstance, while a stored FirstInstance is kept.
                            ScuStimulatorMode = EnScuStimulatorMode.MultiInstance;
                        }
                    }
                    else
                    {
                        // The multi instance mode must be disabled, too.
                        // 
                        if (ScuStimulatorMode == EnScuStimulatorMode.MultiInstance)
                        {
                            // Example: with multi-instance off, a stored MultiInstance becomes
                            // SingleInstance, while FirstInstance again stays unchanged.
                            ScuStimulatorMode = EnScuStimulatorMode.SingleInstance;
                        }
                    }
                    break;
            }

            // Read from the common file, with the fixed default used when the key is absent.
            MinimalPagefileSize = commonIniFileHandler[ConfigSection].GetULong("MinimalPagefileSize", 1000000000);
        }
    }
}
