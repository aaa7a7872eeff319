/*
 * A Windows Forms panel that edits a biphasic pulse primitive: two phase amplitudes, two phase
 * durations with a pause between them, a repeat count, an inter-stimulus interval and per-repeat
 * changes to each value. The constructor copies the primitive's values into the controls while the
 * initializing flag is set, so no handler writes back. After that, each control's ValueChanged
 * handler converts the display value and stores it in the primitive. Duration handlers first snap
 * the value to the primitive's Tick, then call InitUIDurationCycles to recompute the interlocked
 * limits on durations, deltas and Cycles. The primitive's EvtState rebuilds the amplitude limits
 * when Range changes and refreshes the marker icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool {
  /// <summary>
  /// Subscribes to the primitive's EvtState when constructed and keeps editing that same primitive
  /// for its lifetime.
  /// </summary>
  public class PrimitiveUIBiPhasicPulse : UserControl {

    /// <summary>
    /// Picks the amplitude label text and which switch branches store amplitudes. Any value other
    /// than Voltage or Current makes the amplitude handlers store nothing.
    /// </summary>
    private enOutputMode outputMode;
    private enStimulatorProtocol stimulatorProtocol;

    /// <summary>
    /// Used as the Cycles maximum when no duration delta is negative, and as the starting cap for
    /// each phase's own limit otherwise.
    /// </summary>
    private const int maxCycles = 10000;
    /// <summary>
    /// Floor for both pulse phases: one Tick, or two for Ramp. It is also added to the pause
    /// minimum when the pause delta is negative.
    /// </summary>
    private long minPulseDuration;

    private PrimitiveBiPhasicPulse primitive;
    /// <summary>
    /// True only while the constructor runs. Every ValueChanged handler checks it before touching
    /// the primitive.
    /// </summary>
    private bool initializing;

    /// <summary>
    /// Range as of the last amplitude-limit rebuild, compared on each state event.
    /// </summary>
    private int oldRange;

    public delegate void SetDefaultEventHandler( PrimitiveBaseCore primitive );

    /// <summary>
    /// Raised only by the save-as-default toolbar button, with this panel's primitive as the
    /// argument.
    /// </summary>
    public event SetDefaultEventHandler EvtSetDefault;

    /// <summary>
    /// The initializing flag is set first so that the ValueChanged handlers fired by the
    /// assignments below do not write back into the primitive.
    /// </summary>
    public PrimitiveUIBiPhasicPulse( PrimitiveBiPhasicPulse primitive, enOutputMode outputMode, enStimulatorProtocol stimulatorProtocol ) {
      initializing = true;

      this.primitive = primitive;
      // The handler is attached before InitializeComponent, so a state event raised during
      // construction would reach controls that do not exist yet.
      primitive.EvtState += Primitive_EvtState;

      // Creates the controls and wires their handlers. Every control access below depends on this
      // having run.
      InitializeComponent();

      // Ramp needs each pulse phase to span at least two ticks. Other protocols need one.
      minPulseDuration = primitive.Tick;
      if( stimulatorProtocol == enStimulatorProtocol.Ramp )
        minPulseDuration = 2 * primitive.Tick;

      // A second repeat is needed before the inter-stimulus interval or the per-repeat changes
      // mean anything, so their controls stay off for a single cycle.
      if( primitive.Cycles > 1 ) {

        numericUpDownISI.Enabled = true;
        buttonOpenCloseCyclesUI.Enabled = true;
      }
      else {

        numericUpDownISI.Enabled = false;
        panelCyclesUI.Visible    = false;

        buttonOpenCloseCyclesUI.Enabled = false;
      }

      // Captured here so the first EvtState with an unchanged Range does not rebuild the limits.
      oldRange = primitive.Range;

      // The amplitude limits must be in place before the amplitude values are assigned, because
      // NumericUpDown rejects a Value outside Minimum..Maximum.
      UpdateAmplitudeRangeMinMax();

      // Sets the duration minimums and the Cycles maximum from the primitive's current deltas
      // before the duration values are assigned below.
      InitUIDurationCycles();


      this.outputMode = outputMode;
      // Both modes use the same scaling and differ only in the unit shown on the two labels.
      if( outputMode == enOutputMode.Current ) {

        // The primitive holds amplitudes in thousandths of the displayed unit. Here they are
        // truncated to whole units, so 1500 shows as 1.
        numericUpDownAmplitudePulse1.Value = (int)( primitive.AmplitudePulse1 * 0.001 );
        numericUpDownAmplitudePulse2.Value = (int)( primitive.AmplitudePulse2 * 0.001 );

        labelAmplitude.Text         = "Amplitude [µA]";
        labelAmplitudeCycleMod.Text = "Amplitude [µA]";
      }
      else if( outputMode == enOutputMode.Voltage ) {

        numericUpDownAmplitudePulse1.Value = (int)( primitive.AmplitudePulse1 * 0.001 );
        numericUpDownAmplitudePulse2.Value = (int)( primitive.AmplitudePulse2 * 0.001 );

        labelAmplitude.Text         = "Amplitude [mV]";
        labelAmplitudeCycleMod.Text = "Amplitude [mV]";
      }


      this.stimulatorProtocol = stimulatorProtocol;


      numericUpDownDurationPulse1.Value     = primitive.DurationPulse1;
      numericUpDownDurationPulse1.Increment = primitive.Tick;
      numericUpDownDurationPulse1.Minimum   = minPulseDuration;

      numericUpDownDurationPause.Value     = primitive.DurationPause;
      numericUpDownDurationPause.Increment = primitive.Tick;

      numericUpDownDurationPulse2.Value     = primitive.DurationPulse2;
      numericUpDownDurationPulse2.Increment = primitive.Tick;
      numericUpDownDurationPulse2.Minimum   = minPulseDuration;

      // Must lie within the Cycles range set by InitUIDurationCycles above, because NumericUpDown
      // rejects out-of-range values.
      numericUpDownCycles.Value = primitive.Cycles;

      // The primitive holds ISI in thousandths of the displayed milliseconds.
      numericUpDownISI.Value = (decimal)( primitive.ISI * 0.001 );

      // The ISI step is one tick expressed in milliseconds, floored at 1. For example, Tick 20
      // gives 0, which is raised to 1.
      int incValue = (int)( primitive.Tick * 0.001 );
      if( incValue < 1 )
        incValue = 1;

      numericUpDownISI.Increment = (int)( incValue );


      if( outputMode == enOutputMode.Voltage ) {

        numericUpDownDeltaAmplitudePulse1.Value = (int)( primitive.DeltaAmplitudePulse1 * 0.001 );
        numericUpDownDeltaAmplitudePulse2.Value = (int)( primitive.DeltaAmplitudePulse2 * 0.001 );
      }
      else if( outputMode == enOutputMode.Current ) {

        numericUpDownDeltaAmplitudePulse1.Value = (int)( primitive.DeltaAmplitudePulse1 * 0.001 );
        numericUpDownDeltaAmplitudePulse2.Value = (int)( primitive.DeltaAmplitudePulse2 * 0.001 );
      }

      numericUpDownDeltaDurationPulse1.Value     = primitive.DeltaDurationPulse1;
      numericUpDownDeltaDurationPulse1.Increment = primitive.Tick;

      numericUpDownDeltaDurationPulse2.Value     = primitive.DeltaDurationPulse2;
      numericUpDownDeltaDurationPulse2.Increment = primitive.Tick;

      numericUpDownDeltaDurationPause.Value     = primitive.DeltaDurationPause;
      numericUpDownDeltaDurationPause.Increment = primitive.Tick;

      // Sets the marker icon once here. Afterwards only Primitive_EvtState refreshes it.
      AdjustUIDurationChangeCycles();

      primitive.AdjustMarkerSignalDuration();


      // From here on, every ValueChanged event writes the control's value into the primitive.
      initializing = false;
    }

    /// <summary>
    /// panelCyclesUI keeps the PaleTurquoise set in the designer, because its own BackColor is set
    /// explicitly and does not inherit from this control.
    /// </summary>
    public void SetColorScheme( Color panelBackColor, Color toolbarBackColor ) {

      BackColor          = panelBackColor;
      toolStrip.BackColor = toolbarBackColor;
    }


    /// <summary>
    /// Reacts to state changes of the primitive. Amplitude limits are rebuilt only when Range has
    /// actually changed. The marker icon is always refreshed.
    /// </summary>
    private void Primitive_EvtState( PrimitiveBaseCore.StateEventArgs e ) {

      if( ( e.Primitive as PrimitiveBase )?.Range != oldRange ) {

        oldRange = ((PrimitiveBase)e.Primitive).Range;

        UpdateAmplitudeRangeMinMax();
      }


      // This is the only call after construction, so the icon follows MarkerSignal only through
      // primitive state events.
      AdjustUIDurationChangeCycles();
    }


    /// <summary>
    /// Amplitude bounds are symmetric around zero at Range in display units. For example, a Range
    /// of 5000 gives ±5.
    /// </summary>
    private void UpdateAmplitudeRangeMinMax() {

      // Setting Maximum below the current Value lowers the Value, and outside initialization the
      // amplitude handler then stores the clamped amplitude in the primitive. The result is
      // truncated, so a Range of 5500 also gives ±5.
      switch( outputMode ) {

        case enOutputMode.Voltage:

          numericUpDownAmplitudePulse1.Maximum = (int)( primitive.Range * 0.001 );
          numericUpDownAmplitudePulse1.Minimum = -numericUpDownAmplitudePulse1.Maximum;

          // Pulse 2 copies pulse 1's limits, so both phases always share the same symmetric range.
          numericUpDownAmplitudePulse2.Maximum = numericUpDownAmplitudePulse1.Maximum;
          numericUpDownAmplitudePulse2.Minimum = -numericUpDownAmplitudePulse1.Maximum;

          break;

        case enOutputMode.Current:

          numericUpDownAmplitudePulse1.Maximum = (int)( primitive.Range * 0.001 );
          numericUpDownAmplitudePulse1.Minimum = -numericUpDownAmplitudePulse1.Maximum;

          numericUpDownAmplitudePulse2.Maximum = numericUpDownAmplitudePulse1.Maximum;
          numericUpDownAmplitudePulse2.Minimum = -numericUpDownAmplitudePulse1.Maximum;

          break;
      }
    }
    /// <summary>
    /// Converts display units back to the primitive's thousandths. For example, 2 becomes 2000.
    /// </summary>
    private void numericUpDownAmplitudePulse1_ValueChanged( object sender, EventArgs e ) {

      // The input is in whole display units; multiplying by 1000 and truncating to int gives the
      // stored thousandths.
      if( initializing == false ) {

        switch( outputMode ) {

          case enOutputMode.Voltage:

            primitive.AmplitudePulse1 = (int)( numericUpDownAmplitudePulse1.Value * 1000 );

            break;

          case enOutputMode.Current:

            primitive.AmplitudePulse1 = (int)( numericUpDownAmplitudePulse1.Value * 1000 );

            break;
        }
      }
    }

    /// <summary>
    /// Same conversion as pulse 1, applied to the second phase.
    /// </summary>
    private void numericUpDownAmplitudePulse2_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        switch( outputMode ) {

          case enOutputMode.Voltage:

            primitive.AmplitudePulse2 = (int)( numericUpDownAmplitudePulse2.Value * 1000 );

            break;

          case enOutputMode.Current:

            primitive.AmplitudePulse2 = (int)( numericUpDownAmplitudePulse2.Value * 1000 );

            break;
        }
      }
    }

    /// <summary>
    /// Snaps a duration to the nearest multiple of Tick, with halves rounded away from zero, and
    /// then clamps it to [min, max]. For example, with Tick 20 a value of 50 gives 2.5 ticks, which
    /// rounds to 3 ticks, so the result is 60. Clamping comes after rounding, so the result can be
    /// off the tick grid only when min or max is off it.
    /// </summary>
    long AdjustDurationRound( decimal value, decimal min, decimal max ) {

      // The value is divided by Tick as a decimal, so a Tick of 0 throws DivideByZeroException.
      long result = (long)( Math.Round( value / primitive.Tick, MidpointRounding.AwayFromZero ) * primitive.Tick );

      // Max is checked before min, so if min ever exceeds max, min wins.
      if( result > max )
        result = (long)max;
      if( result < min )
        result = (long)min;

      return result;
    }

    /// <summary>
    /// Duration edits go through AdjustDurationRound using the control's own limits, and only the
    /// value that is already on the grid is stored.
    /// </summary>
    private void numericUpDownDurationPulse1_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        long value = AdjustDurationRound( numericUpDownDurationPulse1.Value, numericUpDownDurationPulse1.Minimum, numericUpDownDurationPulse1.Maximum );
        // Writing the snapped value back raises ValueChanged again, and that second pass stores it
        // in the primitive. The return keeps the unsnapped value from also being stored.
        if( value != (long)numericUpDownDurationPulse1.Value ) {

          numericUpDownDurationPulse1.Value = value;
          return;
        }

        primitive.DurationPulse1 = (long)numericUpDownDurationPulse1.Value;

        // Phase durations feed the negative-delta limits and the Cycles maximum, so those are
        // recomputed after every stored change.
        InitUIDurationCycles();

        primitive.AdjustMarkerSignalDuration();
      }
    }

    /// <summary>
    /// Same snap, store and recompute sequence as the first phase.
    /// </summary>
    private void numericUpDownDurationPulse2_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        long value = AdjustDurationRound( numericUpDownDurationPulse2.Value, numericUpDownDurationPulse2.Minimum, numericUpDownDurationPulse2.Maximum );
        if( value != (long)numericUpDownDurationPulse2.Value ) {

          numericUpDownDurationPulse2.Value = value;
          return;
        }

        primitive.DurationPulse2 = (long)numericUpDownDurationPulse2.Value;

        InitUIDurationCycles();

        primitive.AdjustMarkerSignalDuration();
      }
    }

    /// <summary>
    /// The pause can be 0 while its delta is non-negative, because its minimum is then 0 rather
    /// than minPulseDuration.
    /// </summary>
    private void numericUpDownDurationPause_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        long value = AdjustDurationRound( numericUpDownDurationPause.Value, numericUpDownDurationPause.Minimum, numericUpDownDurationPause.Maximum );
        if( value != (long)numericUpDownDurationPause.Value ) {

          numericUpDownDurationPause.Value = value;
          return;
        }

        primitive.DurationPause = (long)numericUpDownDurationPause.Value;

        InitUIDurationCycles();

        primitive.AdjustMarkerSignalDuration();
      }
    }

    /// <summary>
    /// When Cycles drops to 1, the change panel is hidden as well as disabled, so per-repeat
    /// settings cannot be edited for a single pulse.
    /// </summary>
    private void numericUpDownCycles_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        // The value is stored before the branch below, which reads it back from the primitive.
        primitive.Cycles = (int)numericUpDownCycles.Value;

        if( primitive.Cycles > 1 ) {

          numericUpDownISI.Enabled = true;
          buttonOpenCloseCyclesUI.Enabled = true;
        }
        else {

          numericUpDownISI.Enabled        = false;
          panelCyclesUI.Visible           = false;
          buttonOpenCloseCyclesUI.Enabled = false;
        }

        // Cycles feeds both the duration minimums and the delta minimums, so all limits are
        // recomputed.
        InitUIDurationCycles();


        primitive.AdjustMarkerSignalDuration();
      }
    }


    /// <summary>
    /// The button is disabled whenever Cycles is 1, so the panel can only be reopened when there
    /// are repeats.
    /// </summary>
    private void buttonOpenCloseListUI_Click( object sender, EventArgs e ) {

      panelCyclesUI.Visible = !panelCyclesUI.Visible;
    }

    /// <summary>
    /// Unlike durations, ISI is not snapped to Tick. A display value of 3 is stored as 3000.
    /// </summary>
    private void numericUpDownISI_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        // The value is cast to long before scaling, so any fractional milliseconds are dropped.
        primitive.ISI = (long)numericUpDownISI.Value * 1000;
      }
    }


    /// <summary>
    /// Amplitude deltas feed no limit in this class, so this handler only stores the value, scaled
    /// by 1000.
    /// </summary>
    private void numericUpDownDeltaAmplitudePulse1_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        switch( outputMode ) {

          case enOutputMode.Voltage:

            primitive.DeltaAmplitudePulse1 = (int)( numericUpDownDeltaAmplitudePulse1.Value * 1000 );

            break;

          case enOutputMode.Current:

            primitive.DeltaAmplitudePulse1 = (int)( numericUpDownDeltaAmplitudePulse1.Value * 1000 );

            break;
        }
      }
    }

    /// <summary>
    /// Same as the pulse 1 delta, for the second phase.
    /// </summary>
    private void numericUpDownDeltaAmplitudePulse2_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        switch( outputMode ) {

          case enOutputMode.Voltage:

            primitive.DeltaAmplitudePulse2 = (int)( numericUpDownDeltaAmplitudePulse2.Value * 1000 );

            break;

          case enOutputMode.Current:

            primitive.DeltaAmplitudePulse2 = (int)( numericUpDownDeltaAmplitudePulse2.Value * 1000 );

            break;
        }
      }
    }

    /// <summary>
    /// A delta is snapped like a duration. Its minimum, set by InitUIDurationCycles, is already a
    /// Tick multiple, so clamping keeps it on the grid.
    /// </summary>
    private void numericUpDownDeltaDurationPulse1_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        long value = AdjustDurationRound( numericUpDownDeltaDurationPulse1.Value, numericUpDownDeltaDurationPulse1.Minimum, numericUpDownDeltaDurationPulse1.Maximum );
        if( value != (long)numericUpDownDeltaDurationPulse1.Value ) {

          numericUpDownDeltaDurationPulse1.Value = value;
          return;
        }

        primitive.DeltaDurationPulse1 = (long)numericUpDownDeltaDurationPulse1.Value;

        // A new delta changes the start-duration minimum and the Cycles maximum, so the limits are
        // rebuilt.
        InitUIDurationCycles();

        primitive.AdjustMarkerSignalDuration();
      }
    }

    /// <summary>
    /// Same sequence as the pulse 1 delta, for the second phase.
    /// </summary>
    private void numericUpDownDeltaDurationPulse2_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        long value = AdjustDurationRound( numericUpDownDeltaDurationPulse2.Value, numericUpDownDeltaDurationPulse2.Minimum, numericUpDownDeltaDurationPulse2.Maximum );
        if( value != (long)numericUpDownDeltaDurationPulse2.Value ) {

          numericUpDownDeltaDurationPulse2.Value = value;
          return;
        }

        primitive.DeltaDurationPulse2 = (long)numericUpDownDeltaDurationPulse2.Value;

        InitUIDurationCycles();

        primitive.AdjustMarkerSignalDuration();
      }
    }

    /// <summary>
    /// Pause deltas follow the same snap-then-store steps as the phase deltas.
    /// </summary>
    private void numericUpDownDeltaDurationPause_ValueChanged( object sender, EventArgs e ) {

      if( initializing == false ) {

        long value = AdjustDurationRound( numericUpDownDeltaDurationPause.Value, numericUpDownDeltaDurationPause.Minimum, numericUpDownDeltaDurationPause.Maximum );
        if( value != (long)numericUpDownDeltaDurationPause.Value ) {

          numericUpDownDeltaDurationPause.Value = value;
          return;
        }

        primitive.DeltaDurationPause = (long)numericUpDownDeltaDurationPause.Value;

        // Unlike the other duration handlers, this one does not call AdjustMarkerSignalDuration.
        InitUIDurationCycles();
      }
    }


    /// <summary>
    /// Recomputes the limits that keep every repeat's durations at or above their floors while the
    /// per-repeat deltas are applied. Call it whenever a duration, a delta or Cycles changes.
    /// </summary>
    private void InitUIDurationCycles() {

      // Raising a Minimum above a control's current Value lifts that Value. Outside
      // initialization, the ValueChanged handler then stores the raised duration and re-enters
      // this method.
      if( primitive.DeltaDurationPulse1 >= 0 ) {

        numericUpDownDurationPulse1.Minimum = minPulseDuration;
      }
      else {

        // With a negative delta, the start value must leave room for Cycles shrinking steps. For
        // example, with Cycles 5, delta -20 and minPulseDuration 20, the minimum is 5*20+20 = 120.
        numericUpDownDurationPulse1.Minimum = -1 * primitive.Cycles * primitive.DeltaDurationPulse1 + minPulseDuration;
      }


      if( primitive.DeltaDurationPause >= 0 ) {

        numericUpDownDurationPause.Minimum = 0;
      }
      else {

        // For example, Cycles 3, pause delta -40 and minPulseDuration 20 give a minimum of 3*40+20
        // = 140.
        numericUpDownDurationPause.Minimum = -1 * primitive.Cycles * primitive.DeltaDurationPause + minPulseDuration;
      }


      if( primitive.DeltaDurationPulse2 >= 0 ) {

        numericUpDownDurationPulse2.Minimum = minPulseDuration;
      }
      else {

        numericUpDownDurationPulse2.Minimum = -1 * primitive.Cycles * primitive.DeltaDurationPulse2 + minPulseDuration;
      }



      // Shrinking durations cap how many repeats fit. With no negative delta, the fixed maxCycles
      // cap applies.
      if( primitive.DeltaDurationPulse1 >= 0 && primitive.DeltaDurationPause >= 0 && primitive.DeltaDurationPulse2 >= 0 ) {

        numericUpDownCycles.Maximum = maxCycles;
      }
      else {

        // For example, DurationPulse1 200, minPulseDuration 20 and delta -40 give -180/-40, which
        // is 4.5 and truncates to 4 repeats.
        long maxCyclesPulse1 = maxCycles;
        if( primitive.DeltaDurationPulse1 < 0 )
          maxCyclesPulse1 = (-1 * ( primitive.DurationPulse1 - minPulseDuration ) / primitive.DeltaDurationPulse1);

        long maxCyclesPause = maxCycles;
        if( primitive.DeltaDurationPause < 0 )
          maxCyclesPause = (-1 * ( primitive.DurationPause ) / primitive.DeltaDurationPause);

        long maxCyclesPulse2 = maxCycles;
        if( primitive.DeltaDurationPulse2 < 0 )
          maxCyclesPulse2 = (-1 * ( primitive.DurationPulse2 - minPulseDuration ) / primitive.DeltaDurationPulse2);

        // At least 1 is kept so the cycles maximum never falls below its designer minimum of 1.
        numericUpDownCycles.Maximum = Math.Max( 1, Math.Min( maxCyclesPulse1, Math.Min( maxCyclesPause, maxCyclesPulse2 ) ) );
      }



      // These are the most negative deltas that still keep every repeat at or above
      // minPulseDuration. With one repeat the whole margin is allowed. With more repeats it is
      // split across them.
      long DurationPulse1MinimumDelta = -1 * ( primitive.DurationPulse1 - minPulseDuration );
      long DurationPauseMinimumDelta  = -1 * ( primitive.DurationPause - minPulseDuration );
      long DurationPulse2MinimumDelta = -1 * ( primitive.DurationPulse2 - minPulseDuration );
      // Dividing by a Cycles value of 1 would give the same result, so this branch only matters
      // for two or more repeats.
      if( primitive.Cycles > 1 ) {

        DurationPulse1MinimumDelta = -1 * ( primitive.DurationPulse1 - minPulseDuration ) / primitive.Cycles;
        DurationPauseMinimumDelta  = -1 * ( primitive.DurationPause - minPulseDuration ) / primitive.Cycles;
        DurationPulse2MinimumDelta = -1 * ( primitive.DurationPulse2 - minPulseDuration ) / primitive.Cycles;
      }


      // Integer division truncates toward zero, so this rounds the limit to a Tick multiple
      // without exceeding the margin. For example, -180/4 = -45, and with Tick 20 that gives -2*20
      // = -40.
      DurationPulse1MinimumDelta = DurationPulse1MinimumDelta / primitive.Tick * primitive.Tick;
      DurationPauseMinimumDelta  = DurationPauseMinimumDelta / primitive.Tick * primitive.Tick;
      DurationPulse2MinimumDelta = DurationPulse2MinimumDelta / primitive.Tick * primitive.Tick;


      // Min with 0 keeps the lower bound from turning positive when a duration already sits below
      // its floor.
      numericUpDownDeltaDurationPulse1.Minimum = Math.Min( DurationPulse1MinimumDelta, 0 );
      numericUpDownDeltaDurationPause.Minimum  = Math.Min( DurationPauseMinimumDelta, 0 );
      numericUpDownDeltaDurationPulse2.Minimum = Math.Min( DurationPulse2MinimumDelta, 0 );
    }

    /// <summary>
    /// Passes this panel's primitive to whoever handles saving defaults. Nothing happens if no
    /// handler is attached.
    /// </summary>
    private void buttonSetDefault_Click( object sender, EventArgs e ) {

      EvtSetDefault?.Invoke( primitive );
    }

    /// <summary>
    /// The icon is not changed here. It only updates when the primitive raises EvtState.
    /// </summary>
    private void toolStripButtonMarker_Click( object sender, EventArgs e ) {

      primitive.ShowDlgSyncSignalDefinition();
    }


    /// <summary>
    /// Shows whether a marker signal is set by swapping the toolbar icon.
    /// </summary>
    private void AdjustUIDurationChangeCycles() {

      if( primitive.MarkerSignal )
        toolStripButtonMarker.Image = global::Branelor.StimulationTool.Properties.Resources.marker_check;
      else
        toolStripButtonMarker.Image = global::Branelor.StimulationTool.Properties.Resources.marker_strikethrough;
    }

    /// <summary>
    /// Reading NumericUpDown.Value commits text the user has typed but not yet confirmed, which
    /// raises ValueChanged and stores it in the primitive. The results themselves are discarded.
    /// </summary>
    internal void ApplyValues() {

      _ = numericUpDownAmplitudePulse1.Value;
      _ = numericUpDownAmplitudePulse2.Value;

      _ = numericUpDownCycles.Value;

      _ = numericUpDownDeltaAmplitudePulse1.Value;
      _ = numericUpDownDeltaAmplitudePulse2.Value;
      _ = numericUpDownDeltaDurationPause.Value;
      _ = numericUpDownDeltaDurationPulse1.Value;
      _ = numericUpDownDeltaDurationPulse2.Value;
      _ = numericUpDownDurationPause.Value;
      _ = numericUpDownDurationPulse1.Value;
      _ = numericUpDownDurationPulse2.Value;

      _ = numericUpDownISI.Value;
    }


    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// components holds toolTip1, which is created with that container. The child controls are
    /// disposed by base.Dispose.
    /// </summary>
    protected override void Dispose( bool disposing ) {

      if( disposing && ( components != null ) ) {

        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    /// Designer-generated. It places the controls, subscribes every ValueChanged and Click handler,
    /// and sets the default ranges (for example Cycles 1 to 10000 and amplitudes ±10000), which the
    /// constructor and InitUIDurationCycles then narrow.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.numericUpDownDeltaAmplitudePulse1 = new System.Windows.Forms.NumericUpDown();
      this.labelDurationCycleMod = new System.Windows.Forms.Label();
      this.numericUpDownDeltaDurationPulse2 = new System.Windows.Forms.NumericUpDown();
      this.labelAmplitudeCycleMod = new System.Windows.Forms.Label();
      this.numericUpDownDeltaDurationPulse1 = new System.Windows.Forms.NumericUpDown();
      this.panelCyclesUI = new System.Windows.Forms.Panel();
      this.numericUpDownDeltaAmplitudePulse2 = new System.Windows.Forms.NumericUpDown();
      this.numericUpDownDeltaDurationPause = new System.Windows.Forms.NumericUpDown();
      this.numericUpDownDurationPulse2 = new System.Windows.Forms.NumericUpDown();
      this.numericUpDownAmplitudePulse1 = new System.Windows.Forms.NumericUpDown();
      this.labelAmplitude = new System.Windows.Forms.Label();
      this.labelDuration = new System.Windows.Forms.Label();
      this.labelISI = new System.Windows.Forms.Label();
      this.labelCycles = new System.Windows.Forms.Label();
      this.numericUpDownISI = new System.Windows.Forms.NumericUpDown();
      this.numericUpDownCycles = new System.Windows.Forms.NumericUpDown();
      this.numericUpDownDurationPause = new System.Windows.Forms.NumericUpDown();
      this.numericUpDownDurationPulse1 = new System.Windows.Forms.NumericUpDown();
      this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
      this.numericUpDownAmplitudePulse2 = new System.Windows.Forms.NumericUpDown();
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.toolStripButtonSaveAsDefault = new System.Windows.Forms.ToolStripButton();
      this.toolStripButtonMarker = new System.Windows.Forms.ToolStripButton();
      this.buttonOpenCloseCyclesUI = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaAmplitudePulse1 )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaDurationPulse2 )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaDurationPulse1 )).BeginInit();
      this.panelCyclesUI.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaAmplitudePulse2 )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaDurationPause )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDurationPulse2 )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownAmplitudePulse1 )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownISI )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownCycles )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDurationPause )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDurationPulse1 )).BeginInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownAmplitudePulse2 )).BeginInit();
      this.toolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // numericUpDownDeltaAmplitudePulse1
      // 
      this.numericUpDownDeltaAmplitudePulse1.Location = new System.Drawing.Point( 105, 12 );
      this.numericUpDownDeltaAmplitudePulse1.Maximum = new decimal( new int[] { 10000, 0, 0, 0 } );
      this.numericUpDownDeltaAmplitudePulse1.Minimum = new decimal( new int[] { 10000, 0, 0, -2147483648 } );
      this.numericUpDownDeltaAmplitudePulse1.Name = "numericUpDownDeltaAmplitudePulse1";
      this.numericUpDownDeltaAmplitudePulse1.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDeltaAmplitudePulse1.TabIndex = 16;
      this.numericUpDownDeltaAmplitudePulse1.ValueChanged += new System.EventHandler( this.numericUpDownDeltaAmplitudePulse1_ValueChanged );
      // 
      // labelDurationCycleMod
      // 
      this.labelDurationCycleMod.AutoSize = true;
      this.labelDurationCycleMod.Location = new System.Drawing.Point( 20, 41 );
      this.labelDurationCycleMod.Name = "labelDurationCycleMod";
      this.labelDurationCycleMod.Size = new System.Drawing.Size( 67, 13 );
      this.labelDurationCycleMod.TabIndex = 23;
      this.labelDurationCycleMod.Text = "Duration [µs]";
      // 
      // numericUpDownDeltaDurationPulse2
      // 
      this.numericUpDownDeltaDurationPulse2.Location = new System.Drawing.Point( 247, 38 );
      this.numericUpDownDeltaDurationPulse2.Maximum = new decimal( new int[] { 100000, 0, 0, 0 } );
      this.numericUpDownDeltaDurationPulse2.Name = "numericUpDownDeltaDurationPulse2";
      this.numericUpDownDeltaDurationPulse2.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDeltaDurationPulse2.TabIndex = 24;
      this.numericUpDownDeltaDurationPulse2.ValueChanged += new System.EventHandler( this.numericUpDownDeltaDurationPulse2_ValueChanged );
      // 
      // labelAmplitudeCycleMod
      // 
      this.labelAmplitudeCycleMod.AutoSize = true;
      this.labelAmplitudeCycleMod.Location = new System.Drawing.Point( 20, 16 );
      this.labelAmplitudeCycleMod.Name = "labelAmplitudeCycleMod";
      this.labelAmplitudeCycleMod.Size = new System.Drawing.Size( 77, 13 );
      this.labelAmplitudeCycleMod.TabIndex = 24;
      this.labelAmplitudeCycleMod.Text = "Amplitude [mV]";
      // 
      // numericUpDownDeltaDurationPulse1
      // 
      this.numericUpDownDeltaDurationPulse1.Location = new System.Drawing.Point( 105, 38 );
      this.numericUpDownDeltaDurationPulse1.Maximum = new decimal( new int[] { 1000000, 0, 0, 0 } );
      this.numericUpDownDeltaDurationPulse1.Name = "numericUpDownDeltaDurationPulse1";
      this.numericUpDownDeltaDurationPulse1.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDeltaDurationPulse1.TabIndex = 18;
      this.numericUpDownDeltaDurationPulse1.ValueChanged += new System.EventHandler( this.numericUpDownDeltaDurationPulse1_ValueChanged );
      // 
      // panelCyclesUI
      // 
      this.panelCyclesUI.BackColor = System.Drawing.Color.PaleTurquoise;
      this.panelCyclesUI.Controls.Add( this.numericUpDownDeltaAmplitudePulse2 );
      this.panelCyclesUI.Controls.Add( this.labelAmplitudeCycleMod );
      this.panelCyclesUI.Controls.Add( this.numericUpDownDeltaAmplitudePulse1 );
      this.panelCyclesUI.Controls.Add( this.labelDurationCycleMod );
      this.panelCyclesUI.Controls.Add( this.numericUpDownDeltaDurationPulse2 );
      this.panelCyclesUI.Controls.Add( this.numericUpDownDeltaDurationPulse1 );
      this.panelCyclesUI.Controls.Add( this.numericUpDownDeltaDurationPause );
      this.panelCyclesUI.Location = new System.Drawing.Point( 0, 122 );
      this.panelCyclesUI.Name = "panelCyclesUI";
      this.panelCyclesUI.Size = new System.Drawing.Size( 340, 67 );
      this.panelCyclesUI.TabIndex = 46;
      // 
      // numericUpDownDeltaAmplitudePulse2
      // 
      this.numericUpDownDeltaAmplitudePulse2.Location = new System.Drawing.Point( 247, 12 );
      this.numericUpDownDeltaAmplitudePulse2.Maximum = new decimal( new int[] { 10000, 0, 0, 0 } );
      this.numericUpDownDeltaAmplitudePulse2.Minimum = new decimal( new int[] { 10000, 0, 0, -2147483648 } );
      this.numericUpDownDeltaAmplitudePulse2.Name = "numericUpDownDeltaAmplitudePulse2";
      this.numericUpDownDeltaAmplitudePulse2.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDeltaAmplitudePulse2.TabIndex = 22;
      this.numericUpDownDeltaAmplitudePulse2.ValueChanged += new System.EventHandler( this.numericUpDownDeltaAmplitudePulse2_ValueChanged );
      // 
      // numericUpDownDeltaDurationPause
      // 
      this.numericUpDownDeltaDurationPause.Location = new System.Drawing.Point( 176, 38 );
      this.numericUpDownDeltaDurationPause.Maximum = new decimal( new int[] { 1000000, 0, 0, 0 } );
      this.numericUpDownDeltaDurationPause.Name = "numericUpDownDeltaDurationPause";
      this.numericUpDownDeltaDurationPause.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDeltaDurationPause.TabIndex = 20;
      this.numericUpDownDeltaDurationPause.ValueChanged += new System.EventHandler( this.numericUpDownDeltaDurationPause_ValueChanged );
      // 
      // numericUpDownDurationPulse2
      // 
      this.numericUpDownDurationPulse2.Location = new System.Drawing.Point( 247, 37 );
      this.numericUpDownDurationPulse2.Maximum = new decimal( new int[] { 1000000, 0, 0, 0 } );
      this.numericUpDownDurationPulse2.Name = "numericUpDownDurationPulse2";
      this.numericUpDownDurationPulse2.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDurationPulse2.TabIndex = 8;
      this.numericUpDownDurationPulse2.ValueChanged += new System.EventHandler( this.numericUpDownDurationPulse2_ValueChanged );
      // 
      // numericUpDownAmplitudePulse1
      // 
      this.numericUpDownAmplitudePulse1.Location = new System.Drawing.Point( 105, 11 );
      this.numericUpDownAmplitudePulse1.Maximum = new decimal( new int[] { 10000, 0, 0, 0 } );
      this.numericUpDownAmplitudePulse1.Minimum = new decimal( new int[] { 10000, 0, 0, -2147483648 } );
      this.numericUpDownAmplitudePulse1.Name = "numericUpDownAmplitudePulse1";
      this.numericUpDownAmplitudePulse1.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownAmplitudePulse1.TabIndex = 0;
      this.numericUpDownAmplitudePulse1.ValueChanged += new System.EventHandler( this.numericUpDownAmplitudePulse1_ValueChanged );
      // 
      // labelAmplitude
      // 
      this.labelAmplitude.AutoSize = true;
      this.labelAmplitude.Location = new System.Drawing.Point( 20, 14 );
      this.labelAmplitude.Name = "labelAmplitude";
      this.labelAmplitude.Size = new System.Drawing.Size( 77, 13 );
      this.labelAmplitude.TabIndex = 45;
      this.labelAmplitude.Text = "Amplitude [mV]";
      // 
      // labelDuration
      // 
      this.labelDuration.AutoSize = true;
      this.labelDuration.Location = new System.Drawing.Point( 20, 40 );
      this.labelDuration.Name = "labelDuration";
      this.labelDuration.Size = new System.Drawing.Size( 67, 13 );
      this.labelDuration.TabIndex = 44;
      this.labelDuration.Text = "Duration [µs]";
      // 
      // labelISI
      // 
      this.labelISI.AutoSize = true;
      this.labelISI.Location = new System.Drawing.Point( 20, 99 );
      this.labelISI.Name = "labelISI";
      this.labelISI.Size = new System.Drawing.Size( 42, 13 );
      this.labelISI.TabIndex = 43;
      this.labelISI.Text = "ISI [ms]";
      // 
      // labelCycles
      // 
      this.labelCycles.AutoSize = true;
      this.labelCycles.Location = new System.Drawing.Point( 20, 74 );
      this.labelCycles.Name = "labelCycles";
      this.labelCycles.Size = new System.Drawing.Size( 38, 13 );
      this.labelCycles.TabIndex = 42;
      this.labelCycles.Text = "Cycles";
      // 
      // numericUpDownISI
      // 
      this.numericUpDownISI.Location = new System.Drawing.Point( 105, 96 );
      this.numericUpDownISI.Maximum = new decimal( new int[] { 2000000, 0, 0, 0 } );
      this.numericUpDownISI.Name = "numericUpDownISI";
      this.numericUpDownISI.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownISI.TabIndex = 14;
      this.numericUpDownISI.ValueChanged += new System.EventHandler( this.numericUpDownISI_ValueChanged );
      // 
      // numericUpDownCycles
      // 
      this.numericUpDownCycles.Location = new System.Drawing.Point( 105, 70 );
      this.numericUpDownCycles.Maximum = new decimal( new int[] { 10000, 0, 0, 0 } );
      this.numericUpDownCycles.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
      this.numericUpDownCycles.Name = "numericUpDownCycles";
      this.numericUpDownCycles.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownCycles.TabIndex = 10;
      this.numericUpDownCycles.Value = new decimal( new int[] { 1, 0, 0, 0 } );
      this.numericUpDownCycles.ValueChanged += new System.EventHandler( this.numericUpDownCycles_ValueChanged );
      // 
      // numericUpDownDurationPause
      // 
      this.numericUpDownDurationPause.Location = new System.Drawing.Point( 176, 37 );
      this.numericUpDownDurationPause.Maximum = new decimal( new int[] { 1000000, 0, 0, 0 } );
      this.numericUpDownDurationPause.Name = "numericUpDownDurationPause";
      this.numericUpDownDurationPause.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDurationPause.TabIndex = 4;
      this.numericUpDownDurationPause.ValueChanged += new System.EventHandler( this.numericUpDownDurationPause_ValueChanged );
      // 
      // numericUpDownDurationPulse1
      // 
      this.numericUpDownDurationPulse1.Location = new System.Drawing.Point( 105, 37 );
      this.numericUpDownDurationPulse1.Maximum = new decimal( new int[] { 1000000, 0, 0, 0 } );
      this.numericUpDownDurationPulse1.Name = "numericUpDownDurationPulse1";
      this.numericUpDownDurationPulse1.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownDurationPulse1.TabIndex = 2;
      this.numericUpDownDurationPulse1.ValueChanged += new System.EventHandler( this.numericUpDownDurationPulse1_ValueChanged );
      // 
      // numericUpDownAmplitudePulse2
      // 
      this.numericUpDownAmplitudePulse2.Location = new System.Drawing.Point( 247, 11 );
      this.numericUpDownAmplitudePulse2.Maximum = new decimal( new int[] { 10000, 0, 0, 0 } );
      this.numericUpDownAmplitudePulse2.Minimum = new decimal( new int[] { 10000, 0, 0, -2147483648 } );
      this.numericUpDownAmplitudePulse2.Name = "numericUpDownAmplitudePulse2";
      this.numericUpDownAmplitudePulse2.Size = new System.Drawing.Size( 65, 20 );
      this.numericUpDownAmplitudePulse2.TabIndex = 6;
      this.numericUpDownAmplitudePulse2.ValueChanged += new System.EventHandler( this.numericUpDownAmplitudePulse2_ValueChanged );
      // 
      // toolStrip
      // 
      this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
      this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
        this.toolStripButtonSaveAsDefault,
        this.toolStripButtonMarker } );
      this.toolStrip.Location = new System.Drawing.Point( 0, 189 );
      this.toolStrip.Name = "toolStrip";
      this.toolStrip.Size = new System.Drawing.Size( 340, 31 );
      this.toolStrip.TabIndex = 50;
      this.toolStrip.Text = "toolStrip";
      // 
      // toolStripButtonSaveAsDefault
      // 
      this.toolStripButtonSaveAsDefault.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonSaveAsDefault.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_save;
      this.toolStripButtonSaveAsDefault.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonSaveAsDefault.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonSaveAsDefault.Name = "toolStripButtonSaveAsDefault";
      this.toolStripButtonSaveAsDefault.Size = new System.Drawing.Size( 28, 28 );
      this.toolStripButtonSaveAsDefault.Text = "toolStripButtonMarker";
      this.toolStripButtonSaveAsDefault.ToolTipText = "Save primitive as default";
      this.toolStripButtonSaveAsDefault.Click += new System.EventHandler( this.buttonSetDefault_Click );
      // 
      // toolStripButtonMarker
      // 
      this.toolStripButtonMarker.Image = global::Branelor.StimulationTool.Properties.Resources.marker_strikethrough;
      this.toolStripButtonMarker.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.toolStripButtonMarker.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonMarker.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonMarker.Name = "toolStripButtonMarker";
      this.toolStripButtonMarker.Size = new System.Drawing.Size( 28, 28 );
      this.toolStripButtonMarker.Tag = "";
      this.toolStripButtonMarker.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.toolStripButtonMarker.ToolTipText = "Set marker signal";
      this.toolStripButtonMarker.Click += new System.EventHandler( this.toolStripButtonMarker_Click );
      // 
      // buttonOpenCloseCyclesUI
      // 
      this.buttonOpenCloseCyclesUI.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.buttonOpenCloseCyclesUI.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonOpenCloseCyclesUI.Image = global::Branelor.StimulationTool.Properties.Resources.open_close;
      this.buttonOpenCloseCyclesUI.Location = new System.Drawing.Point( 176, 69 );
      this.buttonOpenCloseCyclesUI.Name = "buttonOpenCloseCyclesUI";
      this.buttonOpenCloseCyclesUI.Size = new System.Drawing.Size( 28, 22 );
      this.buttonOpenCloseCyclesUI.TabIndex = 12;
      this.toolTip1.SetToolTip( this.buttonOpenCloseCyclesUI, "Open/Close advanced settings" );
      this.buttonOpenCloseCyclesUI.UseVisualStyleBackColor = true;
      this.buttonOpenCloseCyclesUI.Click += new System.EventHandler( this.buttonOpenCloseListUI_Click );
      // 
      // PrimitiveUIBiPhasicPulse
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add( this.toolStrip );
      this.Controls.Add( this.numericUpDownAmplitudePulse2 );
      this.Controls.Add( this.buttonOpenCloseCyclesUI );
      this.Controls.Add( this.panelCyclesUI );
      this.Controls.Add( this.numericUpDownDurationPulse2 );
      this.Controls.Add( this.numericUpDownAmplitudePulse1 );
      this.Controls.Add( this.labelAmplitude );
      this.Controls.Add( this.labelDuration );
      this.Controls.Add( this.labelISI );
      this.Controls.Add( this.labelCycles );
      this.Controls.Add( this.numericUpDownISI );
      this.Controls.Add( this.numericUpDownCycles );
      this.Controls.Add( this.numericUpDownDurationPause );
      this.Controls.Add( this.numericUpDownDurationPulse1 );
      this.Name = "PrimitiveUIBiPhasicPulse";
      this.Size = new System.Drawing.Size( 340, 220 );
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaAmplitudePulse1 )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaDurationPulse2 )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaDurationPulse1 )).EndInit();
      this.panelCyclesUI.ResumeLayout( false );
      this.panelCyclesUI.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaAmplitudePulse2 )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDeltaDurationPause )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDurationPulse2 )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownAmplitudePulse1 )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownISI )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownCycles )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDurationPause )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownDurationPulse1 )).EndInit();
      ((System.ComponentModel.ISupportInitialize)( this.numericUpDownAmplitudePulse2 )).EndInit();
      this.toolStrip.ResumeLayout( false );
      this.toolStrip.PerformLayout();
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Button buttonOpenCloseCyclesUI;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.NumericUpDown numericUpDownDeltaAmplitudePulse1;
    private System.Windows.Forms.Label labelDurationCycleMod;
    private System.Windows.Forms.NumericUpDown numericUpDownDeltaDurationPulse2;
    private System.Windows.Forms.Label labelAmplitudeCycleMod;
    private System.Windows.Forms.NumericUpDown numericUpDownDeltaDurationPulse1;
    /// <summary>
    /// Holds the per-repeat delta controls and their two labels. The toggle button shows or hides
    /// it, and it is forced hidden when Cycles is 1.
    /// </summary>
    private System.Windows.Forms.Panel panelCyclesUI;
    private System.Windows.Forms.NumericUpDown numericUpDownDeltaDurationPause;
    private System.Windows.Forms.NumericUpDown numericUpDownDurationPulse2;
    private System.Windows.Forms.NumericUpDown numericUpDownAmplitudePulse1;
    private System.Windows.Forms.Label labelAmplitude;
    private System.Windows.Forms.Label labelDuration;
    private System.Windows.Forms.Label labelISI;
    private System.Windows.Forms.Label labelCycles;
    private System.Windows.Forms.NumericUpDown numericUpDownISI;
    private System.Windows.Forms.NumericUpDown numericUpDownCycles;
    private System.Windows.Forms.NumericUpDown numericUpDownDurationPause;
    private System.Windows.Forms.NumericUpDown numericUpDownDurationPulse1;
    private System.Windows.Forms.NumericUpDown numericUpDownAmplitudePulse2;
    private System.Windows.Forms.NumericUpDown numericUpDownDeltaAmplitudePulse2;
    private System.Windows.Forms.ToolStrip toolStrip;
    private System.Windows.Forms.ToolStripButton toolStripButtonSaveAsDefault;
    private System.Windows.Forms.ToolStripButton toolStripButtonMarker;
  }
}
