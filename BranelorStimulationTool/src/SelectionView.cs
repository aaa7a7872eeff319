using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Branelor.FormsTools;
using Branelor.InstrumentBase;
using Branelor.Tools;
using Branelor.StimulationTool.Properties;

namespace Branelor.StimulationTool {
    /// <summary>
    /// User control for selection of the stimuli of an MEA 
    /// layout and for the control of their actions.
    /// </summary>
    public class SelectionView : UserControl {
        #region Public interface

        /// <summary>
        /// Args that are issued when a site selection changed: send stimulus definition.
        /// </summary>
        public class SelectionEventArgs : EventArgs {
            /// <summary>
            /// Carries currentSelectionID as it was when the rectangle was dragged, so it is -1 if
            /// no stimulator button was selected at that moment.
            /// </summary>
            public int StimulusID {
                get;
                private set;
            }

            /// <summary>
            /// The layout sites inside the dragged rectangle, gathered column by column and then
            /// row by row. The list is empty when the rectangle covers no site.
            /// </summary>
            public List<InfoSite> GridElements {
                get;
                private set;
            }

            public SelectionEventArgs(int stimulusID, List<InfoSite> gridElements) {
                this.StimulusID = stimulusID;
                this.GridElements = gridElements;
            }
        }

        /// <summary>
        /// Raised only from Grid_EvtSelect. When nothing is subscribed, the dragged rectangle is
        /// not even scanned.
        /// </summary>
        public event Action<SelectionEventArgs> EvtSelection;

        /// <summary>
        /// Shared with the host and changed in place by the list mode buttons.
        /// InitializeSelectionView and SetListModeActive read it without a null check, so it must
        /// be set before either runs.
        /// </summary>
        public ListModeData ListModeData { get; set; }

        /// <summary>
        /// Raised with the newly current pattern whenever the pattern list moves to a valid index,
        /// whether the user or code changed the index.
        /// </summary>
        public event Action<ListModePattern> EvtSwitchSelection;

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call cannot leave a null to invoke.
        /// </summary>
        protected void OnEvtSwitchSelection(ListModePattern obj) {
            var handler = this.EvtSwitchSelection;
            if (handler != null) {
                handler(obj);
            }
        }

        /// <summary>
        /// Used only as the initial folder of the save and load dialogs. A null or empty value
        /// leaves that folder to the dialog.
        /// </summary>
        internal String PathToStimulusPatternFiles { get; set; }

        /// <summary>
        /// Commands issued by SelectionView.EvtControl
        /// </summary>
        public enum enCommand {
            /// <summary>
            /// ClearSiteSelection is sent by both clear buttons, with either the single selected id
            /// or every id of the headstage.
            /// </summary>
            ClearSiteSelection = 0,
            DefineStimulusDlg = 1,
            SelectStimulus = 2,
            StartStimulation = 3,
            StopStimulation = 4,
            /// <summary>
            /// Sent by the activity map button with an empty id list. SetGridBackgroundImage is the
            /// member that puts an image behind the grid.
            /// </summary>
            NeedBackgroundImage = 5
        }

        /// <summary>
        /// Args that are issued by clicking control button: ClearSiteSelection,
        /// DefineStimulus or StartStopStimulation.
        /// </summary>
        public class ControlEventArgs : EventArgs {
            /// <summary>
            /// Holds one id for the selected-stimulus commands, and that id is -1 for a
            /// SelectStimulus that ended in deselection. It holds every headstage id for clear-all,
            /// an empty list for NeedBackgroundImage, and the Manual or Running ids for start/stop
            /// all.
            /// </summary>
            public List<int> StimulusIDs {
                get;
                private set;
            }

            public enCommand Command {
                get;
                private set;
            }

            public ControlEventArgs(List<int> stimulusIDs, enCommand command) {
                this.StimulusIDs = stimulusIDs;
                this.Command = command;
            }
        }

        /// <summary>
        /// Almost every toolbar action is reported only through this event. With no subscriber,
        /// those buttons change nothing beyond the local selection colours.
        /// </summary>
        public event Action<ControlEventArgs> EvtControl;

        /// <summary>
        /// Raised both for toggles of the toolbar buttons and for changes reported by the settings
        /// view, so subscribers see one stream of artefact suppression changes.
        /// </summary>
        public class ArtefactSuppressionEventArgs : EventArgs {
            public SettingsStimulator.enArtefactSuppression ArtefactSuppression {
                get;
                private set;
            }

            public ArtefactSuppressionEventArgs(SettingsStimulator.enArtefactSuppression artefactSuppression) {
                this.ArtefactSuppression = artefactSuppression;
            }
        }

        /// <summary>
        /// The two toolbar toggles map to the four modes: neither gives None, blanking alone gives
        /// Blanking, dedicated alone gives Dedicated, and both give DedicatedAndBlanking.
        /// </summary>
        public event Action<ArtefactSuppressionEventArgs> EvtArtefactSuppression;

        /// <summary>
        /// Only forwarded from StgSettingsView. This control never changes the output mode on its
        /// own.
        /// </summary>
        public class OutputModeChangedEventArgs : EventArgs {
            public enOutputMode OutputMode {
                get;
                private set;
            }

            public OutputModeChangedEventArgs(enOutputMode outputMode) {
                this.OutputMode = outputMode;
            }
        }

        /// <summary>
        /// Raised with the same args object that StgSettingsView supplied.
        /// </summary>
        public event Action<OutputModeChangedEventArgs> EvtOutputModeChanged;

        /// <summary>
        /// Read by layout, colouring and state logic throughout. CreateGui writes the stimulator
        /// counts and offset into it, and other changes reach the grid only when AdjustGuiSettings
        /// is called.
        /// </summary>
        public SettingsSelectionView Settings { get; set; }

        /// <summary>
        /// Snapshot of the toolbar state that UpdateGuiState publishes, so a host window can mirror
        /// the start/stop-all button and the running counts without reading the toolbar.
        /// </summary>
        public class GuiStateChangedEventArgs {
            public GuiStateChangedEventArgs(string startStopAllDescription,
                                            bool startStopAllEnabled,
                                            int numberOfStgsRunning,
                                            int numberOfAllStgsRunning,
                                            bool downloadAndStart,
                                            bool startStgAllowed,
                                            bool stopStgAllowed,
                                            Dictionary<int, bool> stimulusDefined) {
                this.StartStopAllDescription = startStopAllDescription;
                this.StartStopAllEnabled = startStopAllEnabled;
                this.NumberOfStgsRunning = numberOfStgsRunning;
                this.NumberOfAllStgsRunning = numberOfAllStgsRunning;
                this.DownloadAndStart = downloadAndStart;
                this.StartStgAllowed = startStgAllowed;
                this.StopStgAllowed = stopStgAllowed;
                // The dictionary is copied, so a subscriber holds the state as it was when the
                // event was raised and is unaffected by later changes to
                // stimulusAndElectrodeDefined.
                this.StimulusDefined = new Dictionary<int, bool>(stimulusDefined);
            }

            /// <summary>
            /// Holds the tooltip of the start/stop-all button exactly as UpdateGuiState left it, so
            /// it also tells whether the button currently offers start or stop.
            /// </summary>
            public string StartStopAllDescription {
                get;
                private set;
            }

            public bool StartStopAllEnabled {
                get;
                private set;
            }

            /// <summary>
            /// Counts running stimulators among the current headstage's ids only.
            /// NumberOfAllStgsRunning counts running ones among all tracked ids.
            /// </summary>
            public int NumberOfStgsRunning {
                get;
                private set;
            }

            public int NumberOfAllStgsRunning {
                get;
                private set;
            }

            /// <summary>
            /// Mirrors the flag set by SetDownloadAndStartOptionEnabled, which here only changes
            /// the start tooltips.
            /// </summary>
            public bool DownloadAndStart {
                get;
                private set;
            }

            public bool StartStgAllowed {
                get;
                private set;
            }

            public bool StopStgAllowed {
                get;
                private set;
            }

            public Dictionary<int, bool> StimulusDefined {
                get;
                private set;
            }
        }

        /// <summary>
        /// Matches the signature of SetAllowUserInput, so that method can re-dispatch itself to the
        /// UI thread through Invoke.
        /// </summary>
        private delegate void DelegateAllowUserInput(bool setupStgAllowed, bool startStgAllowed, bool stopStgAllowed);

        public event Action<GuiStateChangedEventArgs> EvtGuiStateChanged;

        /// <summary>
        /// Virtual, so a derived control can observe or replace the publication of every GUI
        /// refresh.
        /// </summary>
        protected virtual void OnEvtGuiStateChanged(GuiStateChangedEventArgs obj) {
            var handler = this.EvtGuiStateChanged;
            if (handler != null) {
                handler(obj);
            }
        }

        /// <summary>
        /// Created once in the constructor and handed to the settings dialog. UpdateGuiState sets
        /// its enabled parts, and its artefact suppression and output mode events are forwarded by
        /// this control.
        /// </summary>
        internal SettingsView StgSettingsView { get; private set; }

        /// <summary>
        /// Raised only when the user changes the external stimulation checkbox. Changes made
        /// through SetExternalStimulationEnabled are not raised.
        /// </summary>
        public event Action<bool> EvtExternaStimulationEnabled;

        /// <summary>
        /// The delegate is copied to a local before the null check, as in the other raisers.
        /// </summary>
        private void ExternaStimulationEnabled(bool e) {
            var handler = this.EvtExternaStimulationEnabled;
            if (handler != null) {
                handler(e);
            }
        }

        /// <summary>
        /// Raised for activation and deactivation of list mode, for restart and for every change of
        /// the selected pattern.
        /// </summary>
        public event Action<ListModeCommandArgs> EvtListModeCommand;

        /// <summary>
        /// Payload of EvtListModeCommand. Only Activate carries the pattern data;
        /// PatternIndexChanged, Restart and Deactivate pass null for ListModePatterns.
        /// </summary>
        public class ListModeCommandArgs : EventArgs {
            public EnListModeCommand ListModeCommand {
                get;
                private set;
            }

            /// <summary>
            /// Activate passes the ListModeData instance itself, so the host sees later edits to it
            /// as well.
            /// </summary>
            public ListModeData ListModePatterns {
                get;
                private set;
            }

            /// <summary>
            /// Taken from the Loop checkbox, except Deactivate, which always sends false with a
            /// count of -1.
            /// </summary>
            public bool Loop {
                get;
                private set;
            }

            public int LoopCount {
                get;
                private set;
            }

            /// <summary>
            /// LoopCount follows GetLoopCount: 0 when looping is off, -1 for infinite, otherwise
            /// the number of repetitions.
            /// </summary>
            public ListModeCommandArgs(EnListModeCommand listModeCommand, ListModeData listModePatterns, bool loop, int loopCount) {
                this.ListModeCommand = listModeCommand;
                this.ListModePatterns = listModePatterns;
                this.Loop = loop;
                this.LoopCount = loopCount;
            }
        }

        /// <summary>
        /// Activate and Deactivate come from the on/off toggle, Restart from the Restart button,
        /// and PatternIndexChanged from every pattern list selection change.
        /// </summary>
        public enum EnListModeCommand {
            Activate,
            Deactivate,
            PatternIndexChanged,
            Restart,
        }

        #endregion Public interface

        #region Implementation

        /// <summary>
        /// Set to the number of colour images, 4. The constructor caps the per-headstage count
        /// passed to CreateGui with it.
        /// </summary>
        private readonly int maxNumberOfStimulatorsPerHeadstage;
        /// <summary>
        /// Fixed to ids 1 to 18 by the constructor. Indexing it with any other id, including -1,
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, ToolStripButton> stimulusButtons =
            new Dictionary<int, ToolStripButton>();
        /// <summary>
        /// Replaced as a whole by InitializeSelectionView. While it is empty, hovering shows no
        /// site names and dragging selects no sites.
        /// </summary>
        private List<InfoSite> layout = new List<InfoSite>();
        /// <summary>
        /// Keyed by every tracked stimulus id. UpdateGuiState indexes it directly, so every id in
        /// its loops must be present.
        /// </summary>
        private readonly Dictionary<int, StimulationTool.enState> currentStates =
            new Dictionary<int, StimulationTool.enState>();
        /// <summary>
        /// Holds the same key set as currentStates after CreateGui, and is updated from the host
        /// through InitializeStimulatorStartModes.
        /// </summary>
        private readonly Dictionary<int, SettingsStimulator.enStartMode> currentStartModes =
            new Dictionary<int, SettingsStimulator.enStartMode>();
        /// <summary>
        /// Only a true entry permits an individual or group start for that id.
        /// SetStimulusElectrodeDefined is the only member that sets true values.
        /// </summary>
        private readonly Dictionary<int, bool> stimulusAndElectrodeDefined =
            new Dictionary<int, bool>();
        /// <summary>
        /// Maps colour slots 1 to 4 to button images. GetSelectionColor uses the same slot
        /// arithmetic for the grid colours, so button and site colours match.
        /// </summary>
        private readonly Dictionary<int, Image> buttonImages = new Dictionary<int, Image>();
        /// <summary>
        /// Total number of tracked stimulators. Loops run from OffsetOfFirstStimulus + 1 to
        /// OffsetOfFirstStimulus plus this value.
        /// </summary>
        private int maxNumberOfStimulators;
        private bool initialize;
        private SelectionGrid grid;
        /// <summary>
        /// -1 means no stimulator is selected. UpdateGuiState and several button handlers test for
        /// that value.
        /// </summary>
        private int currentSelectionID;
        /// <summary>
        /// Only changes the wording of the start tooltips in UpdateGuiState. This control does not
        /// download anything itself.
        /// </summary>
        private bool downloadAndStart;
        /// <summary>
        /// Empty until InitializeSelectionView. It decides which stimulus buttons are visible,
        /// which running stimulators count as local, what clear-all clears, which stimulators list
        /// mode patterns keep, and which stimulator list mode selects first.
        /// </summary>
        private List<int> stimulusIDsForHeadstage;
        /// <summary>
        /// Suppresses the external stimulation event while code rather than the user changes the
        /// checkbox.
        /// </summary>
        private bool preventControlAction;
        /// <summary>
        /// Set by SetListModeActive. While true, grid selections and clears also update the current
        /// list mode pattern.
        /// </summary>
        private bool listModeActive;
        /// <summary>
        /// Null until DefineElectrodeSelection runs. AddNewPattern and btnClone pass it on as it
        /// is.
        /// </summary>
        private ElectrodeSelection currentElectrodeSelection;
        /// <summary>
        /// Compared with the MEA id stored in a pattern file before that file may be loaded.
        /// </summary>
        private string currentMeaID;
        /// <summary>
        /// All three permissions start as true and are replaced together by SetAllowUserInput.
        /// </summary>
        private bool setupStgAllowed = true;
        private bool startStgAllowed = true;
        private bool stopStgAllowed = true;
        /// <summary>
        /// Changed through DedicatedElectrodesAllowed. It additionally gates the
        /// dedicated-electrode toggle and one part of the settings view.
        /// </summary>
        private bool dedicatedElectrodesAllowed = true;

        /// <summary>
        /// With 8 configured stimulators and offset 0, ids 1 to 8 are tracked, and CreateGui gets
        /// Math.Min(8, 4) = 4 per headstage.
        /// </summary>
        public SelectionView(int configurationNumberOfStimulators, int offsetOfFirstStimulus,
                                ListModeData listModeData) {
            this.Settings = new SettingsSelectionView();

            // Both flags stay set until the GUI is built. initialize makes OnSizeChanged skip grid
            // fitting, and preventControlAction keeps the external stimulation checkbox from
            // raising events.
            this.initialize = true;
            this.preventControlAction = true;
            this.InitializeComponent();
            this.currentSelectionID = -1;
            // Docking is off because FitGridToContainer sizes and centres the grid by hand in its
            // panel.
            this.grid = new SelectionGrid {
                Dock = DockStyle.None,
                EnableSelection = true
            };
            // Hover events only update the position label in the toolbar. A completed drag arrives
            // through EvtSelect.
            this.grid.EvtMouseEnterGridElement += this.GridOnEvtMouseEnterGridElement;
            this.grid.EvtMouseLeaveGridElement += this.GridOnEvtMouseLeaveGridElement;
            this.grid.EvtSelect += this.Grid_EvtSelect;
            // Each key equals the designer Tag of its button, which the click handler parses back
            // into the id.
            this.stimulusButtons.Add(1, this.toolStripButtonSelectStimulus1);
            this.stimulusButtons.Add(2, this.toolStripButtonSelectStimulus2);
            this.stimulusButtons.Add(3, this.toolStripButtonSelectStimulus3);
            this.stimulusButtons.Add(4, this.toolStripButtonSelectStimulus4);
            this.stimulusButtons.Add(5, this.toolStripButtonSelectStimulus5);
            this.stimulusButtons.Add(6, this.toolStripButtonSelectStimulus6);
            this.stimulusButtons.Add(7, this.toolStripButtonSelectStimulus7);
            this.stimulusButtons.Add(8, this.toolStripButtonSelectStimulus8);
            this.stimulusButtons.Add(9, this.toolStripButtonSelectStimulus9);
            this.stimulusButtons.Add(10, this.toolStripButtonSelectStimulus10);
            this.stimulusButtons.Add(11, this.toolStripButtonSelectStimulus11);
            this.stimulusButtons.Add(12, this.toolStripButtonSelectStimulus12);
            this.stimulusButtons.Add(13, this.toolStripButtonSelectStimulus13);
            this.stimulusButtons.Add(14, this.toolStripButtonSelectStimulus14);
            this.stimulusButtons.Add(15, this.toolStripButtonSelectStimulus15);
            this.stimulusButtons.Add(16, this.toolStripButtonSelectStimulus16);
            this.stimulusButtons.Add(17, this.toolStripButtonSelectStimulus17);
            this.stimulusButtons.Add(18, this.toolStripButtonSelectStimulus18);
            // The four colour images match the designer's images for buttons 1 to 4. They are
            // reapplied to the other buttons according to the per-headstage slot.
            this.buttonImages.Add(1, Resources.CMOS_MEA_Control_stim_area_green);
            this.buttonImages.Add(2, Resources.CMOS_MEA_Control_stim_area_blue);
            this.buttonImages.Add(3, Resources.CMOS_MEA_Control_stim_area_red);
            this.buttonImages.Add(4, Resources.CMOS_MEA_Control_stim_area_orange);
            // The number of per-headstage stimulators is capped by the number of distinct button
            // colours, which is 4 here.
            this.maxNumberOfStimulatorsPerHeadstage = this.buttonImages.Count;
            // The grid is the only child added at runtime. The designer builds the panels around
            // it.
            this.MeaLayoutGridPanel.Controls.Add(this.grid);
            this.StgSettingsView = new SettingsView();
            // Artefact changes made in the settings view are mirrored onto the toolbar toggles
            // before they are forwarded.
            this.StgSettingsView.EvtArtefactSuppressionChanged += this.EvtArtefactSuppressionChanged;
            this.StgSettingsView.EvtOutputModeChanged += this.StgSettingsView_OnEvtOutputModeChanged;
            // Starting empty means UpdateStimulationTargetSelectionButtons hides every stimulus
            // button until InitializeSelectionView supplies the headstage's ids.
            this.stimulusIDsForHeadstage = new List<int>();
            // Passing -1 as the visible stimulator count makes the button image mapping fall back
            // to NumberOfStimulatorsPerHeadstage.
            this.CreateGui(configurationNumberOfStimulators,
                           Math.Min(configurationNumberOfStimulators, this.maxNumberOfStimulatorsPerHeadstage),
                           offsetOfFirstStimulus, -1);
            this.initialize = false;
            this.preventControlAction = false;
            // Called here because OnSizeChanged ignored every resize made while initialize was
            // set.
            this.FitGridToContainer();

            // ListMode related initialization:

            this.listModeActive = false;
            // ListModeData is only assigned at this point. Anything above that would touch it (for
            // example InitializeSelectionView) must not run during construction.
            this.ListModeData = listModeData;
            // The list shows each pattern's Name property, so reassigning an item is enough to
            // refresh its text.
            this.lbListModePatterns.DisplayMember = "Name";
        }

        /// <summary>
        /// Rebuilds the stimulator bookkeeping for a new configuration. firstVisibleStimulatorIndex
        /// is stored as NumberOfStimulatorButtonsPerHeadstage, and -1 there means "use
        /// NumberOfStimulatorsPerHeadstage" when colouring buttons.
        /// </summary>
        internal void CreateGui(
            int numberOfStimulators,
            int numberOfStimulatorsPerHeadstage,
            int offsetOfFirstStimulus,
            int firstVisibleStimulatorIndex) {
            // Must be set before both calls below, because each loops up to
            // maxNumberOfStimulators.
            this.maxNumberOfStimulators = numberOfStimulators;
            // OffsetOfFirstStimulus must be in Settings before SetStimulatorStates, which adds it
            // to each list position to form an id.
            this.Settings.NumberOfStimulators = numberOfStimulators;
            this.Settings.NumberOfStimulatorsPerHeadstage = numberOfStimulatorsPerHeadstage;
            this.Settings.OffsetOfFirstStimulus = offsetOfFirstStimulus;
            this.Settings.NumberOfStimulatorButtonsPerHeadstage = firstVisibleStimulatorIndex;

            // One Disconnected entry per stimulator, so the positional list covers every id from
            // offset + 1 to offset + count.
            var disconnectedStates =
                Enumerable.Repeat(
                    StimulationTool.enState.Disconnected,
                    this.maxNumberOfStimulators).ToList();
            // This call fills currentStates by indexer. InitializeCurrentStatesAndStartModes then
            // clears the dictionaries and rebuilds them, so the rebuilt key set is what holds
            // afterwards.
            this.SetStimulatorStates(disconnectedStates);
            var startModes =
                this.InitializeCurrentStatesAndStartModes(numberOfStimulators,
                                                          numberOfStimulatorsPerHeadstage,
                                                          offsetOfFirstStimulus);
            // Must follow InitializeCurrentStatesAndStartModes. It ends in UpdateGuiState, which
            // indexes currentStates, currentStartModes and stimulusAndElectrodeDefined by every
            // stimulator id and would throw on a missing key.
            this.InitializeStimulatorStartModes(startModes);

            // Buttons are shown for the current headstage ids and recoloured for the new
            // per-headstage count. AdjustGuiSettings repeats both calls.
            this.UpdateStimulationTargetSelectionButtons();
            this.UpdateStimulationTargetSelectionButtonImages();

            // adjust GUI settings:
            this.AdjustGuiSettings();
        }

        /// <summary>
        /// All three dictionaries get exactly the same key set, which UpdateGuiState relies on. Ids
        /// run from offset+1 to offset+count; with offset 4 and count 4 they are 5..8.
        /// </summary>
        private Dictionary<int, SettingsStimulator.enStartMode> InitializeCurrentStatesAndStartModes(
            int numberOfStimulators,
            int numberOfStimulatorsPerHeadstage,
            int offsetOfFirstStimulus) {
            // The Manual modes are also returned separately, so InitializeStimulatorStartModes can
            // apply them and refresh the GUI the same way a host update would.
            var startModes = new Dictionary<int, SettingsStimulator.enStartMode>();

            this.currentStates.Clear();
            this.currentStartModes.Clear();
            this.stimulusAndElectrodeDefined.Clear();
            // The bound comes from maxNumberOfStimulators, which CreateGui has just set to
            // numberOfStimulators.
            for (var i = 1 + offsetOfFirstStimulus; i <= this.maxNumberOfStimulators + offsetOfFirstStimulus; i++) {
                this.currentStates.Add(i, StimulationTool.enState.Disconnected);
                this.currentStartModes.Add(i, SettingsStimulator.enStartMode.Manual);
                // Stays false until SetStimulusElectrodeDefined reports a definition, so a fresh
                // stimulator cannot be started individually.
                this.stimulusAndElectrodeDefined.Add(i, false); // not yet defined
                startModes.Add(i, SettingsStimulator.enStartMode.Manual);
            }
            return startModes;
        }

        /// <summary>
        /// Pushes the current Settings into the grid and the top panels. It must be called again
        /// after Settings change for the change to show.
        /// </summary>
        internal void AdjustGuiSettings() {
            // Double buffering reduces flicker while the grid is redrawn during resizes.
            this.DoubleBuffered = true;

            // With auto-sized elements, FitGridToContainer computes the grid size. Otherwise the
            // grid starts at Settings.ElementSize and sizes itself through AutoSize, and is only
            // positioned afterwards.
            grid.AutoSizeElements = Settings.AutoSizeElements;
            if (!Settings.AutoSizeElements) {
                grid.Size = Settings.ElementSize;
                grid.AutoSize = true;
            }

            this.grid.GridVisible = this.Settings.GridVisible;
            this.grid.InteractiveBorder = this.Settings.InteractiveBorder;
            this.grid.InteractiveBorderGap = this.Settings.InteractiveBorderGap;
            this.grid.GridBorder = this.Settings.GridBorder;
            this.grid.UnselectedElementColor = this.Settings.UnselectedElementColor;
            // The drag rectangle takes the unselected colour here. SelectStimulator recolours it
            // for the chosen stimulator.
            this.grid.DragRectangleColor = this.Settings.UnselectedElementColor;
            this.grid.LabelsOnElectrodeVisible = this.Settings.LabelsOnElectrodeVisible;
            this.grid.ElectrodelabelFontSize = this.Settings.ElectrodeLabelFontSize;

            this.UpdateStimulationTargetSelectionButtons();
            this.UpdateStimulationTargetSelectionButtonImages();

            // With no layout loaded yet the grid is not rebuilt. Grid.Rows and Columns would be
            // meaningless for fitting.
            if (layout.Count > 0) {
                this.grid.CreateGrid(this.ToGridList(layout), this.Settings.ElementSize, this.Settings.GridStyle);
                this.FitGridToContainer();
            }

            // These visibilities also feed the vertical offset in FitGridToContainer, so the grid
            // is refitted on the next resize.
            this.ExternalStimulationPanel.Visible = this.Settings.ExternalStimulationPanelVisible;
            this.MeaLayoutTitlePanel.Visible = this.Settings.MeaLayoutTitlePanelVisible;
        }

        private void UpdateStimulationTargetSelectionButtonImages() {
            // A stored -1 means no separate button count was given, as in the constructor's call
            // to CreateGui.
            var numberOfStimulatorsPerHeadstage = this.Settings.NumberOfStimulatorButtonsPerHeadstage;
            if (numberOfStimulatorsPerHeadstage == -1) {
                numberOfStimulatorsPerHeadstage = this.Settings.NumberOfStimulatorsPerHeadstage;
            }
            foreach (var item in this.stimulusButtons) {
                // Maps a stimulus id to one of the per-headstage colours. With 4 per headstage, id
                // 6 gives (5 % 4) + 1 = 2, the blue image. Ids whose slot has no image keep their
                // designer image.
                int fromZero = (item.Key - 1) % numberOfStimulatorsPerHeadstage + 1;
                if (!this.buttonImages.ContainsKey(fromZero)) continue;
                item.Value.Image = this.buttonImages[fromZero];
            }

            // Once hidden here, the two clear buttons are never made visible again by this
            // control. UpdateGuiState still sets their Enabled state.
            if (Settings.HasNoElectrodeLayoutGrid) {
                toolStripButtonClearSelectedStimulus.Visible = false;
                toolStripButtonClearAllStimuli.Visible = false;
            }
        }

        /// <summary>
        /// Only ids in stimulusIDsForHeadstage become visible. When names are passed, they must
        /// contain every one of those ids, or the lookup throws.
        /// </summary>
        private void UpdateStimulationTargetSelectionButtons(Dictionary<int, string> byPassStimNames = null) {
            // Every button is hidden first, so ids dropped from the headstage disappear when a new
            // id list arrives.
            foreach (var stimulusButton in this.stimulusButtons) {
                stimulusButton.Value.Visible = false;
            }

            // With the ids 5 to 8, only buttons 5 to 8 are visible after this loop, and each can
            // take its tooltip from the names.
            foreach (var key in this.stimulusIDsForHeadstage) {
                // Throws if an id lies outside 1 to 18, because only those buttons exist.
                var button = this.stimulusButtons[key];
                var visible = true;
                button.Visible = visible;
                if (byPassStimNames == null) continue;
                // Without names, a button keeps whatever tooltip it last had, initially the
                // designer text.
                this.stimulusButtons[key].ToolTipText = string.Format("Select Stimulus {0}", byPassStimNames[key]);
            }
        }

        /// <summary>
        /// Deselection copies toolStrip.BackColor onto the buttons, so deselected buttons take on
        /// this colour from the next selection change.
        /// </summary>
        internal void SetBackgroundColors(Color backgroundColor, Color toolStripBackgroundColor) {
            this.BackColor = backgroundColor;
            this.toolStrip.BackColor = toolStripBackgroundColor;
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged, so a change here is echoed to the settings view
        /// and to EvtArtefactSuppression. Going from None to DedicatedAndBlanking raises the event
        /// twice: first Blanking, after the blanking toggle changes, then DedicatedAndBlanking. A
        /// value outside the four cases leaves both toggles unchanged.
        /// </summary>
        internal void SetArtefactSuppressionMode(SettingsStimulator.enArtefactSuppression artefactSuppression) {
            switch (artefactSuppression) {
                case SettingsStimulator.enArtefactSuppression.None:
                    this.toolStripButtonBlanking.Checked = false;
                    this.toolStripButtonDedicatedStim.Checked = false;
                    break;

                case SettingsStimulator.enArtefactSuppression.Blanking:
                    this.toolStripButtonBlanking.Checked = true;
                    this.toolStripButtonDedicatedStim.Checked = false;
                    break;

                case SettingsStimulator.enArtefactSuppression.Dedicated:
                    this.toolStripButtonBlanking.Checked = false;
                    this.toolStripButtonDedicatedStim.Checked = true;
                    break;

                case SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking:
                    this.toolStripButtonBlanking.Checked = true;
                    this.toolStripButtonDedicatedStim.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// The steps run in a fixed order. layout is set before the grid list is built from it, and
        /// stimulusIDsForHeadstage is set before the buttons are updated from it.
        /// SelectStimulator(-1) then refreshes the GUI and raises EvtControl with SelectStimulus
        /// and id -1.
        /// </summary>
        internal void InitializeSelectionView(List<InfoSite> gridLayout, string meaID, string meaName,
            Dictionary<int, string> byPassStimNames, List<int> stimulusIDsForHeadstage, ScuInfo scuInfo) {
            {
                // Restores grid visibility from Settings, which ResetSelectionView may have
                // switched off.
                this.grid.GridVisible = this.Settings.GridVisible;
                this.layout = gridLayout;
                var gridList = this.ToGridList(this.layout);
                this.grid.CreateGrid(gridList, this.Settings.ElementSize, this.Settings.GridStyle);
                this.FitGridToContainer();
                this.LabelMeaTitle.Text = meaName;
                this.stimulusIDsForHeadstage = stimulusIDsForHeadstage;
                this.UpdateStimulationTargetSelectionButtons(byPassStimNames);
                // Clears any stimulator selection, because the old selection refers to the
                // previous layout.
                this.SelectStimulator(-1);
                this.currentMeaID = meaID;
            }
            // ListModeData carries the MEA and SCU identity so that saved pattern files can be
            // checked against the current setup on load.
            this.ListModeData.MeaID = meaID;
            // ListModeData is dereferenced here without a check, so it must already be set.
            this.ListModeData.MeaName = meaName;
            this.ListModeData.ScuInfo = scuInfo;
        }

        /// <summary>
        /// Only empties and hides the grid. layout, the visible buttons and the selection stay as
        /// they are until the next InitializeSelectionView.
        /// </summary>
        internal void ResetSelectionView() {
            {
                this.grid.ClearGrid();
                this.grid.GridVisible = false;
            }
            this.grid.Invalidate();
        }

        public void SetGridBackgroundImage(Image image) {
            // Stretch makes the image fill the grid whatever its aspect ratio.
            this.grid.BackgroundImageLayout = ImageLayout.Stretch;
            this.grid.BackgroundImage = image;
        }

        /// <summary>
        /// Turns off only mouse dragging. Whether selection is allowed at all follows
        /// setupStgAllowed in UpdateGuiState.
        /// </summary>
        internal void SetInteractiveSiteSelection(bool enable) {
            this.grid.DisableMouseDrag = !enable;
        }

        internal void InitializeStimulatorStartModes(Dictionary<int, SettingsStimulator.enStartMode> startModes) {
            // Device callbacks may arrive on a worker thread. The call is re-dispatched
            // synchronously onto the UI thread before touching controls.
            if (this.InvokeRequired) {
                this.Invoke(new Action<Dictionary<int, SettingsStimulator.enStartMode>>(this.InitializeStimulatorStartModes), new object[] { startModes });
                return;
            }
            // The modes are stored first, because UpdateGuiState reads them to decide which start
            // buttons are enabled.
            this.UpdateStimulatorStartModes(startModes);
            this.UpdateGuiState();
        }

        private void UpdateStimulatorStartModes(Dictionary<int, SettingsStimulator.enStartMode> startModes) {
            foreach (var kvp in startModes) {
                // The indexer overwrites the listed ids and leaves every other id's start mode
                // unchanged.
                this.currentStartModes[kvp.Key] = kvp.Value;
            }
        }


        /// <summary>
        /// The list is positional. Entry 0 belongs to stimulus id OffsetOfFirstStimulus + 1, so
        /// with offset 4 the third entry updates id 7.
        /// </summary>
        internal void SetStimulatorStates(List<StimulationTool.enState> stimulatorStates) {
            // Invoke blocks the calling thread until the UI thread has applied the states.
            if (this.InvokeRequired) {
                this.Invoke(new Action<List<StimulationTool.enState>>(this.SetStimulatorStates), new object[] { stimulatorStates });
                return;
            }

            foreach (var s in stimulatorStates.WithIndex()) {
                // Each position becomes an id. With offset 0, the list Idle, Running updates ids 1
                // and 2.
                this.currentStates[s.Index + 1 + this.Settings.OffsetOfFirstStimulus] = s.Value;
            }

            // Before the handle exists, only the state dictionary is updated. UpdateGuiState runs
            // later from the next call that has a handle.
            if (this.IsHandleCreated) {
                this.UpdateGuiState();
                // If any stimulator is disconnected, a list mode download is impossible, so the
                // button is disabled and uncoloured.
                if (this.currentStates.ContainsValue(StimulationTool.enState.Disconnected)) {
                    this.btnDownload.Enabled = false;
                    this.btnDownload.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                }
            }
        }

        /// <summary>
        /// setupStgAllowed gates grid selection, clearing, artefact toggles, the external panel and
        /// the settings view. startStgAllowed gates starting, and stopStgAllowed gates stopping.
        /// </summary>
        internal void SetAllowUserInput(bool setupStgAllowed, bool startStgAllowed, bool stopStgAllowed) {
            if (this.InvokeRequired) {
                this.Invoke(new DelegateAllowUserInput(this.SetAllowUserInput), new object[] { setupStgAllowed, startStgAllowed, stopStgAllowed });
                return;
            }
            this.setupStgAllowed = setupStgAllowed;
            this.startStgAllowed = startStgAllowed;
            this.stopStgAllowed = stopStgAllowed;

            if (this.IsHandleCreated) {
                // Like SetStimulatorStates, the refresh is deferred until the control has a window
                // handle.
                this.UpdateGuiState();
            }
        }

        /// <summary>
        /// Entries not mentioned in the dictionary keep their previous value.
        /// </summary>
        internal void SetStimulusElectrodeDefined(Dictionary<int, bool> defined) {
            foreach (var kvp in defined) {
                this.stimulusAndElectrodeDefined[kvp.Key] = kvp.Value;
            }
            this.UpdateGuiState();
        }

        /// <summary>
        /// Derives the enabled state, icons and tooltips of all controls from the current states,
        /// start modes, selection and permission flags, then publishes them through
        /// EvtGuiStateChanged.
        /// </summary>
        private void UpdateGuiState() {
            // Starts true and only becomes false when a checked id is Disconnected.
            var stgMinimumConnected = true;
            var numberOfStgsRunning = 0; //Started
            var numberOfAllStgsRunning = 0;
            // Only the first NumberOfStimulatorsPerHeadstage ids count towards "minimum
            // connected". One disconnected id among them disables the activity map and start/stop
            // all.
            for (int i = 1 + this.Settings.OffsetOfFirstStimulus;
                 i <= this.Settings.NumberOfStimulatorsPerHeadstage + this.Settings.OffsetOfFirstStimulus;
                 i++) {
                if (this.currentStates[i] == StimulationTool.enState.Disconnected) {
                    stgMinimumConnected = false;
                }
            }
            // numberOfAllStgsRunning counts every stimulator. numberOfStgsRunning counts only the
            // ones on the current headstage.
            foreach (var stg in this.currentStates.Keys) {
                if (currentStates[stg] == StimulationTool.enState.Running) {
                    numberOfAllStgsRunning++;
                }
                if (!this.stimulusIDsForHeadstage.Contains(stg)) continue;
                if (this.currentStates[stg] == StimulationTool.enState.Running) {
                    numberOfStgsRunning++;
                }
            }
            // True only when no stimulator of this headstage is running. Clearing, artefact
            // suppression and the activity map are locked while any is running.
            var anyStgStoped = numberOfStgsRunning == 0;

            // numberOfStgsAutoStart counts stimulators whose start mode is Manual. Only whether it
            // is above zero matters, for enabling start/stop all.
            var numberOfStgsAutoStart = 0;
            foreach (var val in this.currentStartModes.Values) {
                if (val == SettingsStimulator.enStartMode.Manual) {
                    numberOfStgsAutoStart++;
                }
            }
            // Any id the dictionaries do not hold, including -1, leaves this false.
            var selectedStgStart = false;
            // With no selection (-1), no key matches, so the individual start and stop stay off.
            if (this.currentStartModes.ContainsKey(this.currentSelectionID)) {
                var selectedStartModeManual = this.currentStartModes[this.currentSelectionID] == SettingsStimulator.enStartMode.Manual;
                var selectedStgStateIdle = this.currentStates[this.currentSelectionID] == StimulationTool.enState.Idle;
                var selectedStgDefined = this.stimulusAndElectrodeDefined[this.currentSelectionID];
                // An individual start needs Manual start mode, Idle state and a defined stimulus
                // and electrode set, all at once.
                selectedStgStart = selectedStartModeManual && selectedStgStateIdle && selectedStgDefined;
            }

            // Running is the only state that turns the individual button into a stop button.
            var selectedStgStop = false;
            if (this.currentStates.ContainsKey(this.currentSelectionID)) {
                selectedStgStop = this.currentStates[this.currentSelectionID] == StimulationTool.enState.Running;
            }

            // Stops at the first stimulator that could be started manually.
            var anyStgCanStart = false;
            // Indexes all three dictionaries for every tracked id, which is why they must share
            // one key set.
            for (int i = 1 + this.Settings.OffsetOfFirstStimulus;
                 i <= this.maxNumberOfStimulators + this.Settings.OffsetOfFirstStimulus;
                 i++) {
                var startModeManual = this.currentStartModes[i] == SettingsStimulator.enStartMode.Manual;
                var stateIdle = this.currentStates[i] == StimulationTool.enState.Idle;
                var defined = this.stimulusAndElectrodeDefined[i];
                if (startModeManual && stateIdle && defined) {
                    anyStgCanStart = true;
                    break;
                }
            }
            // Clearing the selected stimulus needs a selection and setup permission. Defining it
            // needs only a selection.
            toolStripButtonClearSelectedStimulus.Enabled = !(this.currentSelectionID == -1) && this.setupStgAllowed;
            // Defining needs no setup permission, so the dialog can be opened while input is
            // restricted.
            toolStripButtonDefineSelectedStimulus.Enabled = !(this.currentSelectionID == -1);
            if (selectedStgStop) {
                toolStripButtonStartStopSelectedStimulus.Image = Resources.CMOS_MEA_Control_stim_area_stop;
                toolStripButtonStartStopSelectedStimulus.ToolTipText = "Stop selected Stimulus";
                toolStripButtonStartStopSelectedStimulus.Enabled = this.stopStgAllowed;
            } else {
                toolStripButtonStartStopSelectedStimulus.Image = Resources.CMOS_MEA_Control_stim_area_start;
                toolStripButtonStartStopSelectedStimulus.ToolTipText =
                    this.downloadAndStart
                        ? "Download and start selected Stimulus\n(download only if necessary)"
                        : "Start selected Stimulus";
                toolStripButtonStartStopSelectedStimulus.Enabled = selectedStgStart && this.startStgAllowed;
            }

            // While setup is not allowed, the grid ignores new selections but keeps showing the
            // current sites.
            this.grid.EnableSelection = this.setupStgAllowed;
            this.ExternalStimulationPanel.Enabled = !(this.currentSelectionID == -1) && this.setupStgAllowed;
            this.toolStripButtonClearAllStimuli.Enabled = anyStgStoped && this.setupStgAllowed;
            this.toolStripButtonBlanking.Enabled = anyStgStoped && this.setupStgAllowed;
            // The dedicated toggle additionally needs DedicatedElectrodesAllowed.
            this.toolStripButtonDedicatedStim.Enabled = anyStgStoped && this.setupStgAllowed && this.dedicatedElectrodesAllowed;
            // The activity map needs the first per-headstage ids connected and nothing on this
            // headstage running.
            this.toolStripButtonDisplayActivityMap.Enabled = anyStgStoped && stgMinimumConnected;
            // When nothing on this headstage runs, the all-button offers start. When something
            // runs, it offers stop. The tooltip wording depends on whether there is more than one
            // stimulator group.
            if (anyStgStoped) {
                this.toolStripButtonStartStopAllChannels.Image = Resources.CMOS_MEA_Control_play_24;
                if (this.downloadAndStart)
                    this.toolStripButtonStartStopAllChannels.ToolTipText = this.Settings.NumberOfStimulatorGroups > 1
                        ? "Download and start Stimuli\n(download only if necessary)"
                        : "Download and start all Stimuli\n(download only if necessary)";
                else
                    this.toolStripButtonStartStopAllChannels.ToolTipText = this.Settings.NumberOfStimulatorGroups > 1
                        ? "Start Stimuli"
                        : "Start all Stimuli";
            } else if (numberOfStgsRunning > 0) {
                this.toolStripButtonStartStopAllChannels.Image = Resources.CMOS_MEA_Control_stop_24;
                this.toolStripButtonStartStopAllChannels.ToolTipText = this.Settings.NumberOfStimulatorGroups > 1 ? "Stop Stimuli" : "Stop all Stimuli";
            }
            // Start/stop all is enabled either for starting (a Manual-mode stimulator exists,
            // starting is allowed and some stimulator is ready to start manually) or for stopping
            // (something runs and stopping is allowed). In both cases it also requires the minimum
            // connection.
            if ((numberOfStgsAutoStart > 0 && this.startStgAllowed && anyStgCanStart)
                || (numberOfStgsRunning > 0 && this.stopStgAllowed)) {
                // For example, with offset 0, 4 per headstage, headstage ids 1 to 4 and the states
                // Idle, Idle, Running, Idle, one stimulator runs, so the stop image and a stop
                // tooltip are shown. The button is enabled when stopping is allowed and none of
                // ids 1 to 4 is disconnected.
                this.toolStripButtonStartStopAllChannels.Enabled = stgMinimumConnected;
            } else {
                this.toolStripButtonStartStopAllChannels.Enabled = false;
            }
            // The four values are, in order: setup permission, setup with dedicated electrodes
            // allowed, setup with nothing running on this headstage, and setup permission again.
            this.StgSettingsView.SetEnabled(this.setupStgAllowed, this.setupStgAllowed && this.dedicatedElectrodesAllowed, this.setupStgAllowed && anyStgStoped, this.setupStgAllowed);
            // Raised on every GUI refresh, including refreshes where nothing visible changed.
            this.OnEvtGuiStateChanged(new GuiStateChangedEventArgs(this.toolStripButtonStartStopAllChannels.ToolTipText, this.toolStripButtonStartStopAllChannels.Enabled, numberOfStgsRunning, numberOfAllStgsRunning, this.downloadAndStart, this.startStgAllowed, this.stopStgAllowed, this.stimulusAndElectrodeDefined));
        }


        /// <summary>
        /// The grid shows the sites of every stimulator in the selection. currentElectrodeSelection
        /// keeps only the stimulators of the current headstage, and that is what list mode patterns
        /// store.
        /// </summary>
        internal void DefineElectrodeSelection(ElectrodeSelection electrodeSelection) {
            // Previously coloured sites are dropped before repainting, so a stimulator missing
            // from the new selection shows no sites afterwards.
            this.grid.ClearElements();
            foreach (var stg in electrodeSelection.Selection.Keys) {
                foreach (var gl in electrodeSelection.Selection[stg])
                    this.grid.SetElement(new Point(gl.GridX, gl.GridY), this.GetSelectionColor(stg), gl.Name);
            }
            // A new container is built each time, but the site lists themselves are the ones from
            // the passed selection, not copies.
            this.currentElectrodeSelection = new ElectrodeSelection();
            foreach (var kvp in electrodeSelection.Selection) {
                if (!this.stimulusIDsForHeadstage.Contains(kvp.Key))
                    continue;
                this.currentElectrodeSelection.Selection.Add(kvp.Key, kvp.Value);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Changing this immediately re-evaluates the dedicated-electrode toggle and the settings
        /// view enablement.
        /// </summary>
        public bool DedicatedElectrodesAllowed {
            // The setter refreshes the GUI at once and does not re-dispatch to the UI thread, so
            // it must be set on the UI thread.
            get { return dedicatedElectrodesAllowed; }
            set {
                dedicatedElectrodesAllowed = value;
                UpdateGuiState();
            }
        }


        private Color GetSelectionColor(int stgId) {
            // Same slot mapping as the button images. With 4 per headstage, id 7 uses colour entry
            // (6 % 4) + 1 = 3. SelectedElementColor must hold keys
            // 1..NumberOfStimulatorsPerHeadstage.
            return Settings.SelectedElementColor[(stgId - 1) % Settings.NumberOfStimulatorsPerHeadstage + 1];
        }

        /// <summary>
        /// The toolbar can be moved to any edge. FitGridToContainer does not account for it,
        /// because it measures only the grid panel.
        /// </summary>
        internal void SetToolbarDock(DockStyle dockStyle) {
            this.toolStrip.Dock = dockStyle;
        }

        /// <summary>
        /// Only visibility changes here. UpdateGuiState still decides Enabled from the running
        /// state and the connection check.
        /// </summary>
        internal void SetActivityMapEnabled(bool visible) {
            this.toolStripButtonDisplayActivityMap.Visible = visible;
        }

        internal void SetStimulationChannelArtefactSuppressionEnabled(bool visible) {
            this.toolStripButtonBlanking.Visible = visible;
            this.toolStripButtonDedicatedStim.Visible = visible;
        }

        /// <summary>
        /// The separator is hidden together with the button, so the toolbar keeps no dangling
        /// divider.
        /// </summary>
        internal void SetSettingsButtonEnabled(bool enable) {
            this.toolStripButtonSettings.Visible = enable;
            this.toolStripSeparator3.Visible = enable;
        }

        internal void SetDefineStimButtonEnabled(bool enable) {
            this.toolStripButtonDefineSelectedStimulus.Visible = enable;
        }

        /// <summary>
        /// Takes effect at once, because UpdateGuiState rewrites both start tooltips from this
        /// flag.
        /// </summary>
        internal void SetDownloadAndStartOptionEnabled(bool enabled) {
            this.downloadAndStart = enabled;
            this.UpdateGuiState();
        }

        /// <summary>
        /// Keeps the layout order and pairs each grid position with the site name shown as its
        /// label.
        /// </summary>
        private List<Tuple<Point, string>> ToGridList(List<InfoSite> infoSites) {
            List<Tuple<Point, String>> returnvalue =
                new List<Tuple<Point, String>>();
            foreach (InfoSite infoSite in infoSites) {
                returnvalue.Add(
                    Tuple.Create(new Point(infoSite.GridX, infoSite.GridY),
                                 infoSite.Name));
            }
            return returnvalue;
        }
        #endregion

        #region Mouse events

        private void GridOnEvtMouseEnterGridElement(SelectionGrid.MousePositionEventArgs e) {
            // Only the element type and position are passed on. The site name is looked up in
            // layout.
            this.OnMouseEnter(e.Type, e.Position);
        }

        /// <summary>
        /// Over an element, the label shows the site name, or keeps its old text if no layout site
        /// has that position. Over a border line it shows the row or column index.
        /// </summary>
        private void OnMouseEnter(SelectionGrid.enType type, Point position) {
            switch (type) {
                case SelectionGrid.enType.GridElement:
                    // Linear search over all sites. The first site at the hovered position
                    // supplies the label.
                    foreach (InfoSite item in this.layout) {
                        if (item.GridX == position.X && item.GridY == position.Y) {
                            this.toolStripLabelCurrentElectrodePosition.Text = item.Name;
                            return;
                        }
                    }
                    break;
                case SelectionGrid.enType.RowElement:
                    this.toolStripLabelCurrentElectrodePosition.Text = "Row (" + position.Y.ToString() + ")";
                    break;
                case SelectionGrid.enType.ColumnElement:
                    this.toolStripLabelCurrentElectrodePosition.Text = "Column (" + position.X.ToString() + ")";
                    break;
            }
        }

        private void GridOnEvtMouseLeaveGridElement(EventArgs e) {
            // Resets the label to the designer's placeholder text.
            this.toolStripLabelCurrentElectrodePosition.Text = "---";
        }

        #endregion

        /// <summary>
        /// The selection rectangle is inclusive on all four edges. Grid cells without a layout site
        /// are simply skipped.
        /// </summary>
        private void Grid_EvtSelect(SelectionGrid.SelectEventArgs e) {
            // The cost is the covered cells times the number of sites. A 10 by 10 rectangle over a
            // 1000-site layout makes 100,000 comparisons.
            if (this.EvtSelection != null) {
                List<InfoSite> newSelection = new List<InfoSite>();
                for (int i = e.Left; i <= e.Right; i++) {
                    for (int j = e.Top; j <= e.Bottom; j++) {
                        foreach (InfoSite site in this.layout) {
                            if (site.GridX == i) {
                                if (site.GridY == j) {
                                    newSelection.Add(site);
                                }
                            }
                        }
                    }
                }
                // In list mode, subscribers first apply the new sites. AddNewPattern then copies
                // the resulting electrode selection into the current pattern, so this order
                // matters.
                if (this.listModeActive) {
                    // Raised even when currentSelectionID is -1, so subscribers must handle a
                    // selection with no stimulator.
                    this.EvtSelection(new SelectionEventArgs(this.currentSelectionID, newSelection));
                    this.AddNewPattern();
                } else {
                    this.EvtSelection(new SelectionEventArgs(this.currentSelectionID, newSelection));
                }
            }
        }

        private void ToolStripButtonExternalStimulation_OnCheckStateChanged(Object sender, EventArgs e) {
            // Suppressed while SetExternalStimulationEnabled sets the checkbox programmatically,
            // so a host update is not echoed back as a user action.
            if (!this.preventControlAction) {
                this.ExternaStimulationEnabled(this.CheckBoxExternalStimulation.Checked);
                // Refreshes the toolbar after the host has had a chance to react to the change.
                this.UpdateGuiState();
            }
        }


        #region Toolstrip button commands

        /// <summary>
        /// Forwards the settings view's args unchanged.
        /// </summary>
        private void StgSettingsView_OnEvtOutputModeChanged(OutputModeChangedEventArgs obj) {
            if (this.EvtOutputModeChanged != null) {
                this.EvtOutputModeChanged(obj);
            }
        }

        /// <summary>
        /// Setting Checked on a toggle raises its CheckedChanged, which runs
        /// toolStripButtonBlanking_Click whenever the value actually changes.
        /// </summary>
        private void EvtArtefactSuppressionChanged(ArtefactSuppressionEventArgs e) {
            // Blanking is on for Blanking and DedicatedAndBlanking, and dedicated is on for
            // Dedicated and DedicatedAndBlanking.
            var blanking = e.ArtefactSuppression == SettingsStimulator.enArtefactSuppression.Blanking ||
                           e.ArtefactSuppression == SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking;
            toolStripButtonBlanking.Checked = blanking;
            this.toolStripButtonDedicatedStim.Checked = e.ArtefactSuppression == SettingsStimulator.enArtefactSuppression.Dedicated ||
                                                        e.ArtefactSuppression == SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking;
            // Raised with the settings view's args after the toggles were set, so the toggle
            // handler may already have published an equivalent mode.
            if (this.EvtArtefactSuppression != null)
                this.EvtArtefactSuppression(e);
        }

        protected override void OnSizeChanged(EventArgs e) {
            // Skipped during construction, because the grid and settings are not complete yet. The
            // constructor fits the grid explicitly afterwards.
            if (this.initialize) {
                return;
            }
            // base.OnSizeChanged is skipped too during construction, so SizeChanged subscribers
            // never see resizes made while the GUI is built.
            base.OnSizeChanged(e);
            this.FitGridToContainer();
        }

        /// <summary>
        /// Centres the grid in its panel and sizes it when elements auto-size. gridYOffset keeps
        /// the grid below the title and external stimulation panels.
        /// </summary>
        private void FitGridToContainer() {
            // Starts at zero and grows by the height of each visible top panel.
            int gridYOffset = 0;


            if (this.Settings.MeaLayoutTitlePanelVisible) {
                // 31 is the designer height of each top panel.
                gridYOffset += 31;
            }
            if (this.Settings.ExternalStimulationPanelVisible) {
                gridYOffset += 31;
            }
            int gridWidth;
            int gridHeight;
            if (this.grid.AutoSizeElements) {
                // Keeps a 20 px margin in each direction. With the panel at 372 by 351, no top
                // panels and a 64 by 64 grid, the container is 352 by 331, both whole-multiple
                // sizes are 320, the ratio 1 is below 352/331, and the grid becomes 320 by 320. It
                // is placed at Left 26 and Top 15.
                int containerWidth = this.MeaLayoutGridPanel.Width - 20;
                int containerHeight = this.MeaLayoutGridPanel.Height - (20 + gridYOffset);
                // Rounds down to a whole multiple of the column count, so every cell gets the same
                // integer width. For example, a 352 px width with 64 columns gives 5 * 64 = 320.
                gridWidth = containerWidth / this.grid.Columns * this.grid.Columns;
                gridHeight = containerHeight / this.grid.Rows * this.grid.Rows;
                double containerRatio = (double)containerWidth / (double)containerHeight;
                // If the grid is relatively wider than the container, the width is the limit and
                // the height follows from it. Otherwise the height limits and the width follows.
                if ((double)this.grid.Columns / (double)this.grid.Rows > containerRatio) {
                    this.grid.Width = gridWidth;
                    this.grid.Height = gridWidth / this.grid.Columns * this.grid.Rows;
                } else {
                    this.grid.Width = gridHeight / this.grid.Rows * this.grid.Columns;
                    this.grid.Height = gridHeight;
                }
            } else {
                // With fixed-size elements, empty rows at the top of the layout are cells without
                // a site. Each one pulls the grid up by one element height, but never above the
                // panel top.
                Dictionary<int, bool> lines = new Dictionary<int, bool>();
                for (int i = 0; i < grid.Rows; i++) {
                    lines.Add(i, true);
                }
                foreach (var item in this.layout) {
                    lines[item.GridY] = false;
                }
                for (int i = 0; i < this.grid.Rows; i++) {
                    if (lines[i]) {
                        // With an element height of 10 and two empty top rows, an offset of 31
                        // becomes 11. Four empty rows would give -9, which is raised to 0.
                        gridYOffset -= Settings.ElementSize.Height;
                    } else {
                        break;
                    }
                }
                gridYOffset = Math.Max(0, gridYOffset);
            }
            // Centres horizontally. A grid wider than its panel gets a negative Left and is
            // clipped on both sides.
            this.grid.Left = (this.MeaLayoutGridPanel.Width - this.grid.Width) / 2;
            // Top is never less than gridYOffset, so the top panels never cover the grid.
            this.grid.Top = Math.Max((this.MeaLayoutGridPanel.Height - this.grid.Height) / 2, gridYOffset);
        }

        #endregion

        #region Implementation

        private void toolStripButtonSelectStimulus_Click(object sender, EventArgs e) {
            // The designer Tag holds the stimulus id as a string from "1" to "18".
            int stimulatorIndex = int.Parse((string)((ToolStripButton)sender).Tag);
            this.SelectStimulator(stimulatorIndex);
        }

        /// <summary>
        /// Resets the selection without UpdateGuiState or EvtControl, unlike SelectStimulator(-1).
        /// </summary>
        public void ClearSelection() {
            foreach (var kvp in this.stimulusButtons) {
                kvp.Value.BackColor = this.toolStrip.BackColor;
            }
            this.grid.DragRectangleColor = Settings.UnselectedElementColor;
            // Unlike SelectStimulator, no EvtControl is raised, so the host is not told that the
            // selection was dropped.
            this.currentSelectionID = -1;
        }

        public void SetNewMeaArray(int stimulatorIndex) {
            // Uses the toggle behaviour of SelectStimulator, so passing the id that is already
            // selected deselects it.
            this.SelectStimulator(stimulatorIndex);
        }

        /// <summary>
        /// nextSelection must be -1 or a key of stimulusButtons. With 3 selected, passing 3
        /// deselects it and passing 5 moves the highlight and the drag colour to 5.
        /// </summary>
        private void SelectStimulator(int nextSelection) {
            // Clicking the already selected stimulator, or passing -1, deselects it. Any other id
            // selects that stimulator and colours its button and the drag rectangle.
            if (this.currentSelectionID == nextSelection || nextSelection == -1) {
                if (this.currentSelectionID != -1) {
                    // Only the previously selected button is reset, because no other button can
                    // carry the highlight.
                    this.stimulusButtons[this.currentSelectionID].BackColor = this.toolStrip.BackColor;
                }
                this.grid.DragRectangleColor = Settings.UnselectedElementColor;
                this.currentSelectionID = -1;
            } else {
                foreach (var kvp in this.stimulusButtons) {
                    kvp.Value.BackColor = this.toolStrip.BackColor;
                }
                this.stimulusButtons[nextSelection].BackColor = Color.LightGreen;
                this.grid.DragRectangleColor = GetSelectionColor(nextSelection);
                this.currentSelectionID = nextSelection;
            }
            this.UpdateGuiState();

            // Raised after the GUI refresh. The id is -1 when the call ended in deselection.
            if (this.EvtControl != null)
                this.EvtControl(new ControlEventArgs(new List<int> { this.currentSelectionID }, enCommand.SelectStimulus));
        }

        private void toolStripButtonClearAllStimuli_Click(object sender, EventArgs e) {
            // Clears the sites of every stimulator on this headstage, not only the visible
            // selection.
            this.EvtControlCommand(this.stimulusIDsForHeadstage);
        }

        private void ToolStripButtonClear_Click(object sender, EventArgs e) {
            // The button is disabled without a selection, so the id here is normally a real
            // stimulus id.
            List<int> ids = new List<int> { this.currentSelectionID };
            this.EvtControlCommand(ids);
        }

        private void EvtControlCommand(List<int> stimulusIds) {
            // The clear command is raised before the list is touched, so the redrawn entry shows
            // the pattern as the subscribers left it.
            if (this.EvtControl != null) {
                this.EvtControl(new ControlEventArgs(stimulusIds, enCommand.ClearSiteSelection));
                if (this.listModeActive) {
                    // The list entry is removed and reinserted so the ListBox redraws its text
                    // from the updated pattern. Reinserting at the same index and reselecting it
                    // keeps the user's position.
                    int cachedSelectedPattern = this.lbListModePatterns.SelectedIndex;
                    if (cachedSelectedPattern != -1) {
                        this.lbListModePatterns.Items.RemoveAt(cachedSelectedPattern);
                        this.lbListModePatterns.Items.Insert(cachedSelectedPattern, this.ListModeData.GetCurrentPattern());
                        this.lbListModePatterns.SelectedIndex = cachedSelectedPattern;
                    }
                }
            }
        }

        // definition of stimulus by stimulus definition dialog
        private void toolStripButtonDefineStimulus_Click(object sender, EventArgs e) {
            if (this.EvtControl != null) {
                // Sends the selected id only. The dialog itself is up to the subscriber.
                List<int> stimulusIDs = new List<int> { this.currentSelectionID };
                this.EvtControl(new ControlEventArgs(stimulusIDs, enCommand.DefineStimulusDlg));
            }
        }

        // individual start/stop
        private void toolStripButtonStartStop_Click(object sender, EventArgs e) {
            // Guards against the indexer below throwing for -1.
            if (this.currentSelectionID == -1) {
                return;
            }
            if (this.EvtControl != null) {
                var ids = new List<int> { currentSelectionID };
                // Only Idle starts and only Running stops. Any other state makes the click do
                // nothing.
                if (currentStates[currentSelectionID] == StimulationTool.enState.Idle) {
                    this.EvtControl(new ControlEventArgs(ids, enCommand.StartStimulation));
                } else if (currentStates[currentSelectionID] == StimulationTool.enState.Running) {
                    this.EvtControl(new ControlEventArgs(ids, enCommand.StopStimulation));
                }
            }
        }

        // group/general start/stop
        private void toolStripButtonStartStopAllChannels_Click(Object sender, EventArgs e) {
            // All tracked stimulators are inspected here, not only those of the current headstage.
            Action<ControlEventArgs> evtControlHandler = this.EvtControl;
            if (evtControlHandler == null) return;
            StimulationTool.enState state = StimulationTool.enState.Idle;
            // The first Running state found decides on stop. A Disconnected state found before any
            // Running one cancels the action entirely.
            foreach (StimulationTool.enState st in this.currentStates.Values) {
                if (st == StimulationTool.enState.Running) {
                    state = StimulationTool.enState.Running;
                    break;
                } else if (st == StimulationTool.enState.Disconnected) {
                    return;
                }
            }
            // The start request lists every Manual-mode id, so subscribers receive ids that may
            // not be Idle or defined.
            if (state == StimulationTool.enState.Idle) {
                List<Int32> ilst = this.GetAllIdleStimulatorsIds();
                if (this.EvtControl != null)
                    this.EvtControl(new ControlEventArgs(ilst, enCommand.StartStimulation));
            } else if (state == StimulationTool.enState.Running) {
                List<int> ilst = this.GetAllRunningStimulatorsIds();
                var handler = this.EvtControl;
                if (handler == null) return;
                // Stop lists exactly the ids currently Running, on any headstage.
                handler(new ControlEventArgs(ilst, enCommand.StopStimulation));
            }
        }

        /// <summary>
        /// Returns every stimulator whose start mode is Manual, whatever its current state.
        /// </summary>
        internal List<Int32> GetAllIdleStimulatorsIds() {
            List<Int32> ilst = new List<Int32>();
            foreach (Int32 i in this.currentStartModes.Keys) {
                if (this.currentStartModes[i] == SettingsStimulator.enStartMode.Manual) {
                    ilst.Add(i);
                }
            }
            return ilst;
        }

        /// <summary>
        /// Key order is the dictionary's enumeration order.
        /// </summary>
        internal List<Int32> GetAllRunningStimulatorsIds() {
            List<Int32> ilst = new List<Int32>();
            foreach (Int32 i in this.currentStates.Keys) {
                if (this.currentStates[i] == StimulationTool.enState.Running) {
                    ilst.Add(i);
                }
            }
            return ilst;
        }

        // activity map
        private void ToolButtonActivityMapClick_Click(Object sender, EventArgs e) {
            if (this.EvtControl != null) {
                var ids = new List<int>();
                // No ids are meaningful for this command, so an empty list is sent.
                this.EvtControl(new ControlEventArgs(ids, enCommand.NeedBackgroundImage));
            }
        }

        // stimulation channel artefact suppression
        private void toolStripButtonBlanking_Click(object sender, EventArgs e) {
            // The settings view is updated first. The combined mode is then derived from both
            // toggles and published.
            this.StgSettingsView.UpdateArtefactSuppression(this.toolStripButtonBlanking.Checked, this.toolStripButtonDedicatedStim.Checked);
            var artefactSuppression = SettingsStimulator.enArtefactSuppression.None;
            if (this.toolStripButtonBlanking.Checked && this.toolStripButtonDedicatedStim.Checked) {
                artefactSuppression = SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking;
            } else if (this.toolStripButtonBlanking.Checked) {
                artefactSuppression = SettingsStimulator.enArtefactSuppression.Blanking;
            } else if (this.toolStripButtonDedicatedStim.Checked) {
                artefactSuppression = SettingsStimulator.enArtefactSuppression.Dedicated;
            }
            if (this.EvtArtefactSuppression != null)
                this.EvtArtefactSuppression(new ArtefactSuppressionEventArgs(artefactSuppression));
        }

        private void toolStripButtonStimulationSettings_Click(object sender, EventArgs e) {
            // The dialog is modal and edits StgSettingsView directly, and its changes arrive
            // through that view's events.
            DlgSettings dlgs = new DlgSettings(this.StgSettingsView);
            dlgs.ShowDialog();
        }

        #endregion

        #region Public interface

        public void SetExternalStimulationEnabled(bool enabled) {
            // The flag brackets the programmatic change so CheckedChanged does not raise
            // EvtExternaStimulationEnabled.
            this.preventControlAction = true;
            // No GUI refresh follows, because only the checkbox's visible state changes.
            this.CheckBoxExternalStimulation.Checked = enabled;
            this.preventControlAction = false;
        }

        public void SetListModeActive(bool enable) {
            this.ListModePanel.Visible = enable;
            // Setting the flag before the early return means grid selections stop updating
            // patterns as soon as list mode is switched off.
            this.listModeActive = enable;
            // Deactivating only unchecks the on/off box. Its CheckedChanged sends Deactivate if
            // the box was checked.
            if (enable == false) {
                this.cbListModeOnOff.CheckState = CheckState.Unchecked;
                return;
            }
            // List mode edits the first stimulator of the headstage, so that one is selected when
            // it is not already.
            if (this.stimulusIDsForHeadstage.Count > 0 && currentSelectionID != this.stimulusIDsForHeadstage.First()) {
                // SelectStimulator raises EvtControl with SelectStimulus for that id.
                SelectStimulator(this.stimulusIDsForHeadstage.First());
            }
            if (this.lbListModePatterns.Items.Count > 0) {
                this.btnDownload.Enabled = true;
                this.btnDownload.BackColor = Color.LightSalmon;
                // Setting the index raises SelectedIndexChanged when it changes, which sends
                // PatternIndexChanged and EvtSwitchSelection.
                this.lbListModePatterns.SelectedIndex = 0;
            } else {
                this.btnDownload.Enabled = false;
                this.btnDownload.BackColor = System.Windows.Forms.Control.DefaultBackColor;
            }
            // Reads Loop and LoopCount from ListModeData, so it must be set before list mode is
            // shown.
            this.InitializeLoopCountSelectionControls();
        }

        /// <summary>
        /// Combo index 0 ("infinite") maps to -1, indices 1 to 3 map to 1 to 3, and an unchecked
        /// Loop maps to 0. A checked Loop with no combo selection also yields -1.
        /// </summary>
        private int GetLoopCount() {
            int loopCount = -1;
            if (cbLoop.Checked) {

                // Indices beyond 3 keep the initial -1, the same as infinite.
                if (cbLoopCount.SelectedIndex == 0) {
                    loopCount = -1;
                } else if (cbLoopCount.SelectedIndex == 1) {
                    loopCount = 1;
                } else if (cbLoopCount.SelectedIndex == 2) {
                    loopCount = 2;
                } else if (cbLoopCount.SelectedIndex == 3) {
                    loopCount = 3;
                }
            } else {
                loopCount = 0;
            }
            return loopCount;
        }

        /// <summary>
        /// Counts other than -1, 1, 2 or 3 leave the combo selection untouched.
        /// </summary>
        private void InitializeLoopCountSelectionControls() {

            // Only the count combo is updated. The Loop checkbox itself is not set from
            // ListModeData here.
            var loop = this.ListModeData.Loop;
            int loopCount = this.ListModeData.LoopCount;
            if (loop == false) {
                cbLoopCount.Enabled = false;
            } else {
                if (loop == true && loopCount == -1) {
                    // Setting SelectedIndex raises cbLoopCount_SelectedIndexChanged, which marks a
                    // download as pending.
                    cbLoopCount.SelectedIndex = 0;
                } else if (loop == true && loopCount == 1) {
                    cbLoopCount.SelectedIndex = 1;
                } else if (loop == true && loopCount == 2) {
                    cbLoopCount.SelectedIndex = 2;
                } else if (loop == true && loopCount == 3) {
                    cbLoopCount.SelectedIndex = 3;
                }
            }


        }

        private void cbLoop_CheckedChanged(object sender, EventArgs e) {
            // Any loop change marks the patterns as needing a download, but only if no stimulator
            // is disconnected.
            if (!currentStates.ContainsValue(StimulationTool.enState.Disconnected)) {
                this.btnDownload.Enabled = true;
                this.btnDownload.BackColor = Color.LightSalmon;
            }
            if (cbLoop.Checked) {
                // Looping on enables the count combo. Looping off disables it but keeps its
                // selected count for the next time.
                cbLoopCount.Enabled = true;
                // Defaults to "infinite" the first time looping is switched on.
                if (this.cbLoopCount.SelectedIndex == -1) {
                    this.cbLoopCount.SelectedIndex = 0;
                }
            } else {
                cbLoopCount.Enabled = false;
            }
        }

        private void btnStimulator_Update(object sender, EventArgs e) {
        }

        private void btnSetPattern_Click(object sender, EventArgs e) {
            // Needs a selected stimulator, since patterns are tied to the selection being edited.
            if (this.currentSelectionID != -1) {
                this.AddNewPattern();
            }
        }

        /// <summary>
        /// Copies the current electrode selection into the current pattern, creating the first
        /// pattern if none exists. It then marks a download as pending when every stimulator is
        /// connected.
        /// </summary>
        private void AddNewPattern() {

            // add new list mode pattern entry and copy current selection to it
            var lmp = this.ListModeData.GetCurrentPattern();
            // A null current pattern means the list is empty, so the first pattern is created with
            // the name "P" and selected.
            if (lmp == null) {
                this.ListModeData.AddNewPatternWithSites("P", this.currentElectrodeSelection);
                this.lbListModePatterns.Items.Add(this.ListModeData.GetCurrentPattern());
                this.lbListModePatterns.SelectedIndex = 0;
            } else {
                // Overwrites the sites of whichever pattern is current, which follows the list
                // selection.
                this.ListModeData.SetSitesToCurrentPattern(this.currentElectrodeSelection);
                // Assigning the item again refreshes its text in the ListBox.
                this.lbListModePatterns.Items[this.ListModeData.GetCurrentPatternIX()] = this.ListModeData.GetCurrentPattern();
            }
            // A pending download is only signalled when every stimulator is connected.
            if (this.currentStates.ContainsValue(StimulationTool.enState.Disconnected)) {
                return;
            }
            this.btnDownload.Enabled = true;
            this.btnDownload.BackColor = Color.LightSalmon;
        }

        /// <summary>
        /// A maximum of 0 means unlimited. Otherwise adding is refused once the list holds exactly
        /// the maximum.
        /// </summary>
        private bool CheckIfMaxPatternReached() {
            // With a maximum of 8 and 8 entries this returns true, and with 7 entries it returns
            // false.
            var result = false;
            if (this.Settings.MaxNumberOfListModePatterns != 0) {
                if (this.lbListModePatterns.Items.Count == this.Settings.MaxNumberOfListModePatterns) {
                    result = true;
                }
            }
            return result;
        }


        private void btnClone_Click(object sender, EventArgs e) {

            if (this.currentSelectionID != -1) {
                bool maxPatternReached = this.CheckIfMaxPatternReached();
                if (maxPatternReached) {
                    // The message shows the configured maximum, and no pattern is added.
                    MessageBox.Show(String.Format("Maximum number of patterns ({0}) reached. Cannot add pattern", this.Settings.MaxNumberOfListModePatterns));
                    return;
                }
                var lmp = this.ListModeData.GetCurrentPattern();
                if (lmp != null) {
                    // The clone becomes the current pattern and is selected, so its sites are
                    // shown on the grid.
                    var item = this.ListModeData.AddClone();
                    this.lbListModePatterns.Items.Add(this.ListModeData.GetCurrentPattern());
                    this.lbListModePatterns.SetSelected(this.lbListModePatterns.Items.Count - 1, true);
                    this.DefineElectrodeSelection(item.Sites);
                    // and show cloned electrode selection
                } else {
                    // With no pattern yet, the first one is created from the current selection
                    // and, unlike in AddNewPattern, not selected in the list.
                    this.ListModeData.AddNewPatternWithSites("P", this.currentElectrodeSelection);
                    this.lbListModePatterns.Items.Add(this.ListModeData.GetCurrentPattern());
                }
            } else {
                return;
            }
            if (this.currentStates.ContainsValue(StimulationTool.enState.Disconnected)) {
                return;
            }
            this.btnDownload.Enabled = true;
            this.btnDownload.BackColor = Color.LightSalmon;
        }

        protected void OnEvtListModeCommand(ListModeCommandArgs obj) {
            // Copies the delegate before the null check, as the other raisers do.
            var handler = this.EvtListModeCommand;
            if (handler != null) {
                handler(obj);
            }
        }

        /// <summary>
        /// The entry is removed from both the ListBox and ListModeData. The list is then rebuilt
        /// from ListModeData so both stay in the same order.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e) {
            var idx = this.lbListModePatterns.SelectedIndex;
            if (idx != -1) {
                // The index is kept so the previous entry can be chosen after the list is rebuilt.
                var selidx = this.lbListModePatterns.SelectedIndex;
                this.lbListModePatterns.Items.RemoveAt(this.lbListModePatterns.SelectedIndex);
                this.ListModeData.RemoveCurrentPattern();
                // remove current entry and select previous or first entry if first selected
                if (this.lbListModePatterns.Items.Count > 0) {
                    // Selects the previous entry, or the first when the first entry was removed.
                    // Removing index 3 selects 2, and removing index 0 selects the new index 0.
                    var newselidx = selidx != 0 ? selidx - 1 : 0;
                    // BeginUpdate and EndUpdate suppress repainting while the list is cleared and
                    // refilled.
                    this.lbListModePatterns.BeginUpdate();
                    this.lbListModePatterns.Items.Clear();
                    foreach (var pattern in this.ListModeData.ElectrodePatterns) {
                        this.lbListModePatterns.Items.Add(pattern);
                    }
                    this.lbListModePatterns.EndUpdate();
                    this.lbListModePatterns.SetSelected(newselidx, true);
                } else {
                    // With no patterns left, there is nothing to download.
                    this.btnDownload.Enabled = false;
                    this.btnDownload.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                }

                // Shows the sites of the pattern that is now current. With no pattern left, the
                // grid keeps its last sites.
                if (this.ListModeData.GetCurrentPattern() != null) {
                    this.DefineElectrodeSelection(this.ListModeData.GetCurrentPattern().Sites);
                }

            }
        }

        private void lbListModePatterns_SelectedIndexChanged(object sender, EventArgs e) {

            // switch current selected pattern to next pattern
            var idx = this.lbListModePatterns.SelectedIndex;
            if (idx != -1) {
                // The data's current index follows the list first, then the host is told the index
                // changed and receives the pattern whose selection it should display.
                this.ListModeData.SetCurrentPatternIX(this.lbListModePatterns.SelectedIndex);
                this.OnEvtListModeCommand(new ListModeCommandArgs(EnListModeCommand.PatternIndexChanged, null, this.cbLoop.Checked, GetLoopCount()));
                this.OnEvtSwitchSelection(this.ListModeData.GetCurrentPattern());
            }
        }

        private void btnAdd_Click(object sender, EventArgs e) {
            bool maxPatternReached = this.CheckIfMaxPatternReached();
            if (maxPatternReached) {
                MessageBox.Show(String.Format("Maximum number of patterns ({0}) reached. Cannot add pattern", this.Settings.MaxNumberOfListModePatterns));
                return;
            }
            // A new pattern starts with an empty site list for the selected stimulator.
            ElectrodeSelection initial = new ElectrodeSelection(stimulusIDsForHeadstage);
            initial.Selection[this.currentSelectionID] = new List<InfoSite>();
            // New patterns are named "P1", while AddNewPattern and btnClone name theirs "P".
            this.ListModeData.AddNewPatternWithSites("P1", initial);
            this.lbListModePatterns.Items.Add(this.ListModeData.GetCurrentPattern());
            this.lbListModePatterns.SetSelected(this.lbListModePatterns.Items.Count - 1, true);
            // Clears the grid's coloured sites, since the new pattern has no sites yet.
            this.DefineElectrodeSelection(this.ListModeData.GetCurrentPattern().Sites);
            if (this.currentStates.ContainsValue(StimulationTool.enState.Disconnected)) {
                return;
            }
            this.btnDownload.Enabled = true;
            this.btnDownload.BackColor = Color.LightSalmon;
        }


        /// <summary>
        /// Called as playback advances. Setting SelectedIndex raises SelectedIndexChanged when the
        /// index changes, which sends PatternIndexChanged and EvtSwitchSelection back to the host.
        /// </summary>
        public void UpdateListModeCurrentPatternIndex(int index) {
            if (this.InvokeRequired) {
                // Invoke blocks the caller until the UI thread has moved the selection.
                this.Invoke(new Action<int>(this.UpdateListModeCurrentPatternIndex), new object[] { index });
                return;
            }
            if (this.lbListModePatterns.Items.Count > 0) {
                // The index must be below the item count, or the ListBox throws
                // ArgumentOutOfRangeException.
                this.lbListModePatterns.SelectedIndex = index;
                // Also covers the case where the index did not change and SelectedIndexChanged was
                // therefore not raised.
                this.ListModeData.SetCurrentPatternIX(index);
            }
        }

        private void btnStart_Click(object sender, EventArgs e) {
            // Restart is sent first, then the list jumps back to the first pattern.
            this.OnEvtListModeCommand(new ListModeCommandArgs(EnListModeCommand.Restart, null, this.cbLoop.Checked, GetLoopCount()));
            if (this.lbListModePatterns.Items.Count > 0) {
                this.lbListModePatterns.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// After the device reconnects, existing patterns must be downloaded again.
        /// </summary>
        public void ResetListModeAfterDeviceArrival() {
            if (lbListModePatterns.Items.Count > 0) {
                // Nothing is marked when the list is empty.
                this.btnDownload.Enabled = true;
                this.btnDownload.BackColor = Color.LightSalmon;
            }
        }

        private void btnListModeSave_Click(object sender, EventArgs e) {
            var saveFileDialog = new SaveFileDialog();
            // Restricts the dialog to .lmp files, the same extension the load dialog accepts.
            saveFileDialog.Filter = "Stimulus files (*.lmp)|*.lmp";
            saveFileDialog.Title = "Export List Mode patterns";
            if (!String.IsNullOrEmpty(this.PathToStimulusPatternFiles)) {
                saveFileDialog.InitialDirectory = this.PathToStimulusPatternFiles;
            }
            if (saveFileDialog.ShowDialog() == DialogResult.OK) {
                try {
                    // Errors are shown in a message box and not rethrown, so the caller never sees
                    // a failed save.
                    this.ListModeData.WriteFile(saveFileDialog.FileName);
                } catch (Exception ex) {
                    MessageBox.Show("Could not write electrode pattern file: " + ex.Message);
                }
            }
        }

        private void btnListModeLoad_Click(object sender, EventArgs e) {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "List mode pattern files (*.lmp)|*.lmp";
            openFileDialog.Title = "Import List Mode patterns";
            if (!String.IsNullOrEmpty(this.PathToStimulusPatternFiles)) {
                openFileDialog.InitialDirectory = this.PathToStimulusPatternFiles;
            }
            if (openFileDialog.ShowDialog() == DialogResult.OK) {
                try {
                    // The file is checked in this order before anything is read into ListModeData:
                    // the SCU multi-instance flag, then for multi-instance devices the headstage
                    // id, serial and connector, then the MEA id. A mismatch leaves the current
                    // patterns and list untouched.
                    ScuInfo scuInfo = this.ListModeData.ReadScuInfo(openFileDialog.FileName);
                    if (scuInfo.IsScuMultiInstance != this.ListModeData.ScuInfo.IsScuMultiInstance) {
                        MessageBox.Show("Could not load electrode pattern file " + openFileDialog.FileName + ": SCU MultiInstance informations are not compatible: Current: " + (ListModeData.ScuInfo.IsScuMultiInstance ? "is a SCU MultiInstance device" : "is not a SCU MultiInstance device") + ", File: " + (scuInfo.IsScuMultiInstance ? "is a SCU MultiInstance device" : "is not a SCU MultiInstance device"));
                        return;
                    }
                    if (scuInfo.IsScuMultiInstance == true) {
                        if (scuInfo.ScuHeadstageId != this.ListModeData.ScuInfo.ScuHeadstageId) {
                            MessageBox.Show("Could not load electrode pattern file " + openFileDialog.FileName + ": headstage types are not compatible: Current: " + ListModeData.ScuInfo.ScuHeadstageId.ToString() + ", File: " + scuInfo.ScuHeadstageId.ToString());
                            return;
                        }
                        if (scuInfo.ScuHeadstageSerialNumber != this.ListModeData.ScuInfo.ScuHeadstageSerialNumber) {
                            MessageBox.Show("Could not load electrode pattern file " + openFileDialog.FileName + ": headstage serials are not compatible: Current: " + ListModeData.ScuInfo.ScuHeadstageSerialNumber + ", File: " + scuInfo.ScuHeadstageSerialNumber);
                            return;
                        }
                        if (scuInfo.ScuConnectorIndex != this.ListModeData.ScuInfo.ScuConnectorIndex) {
                            // Connector indices are shown to the user 1-based.
                            MessageBox.Show("Could not load electrode pattern file " + openFileDialog.FileName + ": headstage connectors are not compatible: Current: " + (ListModeData.ScuInfo.ScuConnectorIndex + 1).ToString() + ", File: " + (scuInfo.ScuConnectorIndex + 1).ToString());
                            return;
                        }
                    }
                    // Applies to every device, whether or not it is multi-instance.
                    string fileMeaID = this.ListModeData.ReadMeaID(openFileDialog.FileName);
                    if (fileMeaID != currentMeaID) {
                        MessageBox.Show("Could not load electrode pattern file " + openFileDialog.FileName + ": MEA layouts are not compatible: Current: " + currentMeaID + ", File: " + fileMeaID);
                        return;
                    }
                    // ReadFile replaces the pattern data. The ListBox is then rebuilt from it.
                    this.ListModeData.ReadFile(openFileDialog.FileName);
                    this.lbListModePatterns.Items.Clear();
                    foreach (var pattern in this.ListModeData.ElectrodePatterns) {
                        this.lbListModePatterns.Items.Add(pattern);
                    }
                    if (this.lbListModePatterns.Items.Count > 0) {
                        this.btnDownload.Enabled = true;
                        this.btnDownload.BackColor = Color.LightSalmon;
                        // Selecting the first entry raises PatternIndexChanged and switches the
                        // grid to that pattern.
                        this.lbListModePatterns.SelectedIndex = 0;
                    } else {
                        this.btnDownload.Enabled = false;
                        this.btnDownload.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                    }
                } catch (Exception ex) {
                    MessageBox.Show("Could not read electrode pattern file " + openFileDialog.FileName + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Refills the list from ListModeData and restores the loop controls, for example after the
        /// host replaces the data.
        /// </summary>
        internal void SetListModePattern() {
            // Clearing before refilling keeps the list in the same order as
            // ListModeData.ElectrodePatterns.
            this.lbListModePatterns.Items.Clear();
            foreach (var pattern in this.ListModeData.ElectrodePatterns) {
                this.lbListModePatterns.Items.Add(pattern);
            }
            if (lbListModePatterns.Items.Count > 0) {
                this.btnDownload.Enabled = true;
                this.btnDownload.BackColor = Color.LightSalmon;
                // Selecting index 0 raises SelectedIndexChanged only if the index actually
                // changed.
                this.lbListModePatterns.SelectedIndex = 0;
            } else {
                this.btnDownload.Enabled = false;
                this.btnDownload.BackColor = System.Windows.Forms.Control.DefaultBackColor;
            }
            // The loop count combo is enabled only when looping is on.
            this.cbLoopCount.Enabled = this.ListModeData.Loop;
            this.InitializeLoopCountSelectionControls();
        }


        private void cbLoopCount_SelectedIndexChanged(object sender, EventArgs e) {
            // Runs for programmatic changes too, including those made by
            // InitializeLoopCountSelectionControls.
            this.btnDownload.Enabled = true;
            this.btnDownload.BackColor = Color.LightSalmon;
        }

        // activate and deactivate list mode
        private void cbListModeOnOff_CheckedChanged(object sender, EventArgs e) {
            // Activation needs at least one pattern. Unchecking the box here re-enters this
            // handler with Checked false, which sends Deactivate and restores the editing
            // controls.
            if (cbListModeOnOff.Checked == true) {
                if (this.lbListModePatterns.Items.Count > 0) {
                    // The loop settings are read from the controls at activation, not from
                    // ListModeData.
                    OnEvtListModeCommand(new ListModeCommandArgs(EnListModeCommand.Activate, this.ListModeData, this.cbLoop.Checked, GetLoopCount()));
                    // While list mode is active, a download is not offered.
                    this.btnDownload.Enabled = false;
                    this.btnDownload.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                    // Activation always starts from the first pattern, and selecting it raises
                    // PatternIndexChanged when the index changes.
                    lbListModePatterns.SelectedIndex = 0;
                    cbListModeOnOff.BackColor = Color.Green;
                    cbListModeOnOff.Text = "Activated";
                } else {
                    MessageBox.Show("Please defined listmode patterns first!");
                    // Setting Checked to false runs this handler again, which sends Deactivate and
                    // unlocks the editing controls.
                    cbListModeOnOff.Checked = false;
                }
            } else {
                // Sent even when the box is unchecked because of an empty list, so subscribers can
                // receive Deactivate without a prior Activate.
                this.OnEvtListModeCommand(new ListModeCommandArgs(EnListModeCommand.Deactivate, null, false, -1));
                cbListModeOnOff.BackColor = Color.Red;
                cbListModeOnOff.Text = "Deactivated";
            }
            // While list mode is active, the grid and all pattern editing controls are locked, so
            // the patterns being played cannot change.
            this.SetListmodeControlsState(!cbListModeOnOff.Checked);
        }

        /// <summary>
        /// Enabling also enables the loop count combo whatever the Loop checkbox shows.
        /// </summary>
        private void SetListmodeControlsState(bool enabled) {
            this.MeaLayoutGridPanel.Enabled = enabled;
            this.lbListModePatterns.Enabled = enabled;
            this.btnClone.Enabled = enabled;
            this.btnAdd.Enabled = enabled;
            this.btnRemove.Enabled = enabled;
            this.btnSavePattern.Enabled = enabled;
            this.btnLoadPattern.Enabled = enabled;
            this.cbLoop.Enabled = enabled;
            this.cbLoopCount.Enabled = enabled;
        }


        #endregion

        #region UI Designer Code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private ToolStrip toolStrip;

        private ToolStripLabel toolStripLabelCurrentElectrodePosition;
        private Panel MeaLayoutGridPanel;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonSelectStimulus1;
        private ToolStripButton toolStripButtonSelectStimulus2;
        private ToolStripButton toolStripButtonSelectStimulus3;
        private ToolStripButton toolStripButtonSelectStimulus4;
        private ToolStripButton toolStripButtonSelectStimulus5;
        private ToolStripButton toolStripButtonSelectStimulus6;
        private ToolStripButton toolStripButtonSelectStimulus7;
        private ToolStripButton toolStripButtonSelectStimulus8;
        private ToolStripButton toolStripButtonSelectStimulus9;
        private ToolStripButton toolStripButtonSelectStimulus10;
        private ToolStripButton toolStripButtonSelectStimulus11;
        private ToolStripButton toolStripButtonSelectStimulus12;
        private ToolStripButton toolStripButtonSelectStimulus13;
        private ToolStripButton toolStripButtonSelectStimulus14;
        private ToolStripButton toolStripButtonSelectStimulus15;
        private ToolStripButton toolStripButtonSelectStimulus16;
        private ToolStripButton toolStripButtonSelectStimulus17;
        private ToolStripButton toolStripButtonSelectStimulus18;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toolStripButtonDefineSelectedStimulus;
        private ToolStripButton toolStripButtonClearSelectedStimulus;
        private ToolStripButton toolStripButtonClearAllStimuli;
        private ToolStripButton toolStripButtonSettings;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton toolStripButtonStartStopAllChannels;
        private ToolStripButton toolStripButtonStartStopSelectedStimulus;
        private ToolStripButton toolStripButtonDisplayActivityMap;
        private ToolStripButton toolStripButtonBlanking;
        private ToolStripButton toolStripButtonDedicatedStim;
        private Panel MeaLayoutPanel;
        private Panel MeaLayoutTitlePanel;
        private Panel ExternalStimulationPanel;
        private Label LabelMeaTitle;
        private CheckBox CheckBoxExternalStimulation;
        private Panel ListModePanel;
        private ListBox lbListModePatterns;
        /// <summary>
        /// Its Enabled state and LightSalmon colour mark the patterns as changed since the last
        /// activation, and DefaultBackColor means nothing is pending.
        /// </summary>
        private Button btnDownload;
        private Button btnClone;
        private Button btnSetPattern;
        private Button btnRemove;
        private Button btnAdd;
        /// <summary>
        /// Wired to btnStart_Click, which sends Restart and selects the first pattern.
        /// </summary>
        private Button btnRestart;
        private CheckBox cbLoop;
        private Button btnLoadPattern;
        private Button btnSavePattern;
        /// <summary>
        /// Its four items, "infinite", "1", "2" and "3", are the indices 0 to 3 that GetLoopCount
        /// and InitializeLoopCountSelectionControls translate.
        /// </summary>
        private ComboBox cbLoopCount;
        private CheckBox cbListModeOnOff;

        /// <summary>
        /// Builds the toolbar, the panels and the list mode controls. Each stimulus button carries
        /// its id as a string Tag, and both artefact toggles share one CheckedChanged handler.
        /// </summary>
        private void InitializeComponent() {
            this.toolStrip = new ToolStrip();
            this.toolStripLabelCurrentElectrodePosition = new ToolStripLabel();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButtonSelectStimulus1 = new ToolStripButton();
            this.toolStripButtonSelectStimulus2 = new ToolStripButton();
            this.toolStripButtonSelectStimulus3 = new ToolStripButton();
            this.toolStripButtonSelectStimulus4 = new ToolStripButton();
            this.toolStripButtonSelectStimulus5 = new ToolStripButton();
            this.toolStripButtonSelectStimulus6 = new ToolStripButton();
            this.toolStripButtonSelectStimulus7 = new ToolStripButton();
            this.toolStripButtonSelectStimulus8 = new ToolStripButton();
            this.toolStripButtonSelectStimulus9 = new ToolStripButton();
            this.toolStripButtonSelectStimulus10 = new ToolStripButton();
            this.toolStripButtonSelectStimulus11 = new ToolStripButton();
            this.toolStripButtonSelectStimulus12 = new ToolStripButton();
            this.toolStripButtonSelectStimulus13 = new ToolStripButton();
            this.toolStripButtonSelectStimulus14 = new ToolStripButton();
            this.toolStripButtonSelectStimulus15 = new ToolStripButton();
            this.toolStripButtonSelectStimulus16 = new ToolStripButton();
            this.toolStripButtonSelectStimulus17 = new ToolStripButton();
            this.toolStripButtonSelectStimulus18 = new ToolStripButton();
            this.toolStripButtonDefineSelectedStimulus = new ToolStripButton();
            this.toolStripButtonClearSelectedStimulus = new ToolStripButton();
            this.toolStripButtonStartStopSelectedStimulus = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripButtonClearAllStimuli = new ToolStripButton();
            this.toolStripButtonBlanking = new ToolStripButton();
            this.toolStripButtonDedicatedStim = new ToolStripButton();
            this.toolStripButtonDisplayActivityMap = new ToolStripButton();
            this.toolStripButtonStartStopAllChannels = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.toolStripButtonSettings = new ToolStripButton();
            this.MeaLayoutGridPanel = new Panel();
            this.MeaLayoutPanel = new Panel();
            this.ExternalStimulationPanel = new Panel();
            this.CheckBoxExternalStimulation = new CheckBox();
            this.MeaLayoutTitlePanel = new Panel();
            this.LabelMeaTitle = new Label();
            this.ListModePanel = new Panel();
            this.cbListModeOnOff = new CheckBox();
            this.cbLoopCount = new ComboBox();
            this.btnLoadPattern = new Button();
            this.btnSavePattern = new Button();
            this.cbLoop = new CheckBox();
            this.btnRestart = new Button();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.btnDownload = new Button();
            this.btnClone = new Button();
            this.btnSetPattern = new Button();
            this.lbListModePatterns = new ListBox();
            this.toolStrip.SuspendLayout();
            this.MeaLayoutPanel.SuspendLayout();
            this.ExternalStimulationPanel.SuspendLayout();
            this.MeaLayoutTitlePanel.SuspendLayout();
            this.ListModePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = DockStyle.Bottom;
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
            this.toolStripLabelCurrentElectrodePosition,
            this.toolStripSeparator1,
            this.toolStripButtonSelectStimulus1,
            this.toolStripButtonSelectStimulus2,
            this.toolStripButtonSelectStimulus3,
            this.toolStripButtonSelectStimulus4,
            this.toolStripButtonSelectStimulus5,
            this.toolStripButtonSelectStimulus6,
            this.toolStripButtonSelectStimulus7,
            this.toolStripButtonSelectStimulus8,
            this.toolStripButtonSelectStimulus9,
            this.toolStripButtonSelectStimulus10,
            this.toolStripButtonSelectStimulus11,
            this.toolStripButtonSelectStimulus12,
            this.toolStripButtonSelectStimulus13,
            this.toolStripButtonSelectStimulus14,
            this.toolStripButtonSelectStimulus15,
            this.toolStripButtonSelectStimulus16,
            this.toolStripButtonSelectStimulus17,
            this.toolStripButtonSelectStimulus18,
            this.toolStripButtonDefineSelectedStimulus,
            this.toolStripButtonClearSelectedStimulus,
            this.toolStripButtonStartStopSelectedStimulus,
            this.toolStripSeparator2,
            this.toolStripButtonClearAllStimuli,
            this.toolStripButtonBlanking,
            this.toolStripButtonDedicatedStim,
            this.toolStripButtonDisplayActivityMap,
            this.toolStripButtonStartStopAllChannels,
            this.toolStripSeparator3,
            this.toolStripButtonSettings});
            this.toolStrip.Location = new System.Drawing.Point(0, 351);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(520, 31);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripLabelCurrentElectrodePosition
            // 
            this.toolStripLabelCurrentElectrodePosition.AutoSize = false;
            this.toolStripLabelCurrentElectrodePosition.AutoToolTip = true;
            this.toolStripLabelCurrentElectrodePosition.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripLabelCurrentElectrodePosition.Name = "toolStripLabelCurrentElectrodePosition";
            this.toolStripLabelCurrentElectrodePosition.Size = new System.Drawing.Size(60, 22);
            this.toolStripLabelCurrentElectrodePosition.Text = "---";
            this.toolStripLabelCurrentElectrodePosition.ToolTipText = "View electrode names (move mouse pointer over the MEA)";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Margin = new Padding(5, 0, 5, 0);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonSelectStimulus1
            // 
            this.toolStripButtonSelectStimulus1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus1.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus1.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus1.Name = "toolStripButtonSelectStimulus1";
            this.toolStripButtonSelectStimulus1.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus1.Tag = "1";
            this.toolStripButtonSelectStimulus1.Text = "toolStripButton1";
            this.toolStripButtonSelectStimulus1.ToolTipText = "Select Stimulus 1";
            this.toolStripButtonSelectStimulus1.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus2
            // 
            this.toolStripButtonSelectStimulus2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus2.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_blue;
            this.toolStripButtonSelectStimulus2.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus2.Name = "toolStripButtonSelectStimulus2";
            this.toolStripButtonSelectStimulus2.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus2.Tag = "2";
            this.toolStripButtonSelectStimulus2.Text = "toolStripButton2";
            this.toolStripButtonSelectStimulus2.ToolTipText = "Select Stimulus 2";
            this.toolStripButtonSelectStimulus2.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus3
            // 
            this.toolStripButtonSelectStimulus3.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus3.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_red;
            this.toolStripButtonSelectStimulus3.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus3.Name = "toolStripButtonSelectStimulus3";
            this.toolStripButtonSelectStimulus3.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus3.Tag = "3";
            this.toolStripButtonSelectStimulus3.Text = "toolStripButton3";
            this.toolStripButtonSelectStimulus3.ToolTipText = "Select Stimulus 3";
            this.toolStripButtonSelectStimulus3.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus4
            // 
            this.toolStripButtonSelectStimulus4.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus4.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_orange;
            this.toolStripButtonSelectStimulus4.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus4.Name = "toolStripButtonSelectStimulus4";
            this.toolStripButtonSelectStimulus4.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus4.Tag = "4";
            this.toolStripButtonSelectStimulus4.Text = "toolStripButton4";
            this.toolStripButtonSelectStimulus4.ToolTipText = "Select Stimulus 4";
            this.toolStripButtonSelectStimulus4.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus5
            // 
            this.toolStripButtonSelectStimulus5.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus5.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus5.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus5.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus5.Name = "toolStripButtonSelectStimulus5";
            this.toolStripButtonSelectStimulus5.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus5.Tag = "5";
            this.toolStripButtonSelectStimulus5.Text = "toolStripButton1";
            this.toolStripButtonSelectStimulus5.ToolTipText = "Select Stimulus 5";
            this.toolStripButtonSelectStimulus5.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus6
            // 
            this.toolStripButtonSelectStimulus6.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus6.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_blue;
            this.toolStripButtonSelectStimulus6.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus6.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus6.Name = "toolStripButtonSelectStimulus6";
            this.toolStripButtonSelectStimulus6.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus6.Tag = "6";
            this.toolStripButtonSelectStimulus6.Text = "toolStripButton1";
            this.toolStripButtonSelectStimulus6.ToolTipText = "Select Stimulus 6";
            this.toolStripButtonSelectStimulus6.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus7
            // 
            this.toolStripButtonSelectStimulus7.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus7.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_red;
            this.toolStripButtonSelectStimulus7.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus7.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus7.Name = "toolStripButtonSelectStimulus7";
            this.toolStripButtonSelectStimulus7.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus7.Tag = "7";
            this.toolStripButtonSelectStimulus7.Text = "toolStripButton1";
            this.toolStripButtonSelectStimulus7.ToolTipText = "Select Stimulus 7";
            this.toolStripButtonSelectStimulus7.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus8
            // 
            this.toolStripButtonSelectStimulus8.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus8.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_orange;
            this.toolStripButtonSelectStimulus8.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus8.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus8.Name = "toolStripButtonSelectStimulus8";
            this.toolStripButtonSelectStimulus8.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus8.Tag = "8";
            this.toolStripButtonSelectStimulus8.Text = "toolStripButton1";
            this.toolStripButtonSelectStimulus8.ToolTipText = "Select Stimulus 8";
            this.toolStripButtonSelectStimulus8.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus9
            // 
            this.toolStripButtonSelectStimulus9.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus9.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus9.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus9.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus9.Name = "toolStripButtonSelectStimulus9";
            this.toolStripButtonSelectStimulus9.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus9.Tag = "9";
            this.toolStripButtonSelectStimulus9.Text = "toolStripButton9";
            this.toolStripButtonSelectStimulus9.ToolTipText = "Select Stimulus 9";
            this.toolStripButtonSelectStimulus9.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus10
            // 
            this.toolStripButtonSelectStimulus10.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus10.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus10.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus10.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus10.Name = "toolStripButtonSelectStimulus10";
            this.toolStripButtonSelectStimulus10.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus10.Tag = "10";
            this.toolStripButtonSelectStimulus10.Text = "toolStripButton10";
            this.toolStripButtonSelectStimulus10.ToolTipText = "Select Stimulus 10";
            this.toolStripButtonSelectStimulus10.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus11
            // 
            this.toolStripButtonSelectStimulus11.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus11.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus11.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus11.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus11.Name = "toolStripButtonSelectStimulus11";
            this.toolStripButtonSelectStimulus11.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus11.Tag = "11";
            this.toolStripButtonSelectStimulus11.Text = "toolStripButton11";
            this.toolStripButtonSelectStimulus11.ToolTipText = "Select Stimulus 11";
            this.toolStripButtonSelectStimulus11.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus12
            // 
            this.toolStripButtonSelectStimulus12.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus12.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus12.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus12.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus12.Name = "toolStripButtonSelectStimulus12";
            this.toolStripButtonSelectStimulus12.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus12.Tag = "12";
            this.toolStripButtonSelectStimulus12.Text = "toolStripButton12";
            this.toolStripButtonSelectStimulus12.ToolTipText = "Select Stimulus 12";
            this.toolStripButtonSelectStimulus12.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus13
            // 
            this.toolStripButtonSelectStimulus13.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus13.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus13.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus13.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus13.Name = "toolStripButtonSelectStimulus13";
            this.toolStripButtonSelectStimulus13.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus13.Tag = "13";
            this.toolStripButtonSelectStimulus13.Text = "toolStripButton13";
            this.toolStripButtonSelectStimulus13.ToolTipText = "Select Stimulus 13";
            this.toolStripButtonSelectStimulus13.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus14
            // 
            this.toolStripButtonSelectStimulus14.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus14.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus14.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus14.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus14.Name = "toolStripButtonSelectStimulus14";
            this.toolStripButtonSelectStimulus14.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus14.Tag = "14";
            this.toolStripButtonSelectStimulus14.Text = "toolStripButton14";
            this.toolStripButtonSelectStimulus14.ToolTipText = "Select Stimulus 14";
            this.toolStripButtonSelectStimulus14.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus15
            // 
            this.toolStripButtonSelectStimulus15.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus15.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus15.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus15.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus15.Name = "toolStripButtonSelectStimulus15";
            this.toolStripButtonSelectStimulus15.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus15.Tag = "15";
            this.toolStripButtonSelectStimulus15.Text = "toolStripButton15";
            this.toolStripButtonSelectStimulus15.ToolTipText = "Select Stimulus 15";
            this.toolStripButtonSelectStimulus15.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus16
            // 
            this.toolStripButtonSelectStimulus16.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus16.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus16.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus16.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus16.Name = "toolStripButtonSelectStimulus16";
            this.toolStripButtonSelectStimulus16.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus16.Tag = "16";
            this.toolStripButtonSelectStimulus16.Text = "toolStripButton16";
            this.toolStripButtonSelectStimulus16.ToolTipText = "Select Stimulus 16";
            this.toolStripButtonSelectStimulus16.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus17
            // 
            this.toolStripButtonSelectStimulus17.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus17.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus17.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus17.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus17.Name = "toolStripButtonSelectStimulus17";
            this.toolStripButtonSelectStimulus17.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus17.Tag = "17";
            this.toolStripButtonSelectStimulus17.Text = "toolStripButton17";
            this.toolStripButtonSelectStimulus17.ToolTipText = "Select Stimulus 17";
            this.toolStripButtonSelectStimulus17.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonSelectStimulus18
            // 
            this.toolStripButtonSelectStimulus18.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectStimulus18.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_green;
            this.toolStripButtonSelectStimulus18.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSelectStimulus18.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectStimulus18.Name = "toolStripButtonSelectStimulus18";
            this.toolStripButtonSelectStimulus18.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectStimulus18.Tag = "18";
            this.toolStripButtonSelectStimulus18.Text = "toolStripButton18";
            this.toolStripButtonSelectStimulus18.ToolTipText = "Select Stimulus 18";
            this.toolStripButtonSelectStimulus18.Click += new System.EventHandler(this.toolStripButtonSelectStimulus_Click);
            // 
            // toolStripButtonDefineSelectedStimulus
            // 
            this.toolStripButtonDefineSelectedStimulus.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDefineSelectedStimulus.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_settings;
            this.toolStripButtonDefineSelectedStimulus.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonDefineSelectedStimulus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDefineSelectedStimulus.Name = "toolStripButtonDefineSelectedStimulus";
            this.toolStripButtonDefineSelectedStimulus.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonDefineSelectedStimulus.Text = "toolStripButton1";
            this.toolStripButtonDefineSelectedStimulus.ToolTipText = "Define Stimulus";
            this.toolStripButtonDefineSelectedStimulus.Click += new System.EventHandler(this.toolStripButtonDefineStimulus_Click);
            // 
            // toolStripButtonClearSelectedStimulus
            // 
            this.toolStripButtonClearSelectedStimulus.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClearSelectedStimulus.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_clear;
            this.toolStripButtonClearSelectedStimulus.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonClearSelectedStimulus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonClearSelectedStimulus.Name = "toolStripButtonClearSelectedStimulus";
            this.toolStripButtonClearSelectedStimulus.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonClearSelectedStimulus.Text = "toolStripButton1";
            this.toolStripButtonClearSelectedStimulus.ToolTipText = "Clear selected Stimulus\' Sites";
            this.toolStripButtonClearSelectedStimulus.Click += new System.EventHandler(this.ToolStripButtonClear_Click);
            // 
            // toolStripButtonStartStopSelectedStimulus
            // 
            this.toolStripButtonStartStopSelectedStimulus.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStartStopSelectedStimulus.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_stim_area_start;
            this.toolStripButtonStartStopSelectedStimulus.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopSelectedStimulus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStartStopSelectedStimulus.Name = "toolStripButtonStartStopSelectedStimulus";
            this.toolStripButtonStartStopSelectedStimulus.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonStartStopSelectedStimulus.Text = "toolStripButton1";
            this.toolStripButtonStartStopSelectedStimulus.ToolTipText = "Start selected Stimulus";
            this.toolStripButtonStartStopSelectedStimulus.Click += new System.EventHandler(this.toolStripButtonStartStop_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Margin = new Padding(5, 0, 5, 0);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonClearAllStimuli
            // 
            this.toolStripButtonClearAllStimuli.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClearAllStimuli.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_delete;
            this.toolStripButtonClearAllStimuli.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonClearAllStimuli.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonClearAllStimuli.Name = "toolStripButtonClearAllStimuli";
            this.toolStripButtonClearAllStimuli.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonClearAllStimuli.Text = "toolStripButton1";
            this.toolStripButtonClearAllStimuli.ToolTipText = "Clear all Stimuli\'s Sites";
            this.toolStripButtonClearAllStimuli.Click += new System.EventHandler(this.toolStripButtonClearAllStimuli_Click);
            // 
            // toolStripButtonBlanking
            // 
            this.toolStripButtonBlanking.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonBlanking.CheckOnClick = true;
            this.toolStripButtonBlanking.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_bc_stim_suppression;
            this.toolStripButtonBlanking.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonBlanking.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonBlanking.Name = "toolStripButtonBlanking";
            this.toolStripButtonBlanking.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonBlanking.Text = "toolStripButtonBlanking";
            this.toolStripButtonBlanking.ToolTipText = "Blanking";
            this.toolStripButtonBlanking.CheckedChanged += new System.EventHandler(toolStripButtonBlanking_Click);
            // 
            // toolStripButtonDedicatedStim
            // 
            this.toolStripButtonDedicatedStim.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDedicatedStim.CheckOnClick = true;
            this.toolStripButtonDedicatedStim.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_dedicated_stim_electrode;
            this.toolStripButtonDedicatedStim.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonDedicatedStim.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDedicatedStim.Name = "toolStripButtonDedicatedStim";
            this.toolStripButtonDedicatedStim.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonDedicatedStim.Text = "toolStripButtonDedicatedStimulationElectrodes";
            this.toolStripButtonDedicatedStim.ToolTipText = "Dedicated Stimulation Electrodes";
            this.toolStripButtonDedicatedStim.CheckedChanged += new System.EventHandler(toolStripButtonBlanking_Click);
            // 
            // toolStripButtonDisplayActivityMap
            // 
            this.toolStripButtonDisplayActivityMap.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDisplayActivityMap.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_activity_map;
            this.toolStripButtonDisplayActivityMap.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonDisplayActivityMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDisplayActivityMap.Name = "toolStripButtonDisplayActivityMap";
            this.toolStripButtonDisplayActivityMap.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonDisplayActivityMap.ToolTipText = "Display Activity Map";
            this.toolStripButtonDisplayActivityMap.Click += new System.EventHandler(this.ToolButtonActivityMapClick_Click);
            // 
            // toolStripButtonStartStopAllChannels
            // 
            this.toolStripButtonStartStopAllChannels.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStartStopAllChannels.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_play_24;
            this.toolStripButtonStartStopAllChannels.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopAllChannels.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStartStopAllChannels.Name = "toolStripButtonStartStopAllChannels";
            this.toolStripButtonStartStopAllChannels.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonStartStopAllChannels.Text = "Start all stimuli";
            this.toolStripButtonStartStopAllChannels.ToolTipText = "Start all Stimuli";
            this.toolStripButtonStartStopAllChannels.Click += new System.EventHandler(this.toolStripButtonStartStopAllChannels_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Margin = new Padding(5, 0, 5, 0);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonSettings
            // 
            this.toolStripButtonSettings.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSettings.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_settings;
            this.toolStripButtonSettings.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSettings.Name = "toolStripButtonSettings";
            this.toolStripButtonSettings.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSettings.Text = "toolStripButton1";
            this.toolStripButtonSettings.ToolTipText = "Stimulus Generator Settings";
            this.toolStripButtonSettings.Click += new System.EventHandler(this.toolStripButtonStimulationSettings_Click);
            // 
            // MeaLayoutGridPanel
            // 
            this.MeaLayoutGridPanel.Dock = DockStyle.Fill;
            this.MeaLayoutGridPanel.Location = new System.Drawing.Point(0, 0);
            this.MeaLayoutGridPanel.Name = "MeaLayoutGridPanel";
            this.MeaLayoutGridPanel.Size = new System.Drawing.Size(372, 351);
            this.MeaLayoutGridPanel.TabIndex = 1;
            // 
            // MeaLayoutPanel
            // 
            this.MeaLayoutPanel.Controls.Add(this.ExternalStimulationPanel);
            this.MeaLayoutPanel.Controls.Add(this.MeaLayoutTitlePanel);
            this.MeaLayoutPanel.Controls.Add(this.MeaLayoutGridPanel);
            this.MeaLayoutPanel.Controls.Add(this.ListModePanel);
            this.MeaLayoutPanel.Dock = DockStyle.Fill;
            this.MeaLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.MeaLayoutPanel.Name = "MeaLayoutPanel";
            this.MeaLayoutPanel.Size = new System.Drawing.Size(520, 351);
            this.MeaLayoutPanel.TabIndex = 2;
            // 
            // ExternalStimulationPanel
            // 
            this.ExternalStimulationPanel.Controls.Add(this.CheckBoxExternalStimulation);
            this.ExternalStimulationPanel.Dock = DockStyle.Top;
            this.ExternalStimulationPanel.Location = new System.Drawing.Point(0, 31);
            this.ExternalStimulationPanel.Name = "ExternalStimulationPanel";
            this.ExternalStimulationPanel.Size = new System.Drawing.Size(372, 31);
            this.ExternalStimulationPanel.TabIndex = 3;
            this.ExternalStimulationPanel.Visible = false;
            // 
            // CheckBoxExternalStimulation
            // 
            this.CheckBoxExternalStimulation.Location = new System.Drawing.Point(7, 4);
            this.CheckBoxExternalStimulation.Name = "CheckBoxExternalStimulation";
            this.CheckBoxExternalStimulation.Size = new System.Drawing.Size(200, 24);
            this.CheckBoxExternalStimulation.TabIndex = 0;
            this.CheckBoxExternalStimulation.Text = "External Stimulation";
            this.CheckBoxExternalStimulation.CheckedChanged += new System.EventHandler(this.ToolStripButtonExternalStimulation_OnCheckStateChanged);
            // 
            // MeaLayoutTitlePanel
            // 
            this.MeaLayoutTitlePanel.Controls.Add(this.LabelMeaTitle);
            this.MeaLayoutTitlePanel.Dock = DockStyle.Top;
            this.MeaLayoutTitlePanel.Location = new System.Drawing.Point(0, 0);
            this.MeaLayoutTitlePanel.Name = "MeaLayoutTitlePanel";
            this.MeaLayoutTitlePanel.Size = new System.Drawing.Size(372, 31);
            this.MeaLayoutTitlePanel.TabIndex = 2;
            // 
            // LabelMeaTitle
            // 
            this.LabelMeaTitle.Dock = DockStyle.Fill;
            this.LabelMeaTitle.Location = new System.Drawing.Point(0, 0);
            this.LabelMeaTitle.Name = "LabelMeaTitle";
            this.LabelMeaTitle.Size = new System.Drawing.Size(372, 31);
            this.LabelMeaTitle.TabIndex = 0;
            this.LabelMeaTitle.Text = "label1";
            this.LabelMeaTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ListModePanel
            // 
            this.ListModePanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ListModePanel.Controls.Add(this.cbListModeOnOff);
            this.ListModePanel.Controls.Add(this.cbLoopCount);
            this.ListModePanel.Controls.Add(this.btnLoadPattern);
            this.ListModePanel.Controls.Add(this.btnSavePattern);
            this.ListModePanel.Controls.Add(this.cbLoop);
            this.ListModePanel.Controls.Add(this.btnRestart);
            this.ListModePanel.Controls.Add(this.btnAdd);
            this.ListModePanel.Controls.Add(this.btnRemove);
            this.ListModePanel.Controls.Add(this.btnDownload);
            this.ListModePanel.Controls.Add(this.btnClone);
            this.ListModePanel.Controls.Add(this.btnSetPattern);
            this.ListModePanel.Controls.Add(this.lbListModePatterns);
            this.ListModePanel.Dock = DockStyle.Right;
            this.ListModePanel.Location = new System.Drawing.Point(372, 0);
            this.ListModePanel.Name = "ListModePanel";
            this.ListModePanel.Size = new System.Drawing.Size(148, 351);
            this.ListModePanel.TabIndex = 4;
            this.ListModePanel.Visible = false;
            // 
            // cbListModeOnOff
            // 
            this.cbListModeOnOff.Appearance = Appearance.Button;
            this.cbListModeOnOff.BackColor = System.Drawing.Color.Red;
            this.cbListModeOnOff.FlatStyle = FlatStyle.Flat;
            this.cbListModeOnOff.Location = new System.Drawing.Point(6, 323);
            this.cbListModeOnOff.Name = "cbListModeOnOff";
            this.cbListModeOnOff.Size = new System.Drawing.Size(75, 23);
            this.cbListModeOnOff.TabIndex = 11;
            this.cbListModeOnOff.Text = "Deactivated";
            this.cbListModeOnOff.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbListModeOnOff.UseVisualStyleBackColor = false;
            this.cbListModeOnOff.CheckedChanged += new System.EventHandler(this.cbListModeOnOff_CheckedChanged);
            // 
            // cbLoopCount
            // 
            this.cbLoopCount.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbLoopCount.FormattingEnabled = true;
            this.cbLoopCount.Items.AddRange(new object[] {
            "infinite",
            "1",
            "2",
            "3"});
            this.cbLoopCount.Location = new System.Drawing.Point(76, 269);
            this.cbLoopCount.Name = "cbLoopCount";
            this.cbLoopCount.Size = new System.Drawing.Size(66, 21);
            this.cbLoopCount.TabIndex = 7;
            this.cbLoopCount.SelectedIndexChanged += new System.EventHandler(this.cbLoopCount_SelectedIndexChanged);
            // 
            // btnLoadPattern
            // 
            this.btnLoadPattern.Location = new System.Drawing.Point(76, 240);
            this.btnLoadPattern.Name = "btnLoadPattern";
            this.btnLoadPattern.Size = new System.Drawing.Size(66, 23);
            this.btnLoadPattern.TabIndex = 5;
            this.btnLoadPattern.Text = "Load";
            this.btnLoadPattern.UseVisualStyleBackColor = true;
            this.btnLoadPattern.Click += new System.EventHandler(this.btnListModeLoad_Click);
            // 
            // btnSavePattern
            // 
            this.btnSavePattern.Location = new System.Drawing.Point(6, 240);
            this.btnSavePattern.Name = "btnSavePattern";
            this.btnSavePattern.Size = new System.Drawing.Size(66, 23);
            this.btnSavePattern.TabIndex = 4;
            this.btnSavePattern.Text = "Save";
            this.btnSavePattern.UseVisualStyleBackColor = true;
            this.btnSavePattern.Click += new System.EventHandler(this.btnListModeSave_Click);
            // 
            // cbLoop
            // 
            this.cbLoop.AutoSize = true;
            this.cbLoop.Location = new System.Drawing.Point(7, 271);
            this.cbLoop.Name = "cbLoop";
            this.cbLoop.Size = new System.Drawing.Size(50, 17);
            this.cbLoop.TabIndex = 6;
            this.cbLoop.Text = "Loop";
            this.cbLoop.UseVisualStyleBackColor = true;
            this.cbLoop.CheckedChanged += new System.EventHandler(this.cbLoop_CheckedChanged);
            // 
            // btnRestart
            // 
            this.btnRestart.Location = new System.Drawing.Point(6, 294);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(75, 23);
            this.btnRestart.TabIndex = 9;
            this.btnRestart.Text = "Restart";
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(76, 183);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(66, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add New";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(7, 212);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(66, 23);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnDownload
            // 
            this.btnDownload.BackColor = System.Drawing.Color.LightSalmon;
            this.btnDownload.Location = new System.Drawing.Point(87, 294);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(75, 23);
            this.btnDownload.TabIndex = 8;
            this.btnDownload.Text = "Download";
            this.btnDownload.UseVisualStyleBackColor = false;
            this.btnDownload.Visible = false;
            this.btnDownload.Click += new System.EventHandler(this.btnStimulator_Update);
            // 
            // btnClone
            // 
            this.btnClone.Location = new System.Drawing.Point(7, 183);
            this.btnClone.Name = "btnClone";
            this.btnClone.Size = new System.Drawing.Size(66, 23);
            this.btnClone.TabIndex = 1;
            this.btnClone.Text = "Clone";
            this.btnClone.UseVisualStyleBackColor = true;
            this.btnClone.Click += new System.EventHandler(this.btnClone_Click);
            // 
            // btnSetPattern
            // 
            this.btnSetPattern.Location = new System.Drawing.Point(87, 323);
            this.btnSetPattern.Name = "btnSetPattern";
            this.btnSetPattern.Size = new System.Drawing.Size(66, 23);
            this.btnSetPattern.TabIndex = 10;
            this.btnSetPattern.Text = "Set";
            this.btnSetPattern.UseVisualStyleBackColor = true;
            this.btnSetPattern.Visible = false;
            this.btnSetPattern.Click += new System.EventHandler(this.btnSetPattern_Click);
            // 
            // lbListModePatterns
            // 
            this.lbListModePatterns.FormattingEnabled = true;
            this.lbListModePatterns.Location = new System.Drawing.Point(6, 3);
            this.lbListModePatterns.Name = "lbListModePatterns";
            this.lbListModePatterns.Size = new System.Drawing.Size(136, 173);
            this.lbListModePatterns.TabIndex = 0;
            this.lbListModePatterns.SelectedIndexChanged += new System.EventHandler(this.lbListModePatterns_SelectedIndexChanged);
            // 
            // SelectionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.MeaLayoutPanel);
            this.Controls.Add(this.toolStrip);
            this.Name = "SelectionView";
            this.Size = new System.Drawing.Size(520, 382);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.MeaLayoutPanel.ResumeLayout(false);
            this.ExternalStimulationPanel.ResumeLayout(false);
            this.MeaLayoutTitlePanel.ResumeLayout(false);
            this.ListModePanel.ResumeLayout(false);
            this.ListModePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // The designer container is disposed only when disposing from code, and the base class
            // then disposes the child controls.
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
