using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Editor of a loop marker: sets how often the primitives between the loop start and end are
    /// repeated.
    /// </summary>
    public class PrimitiveUILoop : UserControl
    {
        public delegate void SetDefaultEventHandler(PrimitiveBaseCore p);

        /// <summary>
        /// Raised with the edited marker when the save-as-default button is clicked.
        /// </summary>
        public event SetDefaultEventHandler EvtSetDefault;

        private readonly PrimitiveLoopMarker primitive;
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly NumericUpDown numericUpDownCycles = new NumericUpDown { Minimum = 1, Maximum = 10000 };
        private readonly bool initializing;

        public PrimitiveUILoop(PrimitiveLoopMarker primitive)
        {
            initializing = true;
            this.primitive = primitive;

            toolStrip.Items.Add(new ToolStripButton("Save as default", null, (s, e) => EvtSetDefault?.Invoke(this.primitive)));

            numericUpDownCycles.Value = Math.Max(1, primitive.Cycles);
            numericUpDownCycles.ValueChanged += (s, e) => { if (!initializing) this.primitive.Cycles = (int)numericUpDownCycles.Value; };

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(4) };
            table.Controls.Add(new Label { Text = "Loop Cycles", AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(numericUpDownCycles);
            Controls.Add(table);
            Controls.Add(toolStrip);
            Size = new Size(300, 80);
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
            _ = numericUpDownCycles.Value;
        }
    }
}
