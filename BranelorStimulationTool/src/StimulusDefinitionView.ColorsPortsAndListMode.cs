/*
 * Adjusts the look and toolbar of the stimulus definition control, and writes toolbar choices back
 * into the shared settings object. Colors and grid visibility are applied the same way to both
 * charts, while the port labels and the marker port's visibility are set by callers. The two event
 * handlers return early while the initializing flag is set, so filling the toolbar in code does
 * not overwrite settings. Retrigger and list-mode changes both end with UpdateToolStrip to redraw
 * the toolbar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    public partial class StimulusDefinitionView : UserControl
    {
        internal void SetColors(Color bgColor, Color tlbColor, Color chartColor, Color labelColor, bool showGrid)
        {
            this.BackColor = bgColor;
            this.toolStrip.BackColor = tlbColor;
            this.tChartPrimitive.Panel.Color = chartColor;
            this.tChartPrimitive.Axes.Left.Labels.Font.Color = labelColor;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Color = labelColor;
            // Grid visibility is applied to every axis in the collection, while label colors are
            // set only on the left and bottom axes.
            for (int ax = 0; ax < this.tChartPrimitive.Axes.Count; ax++)
                this.tChartPrimitive.Axes[ax].Grid.Visible = showGrid;

            this.tChartStimulus.Panel.Color = chartColor;
            this.tChartStimulus.Axes.Left.Labels.Font.Color = labelColor;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Color = labelColor;
            for (int ax = 0; ax < this.tChartStimulus.Axes.Count; ax++)
                this.tChartStimulus.Axes[ax].Grid.Visible = showGrid;
        }

        internal void SetLabels(string inputTrigger, string outputTrigger, string feedback)
        {
            this.inputTriggerLabel = inputTrigger;
            this.outputTriggerLabel = outputTrigger;
            // The feedback text is only stored here and is not put on any toolbar label.
            this.feedbackLabel = feedback;

            this.toolStripLabelStartTriggerPort.Text = inputTrigger;
            this.toolStripLabelMarkerPort.Text = outputTrigger;
        }

        private void toolStripComboBoxTriggerPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.initializing)
                return;

            // One combo box serves two modes: in DigitalInput mode its selection becomes
            // TriggerPortID, in Feedback mode FeedbackPortID, and in any other mode it is ignored.
            // The cast requires the items to be boxed ints.
            if (settings.StartMode == SettingsStimulator.enStartMode.DigitalInput)
                settings.TriggerPortID = (int)this.toolStripComboBoxTriggerPort.SelectedItem;
            else if (settings.StartMode == SettingsStimulator.enStartMode.Feedback)
                settings.FeedbackPortID = (int)this.toolStripComboBoxTriggerPort.SelectedItem;
        }

        internal void SetMarkerPortVisibility(bool visible)
        {
            this.toolStripLabelMarkerPort.Visible = visible;
            this.toolStripComboBoxMarkerPort.Visible = visible;
        }

        private void toolStripDropDownButtonRetriggerAction_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (this.initializing)
                return;

            // The clicked item's ToString() text must match an enRetriggerAction member name
            // exactly, or Enum.Parse throws; only the retrigger drop-down's items land here, and
            // UpdateToolStrip names each after an enRetriggerAction member.
            settings.RetriggerAction = (SettingsStimulator.enRetriggerAction)Enum.Parse(typeof(SettingsStimulator.enRetriggerAction), e.ClickedItem.ToString());
            UpdateToolStrip();
        }


        public void SetListModeActive(bool enabled)
        {
            this.toolStripButtonLoop.Enabled = !enabled; // no looping possible in list mode
            this.listModeActive = enabled;
            // Turning list mode off leaves Loop false rather than restoring its earlier value.
            if (enabled)
                settings.Loop = false;

            UpdateToolStrip();
        }

        /// <summary>
        /// In list mode the palette is shown only while the first stimulator is selected.
        /// </summary>
        internal void PalVisibleForListMode(bool visible)
        {
            this.flowLayoutPanelPalette.Visible = visible;
        }

        protected override void Dispose(bool disposing)
        {
            // components holds designer-created parts and is disposed only on an explicit dispose.
            if (disposing && this.components != null)
                this.components.Dispose();

            base.Dispose(disposing);
        }
    }
}
