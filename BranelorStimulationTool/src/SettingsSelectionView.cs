using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static Branelor.FormsTools.SelectionGrid;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Class to hold common view settings for configuration of dedicated stimulation electrode and stimulus electrode selection.
    /// </summary>
    public class SettingsSelectionView
    {
        const string name = "SettingsSelectionView";

        /// <summary>
        /// Every StimulusElectrodesView uses a grid to align electrodes. If StimulusElectrodesView goes into selecting 
        /// electrodes mode, grid can be displayed or not
        /// </summary>
        public bool GridVisible { get; set; }

        /// <summary>
        /// Every StimulusElectrodesView uses a grid, but displaying is up to user's choice
        /// </summary>
        public enStyle GridStyle { get; set; }
        
        /// <summary>
        /// Labels containing the channel number of stimulus electrodes can be shown next to or displayed on 
        /// the stimulation electrode as is done for recording electrodes on the first tab of the MEA View
        /// </summary>
        public bool LabelsOnElectrodeVisible { get; set; }

        /// <summary>
        /// If labels must be visible on the electrode, font size must be set high enough to 
        /// read its number in the small space on the electrode
        /// </summary>
        public int ElectrodeLabelFontSize { get; set; }

        /// <summary>
        /// The stimulation electrode selector grid can be selected to autoscale inside the available space or if not active, 
        /// electrode grid will be displayed in its natural size. Be careful, if autoscaling is not active and grid gets bigger 
        /// than the control is otherwise showing it, scrolling may be activated.
        /// </summary>
        public bool AutoSizeElements { get; set; }

        /// <summary>
        /// Select the border style of the complete grid if you like it framed inside a boarder or not
        /// </summary>
        public bool GridBorder { get; set; }

        /// <summary>
        /// If auto scale ist not switched on, the size of a single grid element can be controlled manually.
        /// </summary>
        public Size ElementSize { get; set; }

        /// <summary>
        /// Color of unselected elements, e.g. free see or stimulation electrodes not used
        /// </summary>
        public Color UnselectedElementColor { get; set; }

        /// <summary>
        /// Color of selected elements for each stimulator, e.g. selected see, stimulation electrode or dedicated see electrodes
        /// </summary>
        public Dictionary<int, Color> SelectedElementColor { get; set; }

        /// <summary>
        /// If a grid element is selected it is surrounded by a thin boarder marking hovering possibility or actual selection
        /// </summary>
        public bool InteractiveBorder { get; set; }

        /// <summary>
        /// If the interactive boarder is switched on it can be displayed offset by a couple of pixels 
        /// (increase gap value depending on zoom) to outside the gird element
        /// </summary>
        public int InteractiveBorderGap { get; set; }

        /// <summary>
        /// Number of stimulators installed in stimulus electrode view. Depending on this flag different
        /// drawings are chosen.
        /// </summary>
        public int NumberOfStimulators { get; set; }

        /// <summary>
        /// Number of stimulator groups installed in stimulus electrode view. Depending on this flag stimulus electrode view
        /// behaves differently
        /// </summary>
        public int NumberOfStimulatorGroups { get; set; }

        /// <summary>
        /// Number of stimulators installed per headstage
        /// </summary>
        public int NumberOfStimulatorsPerHeadstage { get; set; }

        /// <summary>
        /// Number of buttons per headstage to be able to use all arduino outputs
        /// </summary>
        public int NumberOfStimulatorButtonsPerHeadstage { get; set; }

        /// <summary>
        /// StimulusSelectionView can arrange stimulators in a certain manner. The chosen manner is device specific
        /// In StimulationTool MEA2100, there is a default layout and a linear layout
        /// </summary>
        public int OffsetOfFirstStimulus { get; set; }

        /// <summary>
        /// Some device have a layout which shows extra channels and grid next to the stimulus electrodes
        /// </summary>
        public bool HasNoElectrodeLayoutGrid { get; set; }

        /// <summary>
        /// This flag can hide external stimulation panel on device with integrated stimulation unit
        /// </summary>
        public bool ExternalStimulationPanelVisible { get; set; }

        /// <summary>
        /// This flag can hide mea layout title panel
        /// </summary>
        public bool MeaLayoutTitlePanelVisible { get; set; }

        /// <summary>
        /// Number of max patterns supported in list mode of SMU
        /// </summary>
        public int MaxNumberOfListModePatterns { get; set; }

        /// <summary>
        /// A selection of electrodes can be done in steps of:
        /// 1 -> every electrode is selected
        /// 2 -> every second electrode is selected, 5 -> every fifth electrode is selected...
        /// </summary>
        public List<int> SelectableSensorSpacing
        {
            // A new list on every get, so changes made by a caller never reach the shared spacing
            // table or other callers.
            get { return new List<int>(sensorSpacing); }
        }
        
        /// <summary>
        /// Add some members to adjust stimulus electrode selection on view to current device
        /// </summary>
        public SettingsSelectionView()
        {   
            // The grid is shown as grid lines without a border and fills the available space by
            // default.
            GridVisible = true;
            GridStyle = enStyle.GridLines;

            GridBorder = false;
            AutoSizeElements = true;

            // An alpha of 125 out of 255 makes unselected elements about half transparent, so the
            // grid beneath still shows through.
            UnselectedElementColor = Color.FromArgb(125, Color.LightGray);

            // headstage/stimulator specific settings
            NumberOfStimulators = 3;

            // Keys are stimulator numbers starting at 1. There are four colors even though
            // NumberOfStimulators defaults to 3, so a fourth stimulator still has a color.
            SelectedElementColor = new Dictionary<int, Color>();
            SelectedElementColor.Add(1, Color.FromArgb(200, Color.LightGreen));
            SelectedElementColor.Add(2, Color.FromArgb(200, Color.LightBlue));
            SelectedElementColor.Add(3, Color.FromArgb(200, Color.LightCoral));
            SelectedElementColor.Add(4, Color.FromArgb(200, Color.BlanchedAlmond));

            // Used only when AutoSizeElements is off.
            ElementSize = new Size(6, 6); // will be changed if auto size is on
            InteractiveBorder = false;
            InteractiveBorderGap = 0;
        }

        /// <summary>
        /// Shared by all instances and never modified here; the getter hands out copies so callers
        /// cannot alter this list.
        /// </summary>
        static int[] sensorSpacing = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 15 };
    }

    /// <summary>
    /// User control to be embedded into SDK settings dialog.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /*events shown on control namespace*/
        internal event Action<SelectionView.OutputModeChangedEventArgs> EvtOutputModeChanged;
        internal event Action<SelectionView.ArtefactSuppressionEventArgs> EvtArtefactSuppressionChanged;
        internal event Action<ExperimentStrictnessSettingsChangedEventArgs> EvtExperimentStrictnessSettingsChanged;

        /// <summary>
        /// Each Update* method sets this to false while it changes control states. The
        /// CheckedChanged handlers still run during that time and still recolor the buttons, but
        /// they return before raising their events. This keeps changes pushed in from outside from
        /// being echoed back as user changes.
        /// </summary>
        bool notify = true; // this flag prevents the event actions to execute on manipulation from other events

        // User selectable button colors for toggle buttons.
        Color colorButtonChecked = Color.LightGreen;
        Color colorButtonUnchecked = System.Drawing.SystemColors.Control;
        
        /// <summary>
        /// Create the settings view, set up tool tips and highlight the current button states.
        /// </summary>
        public SettingsView()
        {
            // The designer attaches the CheckedChanged handlers after setting the initial Checked
            // values, so none of them run during initialization.
            InitializeComponent();

            toolTipBlanking.SetToolTip(checkBoxBlanking, "Blank recording electrodes while stimulating.");
            toolTipDedicatedElectrodes.SetToolTip(checkBoxDedicated, "Use dedicated stimulation electrodes.");
            toolTipCurrentMode.SetToolTip(radioButtonCurrent, "Set stimulus generator output to current mode.");
            toolTipVoltageMode.SetToolTip(radioButtonVoltage, "Set stimulus generator output to voltage mode.");

            // The designer gives checked buttons a LawnGreen background. These calls repaint them
            // with colorButtonChecked and colorButtonUnchecked so the starting colors match the
            // ones used after every later toggle.
            HighlightArtefactSuppressionButtons();
            HighlightOutputModeButtons();
        }

        #region Member functions

        /// <summary>
        /// Sets the output mode buttons from outside without raising EvtOutputModeChanged. Any mode
        /// other than Current or Voltage leaves both buttons unchanged.
        /// </summary>
        internal void SetOutputMode(enOutputMode mode)
        {
            // prevent firing events
            notify = false;

            switch (mode)
            {
                case enOutputMode.Current:
                    // Only radioButtonCurrent has a CheckedChanged handler. Because the two
                    // buttons share a group box, that handler runs whichever of the two buttons
                    // becomes checked.
                    radioButtonCurrent.Checked = true;
                    radioButtonVoltage.Checked = false;
                    break;
                case enOutputMode.Voltage:
                    radioButtonVoltage.Checked = true;
                    radioButtonCurrent.Checked = false;
                    break;
                default:
                    break;
            }

            // allow firing events again
            notify = true;
        } 

        /// <summary>
        /// Sets both suppression buttons directly without raising EvtArtefactSuppressionChanged.
        /// Each assignment can run the click handler, which still recolors the buttons.
        /// </summary>
        internal void UpdateArtefactSuppression(bool blanking, bool dedicated)
        {
            // prevent firing events
            notify = false;

            checkBoxBlanking.Checked = blanking;
            checkBoxDedicated.Checked = dedicated;

            // allow firing events again
            notify = true;
        }

        /// <summary>
        /// Maps the suppression enum onto the two buttons: blanking and dedicated are independent
        /// flags, and DedicatedAndBlanking turns both on.
        /// </summary>
        internal void SetArtefactSuppressionMode(SettingsStimulator.enArtefactSuppression suppression)
        {
            // prevent firing events
            notify = false;

            switch (suppression)
            {
                case SettingsStimulator.enArtefactSuppression.None:
                    checkBoxBlanking.Checked = false;
                    checkBoxDedicated.Checked = false;
                    break;
                case SettingsStimulator.enArtefactSuppression.Blanking:
                    checkBoxBlanking.Checked = true;
                    checkBoxDedicated.Checked = false;
                    break;
                case SettingsStimulator.enArtefactSuppression.Dedicated:
                    checkBoxBlanking.Checked = false;
                    checkBoxDedicated.Checked = true;
                    break;
                case SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking:
                    checkBoxBlanking.Checked = true;
                    checkBoxDedicated.Checked = true;
                    break;
                default:
                    // Any value not listed above is shown as None.
                    checkBoxBlanking.Checked = false;
                    checkBoxDedicated.Checked = false;
                    break;
            }

            // allow firing events again
            notify = true;            
        }

        /// <summary>
        /// Sets the checkbox without raising EvtExperimentStrictnessSettingsChanged.
        /// </summary>
        internal void SetButtonRestrictionEnabled(bool blockRecordingWhileUserInput)
        {
            // prevent firing events
            notify = false;

            checkBoxBlockInputWhileRecording.Checked = blockRecordingWhileUserInput;

            // allow firing events again
            notify = true; 
        }

        /// <summary>
        /// Hides the artefact suppression group by taking it out of Controls rather than changing
        /// Visible. The Contains checks stop a second Remove or a duplicate Add when this is called
        /// twice with the same value.
        /// </summary>
        internal void ChangeVisibilityBlanking(bool hide)
        {
            if (hide)
            {
                if (Controls.Contains(groupBoxArtefactSuppression))
                    Controls.Remove(groupBoxArtefactSuppression);
            }
            else
            {
                if (!Controls.Contains(groupBoxArtefactSuppression))
                    Controls.Add(groupBoxArtefactSuppression);
            }
        }

        /// <summary>
        /// The voltage flag enables or disables both output mode buttons together, so the mode can
        /// only be changed as a pair.
        /// </summary>
        internal void SetEnabled(bool blanking, bool dedicated, bool voltage, bool user)
        {
            checkBoxBlanking.Enabled = blanking;
            checkBoxDedicated.Enabled = dedicated;
            radioButtonCurrent.Enabled = voltage;
            radioButtonVoltage.Enabled = voltage;
            checkBoxBlockInputWhileRecording.Enabled = user;
        }
        
        void HighlightArtefactSuppressionButtons()
        {
            if (checkBoxBlanking.Checked)
                checkBoxBlanking.BackColor = colorButtonChecked;
            else
                checkBoxBlanking.BackColor = colorButtonUnchecked;

            if (checkBoxDedicated.Checked)
                checkBoxDedicated.BackColor = colorButtonChecked;
            else
                checkBoxDedicated.BackColor = colorButtonUnchecked;
        }

        void OnArtefactSuppressionButtonClicked(object sender, EventArgs e)
        {
            // Recoloring runs before the notify check, so the buttons also follow changes made by
            // the Update* methods.
            HighlightArtefactSuppressionButtons();

            // determine new artefact suppression state
            SettingsStimulator.enArtefactSuppression artefactSuppression;
            // The two buttons form four states. For example, blanking on and dedicated off gives
            // Blanking, and both on gives DedicatedAndBlanking.
            if (checkBoxBlanking.Checked && checkBoxDedicated.Checked)
                artefactSuppression = SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking;
            else if (checkBoxBlanking.Checked)
                artefactSuppression = SettingsStimulator.enArtefactSuppression.Blanking;
            else if (checkBoxDedicated.Checked)
                artefactSuppression = SettingsStimulator.enArtefactSuppression.Dedicated;
            else
                artefactSuppression = SettingsStimulator.enArtefactSuppression.None;


            // The state is worked out even when nothing will be raised; only the event itself is
            // suppressed.
            if (notify == false) return;

            // fire event
            if (EvtArtefactSuppressionChanged != null)
                EvtArtefactSuppressionChanged(new SelectionView.ArtefactSuppressionEventArgs(artefactSuppression));
        }

        void HighlightOutputModeButtons()
        {
            // If neither button is checked, both keep their current colors.
            if (radioButtonCurrent.Checked)
            {
                radioButtonCurrent.BackColor = colorButtonChecked;
                radioButtonVoltage.BackColor = colorButtonUnchecked;
            }
            else if (radioButtonVoltage.Checked)
            {
                radioButtonCurrent.BackColor = colorButtonUnchecked;
                radioButtonVoltage.BackColor = colorButtonChecked;
            }
        }

        void OnOutputModeButtonClicked(object sender, EventArgs e)
        {
            HighlightOutputModeButtons();

            // determine output mode
            enOutputMode outputMode;
            // Anything other than Current is reported as Voltage.
            if (radioButtonCurrent.Checked)
                outputMode = enOutputMode.Current;
            else
                outputMode = enOutputMode.Voltage;

            if (notify == false) return;

            // fire event
            if (EvtOutputModeChanged != null)
                EvtOutputModeChanged(new SelectionView.OutputModeChangedEventArgs(outputMode));
        }

        /// <summary>
        /// The current checkbox value is sent with the event, not a toggle or a difference from the
        /// previous value.
        /// </summary>
        void OnExperimentStrictnessChanged(object sender, EventArgs e)
        {
            if (notify == false) return;

            // fire event
            if (EvtExperimentStrictnessSettingsChanged != null)
                EvtExperimentStrictnessSettingsChanged(new ExperimentStrictnessSettingsChangedEventArgs(checkBoxBlockInputWhileRecording.Checked));
        }


        #endregion
        

        /// <summary>
        /// Event arguments for experiment strictness settings change.
        /// </summary>
        internal class ExperimentStrictnessSettingsChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Get the current setting concerning user inputs while recording reagarting the recording file.
            /// </summary>
            public bool BlockUserInputWhileRecording { get; private set; }

            /// <summary>
            /// Add a new event argument object for experiment strictness change.
            /// </summary>
            public ExperimentStrictnessSettingsChangedEventArgs(bool blockUserInputWhileRecording)
            {
                BlockUserInputWhileRecording = blockUserInputWhileRecording;
            }
        }
    }
}
