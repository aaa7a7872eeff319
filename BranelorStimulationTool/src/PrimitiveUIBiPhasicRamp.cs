/*
 * A user control that edits a bi-phasic ramp primitive: amplitude, the ramp 1, pause and ramp 2
 * durations, cycle count, ISI and the per-cycle deltas of these values. The constructor copies the
 * primitive's values into the controls while the initializing flag keeps the change handlers
 * quiet. After that, each control's ValueChanged handler writes its value back to the primitive,
 * with durations snapped to multiples of the primitive's Tick. UpdateDuration then recomputes the
 * limits that tie durations, negative deltas and the cycle count together. The primitive's state
 * event reapplies amplitude limits when its Range changes and refreshes the marker icon.
 */
using System;

// ReSharper disable TooManyChainedReferences
// ReSharper disable ImplicitlyCapturedClosure
// ReSharper disable InlineOutVariableDeclaration
// ReSharper disable LocalizableElement
// ReSharper disable ComplexConditionExpression
// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable PossibleNullReferenceException
// ReSharper disable UnusedMember.Local
// ReSharper disable ComplexConditionExpression
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    public partial class PrimitiveUIBiPhasicRamp : UserControl
    {
        /// <summary>
        /// Chooses the amplitude labels; both modes scale the displayed amplitude by the same
        /// factor of 1000.
        /// </summary>
        enOutputMode outputMode;
        /// <summary>
        /// Same upper bound the designer gives the cycles control; it is restored when no delta is
        /// negative.
        /// </summary>
        const int maxCycles = 10000;

        /// <summary>
        /// Shortest allowed ramp in the primitive's duration units: two ticks, or one tick under
        /// the Ramp protocol.
        /// </summary>
        long minRampDuration;

        PrimitiveBiPhasicRamp primitive;
        /// <summary>
        /// True only while the constructor fills the controls, so handlers don't write half-loaded
        /// values back into the primitive.
        /// </summary>
        bool initializing;
        /// <summary>
        /// Last Range seen, so state events re-limit the amplitude control only when Range actually
        /// changes.
        /// </summary>
        int oldRange;

        /// <summary>
        /// Raised by the save button with this control's primitive as the argument.
        /// </summary>
        public delegate void SetDefaultEventHandler(PrimitiveBaseCore p);
        public event SetDefaultEventHandler EvtSetDefault;

        public PrimitiveUIBiPhasicRamp(PrimitiveBiPhasicRamp primitive, enOutputMode outputMode, enStimulatorProtocol stimulatorProtocol)
        {
            initializing = true;

            this.primitive = primitive;

            // Subscribed so later Range or marker changes on the primitive show up in this
            // control.
            primitive.EvtState += PrimitiveBase_EvtState;

            InitializeComponent();

            minRampDuration = 2 * primitive.Tick;
            if (stimulatorProtocol == enStimulatorProtocol.Ramp)
                minRampDuration = primitive.Tick;

            // A single cycle has no interval between cycles and no per-cycle changes, so the ISI
            // control and the advanced-settings toggle are disabled and the panel hidden.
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

            oldRange = primitive.Range;

            LimitAmplitudeUD();
            UpdateDuration();


            this.outputMode = outputMode;
            if (outputMode == enOutputMode.Current)
            {
                // The primitive stores amplitude 1000 times finer than shown; the int cast
                // truncates, so 1500 displays as 1.
                numericUpDownAmplitude.Value = (int) (primitive.Amplitude * 1E-3);
                labelAmplitude.Text = "Amplitude [µA]";
                labelAmplitudeCycleMod.Text = "Amplitude [µA]";
            }

            else if (outputMode == enOutputMode.Voltage)
            {
                numericUpDownAmplitude.Value = (int) (primitive.Amplitude * 1E-3);
                labelAmplitude.Text = "Amplitude [mV]";
                labelAmplitudeCycleMod.Text = "Amplitude [mV]";
            }

            UpdateMarkerToolTip();


            // Each duration steps by one tick so the spin buttons stay on tick multiples.
            numericUpDownDurationRamp1.Value = primitive.DurationRamp1;
            numericUpDownDurationRamp1.Increment = primitive.Tick;
            numericUpDownDurationRamp1.Minimum = minRampDuration;

            numericUpDownDurationPause.Value = primitive.DurationPause;
            numericUpDownDurationPause.Increment = primitive.Tick;

            numericUpDownDurationRamp2.Value = primitive.DurationRamp2;
            numericUpDownDurationRamp2.Increment = primitive.Tick;
            numericUpDownDurationRamp2.Minimum = minRampDuration;

            numericUpDownCycles.Value = primitive.Cycles;

            // ISI is shown in units 1000 times coarser than the primitive stores.
            numericUpDownISI.Value = (decimal) (primitive.ISI * 1E-3);

            // Tick scaled to ISI display units; ticks under 1000 would truncate to 0, so the step
            // is raised to 1.
            int incrementISI = (int)(primitive.Tick * 1E-3);
            if (incrementISI < 1)
                incrementISI = 1;

            numericUpDownISI.Increment = incrementISI;

            if (outputMode == enOutputMode.Voltage)
            {
                numericUpDownDeltaAmplitude.Value = (int) (primitive.DeltaAmplitude * 1E-3);
            }
            else if (outputMode == enOutputMode.Current)
            {
                numericUpDownDeltaAmplitude.Value = (int) (primitive.DeltaAmplitude * 1E-3);
            }

            numericUpDownDeltaDurationRamp1.Value = primitive.DeltaDurationRamp1;
            numericUpDownDeltaDurationRamp1.Increment = primitive.Tick;

            numericUpDownDeltaDurationPause.Value = primitive.DeltaDurationPause;
            numericUpDownDeltaDurationPause.Increment = primitive.Tick;

            numericUpDownDeltaDurationRamp2.Value = primitive.DeltaDurationRamp2;
            numericUpDownDeltaDurationRamp2.Increment = primitive.Tick;

            // Called after every duration and cycle value is loaded so the marker signal's
            // duration matches the full primitive.
            primitive.AdjustMarkerSignalDuration();

            initializing = false;
        }

        public void SetColorScheme(Color panelBackColor, Color toolbarBackColor)
        {
            this.BackColor = panelBackColor;
            toolStrip.BackColor = toolbarBackColor;
        }

        /// <summary>
        /// Handles the primitive's state event; the cast can fail, in which case only the marker
        /// icon is refreshed.
        /// </summary>
        void PrimitiveBase_EvtState(PrimitiveBaseCore.StateEventArgs e)
        {
            PrimitiveBase primitiveBase = e.Primitive as PrimitiveBase;

            if (primitiveBase != null)
            {
                if (primitiveBase.Range != oldRange)
                {
                    oldRange = primitiveBase.Range;

                    LimitAmplitudeUD();

                }
            }

            UpdateMarkerToolTip();

        }

        /// <summary>
        /// Sets the amplitude control to a symmetric range of plus and minus Range scaled down by
        /// 1000 and truncated, for example Range 2500000 gives -2500 to 2500. Output modes other
        /// than the two handled leave the limits unchanged.
        /// </summary>
        void LimitAmplitudeUD()
        {
            switch (outputMode)
            {

                case enOutputMode.Current:
                    numericUpDownAmplitude.Maximum = (int)(primitive.Range * 1E-3);
                    numericUpDownAmplitude.Minimum = -numericUpDownAmplitude.Maximum;
                    break;

                case enOutputMode.Voltage:
                    numericUpDownAmplitude.Maximum = (int)(primitive.Range * 1E-3);
                    numericUpDownAmplitude.Minimum = -numericUpDownAmplitude.Maximum;
                    break;
            }
        }


        void buttonOpenCloseCyclesUI_Click(object sender, EventArgs e)
        {
            panelCyclesUI.Visible = !panelCyclesUI.Visible;
        }

        /// <summary>
        /// Writes the displayed amplitude back multiplied by 1000, for example 2.5 becomes 2500;
        /// fractions beyond that truncate in the int cast.
        /// </summary>
        void numericUpDownAmplitude_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                if (outputMode == enOutputMode.Voltage)
                {
                    primitive.Amplitude = (int)(numericUpDownAmplitude.Value * 1000);
                }
                else if (outputMode == enOutputMode.Current)
                {
                    primitive.Amplitude = (int)(numericUpDownAmplitude.Value * 1000);
                }
            }
        }

        /// <summary>
        /// Snaps a duration to the nearest multiple of Tick, halves rounding away from zero, then
        /// clamps to the control's range. With Tick 20, 130 gives 6.5 which rounds to 7, so 140,
        /// while 125 gives 120. A clamped result need not be a tick multiple if the limit itself
        /// isn't.
        /// </summary>
        long ignore(decimal value, decimal minimum, decimal maximum)
        {
            //for convenient data entry, values that where not multiple of the tick are rounded to a multiple of the tick
            long duration = (long)(Math.Round(value / primitive.Tick, MidpointRounding.AwayFromZero) * primitive.Tick);

            if (duration > maximum)
                duration = (long)maximum;
            if (duration < minimum)
                duration = (long)minimum;
            return duration;
        }


        void numericUpDownDurationRamp1_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                long duration = ignore(numericUpDownDurationRamp1.Value, numericUpDownDurationRamp1.Minimum, numericUpDownDurationRamp1.Maximum);

                // If snapping changed the value, assigning it raises ValueChanged again with the
                // snapped value, and that second call stores it; returning here keeps the
                // unsnapped value out of the primitive.
                if (duration != (long)numericUpDownDurationRamp1.Value)
                {
                    numericUpDownDurationRamp1.Value = duration;
                    return;
                }

                primitive.DurationRamp1 = (long)numericUpDownDurationRamp1.Value;
                // Duration changes move the minimums and the cycle cap, so limits are recomputed
                // before the marker is adjusted.
                UpdateDuration();

                primitive.AdjustMarkerSignalDuration();
            }
        }

        void numericUpDownDurationPause_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                long duration = ignore(numericUpDownDurationPause.Value, numericUpDownDurationPause.Minimum, numericUpDownDurationPause.Maximum);

                if (duration != (long)numericUpDownDurationPause.Value)
                {
                    numericUpDownDurationPause.Value = duration;
                    return;
                }

                primitive.DurationPause = (long)numericUpDownDurationPause.Value;
                UpdateDuration();

                primitive.AdjustMarkerSignalDuration();
            }
        }

        void numericUpDownDurationRamp2_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                long duration = ignore(numericUpDownDurationRamp2.Value, numericUpDownDurationRamp2.Minimum, numericUpDownDurationRamp2.Maximum);
                if (duration != (long)numericUpDownDurationRamp2.Value)
                {
                    numericUpDownDurationRamp2.Value = duration;
                    return;
                }

                primitive.DurationRamp2 = (long)numericUpDownDurationRamp2.Value;
                UpdateDuration();

                primitive.AdjustMarkerSignalDuration();
            }
        }

        void numericUpDownISI_ValueChanged(object sender, EventArgs e)
        {
            // The cast to long happens before the multiply, so a fractional entry such as 2.7 is
            // stored as 2000.
            if (!initializing)
                primitive.ISI = (long)numericUpDownISI.Value * 1000;
        }

        void numericUpDownCycles_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                // Stored first because UpdateDuration reads the new cycle count from the
                // primitive.
                primitive.Cycles = (int)numericUpDownCycles.Value;

                if (primitive.Cycles > 1)
                {
                    numericUpDownISI.Enabled = true;
                    buttonOpenCloseCyclesUI.Enabled = true;
                }
                else
                {
                    numericUpDownISI.Enabled = false;
                    // Falling back to one cycle also hides the advanced panel so its deltas aren't
                    // edited while disabled.
                    panelCyclesUI.Visible = false;
                    buttonOpenCloseCyclesUI.Enabled = false;
                }
                UpdateDuration();

                primitive.AdjustMarkerSignalDuration();
            }
        }

        void numericUpDownDeltaAmplitude_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                if (outputMode == enOutputMode.Voltage)
                {
                    // Same factor of 1000 as the base amplitude; the sign is kept, so the delta
                    // can lower the amplitude per cycle.
                    primitive.DeltaAmplitude = (int)(numericUpDownDeltaAmplitude.Value * 1000);
                }
                else if (outputMode == enOutputMode.Current)
                {
                    primitive.DeltaAmplitude = (int)(numericUpDownDeltaAmplitude.Value * 1000);
                }
            }
        }

        void numericUpDownDeltaDurationRamp1_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                long duration = ignore(numericUpDownDeltaDurationRamp1.Value, numericUpDownDeltaDurationRamp1.Minimum, numericUpDownDeltaDurationRamp1.Maximum);

                if (duration != (long)numericUpDownDeltaDurationRamp1.Value)
                {
                    numericUpDownDeltaDurationRamp1.Value = duration;
                    return;
                }

                // Delta changes are stored without recomputing the limits; UpdateDuration runs on
                // the next duration or cycle edit.
                primitive.DeltaDurationRamp1 = (long)numericUpDownDeltaDurationRamp1.Value;
            }
        }

        void numericUpDownDeltaDurationPause_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                long duration = ignore(numericUpDownDeltaDurationPause.Value, numericUpDownDeltaDurationPause.Minimum, numericUpDownDeltaDurationPause.Maximum);

                if (duration != (long)numericUpDownDeltaDurationPause.Value)
                {
                    numericUpDownDeltaDurationPause.Value = duration;
                    return;
                }

                primitive.DeltaDurationPause = (long)numericUpDownDeltaDurationPause.Value;
            }
        }

        void numericUpDownDeltaDurationRamp2_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                long duration = ignore(numericUpDownDeltaDurationRamp2.Value, numericUpDownDeltaDurationRamp2.Minimum, numericUpDownDeltaDurationRamp2.Maximum);

                if (duration != (long)numericUpDownDeltaDurationRamp2.Value)
                {
                    numericUpDownDeltaDurationRamp2.Value = duration;
                    return;
                }

                primitive.DeltaDurationRamp2 = (long)numericUpDownDeltaDurationRamp2.Value;
            }

        }

        /// <summary>
        /// Hands the primitive to whoever subscribed; with no subscriber the click does nothing.
        /// </summary>
        void toolStripButtonSaveAsDefault_Click(object sender, EventArgs e)
        {
            EvtSetDefault?.Invoke(primitive);
        }

        void toolStripButtonMarker_Click(object sender, EventArgs e)
        {
            // The marker icon is updated afterwards through the primitive's state event, not here.
            primitive.ShowDlgSyncSignalDefinition();
        }

        void UpdateMarkerToolTip()
        {
            if (primitive.MarkerSignal)
                toolStripButtonMarker.Image = Properties.Resources.marker_check;
            else
                toolStripButtonMarker.Image = Properties.Resources.marker_strikethrough;
        }


        /// <summary>
        /// Recomputes limits from the primitive so that a duration shrinking by its delta every
        /// cycle stays at or above minRampDuration. A duration's minimum is its base floor while
        /// its delta is zero or positive; otherwise it is Cycles times the delta's magnitude plus
        /// minRampDuration, for example 5 cycles at -20 with a floor of 40 gives 140. Raising a
        /// Minimum above the current Value moves the Value up to it, which raises ValueChanged
        /// again.
        /// </summary>
        void UpdateDuration()
        {
            if (primitive.DeltaDurationRamp1 >= 0)
                numericUpDownDurationRamp1.Minimum = minRampDuration;
            else
                numericUpDownDurationRamp1.Minimum = -primitive.Cycles * primitive.DeltaDurationRamp1 + minRampDuration;

            // The pause may be zero when it doesn't shrink, but once it does shrink it gets the
            // same minRampDuration margin as the ramps.
            if (primitive.DeltaDurationPause >= 0)
                numericUpDownDurationPause.Minimum = 0;
            else
                numericUpDownDurationPause.Minimum = -primitive.Cycles * primitive.DeltaDurationPause + minRampDuration;

            if (primitive.DeltaDurationRamp2 >= 0)
                numericUpDownDurationRamp2.Minimum = minRampDuration;
            else
                numericUpDownDurationRamp2.Minimum = -primitive.Cycles * primitive.DeltaDurationRamp2 + minRampDuration;

            if ((primitive.DeltaDurationRamp1 >= 0) && (primitive.DeltaDurationPause >= 0) && (primitive.DeltaDurationRamp2 >= 0))
            {
                numericUpDownCycles.Maximum = maxCycles;
            }
            else
            {
                // Any component that shrinks caps the cycle count at how many whole steps fit
                // above minRampDuration. For example, (200 - 40) / 20 = 8 cycles. Components that
                // do not shrink leave the cap at maxCycles.
                long minCycle = maxCycles;
                if (primitive.DeltaDurationRamp1 < 0)
                    minCycle = Math.Abs((primitive.DurationRamp1 - minRampDuration) / primitive.DeltaDurationRamp1);

                long minCyclePause = maxCycles;
                if (primitive.DeltaDurationPause < 0)
                    minCyclePause = Math.Abs((primitive.DurationPause - minRampDuration) / primitive.DeltaDurationPause);

                long minCycleRamp2 = maxCycles;
                if (primitive.DeltaDurationRamp2 < 0)
                    minCycleRamp2 = Math.Abs((primitive.DurationRamp2 - minRampDuration) / primitive.DeltaDurationRamp2);

                // Integer division floors each cap, and Math.Max keeps at least one cycle even if
                // a duration already sits at or under the floor.
                numericUpDownCycles.Maximum = Math.Max(1, Math.Min(minCycle, Math.Min(minCyclePause, minCycleRamp2)));
            }


            // Most negative delta allowed: with one cycle the whole span above minRampDuration,
            // for example 200 with floor 40 gives -160.
            var maxDeltaDurationRamp1 = -(primitive.DurationRamp1 - minRampDuration);
            var maxDeltaDurationPause = -(primitive.DurationPause - minRampDuration);
            var maxDeltaDurationRamp2 = -(primitive.DurationRamp2 - minRampDuration);

            // Several cycles share that span, so with 3 cycles -160 becomes -53 after integer
            // division.
            if (primitive.Cycles > 1)
            {
                maxDeltaDurationRamp1 = (-1) * (primitive.DurationRamp1 - minRampDuration) / primitive.Cycles;
                maxDeltaDurationPause = (-1) * (primitive.DurationPause - minRampDuration) / primitive.Cycles;
                maxDeltaDurationRamp2 = (-1) * (primitive.DurationRamp2 - minRampDuration) / primitive.Cycles;
            }

            // Integer division truncates toward zero, so the bound moves onto a tick multiple no
            // larger in magnitude; -53 with Tick 20 becomes -40.
            maxDeltaDurationRamp1 = (maxDeltaDurationRamp1 / primitive.Tick) * primitive.Tick;
            maxDeltaDurationPause = (maxDeltaDurationPause / primitive.Tick) * primitive.Tick;
            maxDeltaDurationRamp2 = (maxDeltaDurationRamp2 / primitive.Tick) * primitive.Tick;

            // If a duration is already under minRampDuration the bound would be positive, so it is
            // capped at 0 and that delta can't go negative.
            numericUpDownDeltaDurationRamp1.Minimum = Math.Min(maxDeltaDurationRamp1, 0);
            numericUpDownDeltaDurationPause.Minimum = Math.Min(maxDeltaDurationPause, 0);
            numericUpDownDeltaDurationRamp2.Minimum = Math.Min(maxDeltaDurationRamp2, 0);
        }

        /// <summary>
        /// In WinForms, reading NumericUpDown.Value first parses text the user typed but hasn't
        /// committed, so each read pushes pending edits through the ValueChanged handlers above
        /// into the primitive.
        /// </summary>
        internal void ApplyValues()
        {
            _ = numericUpDownAmplitude.Value;
            _ = numericUpDownCycles.Value;
            _ = numericUpDownDeltaAmplitude.Value;
            _ = numericUpDownDeltaDurationPause.Value;
            _ = numericUpDownDeltaDurationRamp1.Value;
            _ = numericUpDownDeltaDurationRamp2.Value;
            _ = numericUpDownDurationPause.Value;
            _ = numericUpDownDurationRamp1.Value;
            _ = numericUpDownDurationRamp2.Value;
            _ = numericUpDownISI.Value;
        }

    }
}
