/*
 * Keeps the stimulus editor's tool strip and its two tile panels in step with the current
 * SettingsStimulator object. UpdateToolStrip reads this.settings and rewrites the offset bounds,
 * loop color, marker and trigger port selections, start-mode and retrigger menus, and the download
 * button, then ends by calling EvaluateControlState. AddPrimitivesInFlowLayoutPanel builds one
 * tile per primitive in settings order, and Primitives_SeriesSetPrimitive relies on that order
 * when it maps a chart click back to a tile. InitializePalettePanel rebuilds the palette of
 * primitive types that can be dragged in. The mouse handlers share mouseDownLocation and two
 * pressed flags, and they turn a press that moves more than 10 pixels into a drag-and-drop.
 */
using Branelor.FormsTools;
using Branelor.StimulationTool.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using Steema.TeeChart;

namespace Branelor.StimulationTool
{
    public partial class StimulusDefinitionView : UserControl
    {
        /// <summary>
        /// Reads this.settings and rewrites the tool strip controls from it. The steps run top to
        /// bottom, so the start-mode branch rebuilds the retrigger menu before the later loop sets
        /// check marks on its entries.
        /// </summary>
        private void UpdateToolStrip()
        {
            // Setting NumericUpDown.Value outside Minimum..Maximum throws
            // ArgumentOutOfRangeException, so AmplitudeFactor must lie within this control's
            // bounds.
            this.toolStripNumericUpDownDeltaAmplitude.NumericUpDownControl.Value = this.settings.AmplitudeFactor;
            // Only Voltage and Current are handled here; for any other mode the offset label,
            // bounds and value keep what they had before.
            switch (this.settings.OutputMode)
            {
                case enOutputMode.Voltage:
                    this.toolStripLabelOffset.Text = "Offset [mV]";
                    // Range is scaled by 0.001 and truncated toward zero to give a symmetric
                    // bound. For example, Range 2,500,700 gives 2500, so the spinner runs from
                    // -2500 to 2500.
                    int rangeMilliVolt = (int)(this.settings.Range * 0.001);
                    this.toolStripNumericUpDownOffset.NumericUpDownControl.Maximum = rangeMilliVolt;
                    this.toolStripNumericUpDownOffset.NumericUpDownControl.Minimum = -rangeMilliVolt;
                    // With PositiveRange the lower bound is lifted to 0, so only non-negative
                    // offsets can be entered.
                    if (this.settings.OutputRestriction == enOutputRestriciton.PositiveRange)
                        this.toolStripNumericUpDownOffset.NumericUpDownControl.Minimum = 0M;
                    // The bounds are set before Value because a Value outside them throws. A
                    // scaled Offset below zero under PositiveRange, or beyond the range, fails
                    // here. For example, Offset -300,000 becomes -300.
                    this.toolStripNumericUpDownOffset.NumericUpDownControl.Value = (int)(this.settings.Offset * 0.001);
                    break;
                case enOutputMode.Current:
                    this.toolStripLabelOffset.Text = "Offset [µA]";
                    // Current mode scales Range and Offset the same way as voltage; only the unit
                    // in the label differs.
                    int rangeMicroAmpere = (int)(this.settings.Range * 0.001);
                    this.toolStripNumericUpDownOffset.NumericUpDownControl.Maximum = rangeMicroAmpere;
                    this.toolStripNumericUpDownOffset.NumericUpDownControl.Minimum = -rangeMicroAmpere;
                    if (this.settings.OutputRestriction == enOutputRestriciton.PositiveRange)
                        this.toolStripNumericUpDownOffset.NumericUpDownControl.Minimum = 0M;
                    this.toolStripNumericUpDownOffset.NumericUpDownControl.Value = (int)(this.settings.Offset * 0.001);
                    break;
            }
            // LightGreen marks looping as on; Transparent marks it as off.
            this.toolStripButtonLoop.BackColor = !this.settings.Loop ? Color.Transparent : Color.LightGreen;
            // The marker port is matched by its text. When the ID's text is not in the list, the
            // entry named by triggerOutDeactivated is chosen instead. If that entry is missing
            // too, FindStringExact yields -1, which clears the selection.
            if (-1 != this.toolStripComboBoxMarkerPort.FindStringExact(this.settings.MarkerPortID.ToString()))
                this.toolStripComboBoxMarkerPort.SelectedIndex = this.toolStripComboBoxMarkerPort.FindStringExact(this.settings.MarkerPortID.ToString());
            else
                this.toolStripComboBoxMarkerPort.SelectedIndex = this.toolStripComboBoxMarkerPort.FindStringExact(triggerOutDeactivated);
            // Every start-mode entry whose text equals the current StartMode name is checked and
            // all others are unchecked.
            foreach (ToolStripMenuItem dropDownItem in this.toolStripDropDownButtonStartStimulusMode.DropDownItems)
            {
                dropDownItem.Checked = false;
                if (dropDownItem.ToString() == this.settings.StartMode.ToString())
                    dropDownItem.Checked = true;
            }
            // Each start mode sets its own icon and tooltip and decides which trigger controls
            // show. Manual hides the retrigger button and leaves its menu entries as they were.
            if (this.settings.StartMode == SettingsStimulator.enStartMode.Manual)
            {
                this.toolStripDropDownButtonStartStimulusMode.Image = Resources.CMOS_MEA_Control_manual_trigger;
                // toolTips is keyed by the start-mode name. Below it is also keyed by the mode
                // name followed by the retrigger name, so "Event" plus "Stop" gives the key
                // "EventStop".
                this.toolStripDropDownButtonStartStimulusMode.ToolTipText = this.toolTips[this.settings.StartMode.ToString()];
                this.toolStripLabelStartTriggerPort.Visible = false;
                this.toolStripComboBoxTriggerPort.Visible = false;
                this.toolStripDropDownButtonRetriggerAction.Visible = false;
            }
            else if (this.settings.StartMode == SettingsStimulator.enStartMode.Event)
            {
                this.toolStripDropDownButtonStartStimulusMode.Image = Resources.CMOS_MEA_Control_digital_trigger;
                this.toolStripDropDownButtonStartStimulusMode.ToolTipText = this.toolTips[this.settings.StartMode.ToString()];
                this.toolStripLabelStartTriggerPort.Visible = true;
                this.toolStripComboBoxTriggerPort.Visible = true;
                // The retrigger menu is cleared and rebuilt for each mode. Event offers Stop,
                // Ignore and Restart, but not Gate.
                this.toolStripDropDownButtonRetriggerAction.DropDownItems.Clear();
                ToolStripItem dropDownItem1 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Stop.ToString());
                dropDownItem1.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Event.ToString() + SettingsStimulator.enRetriggerAction.Stop.ToString()];
                ToolStripItem dropDownItem2 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Ignore.ToString());
                dropDownItem2.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Event.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString()];
                ToolStripItem dropDownItem3 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Restart.ToString());
                dropDownItem3.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Event.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString()];
                // The button's tooltip comes from the entry for the current retrigger action, with
                // every "Trigger" in the text replaced by "Event".
                this.toolStripDropDownButtonRetriggerAction.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Event.ToString() + this.settings.RetriggerAction.ToString()].Replace("Trigger", "Event");
                this.toolStripDropDownButtonRetriggerAction.Visible = true;
            }
            else if (this.settings.StartMode == SettingsStimulator.enStartMode.DacqStart)
            {
                this.toolStripDropDownButtonStartStimulusMode.Image = Resources.CMOS_MEA_Control_dacq_24;
                this.toolStripDropDownButtonStartStimulusMode.ToolTipText = this.toolTips[this.settings.StartMode.ToString()];
                // DacqStart hides the trigger port controls and offers Ignore, Restart and Gate,
                // but not Stop.
                this.toolStripLabelStartTriggerPort.Visible = false;
                this.toolStripComboBoxTriggerPort.Visible = false;
                this.toolStripDropDownButtonRetriggerAction.DropDownItems.Clear();
                ToolStripItem dropDownItem1 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Ignore.ToString());
                dropDownItem1.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DacqStart.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString()];
                ToolStripItem dropDownItem2 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Restart.ToString());
                dropDownItem2.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DacqStart.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString()];
                ToolStripItem dropDownItem3 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Gate.ToString());
                dropDownItem3.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DacqStart.ToString() + SettingsStimulator.enRetriggerAction.Gate.ToString()];
                this.toolStripDropDownButtonRetriggerAction.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DacqStart.ToString() + this.settings.RetriggerAction.ToString()];
                this.toolStripDropDownButtonRetriggerAction.Visible = true;
            }
            else if (this.settings.StartMode == SettingsStimulator.enStartMode.DigitalInput)
            {
                this.toolStripDropDownButtonStartStimulusMode.Image = Resources.CMOS_MEA_Control_digital_trigger;
                this.toolStripDropDownButtonStartStimulusMode.ToolTipText = this.toolTips[this.settings.StartMode.ToString()];
                // DigitalInput shows the port label and combo box and offers all four retrigger
                // actions.
                this.toolStripLabelStartTriggerPort.Visible = true;
                this.toolStripComboBoxTriggerPort.Visible = true;
                this.toolStripDropDownButtonRetriggerAction.DropDownItems.Clear();
                ToolStripItem dropDownItem1 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Stop.ToString());
                dropDownItem1.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Stop.ToString()];
                ToolStripItem dropDownItem2 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Ignore.ToString());
                dropDownItem2.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString()];
                ToolStripItem dropDownItem3 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Restart.ToString());
                dropDownItem3.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString()];
                ToolStripItem dropDownItem4 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Gate.ToString());
                dropDownItem4.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DigitalInput.ToString() + SettingsStimulator.enRetriggerAction.Gate.ToString()];
                this.toolStripDropDownButtonRetriggerAction.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.DigitalInput.ToString() + this.settings.RetriggerAction.ToString()];
                this.toolStripDropDownButtonRetriggerAction.Visible = true;
            }
            else if (this.settings.StartMode == SettingsStimulator.enStartMode.Feedback)
            {
                this.toolStripDropDownButtonStartStimulusMode.Image = Resources.CMOS_MEA_Control_digital_trigger;
                this.toolStripDropDownButtonStartStimulusMode.ToolTipText = this.toolTips[this.settings.StartMode.ToString()];
                // Feedback shows the port label but hides the combo box, and its menu holds all
                // four actions.
                this.toolStripLabelStartTriggerPort.Visible = true;
                this.toolStripComboBoxTriggerPort.Visible = false;
                this.toolStripDropDownButtonRetriggerAction.DropDownItems.Clear();
                ToolStripItem dropDownItem1 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Stop.ToString());
                dropDownItem1.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Stop.ToString()];
                ToolStripItem dropDownItem2 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Ignore.ToString());
                dropDownItem2.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Ignore.ToString()];
                ToolStripItem dropDownItem3 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Restart.ToString());
                dropDownItem3.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Restart.ToString()];
                ToolStripItem dropDownItem4 = this.toolStripDropDownButtonRetriggerAction.DropDownItems.Add(SettingsStimulator.enRetriggerAction.Gate.ToString());
                dropDownItem4.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Feedback.ToString() + SettingsStimulator.enRetriggerAction.Gate.ToString()];
                this.toolStripDropDownButtonRetriggerAction.ToolTipText = this.toolTips[SettingsStimulator.enStartMode.Feedback.ToString() + this.settings.RetriggerAction.ToString()];
                this.toolStripDropDownButtonRetriggerAction.Visible = true;
            }
            // In Feedback mode the port label reads "Feedback"; otherwise the three stored label
            // texts are handed to SetLabels.
            if (this.settings.StartMode == SettingsStimulator.enStartMode.Feedback)
                this.toolStripLabelStartTriggerPort.Text = "Feedback";
            else
                this.SetLabels(this.inputTriggerLabel, this.outputTriggerLabel, this.feedbackLabel);
            // This runs after the menu rebuild, so it marks the entries just added. In Manual mode
            // the entries left from an earlier mode are checked against the current action.
            foreach (ToolStripMenuItem dropDownItem in this.toolStripDropDownButtonRetriggerAction.DropDownItems)
            {
                dropDownItem.Checked = false;
                if (dropDownItem.ToString() == this.settings.RetriggerAction.ToString())
                    dropDownItem.Checked = true;
            }
            // The button icon follows the retrigger action; an action outside these four keeps the
            // previous image.
            if (this.settings.RetriggerAction == SettingsStimulator.enRetriggerAction.Ignore)
                this.toolStripDropDownButtonRetriggerAction.Image = Resources.CMOS_MEA_Control_ignore_24;
            else if (this.settings.RetriggerAction == SettingsStimulator.enRetriggerAction.Stop)
                this.toolStripDropDownButtonRetriggerAction.Image = Resources.CMOS_MEA_Control_stop_24;
            else if (this.settings.RetriggerAction == SettingsStimulator.enRetriggerAction.Gate)
                this.toolStripDropDownButtonRetriggerAction.Image = Resources.CMOS_MEA_Control_gate_24;
            else if (this.settings.RetriggerAction == SettingsStimulator.enRetriggerAction.Restart)
                this.toolStripDropDownButtonRetriggerAction.Image = Resources.CMOS_MEA_Control_restart_24;
            // In Feedback mode the hidden combo box is still set to FeedbackPortID; in other modes
            // TriggerPortID is used. An ID whose text is not in the list leaves the selection
            // unchanged.
            if (this.settings.StartMode == SettingsStimulator.enStartMode.Feedback)
            {
                if (-1 != this.toolStripComboBoxTriggerPort.FindStringExact(this.settings.FeedbackPortID.ToString()))
                    this.toolStripComboBoxTriggerPort.SelectedIndex = this.toolStripComboBoxTriggerPort.FindStringExact(this.settings.FeedbackPortID.ToString());
            }
            else if (-1 != this.toolStripComboBoxTriggerPort.FindStringExact(this.settings.TriggerPortID.ToString()))
                this.toolStripComboBoxTriggerPort.SelectedIndex = this.toolStripComboBoxTriggerPort.FindStringExact(this.settings.TriggerPortID.ToString());
            // When downloadRequired is set, the button shows the red icon and is unchecked;
            // otherwise it shows the normal icon and is checked.
            if (this.downloadRequired)
            {
                this.toolStripButtonDownload.Checked = false;
                // Top or Bottom docking means a horizontal strip, which uses 24-pixel icons; any
                // other dock uses the 32-pixel icons.
                if (this.toolStrip.Dock == DockStyle.Bottom || this.toolStrip.Dock == DockStyle.Top)
                    this.toolStripButtonDownload.Image = Resources.CMOS_MEA_Control_set_stimulator_red_24px;
                else
                    this.toolStripButtonDownload.Image = Resources.CMOS_MEA_Control_set_stimulator_red_32px;
            }
            else
            {
                this.toolStripButtonDownload.Checked = true;
                if (this.toolStrip.Dock == DockStyle.Bottom || this.toolStrip.Dock == DockStyle.Top)
                    this.toolStripButtonDownload.Image = Resources.CMOS_MEA_Control_set_stimulator_24px;
                else
                    this.toolStripButtonDownload.Image = Resources.CMOS_MEA_Control_set_stimulator_32px;
            }
            // Called last, so it sees every control already updated.
            this.EvaluateControlState();
        }

        /// <summary>
        /// Handles a click on a chart series. The mouse X is converted to a value on the horizontal
        /// axis, multiplied by 1000 and truncated to long, and GetPrimitiveIndex turns that into an
        /// index; an axis value of 1.2345 becomes 1234. The index is used directly on the stimulus
        /// panel's controls, so the panel must hold exactly one tile per primitive in settings
        /// order, as AddPrimitivesInFlowLayoutPanel adds them.
        /// </summary>
        private void Primitives_SeriesSetPrimitive(object sender, Series series, int valueIndex, MouseEventArgs e)
        {
            PrimitiveItem primitiveItem = (PrimitiveItem)this.flowLayoutPanelStimulus.Controls[this.settings.GetPrimitiveIndex((long)(series.GetHorizAxis.InternalCalcPosPoint(e.X) * 1000.0))];
            this.SelectPrimitiveItem(primitiveItem);
        }

        /// <summary>
        /// Appends one tile per primitive in index order and attaches the drag handlers to each.
        /// The panel is not cleared here.
        /// </summary>
        private void AddPrimitivesInFlowLayoutPanel(SettingsStimulator settings)
        {
            // With zero primitives no tile is added, and this loop selects nothing.
            int primitiveCount = settings.GetPrimitiveCount();
            for (int index = 0; index < primitiveCount; ++index)
            {
                PrimitiveBaseCore primitive = settings.GetPrimitive(index);
                // Each tile starts at 40x40 with a centered icon, and its Name holds the primitive
                // type name.
                PrimitiveItem primitiveItem = new PrimitiveItem()
                {
                    Primitive = primitive,
                    Name = primitive.PrimitiveType.ToString(),
                    Size = new Size(40, 40),
                    BorderStyle = BorderStyle.FixedSingle,
                    BackgroundImageLayout = ImageLayout.Center
                };
                // Each concrete type maps to its own icon. Loop markers get a start or end icon at
                // half width (20 pixels). A Loop primitive with any other element type keeps 40x40
                // and gets no icon.
                switch (primitive.PrimitiveType)
                {
                    case enPrimitiveType.Arbitrary:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Arbitrary];
                        break;
                    case enPrimitiveType.BiPhasicPulse:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.BiPhasicPulse];
                        break;
                    case enPrimitiveType.BiPhasicRamp:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.BiPhasicRamp];
                        break;
                    case enPrimitiveType.PositivePulse:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.PositivePulse];
                        break;
                    case enPrimitiveType.Sinus:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Sinus];
                        break;
                    case enPrimitiveType.Constant:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Constant];
                        break;
                    case enPrimitiveType.Loop:
                        // The cast assumes every primitive of type Loop is a PrimitiveLoopMarker.
                        if (((PrimitiveLoopMarker)primitive).ElementType == PrimitiveLoopMarker.enLoopElementType.Start)
                        {
                            primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.LoopStart];
                            primitiveItem.Size = new Size(20, 40);
                            break;
                        }
                        if (((PrimitiveLoopMarker)primitive).ElementType == PrimitiveLoopMarker.enLoopElementType.End)
                        {
                            primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.LoopEnd];
                            primitiveItem.Size = new Size(20, 40);
                            break;
                        }
                        break;
                }
                // The tile is placed in the panel before its handlers are attached and before it
                // can be selected.
                this.flowLayoutPanelStimulus.Controls.Add(primitiveItem);
                primitiveItem.MouseDown += new MouseEventHandler(this.PrimitiveItem_MouseDown);
                primitiveItem.MouseUp += new MouseEventHandler(this.PrimitiveItem_MouseUp);
                primitiveItem.MouseMove += new MouseEventHandler(this.PrimitiveItem_MouseMove);
                // The first tile is selected while the panel is still being filled.
                if (index == 0)
                    this.SelectPrimitiveItem(primitiveItem);
            }
            // Once all tiles exist, a selected loop-marker tile is passed to SelectPrimitiveItem
            // again; selectedPrimitiveItem is only read here.
            if (this.selectedPrimitiveItem != null && this.selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Loop)
                this.SelectPrimitiveItem(this.selectedPrimitiveItem);
        }

        /// <summary>
        /// Rebuilds the palette in list order, so duplicate types give duplicate tiles and an empty
        /// list leaves the palette empty. Handlers are detached before Clear. Removing them with
        /// new delegate instances works because delegates compare equal by target and method.
        /// </summary>
        public void InitializePalettePanel(List<enPrimitiveType> primitiveTypes)
        {
            for (int index = 0; index < this.flowLayoutPanelPalette.Controls.Count; ++index)
            {
                this.flowLayoutPanelPalette.Controls[index].MouseDown -= new MouseEventHandler(this.PaletteItem_MouseDown);
                this.flowLayoutPanelPalette.Controls[index].MouseMove -= new MouseEventHandler(this.PaletteItem_MouseMove);
                this.flowLayoutPanelPalette.Controls[index].MouseEnter -= new EventHandler(this.PaletteItem_MouseEnter);
                this.flowLayoutPanelPalette.Controls[index].MouseLeave -= new EventHandler(this.PaletteItem_MouseLeave);
            }
            this.flowLayoutPanelPalette.Controls.Clear();
            foreach (enPrimitiveType primitiveType in primitiveTypes)
            {
                // Palette tiles carry only a Name and an icon, with no Primitive. Loop uses the
                // generic loop icon rather than the start or end icons.
                PrimitiveItem primitiveItem = new PrimitiveItem();
                primitiveItem.Name = primitiveType.ToString();
                switch (primitiveType)
                {
                    case enPrimitiveType.Arbitrary:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Arbitrary];
                        break;
                    case enPrimitiveType.BiPhasicPulse:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.BiPhasicPulse];
                        break;
                    case enPrimitiveType.BiPhasicRamp:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.BiPhasicRamp];
                        break;
                    case enPrimitiveType.PositivePulse:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.PositivePulse];
                        break;
                    case enPrimitiveType.Sinus:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Sinus];
                        break;
                    case enPrimitiveType.Constant:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Constant];
                        break;
                    case enPrimitiveType.Loop:
                        primitiveItem.BackgroundImage = this.primitiveIcons[enPrimitiveIcon.Loop];
                        break;
                }
                // Size, border and handlers are set after the switch, so a type outside the switch
                // still gets a tile, but with no icon.
                primitiveItem.Size = new Size(40, 40);
                primitiveItem.BorderStyle = BorderStyle.FixedSingle;
                primitiveItem.BackgroundImageLayout = ImageLayout.Center;
                primitiveItem.MouseDown += new MouseEventHandler(this.PaletteItem_MouseDown);
                primitiveItem.MouseMove += new MouseEventHandler(this.PaletteItem_MouseMove);
                primitiveItem.MouseEnter += new EventHandler(this.PaletteItem_MouseEnter);
                primitiveItem.MouseLeave += new EventHandler(this.PaletteItem_MouseLeave);
                this.flowLayoutPanelPalette.Controls.Add(primitiveItem);
            }
        }

        /// <summary>
        /// Redraws the primitive chart and its band on the stimulus whenever settings report a
        /// changed primitive.
        /// </summary>
        private void HandlerPrimitiveChanged(SettingsStimulator.PrimitiveChangedEventArgs e)
        {
            this.ShowVirtualChannelStimulus(e.Primitive);
            this.ShowPrimitiveColorBand(e.Primitive);
        }

        private void PrimitiveItem_MouseDown(object sender, MouseEventArgs e)
        {
            // While a loop marker is pressed, drops onto the stimulus panel are turned off; the
            // MouseMove handler turns them back on after a drag, the MouseUp handler otherwise.
            if (((PrimitiveItem)sender).Primitive as PrimitiveLoopMarker != null)
                this.flowLayoutPanelStimulus.AllowDrop = false;
            // mouseDownLocation is shared with the palette handlers and holds the press point in
            // the tile's own coordinates.
            this.mouseDownOnPrimitiveItem = true;
            this.mouseDownLocation = e.Location;
            // Selection happens on the press itself, so a click selects a tile even when no drag
            // follows.
            this.SelectPrimitiveItem((PrimitiveItem)sender);
        }

        /// <summary>
        /// A drag starts only once the pointer has moved more than 10 pixels from the press point
        /// on either axis. A press at (5,5) followed by a move to (12,17) gives dx 7 and dy 12,
        /// which starts a drag.
        /// </summary>
        private void PrimitiveItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.mouseDownOnPrimitiveItem)
                return;
            if (Math.Abs(e.Location.X - this.mouseDownLocation.X) <= 10 && Math.Abs(e.Location.Y - this.mouseDownLocation.Y) <= 10)
                return;
            PrimitiveItem primitiveItem = (PrimitiveItem)sender;
            // DoDragDrop blocks until the drop ends, so the flag reset and drop re-enable below
            // run after the drop completes. Stimulus tiles allow Copy or Move, while palette tiles
            // allow only Copy.
            primitiveItem.DoDragDrop(primitiveItem, DragDropEffects.Copy | DragDropEffects.Move);
            this.mouseDownOnPrimitiveItem = false;
            // Drops are allowed again here; after a press that never becomes a drag,
            // PrimitiveItem_MouseUp allows them again.
            this.flowLayoutPanelStimulus.AllowDrop = true;
        }

        /// <summary>
        /// Clears the hover highlight that PaletteItem_MouseEnter sets.
        /// </summary>
        private void PaletteItem_MouseLeave(object sender, EventArgs e)
        {
            ((PrimitiveItem)sender).BackColor = Color.Transparent;
        }

        /// <summary>
        /// Highlights the hovered palette tile with colorSelectedItem.
        /// </summary>
        private void PaletteItem_MouseEnter(object sender, EventArgs e)
        {
            ((PrimitiveItem)sender).BackColor = this.colorSelectedItem;
        }

        /// <summary>
        /// A palette press only records the flag and location; unlike stimulus tiles, nothing is
        /// selected.
        /// </summary>
        private void PaletteItem_MouseDown(object sender, MouseEventArgs e)
        {
            this.mouseDownOnPaletteItem = true;
            this.mouseDownLocation = e.Location;
        }

        private void PaletteItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.mouseDownOnPaletteItem)
                return;
            // Uses the same 10-pixel threshold as stimulus tiles, measured from the shared
            // mouseDownLocation.
            if (Math.Abs(e.Location.X - this.mouseDownLocation.X) <= 10 && Math.Abs(e.Location.Y - this.mouseDownLocation.Y) <= 10)
                return;
            ((PrimitiveItem)sender).DoDragDrop((PrimitiveItem)sender, DragDropEffects.Copy);
            // The flag is cleared after DoDragDrop returns, so further moves start no second drag
            // until the next press.
            this.mouseDownOnPaletteItem = false;
        }
    }
}
