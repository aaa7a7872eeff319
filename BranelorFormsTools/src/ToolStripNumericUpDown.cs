/*
 * Hosts a NumericUpDown in a ToolStrip item. Its formatting and range properties pass straight
 * through to the inner control, and its value changes are raised again as this item's own
 * ValueChanged event. The ToolStripControlHost base calls the subscribe and unsubscribe overrides
 * when the hosted control is attached or removed, which keeps the inner handler wired to the
 * current control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Branelor.FormsTools
{
    /// <summary>
    /// A NumericUpDown hosted on a ToolStrip.
    /// </summary>
    [DesignerCategory("code"), ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripNumericUpDown : ToolStripControlHost
    {
        /// <summary>
        /// The control is made by a static method because it must exist before the base constructor
        /// runs, which takes it.
        /// </summary>
        public ToolStripNumericUpDown() : base(CreateControlInstance()) { }

        public NumericUpDown NumericUpDownControl
        {
            get
            {
                // The base holds the hosted control as Control; the cast returns the NumericUpDown
                // that the constructor installed.
                return Control as NumericUpDown;
            }
        }

        public int DecimalPlaces
        {
            get { return NumericUpDownControl.DecimalPlaces; }
            set { NumericUpDownControl.DecimalPlaces = value; }
        }

        public decimal Increment
        {
            get { return NumericUpDownControl.Increment; }
            set { NumericUpDownControl.Increment = value; }
        }

        public decimal Minimum
        {
            get { return NumericUpDownControl.Minimum; }
            set { NumericUpDownControl.Minimum = value; }
        }

        public decimal Maximum
        {
            get { return NumericUpDownControl.Maximum; }
            set { NumericUpDownControl.Maximum = value; }
        }

        /// <summary>
        /// NumericUpDown throws ArgumentOutOfRangeException for a value outside Minimum to Maximum,
        /// so set the range before the value.
        /// </summary>
        public decimal Value
        {
            get { return NumericUpDownControl.Value; }
            set { NumericUpDownControl.Value = value; }
        }

        static Control CreateControlInstance()
        {
            return new NumericUpDown();
        }

        protected override void OnSubscribeControlEvents(Control c)
        {
            base.OnSubscribeControlEvents(c);
            ((NumericUpDown)c).ValueChanged += OnValueChanged;
        }

        protected override void OnUnsubscribeControlEvents(Control c)
        {
            base.OnUnsubscribeControlEvents(c);
            ((NumericUpDown)c).ValueChanged -= OnValueChanged;
        }

        public event EventHandler ValueChanged;

        private void OnValueChanged(object sender, EventArgs e)
        {
            // Handlers receive this item as sender, not the inner NumericUpDown.
            ValueChanged?.Invoke(this, e);
        }
    }
}
