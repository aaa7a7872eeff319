/*
 * Edits a constant-level primitive through an amplitude spinner and five duration spinners (hours,
 * minutes, seconds, milliseconds, microseconds) that write back to a PrimitiveConstant. The
 * constructor subscribes to the primitive's state events, sets amplitude bounds and loads
 * amplitude and length while the initializing flag keeps the value handlers from writing back.
 * Amplitude is shown at one thousandth of the primitive's value and stored back times 1000. A
 * duration edit is snapped to the tick, summed into microseconds, stored as Length and then spread
 * back over the fields by SetDuration. State events recompute the amplitude bounds when Range
 * changes and refresh the marker button image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    public partial class PrimitiveUIConstant : UserControl
    {
        #region Eigenschaften

        /// <summary>
        /// Raised by the save-as-default button with the edited primitive.
        /// </summary>
        public event SetDefaultEventHandler EvtSetDefault;

        #endregion


        #region Felder

        private enOutputMode outputMode;

        private enStimulatorProtocol stimulatorProtocol;

        /// <summary>
        /// Lowest microsecond count the duration may fall to: one tick, or two ticks under the Ramp
        /// protocol.
        /// </summary>
        private long minDuration;

        /// <summary>
        /// Cleared by SetDuration while it writes the five fields, so the ValueChanged events those
        /// writes raise don't recompute and store the length halfway through.
        /// </summary>
        private bool update = true;

        private PrimitiveConstant primitive;

        /// <summary>
        /// Set only during the constructor; both ValueChanged handlers return at once while it is
        /// true, so loading values doesn't write back to the primitive.
        /// </summary>
        private bool initializing;

        /// <summary>
        /// Range last used for the amplitude bounds; OnPrimitiveState compares against it so bounds
        /// are recomputed only when Range changes.
        /// </summary>
        private int oldRange;

        #endregion


        #region Construction

        public PrimitiveUIConstant(PrimitiveConstant primitive, enOutputMode outputMode, enStimulatorProtocol stimulatorProtocol)
        {
            this.initializing = true;
            this.primitive = primitive;
            primitive.EvtState += OnPrimitiveState;

            this.InitializeComponent();
            this.minDuration = primitive.Tick;

            if (stimulatorProtocol == enStimulatorProtocol.Ramp)
            {
                this.minDuration = 2L * primitive.Tick;
            }

            this.UpdateMarkerImage();
            this.oldRange = primitive.Range;
            // Bounds must be set before the amplitude Value below, since NumericUpDown throws when
            // Value lies outside Minimum..Maximum.
            this.UpdateAmplitudeRange();
            this.outputMode = outputMode;

            if (outputMode == enOutputMode.Current)
            {
                // The cast truncates: an Amplitude of 2500 shows as 2.
                this.numericUpDownAmplitude.Value = (int)(primitive.Amplitude * 0.001);
                this.labelAmplitude.Text = "Amplitude [µA]";
            }
            else if (outputMode == enOutputMode.Voltage)
            {
                this.numericUpDownAmplitude.Value = (int)(primitive.Amplitude * 0.001);
                this.labelAmplitude.Text = "Amplitude [mV]";
            }

            this.stimulatorProtocol = stimulatorProtocol;
            // Makes the arrows step the microsecond field by one tick.
            numericUpDownMicroSeconds.Increment = primitive.Tick;
            primitive.AdjustMarkerSignalDuration();
            // Runs while initializing is still true, so the duration handler does nothing for
            // these writes.
            this.SetDuration(primitive.Length);
            this.initializing = false;
        }

        public void SetColorScheme(Color panelBackColor, Color toolbarBackColor)
        {
            this.BackColor = panelBackColor;
            this.toolStrip.BackColor = toolbarBackColor;
        }

        private void OnPrimitiveState(PrimitiveBaseCore.StateEventArgs e)
        {
            PrimitiveBase primitiveBase = e.Primitive as PrimitiveBase;
            int? primitiveRange = (primitiveBase != null) ? new int?(primitiveBase.Range) : null;
            int? appliedRange = new int?(this.oldRange);

            // True when the reporting primitive's Range differs from the one last applied.
            if (!(primitiveRange.GetValueOrDefault() == appliedRange.GetValueOrDefault() & primitiveRange.HasValue == appliedRange.HasValue))
            {
                this.oldRange = (((PrimitiveBase)e.Primitive).Range);
                this.UpdateAmplitudeRange();
            }

            this.UpdateMarkerImage();
        }

        private void UpdateAmplitudeRange()
        {
            if (this.outputMode == enOutputMode.Current)
            {
                // Bounds are symmetric about zero at Range/1000; a Range of 5000 gives -5 to 5.
                this.numericUpDownAmplitude.Maximum = (int)(this.primitive.Range * 0.001);
                this.numericUpDownAmplitude.Minimum = -this.numericUpDownAmplitude.Maximum;
                return;
            }

            if (this.outputMode != enOutputMode.Voltage)
            {
                return;
            }

            this.numericUpDownAmplitude.Maximum = (int)(this.primitive.Range * 0.001);
            this.numericUpDownAmplitude.Minimum = -this.numericUpDownAmplitude.Maximum;
        }

        private void numericUpDownAmplitude_ValueChanged(object sender, EventArgs e)
        {
            if (this.initializing)
            {
                return;
            }

            if (this.outputMode == enOutputMode.Voltage)
            {
                // Scales back to the stored unit: 3 becomes 3000.
                this.primitive.Amplitude = (int)(this.numericUpDownAmplitude.Value * 1000M);
                return;
            }

            if (this.outputMode != enOutputMode.Current)
            {
                return;
            }

            this.primitive.Amplitude = (int)(this.numericUpDownAmplitude.Value * 1000M);
        }

        #endregion

        private void SetDuration(long duration)
        {
            this.update = false;
            // Splits a microsecond count: 3,723,004,500 gives 500 µs, 4 ms, 3 s, 2 min and 1 h.
            this.numericUpDownMicroSeconds.Value = duration % 1000L;
            duration /= 1000L;
            this.numericUpDownMilliSeconds.Value = duration % 1000L;
            duration /= 1000L;
            this.numericUpDownSeconds.Value = duration % 60L;
            duration /= 60L;
            this.numericUpDownMinutes.Value = duration % 60L;
            duration /= 60L;
            this.numericUpDownHours.Value = duration;
            this.update = true;
        }

        private void numericUpDownDuration_ValueChanged(object sender, EventArgs e)
        {
            if (this.initializing)
            {
                return;
            }

            var microSecondsOnTick = this.RoundToTick(this.numericUpDownMicroSeconds.Value, this.numericUpDownMicroSeconds.Minimum, this.numericUpDownMicroSeconds.Maximum);

            // When snapping changed the field, assigning it raises ValueChanged again with the
            // snapped value, and that call does the rest, so this one stops.
            if ((long)this.numericUpDownMicroSeconds.Value != microSecondsOnTick)
            {
                this.numericUpDownMicroSeconds.Value = microSecondsOnTick;
                return;
            }

            if (!this.update)
            {
                return;
            }

            // Sums the fields into microseconds.
            var duration = (long)this.numericUpDownMicroSeconds.Value;
            duration += 1000L * (long)this.numericUpDownMilliSeconds.Value;
            duration += 1000000L * (long)this.numericUpDownSeconds.Value;
            duration += 60000000L * (long)this.numericUpDownMinutes.Value;
            duration += 3600000000L * (long)this.numericUpDownHours.Value;

            // Raising Minimum above the current Value moves Value up to it, which raises
            // ValueChanged again and stores the corrected length, so this call returns.
            if (duration < this.minDuration && (long)this.numericUpDownMicroSeconds.Minimum != this.minDuration)
            {
                this.numericUpDownMicroSeconds.Minimum = this.minDuration;
                return;
            }

            // Below 1 ms the microsecond floor is minDuration; from 1 ms upward the floor drops to
            // 0 so a length such as 1 ms 0 µs can be entered.
            if (duration < 1000L && (long)this.numericUpDownMicroSeconds.Minimum != this.minDuration)
            {
                this.numericUpDownMicroSeconds.Minimum = this.minDuration;
            }
            else if (duration >= 1000L && (long)this.numericUpDownMicroSeconds.Minimum != 0L)
            {
                this.numericUpDownMicroSeconds.Minimum = 0M;
            }

            this.primitive.Length = duration;
            // Refill the fields from the primitive's stored Length rather than from duration, so the
            // display shows what the primitive holds.
            this.SetDuration(this.primitive.Length);
            // Called with the new Length already stored, as the constructor does after loading.
            this.primitive.AdjustMarkerSignalDuration();
        }

        private long RoundToTick(decimal value, decimal min, decimal max)
        {
            // Rounds to the nearest multiple of Tick, halves away from zero, then clamps: with
            // Tick 20, 50 gives 60; with Tick 30, 1000 gives 990.
            var rounded = (long)(Math.Round(value / (decimal)this.primitive.Tick, MidpointRounding.AwayFromZero) * (decimal)this.primitive.Tick);
            if (rounded > max)
            {
                rounded = (long)max;
            }

            if (rounded < min)
            {
                rounded = (long)min;
            }

            return rounded;
        }

        private void toolStripButtonSaveAsDefault_Click(object sender, EventArgs e)
        {
            // Does nothing when no handler is subscribed.
            EvtSetDefault?.Invoke(this.primitive);
        }

        private void toolStripButtonMarker_Click(object sender, EventArgs e)
        {
            this.primitive.ShowDlgSyncSignalDefinition();
        }

        private void UpdateMarkerImage()
        {
            // Called at construction and on each state event, so the image follows MarkerSignal.
            if (this.primitive.MarkerSignal)
            {
                this.toolStripButtonMarker.Image = Properties.Resources.marker_check;
                return;
            }

            this.toolStripButtonMarker.Image = Properties.Resources.marker_strikethrough;
        }

        internal void ApplyValues()
        {
            var numericUpDownAmplitudeValue = this.numericUpDownAmplitude.Value;
            var numericUpDownHoursValue = this.numericUpDownHours.Value;
            var numericUpDownMicroSecondsValue = this.numericUpDownMicroSeconds.Value;
            var numericUpDownMilliSecondsValue = this.numericUpDownMilliSeconds.Value;
            var numericUpDownMinutesValue = this.numericUpDownMinutes.Value;
            var numericUpDownSecondsValue = this.numericUpDownSeconds.Value;
        }

        public delegate void SetDefaultEventHandler(PrimitiveBaseCore p);
    }
}
