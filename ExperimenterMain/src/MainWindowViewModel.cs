/*
 * Holds the main window's bindable state: experiment paths, recorder and replayer flags, timing
 * texts, stimulator states and a large set of LED on/off flags and LED-group visibilities. Each
 * settable property stores its value and then calls OnChanged with its own name, so WPF bindings
 * re-read it. Some visibilities are computed from several per-unit visibilities, and the setters
 * of those parts also raise the computed names, because a computed property has no setter of its
 * own to notify. The recorder and data-acquisition properties keep their state in
 * instrumentControl rather than in a field here. The class is partial, so these members share
 * fields and state with its other parts.
 */
#region USINGS

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using CommonGui;
using CommonInstruments;
using JaldeVia;
using Branelor.DeviceTools;
using AlnoTra.SysaLio;
using GalteLio.InstrumentManagement;
using GalteLio.IPC;
using GalteLio.IPC.VideoSync;
using NorneMex;
using NorneMex.Core.Instruments;
using NorneMex.Utilities;
using Syncfusion.Windows.Diagram;

#endregion

namespace ExperimenterMain
{
    internal partial class MainWindowViewModel : MainWindowViewModelBase
    {
        #region FIELDS

        /// <summary>
        /// Private state for the window. The fields below with a matching property are written only
        /// through that property here, so that a change notification goes with each write.
        /// </summary>
        private bool dispatcherStopped;
        private SymbolPaletteHandler symbolPaletteHandler;
        private ProgramInstanceHandler programInstanceHandler;
        private DeviceManager deviceManager;
        private ApplicationSettings appSettings;
        /// <summary>
        /// Paths kept as plain strings. Nothing in this part checks or normalizes them, so an empty
        /// or null value passes through as it is.
        /// </summary>
        private string recorderDataFilePath;
        private string replayerDataFilePath;
        private string userConfigFilePath;
        private string customLayoutDir;
        private string stimulusFilePath;
        private string firmwarePath;
        private GlobalEnvironment globalEnvironment;
        /// <summary>
        /// Backing flag for IsRecorderRecording. It mirrors what the setter last pushed to the data
        /// acquisition object and is never read back from it.
        /// </summary>
        private bool isRecorderRecording;
        private bool recorderHasValidInput;
        private bool replayerHasFileOpened;
        private int timerTickCounter;
        private string timeSinceDataAcquisitionStarted;
        private string timeSinceRecorderStarted;
        /// <summary>
        /// isDacqSuspended backs IsDacqSuspended. dacqSuspendedTo is a long tick value kept next to
        /// it, and countDownDacqSuspended holds the already-prefixed text from
        /// CountDownDacqSuspended.
        /// </summary>
        private bool isDacqSuspended;
        private long dacqSuspendedTo;
        private string countDownDacqSuspended;
        /// <summary>
        /// Backing flags for the single green, blue and red LED properties, followed by the
        /// four-colour SCU set that adds yellow.
        /// </summary>
        private bool stgLedGreenOn;
        private bool stgLedBlueOn;
        private bool stgLedRedOn;
        private bool stgLedGreenScuOn;
        private bool stgLedBlueScuOn;
        private bool stgLedRedScuOn;
        private bool stgLedYellowScuOn;
        /// <summary>
        /// Backing flags for the numbered green and blue LED pairs. Each number has one green and
        /// one blue flag, each written by its own property.
        /// </summary>
        private bool stgLedGreen1On;
        private bool stgLedBlue1On;
        private bool stgLedGreen2On;
        private bool stgLedBlue2On;
        private bool stgLedGreen3On;
        private bool stgLedBlue3On;
        private bool stgLedGreen4On;
        private bool stgLedBlue4On;
        private bool stgLedGreen5On;
        private bool stgLedBlue5On;
        private bool stgLedGreen6On;
        private bool stgLedBlue6On;
        private bool stgLedGreen7On;
        private bool stgLedBlue7On;
        private bool stgLedGreen8On;
        private bool stgLedBlue8On;
        private bool stgLedGreen9On;
        private bool stgLedBlue9On;
        /// <summary>
        /// Tick values held as long. Storing them in the same unit lets a difference between
        /// currentTick and recorderStartTick give an elapsed span without conversion.
        /// </summary>
        private long currentTick;
        private long recorderStartTick;
        private DiagramControl diagramControl;
        private bool debugOption;
        private bool isReplayerInInstrumentOption;
        private bool recorderIsManualStart;
        private string simulationFilename;
        private bool tradeFairMode;
        private bool enableAccelerator;
        private bool enableImpossibleMode;
        private bool enableHighQuality;
        private bool isRecorderError;
        private string recorderErrorMessage;
        /// <summary>
        /// Stored as long so large free-space values do not overflow an int.
        /// </summary>
        private long freeMegaBytesAvailable;
        private MainWindow mainWindow;
        /// <summary>
        /// Exposed only as a string through NumberOfUsbDataLosses, which formats it again on every
        /// read.
        /// </summary>
        private long numberOfUsbDataLosses;
        /// <summary>
        /// Separate state values for the main stimulator and the SCU stimulator. Each has its own
        /// property, all-button enabled flag and tooltip.
        /// </summary>
        private EnStgState stgState;
        private EnStgState stgScuState;
        private bool stgAllButtonEnabled;
        private bool stgScuAllButtonEnabled;
        private string stgAllButtonToolTip;
        private string stgScuAllButtonToolTip;
        private RemoteVideoSync remoteVideoSync;
        private Visibility stgLedsMea2100Led3Visibility;
        private bool ledMe2100SubtractionOn1;
        private bool ledMe2100SubtractionOn2;
        private bool ledMe2100SubtractionOn3;
        private bool ledMe2100SubtractionOn4;
        private Visibility stgLedsMea2100_256_6WellVisibility;
        private Visibility stgLedsMea2100_256_9WellVisibility;
        private bool isMe2100ScuStimMultiInstance;
        /// <summary>
        /// List of diagram Connection objects held in this class. It may be null until something
        /// assigns it.
        /// </summary>
        private List<Connection> tmpConnections;
        private string analyzerExportFileNameBase;
        /// <summary>
        /// readonly, so it can be assigned only in a field initializer or a constructor. The timer
        /// object itself can still be started and stopped.
        /// </summary>
        private readonly DispatcherTimer autoCloseTimer;
        private bool isFromRecordingFinished;
        private bool loadingExperimentVisible;

        #endregion

        #region PROPERTIES

        #region COMMANDS

        /// <summary>
        /// Commands the view binds to. Their setters are public and raise no change notification,
        /// so they have to be assigned before the view binds to them.
        /// </summary>
        public ICommand CmdStartStopDataAcquisition { get; set; }
        public ICommand CmdStartStopStimulator { get; set; }
        public ICommand CmdStartStopScuStimulator { get; set; }
        public ICommand CmdSetDockingManagerState { get; set; }
        public ICommand CmdStartStopRecorder { get; set; }

        public ICommand CmdEnableConnection { get; set; }
        public ICommand CmdNodeEditLabel { get; set; }
        public ICommand CmdNodeContextMenuDisplayDeviceInfo { get; set; }

        public ICommand CmdClearExperiment { get; set; }
        public ICommand CmdLoadExperiment { get; set; }
        public ICommand CmdSaveExperiment { get; set; }
        public ICommand CmdSaveExperimentAs { get; set; }
        public ICommand CmdPredefinedRack { get; set; }
        public ICommand CmdPredefinedRack2 { get; set; }
        public ICommand CmdPredefinedRack3 { get; set; }
        public ICommand CmdPredefinedRack4 { get; set; }
        public ICommand CmdPredefinedRack5 { get; set; }
        public ICommand CmdPredefinedRack6 { get; set; }
        public ICommand CmdPredefinedRack7 { get; set; }
        public ICommand CmdDiagramFitToPage { get; set; }
        public ICommand CmdOptionsDialog { get; set; }
        public ICommand CmdGlobalOptionsDialog { get; set; }
        public ICommand CmdAnalyzerOptionsDialog { get; set; }
        public ICommand CmdAboutDialog { get; set; }
        public ICommand CmdCheckForUpdates { get; set; }
        public ICommand CmdHelp { get; set; }
        public ICommand CmdLatestRack { get; set; }
        public ICommand CmdInsertInstrument { get; set; }

        /// <summary>
        /// Child view models and the recorder state are auto-properties with no notification. A
        /// binding reads them once and does not see a later replacement.
        /// </summary>
        public EvGenLedViewModel EvGenLedViewModel { get; set; }
        public SweepNotificationViewModel SweepNotificationViewModel { get; set; }
        public EnRecorderState RecorderState { get; set; }
        #endregion


        private bool popupOpen;

        /// <summary>
        /// Like every setter in this part, it stores the value and raises OnChanged without
        /// comparing against the old value, so writing the same value again still notifies
        /// bindings.
        /// </summary>
        public bool PopupOpen
        {
            get => popupOpen;
            set
            {
                popupOpen = value;
                OnChanged(nameof(PopupOpen));
            }
        }

        /// <summary>
        /// Main stimulator state, kept apart from StgScuState so the two stimulators can be shown
        /// with different states.
        /// </summary>
        public EnStgState StgState
        {
            get => stgState;
            set
            {
                stgState = value;
                OnChanged(nameof(StgState));
            }
        }

        public EnStgState StgScuState
        {
            get => stgScuState;
            set
            {
                stgScuState = value;
                OnChanged(nameof(StgScuState));
            }
        }

        /// <summary>
        /// Enabled flag and tooltip for the main stimulator's all-button. The two are set and
        /// notified on their own, so a caller changing both must write both.
        /// </summary>
        public bool StgAllButtonEnabled
        {
            get => stgAllButtonEnabled;
            set
            {
                stgAllButtonEnabled = value;
                OnChanged(nameof(StgAllButtonEnabled));
            }
        }

        public string StgAllButtonToolTip
        {
            get => stgAllButtonToolTip;

            set
            {
                stgAllButtonToolTip = value;
                OnChanged(nameof(StgAllButtonToolTip));
            }
        }

        /// <summary>
        /// Same pair for the SCU stimulator's all-button, independent of the main one.
        /// </summary>
        public bool StgScuAllButtonEnabled
        {
            get => stgScuAllButtonEnabled;
            set
            {
                stgScuAllButtonEnabled = value;
                OnChanged(nameof(StgScuAllButtonEnabled));
            }
        }

        public string StgScuAllButtonToolTip
        {
            get => stgScuAllButtonToolTip;
            set
            {
                stgScuAllButtonToolTip = value;
                OnChanged(nameof(StgScuAllButtonToolTip));
            }
        }

        /// <summary>
        /// Reads and writes the recorder-started flag on instrumentControl. The getter returns
        /// false while instrumentControl is null. The setter needs instrumentControl to be
        /// non-null, or it throws NullReferenceException before OnChanged runs.
        /// </summary>
        public bool IsRecorderEnabled
        {
            get
            {
                if (instrumentControl == null)
                {
                    return false;
                }

                return instrumentControl.IsRecorderStarted;
            }
            // A change made directly on instrumentControl.IsRecorderStarted raises no notification
            // here. Only writes through this property refresh bindings.
            set
            {
                instrumentControl.IsRecorderStarted = value;
                OnChanged(nameof(IsRecorderEnabled));
            }
        }


        public bool RecorderHasValidInput
        {
            get => recorderHasValidInput;
            set
            {
                recorderHasValidInput = value;
                OnChanged(nameof(RecorderHasValidInput));
            }
        }


        /// <summary>
        /// The getter returns the local flag. The setter first tells the data acquisition that the
        /// recorder is running or stopped, then stores the flag, then notifies, so the acquisition
        /// already knows by the time the UI reacts.
        /// </summary>
        public bool IsRecorderRecording
        {
            get => isRecorderRecording;
            set
            {
                // The type pattern matches only a non-null DataAcquisition. When
                // GetDataAcquisition returns null or another type, the acquisition step is skipped
                // and the local flag is still updated.
                if (instrumentControl.GetDataAcquisition() is DataAcquisition dataAcquisition)
                {
                    dataAcquisition?.SetIsRecorderRunning(value);
                }

                isRecorderRecording = value;

                OnChanged(nameof(IsRecorderRecording));
            }
        }

        /// <summary>
        /// Overrides the base flag by storing it on instrumentControl. As with IsRecorderEnabled,
        /// the getter returns false while instrumentControl is null, and the setter needs it to be
        /// set.
        /// </summary>
        public override bool IsDataAcquisitionRunning
        {
            get
            {
                if (instrumentControl == null)
                {
                    return false;
                }

                return instrumentControl.IsDataAcquisitionStarted;
            }
            set
            {
                instrumentControl.IsDataAcquisitionStarted = value;
                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }

        public bool IsFromRecordingFinished
        {
            get => isFromRecordingFinished;
            set
            {
                isFromRecordingFinished = value;
                OnChanged(nameof(IsFromRecordingFinished));
            }
        }

        /// <summary>
        /// Private auto-property with no notification. Only this class can read or change it.
        /// </summary>
        private int InstanceIndex { get; set; }

        /// <summary>
        /// Computed on each read from the long field with the current culture's default formatting,
        /// for example 3 gives "3". It has no setter, so bindings refresh only when OnChanged is
        /// raised for this name.
        /// </summary>
        public string NumberOfUsbDataLosses => numberOfUsbDataLosses.ToString();

        /// <summary>
        /// Returns true only when there is a DataAcquisition with a non-null device ID that is not
        /// an McCard device. Example: with no instrumentControl, or an acquisition whose
        /// GetDeviceID returns null, it returns false. With an ID whose IsMcCardDevice is false, it
        /// returns true.
        /// </summary>
        public bool IsUsbDevice
        {
            get
            {
                // The null-conditional stops at a null instrumentControl, and the pattern then
                // fails on null, so every missing link ends in the final return false.
                if (instrumentControl?.GetDataAcquisition() is DataAcquisition dataAcquisition)
                {
                    DeviceID id = dataAcquisition.GetDeviceID();

                    if (id == null)
                    {
                        return false;
                    }

                    return !dataAcquisition.GetDeviceID().IsMcCardDevice();
                }

                return false;
            }
        }


        /// <summary>
        /// The setter is private, so only this class sets the elapsed-time text. Callers outside
        /// the class can only read it.
        /// </summary>
        public string TimeSinceDataAcquisitionStarted
        {
            get => timeSinceDataAcquisitionStarted;

            private set
            {
                timeSinceDataAcquisitionStarted = value;
                OnChanged(nameof(TimeSinceDataAcquisitionStarted));
            }
        }

        /// <summary>
        /// Elapsed recorder time as text, with the same private-setter rule as the acquisition time
        /// above.
        /// </summary>
        public string TimeSinceRecorderStarted
        {
            get => timeSinceRecorderStarted;
            private set
            {
                timeSinceRecorderStarted = value;
                OnChanged(nameof(TimeSinceRecorderStarted));
            }
        }

        /// <summary>
        /// The setter stores the given text with a fixed prefix, so reading it returns more than
        /// was written. Example: setting "00:05" reads back as "Data acquisition is suspended for
        /// 00:05". Writing the read value back adds the prefix a second time.
        /// </summary>
        public string CountDownDacqSuspended
        {
            get => countDownDacqSuspended;
            set
            {
                countDownDacqSuspended = "Data acquisition is suspended for " + value;
                OnChanged(nameof(CountDownDacqSuspended));
            }
        }

        /// <summary>
        /// Fixed label texts for the time display, next to the DaqTimeLabel property they relate
        /// to.
        /// </summary>
        private const string DefaultDaqTimeLabel = "DAQ Time:";
        private const string SuspendDaqTimeLabel = "Suspend Time:";

        /// <summary>
        /// Publicly settable to any string. Nothing here limits it to the two constants above.
        /// </summary>
        public string DaqTimeLabel
        {
            get => daqTimeLabel;
            set
            {
                daqTimeLabel = value;
                OnChanged(nameof(DaqTimeLabel));
            }
        }

        /// <summary>
        /// Only stores and notifies. It does not change DaqTimeLabel, CountDownDacqSuspended or any
        /// timer, so callers set those themselves.
        /// </summary>
        public bool IsDacqSuspended
        {
            get => isDacqSuspended;
            set
            {
                isDacqSuspended = value;
                OnChanged(nameof(IsDacqSuspended));
            }
        }

        /// <summary>
        /// Visible when any of thirteen units is Visible: the MEA2100 set, the four W2100 head
        /// stages, the four ME2100 head stages and the four ME2100 SCUs. Hidden counts the same as
        /// Collapsed. Example: all Collapsed except Scu2 set to Hidden gives Collapsed. The Led3,
        /// well and subtraction visibilities are not part of this.
        /// </summary>
        public Visibility StgLedsVisibility =>
            StgLedsMea2100Visibility == Visibility.Visible || StgLedsW2100Hs1Visibility == Visibility.Visible ||
            StgLedsW2100Hs2Visibility == Visibility.Visible || StgLedsW2100Hs3Visibility == Visibility.Visible ||
            StgLedsW2100Hs4Visibility == Visibility.Visible || StgLedsMe2100Hs1Visibility == Visibility.Visible ||
            StgLedsMe2100Hs2Visibility == Visibility.Visible || StgLedsMe2100Hs3Visibility == Visibility.Visible ||
            StgLedsMe2100Hs4Visibility == Visibility.Visible || StgLedsMe2100Scu1Visibility == Visibility.Visible ||
            StgLedsMe2100Scu2Visibility == Visibility.Visible || StgLedsMe2100Scu3Visibility == Visibility.Visible ||
            StgLedsMe2100Scu4Visibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Visible when any of the four SCU visibilities is Visible, otherwise Collapsed. It is
        /// computed on each read and stores nothing.
        /// </summary>
        public Visibility StgLedsMe2100ScuVisibility =>
            StgLedsMe2100Scu1Visibility == Visibility.Visible ||
            StgLedsMe2100Scu2Visibility == Visibility.Visible ||
            StgLedsMe2100Scu3Visibility == Visibility.Visible ||
            StgLedsMe2100Scu4Visibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Visible when any of the four ME2100 head-stage visibilities is Visible. Each of those
        /// four setters raises this name so bindings re-read it.
        /// </summary>
        public Visibility StgLedsMe2100Visibility =>
            StgLedsMe2100Hs1Visibility == Visibility.Visible ||
            StgLedsMe2100Hs2Visibility == Visibility.Visible ||
            StgLedsMe2100Hs3Visibility == Visibility.Visible ||
            StgLedsMe2100Hs4Visibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Same rule over the four W2100 head stages, whose setters raise this name.
        /// </summary>
        public Visibility StgLedsW2100Visibility =>
            StgLedsW2100Hs1Visibility == Visibility.Visible || StgLedsW2100Hs2Visibility == Visibility.Visible ||
            StgLedsW2100Hs3Visibility == Visibility.Visible || StgLedsW2100Hs4Visibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Besides its own name, it raises StgLedsVisibility, which reads this value, and
        /// StgLedsMea2100Led3Visibility, so bindings re-read that one too. Led3 still returns its
        /// own stored value, whatever this one is set to.
        /// </summary>
        public Visibility StgLedsMea2100Visibility
        {
            get => stgLedsMea2100Visibility;

            set
            {
                stgLedsMea2100Visibility = value;
                OnChanged(nameof(StgLedsMea2100Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsMea2100Led3Visibility));
            }
        }

        /// <summary>
        /// Only this class can set it. It changes independently of the MEA2100 visibility, even
        /// though that setter also notifies it.
        /// </summary>
        public Visibility StgLedsMea2100Led3Visibility
        {
            get => stgLedsMea2100Led3Visibility;
            private set
            {
                stgLedsMea2100Led3Visibility = value;
                OnChanged(nameof(StgLedsMea2100Led3Visibility));
            }
        }

        /// <summary>
        /// Visibility of the 6-well LED layout. Stored and notified on its own, and not counted in
        /// StgLedsVisibility.
        /// </summary>
        public Visibility StgLedsMea2100_256_6WellVisibility
        {
            get => stgLedsMea2100_256_6WellVisibility;

            set
            {
                stgLedsMea2100_256_6WellVisibility = value;
                OnChanged(nameof(StgLedsMea2100_256_6WellVisibility));
            }
        }

        /// <summary>
        /// Visibility of the 9-well LED layout, with the same independent handling as the 6-well
        /// one.
        /// </summary>
        public Visibility StgLedsMea2100_256_9WellVisibility
        {
            get => stgLedsMea2100_256_9WellVisibility;

            set
            {
                stgLedsMea2100_256_9WellVisibility = value;
                OnChanged(nameof(StgLedsMea2100_256_9WellVisibility));
            }
        }


        /// <summary>
        /// Single-colour LED flags. Each is stored and notified alone, so showing a combination
        /// means writing each flag.
        /// </summary>
        public bool StgLedGreenOn
        {
            get => stgLedGreenOn;
            set
            {
                stgLedGreenOn = value;
                OnChanged(nameof(StgLedGreenOn));
            }
        }

        public bool StgLedBlueOn
        {
            get => stgLedBlueOn;
            set
            {
                stgLedBlueOn = value;
                OnChanged(nameof(StgLedBlueOn));
            }
        }

        public bool StgLedRedOn
        {
            get => stgLedRedOn;

            set
            {
                stgLedRedOn = value;
                OnChanged(nameof(StgLedRedOn));
            }
        }


        /// <summary>
        /// The SCU LED set has its own green, blue and red flags plus a yellow one, independent of
        /// the main set above.
        /// </summary>
        public bool StgLedGreenScuOn
        {
            get => stgLedGreenScuOn;

            set
            {
                stgLedGreenScuOn = value;
                OnChanged(nameof(StgLedGreenScuOn));
            }
        }

        public bool StgLedBlueScuOn
        {
            get => stgLedBlueScuOn;

            set
            {
                stgLedBlueScuOn = value;
                OnChanged(nameof(StgLedBlueScuOn));
            }
        }

        public bool StgLedRedScuOn
        {
            get => stgLedRedScuOn;

            set
            {
                stgLedRedScuOn = value;
                OnChanged(nameof(StgLedRedScuOn));
            }
        }

        public bool StgLedYellowScuOn
        {
            get => stgLedYellowScuOn;

            set
            {
                stgLedYellowScuOn = value;
                OnChanged(nameof(StgLedYellowScuOn));
            }
        }

        /// <summary>
        /// On/off state of the four subtraction LEDs. Whether each one is shown is decided
        /// separately by the matching SubtractionLedsNMe2100Visibility.
        /// </summary>
        public bool LedMe2100SubtractionOn1
        {
            get => ledMe2100SubtractionOn1;

            set
            {
                ledMe2100SubtractionOn1 = value;
                OnChanged(nameof(LedMe2100SubtractionOn1));
            }
        }

        public bool LedMe2100SubtractionOn2
        {
            get => ledMe2100SubtractionOn2;

            set
            {
                ledMe2100SubtractionOn2 = value;
                OnChanged(nameof(LedMe2100SubtractionOn2));
            }
        }

        public bool LedMe2100SubtractionOn3
        {
            get => ledMe2100SubtractionOn3;

            set
            {
                ledMe2100SubtractionOn3 = value;
                OnChanged(nameof(LedMe2100SubtractionOn3));
            }
        }

        public bool LedMe2100SubtractionOn4
        {
            get => ledMe2100SubtractionOn4;

            set
            {
                ledMe2100SubtractionOn4 = value;
                OnChanged(nameof(LedMe2100SubtractionOn4));
            }
        }

        /// <summary>
        /// Each W2100 head-stage setter raises its own name, StgLedsVisibility and
        /// StgLedsW2100Visibility, because both computed properties read this value.
        /// </summary>
        public Visibility StgLedsW2100Hs1Visibility
        {
            get => stgLedsW2100Hs1Visibility;
            set
            {
                stgLedsW2100Hs1Visibility = value;
                OnChanged(nameof(StgLedsW2100Hs1Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsW2100Visibility));
            }
        }

        /// <summary>
        /// Same three notifications as head stage 1, for the second W2100 head stage.
        /// </summary>
        public Visibility StgLedsW2100Hs2Visibility
        {
            get => stgLedsW2100Hs2Visibility;

            set
            {
                stgLedsW2100Hs2Visibility = value;
                OnChanged(nameof(StgLedsW2100Hs2Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsW2100Visibility));
            }
        }

        /// <summary>
        /// Same three notifications, for the third W2100 head stage.
        /// </summary>
        public Visibility StgLedsW2100Hs3Visibility
        {
            get => stgLedsW2100Hs3Visibility;

            set
            {
                stgLedsW2100Hs3Visibility = value;
                OnChanged(nameof(StgLedsW2100Hs3Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsW2100Visibility));
            }
        }

        /// <summary>
        /// Same three notifications, for the fourth W2100 head stage.
        /// </summary>
        public Visibility StgLedsW2100Hs4Visibility
        {
            get => stgLedsW2100Hs4Visibility;

            set
            {
                stgLedsW2100Hs4Visibility = value;
                OnChanged(nameof(StgLedsW2100Hs4Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsW2100Visibility));
            }
        }

        public Visibility StgLedsMe2100Hs1Visibility
        {
            get => stgLedsMe2100Hs1Visibility;

            set
            {
                // An ME2100 HS setter raises its own name, StgLedsVisibility and the ME2100 group
                // visibility, which depend on it.
                stgLedsMe2100Hs1Visibility = value;
                OnChanged(nameof(StgLedsMe2100Hs1Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsMe2100Visibility));
            }
        }

        /// <summary>
        /// Same notifications as head stage 1, for the second ME2100 head stage.
        /// </summary>
        public Visibility StgLedsMe2100Hs2Visibility
        {
            get => stgLedsMe2100Hs2Visibility;

            set
            {
                stgLedsMe2100Hs2Visibility = value;
                OnChanged(nameof(StgLedsMe2100Hs2Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsMe2100Visibility));
            }
        }

        /// <summary>
        /// Same notifications, for the third ME2100 head stage.
        /// </summary>
        public Visibility StgLedsMe2100Hs3Visibility
        {
            get => stgLedsMe2100Hs3Visibility;

            set
            {
                stgLedsMe2100Hs3Visibility = value;
                OnChanged(nameof(StgLedsMe2100Hs3Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsMe2100Visibility));
            }
        }

        /// <summary>
        /// Same notifications, for the fourth ME2100 head stage.
        /// </summary>
        public Visibility StgLedsMe2100Hs4Visibility
        {
            get => stgLedsMe2100Hs4Visibility;

            set
            {
                stgLedsMe2100Hs4Visibility = value;
                OnChanged(nameof(StgLedsMe2100Hs4Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(StgLedsMe2100Visibility));
            }
        }

        /// <summary>
        /// Each SCU setter raises its own name, StgLedsVisibility, which reads it, and
        /// HasMe2100ScuStimulator, so bindings re-read that property whenever an SCU visibility
        /// changes.
        /// </summary>
        public Visibility StgLedsMe2100Scu1Visibility
        {
            get => stgLedsMe2100Scu1Visibility;

            set
            {
                stgLedsMe2100Scu1Visibility = value;
                OnChanged(nameof(StgLedsMe2100Scu1Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(HasMe2100ScuStimulator));
            }
        }

        /// <summary>
        /// Same three notifications as SCU 1, for the second SCU.
        /// </summary>
        public Visibility StgLedsMe2100Scu2Visibility
        {
            get => stgLedsMe2100Scu2Visibility;

            set
            {
                stgLedsMe2100Scu2Visibility = value;
                OnChanged(nameof(StgLedsMe2100Scu2Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(HasMe2100ScuStimulator));
            }
        }

        /// <summary>
        /// Same three notifications, for the third SCU.
        /// </summary>
        public Visibility StgLedsMe2100Scu3Visibility
        {
            get => stgLedsMe2100Scu3Visibility;

            set
            {
                stgLedsMe2100Scu3Visibility = value;
                OnChanged(nameof(StgLedsMe2100Scu3Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(HasMe2100ScuStimulator));
            }
        }

        /// <summary>
        /// Same three notifications, for the fourth SCU.
        /// </summary>
        public Visibility StgLedsMe2100Scu4Visibility
        {
            get => stgLedsMe2100Scu4Visibility;

            set
            {
                stgLedsMe2100Scu4Visibility = value;
                OnChanged(nameof(StgLedsMe2100Scu4Visibility));
                OnChanged(nameof(StgLedsVisibility));
                OnChanged(nameof(HasMe2100ScuStimulator));
            }
        }

        /// <summary>
        /// Visible when any of the four subtraction LED visibilities is Visible, otherwise
        /// Collapsed. It is computed on each read and has no setter.
        /// </summary>
        public Visibility SubtractionLedsMe2100Visibility =>
            SubtractionLeds1Me2100Visibility == Visibility.Visible ||
            SubtractionLeds2Me2100Visibility == Visibility.Visible ||
            SubtractionLeds3Me2100Visibility == Visibility.Visible ||
            SubtractionLeds4Me2100Visibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Subtraction LED visibilities, numbered 1 to 4. Each setter raises only its own name.
        /// </summary>
        public Visibility SubtractionLeds1Me2100Visibility
        {
            get => subtractionLeds1Me2100Visibility;

            set
            {
                subtractionLeds1Me2100Visibility = value;
                OnChanged(nameof(SubtractionLeds1Me2100Visibility));
            }
        }

        public Visibility SubtractionLeds2Me2100Visibility
        {
            get => subtractionLeds2Me2100Visibility;

            set
            {
                subtractionLeds2Me2100Visibility = value;
                OnChanged(nameof(SubtractionLeds2Me2100Visibility));
            }
        }

        public Visibility SubtractionLeds3Me2100Visibility
        {
            get => subtractionLeds3Me2100Visibility;

            set
            {
                subtractionLeds3Me2100Visibility = value;
                OnChanged(nameof(SubtractionLeds3Me2100Visibility));
            }
        }

        public Visibility SubtractionLeds4Me2100Visibility
        {
            get => subtractionLeds4Me2100Visibility;

            set
            {
                subtractionLeds4Me2100Visibility = value;
                OnChanged(nameof(SubtractionLeds4Me2100Visibility));
            }
        }

        /// <summary>
        /// Numbered green and blue LED flags, one pair per number. Each setter stores and notifies
        /// only its own flag, so switching a pair from green to blue takes two writes.
        /// </summary>
        public bool StgLedGreen1On
        {
            get => stgLedGreen1On;
            set
            {
                stgLedGreen1On = value;
                OnChanged(nameof(StgLedGreen1On));
            }
        }

        public bool StgLedBlue1On
        {
            get => stgLedBlue1On;
            set
            {
                stgLedBlue1On = value;
                OnChanged(nameof(StgLedBlue1On));
            }
        }

        public bool StgLedGreen2On
        {
            get => stgLedGreen2On;

            set
            {
                stgLedGreen2On = value;
                OnChanged(nameof(StgLedGreen2On));
            }
        }

        public bool StgLedBlue2On
        {
            get => stgLedBlue2On;

            set
            {
                stgLedBlue2On = value;
                OnChanged(nameof(StgLedBlue2On));
            }
        }

        /// <summary>
        /// Pair for number 3. As with all these flags, both colours can be on, or both off, at the
        /// same time.
        /// </summary>
        public bool StgLedGreen3On
        {
            get => stgLedGreen3On;

            set
            {
                stgLedGreen3On = value;
                OnChanged(nameof(StgLedGreen3On));
            }
        }

        public bool StgLedBlue3On
        {
            get => stgLedBlue3On;

            set
            {
                stgLedBlue3On = value;
                OnChanged(nameof(StgLedBlue3On));
            }
        }

        public bool StgLedGreen4On
        {
            get => stgLedGreen4On;

            set
            {
                stgLedGreen4On = value;
                OnChanged(nameof(StgLedGreen4On));
            }
        }

        public bool StgLedBlue4On
        {
            get => stgLedBlue4On;

            set
            {
                stgLedBlue4On = value;
                OnChanged(nameof(StgLedBlue4On));
            }
        }

        /// <summary>
        /// Pair for number 5, following the same store-then-notify pattern as the lower numbers.
        /// </summary>
        public bool StgLedGreen5On
        {
            get => stgLedGreen5On;

            set
            {
                stgLedGreen5On = value;
                OnChanged(nameof(StgLedGreen5On));
            }
        }

        public bool StgLedBlue5On
        {
            get => stgLedBlue5On;

            set
            {
                stgLedBlue5On = value;
                OnChanged(nameof(StgLedBlue5On));
            }
        }

        public bool StgLedGreen6On
        {
            get => stgLedGreen6On;

            set
            {
                stgLedGreen6On = value;
                OnChanged(nameof(StgLedGreen6On));
            }
        }

        public bool StgLedBlue6On
        {
            get => stgLedBlue6On;

            set
            {
                stgLedBlue6On = value;
                OnChanged(nameof(StgLedBlue6On));
            }
        }

        /// <summary>
        /// Pair for number 7, independent of every other numbered pair.
        /// </summary>
        public bool StgLedGreen7On
        {
            get => stgLedGreen7On;

            set
            {
                stgLedGreen7On = value;
                OnChanged(nameof(StgLedGreen7On));
            }
        }

        public bool StgLedBlue7On
        {
            get => stgLedBlue7On;

            set
            {
                stgLedBlue7On = value;
                OnChanged(nameof(StgLedBlue7On));
            }
        }

        /// <summary>
        /// Pair for number 8, handled like the others: each flag is written and notified on its
        /// own.
        /// </summary>
        public bool StgLedGreen8On
        {
            get => stgLedGreen8On;

            set
            {
                stgLedGreen8On = value;
                OnChanged(nameof(StgLedGreen8On));
            }
        }

        public bool StgLedBlue8On
        {
            get => stgLedBlue8On;

            set
            {
                stgLedBlue8On = value;
                OnChanged(nameof(StgLedBlue8On));
            }
        }

        #endregion
    }
}
