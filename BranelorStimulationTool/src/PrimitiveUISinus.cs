/*
 * Edits a sine stimulation primitive through numeric controls: amplitude, shift, phase, period,
 * cycle count, ISI, and the per-cycle changes of amplitude and period. The constructor copies the
 * primitive's values into the controls while the initializing flag is set. After that, each
 * control's ValueChanged handler scales or snaps the entered value and writes it back to the
 * primitive. Period, cycle count and per-cycle period change limit one another, so every handler
 * that changes one of them calls SetDeltaPeriodRanges to recompute the limits. State events from
 * the primitive refresh the amplitude limits and the marker button image.
 */
namespace Branelor.StimulationTool
{
    using Branelor.StimulationTool.Properties;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The Class PrimitiveUISinus.
    /// </summary>
    public partial class PrimitiveUISinus : UserControl
    {
        #region Fields
        /// <summary>
        /// Selects the current or voltage labels; any other value leaves amplitude, shift and their
        /// per-cycle change unset in the constructor and ignored by the handlers.
        /// </summary>
        private enOutputMode outputMode;
        /// <summary>
        /// Read only in the constructor, where Ramp doubles the minimum period.
        /// </summary>
        private enStimulatorProtocol stimulatorProtocol;
        /// <summary>
        /// Upper limit for the cycle count when the per-cycle period change is zero or positive; it
        /// matches the designer's Maximum.
        /// </summary>
        private const int maxCycles = 10000;
        /// <summary>
        /// Set once in the constructor to 2 ticks, or 4 ticks for Ramp; e.g. Tick 20 gives 40 or
        /// 80.
        /// </summary>
        private long minPeriodDuration; // minimum period value in microseconds
        /// <summary>
        /// While true, every handler that writes to the primitive does nothing, so filling the
        /// controls, and any clamping that causes, stores nothing back.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// The last Range seen, so the amplitude limits are recomputed only when Range really
        /// changes.
        /// </summary>
        private int oldRange;

        private PrimitiveSinus primitive;
        #endregion


        #region Public Events
        /// <summary>
        /// Occurs when [evt set default].
        /// </summary>
        public event SetDefaultEventHandler EvtSetDefault;
        #endregion


        #region Public Delegates
        /// <summary>
        /// Delegate SetDefaultEventHandler
        /// </summary>
        /// <param name="p">The p.</param>
        public delegate void SetDefaultEventHandler(PrimitiveBaseCore p);
        #endregion


        #region SetColorScheme
        /// <summary>
        /// Sets the color scheme.
        /// </summary>
        /// <param name="panelBackColor">Color of the panel back.</param>
        /// <param name="toolbarBackColor">Color of the toolbar back.</param>
        public void SetColorScheme(Color panelBackColor, Color toolbarBackColor)
        {
            BackColor = panelBackColor;
            toolStrip.BackColor = toolbarBackColor;
        }
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PrimitiveUISinus"/> class.
        /// </summary>
        /// <param name="primitive">The primitive.</param>
        /// <param name="outputMode">The output mode.</param>
        /// <param name="stimulatorProtocol">The stimulator protocol.</param>
        public PrimitiveUISinus(PrimitiveSinus primitive, enOutputMode outputMode, enStimulatorProtocol stimulatorProtocol)
        {
            initializing = true;

            this.primitive = primitive;
            // Later state events from the primitive refresh the amplitude limits and the marker
            // image through OnPrimitiveStateChanged.
            primitive.EvtState += OnPrimitiveStateChanged;
            this.outputMode = outputMode;
            this.stimulatorProtocol = stimulatorProtocol;

            InitializeComponent();

            // store minimum period
            minPeriodDuration = 2 * this.primitive.Tick;
            if (stimulatorProtocol == enStimulatorProtocol.Ramp)
            {
                minPeriodDuration = 4 * this.primitive.Tick;
            }

            // A single cycle has no interval or per-cycle change to edit, so the ISI field and the
            // advanced-settings button are disabled and the panel is hidden; OnCyclesChanged
            // applies the same rule.
            if (primitive.Cycles > 1)
            {
                numericUpDownISI.Enabled = true;
                buttonOpenCloseCyclesUI.Enabled = true;
            }
            else
            {
                numericUpDownISI.Enabled = false;
                panelCyclesUI.Visible = false;
                buttonOpenCloseCyclesUI.Enabled = false;
            }
            
            this.oldRange = primitive.Range;
            // Control ranges are set before values are assigned, because NumericUpDown rejects a
            // value outside Minimum and Maximum. The period ranges follow the values below.
            SetAmplitudeRanges();

            // amplitude and delta amplitude
            if (outputMode == enOutputMode.Current)
            {
                // Stored values are 1000 times the shown ones, and the int cast truncates, so e.g.
                // 2500 shows as 2.
                numericUpDownAmplitude.Value = (int)(primitive.Amplitude * 0.001);
                labelAmplitude.Text = "PP Amp [µA]";
                labelAmplitudeCycleMod.Text = "PP Amp [µA]";
                // Shift is converted as decimal, not int, so a fraction survives, e.g. 1500 gives
                // 1.5 for the one-decimal control.
                numericUpDownShift.Value = (decimal)(primitive.Shift * 0.001);
                // The per-cycle amplitude change may be negative; truncation goes toward zero,
                // e.g. -2500 gives -2.
                numericUpDownDeltaAmplitude.Value = (int)(primitive.DeltaAmplitude * 0.001);
            }
            else if (outputMode == enOutputMode.Voltage)
            {
                numericUpDownAmplitude.Value = (int)(primitive.Amplitude * 0.001);
                labelAmplitude.Text = "PP Amp [mV]";
                labelAmplitudeCycleMod.Text = "PP Amp [mV]";
                numericUpDownShift.Value = (decimal)(primitive.Shift * 0.001);
                numericUpDownDeltaAmplitude.Value = (int)(primitive.DeltaAmplitude * 0.001);
            }

            // Under the positive-range restriction, shift and phase cannot be edited; other
            // restriction values leave both controls as the designer set them.
            if (primitive.OutputRestriction == enOutputRestriciton.None)
            {
                numericUpDownShift.Enabled = true;
                numericUpDownPhase.Enabled = true;
            }
            else if (primitive.OutputRestriction == enOutputRestriciton.PositiveRange)
            {
                numericUpDownShift.Enabled = false;
                numericUpDownPhase.Enabled = false;
            }

            SetMarkerSignalButton();

            // periode
            numericUpDownPeriode.Value = primitive.Periode;
            // The arrows step the period by one Tick, so it stays on the grid that
            // TranslatePeriodValue snaps to.
            numericUpDownPeriode.Increment = primitive.Tick;
            numericUpDownPhase.Value = primitive.Phase;

            numericUpDownCycles.Value = primitive.Cycles;

            numericUpDownISI.Value = (decimal)(primitive.ISI * 0.001);
            // The ISI step is one Tick in milliseconds, truncated and at least 1; e.g. Tick 20
            // gives 0 and so 1, Tick 5000 gives 5.
            decimal incr = (int)(primitive.Tick * 0.001);
            if (incr < 1) incr = 1;
            numericUpDownISI.Increment = incr;

            numericUpDownDeltaPeriode.Value = primitive.DeltaPeriode;
            numericUpDownDeltaPeriode.Increment = primitive.Tick;
            // The period ranges are set after the values here, so a stored period, cycle count or
            // per-cycle change outside them is moved into them by the control. The write-back is
            // not stored, because the initializing flag is still set.
            SetDeltaPeriodRanges();

            primitive.AdjustMarkerSignalDuration(); // prevent a period duration that is smaller than the marker pulse
            // From here on, control changes are written to the primitive.
            initializing = false;
        }

        /// <summary>
        /// Called when [primitive state changed].
        /// </summary>
        /// <param name="e">The <see cref="PrimitiveBaseCore.StateEventArgs"/> instance containing the event data.</param>
        private void OnPrimitiveStateChanged(PrimitiveBaseCore.StateEventArgs e)
        {
            // only if range changes, reset ranges in UI
            if ((e.Primitive as PrimitiveBase)?.Range != oldRange)
            {
                oldRange = ((PrimitiveBase)e.Primitive).Range;
                SetAmplitudeRanges();
            }

            // The marker image is refreshed on every state event, whether or not Range changed.
            SetMarkerSignalButton();
        }

        private void SetAmplitudeRanges()
        {
            // set amplitude range
            if (outputMode == enOutputMode.Current)
            {
                // The peak-to-peak maximum is twice the range in shown units, e.g. Range 2000
                // gives 2 × 2 = 4. A Maximum below the current value makes the control clamp it,
                // which raises ValueChanged and stores the clamped amplitude once initializing is
                // false.
                numericUpDownAmplitude.Maximum = 2 * (int)(primitive.Range * 0.001);
                numericUpDownAmplitude.Minimum = 0;
            }
            else if (outputMode == enOutputMode.Voltage)
            {
                numericUpDownAmplitude.Maximum = 2 * (int)(primitive.Range * 0.001);
                numericUpDownAmplitude.Minimum = 0;
            }
        }
        #endregion


        #region Eventhandler
        private void OnPropertyChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                if (outputMode == enOutputMode.Voltage)
                {
                    // Converts shown units back to stored units, e.g. 3 becomes 3000.
                    primitive.Amplitude = (int)(numericUpDownAmplitude.Value * 1000);
                }
                else if (outputMode == enOutputMode.Current)
                {
                    primitive.Amplitude = (int)(numericUpDownAmplitude.Value * 1000);
                }
            }
        }

        private long TranslatePeriodValue(decimal unitSecond, decimal min, decimal max)
        {
            // Rounds to the nearest multiple of Tick, with halves away from zero, then clamps;
            // e.g. with Tick 20, 50 gives 2.5, rounded to 3, so 60, and -50 gives -60. Clamping
            // comes last, so a bound that is not a Tick multiple is returned unchanged.
            long period = (long)(Math.Round(unitSecond / primitive.Tick, MidpointRounding.AwayFromZero) * primitive.Tick);
            if (period > max)
            {
                period = (long)max;
            }
            else if (period < min)
            {
                period = (long)min;
            }

            return period;
        }

        private void OnPeriodChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                // An off-grid or out-of-range period is written back snapped and the method
                // returns; that assignment raises ValueChanged again, and the second pass finds
                // the value already snapped and stores it. E.g. Tick 20, typed 50: the first pass
                // sets 60, the second stores 60.
                long period = TranslatePeriodValue(numericUpDownPeriode.Value, numericUpDownPeriode.Minimum, numericUpDownPeriode.Maximum);
                if (period != (long)numericUpDownPeriode.Value)
                {
                    numericUpDownPeriode.Value = period;
                    return;
                }
                else
                {
                    primitive.Periode = (long)numericUpDownPeriode.Value;
                }

                // A new period changes the lowest allowed per-cycle period change and the highest
                // cycle count.
                SetDeltaPeriodRanges();

                primitive.AdjustMarkerSignalDuration(); // prevent a period duration that is smaller than the marker pulse
            }
        }

        private void OnCyclesChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                primitive.Cycles = (int)numericUpDownCycles.Value;

                if (primitive.Cycles > 1)
                {
                    numericUpDownISI.Enabled = true;
                    buttonOpenCloseCyclesUI.Enabled = true;
                }
                else
                {
                    numericUpDownISI.Enabled = false;
                    // The panel is hidden only here and in the constructor; going above one cycle
                    // only enables the button, so the panel stays closed until it is clicked.
                    panelCyclesUI.Visible = false;
                    buttonOpenCloseCyclesUI.Enabled = false;
                }

                // The cycle count enters both the period minimum and the per-cycle period minimum.
                SetDeltaPeriodRanges();

                primitive.AdjustMarkerSignalDuration(); // prevent a period duration that is smaller than the marker pulse
            }
        }

        private void OnOpenCloseCyclesUI(object sender, EventArgs e)
        {
            panelCyclesUI.Visible = !panelCyclesUI.Visible;
        }

        private void OnISIChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                // The cast to long comes before the multiply, so only whole milliseconds reach the
                // primitive, e.g. 5 becomes 5000.
                primitive.ISI = (long)numericUpDownISI.Value * 1000;
            }
        }

        private void OnDeltaAmplitudeChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                if (outputMode == enOutputMode.Voltage)
                {
                    // Uses the same 1000 scaling as the amplitude; the control allows negative
                    // values.
                    primitive.DeltaAmplitude = (int)(numericUpDownDeltaAmplitude.Value * 1000);
                }
                else if (outputMode == enOutputMode.Current)
                {
                    primitive.DeltaAmplitude = (int)(numericUpDownDeltaAmplitude.Value * 1000);
                }
            }
        }

        private void OnDeltaPeriodeChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                // Uses the same snap-and-re-enter pattern as OnPeriodChanged; rounding is
                // symmetric, so e.g. with Tick 20, -50 becomes -60.
                long period = TranslatePeriodValue(numericUpDownDeltaPeriode.Value, numericUpDownDeltaPeriode.Minimum, numericUpDownDeltaPeriode.Maximum);
                if (period != (long)numericUpDownDeltaPeriode.Value)
                {
                    numericUpDownDeltaPeriode.Value = period;
                    return;
                }
                else
                {
                    primitive.DeltaPeriode = (long)numericUpDownDeltaPeriode.Value;
                }

                // The per-cycle change decides the period minimum and the cycle maximum, so the
                // limits follow it.
                SetDeltaPeriodRanges();

                primitive.AdjustMarkerSignalDuration(); // prevent a period duration that is smaller than the MarkerSignal
            }
        }

        private void OnSaveAsDefault(object sender, EventArgs e)
        {
            // Hands the edited primitive to the EvtSetDefault subscribers; with no subscribers,
            // nothing happens.
            EvtSetDefault?.Invoke(this.primitive);
        }

        private void OnSetMarkerSignal(object sender, EventArgs e)
        {
            // The marker image is not updated here; only the constructor and
            // OnPrimitiveStateChanged call SetMarkerSignalButton.
            primitive.ShowDlgSyncSignalDefinition();
        }

        private void SetMarkerSignalButton()
        {
            if (primitive.MarkerSignal == false)
            {
                toolStripButtonMarker.Image = Resources.marker_strikethrough;
            }
            else
            {                
                toolStripButtonMarker.Image = Resources.marker_check;
            }
        }

        private void OnPhaseChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                // Phase is stored in whole degrees; the control steps by 90 up to 360.
                primitive.Phase = (int)numericUpDownPhase.Value;
            }
        }

        private void OnShiftChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                if (outputMode == enOutputMode.Voltage)
                {
                    // Scales by 1000 and truncates, e.g. 1.5 becomes 1500.
                    primitive.Shift = (int)(numericUpDownShift.Value * 1000);
                }
                else if (outputMode == enOutputMode.Current)
                {
                    primitive.Shift = (int)(numericUpDownShift.Value * 1000);
                }
            }
        }
        #endregion

        /// <summary>
        /// A Minimum or Maximum that excludes a control's current value makes the control move that
        /// value and raise its handler, which can call this method again.
        /// </summary>
        private void SetDeltaPeriodRanges()
        {
            // When the period shrinks, the first period must be able to lose Cycles ×
            // |DeltaPeriode| and still reach minPeriodDuration; e.g. Cycles 5, DeltaPeriode -100
            // and minimum 40 give a minimum of 540.
            if (primitive.DeltaPeriode < 0)
            {
                numericUpDownPeriode.Minimum = -1 * primitive.Cycles * primitive.DeltaPeriode + minPeriodDuration;
            }
            else
            {
                numericUpDownPeriode.Minimum = minPeriodDuration;
            }

            if (primitive.DeltaPeriode >= 0)
            {
                numericUpDownCycles.Maximum = maxCycles;
            }
            else
            {
                // When the period shrinks, cycles are limited by how many steps fit between the
                // period and the minimum; e.g. Periode 1040, minimum 40 and DeltaPeriode -100 give
                // 10. A zero change takes the other branch, so this never divides by zero.
                numericUpDownCycles.Maximum = (decimal)Math.Abs((primitive.Periode - minPeriodDuration) / primitive.DeltaPeriode);
            }

            /* get delta value */
            long dDeltaPeriod = -1 * (primitive.Periode - minPeriodDuration);
            // The most negative per-cycle change spreads the whole reserve above the minimum over
            // the cycles, or spends it all on a single cycle; e.g. Periode 1040, minimum 40 and
            // Cycles 5 give -200.
            if (primitive.Cycles > 1)
            {
                dDeltaPeriod = -1 * (primitive.Periode - minPeriodDuration) / primitive.Cycles;
            }
            // Integer division truncates toward zero, so snapping to Tick shrinks the magnitude
            // and stays within the reserve; e.g. -210 with Tick 20 gives -200.
            dDeltaPeriod = dDeltaPeriod / primitive.Tick * primitive.Tick;
            // A non-negative result, which happens when the period is already at or below the
            // minimum, would forbid negative deltas. It is capped at 0 so zero always stays
            // allowed.
            numericUpDownDeltaPeriode.Minimum = Math.Min(dDeltaPeriod, 0);
        }

        /// <summary>
        /// Reading Value commits text the user typed but has not confirmed.
        /// </summary>
        internal void ApplyValues()
        {
            // Each committed value raises the control's ValueChanged handler and so reaches the
            // primitive, provided initializing is false.
            _ = numericUpDownAmplitude.Value;
            _ = numericUpDownCycles.Value;
            _ = numericUpDownDeltaAmplitude.Value;
            _ = numericUpDownDeltaPeriode.Value;
            _ = numericUpDownISI.Value;
            _ = numericUpDownPeriode.Value;
            _ = numericUpDownPhase.Value;
            _ = numericUpDownShift.Value;
            return;
        }
    }
}
