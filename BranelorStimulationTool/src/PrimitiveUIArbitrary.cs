/*
 * Builds an editor panel bound to one PrimitiveArbitrary. A tool strip with import, marker and
 * save-as-default buttons sits above a two-column grid of four numeric fields. Each field is
 * loaded from the primitive once, and each later change is written straight back to it, so the
 * primitive holds all the edited state. ApplyValues lets the owner commit half-typed text before
 * the primitive is used, and EvtSetDefault hands the primitive out to be stored as a type default.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Editor of an arbitrary primitive: imports its waveform from a "time,value" text file and
    /// sets the amplitude change in percent, the cycles, the pause between cycles and the amplitude
    /// change per cycle.
    /// </summary>
    public class PrimitiveUIArbitrary : UserControl
    {
        public delegate void SetDefaultEventHandler(PrimitiveBaseCore p);

        /// <summary>
        /// Raised with the edited primitive when the save-as-default button is clicked.
        /// </summary>
        public event SetDefaultEventHandler EvtSetDefault;

        /// <summary>
        /// The primitive is edited in place: every value handler and the import button write
        /// directly to this object.
        /// </summary>
        private readonly PrimitiveArbitrary primitive;
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripButton toolStripButtonMarker = new ToolStripButton { ToolTipText = "Marker signal" };
        private readonly NumericUpDown numericUpDownAmplitude = new NumericUpDown { Minimum = -100, Maximum = 1000 };
        private readonly NumericUpDown numericUpDownCycles = new NumericUpDown { Minimum = 1, Maximum = 10000 };
        private readonly NumericUpDown numericUpDownISI = new NumericUpDown { Maximum = 100000 };
        private readonly NumericUpDown numericUpDownDeltaAmplitude = new NumericUpDown { Minimum = -100, Maximum = 1000 };
        /// <summary>
        /// Set while the constructor runs so that the value handlers skip their writes back to the
        /// primitive; false afterwards.
        /// </summary>
        private readonly bool initializing;

        public PrimitiveUIArbitrary(PrimitiveArbitrary primitive, enOutputMode outputMode, enStimulatorProtocol stimulatorProtocol)
        {
            initializing = true;
            this.primitive = primitive;
            // Keeps the marker button's image in step with MarkerSignal whenever the primitive
            // reports a state change.
            primitive.EvtState += e => UpdateMarkerImage();

            toolStrip.Items.Add(new ToolStripButton("Import...", null, OnImport) { ToolTipText = "Import waveform (time,value per line)" });
            toolStrip.Items.Add(toolStripButtonMarker);
            toolStrip.Items.Add(new ToolStripButton("Save as default", null, (s, e) => EvtSetDefault?.Invoke(this.primitive)));
            // The click only opens the primitive's dialog; the image is refreshed through
            // EvtState, not here.
            toolStripButtonMarker.Click += (s, e) => this.primitive.ShowDlgSyncSignalDefinition();
            UpdateMarkerImage();

            // Assigning a value outside -100..1000 makes NumericUpDown throw, so the primitive's
            // amplitude must already lie in that range.
            numericUpDownAmplitude.Value = primitive.Amplitude;
            // Cycles below 1, such as 0, are shown as 1 to stay within Minimum; the primitive
            // keeps its own value until the user edits the field.
            numericUpDownCycles.Value = Math.Max(1, primitive.Cycles);
            // The pause is shown in ms and stored in µs.
            numericUpDownISI.Value = primitive.ISI / 1000;
            numericUpDownDeltaAmplitude.Value = primitive.DeltaAmplitude;
            numericUpDownAmplitude.ValueChanged += (s, e) => { if (!initializing) this.primitive.Amplitude = (int)numericUpDownAmplitude.Value; };
            numericUpDownCycles.ValueChanged += (s, e) => { if (!initializing) this.primitive.Cycles = (int)numericUpDownCycles.Value; };
            // The ms shown is scaled back to µs, so typing 3 stores 3000.
            numericUpDownISI.ValueChanged += (s, e) => { if (!initializing) this.primitive.ISI = (long)numericUpDownISI.Value * 1000; };
            numericUpDownDeltaAmplitude.ValueChanged += (s, e) => { if (!initializing) this.primitive.DeltaAmplitude = (int)numericUpDownDeltaAmplitude.Value; };

            // With two columns, each AddRow call fills one row with its label on the left and its
            // field on the right.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(4) };
            AddRow(table, "Amplitude [%]", numericUpDownAmplitude);
            AddRow(table, "Cycles", numericUpDownCycles);
            AddRow(table, "ISI [ms]", numericUpDownISI);
            AddRow(table, "Delta Amplitude [%]", numericUpDownDeltaAmplitude);
            // The Fill table is added before the tool strip so that the strip claims its docked
            // edge first and the table takes only the remaining space.
            Controls.Add(table);
            Controls.Add(toolStrip);
            Size = new Size(300, 160);
            initializing = false;
        }

        public void SetColorScheme(Color panelBackColor, Color toolbarBackColor)
        {
            BackColor = panelBackColor;
            toolStrip.BackColor = toolbarBackColor;
        }

        /// <summary>
        /// Reading Value commits text the user typed but has not confirmed.
        /// </summary>
        internal void ApplyValues()
        {
            // A read that commits text raises ValueChanged, and the handlers above then write the
            // value to the primitive.
            _ = numericUpDownAmplitude.Value;
            _ = numericUpDownCycles.Value;
            _ = numericUpDownISI.Value;
            _ = numericUpDownDeltaAmplitude.Value;
        }

        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private void OnImport(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Waveform files (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*",
                Title = "Import Arbitrary Waveform"
            };

            // Cancelling leaves the current waveform untouched.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                primitive.ImportPrototype(openFileDialog.FileName);
            }
        }

        private void UpdateMarkerImage()
        {
            toolStripButtonMarker.Image = primitive.MarkerSignal
                ? Properties.Resources.marker_check
                : Properties.Resources.marker_strikethrough;
        }
    }
}
