/*
 * Connects per-stimulator settings objects to three views: electrode selection, stimulus
 * definition and overlay. View events become settings changes, and these are raised again as this
 * class's own events for the host. Stimulators live in Settings.Stimulators keyed by stimulus ID,
 * and parallel dictionaries keep each ID's state, color and whether its stimulus changed since the
 * last download. Most edits end with SendSelection, which publishes site assignments and pushes
 * the displayed part back to SelectionView, and with SendStimuliUpdated, which marks the IDs that
 * have both a target and a stimulus. IDs run from OffsetOfFirstStimulus + 1 upward in
 * per-headstage groups, and currentHeadstageIndex, set by SetLayout, picks the group that several
 * handlers act on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Branelor.InstrumentBase;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Start, stop, download and selection requests reach the host only through the public events
    /// below. The host feeds results back through setters such as SetStimulatorState,
    /// SetDownloadState and SetUnrolledStimulus.
    /// </summary>
    public class StimulationTool
    {
        /// <summary>
        /// Holds a dialog only while one opened by the DefineStimulusDlg command is showing; it is
        /// set back to null as soon as ShowDialog returns.
        /// </summary>
        private DlgStimulusDefinition currentStimulusDefinitionDlg;
        /// <summary>
        /// Output mode shared by all stimulators. OnSelectionViewEvtModeChanged changes it, and
        /// ReadArtefactSuppressionMode also overwrites it from the first stimulator whenever any
        /// stimulator exists, so SetupView and the reset handler read it only after that call.
        /// </summary>
        private enOutputMode outputMode;
        /// <summary>
        /// Last unrolled stimulus samples per stimulus ID, as delivered by SetUnrolledStimulus;
        /// each call replaces the entry for its ID rather than merging into it.
        /// </summary>
        private readonly Dictionary<int, List<DataPoint>> unrolledStimuli = new Dictionary<int, List<DataPoint>>();
        /// <summary>
        /// Last unrolled marker samples per stimulus ID, replaced on each SetUnrolledMarker call.
        /// </summary>
        private readonly Dictionary<int, List<DataPoint>> unrolledMarker = new Dictionary<int, List<DataPoint>>();
        /// <summary>
        /// Trace color per stimulus ID, rebuilt from scratch by UpdateStimulatorColors. Lookups
        /// with selectedStimulusID expect that ID to be present here.
        /// </summary>
        private readonly Dictionary<int, Color> stimulatorIDtoColor = new Dictionary<int, Color>();
        /// <summary>
        /// Palette cycled by position within a headstage; positions beyond these four entries fall
        /// back to blue in UpdateStimulatorColors.
        /// </summary>
        private readonly List<Color> availableColors = new List<Color>
        {
            Color.Green,
            Color.Blue,
            Color.Red,
            Color.FromArgb(255, 206, 0)
        };
        /// <summary>
        /// -1 means no stimulus is selected. Otherwise it is the ID chosen by the SelectStimulus
        /// command, and it is used as a key into Settings.Stimulators, the color map and
        /// downloadStimulusRequired.
        /// </summary>
        private int selectedStimulusID = -1;
        /// <summary>
        /// Last known state per stimulus ID. Entries are created as Disconnected when a stimulator
        /// is added or found after a reset, and SetStimulatorState only updates IDs already present
        /// here.
        /// </summary>
        private readonly Dictionary<int, enState> currentStates = new Dictionary<int, enState>();
        /// <summary>
        /// Channel IDs of the current layout, filled by SetLayout. SendSelection restricts what it
        /// hands back to SelectionView to these IDs, and clearing a single stimulus removes only
        /// these sites.
        /// </summary>
        private readonly List<int> displayChannelIDs = new List<int>();
        /// <summary>
        /// Permissions last passed to AllowUserInput. setupStgAllowed is applied again to the
        /// definition view whenever a stimulus with a known state is selected.
        /// </summary>
        private bool setupStgAllowed = true;
        private bool startStgAllowed = true;
        private bool stopStgAllowed = true;
        /// <summary>
        /// True when that ID's stimulus has changed since its last download. Stimulus events set
        /// it, SetDownloadState stores the inverse of the reported result, and the download button
        /// is made active for the selected ID only when this is false.
        /// </summary>
        private readonly Dictionary<int, bool> downloadStimulusRequired = new Dictionary<int, bool>();
        /// <summary>
        /// True only around UpdateStimulus calls that refresh displays. A stimulus event arriving
        /// during them therefore leaves downloadStimulusRequired unchanged.
        /// </summary>
        private bool updateStimulusForDisplays;
        /// <summary>
        /// Headstage whose IDs are used by SendSelection when allElectrodes is false, and also by
        /// the overlay, the artefact-suppression handler and the list-mode pattern switch. Only
        /// SetLayout changes it.
        /// </summary>
        private int currentHeadstageIndex;

        /// <summary>
        /// Payload of EvtSelection. Selection maps each included stimulus ID to its sites,
        /// ArtefactSuppression maps the same IDs to their modes, and AllElectrodes tells whether
        /// every stimulator or only the current headstage's were included.
        /// </summary>
        public class SelectionEventArgs : EventArgs
        {
            public SelectionEventArgs(ElectrodeSelection selection, Dictionary<int, SettingsStimulator.enArtefactSuppression> artefactSuppression, bool allElectrodes)
            {
                Selection = selection;
                ArtefactSuppression = artefactSuppression;
                AllElectrodes = allElectrodes;
            }


            public ElectrodeSelection Selection { get; private set; }
            public Dictionary<int, SettingsStimulator.enArtefactSuppression> ArtefactSuppression { get; private set; }
            public bool AllElectrodes { get; }
        }

        public enum enCommand
        {
            Start,
            Stop,
            NeedBackgroundImage
        }

        public class DownloadStimulusEventArgs : EventArgs
        {
            public DownloadStimulusEventArgs(int stimulusID)
            {
                StimulusID = stimulusID;
            }


            public int StimulusID { get; }
        }

        /// <summary>
        /// States shown per stimulator slot; SetStimulatorState reports Disconnected for slots that
        /// have no tracked state.
        /// </summary>
        public enum enState
        {
            Disconnected,
            Idle,
            Running
        }

        public class CommandEventArgs : EventArgs
        {
            public List<int> StimulusIDs { get; }
            public enCommand Command { get; }

            public CommandEventArgs(List<int> stimulusIDs, enCommand command)
            {
                StimulusIDs = stimulusIDs;
                Command = command;
            }
        }

        /// <summary>
        /// SelectedStimulusName is empty for a negative ID, meaning no selection, and otherwise is
        /// the ID as decimal text; for example, 3 gives "3".
        /// </summary>
        public class StimulusSelectionEventArgs : EventArgs
        {
            public int SelectedStimulusID { get; }

            public string SelectedStimulusName
            {
                get
                {
                    if (SelectedStimulusID < 0) return string.Empty;
                    return SelectedStimulusID.ToString();
                }
            }

            public StimulusSelectionEventArgs(int selectedStimulusID)
            {
                SelectedStimulusID = selectedStimulusID;
            }
        }

        public event Action<SelectionEventArgs> EvtSelection;
        public event Action<DownloadStimulusEventArgs> EvtDownloadStimulus;
        public event Action<CommandEventArgs> EvtCommand;
        public event Action<SettingsStimulator.StimulusEventArgs> EvtStimulus;
        public event Action<SettingsStimulator.MarkerPortEventArgs> EvtMarkerPort;
        public event Action<SettingsStimulator.TriggerPortEventArgs> EvtTriggerPort;
        public event Action<SettingsStimulator.FeedbackPortEventArgs> EvtFeedbackPort;
        public event Action<SettingsStimulator.StartModeEventArgs> EvtStartMode;
        public event Action<(bool, int)> EvtExternalStimulationElectrode;
        public event Action<SelectionView.GuiStateChangedEventArgs> EvtSelectionGuiStateChanged;
        public event Action<SelectionView.ListModeCommandArgs> EvtListModeCommand;
        public event Action<StimulusSelectionEventArgs> EvtStimulusSelection;

        public ConfigStimulationTool Configuration { get; private set; }
        public SettingsStimulationTool Settings { get; private set; }
        public SelectionView SelectionView { get; private set; }
        public StimulusDefinitionView StimulusDefinitionView { get; private set; }
        public StimulusOverlayView StimulusOverlayView { get; private set; }
        public SettingsView SettingsView { get; private set; }

        /// <summary>
        /// True only while UpdateListModeCurrentPatternIndex runs. A pattern switch reported by the
        /// view during that call updates the sites without raising EvtSelection.
        /// </summary>
        private bool doNotSendListModePatternIndexChanged;

        /// <summary>
        /// The steps run in order. The reset handlers are hooked first. AddStimulators then
        /// refreshes the selectable ports and start modes of any stimulators already in the given
        /// settings. SettingsView is taken from SelectionView, so it exists only after that view is
        /// built. SetupView runs last because it configures every view. A null settings argument
        /// starts from a new, empty SettingsStimulationTool.
        /// </summary>
        public StimulationTool(ConfigStimulationTool configuration, SettingsStimulationTool settings = null)
        {
            Configuration = configuration;
            Settings = settings ?? new SettingsStimulationTool();
            Settings.EvtResetStarting += OnSettingsEvtResetStarting;
            Settings.EvtResetFinished += OnSettingsEvtResetFinished;
            AddStimulators();
            SelectionView = new SelectionView(configuration.NumberOfStimulators, configuration.OffsetOfFirstStimulus, Settings.ListModeData);
            SelectionView.EvtSelection += OnSelectionViewEvtSelection;
            SelectionView.EvtSwitchSelection += OnSectionViewEvtSwitchSelection;
            SelectionView.EvtArtefactSuppression += OnSelectionViewEvtArtefactSuppression;
            SelectionView.EvtControl += OnSelectionViewEvtControl;
            SelectionView.EvtOutputModeChanged += OnSelectionViewEvtModeChanged;
            SelectionView.EvtGuiStateChanged += OnSelectionViewEvtGuiStateChanged;
            SelectionView.EvtExternaStimulationEnabled += OnSelectionViewEvtExternaStimulationEnabled;
            SelectionView.EvtListModeCommand += OnSelectionViewEvtListModeCommand;
            SetupViewElements();
            StimulusDefinitionView = new StimulusDefinitionView(new SettingsStimulator(-1));
            StimulusDefinitionView.EvtControl += OnStimulusDefinitionViewEvtControl;
            StimulusOverlayView = new StimulusOverlayView();
            SettingsView = SelectionView.StgSettingsView;
            SettingsView.EvtExperimentStrictnessSettingsChanged += OnSettingsViewEvtExperimentStrictnessSettingsChanged;
            SetupView();
        }

        /// <summary>
        /// Applies a list-mode pattern. Every stimulator first loses all its sites, then each
        /// stimulator of the current headstage receives the sites the pattern lists under its ID,
        /// so stimulators of other headstages end up with none. The pattern must hold an entry for
        /// each of those IDs. SelectionView is updated either way, but EvtSelection is skipped
        /// while UpdateListModeCurrentPatternIndex is running.
        /// </summary>
        private void OnSectionViewEvtSwitchSelection(ListModePattern obj)
        {
            foreach (var settingsStimulator in Settings.Stimulators.Values)
            {
                settingsStimulator.RemoveSites();
            }

            var availableStimulatorIDs = GetStimulatorIDsOfCurrentHeadstage(currentHeadstageIndex);
            foreach (var stimIndex in availableStimulatorIDs)
            {
                Settings.Stimulators[stimIndex].AddSites(obj.Sites.Selection[stimIndex],
                    Configuration.NumberOfStimulatorGroups > 1);
            }

            SendSelection(false, !doNotSendListModePatternIndexChanged);
        }

        /// <summary>
        /// Forwards the four known list-mode commands unchanged to the host; any other command
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnSelectionViewEvtListModeCommand(SelectionView.ListModeCommandArgs obj)
        {
            switch (obj.ListModeCommand)
            {
                case SelectionView.EnListModeCommand.Activate:
                case SelectionView.EnListModeCommand.Deactivate:
                case SelectionView.EnListModeCommand.Restart:
                case SelectionView.EnListModeCommand.PatternIndexChanged:
                    EvtListModeCommand?.Invoke(obj);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Keeps the current total number of stimulators and changes only the per-headstage layout,
        /// then rebuilds the selection GUI and the colors.
        /// </summary>
        public void UpdateNumberOfStimulatorsPerHeadstage(int numStimulatorsPerHeadstage, int offsetOfFirstStimulus,
            int numberOfStimulatorButtonsPerHeadstage)
        {
            UpdateNumberOfStimulators(Configuration.NumberOfStimulators, numStimulatorsPerHeadstage, offsetOfFirstStimulus, numberOfStimulatorButtonsPerHeadstage);
        }

        /// <summary>
        /// The counts are stored in Configuration before the GUI is rebuilt. Colors are recomputed
        /// afterwards because UpdateStimulatorColors takes its cycle length from
        /// NumberOfStimulatorsPerHeadstage.
        /// </summary>
        public void UpdateNumberOfStimulators(int numberOfStimulators, int numberOfStimulatorsPerHeadstage, int offsetOfFirstStimulus, int numberOfStimulatorButtonsPerHeadstage)
        {
            Configuration.NumberOfStimulators = numberOfStimulators;
            Configuration.NumberOfStimulatorsPerHeadstage = numberOfStimulatorsPerHeadstage;
            Configuration.OffsetOfFirstStimulus = offsetOfFirstStimulus;
            Configuration.NumberOfStimulatorButtonsPerHeadstage = numberOfStimulatorButtonsPerHeadstage;

            SelectionView.CreateGui(numberOfStimulators, numberOfStimulatorsPerHeadstage,
                offsetOfFirstStimulus, numberOfStimulatorButtonsPerHeadstage);

            UpdateStimulatorColors();
        }


        /// <summary>
        /// Stores the flag on that stimulator. The selection view is touched only while some
        /// stimulus is selected, and it then receives this stimulator's value. Unlike the
        /// view-driven path, no event is raised.
        /// </summary>
        public void SetExternalStimulationEnabled(int stimIndex, bool enabled)
        {
            Settings.Stimulators[stimIndex].ExternalStimulationElectrodeEnabled = enabled;
            if (selectedStimulusID != -1)
            {
                SelectionView.SetExternalStimulationEnabled(enabled);
            }
        }

        /// <summary>
        /// A change made in the selection view is stored on the selected stimulator.
        /// OnEvtExternalStimulationElectrode then refreshes stimulus availability and raises
        /// EvtExternalStimulationElectrode with the flag and the selected ID.
        /// </summary>
        private void OnSelectionViewEvtExternaStimulationEnabled(bool obj)
        {
            Settings.Stimulators[selectedStimulusID].ExternalStimulationElectrodeEnabled = obj;
            OnEvtExternalStimulationElectrode((obj, selectedStimulusID));
        }

        private void OnSelectionViewEvtGuiStateChanged(SelectionView.GuiStateChangedEventArgs e)
        {
            OnEvtSelectionGuiStateChanged(e);
        }

        /// <summary>
        /// Unhooks every handler that AddStimulator attached before clearing the dictionary, so the
        /// removed settings objects no longer call into this instance. currentStates,
        /// downloadStimulusRequired and the color map keep their entries.
        /// </summary>
        public void RemoveStimulators()
        {
            foreach (var stimulusId in Settings.Stimulators.Keys)
            {
                Settings.Stimulators[stimulusId].EvtResetFinished -= OnSettingsStimulatorEvtResetFinished;
                Settings.Stimulators[stimulusId].EvtStimulus -= OnSettingsStimulatorEvtStimulus;
                Settings.Stimulators[stimulusId].EvtMarkerPort -= OnSettingsStimulatorEvtMarkerPort;
                Settings.Stimulators[stimulusId].EvtTriggerPort -= OnSettingsStimulatorEvtTriggerPort;
                Settings.Stimulators[stimulusId].EvtFeedbackPort -= OnSettingsStimulatorEvtFeedbackPort;
                Settings.Stimulators[stimulusId].EvtStartMode -= OnSettingsStimulatorEvtStartMode;
            }

            Settings.Stimulators.Clear();
        }

        /// <summary>
        /// Creates the stimulator if its ID is unknown and sets its device parameters. The first
        /// existing stimulator's artefact suppression is read before any addition and copied onto
        /// this one, so all stimulators share one mode; with no stimulators yet it is the enum's
        /// default value. The marker port is set to -1, and AddStimulators then refreshes the
        /// selectable ports and start modes of all stimulators.
        /// </summary>
        public void SetStimulator(int id, long tick, int range, int resolution)
        {
            var artefact = default(SettingsStimulator.enArtefactSuppression);
            if (Settings.Stimulators.Values.Count > 0)
            {
                artefact = Settings.Stimulators.Values.First().ArtefactSuppression;
            }

            if (!Settings.Stimulators.ContainsKey(id))
            {
                AddStimulator(id);
            }

            var stimulator = Settings.Stimulators[id];
            FixupReadOnlyConfiguration(stimulator);
            Settings.Stimulators[id].ArtefactSuppression = artefact;

            Settings.Stimulators[id].OutputMode = outputMode;
            Settings.Stimulators[id].Tick = tick;
            Settings.Stimulators[id].Range = range;
            Settings.Stimulators[id].Resolution = resolution;
            Settings.Stimulators[id].MarkerPortID = -1;

            AddStimulators();
        }

        /// <summary>
        /// Read-only configuration is applied after CopySettingsFrom, so
        /// OutputRestriction and StimulatorProtocol from Configuration override whatever the
        /// incoming settings carry.
        /// </summary>
        public void SetStimulator(SettingsStimulator settingsStimulator)
        {
            var artefact = default(SettingsStimulator.enArtefactSuppression);
            if (Settings.Stimulators.Values.Count > 0)
            {
                artefact = Settings.Stimulators.Values.First().ArtefactSuppression;
            }

            // The incoming settings replace everything on the new or existing entry. The shared
            // artefact suppression mode read above then overwrites the copied value.
            if (!Settings.Stimulators.ContainsKey(settingsStimulator.StimulusID))
            {
                AddStimulator(settingsStimulator.StimulusID);
            }

            Settings.Stimulators[settingsStimulator.StimulusID].CopySettingsFrom(settingsStimulator);
            Settings.Stimulators[settingsStimulator.StimulusID].ArtefactSuppression = artefact;
            FixupReadOnlyConfiguration(Settings.Stimulators[settingsStimulator.StimulusID]);

            AddStimulators();
        }

        /// <summary>
        /// Removes primitives and sites from every stimulator and clears the view's selection. It
        /// then publishes the empty selection for all stimulators, with EvtSelection, and marks
        /// every ID as having no stimulus.
        /// </summary>
        public void ClearStimulatorStimuli()
        {
            foreach (var settingsStimulator in Settings.Stimulators.Values)
            {
                settingsStimulator.RemovePrimitives();
                settingsStimulator.RemoveSites();
            }

            SelectionView.ClearSelection();

            SendSelection(true, true);
            SendStimuliUpdated();
        }

        /// <summary>
        /// Creates the settings object for a new ID, applies the read-only configuration and hooks
        /// its events. It then seeds the ID's state as Disconnected and its download flag as false.
        /// Dictionary.Add throws ArgumentException for an existing ID, so callers check ContainsKey
        /// first.
        /// </summary>
        private void AddStimulator(int stimulusId)
        {
            var settingsStimulator = new SettingsStimulator(stimulusId);
            FixupReadOnlyConfiguration(settingsStimulator);
            settingsStimulator.EvtResetFinished += OnSettingsStimulatorEvtResetFinished;
            settingsStimulator.EvtStimulus += OnSettingsStimulatorEvtStimulus;
            settingsStimulator.EvtMarkerPort += OnSettingsStimulatorEvtMarkerPort;
            settingsStimulator.EvtTriggerPort += OnSettingsStimulatorEvtTriggerPort;
            settingsStimulator.EvtFeedbackPort += OnSettingsStimulatorEvtFeedbackPort;
            settingsStimulator.EvtStartMode += OnSettingsStimulatorEvtStartMode;
            Settings.Stimulators.Add(stimulusId, settingsStimulator);
            currentStates[stimulusId] = enState.Disconnected;
            downloadStimulusRequired[stimulusId] = false;
            UpdateStimulatorColors();
        }

        /// <summary>
        /// Colors follow position in key order, not the ID value. Example with four stimulators per
        /// headstage and eight stimulators: positions 0 to 3 take green, blue, red and the fourth
        /// palette entry, and positions 4 to 7 repeat that cycle. When individual colors are
        /// disabled in Configuration, every stimulator gets blue. The overlay receives the rebuilt
        /// map.
        /// </summary>
        private void UpdateStimulatorColors()
        {
            stimulatorIDtoColor.Clear();
            var workingAvailableColors = new List<Color>(availableColors);
            var counter = 0;
            foreach (var key in Settings.Stimulators.Keys.ToList())
            {
                // The modulo restarts the palette at each headstage boundary. The Count check
                // sends positions past the four entries to blue; for example, with six per
                // headstage, positions 4 and 5 are blue.
                var colorArrayIndex = counter % Configuration.NumberOfStimulatorsPerHeadstage;
                if (Configuration.UseIndividualStimulusColorsInDefinitionViewDisplays &&
                    workingAvailableColors.Count > colorArrayIndex)
                {
                    stimulatorIDtoColor.Add(key, workingAvailableColors[colorArrayIndex]);
                }
                else
                {
                    stimulatorIDtoColor.Add(key, Color.Blue);
                }

                ++counter;
            }

            StimulusOverlayView.SetTraceColors(stimulatorIDtoColor);
        }

        /// <summary>
        /// Returns a snapshot of the color map as alpha, red, green and blue bytes per stimulus ID.
        /// </summary>
        public Dictionary<int, (byte alpha, byte red, byte green, byte blue)> GetStimulationToolColors()
        {
            return stimulatorIDtoColor.ToDictionary(kv => kv.Key, kv => (kv.Value.A, kv.Value.R, kv.Value.G, kv.Value.B));
        }

        /// <summary>
        /// Clears the overlay and assigns traces only to IDs of the current headstage that actually
        /// have a stimulator, so configured IDs that were never added are skipped.
        /// </summary>
        private void UpdateStimulusOverlay()
        {
            StimulusOverlayView.ClearGrid();
            var headstageStimIndexes = GetStimulatorIDsOfCurrentHeadstage(currentHeadstageIndex);
            var headstageStimIndexesWithAvailableStimulator = new List<int>();
            foreach (var index in headstageStimIndexes)
            {
                if (Settings.Stimulators.ContainsKey(index))
                {
                    headstageStimIndexesWithAvailableStimulator.Add(index);
                }
            }

            StimulusOverlayView.SetTraceColoursByStimulusID(headstageStimIndexesWithAvailableStimulator);
        }

        /// <summary>
        /// Each ID is OffsetOfFirstStimulus + headstage × NumberOfStimulatorsPerHeadstage + button
        /// + 1. Example: offset 0, four per headstage and headstage 1 give 5, 6, 7, 8. An index
        /// outside 0 to NumberOfStimulatorGroups − 1 yields an empty list, because the outer loop
        /// visits every group but only the matching one adds IDs.
        /// </summary>
        private List<int> GetStimulatorIDsOfCurrentHeadstage(int headstageIndex)
        {
            var numStimulatorButtonsInUse = Configuration.NumberOfStimulatorsPerHeadstage;
            var stimIndexes = new List<int>();
            for (var headStageIndex = 0; headStageIndex < Configuration.NumberOfStimulatorGroups; ++headStageIndex)
            {
                for (var stimButton = 0; stimButton < numStimulatorButtonsInUse; ++stimButton)
                {
                    if (headStageIndex == headstageIndex)
                    {
                        stimIndexes.Add(Configuration.OffsetOfFirstStimulus +
                                        headStageIndex * Configuration.NumberOfStimulatorsPerHeadstage + stimButton +
                                        1);
                    }
                }
            }

            return stimIndexes;
        }

        /// <summary>
        /// Gives every stimulator the range and resolution of the active output mode and stores
        /// both pairs in Settings. OnSelectionViewEvtModeChanged reads those stored pairs when the
        /// mode switches later.
        /// </summary>
        public void SetOutputCapabilities(int currentRange, int currentResolution, int voltageRange,
            int voltageResolution)
        {
            var restrictionError = false;
            foreach (var setting in Settings.Stimulators.Values)
            {
                if (outputMode == enOutputMode.Current)
                {
                    if (!setting.IsWithinRange(currentRange)) restrictionError = true;
                }
                else if (outputMode == enOutputMode.Voltage && !setting.IsWithinRange(voltageRange)) restrictionError = true;

                switch (outputMode)
                {
                    case enOutputMode.Current:
                        setting.Range = currentRange;
                        setting.Resolution = currentResolution;
                        break;
                    case enOutputMode.Voltage:
                        setting.Range = voltageRange;
                        setting.Resolution = voltageResolution;
                        break;
                }
            }

            Settings.CurrentRange = currentRange;
            Settings.CurrentResolution = currentResolution;
            Settings.VoltageRange = voltageRange;
            Settings.VoltageResolution = voltageResolution;
        }

        /// <summary>
        /// Stores the flag and shows it in both views. Palette visibility also depends on the
        /// selected stimulus; see UpdatePaletteVisibility.
        /// </summary>
        public void SetListMode(bool enabled)
        {
            Settings.ListModeEnabled = enabled;
            UpdatePaletteVisibility();
            SelectionView.SetListModeActive(enabled);

            StimulusDefinitionView.SetListModeActive(enabled);
        }

        public void ResetListModeAfterDeviceArrival()
        {
            SelectionView.ResetListModeAfterDeviceArrival();
        }

        /// <summary>
        /// Moves the view to the given pattern while EvtSelection is suppressed, so a pattern index
        /// reported by the host is not echoed back as a selection. The flag is cleared right after
        /// the call, so only a switch raised during it is affected.
        /// </summary>
        public void UpdateListModeCurrentPatternIndex(int index)
        {
            doNotSendListModePatternIndexChanged = true;
            SelectionView.UpdateListModeCurrentPatternIndex(index);
            doNotSendListModePatternIndexChanged = false;
        }

        /// <summary>
        /// The palette is hidden only when list mode is on and the selected stimulus ID is anything
        /// other than 1. With list mode off it is shown.
        /// </summary>
        private void UpdatePaletteVisibility()
        {
            var listModeEnabled = Settings.ListModeEnabled;

            if (!listModeEnabled)
                StimulusDefinitionView.PalVisibleForListMode(true);
            else if (selectedStimulusID == 1)
                StimulusDefinitionView.PalVisibleForListMode(true);
            else
                StimulusDefinitionView.PalVisibleForListMode(false);
        }

        /// <summary>
        /// After one stimulator is reset, the read-only configuration is applied again on top of
        /// whatever the reset left. The selection and stimulus availability of all stimulators are
        /// then published again.
        /// </summary>
        private void OnSettingsStimulatorEvtResetFinished(SettingsStimulator obj)
        {
            SettingsStimulator stimulator = obj;
            FixupReadOnlyConfiguration(stimulator);
            SendSelection(true, true);
            SendStimuliUpdated();
        }

        /// <summary>
        /// Refreshes the selectable marker ports, start modes, trigger ports and feedback ports of
        /// every stimulator from Configuration, in that order. With no stimulators it does nothing.
        /// </summary>
        private void AddStimulators()
        {
            var numStimulators = Settings.Stimulators.Count;
            if (numStimulators > 0)
            {
                var availableMarkerPortIDs = Configuration.SelectableMarkerPortIDs;
                SetSelectableMarkerPortIDs(availableMarkerPortIDs);

                var availableModes = Configuration.SelectableStartModes;
                SetSelectableStartModes(availableModes);

                var availableTriggerPortIDs = Configuration.SelectableDigitalInputBits;
                SetSelectableTriggerPortIDs(availableTriggerPortIDs);

                var availableFeedbackPortIDs = Configuration.SelectableFeedbackPortIDs;
                SetSelectableFeedbackPortIDs(availableFeedbackPortIDs);
            }
        }

        /// <summary>
        /// Copies the acquisition tick to the stimulators present now; stimulators added later do
        /// not receive it from this call.
        /// </summary>
        public void SetDataAcquisitionTick(long dataAcquisitionTick)
        {
            foreach (var settingsStimulator in Settings.Stimulators.Values)
            {
                settingsStimulator.DataAcquisitionTick = dataAcquisitionTick;
            }
        }

        /// <summary>
        /// Stores the path in Configuration and passes the same value to both views.
        /// </summary>
        public void SetPathToStimulusFiles(string pathToStimulusFiles)
        {
            Configuration.PathToStimulusPatternFiles = pathToStimulusFiles;
            StimulusDefinitionView.PathToStimulusPatternFiles = Configuration.PathToStimulusPatternFiles;
            SelectionView.PathToStimulusPatternFiles = Configuration.PathToStimulusPatternFiles;
        }

        /// <summary>
        /// Example: ports [1,2,3], stimulator A on port 2 and B on -1. The working list becomes
        /// [1,3], A is offered [1,2,3] and B is offered [1,3]. A port held by one stimulator is
        /// therefore not offered to another.
        /// </summary>
        public void SetSelectableMarkerPortIDs(List<int> markerPortIDs)
        {
            Configuration.SelectableMarkerPortIDs = new List<int>(markerPortIDs);
            var workingAvailableMarkerPortIDs = new List<int>(markerPortIDs);
            // Remove all ports which are already selected by a stimulator
            foreach (var stimulator1 in Settings.Stimulators.Values)
            {
                if (workingAvailableMarkerPortIDs.Contains(stimulator1.MarkerPortID))
                {
                    workingAvailableMarkerPortIDs.Remove(stimulator1.MarkerPortID);
                }
            }

            foreach (var stimulator2 in Settings.Stimulators.Values)
            {
                // Add again my selected port
                var individualPortIdList = new List<int>(workingAvailableMarkerPortIDs);
                if (markerPortIDs.Contains(stimulator2.MarkerPortID))
                {
                    individualPortIdList.Add(stimulator2.MarkerPortID);
                    individualPortIdList.Sort();
                }

                stimulator2.SelectableMarkerPortIDs = individualPortIdList;
            }

            // Runs after every offer is built, so the check sees the final lists. A stimulator
            // whose port is neither -1 nor in its own offer triggers a message box, then falls
            // back to its first offered port, or to -1 when none is left.
            foreach (var stimulator in Settings.Stimulators.Values)
            {
                if (!stimulator.SelectableMarkerPortIDs.Contains(stimulator.MarkerPortID) &&
                    stimulator.MarkerPortID != -1)
                {
                    MessageBox.Show("Incorrect MarkerPortID. Please reset value.");
                    if (stimulator.SelectableMarkerPortIDs.Count > 0)
                    {
                        stimulator.MarkerPortID = stimulator.SelectableMarkerPortIDs[0];
                    }
                    else
                    {
                        stimulator.MarkerPortID = -1;
                    }
                }
            }

            // Only the selected stimulator is pushed to the definition view, together with its
            // trace color.
            if (Settings.Stimulators.ContainsKey(selectedStimulusID))
            {
                StimulusDefinitionView.UpdateSettingsForStimulator(Settings.Stimulators[selectedStimulusID],
                    stimulatorIDtoColor[selectedStimulusID]);
            }
        }

        /// <summary>
        /// Unknown IDs are ignored. The definition view is refreshed only when the changed
        /// stimulator is the selected one.
        /// </summary>
        public void SetSelectedMarkerPortID(int stimulatorID, int markerPortID)
        {
            if (Settings.Stimulators.ContainsKey(stimulatorID))
            {
                Settings.Stimulators[stimulatorID].MarkerPortID = markerPortID;
                if (stimulatorID == selectedStimulusID)
                {
                    StimulusDefinitionView.UpdateSettingsForStimulator(Settings.Stimulators[stimulatorID],
                        stimulatorIDtoColor[stimulatorID]);
                }
            }
        }

        /// <summary>
        /// Each stimulator gets its own copy of the allowed trigger ports, and a port that is no
        /// longer allowed is reset to -1.
        /// </summary>
        private void SetSelectableTriggerPortIDs(List<int> availableTriggerPortIDs)
        {
            foreach (var stimulator in Settings.Stimulators.Values)
            {
                stimulator.SelectableTriggerPortIDs = new List<int>(availableTriggerPortIDs);
                if (!availableTriggerPortIDs.Contains(stimulator.TriggerPortID))
                {
                    stimulator.TriggerPortID = -1;
                }
            }
        }

        /// <summary>
        /// Same rule for feedback ports: each stimulator gets its own copy of the list, and a port
        /// that is no longer allowed becomes -1.
        /// </summary>
        private void SetSelectableFeedbackPortIDs(List<int> availableFeedbackPortIDs)
        {
            foreach (var stimulator in Settings.Stimulators.Values)
            {
                stimulator.SelectableFeedbackPortIDs = new List<int>(availableFeedbackPortIDs);
                if (!availableFeedbackPortIDs.Contains(stimulator.FeedbackPortID))
                {
                    stimulator.FeedbackPortID = -1;
                }
            }
        }

        /// <summary>
        /// A start mode that is still allowed is kept. Otherwise Manual is chosen if allowed, or
        /// else the first allowed mode. With an empty list the current mode stays unchanged.
        /// </summary>
        private void SetSelectableStartModes(List<SettingsStimulator.enStartMode> availableStartModes)
        {
            foreach (var stimulator in Settings.Stimulators.Values)
            {
                stimulator.SetSelectableStartModes(availableStartModes);
                if (availableStartModes.Contains(stimulator.StartMode))
                {
                    continue;
                }

                if (availableStartModes.Contains(SettingsStimulator.enStartMode.Manual))
                {
                    stimulator.StartMode = SettingsStimulator.enStartMode.Manual;
                    continue;
                }

                if (availableStartModes.Count > 0)
                {
                    stimulator.StartMode = availableStartModes[0];
                }
            }
        }

        /// <summary>
        /// Pushes Configuration into the views during construction. ReadArtefactSuppressionMode
        /// runs before outputMode is tested because that call also sets outputMode from the first
        /// stimulator. In current mode, dedicated electrodes are disabled in the selection view.
        /// </summary>
        private void SetupView()
        {
            StimulusDefinitionView.InitializePalettePanel(Configuration.SupportedPrimitives);
            StimulusDefinitionView.SetMarkerPortVisibility(Configuration.ShowMarkerPort);
            StimulusDefinitionView.SetStartStimulusModeVisible(Configuration.ShowDlgStimulusDefinitionStartStimulusMode);

            // The definition view is editable only while a stimulus is selected; during
            // construction selectedStimulusID is still -1, so it starts inactive.
            StimulusDefinitionView.SetStimulusDefinitionActive(selectedStimulusID >= 0);
            StimulusDefinitionView.SetColors(
                Configuration.ColorPanel,
                Configuration.ColorToolBar,
                Configuration.ColorDisplayBackground,
                Configuration.ColorDisplayForeground,
                Configuration.ShowDisplayGrid);
            StimulusDefinitionView.LineWidthPrimitive = Configuration.LineWidthPrimitive;
            StimulusDefinitionView.LineWidthStimulus = Configuration.LineWidthSeriesStimulus;
            StimulusDefinitionView.LineWidthSync = Configuration.LineWidthSeriesMarker;
            StimulusDefinitionView.PathToStimulusPatternFiles = Configuration.PathToStimulusPatternFiles;
            SelectionView.PathToStimulusPatternFiles = Configuration.PathToStimulusPatternFiles;

            // Any dock value other than the four listed leaves the toolbar dock as it is; the same
            // holds for the selection view switch below.
            switch (Configuration.DockPositionStimulusDefinitionViewToolBar)
            {
                case ConfigStimulationTool.EnDockPosition.Bottom:
                    StimulusDefinitionView.SetToolbarDock(DockStyle.Bottom);
                    break;
                case ConfigStimulationTool.EnDockPosition.Top:
                    StimulusDefinitionView.SetToolbarDock(DockStyle.Top);
                    break;
                case ConfigStimulationTool.EnDockPosition.Left:
                    StimulusDefinitionView.SetToolbarDock(DockStyle.Left);
                    break;
                case ConfigStimulationTool.EnDockPosition.Right:
                    StimulusDefinitionView.SetToolbarDock(DockStyle.Right);
                    break;
            }

            StimulusOverlayView.ApplyColorSettingsToGraph(Configuration.ColorDisplayBackground,
                Configuration.ColorDisplayForeground, Configuration.ShowDisplayGrid);
            StimulusOverlayView.LineWidth = Configuration.LineWidthSeriesOverlay;

            SelectionView.AdjustGuiSettings();
            var suppressionMode = ReadArtefactSuppressionMode();

            if (outputMode == enOutputMode.Current)
            {
                SelectionView.DedicatedElectrodesAllowed = false;
            }

            SettingsView.SetArtefactSuppressionMode(suppressionMode);
            SettingsView.SetOutputMode(outputMode);
            SettingsView.SetButtonRestrictionEnabled(Settings.BlockUserInputWhileRecording);
            switch (Configuration.DockPositionElectrodeSelectionViewToolBar)
            {
                case ConfigStimulationTool.EnDockPosition.Bottom:
                    SelectionView.SetToolbarDock(DockStyle.Bottom);
                    break;
                case ConfigStimulationTool.EnDockPosition.Top:
                    SelectionView.SetToolbarDock(DockStyle.Top);
                    break;
                case ConfigStimulationTool.EnDockPosition.Left:
                    SelectionView.SetToolbarDock(DockStyle.Left);
                    break;
                case ConfigStimulationTool.EnDockPosition.Right:
                    SelectionView.SetToolbarDock(DockStyle.Right);
                    break;
            }

            StimulusDefinitionView.SetLabels(
                Configuration.DigitalInputLabel,
                Configuration.DigitalOutputLabel,
                Configuration.FeedbackLabel
            );

            SelectionView.SetDownloadAndStartOptionEnabled(Configuration.DownloadAndStart);
        }

        /// <summary>
        /// Copies layout, count and display settings into SelectionView.Settings. The constructor
        /// calls it right after SelectionView is created, before the other views exist.
        /// </summary>
        private void SetupViewElements()
        {
            SelectionView.SetActivityMapEnabled(Configuration.ShowSelectionViewButtonDisplayActivityMap);
            SelectionView.SetStimulationChannelArtefactSuppressionEnabled(Configuration.ShowSelectionViewButtonArtefactSuppression);
            SelectionView.SetSettingsButtonEnabled(Configuration.ShowSelectionViewButtonSettings);
            SelectionView.SetDefineStimButtonEnabled(Configuration.ShowSelectionViewButtonDefineStimulus);
            SelectionView.Settings.AutoSizeElements = Configuration.ElectrodeAutoSize;
            SelectionView.Settings.LabelsOnElectrodeVisible = Configuration.LabelsOnElectrodeVisible;
            SelectionView.Settings.ElectrodeLabelFontSize = Configuration.ElectrodeLabelFontSize;
            SelectionView.Settings.ElementSize = new Size(Configuration.ElectrodeSize, Configuration.ElectrodeSize);
            SelectionView.Settings.GridStyle = Configuration.ElectrodeStyle;
            SelectionView.Settings.NumberOfStimulators = Configuration.NumberOfStimulators;
            SelectionView.Settings.NumberOfStimulatorGroups = Configuration.NumberOfStimulatorGroups;
            SelectionView.Settings.NumberOfStimulatorsPerHeadstage = Configuration.NumberOfStimulatorsPerHeadstage;
            SelectionView.Settings.NumberOfStimulatorButtonsPerHeadstage =
                Configuration.NumberOfStimulatorButtonsPerHeadstage;
            SelectionView.Settings.OffsetOfFirstStimulus = Configuration.OffsetOfFirstStimulus;
            SelectionView.Settings.HasNoElectrodeLayoutGrid = Configuration.HasNoElectrodeLayoutGrid;
            SelectionView.Settings.ExternalStimulationPanelVisible = Configuration.ExternalStimulationPanelVisible;

            SelectionView.Settings.MeaLayoutTitlePanelVisible = Configuration.MeaLayoutTitlePanelVisible;

            SelectionView.Settings.MaxNumberOfListModePatterns = Configuration.MaxNumberOfListModePatterns;

            SelectionView.SetBackgroundColors(Configuration.ColorPanel, Configuration.ColorToolBar);
        }

        /// <summary>
        /// Uses the headstage's first ID to stand for the whole headstage. First() throws
        /// InvalidOperationException when the headstage has no IDs, and that ID must exist in
        /// Settings.Stimulators.
        /// </summary>
        private SettingsStimulator.enArtefactSuppression ReadArtefactSuppressionModeOfHeadstage(int headstageIndex)
        {
            var id = GetStimulatorIDsOfCurrentHeadstage(headstageIndex).First();
            return ReadArtefactSuppressionMode(id);
        }

        /// <summary>
        /// With no stimulators it returns DedicatedAndBlanking. Otherwise it takes the mode of the
        /// given ID, or of the first stimulator for -1, and reduces it for current output:
        /// Dedicated becomes None and DedicatedAndBlanking becomes Blanking. The stored stimulator
        /// values are left unchanged; only the returned mode is reduced.
        /// </summary>
        private SettingsStimulator.enArtefactSuppression ReadArtefactSuppressionMode(int stimulusId = -1)
        {
            if (Settings.Stimulators == null || Settings.Stimulators.Count <= 0 ||
                Settings.Stimulators.Values.First() == null)
            {
                return SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking;
            }

            var suppressionMode = stimulusId == -1 ? Settings.Stimulators.Values.First().ArtefactSuppression : Settings.Stimulators[stimulusId].ArtefactSuppression;
            // Side effect: the shared outputMode is refreshed from the first stimulator on every
            // call that finds stimulators.
            outputMode = Settings.Stimulators.Values.First().OutputMode;
            if (outputMode == enOutputMode.Current)
            {
                if (suppressionMode == SettingsStimulator.enArtefactSuppression.Dedicated)
                {
                    suppressionMode = SettingsStimulator.enArtefactSuppression.None;
                }
                else if (suppressionMode == SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking)
                {
                    suppressionMode = SettingsStimulator.enArtefactSuppression.Blanking;
                }
            }

            return suppressionMode;
        }

        /// <summary>
        /// Rebuilds the selection view for a new layout and headstage. Channel IDs are collected
        /// first because SendSelection filters by them, and list-mode data is cleared before the
        /// view reads it. The selection is published for all stimulators without EvtSelection. Then
        /// the headstage index is stored and used by the overlay, the display refresh and the
        /// artefact-suppression lookup that follow.
        /// </summary>
        public void SetLayout(List<InfoSite> layout, string meaID, string meaName = "", Dictionary<int, string> stimulatorNames = null, int headstageIndex = 0)
        {
            displayChannelIDs.Clear();
            foreach (var site in layout)
            {
                displayChannelIDs.Add(site.ID);
            }

            // Uses the headstageIndex argument because currentHeadstageIndex is updated only
            // further down.
            var headstageStimIndexes = GetStimulatorIDsOfCurrentHeadstage(headstageIndex);
            Settings.ListModeData.Clear();

            SelectionView.InitializeSelectionView(layout, meaID, meaName, stimulatorNames, headstageStimIndexes, Configuration.ScuInfo);
            SelectionView.SetListModePattern();

            SendSelection(true, false);
            SendStimuliUpdated();
            
            currentHeadstageIndex = headstageIndex;
            UpdateStimulusOverlay();

            // Each stimulus of the headstage is recomputed for display only; the flag keeps these
            // updates from marking a download as pending. Every ID here must exist in
            // Settings.Stimulators.
            foreach (var index in headstageStimIndexes)
            {
                updateStimulusForDisplays = true;
                Settings.Stimulators[index].UpdateStimulus();
                updateStimulusForDisplays = false;
            }

            // The headstage's first stimulator decides which suppression mode the settings view
            // shows.
            var suppressionMode = ReadArtefactSuppressionModeOfHeadstage(headstageIndex);
            SettingsView.SetArtefactSuppressionMode(suppressionMode);
            if (selectedStimulusID != -1)
            {
                SelectionView.SetExternalStimulationEnabled(Settings.Stimulators[selectedStimulusID].ExternalStimulationElectrodeEnabled);
            }
        }

        public void ClearLayout()
        {
            displayChannelIDs.Clear();
            SelectionView.ResetSelectionView();
        }

        public void SetActivityMap(Image image)
        {
            SelectionView.SetGridBackgroundImage(image);
        }

        /// <summary>
        /// Unknown IDs are ignored. A successful download clears the pending flag, since required =
        /// !downloaded. For the selected stimulus the definition view gets the same value, matching
        /// the rule that the button is active when nothing is pending.
        /// </summary>
        public void SetDownloadState(int stimulatorID, bool downloadedStimulusToStg)
        {
            if (!downloadStimulusRequired.ContainsKey(stimulatorID))
                return;
            downloadStimulusRequired[stimulatorID] = !downloadedStimulusToStg;
            if (stimulatorID == selectedStimulusID)
            {
                StimulusDefinitionView.SetDownloadStimulusButtonActive(downloadedStimulusToStg);
            }
        }

        /// <summary>
        /// Reports whether a download is still pending; unknown IDs report false.
        /// </summary>
        public bool GetDownloadState(int stimulatorID)
        {
            if (!downloadStimulusRequired.ContainsKey(stimulatorID))
                return false;
            return downloadStimulusRequired[stimulatorID];
        }

        /// <summary>
        /// Snapshot of every ID's pending-download flag, in the dictionary's enumeration order.
        /// </summary>
        public List<(int, bool)> GetAllDownloadStates()
        {
            var returnList = new List<(int, bool)>();
            foreach (var kv in downloadStimulusRequired)
            {
                returnList.Add((kv.Key, kv.Value));
            }

            return returnList;
        }

        /// <summary>
        /// Keeps known IDs that have a target: at least one site, or the external stimulation
        /// electrode enabled. Example: [1,2,9], where 2 has neither and 9 is unknown, gives [1].
        /// </summary>
        public List<int> CheckActiveStimulusIds(List<int> stimulusIDs)
        {
            var returnList = new List<int>();
            foreach (var id in stimulusIDs)
            {
                if (!Settings.Stimulators.ContainsKey(id))
                    continue;
                if (Settings.Stimulators[id].Sites.Count <= 0)
                {
                    if (!Settings.Stimulators[id].ExternalStimulationElectrodeEnabled)
                    {
                        continue;
                    }
                }

                returnList.Add(id);
            }

            return returnList;
        }

        /// <summary>
        /// Applies one state to every ID already tracked. It then reuses the dictionary overload,
        /// passing currentStates itself.
        /// </summary>
        public void SetStimulatorState(enState stateForAllStimulators)
        {
            foreach (var id in currentStates.Keys.ToList())
            {
                currentStates[id] = stateForAllStimulators;
            }

            SetStimulatorState(currentStates);
        }

        /// <summary>
        /// Untracked IDs are ignored. The view receives one state per slot from
        /// OffsetOfFirstStimulus + 1 to OffsetOfFirstStimulus + NumberOfStimulators, with
        /// Disconnected where no state exists. Example: offset 0, three stimulators and states for
        /// 1 and 3 give [s1, Disconnected, s3]. The definition view follows only when the selected
        /// ID is in the incoming dictionary.
        /// </summary>
        public void SetStimulatorState(Dictionary<int, enState> stimulatorStates)
        {
            foreach (var id in stimulatorStates.Keys.ToList())
            {
                if (!currentStates.ContainsKey(id))
                    continue;
                currentStates[id] = stimulatorStates[id];
            }

            var states = new List<enState>();
            var idList = currentStates.Keys.ToList();
            idList.Sort();
            for (var index = 1 + Configuration.OffsetOfFirstStimulus;
                index <= Configuration.NumberOfStimulators + Configuration.OffsetOfFirstStimulus;
                ++index)
            {
                if (idList.Contains(index))
                {
                    states.Add(currentStates[index]);
                    idList.Remove(index);
                }
                else
                    states.Add(enState.Disconnected);
            }

            SelectionView.SetStimulatorStates(states);
            if (selectedStimulusID >= 0 && stimulatorStates.ContainsKey(selectedStimulusID))
            {
                StimulusDefinitionView.ApplyState(stimulatorStates[selectedStimulusID]);
            }
        }

        /// <summary>
        /// Sets the mode on the stimulators of every headstage, unlike the view-driven handler,
        /// which acts on the current headstage only. No selection event is raised.
        /// </summary>
        public void SetArtefactSuppression(SettingsStimulator.enArtefactSuppression artefactSuppression)
        {
            foreach (var stimulator in Settings.Stimulators.Values)
            {
                stimulator.ArtefactSuppression = artefactSuppression;
            }

            SelectionView.SetArtefactSuppressionMode(artefactSuppression);
        }

        /// <summary>
        /// Stores the three permissions for later stimulus selections and applies them at once; the
        /// definition view is editable only while setup is allowed.
        /// </summary>
        public void AllowUserInput(bool setupStg, bool startStg, bool stopStg)
        {
            setupStgAllowed = setupStg;
            startStgAllowed = startStg;
            stopStgAllowed = stopStg;
            SelectionView.SetAllowUserInput(setupStgAllowed, startStgAllowed, stopStgAllowed);
            StimulusDefinitionView.SetStimulusDefinitionActive(setupStg);
        }

        /// <summary>
        /// Caches the samples and shows them in the definition view only when the ID is selected. A
        /// non-empty pattern is rendered in the overlay with that stimulator's settings, which must
        /// therefore exist. An empty pattern is cached but leaves the overlay unchanged.
        /// </summary>
        public void SetUnrolledStimulus(int stimulusID, List<DataPoint> pattern)
        {
            if (unrolledStimuli.ContainsKey(stimulusID))
            {
                unrolledStimuli[stimulusID] = pattern;
            }
            else
            {
                unrolledStimuli.Add(stimulusID, pattern);
            }

            if (stimulusID == selectedStimulusID)
            {
                StimulusDefinitionView.SetStimulusSamples(stimulusID, pattern);
            }

            if (pattern.Count != 0)
            {
                StimulusOverlayView.RenderPlot(pattern, Settings.Stimulators[stimulusID]);
            }
        }

        /// <summary>
        /// Caches the marker samples like SetUnrolledStimulus but draws them only for the selected
        /// stimulus; the overlay is not updated.
        /// </summary>
        public void SetUnrolledMarker(int stimulusID, List<DataPoint> pattern)
        {
            if (unrolledMarker.ContainsKey(stimulusID))
            {
                unrolledMarker[stimulusID] = pattern;
            }
            else
            {
                unrolledMarker.Add(stimulusID, pattern);
            }

            if (stimulusID != selectedStimulusID)
                return;

            StimulusDefinitionView.DrawSync(stimulusID, pattern);
        }

        /// <summary>
        /// Unhooks every stimulator before the settings reset, so changes made during the reset are
        /// not handled here. OnSettingsEvtResetFinished hooks the resulting stimulators again.
        /// </summary>
        private void OnSettingsEvtResetStarting(SettingsStimulationTool obj)
        {
            foreach (var stimulusID in Settings.Stimulators.Keys)
            {
                Settings.Stimulators[stimulusID].EvtResetFinished -= OnSettingsStimulatorEvtResetFinished;
                Settings.Stimulators[stimulusID].EvtStimulus -= OnSettingsStimulatorEvtStimulus;
                Settings.Stimulators[stimulusID].EvtMarkerPort -= OnSettingsStimulatorEvtMarkerPort;
                Settings.Stimulators[stimulusID].EvtTriggerPort -= OnSettingsStimulatorEvtTriggerPort;
                Settings.Stimulators[stimulusID].EvtFeedbackPort -= OnSettingsStimulatorEvtFeedbackPort;
                Settings.Stimulators[stimulusID].EvtStartMode -= OnSettingsStimulatorEvtStartMode;
            }
        }

        /// <summary>
        /// Restores consistency after a settings reset. It rehooks every stimulator, reapplies its
        /// read-only configuration and adds missing state and download entries. It then recomputes
        /// each stimulus, recolors, restores suppression mode, output mode, start modes and list
        /// mode in the views, and republishes. Settings.Stimulators must not be empty, because the
        /// first entry is read for the suppression mode.
        /// </summary>
        private void OnSettingsEvtResetFinished(SettingsStimulationTool obj)
        {
            foreach (var stimulusID in Settings.Stimulators.Keys)
            {
                var settingsStimulator = Settings.Stimulators[stimulusID];
                FixupReadOnlyConfiguration(settingsStimulator);
                Settings.Stimulators[stimulusID].EvtResetFinished += OnSettingsStimulatorEvtResetFinished;
                Settings.Stimulators[stimulusID].EvtStimulus += OnSettingsStimulatorEvtStimulus;
                Settings.Stimulators[stimulusID].EvtMarkerPort += OnSettingsStimulatorEvtMarkerPort;
                Settings.Stimulators[stimulusID].EvtTriggerPort += OnSettingsStimulatorEvtTriggerPort;
                Settings.Stimulators[stimulusID].EvtFeedbackPort += OnSettingsStimulatorEvtFeedbackPort;
                Settings.Stimulators[stimulusID].EvtStartMode += OnSettingsStimulatorEvtStartMode;

                if (!currentStates.ContainsKey(stimulusID))
                {
                    currentStates.Add(stimulusID, enState.Disconnected);
                }

                if (!downloadStimulusRequired.ContainsKey(stimulusID))
                {
                    downloadStimulusRequired.Add(stimulusID, false);
                }

                // Unlike the display refreshes, this call runs without updateStimulusForDisplays,
                // so a stimulus event raised here marks the ID as needing a download.
                Settings.Stimulators[stimulusID].UpdateStimulus();
            }

            UpdateStimulatorColors();
            UpdateStimulusOverlay();

            // Reading the mode also refreshes outputMode from the first stimulator, and the lines
            // below depend on that.
            var suppressionMode =
                ReadArtefactSuppressionMode(Settings.Stimulators.First().Value
                    .StimulusID);
            SelectionView.SetArtefactSuppressionMode(suppressionMode);
            if (outputMode == enOutputMode.Current)
            {
                SelectionView.DedicatedElectrodesAllowed = false;
            }

            SettingsView.SetArtefactSuppressionMode(suppressionMode);
            SettingsView.SetOutputMode(outputMode);
            SettingsView.SetButtonRestrictionEnabled(Settings.BlockUserInputWhileRecording);

            // Slots from OffsetOfFirstStimulus + 1 onward that have no stimulator are shown as
            // Manual.
            var startModeByStimulusID =
                new Dictionary<int, SettingsStimulator.enStartMode>();
            for (var stimulatorIndex = 1 + Configuration.OffsetOfFirstStimulus; stimulatorIndex <= Configuration.NumberOfStimulators + Configuration.OffsetOfFirstStimulus; ++stimulatorIndex)
            {
                if (Settings.Stimulators.ContainsKey(stimulatorIndex))
                {
                    startModeByStimulusID.Add(stimulatorIndex, Settings.Stimulators[stimulatorIndex].StartMode);
                }
                else
                {
                    startModeByStimulusID.Add(stimulatorIndex, SettingsStimulator.enStartMode.Manual);
                }
            }

            SelectionView.InitializeStimulatorStartModes(startModeByStimulusID);
            // After a reset, every stimulator with at least one primitive is flagged for download,
            // whatever its earlier flag was.
            foreach (var stimulusID in Settings.Stimulators.Keys)
            {
                if (Settings.Stimulators[stimulusID].GetPrimitiveCount() > 0)
                {
                    downloadStimulusRequired[stimulusID] = true;
                }
            }

            // List mode is restored from Settings.ListModeData. The view takes over that data
            // before the pattern is applied and the mode is activated.
            if (Settings.ListModeEnabled)
            {
                UpdatePaletteVisibility();
                SelectionView.ListModeData = Settings.ListModeData;
                SelectionView.SetListModePattern();

                SelectionView.SetListModeActive(true);
                StimulusDefinitionView.SetListModeActive(true);
            }

            SendStimuliUpdated();
            AddStimulators();
            SendSelection(true, true);
            SendStimuliUpdated();
        }

        public List<int> GetStimulatorIDs()
        {
            return Settings.Stimulators.Keys.ToList();
        }

        /// <summary>
        /// Handles each stimulus change. Outside display refreshes it marks a download as pending.
        /// For the selected stimulus it updates the download button, which is active when nothing
        /// is pending. It then forwards the event, refreshes which IDs have a stimulus, and sets
        /// the view's external-electrode toggle from the changed stimulator, even when that
        /// stimulator is not the selected one.
        /// </summary>
        private void OnSettingsStimulatorEvtStimulus(SettingsStimulator.StimulusEventArgs obj)
        {
            if (!updateStimulusForDisplays)
            {
                downloadStimulusRequired[obj.StimulusID] = true;
            }

            if (obj.StimulusID == selectedStimulusID)
            {
                StimulusDefinitionView.SetDownloadStimulusButtonActive(!downloadStimulusRequired[obj.StimulusID]);
            }

            EvtStimulus?.Invoke(obj);

            SendStimuliUpdated();
            SelectionView.SetExternalStimulationEnabled(Settings.Stimulators[obj.StimulusID].ExternalStimulationElectrodeEnabled);
        }

        /// <summary>
        /// On any marker port change, each stimulator is offered the configured ports minus those
        /// held by every other stimulator. Example: configured [1,2,3], A on 1 and B on 3: A is
        /// offered [1,2] and B [2,3]. The event is then forwarded.
        /// </summary>
        private void OnSettingsStimulatorEvtMarkerPort(SettingsStimulator.MarkerPortEventArgs e)
        {
            foreach (var stimulator1ID in Settings.Stimulators.Keys)
            {
                Settings.Stimulators[stimulator1ID].SelectableMarkerPortIDs =
                    new List<int>(Configuration.SelectableMarkerPortIDs);
                foreach (var stimulator2ID in Settings.Stimulators.Keys)
                {
                    if (stimulator1ID != stimulator2ID)
                        Settings.Stimulators[stimulator1ID].SelectableMarkerPortIDs.Remove(Settings
                            .Stimulators[stimulator2ID].MarkerPortID);
                }
            }

            if (EvtMarkerPort != null)
                EvtMarkerPort(e);
        }

        private void OnSettingsStimulatorEvtTriggerPort(SettingsStimulator.TriggerPortEventArgs e)
        {
            if (EvtTriggerPort != null)
                EvtTriggerPort(e);
        }

        private void OnSettingsStimulatorEvtFeedbackPort(SettingsStimulator.FeedbackPortEventArgs e)
        {
            if (EvtFeedbackPort != null)
                EvtFeedbackPort(e);
        }

        /// <summary>
        /// Rebuilds the start-mode map for the selection view. Every slot from
        /// OffsetOfFirstStimulus + 1 onward starts with the enum's default value, then each
        /// stimulator's actual mode overwrites its slot; IDs outside that range are added by the
        /// indexer.
        /// </summary>
        private void OnSettingsStimulatorEvtStartMode(SettingsStimulator.StartModeEventArgs e)
        {
            var startModePerStimulusID =
                new Dictionary<int, SettingsStimulator.enStartMode>();
            for (var stimulatorIndex = 1 + Configuration.OffsetOfFirstStimulus; stimulatorIndex <= Configuration.NumberOfStimulators + Configuration.OffsetOfFirstStimulus; ++stimulatorIndex)
                startModePerStimulusID.Add(stimulatorIndex, default(SettingsStimulator.enStartMode));
            foreach (var stimulator in Settings.Stimulators.Values)
            {
                startModePerStimulusID[stimulator.StimulusID] = stimulator.StartMode;
            }

            SelectionView.InitializeStimulatorStartModes(startModePerStimulusID);

            if (EvtStartMode != null)
                EvtStartMode(e);
        }

        /// <summary>
        /// A download request with no stimulus selected is dropped; other commands are not handled
        /// here.
        /// </summary>
        private void OnStimulusDefinitionViewEvtControl(StimulusDefinitionView.ControlEventArgs e)
        {
            var command = e.Command;
            switch (command)
            {
                case StimulusDefinitionView.EnDefinitionCommand.Download:
                    if (selectedStimulusID == -1)
                        return;
                    EvtDownloadStimulus?.Invoke(new DownloadStimulusEventArgs(selectedStimulusID));
                    break;
            }
        }

        /// <summary>
        /// With one ID, only sites on the current layout's channels are removed. With several IDs,
        /// all their sites are removed. Unknown IDs are skipped and an empty list removes nothing,
        /// but selection and availability are republished in every case, without raising
        /// EvtSelection.
        /// </summary>
        public void ClearSiteSelection(List<int> stimIDs)
        {
            switch (stimIDs.Count)
            {
                case 1 when Settings.Stimulators.ContainsKey(stimIDs[0]):
                    Settings.Stimulators[stimIDs[0]].RemoveSites(displayChannelIDs);
                    break;
                case > 1:
                {
                    foreach (var id in stimIDs)
                        if (Settings.Stimulators.ContainsKey(id))
                        {
                            Settings.Stimulators[id].RemoveSites();
                        }

                    break;
                }
            }

            SendSelection(true, false);
            SendStimuliUpdated();
        }

        /// <summary>
        /// Dispatches selection-view commands: clearing sites, selecting a stimulus and opening the
        /// definition dialog are handled here, while start, stop and background-image requests go
        /// to the host as EvtCommand.
        /// </summary>
        private void OnSelectionViewEvtControl(SelectionView.ControlEventArgs e)
        {
            var command = e.Command;
            switch (command)
            {
                case SelectionView.enCommand.ClearSiteSelection:
                {
                    var idList = e.StimulusIDs;
                    switch (idList.Count)
                    {
                        // In list mode, a clear edits a copy of the current pattern's sites and
                        // writes it back to the pattern, leaving the stimulator objects alone.
                        // Without a current pattern nothing changes.
                        case 1 when Settings.ListModeEnabled:
                        {
                            if (Settings.ListModeData.GetCurrentPattern() != null)
                            {
                                var selection = Settings.ListModeData.GetCurrentPattern().Sites.Copy();
                                selection.Selection[idList[0]].Clear();
                                Settings.ListModeData.SetSitesToCurrentPattern(selection);
                            }

                            break;
                        }
                        // Outside list mode, only sites on the current layout are removed, as in
                        // ClearSiteSelection; an unknown ID is skipped.
                        case 1:
                        {
                            if (Settings.Stimulators.ContainsKey(idList[0]))
                            {
                                Settings.Stimulators[idList[0]].RemoveSites(displayChannelIDs);
                            }

                            break;
                        }
                        // With several IDs each is cleared the same way. Outside list mode every
                        // ID must exist, and all of its sites are removed, not only the displayed
                        // ones.
                        case > 1:
                        {
                            foreach (var stimulusID in idList)
                                if (Settings.ListModeEnabled)
                                {
                                    if (Settings.ListModeData.GetCurrentPattern() != null)
                                    {
                                        var selection = Settings.ListModeData.GetCurrentPattern().Sites.Copy();
                                        selection.Selection[stimulusID].Clear();
                                        Settings.ListModeData.SetSitesToCurrentPattern(selection);
                                    }
                                }
                                else
                                    Settings.Stimulators[stimulusID].RemoveSites();

                            break;
                        }
                    }

                    // Unlike ClearSiteSelection, this path raises EvtSelection.
                    SendSelection(true, true);
                    SendStimuliUpdated();
                    break;
                }
                // A negative ID or an empty list selects nothing, and a fresh placeholder
                // SettingsStimulator(-1) is shown in blue with the download button active. A real
                // ID shows its own settings, color and pending-download state and must exist in
                // Settings.Stimulators.
                case SelectionView.enCommand.SelectStimulus:
                {
                    var activeStimulatorSettings = new SettingsStimulator(-1);
                    selectedStimulusID = -1;
                    if (e.StimulusIDs.Count > 0 && e.StimulusIDs[0] >= 0)
                    {
                        selectedStimulusID = e.StimulusIDs[0];
                        activeStimulatorSettings = Settings.Stimulators[selectedStimulusID];
                    }

                    // The definition view becomes editable only for an ID with a tracked state,
                    // and then only if setup is allowed.
                    if (currentStates.ContainsKey(selectedStimulusID))
                    {
                        StimulusDefinitionView.ApplyState(currentStates[selectedStimulusID]);
                        StimulusDefinitionView.SetStimulusDefinitionActive(setupStgAllowed);
                    }
                    else
                    {
                        StimulusDefinitionView.SetStimulusDefinitionActive(false);
                    }

                    if (selectedStimulusID == -1)
                    {
                        // The placeholder takes the output mode of the first stimulator, if there
                        // is one.
                        if (Settings.Stimulators.Count > 0 && Settings.Stimulators.Values.First() != null)
                        {
                            activeStimulatorSettings.OutputMode = Settings.Stimulators.Values
                                .First().OutputMode;
                        }

                        StimulusDefinitionView.UpdateSettingsForStimulator(activeStimulatorSettings, Color.Blue);
                        StimulusDefinitionView.SetDownloadStimulusButtonActive(true);
                    }
                    else
                    {
                        StimulusDefinitionView.UpdateSettingsForStimulator(activeStimulatorSettings,
                            stimulatorIDtoColor[selectedStimulusID]);
                        StimulusDefinitionView.SetDownloadStimulusButtonActive(
                            !downloadStimulusRequired[selectedStimulusID]);
                    }

                    // The selected stimulus is recomputed for display without marking a download
                    // as pending.
                    if (selectedStimulusID >= 0)
                    {
                        updateStimulusForDisplays = true;
                        Settings.Stimulators[selectedStimulusID].UpdateStimulus();
                        updateStimulusForDisplays = false;
                    }

                    OnEvtStimulusSelection(new StimulusSelectionEventArgs(selectedStimulusID));
                    UpdatePaletteVisibility();
                    break;
                }
                // Opens one modal dialog per ID, in turn. ShowDialog blocks until the dialog
                // closes, and each stimulus is recomputed for display just before its dialog is
                // shown.
                case SelectionView.enCommand.DefineStimulusDlg:
                    foreach (var key in e.StimulusIDs)
                    {
                        currentStimulusDefinitionDlg = new DlgStimulusDefinition(StimulusDefinitionView, key);
                        updateStimulusForDisplays = true;
                        Settings.Stimulators[key].UpdateStimulus();
                        updateStimulusForDisplays = false;
                        currentStimulusDefinitionDlg.ShowDialog();
                        currentStimulusDefinitionDlg = null;
                    }

                    break;
                // With DownloadAndStart on and a download handler attached, a download event is
                // raised for each given ID with a pending download, before the Start command.
                // Start is then raised for all given IDs either way.
                case SelectionView.enCommand.StartStimulation:
                    if (Configuration.DownloadAndStart && EvtDownloadStimulus != null)
                    {
                        var downloadandStartlist = CheckDownloadStimulusIds(e.StimulusIDs);

                        foreach (var id in downloadandStartlist)
                        {
                            EvtDownloadStimulus?.Invoke(new DownloadStimulusEventArgs(id));
                        }
                    }

                    EvtCommand?.Invoke(new CommandEventArgs(e.StimulusIDs, enCommand.Start));
                    break;
                case SelectionView.enCommand.StopStimulation:

                    if (EvtCommand != null)
                        EvtCommand(new CommandEventArgs(e.StimulusIDs, enCommand.Stop));
                    break;

                case SelectionView.enCommand.NeedBackgroundImage:

                    if (EvtCommand != null)
                        EvtCommand(new CommandEventArgs(e.StimulusIDs, enCommand.NeedBackgroundImage));
                    break;
            }
        }

        /// <summary>
        /// Returns the given IDs whose download is pending, skipping unknown IDs. The list is empty
        /// when DownloadAndStart is off or nothing handles EvtDownloadStimulus.
        /// </summary>
        private List<int> CheckDownloadStimulusIds(List<int> stimulusIDs)
        {
            var returnList = new List<int>();
            if (!Configuration.DownloadAndStart)
            {
                return returnList;
            }

            if (EvtDownloadStimulus == null)
            {
                return returnList;
            }

            foreach (var id in stimulusIDs)
            {
                if (!downloadStimulusRequired.ContainsKey(id))
                    continue;
                if (!downloadStimulusRequired[id])
                {
                    continue;
                }

                returnList.Add(id);
            }

            return returnList;
        }

        /// <summary>
        /// Item1 holds the idle stimulators that still need a download, and is empty under the same
        /// conditions as CheckDownloadStimulusIds. Item2 holds all idle stimulator IDs.
        /// </summary>
        public Tuple<List<int>, List<int>> GetIDsForDownloadAndStart()
        {
            var stimIDs = SelectionView.GetAllIdleStimulatorsIds();
            return Tuple.Create(CheckDownloadStimulusIds(stimIDs), stimIDs);
        }

        /// <summary>
        /// An unchanged mode does nothing. Voltage turns interactive site selection off, and
        /// current turns it on only when SingleElectrodeSelection is configured; in that
        /// configuration all sites and primitives are cleared as well. Every stimulator then loses
        /// its primitives and takes the range and resolution stored by SetOutputCapabilities for
        /// the new mode.
        /// </summary>
        private void OnSelectionViewEvtModeChanged(SelectionView.OutputModeChangedEventArgs e)
        {
            var oldMode = outputMode;
            if (oldMode == e.OutputMode)
                return;

            outputMode = e.OutputMode;

            if (outputMode == enOutputMode.Current && Configuration.SingleElectrodeSelection)
            {
                ClearStimulatorStimuli();
                SelectionView.SetInteractiveSiteSelection(true);
            }

            if (outputMode == enOutputMode.Voltage)
            {
                SelectionView.SetInteractiveSiteSelection(false);
                if (Configuration.SingleElectrodeSelection)
                {
                    ClearStimulatorStimuli();
                }
            }
            
            // Ends up holding the reduced mode of the last stimulator processed whose mode was not
            // Dedicated. A stimulator changed from Dedicated to None does not update it, and in
            // voltage mode it stays at the enum's default.
            var firstSuppressionMode = default(SettingsStimulator.enArtefactSuppression);
            foreach (var settingsStimulator in Settings.Stimulators.Values)
            {
                settingsStimulator.OutputMode = outputMode;
                settingsStimulator.RemovePrimitives();
                
                if (outputMode == enOutputMode.Current)
                {
                    settingsStimulator.Range = Settings.CurrentRange;
                    settingsStimulator.Resolution = Settings.CurrentResolution;
                    // Current output has no dedicated electrodes. Dedicated becomes None and
                    // DedicatedAndBlanking becomes Blanking, the same reduction
                    // ReadArtefactSuppressionMode reports, but here it is stored on the stimulator
                    // and each change republishes the selection.
                    if (settingsStimulator.ArtefactSuppression ==
                        SettingsStimulator.enArtefactSuppression.Dedicated)
                    {
                        settingsStimulator.ArtefactSuppression = SettingsStimulator.enArtefactSuppression.None;
                        SendSelection(true, true);
                    }
                    else
                    {
                        if (settingsStimulator.ArtefactSuppression ==
                            SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking)
                        {
                            settingsStimulator.ArtefactSuppression =
                                SettingsStimulator.enArtefactSuppression.Blanking;
                            firstSuppressionMode = SettingsStimulator.enArtefactSuppression.Blanking;
                            SendSelection(true, true);
                        }
                        else
                            firstSuppressionMode = settingsStimulator.ArtefactSuppression;
                    }
                }
                else if (outputMode == enOutputMode.Voltage)
                {
                    settingsStimulator.Range = Settings.VoltageRange;
                    settingsStimulator.Resolution = Settings.VoltageResolution;
                }
            }

            // Dedicated electrodes are offered in the selection view only in voltage mode.
            SelectionView.DedicatedElectrodesAllowed = outputMode == enOutputMode.Voltage;

            if (outputMode == enOutputMode.Current)
            {
                SelectionView.SetArtefactSuppressionMode(firstSuppressionMode);
                var isElectrodeBlankingModeElectrode = (firstSuppressionMode == SettingsStimulator.enArtefactSuppression.Blanking);
                // The settings view's flag is true only when the resulting mode is Blanking.
                SettingsView.UpdateArtefactSuppression(isElectrodeBlankingModeElectrode, false);
                SendSelection(true, true);
            }

            // With nothing selected, the definition view gets a blank placeholder. Otherwise the
            // selected stimulator, now without primitives, is shown with its color and download
            // state.
            if (selectedStimulusID == -1)
            {
                StimulusDefinitionView.UpdateSettingsForStimulator(new SettingsStimulator(-1), Color.Blue);
                StimulusDefinitionView.SetDownloadStimulusButtonActive(true);
                return;
                
            }
            StimulusDefinitionView.UpdateSettingsForStimulator(Settings.Stimulators[selectedStimulusID],
                stimulatorIDtoColor[selectedStimulusID]);
            StimulusDefinitionView.SetDownloadStimulusButtonActive(
                !downloadStimulusRequired[selectedStimulusID]);
        }

        /// <summary>
        /// Applies a site assignment from outside the view with the same rules as
        /// OnSelectionViewEvtSelection. ID -1 removes the sites from every stimulator. Otherwise
        /// the target may toggle or replace sites and every other stimulator loses the given sites,
        /// so they end up on the target only. An ID absent from Settings.Stimulators just removes
        /// the sites everywhere.
        /// </summary>
        public void SetElectrodeSelection(int stimulusID, List<InfoSite> sites)
        {
            var invalidID = -1;
            if (stimulusID == invalidID)
            {
                foreach (var id1 in Settings.Stimulators.Keys)
                    Settings.Stimulators[id1].RemoveSites(sites,
                        Configuration.NumberOfStimulatorGroups > 1);
            }
            else
            {
                foreach (var id2 in Settings.Stimulators.Keys)
                    if (stimulusID == id2)
                    {
                        // In current mode with single-electrode selection, the stimulator keeps at
                        // most one site. Otherwise the toggle rule of GetElectrodeToDeactivate
                        // applies.
                        var deselectionSite =
                            outputMode == enOutputMode.Current && Configuration.SingleElectrodeSelection
                                ? GetDeselectionSite(sites, id2)
                                : GetElectrodeToDeactivate(sites, id2);

                        if (deselectionSite.site != null)
                        {
                            Settings.Stimulators[id2].RemoveSites(new List<InfoSite> { deselectionSite.site },
                                Configuration.NumberOfStimulatorGroups > 1);
                        }

                        if (!deselectionSite.activateElectrodeSelection)
                            continue;
                        Settings.Stimulators[id2].AddSites(sites, Configuration.NumberOfStimulatorGroups > 1);
                    }
                    else
                        Settings.Stimulators[id2].RemoveSites(sites,
                            Configuration.NumberOfStimulatorGroups > 1);
            }

            SendSelection(false, true);
            SendStimuliUpdated();
        }

        /// <summary>
        /// Same logic as SetElectrodeSelection, driven by the selection view's event with its
        /// GridElements as the sites.
        /// </summary>
        private void OnSelectionViewEvtSelection(SelectionView.SelectionEventArgs e)
        {
            var invalidID = -1;
            if (e.StimulusID == invalidID)
            {
                foreach (var id in Settings.Stimulators.Keys)
                    Settings.Stimulators[id].RemoveSites(e.GridElements,
                        Configuration.NumberOfStimulatorGroups > 1);
            }
            else
            {
                foreach (var id1 in Settings.Stimulators.Keys)
                    if (e.StimulusID == id1)
                    {
                        var deselectionSite =
                            outputMode == enOutputMode.Current && Configuration.SingleElectrodeSelection
                                ? GetDeselectionSite(e.GridElements, id1)
                                : GetElectrodeToDeactivate(e.GridElements, id1);

                        if (deselectionSite.site != null)
                        {
                            Settings.Stimulators[id1].RemoveSites(new List<InfoSite> { deselectionSite.site },
                                Configuration.NumberOfStimulatorGroups > 1);
                        }

                        if (!deselectionSite.activateElectrodeSelection)
                            continue;
                        Settings.Stimulators[id1].AddSites(e.GridElements,
                            Configuration.NumberOfStimulatorGroups > 1);
                    }
                    else
                        Settings.Stimulators[id1].RemoveSites(e.GridElements,
                            Configuration.NumberOfStimulatorGroups > 1);
            }

            SendSelection(false, true);
            SendStimuliUpdated();
        }

        /// <summary>
        /// Single-electrode rule. Example: the stimulator has site 7. Choosing 7 removes it and
        /// adds nothing; choosing 9 removes 7 and adds 9. With zero or several existing sites,
        /// nothing is removed and the sites are added. Only the first given site is compared, so
        /// sites must not be empty when one site exists.
        /// </summary>
        private (InfoSite site, bool activateElectrodeSelection) GetDeselectionSite(List<InfoSite> sites,
            int stimulusID)
        {
            var activateElectrodeSelection = false;
            InfoSite returnSite = null;
            if (Settings.Stimulators[stimulusID].Sites.Count == 1)
            {
                if (sites.First().ID != Settings.Stimulators[stimulusID].Sites.First().ID)
                {
                    activateElectrodeSelection = true;
                }

                returnSite = Settings.Stimulators[stimulusID].Sites.First();
            }
            else
            {
                activateElectrodeSelection = true;
            }

            return (returnSite, activateElectrodeSelection);
        }

        /// <summary>
        /// Toggle rule: when exactly one site is given, toggling is configured and that site is
        /// already assigned, it is returned for removal and nothing is added. In every other case
        /// nothing is removed and the sites are added.
        /// </summary>
        private (InfoSite site, bool activateElectrodeSelection) GetElectrodeToDeactivate(List<InfoSite> sites, int stimulusID)
        {
            var found = false;
            InfoSite electrodeToDeactivate = null;
            if (sites.Count == 1 && Configuration.ToggleElectrodeSelection)
            {
                for (var index = 0; index < Settings.Stimulators[stimulusID].Sites.Count; ++index)
                {
                    if (sites.First().ID == Settings.Stimulators[stimulusID].Sites[index].ID)
                    {
                        found = true;
                        electrodeToDeactivate = Settings.Stimulators[stimulusID].Sites[index];
                        break;
                    }
                }
            }

            var shouldActivate = !found;
            return (electrodeToDeactivate, shouldActivate);
        }

        /// <summary>
        /// Applies the new mode to the current headstage's stimulators only, then publishes that
        /// headstage's selection together with the modes.
        /// </summary>
        private void OnSelectionViewEvtArtefactSuppression(SelectionView.ArtefactSuppressionEventArgs e)
        {
            var availableStimulatorIDs = GetStimulatorIDsOfCurrentHeadstage(currentHeadstageIndex);
            foreach (var stimIndex in availableStimulatorIDs)
            {
                Settings.Stimulators[stimIndex].ArtefactSuppression = e.ArtefactSuppression;
            }

            SendSelection(false, true);
        }

        /// <summary>
        /// Stored in Settings, where SetupView and the reset handler read it back for the settings
        /// view's button.
        /// </summary>
        private void OnSettingsViewEvtExperimentStrictnessSettingsChanged(
            SettingsView.ExperimentStrictnessSettingsChangedEventArgs e)
        {
            Settings.BlockUserInputWhileRecording = e.BlockUserInputWhileRecording;
        }

        /// <summary>
        /// Builds the site map for all stimulators or, when allElectrodes is false, for the current
        /// headstage's IDs, which must all exist. The host event carries the full site lists, while
        /// the view gets a copy limited to the current layout's channels, with an empty list for
        /// each included ID. Example: stimulator 2 has sites 4 and 40 and the layout holds only
        /// channel 4; the event carries both, the view shows 4.
        /// </summary>
        private void SendSelection(bool allElectrodes, bool sendGuiSelectionEvt = true)
        {
            var selection = new ElectrodeSelection();
            var artefactSuppressions =
                new Dictionary<int, SettingsStimulator.enArtefactSuppression>();
            var availableStimulatorIDs = Settings.Stimulators.Keys.ToList();
            if (!allElectrodes)
            {
                availableStimulatorIDs = GetStimulatorIDsOfCurrentHeadstage(currentHeadstageIndex);
            }

            foreach (var stimulatorID in availableStimulatorIDs)
            {
                selection.Selection.Add(Settings.Stimulators[stimulatorID].StimulusID, Settings.Stimulators[stimulatorID].Sites);
                artefactSuppressions.Add(Settings.Stimulators[stimulatorID].StimulusID,
                    Settings.Stimulators[stimulatorID].ArtefactSuppression);
            }

            if (sendGuiSelectionEvt)
            {
                EvtSelection?.Invoke(new SelectionEventArgs(selection, artefactSuppressions, allElectrodes));
            }

            var newSelection = new ElectrodeSelection();
            foreach (var kvp in selection.Selection)
            {
                newSelection.Selection.Add(kvp.Key, new List<InfoSite>());
                foreach (var site in kvp.Value)
                {
                    if (displayChannelIDs.Contains(site.ID))
                    {
                        newSelection.Selection[kvp.Key].Add(site);
                    }
                }
            }

            SelectionView.DefineElectrodeSelection(newSelection);
        }

        /// <summary>
        /// Marks each slot from OffsetOfFirstStimulus + 1 to OffsetOfFirstStimulus +
        /// NumberOfStimulators as false. A stimulator is then set to true when it has a target and
        /// at least one usable primitive. A stimulator ID outside that range is added by the
        /// indexer.
        /// </summary>
        private void SendStimuliUpdated()
        {
            var stimulusAvailable = new Dictionary<int, bool>();
            for (var stimulatorIndex = 1 + Configuration.OffsetOfFirstStimulus; stimulatorIndex <= Configuration.NumberOfStimulators + Configuration.OffsetOfFirstStimulus; ++stimulatorIndex)
            {
                stimulusAvailable.Add(stimulatorIndex, false);
            }

            foreach (var kv in Settings.Stimulators)
            {
                // A target is any of: no electrode grid configured, the external electrode
                // enabled, or at least one site.
                var hasTarget = Configuration.HasNoElectrodeLayoutGrid ||
                                kv.Value.ExternalStimulationElectrodeEnabled ||
                                kv.Value.Sites.Count > 0;

                var hasStimulus = false;
                // The first usable primitive ends the search. An arbitrary primitive counts only
                // with a non-empty prototype, the other listed types always count, and null or
                // unlisted types do not count.
                for (var index = 0; index < kv.Value.GetPrimitiveCount(); ++index)
                {
                    var primitive = kv.Value.GetPrimitive(index);
                    switch (primitive?.PrimitiveType)
                    {
                        case enPrimitiveType.Arbitrary:
                            if (((PrimitiveArbitrary)primitive).Prototype?.Count > 0)
                            {
                                hasStimulus = true;
                            }

                            break;
                        case enPrimitiveType.BiPhasicPulse:
                        case enPrimitiveType.BiPhasicRamp:
                        case enPrimitiveType.Sinus:
                        case enPrimitiveType.Constant:
                        case enPrimitiveType.PositivePulse:
                            hasStimulus = true;
                            break;
                    }

                    if (hasStimulus)
                    {
                        break;
                    }
                }

                stimulusAvailable[kv.Key] = hasTarget & hasStimulus;
            }

            SelectionView.SetStimulusElectrodeDefined(stimulusAvailable);
        }

        /// <summary>
        /// Copies the two configuration-owned values onto a stimulator. It is called when a
        /// settings object is created, copied into or reset, so these values follow Configuration
        /// rather than the stimulator's own data.
        /// </summary>
        private void FixupReadOnlyConfiguration(SettingsStimulator settings)
        {
            settings.OutputRestriction = Configuration.OutputRestriction;
            settings.StimulatorProtocol = Configuration.StimulatorProtocol;
        }

        protected void OnEvtStimulusSelection(StimulusSelectionEventArgs obj)
        {
            EvtStimulusSelection?.Invoke(obj);
        }

        protected virtual void OnEvtSelectionGuiStateChanged(SelectionView.GuiStateChangedEventArgs obj)
        {
            EvtSelectionGuiStateChanged?.Invoke(obj);
        }

        /// <summary>
        /// Availability is refreshed before the host is told, so the selection view already
        /// reflects the new target state when EvtExternalStimulationElectrode fires.
        /// </summary>
        protected virtual void OnEvtExternalStimulationElectrode((bool enabled, int stimIndex) obj)
        {
            SendStimuliUpdated();
            EvtExternalStimulationElectrode?.Invoke(obj);
        }
    }
}
