/*
 * Binds a positive-pulse primitive to a WinForms panel. The constructor loads the primitive's
 * amplitude, duration, cycles, ISI and per-cycle deltas into the controls while an initializing
 * flag mutes their handlers; after that, each ValueChanged handler writes the edited value back.
 * Durations are shown split into seconds, milliseconds and microseconds. Every edit adds the three
 * columns together, snaps the total to the primitive's tick, clamps it and rewrites the three
 * controls. Duration, delta duration and cycles limit one another, so each handler then recomputes
 * the duration floor, the delta floor and the cycles maximum from the primitive's current values.
 * Primitive state events refresh the amplitude limit when the range changes, and they refresh the
 * marker icon.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Branelor.StimulationTool
{
    public partial class PrimitiveUIPositivePulse : UserControl
    {

        /// <summary>
        /// Chosen at construction. It picks the unit labels and is switched on by
        /// UpdateMaximumAmplitude; both modes use the same ×1000 scaling between control and
        /// primitive.
        /// </summary>
        private enOutputMode outputMode;
        /// <summary>
        /// Upper bound for the cycles control when no negative delta restricts it.
        /// </summary>
        private const int MaxCycles = 10000;
        /// <summary>
        /// Sign (+1 Stretch, −1 Reduce) applied to the delta-duration controls, which show only the
        /// magnitude. For example, a delta of −1500 is shown as 1 ms and 500 µs with Reduce
        /// checked.
        /// </summary>
        private int stretchOrReduce = 1;
        /// <summary>
        /// Upper clamp for the pulse duration, in the unit of the combined control value where the
        /// µs column counts 1; 10,000,000 equals 10 s.
        /// </summary>
        private const long MaximumDurationOfPulse1 = 10000000;
        private const long MaximumDeltaDurationOfPulse1 = 10000000;
        /// <summary>
        /// Shortest allowed pulse: one tick, or two under the Ramp protocol. It is the base of
        /// every duration floor, delta floor and cycles constraint below.
        /// </summary>
        private long minPulseDuration = 0;
        private PrimitivePositivePulse primitive;
        /// <summary>
        /// True only while the constructor fills the controls, so that their ValueChanged handlers
        /// don't write half-loaded values back to the primitive.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// Last range seen, so the amplitude limits are recomputed only when a state event reports
        /// a different range.
        /// </summary>
        int oldRange;
        /// <summary>
        /// Current lower bound for duration edits. It starts at minPulseDuration and is recomputed
        /// by GetDurationPulse1MinimumConstraint after a cycles or delta edit.
        /// </summary>
        private long minimumDurationPulse1;
        /// <summary>
        /// Current lower bound for delta-duration edits. A negative value limits how far Reduce may
        /// shrink the pulse per cycle.
        /// </summary>
        private long minimumDeltaDurationPulse1;

        public delegate void SetDefaultEventHandler(PrimitiveBaseCore prim);
        /// <summary>
        /// Raised with the primitive when the save-as-default button is clicked; nothing happens
        /// when there are no subscribers.
        /// </summary>
        public event SetDefaultEventHandler EvtSetDefault;
        
        // designtime
        public PrimitiveUIPositivePulse()
        {
            // Builds the controls only; no primitive is attached and no values are loaded.
            InitializeComponent();
        }

        public PrimitiveUIPositivePulse(PrimitivePositivePulse primitive, enOutputMode outputMode, enStimulatorProtocol stimulatorProtocol)
        {
            // Set first so that every control value assigned below, including the radio buttons,
            // leaves the primitive untouched.
            this.initializing = true; 
            this.primitive = primitive;
            // Keeps the amplitude limit and the marker icon in step with later changes to the
            // primitive.
            primitive.EvtState += new Action<PrimitiveBaseCore.StateEventArgs>(this.HandlePrimitiveEvtState);

            InitializeComponent();

            // Must be set before any constraint method below is called, since all of them read
            // minPulseDuration.
            this.minPulseDuration = primitive.Tick;

            // demand two ticks since ticks here are asynchronous to the time base tick
            if (stimulatorProtocol == enStimulatorProtocol.Ramp)
            {
                this.minPulseDuration = 2 * primitive.Tick;
            }



            // hide cycles UI control if only one cycle is defined
            if (primitive.Cycles <= 1)
            {
                numericUpDownISI.Enabled = false;
                panelCyclesUI.Visible = false;
                buttonOpenCloseCyclesUI.Enabled = false;
            }
            else
            {
                // The panel is only hidden in the single-cycle branch. With more cycles it keeps
                // its designer visibility until the toggle button is used.
                numericUpDownISI.Enabled = true;
                buttonOpenCloseCyclesUI.Enabled = true;
            }


            // set DurationPulse1Difference
            this.stretchOrReduce = (this.primitive.DeltaDurationPulse1 >= 0 ? 1 : -1);
            // Assigning Checked raises OnRadioButtonStretchCheckedChanged. That handler recomputes
            // the same sign, and its call into the delta handler returns at once because
            // initializing is still true.
            radioButtonStretch.Checked = (this.stretchOrReduce == 1);
            radioButtonReduce.Checked = !radioButtonStretch.Checked;

            this.oldRange = primitive.Range;
            this.UpdateMaximumAmplitude();
            // The cycles maximum is set here, before numericUpDownCycles.Value is assigned further
            // down, because a NumericUpDown rejects values above its Maximum.
            this.UpdateCyclesMaximumConstraints();

            // The delta floor comes from the current duration and cycles and is capped at zero.
            // The stored delta is then snapped to the tick and clamped into [floor,
            // MaximumDeltaDurationOfPulse1].
            this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);
            // Example with a delta of −1500 and a tick of 100: NormalizeToTick keeps −1500,
            // NormalizeDuration gives (0, −1, −500), and multiplying by stretchOrReduce = −1 shows
            // 0 s, 1 ms, 500 µs.
            var normalizedValues = NormalizeDuration(this.NormalizeToTick(primitive.DeltaDurationPulse1, minimumDeltaDurationPulse1, MaximumDeltaDurationOfPulse1));
            if (normalizedValues.Item3 != (int)this.numericUpDownDeltaDurationPulse1.Value)
            {
                numericUpDownDeltaDurationPulse1.Value = this.stretchOrReduce*normalizedValues.Item3;
            }
            if (normalizedValues.Item2 != (int)this.numericUpDownDeltaDurationPulse1MilliSec.Value)
            {
                numericUpDownDeltaDurationPulse1MilliSec.Value = this.stretchOrReduce*normalizedValues.Item2;
            }
            if (normalizedValues.Item1 != (int)this.numericUpDownDeltaDurationPulse1Sec.Value)
            {
                numericUpDownDeltaDurationPulse1Sec.Value = this.stretchOrReduce*normalizedValues.Item1;
            }



            this.outputMode = outputMode;
            // Both modes scale the same way; only the unit labels differ.
            if (outputMode == enOutputMode.Current) // current      
            {
                // The control shows thousandths of the primitive's amplitude, truncated by the int
                // cast; for example, 2500 becomes 2.
                numericUpDownAmplitudePulse1.Value = (int)(primitive.AmplitudePulse1 * 1.0E-3);

                labelAmplitude.Text = "Amplitude [µA]";
                labelAmplitudeCycleMod.Text = "Amplitude [µA]";

            }
            else if (outputMode == enOutputMode.Voltage) // voltage      
            {
                numericUpDownAmplitudePulse1.Value = (int)(primitive.AmplitudePulse1 * 1.0E-3);
                labelAmplitude.Text = "Amplitude [mV]";
                labelAmplitudeCycleMod.Text = "Amplitude [mV]";
            }

            // Arrow steps on the µs control move by one tick; typed values are snapped by
            // NormalizeToTick when the handlers run.
            numericUpDownDurationPulse1.Increment = primitive.Tick;
            // Starts at minPulseDuration here rather than at GetDurationPulse1MinimumConstraint;
            // the cycles-aware floor is first applied after a cycles or delta edit.
            this.minimumDurationPulse1 = minPulseDuration;
            // The stored duration is snapped, clamped to [minPulseDuration,
            // MaximumDurationOfPulse1] and split into s, ms and µs, the same way the handlers do
            // it.
            var normalizedDurationValues = NormalizeDuration(this.NormalizeToTick(primitive.DurationPulse1, minPulseDuration, MaximumDurationOfPulse1));
            if (normalizedDurationValues.Item3 != (int)this.numericUpDownDurationPulse1.Value)
            {
                numericUpDownDurationPulse1.Value = normalizedDurationValues.Item3;
            }
            if (normalizedDurationValues.Item2 != (int)this.numericUpDownDurationPulse1MilliSec.Value)
            {
                numericUpDownDurationPulse1MilliSec.Value = normalizedDurationValues.Item2;
            }
            if (normalizedDurationValues.Item1 != (int)this.numericUpDownDurationPulse1Sec.Value)
            {
                numericUpDownDurationPulse1Sec.Value = normalizedDurationValues.Item1;
            }


            numericUpDownCycles.Value = primitive.Cycles;
            // ISI is stored at a thousand times the displayed value; for example, 25000 shows as
            // 25.
            numericUpDownISI.Value = (decimal)(primitive.ISI * 1.0E-3);

            // Steps the ISI by the tick on the same ×1000 scale, but never by less than 1; a tick
            // of 50 gives 0, which becomes 1.
            int increment = (int)(primitive.Tick * 1.0E-3);
            if (increment < 1)
            {
                increment = 1;
            }
            numericUpDownISI.Increment = increment;

            if (outputMode == enOutputMode.Voltage) // voltage      
            {
                numericUpDownDeltaAmplitudePulse1.Value = (int)(primitive.DeltaAmplitudePulse1 * 1.0E-3);
            }
            else if (outputMode == enOutputMode.Current) // current      
            {
                numericUpDownDeltaAmplitudePulse1.Value = (int)(primitive.DeltaAmplitudePulse1 * 1.0E-3);
            }

            // Arrow steps on the delta µs control also move by one tick.
            numericUpDownDeltaDurationPulse1.Increment = primitive.Tick;

            UpdateMarkerSignalIcon();

            primitive.AdjustMarkerSignalDuration();

            // From here on, every control change is written back to the primitive.
            initializing = false;
        }

        public void SetColorScheme(Color panelBackColor, Color toolbarBackColor)
        {
            BackColor = panelBackColor;
            toolStrip.BackColor = toolbarBackColor;
        }

        void HandlePrimitiveEvtState(PrimitiveBaseCore.StateEventArgs e)
        {
            // The event's own primitive supplies the range for the comparison, while
            // UpdateMaximumAmplitude reads the new limit from this.primitive.
            if (e.Primitive is PrimitiveBase && oldRange != ((PrimitiveBase)e.Primitive).Range)
            {
                oldRange = ((PrimitiveBase)e.Primitive).Range;
                this.UpdateMaximumAmplitude();
            }
            // Runs on every state event, not only on range changes, so the icon follows any change
            // to MarkerSignal.
            UpdateMarkerSignalIcon();
        }
        
        private void UpdateMaximumAmplitude()
        {
            // The range scaled to the control's unit caps the amplitude. The minimum of 0 replaces
            // the designer's −10000, so the pulse amplitude can't go negative. Any other
            // outputMode leaves the limits unchanged.
            switch (outputMode)
            {
                case enOutputMode.Current:
                    numericUpDownAmplitudePulse1.Maximum = (int)(primitive.Range * 1.0E-3);
                    numericUpDownAmplitudePulse1.Minimum = 0;

                    break;
                case enOutputMode.Voltage:
                    numericUpDownAmplitudePulse1.Maximum = (int)(primitive.Range * 1.0E-3);
                    numericUpDownAmplitudePulse1.Minimum = 0;
                    break;
            }
        }

        private void OnNumericUpDownAmplitudePulse1ValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            { 
            // Scales the control value by 1000 back to the primitive's unit and truncates it to
            // int; for example, 2 becomes 2000.
            primitive.AmplitudePulse1 = (int)(numericUpDownAmplitudePulse1.Value * 1000);
            }
        }

        private long ConvertDurationPulse1Control()
        {
            // Sums the three columns into one count where the µs column counts 1: 1 s, 250 ms and
            // 40 µs give 1,250,040.
            return (long)(numericUpDownDurationPulse1.Value + numericUpDownDurationPulse1MilliSec.Value * 1e3m + numericUpDownDurationPulse1Sec.Value * 1e6m);
        }

        private long ConvertDeltaDurationPulse1Control()
        {
            // Same sum as ConvertDurationPulse1Control, then signed by stretchOrReduce, so Reduce
            // turns the shown magnitude into a negative delta.
            return stretchOrReduce*(long)(numericUpDownDeltaDurationPulse1.Value + numericUpDownDeltaDurationPulse1MilliSec.Value * 1e3m + numericUpDownDeltaDurationPulse1Sec.Value * 1e6m);
        }

        private static Tuple<decimal, decimal, decimal> NormalizeDuration(long controlValue)
        {
            // Integer division and remainder split the value into s, ms and µs; 1,250,060 gives
            // (1, 250, 60). Both truncate toward zero, so a negative input yields parts that are
            // all zero or negative, which callers flip back with stretchOrReduce.
            var seconds = (int) (controlValue/(long) 1e6);
            var milliSeconds = (int) (controlValue%(long) 1e6/(long) 1e3);
            var microSeconds = (int) (controlValue%(long) 1e3);

            return new Tuple<decimal, decimal, decimal>(seconds, milliSeconds, microSeconds);
        }

        private long NormalizeToTick(decimal controlValue, decimal min, decimal max)
        {
            // Rounds to the nearest tick multiple, halves away from zero, then clamps. The min
            // check runs last, so min wins if it exceeds max. With a tick of 20, 1,250,050 is
            // 62502.5 ticks, rounds to 62503 and returns 1,250,060.
            var ticks = (long) (Math.Round(controlValue/primitive.Tick, MidpointRounding.AwayFromZero)*primitive.Tick);
            if (ticks > (long)max)
            {
                ticks = (long)max;
            }
            if (ticks < (long)min)
            {
                ticks = (long)min;
            }
            return ticks;
        }

        /// <summary>
        /// Combines the three duration columns, snaps and clamps the total, and writes the parts
        /// back. It then stores the duration and recomputes the cycles maximum and the delta floor,
        /// which both depend on it.
        /// </summary>
        private void OnDurationPulse1MicroSecValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Check if custom defined duration is not smaller than minPulseDuration and smaller than max.
                var min = this.minimumDurationPulse1;
                var controlValue = ConvertDurationPulse1Control();
                
                var newDurationPulse1 = this.NormalizeToTick(controlValue, min, MaximumDurationOfPulse1);
                
                var normalizedValues = NormalizeDuration(newDurationPulse1);
                if (normalizedValues.Item3 != (int)this.numericUpDownDurationPulse1.Value)
                {
                    // This handler is detached while its own control is written, so the write
                    // doesn't re-enter it. The ms and s writes below keep their handlers, and each
                    // such write re-runs that control's handler on the columns as they stand at
                    // that moment.
                    numericUpDownDurationPulse1.ValueChanged -= OnDurationPulse1MicroSecValueChanged;
                    numericUpDownDurationPulse1.Value = normalizedValues.Item3;
                    numericUpDownDurationPulse1.ValueChanged += OnDurationPulse1MicroSecValueChanged;
                }
                if (normalizedValues.Item2 != (int)this.numericUpDownDurationPulse1MilliSec.Value)
                {
                    numericUpDownDurationPulse1MilliSec.Value = normalizedValues.Item2;
                }
                if (normalizedValues.Item1 != (int)this.numericUpDownDurationPulse1Sec.Value)
                {
                    numericUpDownDurationPulse1Sec.Value = normalizedValues.Item1;
                }

                // The constraint updates below read the primitive, so the new duration must be
                // stored before them.
                primitive.DurationPulse1 = newDurationPulse1;

                this.UpdateCyclesMaximumConstraints();

                // A shorter duration pulls the delta floor toward zero; a longer one lets Reduce
                // go further per cycle.
                this.minimumDeltaDurationPulse1 = this.GetDeltaDurationPulse1MinimumConstraint();

                primitive.AdjustMarkerSignalDuration();
            }
        }


        /// <summary>
        /// Same steps as OnDurationPulse1MicroSecValueChanged, but this handler is detached while
        /// the ms column is written.
        /// </summary>
        private void OnNumericUpDownDurationPulse1MilliValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Check if custom defined duration is not smaller than minPulseDuration and smaller than max.
                var min = this.minimumDurationPulse1;
                var controlValue = ConvertDurationPulse1Control();
                
                var newDurationPulse1 = this.NormalizeToTick(controlValue, min, MaximumDurationOfPulse1);
                
                var normalizedValues = NormalizeDuration(newDurationPulse1);
                if (normalizedValues.Item3 != (int)this.numericUpDownDurationPulse1.Value)
                {
                    numericUpDownDurationPulse1.Value = normalizedValues.Item3;
                }
                if (normalizedValues.Item2 != (int)this.numericUpDownDurationPulse1MilliSec.Value)
                {
                    numericUpDownDurationPulse1MilliSec.ValueChanged -= OnNumericUpDownDurationPulse1MilliValueChanged;
                    numericUpDownDurationPulse1MilliSec.Value = normalizedValues.Item2;
                    numericUpDownDurationPulse1MilliSec.ValueChanged += OnNumericUpDownDurationPulse1MilliValueChanged;
                }
                if (normalizedValues.Item1 != (int)this.numericUpDownDurationPulse1Sec.Value)
                {
                    numericUpDownDurationPulse1Sec.Value = normalizedValues.Item1;
                }

                primitive.DurationPulse1 = newDurationPulse1;

                this.UpdateCyclesMaximumConstraints();

                this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);

                primitive.AdjustMarkerSignalDuration();
            }
        }

        /// <summary>
        /// Same steps again, with this handler detached while the s column is written.
        /// </summary>
        private void OnNumericUpDownDurationPulse1SecValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Check if custom defined duration is not smaller than minPulseDuration and smaller than max.
                var min = this.minimumDurationPulse1;
                var controlValue = ConvertDurationPulse1Control();
                
                var newDurationPulse1 = this.NormalizeToTick(controlValue, min, MaximumDurationOfPulse1);
                
                var normalizedValues = NormalizeDuration(newDurationPulse1);
                if (normalizedValues.Item3 != (int)this.numericUpDownDurationPulse1.Value)
                {
                    numericUpDownDurationPulse1.Value = normalizedValues.Item3;
                }
                if (normalizedValues.Item2 != (int)this.numericUpDownDurationPulse1MilliSec.Value)
                {
                    numericUpDownDurationPulse1MilliSec.Value = normalizedValues.Item2;
                }
                if (normalizedValues.Item1 != (int)this.numericUpDownDurationPulse1Sec.Value)
                {
                    numericUpDownDurationPulse1Sec.ValueChanged -= OnNumericUpDownDurationPulse1SecValueChanged;
                    numericUpDownDurationPulse1Sec.Value = normalizedValues.Item1;
                    numericUpDownDurationPulse1Sec.ValueChanged += OnNumericUpDownDurationPulse1SecValueChanged;
                }

                primitive.DurationPulse1 = newDurationPulse1;

                this.UpdateCyclesMaximumConstraints();

                this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);

                primitive.AdjustMarkerSignalDuration();
            }
        }

        

        void numericUpDownDurationPulse1_Validating(object sender, CancelEventArgs e)
        {

        }

        private void OnNumericUpDownCyclesValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Stores the count first, because the floor and maximum recomputed below read
                // primitive.Cycles.
                primitive.Cycles = (int)numericUpDownCycles.Value;

                // hide ISI,DeltaDuration and DeltaAmplitude settings
                if (primitive.Cycles <= 1)
                {
                    numericUpDownISI.Enabled = false;
                    panelCyclesUI.Visible = false;
                    buttonOpenCloseCyclesUI.Enabled = false;

                }
                else
                {
                    // Growing past one cycle only enables the toggle; the panel stays hidden until
                    // the user opens it.
                    numericUpDownISI.Enabled = true;
                    buttonOpenCloseCyclesUI.Enabled = true;
                }

                // With a negative delta the floor is Cycles·|delta| + minPulseDuration. It applies
                // to the next duration edit; the duration already stored is not re-clamped here.
                minimumDurationPulse1 = (long)GetDurationPulse1MinimumConstraint();
                this.UpdateCyclesMaximumConstraints();

                this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);

                primitive.AdjustMarkerSignalDuration();
            }
        }

        private void OnButtonOpenCloseCyclesUIClick(object sender, EventArgs e)
        {

            panelCyclesUI.Visible = !panelCyclesUI.Visible;

        }

        private void OnNumericUpDownISIValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Truncates to whole units before scaling by 1000; for example, 25 gives 25000.
                primitive.ISI = (long)numericUpDownISI.Value * (long)1e3;
            }
        }

        private void OnNumericUpDownDeltaAmplitudePulse1ValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Same ×1000 scaling in both modes; any other mode leaves the delta amplitude
                // unchanged.
                if (outputMode == enOutputMode.Voltage) // voltage      
                {
                    primitive.DeltaAmplitudePulse1 = (int)(numericUpDownDeltaAmplitudePulse1.Value * 1000);
                }
                else if (outputMode == enOutputMode.Current) // current      
                {
                    primitive.DeltaAmplitudePulse1 = (int)(numericUpDownDeltaAmplitudePulse1.Value * 1000);
                }
            }
        }

        /// <summary>
        /// Mirrors the duration handlers for the per-cycle delta. The sum is signed by
        /// stretchOrReduce, snapped to the tick and clamped to [minimumDeltaDurationPulse1,
        /// MaximumDeltaDurationOfPulse1].
        /// </summary>
        private void OnNumericUpDownDeltaDurationPulse1MicroValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Check if custom defined duration is not smaller than minPulseDuration and smaller than max.
                var min = this.minimumDeltaDurationPulse1;
                var controlValue = ConvertDeltaDurationPulse1Control();

                var newDeltaDurationPulse1 = this.NormalizeToTick(controlValue, min, MaximumDeltaDurationOfPulse1);
                
                var normalizedValues = NormalizeDuration(newDeltaDurationPulse1);
                if (normalizedValues.Item3 != (int)this.numericUpDownDeltaDurationPulse1.Value)
                {
                    numericUpDownDeltaDurationPulse1.ValueChanged -= OnNumericUpDownDeltaDurationPulse1MicroValueChanged;
                    // Written parts are multiplied by the sign again, so the controls keep showing
                    // magnitudes: −1500 splits into (0, −1, −500) and is shown as 1 ms and 500 µs
                    // under Reduce.
                    numericUpDownDeltaDurationPulse1.Value = (int)this.stretchOrReduce*normalizedValues.Item3;
                    numericUpDownDeltaDurationPulse1.ValueChanged += OnNumericUpDownDeltaDurationPulse1MicroValueChanged;

                }
                if (normalizedValues.Item2 != (int)this.numericUpDownDeltaDurationPulse1MilliSec.Value)
                {
                    numericUpDownDeltaDurationPulse1MilliSec.Value = (int)this.stretchOrReduce*normalizedValues.Item2;
                }
                if (normalizedValues.Item1 != (int)this.numericUpDownDeltaDurationPulse1Sec.Value)
                {
                    numericUpDownDeltaDurationPulse1Sec.Value = (int)this.stretchOrReduce*normalizedValues.Item1;
                }

                // A negative delta raises the duration floor, so minimumDurationPulse1 and the
                // cycles maximum are recomputed from the stored delta before the delta floor.
                primitive.DeltaDurationPulse1 = newDeltaDurationPulse1;
                this.minimumDurationPulse1 = (long)GetDurationPulse1MinimumConstraint();

                this.UpdateCyclesMaximumConstraints();

                this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);
                primitive.AdjustMarkerSignalDuration();
            }
        }

        /// <summary>
        /// Same steps as the µs delta handler, but this handler is detached while the ms column is
        /// written.
        /// </summary>
        private void OnNumericUpDownDeltaDurationPulse1MilliValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Check if custom defined duration is not smaller than minPulseDuration and smaller than max.
                var min = this.minimumDeltaDurationPulse1;
                var controlValue = ConvertDeltaDurationPulse1Control();

                var newDeltaDurationPulse1 = this.NormalizeToTick(controlValue, min, MaximumDeltaDurationOfPulse1);

                var normalizedValues = NormalizeDuration(newDeltaDurationPulse1);
                if (normalizedValues.Item3 != (int)this.numericUpDownDeltaDurationPulse1.Value)
                {
                    numericUpDownDeltaDurationPulse1.Value = (int)this.stretchOrReduce*normalizedValues.Item3;
                }
                if (normalizedValues.Item2 != (int)this.numericUpDownDeltaDurationPulse1MilliSec.Value)
                {
                    numericUpDownDeltaDurationPulse1MilliSec.ValueChanged -= OnNumericUpDownDeltaDurationPulse1MilliValueChanged;
                    numericUpDownDeltaDurationPulse1MilliSec.Value = (int)this.stretchOrReduce*normalizedValues.Item2;
                    numericUpDownDeltaDurationPulse1MilliSec.ValueChanged += OnNumericUpDownDeltaDurationPulse1MilliValueChanged;
                }
                if (normalizedValues.Item1 != (int)this.numericUpDownDeltaDurationPulse1Sec.Value)
                {
                    numericUpDownDeltaDurationPulse1Sec.Value = (int)this.stretchOrReduce*normalizedValues.Item1;
                }

                primitive.DeltaDurationPulse1 = newDeltaDurationPulse1;
                this.minimumDurationPulse1 = (long)GetDurationPulse1MinimumConstraint();

                this.UpdateCyclesMaximumConstraints();

                this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);
                primitive.AdjustMarkerSignalDuration();
            }
        }

        /// <summary>
        /// Same steps again, with this handler detached while the s column is written.
        /// </summary>
        private void OnNumericUpDownDeltaDurationPulse1SecValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Check if custom defined duration is not smaller than minPulseDuration and smaller than max.
                var min = this.minimumDeltaDurationPulse1;
                var controlValue = ConvertDeltaDurationPulse1Control();

                var newDeltaDurationPulse1 = this.NormalizeToTick(controlValue, min, MaximumDeltaDurationOfPulse1);

                var normalizedValues = NormalizeDuration(newDeltaDurationPulse1);
                if (normalizedValues.Item3 != (int)this.numericUpDownDeltaDurationPulse1.Value)
                {
                    numericUpDownDeltaDurationPulse1.Value = (int)this.stretchOrReduce*normalizedValues.Item3;
                }
                if (normalizedValues.Item2 != (int)this.numericUpDownDeltaDurationPulse1MilliSec.Value)
                {
                    numericUpDownDeltaDurationPulse1MilliSec.Value = (int)this.stretchOrReduce*normalizedValues.Item2;
                }
                if (normalizedValues.Item1 != (int)this.numericUpDownDeltaDurationPulse1Sec.Value)
                {
                    numericUpDownDeltaDurationPulse1Sec.ValueChanged -= OnNumericUpDownDeltaDurationPulse1SecValueChanged;
                    numericUpDownDeltaDurationPulse1Sec.Value = (int)this.stretchOrReduce*normalizedValues.Item1;
                    numericUpDownDeltaDurationPulse1Sec.ValueChanged += OnNumericUpDownDeltaDurationPulse1SecValueChanged;
                }

                primitive.DeltaDurationPulse1 = newDeltaDurationPulse1;
                this.minimumDurationPulse1 = (long)GetDurationPulse1MinimumConstraint();

                this.UpdateCyclesMaximumConstraints();

                this.minimumDeltaDurationPulse1 = Math.Min(this.GetDeltaDurationPulse1MinimumConstraint(),0);
                primitive.AdjustMarkerSignalDuration();
            }
        }

        /// <summary>
        /// Without a negative delta the floor is minPulseDuration. With one, the duration must
        /// cover Cycles·|delta| + minPulseDuration; for example, minPulseDuration 100, delta −200
        /// and 5 cycles give 1100.
        /// </summary>
        private decimal GetDurationPulse1MinimumConstraint()
        {

            // global minimum constraint
            decimal minimumDurationPulse1 = minPulseDuration;

            // additional constraint for cycles
            if (primitive.DeltaDurationPulse1 < 0)
            {
                minimumDurationPulse1 =
                -1 * primitive.Cycles * primitive.DeltaDurationPulse1 + minPulseDuration;
            }

            return minimumDurationPulse1;

        }


        /// <summary>
        /// update cycle constraints (Cycle 00 = PP1_Cycles)
        /// </summary>
        void UpdateCyclesMaximumConstraints()
        {

            // Only a negative pulse or pause delta limits the cycles; otherwise MaxCycles applies.
            if (primitive.DeltaDurationPulse1 < 0 || primitive.DeltaDurationPause < 0)
            {
                // Non-positive margin the pulse may lose overall; for example, duration 1000 and
                // minPulseDuration 100 give −900.
                var minimumMinusDuration = -1 * (primitive.DurationPulse1 - minPulseDuration);

                long maximalCyclesConstraintDeltaDurationPulse1;
                if (primitive.DeltaDurationPulse1 >= 0)
                {
                    maximalCyclesConstraintDeltaDurationPulse1 = MaxCycles;
                }
                else
                {
                    // Both operands are negative, so the quotient is the positive count of whole
                    // shrink steps that fit: −900 / −200 = 4 cycles.
                    maximalCyclesConstraintDeltaDurationPulse1 = (minimumMinusDuration / primitive.DeltaDurationPulse1);
                }

                // The result is clamped to [1, MaxCycles]. Lowering the control's Maximum below
                // its Value makes the control clamp its Value, which raises ValueChanged and, once
                // initialized, stores the smaller count through OnNumericUpDownCyclesValueChanged.
                var minimalCyclesConstraintDeltaDurationPause = MaxCycles;
                if (primitive.DeltaDurationPause < 0)
                {
                    // A negative pause delta drives this to 0, which the Math.Max below turns into
                    // a maximum of 1 cycle.
                    minimalCyclesConstraintDeltaDurationPause = 0;
                }

                // apply maximum control maximum
                numericUpDownCycles.Maximum = (int)Math.Max(1, Math.Min(maximalCyclesConstraintDeltaDurationPulse1,
                        Math.Min(minimalCyclesConstraintDeltaDurationPause, MaxCycles)));

            }
            else
            {
                numericUpDownCycles.Maximum = MaxCycles;
            }

        }


        /// <summary>
        /// Returns the most negative per-cycle delta that keeps the last pulse at or above
        /// minPulseDuration. The margin −(duration − minPulseDuration) is spread over the cycles
        /// and rounded toward zero to a tick multiple.
        /// </summary>
        long GetDeltaDurationPulse1MinimumConstraint()
        {

            // global minimum constraint
            var minimumMinusDuration = -1 * (primitive.DurationPulse1 - minPulseDuration);

            long minimumDelta = minimumMinusDuration;

            // Counts of 1 or less skip the division, which also avoids dividing by zero.
            if (primitive.Cycles <= 1)
            {
                minimumDelta = minimumMinusDuration;
            }
            else
            {
                minimumDelta = minimumMinusDuration / primitive.Cycles;
            }


            // Long division truncates toward zero, so the result never asks for more shrink than
            // allowed. For example, a margin of −900 over 4 cycles gives −225; with a tick of 20
            // that becomes −11 ticks, or −220.
            minimumDelta = (minimumDelta / primitive.Tick * primitive.Tick);


            return minimumDelta;

        }



        private void toolStripButtonSaveAsDefault_Click(object sender, EventArgs e)
        {
            if (EvtSetDefault != null)
            {
                EvtSetDefault(this.primitive);
            }
        }        

        private void OnToolStripButtonMarkerClick(object sender, EventArgs e)
        {
            primitive.ShowDlgSyncSignalDefinition();
        }

        private void UpdateMarkerSignalIcon()
        {
            // The icon shows the primitive's MarkerSignal flag; this runs at construction and on
            // every state event.
            if (primitive.MarkerSignal)
            {
                toolStripButtonMarker.Image = Branelor.StimulationTool.Properties.Resources.marker_check;
            }
            else
            {
                toolStripButtonMarker.Image = Branelor.StimulationTool.Properties.Resources.marker_strikethrough;
            }

        }
        /// <summary>
        /// Reading Value commits text the user typed but has not confirmed, so pending edits reach
        /// the primitive through ValueChanged.
        /// </summary>
        internal void ApplyValues()
        {
            _ = numericUpDownAmplitudePulse1.Value;
            _ = numericUpDownDurationPulse1.Value;
            _ = numericUpDownDurationPulse1MilliSec.Value;
            _ = numericUpDownDurationPulse1Sec.Value;
            _ = numericUpDownCycles.Value;
            _ = numericUpDownISI.Value;
            _ = numericUpDownDeltaAmplitudePulse1.Value;
            _ = numericUpDownDeltaDurationPulse1.Value;
            _ = numericUpDownDeltaDurationPulse1MilliSec.Value;
            _ = numericUpDownDeltaDurationPulse1Sec.Value;
        }

        /// <summary>
        /// Only Stretch is wired, but radio buttons in one group box toggle together, so this runs
        /// on switching either way.
        /// </summary>
        private void OnRadioButtonStretchCheckedChanged(object sender, EventArgs e)
        {
            stretchOrReduce = radioButtonStretch.Checked ? 1 : -1;
            // Re-applies the delta with the new sign through the µs handler, which ignores its
            // arguments. For example, 1 ms shown under Reduce becomes −1000, which is then snapped
            // and clamped to the delta floor. During construction the call returns at once.
            OnNumericUpDownDeltaDurationPulse1MicroValueChanged(null,null);
        }
    }
}
