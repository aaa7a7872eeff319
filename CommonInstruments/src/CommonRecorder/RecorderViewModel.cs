/*
 * Exposes a recorder's file-naming, trigger and state options to a WPF view. Most properties read
 * and write straight through to a RecorderSettings object, which is either the recorder's own
 * settings or a fresh one. Setters raise change notifications for every property that depends on
 * them. Changing Prefix or Suffix rebuilds the actual file name and clears
 * AppendNumberSuffixOnFirstFile when numbering is chosen. With the recorder constructor, the
 * trigger event is not subscribed and TriggerSetupViewModel stays null until
 * InitializeTriggerSetup is called.
 */
using CommonInstruments.CommonRecorder.StreamInfoControl;
using GalteLio.Persistance;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.Tools;
using NorneMex.Core;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using WpfTools.MVVM;

namespace CommonInstruments.CommonRecorder
{
    public class RecorderViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when the parameterless constructor is used, which is why HandleTriggerConfigChange
        /// calls it with ?.
        /// </summary>
        readonly RecorderBase recorder;

        private bool isTriggerSelectionAllowed = true;
        /// <summary>
        /// Every settings-backed setter writes here directly, so with the recorder constructor the
        /// recorder sees changes at once.
        /// </summary>
        private readonly RecorderSettings settings;
        /// <summary>
        /// Only one of three conditions combined in the IsStartStopTriggerEnabled getter.
        /// </summary>
        private bool isStartStopTriggerEnabled = true;
        private string userDefinedInstrumentName;
        private bool isMultiwell;
        private bool isDataAcquisitionRunning;
        private bool isRecorderEnabled;
        private bool isTestMode;

        public StreamInfoCtrlViewModel StreamInfoCtrlViewModel { get; private set; }
        public RecorderTriggerSetupViewModel TriggerSetupViewModel { get; set; }

        public string UserDefinedInstrumentName
        {
            // Only null falls back to "Recorder"; an empty string is returned as is.
            get => userDefinedInstrumentName ?? "Recorder";

            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
            }
        }

        /// <summary>
        /// true iff Recorder run in test mode
        /// </summary>
        public bool IsTestMode
        {
            get => isTestMode;

            set
            {
                isTestMode = value;
                OnChanged("IsTestMode");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; both the parameterless constructor and
        /// InitializeTriggerSetup set it to true.
        /// </summary>
        public bool StartStopTriggerConfigVisible { get; set; }

        public string PathToDataFiles
        {
            get => settings.PathToDataFiles;
            set
            {
                settings.PathToDataFiles = value;
                OnChanged("PathToDataFiles");
            }
        }

        /// <summary>
        /// Computed on every read and shortened to 60 characters; the PathToDataFiles setter does
        /// not notify it, only PathToDataFilesChanged does.
        /// </summary>
        public string ShortenedPathToDataFiles => StringTools.ShortenPathname(settings.PathToDataFiles, 60);

        public EnFilenamePrefixSuffix Prefix
        {
            get => settings.Prefix;

            set
            {
                settings.Prefix = value;
                // The file name is rebuilt before the flag is adjusted, so ActualDataFile already
                // reflects the new prefix when the view is notified.
                settings.CreateActualFileName();
                adjustAppendNumberSuffixOnFirstFile();
                OnChanged("ActualDataFile");

                // update IsChecked of AppendNumberSuffix checkbox
                OnChanged("IsAppendCheckboxEnabled");
            }
        }

        public EnFilenamePrefixSuffix Suffix
        {
            get => settings.Suffix;

            set
            {
                settings.Suffix = value;
                settings.CreateActualFileName();
                adjustAppendNumberSuffixOnFirstFile();
                OnChanged("ActualDataFile");

                // update IsChecked of AppendNumberSuffix checkbox
                OnChanged("IsAppendCheckboxEnabled");
            }
        }

        /// <summary>
        /// Clears the flag only when prefix or suffix is AppendNumber and the flag is set, and
        /// notifies only on that change. For example, if Suffix becomes AppendNumber while the flag
        /// is true, the flag becomes false and IsAppendCheckboxEnabled turns false.
        /// </summary>
        private void adjustAppendNumberSuffixOnFirstFile()
        {
            if (Suffix == EnFilenamePrefixSuffix.AppendNumber || Prefix == EnFilenamePrefixSuffix.AppendNumber)
            {
                if (settings.AppendNumberSuffixOnFirstFile)
                {
                    settings.AppendNumberSuffixOnFirstFile = false;
                    OnChanged("AppendNumberSuffixOnFirstFile");
                }
            }
        }

        public bool AppendNumberSuffixOnFirstFile
        {
            get => settings.AppendNumberSuffixOnFirstFile;
            // Has no change notification, unlike most other setters.
            set => settings.AppendNumberSuffixOnFirstFile = value;
        }

        /// <summary>
        /// Is false whenever either side is AppendNumber, matching the case in which
        /// adjustAppendNumberSuffixOnFirstFile forces the flag to false.
        /// </summary>
        public bool IsAppendCheckboxEnabled => settings.Suffix != EnFilenamePrefixSuffix.AppendNumber && settings.Prefix != EnFilenamePrefixSuffix.AppendNumber;

        public string BaseFileName
        {
            get => settings.BaseFileName;

            set
            {
                // Rejects null or empty input before the settings are touched, so the previous
                // name and file name are kept.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ApplicationException("File name must not be empty");
                }

                settings.BaseFileName = value;
                settings.CreateActualFileName();
                OnChanged("ActualDataFile");
                OnChanged("BaseFileName");
            }
        }

        public bool SubtractFirstTimeStamp
        {
            get => settings.SubtractFirstTimeStamp;

            set
            {
                settings.SubtractFirstTimeStamp = value;
                OnChanged("SubtractFirstTimeStamp");
            }
        }

        public string Description
        {
            get => settings.FileDescription;
            // Like AllInOneFile, this setter raises no notification.
            set
            {
                settings.FileDescription = value;
            }
        }

        public string ActualDataFile => settings.ActualFileName;

        public bool AllInOneFile
        {
            get => settings.AllInOneFile;
            set
            {
                settings.AllInOneFile = value;
            }
        }

        public bool IsTriggerSelectionAllowed
        {
            get => isTriggerSelectionAllowed;
            set
            {
                isTriggerSelectionAllowed = value;

                // update StartStopRadioButtons' IsEnabled states
                OnChanged("IsStartStopTriggerEnabled");
            }
        }

        /// <summary>
        /// Both IsDataAcquisitionRunning and IsRecorderEnabled notify this combined value when they
        /// change.
        /// </summary>
        public bool IsDataAcquisitionRunningAndRecorderEnabled => IsDataAcquisitionRunning && IsRecorderEnabled;

        public bool IsMultiwell
        {
            get => isMultiwell;

            set
            {
                isMultiwell = value;
                OnChanged("IsMultiwell");
            }
        }

        public bool IsDataAcquisitionRunning
        {
            get => isDataAcquisitionRunning;

            set
            {
                isDataAcquisitionRunning = value;
                OnChanged("IsDataAcquisitionRunning");

                // update StartStopRadioButtons' IsEnabled states
                OnChanged("IsStartStopTriggerEnabled");
                OnChanged("IsDataAcquisitionRunningAndRecorderEnabled");
            }
        }

        public bool IsRecorderEnabled
        {
            get => isRecorderEnabled;

            set
            {
                isRecorderEnabled = value;
                OnChanged("IsRecorderEnabled");
                OnChanged("IsDataAcquisitionRunningAndRecorderEnabled");
            }
        }

        public bool IsStartStopTriggerEnabled
        {
            // For example, a stored flag of true with selection allowed but acquisition running
            // yields false. The value becomes true again once acquisition stops.
            get => isStartStopTriggerEnabled
                && IsTriggerSelectionAllowed
                && !isDataAcquisitionRunning ;
            set
            {
                isStartStopTriggerEnabled = value;
                OnChanged("IsStartStopTriggerEnabled");
            }
        }

        /// <summary>
        /// Viewmodel for recorder
        /// Only to be used for serialization
        /// </summary>
        public RecorderViewModel()
        {
            settings = new RecorderSettings();
            // Assigned through the property, so it raises IsMultiwell.
            IsMultiwell = true; // global
            StreamInfoCtrlViewModel = new StreamInfoCtrlViewModel();
            StreamInfoCtrlViewModel.EvtTriggerConfigChanged += HandleTriggerConfigChange;

            // Passes a null recorder, since none exists in this path.
            TriggerSetupViewModel = new RecorderTriggerSetupViewModel(new TriggerSetup(), null);
            StartStopTriggerConfigVisible = true;
        }

        /// <summary>
        /// Viewmodel for recorder
        /// </summary>

        public RecorderViewModel(RecorderBase recorder)
        {
            this.recorder = recorder;
            this.settings = recorder.RecorderSettings;

            StreamInfoCtrlViewModel = new StreamInfoCtrlViewModel(recorder);

            // The self-assignment runs the Prefix setter, which rebuilds the file name, adjusts
            // the append flag and raises the notifications.
            Prefix = settings.Prefix;   // trigger call of  adjustAppendNumberSuffixOnFirstFile()
        }

        public void InitializeTriggerSetup(bool debugMode, TriggerSetup triggerSetup)
        {
            // Adds a handler on each call, and the parameterless constructor already adds one, so
            // this is meant to be called once per recorder-constructed instance.
            StreamInfoCtrlViewModel.EvtTriggerConfigChanged += HandleTriggerConfigChange;

            StreamInfoCtrlViewModel.IsTriggerConfigVisible = debugMode;
            // Replaces any existing trigger setup view model; the recorder passed may be null.
            TriggerSetupViewModel = new RecorderTriggerSetupViewModel(triggerSetup, this.recorder);
            StartStopTriggerConfigVisible = true;
        }

        private void HandleTriggerConfigChange(RecorderStreamInfo e)
        {
            // Without a recorder, the change is silently ignored.
            recorder?.HandleTriggerConfigChange(e);
        }


        /// <summary>
        /// For callers that change the file name in the settings directly, bypassing the setters
        /// here.
        /// </summary>
        public void UpdateActualFileName()
        {
            OnChanged("ActualDataFile");
        }

        public void PathToDataFilesChanged()
        {
            OnChanged("PathToDataFiles");
            OnChanged("ShortenedPathToDataFiles");
        }

    }
}
