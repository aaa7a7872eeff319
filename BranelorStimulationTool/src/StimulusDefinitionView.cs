/*
 * Shows a stimulator's stimulus as a chart with its settings in a tool strip, and keeps both in
 * step with a SettingsStimulator. The constructor fills the icon and tooltip tables, subscribes to
 * the settings' reset, primitive-changed and output-restriction events, wires the drag-and-drop
 * targets and adds the sync and stimulus series to the stimulus chart. ResetComponents then
 * rebuilds the primitive panel and refills the marker port, start mode and trigger port lists from
 * the settings. SetStimulusSamples draws the stimulus trace, the range warning and the selection
 * band, then redraws the sync trace from the buffer that DrawSync keeps. ApplyState and
 * SetStimulusDefinitionActive move onto the UI thread and store flags, which EvaluateControlState
 * turns into the enabled state and tooltips of the control and its download button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.FormsTools;
using Branelor.StimulationTool.Properties;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using Steema.TeeChart.Styles;

namespace Branelor.StimulationTool
{
    public partial class StimulusDefinitionView : UserControl
    {
        public event Action<ControlEventArgs> EvtControl;

        /// <summary>
        /// True only while the constructor runs: it is set at the constructor's first step and
        /// cleared at its last.
        /// </summary>
        private bool initializing;
        
        /// <summary>
        /// Source of everything shown here; its events are subscribed in the constructor and moved
        /// to a new object by UpdateSettingsForStimulator.
        /// </summary>
        private SettingsStimulator settings;

        private Color colorSelectedItem = Color.LightCyan;
        /// <summary>
        /// Reapplied to the stimulus series on every SetStimulusSamples call, so a color passed to
        /// UpdateSettingsForStimulator shows at the next redraw.
        /// </summary>
        private Color colorStimulusTrace = Color.Blue;

        private Dictionary<enPrimitiveIcon, Image> primitiveIcons = new Dictionary<enPrimitiveIcon, Image>();
        private List<Steema.TeeChart.Styles.Line> linesPrimitive = new List<Steema.TeeChart.Styles.Line>();
        private int lineWidthPrimitive = 1;
        private Steema.TeeChart.Styles.FastLine lineSync = new Steema.TeeChart.Styles.FastLine();
        /// <summary>
        /// Copy of the last sync data given to DrawSync; SetStimulusSamples redraws from it so the
        /// marker height follows the new stimulus amplitude.
        /// </summary>
        private List<Branelor.StimulationTool.DataPoint> lineSyncBuffer = new List<Branelor.StimulationTool.DataPoint>();
        private Steema.TeeChart.Styles.FastLine lineStimulus = new Steema.TeeChart.Styles.FastLine();
        /// <summary>
        /// Color bands currently added to the stimulus chart's tools; SetStimulusSamples removes
        /// them all and empties this list when nothing is selected.
        /// </summary>
        private List<ColorBand> primitiveColorBands = new List<ColorBand>();

        /// <summary>
        /// Keyed either by a start mode name or by a start mode name followed directly by a
        /// retrigger action name, e.g. "DigitalInput" + "Stop" gives "DigitalInputStop".
        /// </summary>
        private Dictionary<string, string> toolTips = new Dictionary<string, string>();

        /// <summary>
        /// Always the first entry of the marker port list, so real port IDs start at index 1.
        /// </summary>
        const string triggerOutDeactivated = "off";

        private bool mouseDownOnPaletteItem = false;
        private bool mouseDownOnPrimitiveItem = false;
        private Point mouseDownLocation;
        private PrimitiveItem selectedPrimitiveItem = null;

        private bool allowUserInput = true;
        /// <summary>
        /// Mirrors the last OutputValid flag from the settings; in the Idle state the download
        /// button is enabled only while this is true.
        /// </summary>
        private bool downloadAllowed = true;

        /// <summary>
        /// Size of the control, captured at the end of the constructor.
        /// </summary>
        private int initialHeight;
        private int initialWidth;

        private StimulationTool.enState currentState = StimulationTool.enState.Disconnected;
        /// <summary>
        /// Inverse of the last flag passed to SetDownloadStimulusButtonActive.
        /// </summary>
        private bool downloadRequired = false;
        private bool listModeActive = false;

        private IContainer components;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelStimulus;
        private System.Windows.Forms.Panel panelTrash;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelPalette;
        private System.Windows.Forms.Panel panelStimulusDefinitionUI;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveStimulus;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoadStimulus;
        private System.Windows.Forms.ToolStripButton toolStripButtonClearStimulus;
        private System.Windows.Forms.ToolStripButton toolStripButtonDownload;
        private System.Windows.Forms.ToolStripLabel toolStripLabelAmplitude;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownDeltaAmplitude;
        private System.Windows.Forms.ToolStripLabel toolStripLabelOffset;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownOffset;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabelMarkerPort;
        private Steema.TeeChart.TChart tChartPrimitive;
        private Steema.TeeChart.TChart tChartStimulus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorStartStimulusMode;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonStartStimulusMode;
        private System.Windows.Forms.ToolStripLabel toolStripLabelStartTriggerPort;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxTriggerPort;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxMarkerPort;
        private Steema.TeeChart.Tools.AxisScroll axisScroll1;
        private System.Windows.Forms.Panel panelMover;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonRetriggerAction;

        /// <summary>
        /// The stored width is pushed to each primitive line currently held in linesPrimitive.
        /// </summary>
        internal int LineWidthPrimitive
        {
            get { return lineWidthPrimitive; }
            set
            {
                lineWidthPrimitive = value;
                foreach (Steema.TeeChart.Styles.Line line in linesPrimitive)
                    line.LinePen.Width = value;
            }
        }

        /// <summary>
        /// No separate field: the width is read from and written to the stimulus series' pen.
        /// </summary>
        internal int LineWidthStimulus
        {
            get { return lineStimulus.LinePen.Width; }
            set { lineStimulus.LinePen.Width = value; }
        }

        internal int LineWidthSync
        {
            get { return lineSync.LinePen.Width; }
            set { lineSync.LinePen.Width = value; }
        }

        internal string PathToStimulusPatternFiles { get; set; }

        string inputTriggerLabel = "DigIn";
        string outputTriggerLabel = "DigOut";
        string feedbackLabel = "Feedback";

        /// <summary>
        /// Creates the view for the given stimulator settings.
        /// </summary>
        public StimulusDefinitionView(SettingsStimulator settings)
        {
            // Cleared again only at the constructor's last step.
            initializing = true;

            // primitive icons (this is ugly, but the most simple solution is OK for fixed icons)
            primitiveIcons.Add(enPrimitiveIcon.Sinus, Resources.CMOS_MEA_Control_stim_pattern_sine);
            primitiveIcons.Add(enPrimitiveIcon.Constant, Resources.CMOS_MEA_Control_stim_pattern_flat);
            primitiveIcons.Add(enPrimitiveIcon.BiPhasicRamp, Resources.CMOS_MEA_Control_stim_pattern_rampup);
            primitiveIcons.Add(enPrimitiveIcon.BiPhasicPulse, Resources.CMOS_MEA_Control_stim_pattern_biphase_inverted);
            primitiveIcons.Add(enPrimitiveIcon.PositivePulse, Resources.CMOS_MEA_Control_stim_pattern_positive);
            primitiveIcons.Add(enPrimitiveIcon.Arbitrary, Resources.CMOS_MEA_Control_stim_pattern_custom);
            primitiveIcons.Add(enPrimitiveIcon.Loop, Resources.CMOS_MEA_Control_stim_pattern_loop_openclose);
            primitiveIcons.Add(enPrimitiveIcon.LoopStart, Resources.CMOS_MEA_Control_stim_pattern_loop_open_halfWidth);
            primitiveIcons.Add(enPrimitiveIcon.LoopEnd, Resources.CMOS_MEA_Control_stim_pattern_loop_close_halfWidth);

            // Let Windows Forms initialize the view.
            InitializeComponent();

            // Lets the amplitude delta range from -100 to 1000.
            toolStripNumericUpDownDeltaAmplitude.NumericUpDownControl.Maximum = 1000;
            toolStripNumericUpDownDeltaAmplitude.NumericUpDownControl.Minimum = -100;

            // Keys are the enum names, which ResetComponents matches against the strings in
            // SelectableStartModes; a selectable start mode without an entry here makes that
            // lookup throw KeyNotFoundException.
            toolTips.Add(SettingsStimulator.enStartMode.DacqStart.ToString(), "Start on DACQ Start");
            toolTips.Add(SettingsStimulator.enStartMode.DigitalInput.ToString(), "Start on Digital Input");
            toolTips.Add(SettingsStimulator.enStartMode.Event.ToString(), "Start by Event");
            toolTips.Add(SettingsStimulator.enStartMode.Manual.ToString(), "Start manually");
            toolTips.Add(SettingsStimulator.enStartMode.Feedback.ToString(), "Start by Feedback");

            // Combined keys cover only the listed pairs: DacqStart has no Stop entry and Event has
            // no Gate entry.
            toolTips.Add(SettingsStimulator.enStartMode.DacqStart.ToString() + SettingsStimulator.enRetriggerAction.Gate.ToString(), "Stimulate only while Data Acquisition is running");
            toolTips.Add(SettingsStimulator.enStartMode.DacqStart.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString(), "Ignore Data Acquisition restart");
            toolTips.Add(SettingsStimulator.enStartMode.DacqStart.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString(), "Restart on restarting Data Acquisition");

            toolTips.Add(SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Gate.ToString(), "Stimulate only during Trigger");
            toolTips.Add(SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString(), "Ignore repeating Trigger");
            toolTips.Add(SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString(), "Restart on repeating Trigger");
            toolTips.Add(SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Stop.ToString(), "Stop on repeating Trigger");

            toolTips.Add(SettingsStimulator.enStartMode.Event.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString(), "Ignore repeating Event");
            toolTips.Add(SettingsStimulator.enStartMode.Event.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString(), "Restart on repeating Event");
            toolTips.Add(SettingsStimulator.enStartMode.Event.ToString() + SettingsStimulator.enRetriggerAction.Stop.ToString(), "Stop on repeating Event");

            toolTips.Add(SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Gate.ToString(), "Stimulate only during Feedback");
            toolTips.Add(SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString(), "Ignore repeating Feedback");
            toolTips.Add(SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString(), "Restart on repeating Feedback");
            toolTips.Add(SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Stop.ToString(), "Stop on repeating Feedback");

            // Initialize the public and private properties.
            this.settings = settings;
            // These three subscriptions are removed and re-added on the new object in
            // UpdateSettingsForStimulator.
            this.settings.EvtResetFinished += HandlerStimulatorResetFinished;
            this.settings.EvtPrimitiveChanged += HandlerPrimitiveChanged;
            this.settings.EvtOutputRestriction += HandlerOutputRestriction;

            // Initialize view UI data context and event handlers for D&D.
            flowLayoutPanelStimulus.DragEnter += DropTarget_DragEnter;
            flowLayoutPanelStimulus.DragDrop += flowLayoutPanelStimulus_DragDrop;
            panelTrash.DragEnter += DropTarget_DragEnter;
            panelTrash.DragDrop += panelTrash_DragDrop;

            tChartStimulus.Series.Add(lineSync);
            lineSync.Color = Color.Orange;
            tChartStimulus.Series.Add(lineStimulus);
            lineStimulus.Color = colorStimulusTrace;
            // Set after both series are added, because these setters write straight to the series
            // pens.
            LineWidthStimulus = 1;
            LineWidthSync = 3;
            LineWidthPrimitive = 1;

            // A click on any series of the stimulus chart is routed to
            // Primitives_SeriesSetPrimitive.
            tChartStimulus.ClickSeries += Primitives_SeriesSetPrimitive;
            
            // Lists are filled before the state is applied; if the handle does not exist yet,
            // ApplyState only stores the Disconnected state.
            ResetComponents();
            ApplyState(StimulationTool.enState.Disconnected);

            initialHeight = Height;
            initialWidth = Width;

            initializing = false;
        }

        private void HandlerOutputRestriction(SettingsStimulator.OutputRestrictionEventArgs e)
        {
            downloadAllowed = e.OutputValid;
            EvaluateControlState();
        }

        /// <summary>
        /// Passing false marks a download as required, and the view is then rebuilt from the reset
        /// settings.
        /// </summary>
        private void HandlerStimulatorResetFinished(SettingsStimulator sender)
        {
            SetDownloadStimulusButtonActive(false);
            ResetComponents();
        }

        internal void ResetComponents()
        {
            // Cleared first so that old primitives are removed before the current ones are added.
            ClearStimulusView();

            // Write the data to the view components.
            SettingsStimulator data = settings;
            AddPrimitivesInFlowLayoutPanel(data);

            // Empty combo boxes and fill them with loaded data.
            toolStripComboBoxMarkerPort.Items.Clear();

            toolStripComboBoxMarkerPort.Items.Add(triggerOutDeactivated);
            foreach (int port in settings.SelectableMarkerPortIDs)
                toolStripComboBoxMarkerPort.Items.Add(port);

            toolStripDropDownButtonStartStimulusMode.DropDownItems.Clear();
            // The drop-down was just cleared, so DropDownItems[j] is the item added for
            // SelectableStartModes[j].
            for (int j = 0; j < settings.SelectableStartModes.Count; j++)
            {
                string s = settings.SelectableStartModes[j];
                toolStripDropDownButtonStartStimulusMode.DropDownItems.Add(s);
                toolStripDropDownButtonStartStimulusMode.DropDownItems[j].ToolTipText = toolTips[s];
            }

            toolStripComboBoxTriggerPort.Items.Clear();
            // The port list reflects the start mode at the time of this call: feedback port IDs in
            // Feedback mode, trigger port IDs otherwise.
            if (settings.StartMode == SettingsStimulator.enStartMode.Feedback)
            {
                foreach (int port in settings.SelectableFeedbackPortIDs)
                    toolStripComboBoxTriggerPort.Items.Add(port);
            }
            else
            {
                foreach (int id in settings.SelectableTriggerPortIDs)
                    toolStripComboBoxTriggerPort.Items.Add(id);
            }
            UpdateToolStrip();
        }

        /// <summary>
        /// Detaches the handlers from the old settings before replacing it, so the old object's
        /// events no longer reach this view, then attaches them to the new one and rebuilds all
        /// lists.
        /// </summary>
        internal void UpdateSettingsForStimulator(SettingsStimulator settings, Color colorStimulusTrace)
        {
            {
                this.settings.EvtResetFinished -= HandlerStimulatorResetFinished;
                this.settings.EvtPrimitiveChanged -= HandlerPrimitiveChanged;
                this.settings.EvtOutputRestriction -= HandlerOutputRestriction;

                this.settings = settings;

                this.settings.EvtResetFinished += HandlerStimulatorResetFinished;
                this.settings.EvtPrimitiveChanged += HandlerPrimitiveChanged;
                this.settings.EvtOutputRestriction += HandlerOutputRestriction;
                
                this.colorStimulusTrace = colorStimulusTrace;
            }

            ResetComponents();
        }

        /// <summary>
        /// Times and values are scaled by 0.001 for the chart, and sampleRate is only passed on to
        /// DrawSync. For stimulus [(Time 100, Value 500), (Time 200, Value -500)] the Ramp protocol
        /// plots (0,0), (0.1,0.5), (0.3,-0.5), (0.3,0). The Step protocol plots (0,0), (0,0.5),
        /// (0.1,0.5), (0.1,-0.5), (0.3,-0.5), (0.3,0).
        /// </summary>
        internal void SetStimulusSamples(int sampleRate, List<DataPoint> stimulus)
        {
            // Write the data to the display.
            lineStimulus.Clear();
            lineStimulus.Color = colorStimulusTrace;

            // An empty list skips both protocols and leaves the trace cleared.
            Int32 stimulusPointCount = stimulus.Count;

            // fill the stimulus series
            if (stimulusPointCount > 0)
            {
                // Ramp adds one point at each cumulative end time, so the chart joins consecutive
                // values with sloped lines.
                if (settings.StimulatorProtocol == enStimulatorProtocol.Ramp)
                {
                    // The running sum is a long so that many long pulses can add up without
                    // overflowing an int.
                    long xValue = 0;
                    lineStimulus.Add(0, 0);
                    for (int index = 0; index < stimulus.Count; ++index)
                    {
                        xValue += stimulus[index].Time; // sums up the pulse length
                        // In an output mode other than Voltage or Current the loop adds nothing,
                        // which leaves only the zero start and end points.
                        if (settings.OutputMode == enOutputMode.Voltage)
                            lineStimulus.Add(xValue * 0.001, stimulus[index].Value * 0.001);
                        else if (settings.OutputMode == enOutputMode.Current)
                            lineStimulus.Add(xValue * 0.001, stimulus[index].Value * 0.001);
                    }
                    // Closes the trace back to zero at the total duration.
                    lineStimulus.Add(xValue * 0.001, 0);
                }

                // Step adds two points per entry with the same value, at its start time and its
                // end time, so each value is drawn as a flat segment with vertical edges between
                // entries.
                if (settings.StimulatorProtocol == enStimulatorProtocol.Step)
                {
                    long xValue = 0;
                    lineStimulus.Add(0, 0);
                    for (int index = 0; index < stimulus.Count; ++index)
                    {
                        if (settings.OutputMode == enOutputMode.Voltage)
                        {
                            lineStimulus.Add(xValue * 0.001, stimulus[index].Value * 0.001);
                            xValue += stimulus[index].Time; // sums up the pulse length
                            lineStimulus.Add(xValue * 0.001, stimulus[index].Value * 0.001);
                        }
                        else if (settings.OutputMode == enOutputMode.Current)
                        {
                            lineStimulus.Add(xValue * 0.001, stimulus[index].Value * 0.001);
                            xValue += stimulus[index].Time; // sums up the pulse length
                            lineStimulus.Add(xValue * 0.001, stimulus[index].Value * 0.001);
                        }
                    }
                    lineStimulus.Add(xValue * 0.001, 0);
                }
            }

            // Check if the stimulus is within the allowed voltage range.
            if (!settings.IsWithinRange(settings.Range))
            {
                // The range check runs even for an empty stimulus. The shown limit is Range *
                // 0.001 cut down to an int, e.g. a Range of 2500 shows "±2".
                tChartStimulus.Header.Text = "Output Range exceeded!";
                if (settings.OutputMode == enOutputMode.Current)
                    tChartStimulus.Header.Text += " Trimmed stimulus to ±" + ((int)(settings.Range * 0.001)).ToString() + " µA.";
                else if (settings.OutputMode == enOutputMode.Voltage)
                    tChartStimulus.Header.Text += " Trimmed stimulus to ±" + ((int)(settings.Range * 0.001)).ToString() + " mV.";
                tChartStimulus.Header.Visible = true;
            }
            else
            {
                tChartStimulus.Header.Visible = false;
            }

            // With a selection, ShowPrimitiveColorBand redraws the band for the new curve. Without
            // one, any old bands are removed so no stale highlight is left over the new trace.
            if (selectedPrimitiveItem != null)
            {
                // Redraws the highlight band of the selected primitive over the new trace.
                PrimitiveBaseCore prim = selectedPrimitiveItem.Primitive;
                ShowPrimitiveColorBand(prim);
            }
            else
            {
                foreach (var colorBand in primitiveColorBands)
                    tChartStimulus.Tools.Remove(colorBand);
                primitiveColorBands.Clear();
            }

            // fill the sync series
            DrawSync(sampleRate, lineSyncBuffer);
        }

        /// <summary>
        /// Clears the sync trace and stores a copy of syncInfo in all cases, but only draws when
        /// MarkerSignal is set. Marker height is a quarter of the stimulus peak, so lineStimulus
        /// must already hold the new trace. With a maximum of 2.0 the height is 0.5; with values
        /// that are all at or below zero and a minimum of -4 it is 1.0; with a flat zero trace it
        /// stays 1.0.
        /// </summary>
        internal void DrawSync(int sampleRate, List<DataPoint> syncInfo)
        {
            lineSync.Clear();

            // When called from SetStimulusSamples, syncInfo is the old buffer itself; the loop
            // below still reads from that list after the field points to the new copy.
            lineSyncBuffer = new List<DataPoint>(syncInfo);

            if (settings.MarkerSignal) // show marker signal
            {
                long xValue = 0;
                double yValue = 1.0;
                if (lineStimulus.MaxYValue() > 0)
                    yValue = (double)lineStimulus.MaxYValue() / 4;
                else if (lineStimulus.MinYValue() < 0)
                    yValue = Math.Abs((double)lineStimulus.MinYValue() / 4);

                lineSync.Add(0, 0);
                for (int index = 0; index < syncInfo.Count; index++)
                {
                    // Each entry draws a flat segment of its value times the height, from its
                    // start time to its end time.
                    lineSync.Add(xValue * 0.001, syncInfo[index].Value * yValue);
                    xValue += syncInfo[index].Time;
                    lineSync.Add(xValue * 0.001, syncInfo[index].Value * yValue);
                }
            }
        }

        /// <summary>
        /// Callable from any thread: Invoke runs the call again on the UI thread and waits for it.
        /// Passing true means the shown stimulus is on the stimulator, so no download is required.
        /// </summary>
        internal void SetDownloadStimulusButtonActive(bool downloaded)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetDownloadState(SetDownloadStimulusButtonActive), new object[] { downloaded });
                return;
            }
            this.downloadRequired = !downloaded;
            UpdateToolStrip();
        }

        /// <summary>
        /// Callable from any thread. Without a handle, the state is only stored and takes effect at
        /// the next EvaluateControlState call.
        /// </summary>
        internal void ApplyState(StimulationTool.enState state)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetStimulatorState(ApplyState), new object[] { state });
                return;
            }
            this.currentState = state;

            if (IsHandleCreated)
            {
                EvaluateControlState();
            }
        }

        /// <summary>
        /// Same threading and handle rules as ApplyState, for the flag that allows user input.
        /// </summary>
        internal void SetStimulusDefinitionActive(bool allow)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateAllowUserInput(SetStimulusDefinitionActive), new object[] { allow });
                return;
            }
            this.allowUserInput = allow;

            if (IsHandleCreated)
            {
                EvaluateControlState();
            }
        }

        /// <summary>
        /// Idle with input allowed enables the control, and enables download only when a download
        /// is required and the output is valid. Disconnected with input allowed enables the control
        /// but not download. Every other state, and any state with input blocked, disables the
        /// whole control.
        /// </summary>
        private void EvaluateControlState()
        {
            if (currentState == StimulationTool.enState.Idle && allowUserInput)
            {
                Enabled = true;
                toolStripButtonDownload.Enabled = downloadRequired && downloadAllowed;
                if (downloadRequired)
                {
                    toolStripButtonDownload.ToolTipText = "Download Stimulus to Stimulator";
                }
                else
                {
                    toolStripButtonDownload.ToolTipText = "Displayed Stimulus has been downloaded";
                }
            }
            else if (currentState == StimulationTool.enState.Disconnected && allowUserInput)
            {
                Enabled = true;
                toolStripButtonDownload.Enabled = false;
                toolStripButtonDownload.ToolTipText = "No Stimulus Generator connected";
            }
            else
            {
                Enabled = false;
                toolStripButtonDownload.Enabled = false;
                // While disabled, the tooltip still reports whether the shown stimulus has been
                // downloaded.
                if (downloadRequired)
                {
                    toolStripButtonDownload.ToolTipText = "Download Stimulus to Stimulator";
                }
                else
                {
                    toolStripButtonDownload.ToolTipText = "Displayed Stimulus has been downloaded";
                }
            }
        }
    }
}
