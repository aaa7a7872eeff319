/*
 * Holds the settings of one stimulus output and turns them into signal data. Those settings are an
 * ordered list of waveform primitives bracketed by loop markers, port and start-mode choices, and
 * amplitude scaling. Each change to the primitive list, to a primitive's state, or to
 * AmplitudeFactor, Offset or Loop calls UpdateStimulus. UpdateStimulus rebuilds an unrolled
 * timeline of primitive appearances. When Notify is on and EvtStimulus has a listener, it also
 * raises EvtStimulus with the stimulus, marker and blanking point lists. The timeline backs the
 * time-to-primitive lookups, the marker and blanking data, and the loop overlay. XML persistence
 * goes through Write and WriteStimulus, and parseSettings reads it back with Notify switched off.
 */
namespace Branelor.StimulationTool
{
  using Branelor.InstrumentBase;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Forms;
  using System.Xml;

  /// <summary>
  /// The Tick, Range, Resolution, OutputRestriction and DataAcquisitionTick setters write into the
  /// six waveform defaults without a null check. The constructor therefore creates those defaults
  /// first and only reads these properties while it initializes them.
  /// </summary>
  public class SettingsStimulator : Branelor.InstrumentBase.Settings
  {
    #region Nested Types

    /// <summary>
    /// Handler for EvtResetStarting and EvtResetFinished, which bracket the bulk changes made by
    /// parseSettings and CopySettingsFrom.
    /// </summary>
    public delegate void ResetEventHandler(SettingsStimulator settings);

    /// <summary>
    /// Written to XML by member name and read back with Enum.Parse, so renaming a member makes
    /// previously written files fail to load.
    /// </summary>
    public enum enStartMode
    {
      Manual,
      Event,
      DacqStart,
      DigitalInput,
      Feedback,
    }

    /// <summary>
    /// Stored and persisted only. Its names are also offered as SelectableArtefactSuppressions in
    /// declaration order.
    /// </summary>
    public enum enArtefactSuppression
    {
      None,
      Blanking,
      Dedicated,
      DedicatedAndBlanking,
    }

    public enum enRetriggerAction
    {
      Stop,
      Ignore,
      Restart,
      Gate,
    }

    /// <summary>
    /// One occurrence of a primitive on the unrolled timeline. A primitive inside a loop with
    /// Cycles 3 gets three appearances. Each loop adds a container entry for its start marker,
    /// carrying the whole loop duration, and one for its end marker, carrying the negated duration.
    /// </summary>
    private class PrimitiveAppearance
    {
      public System.Guid PrimitiveID { get; set; }
      public long TimeStamp { get; set; }
      public long Duration { get; set; }
      public bool IsContainerPrimitive { get; set; }

      /// <summary>
      /// A value of -1 for TimeStamp and Duration marks an entry that generatePrimitiveAppearances
      /// has not placed yet. Every entry it returns gets both values assigned.
      /// </summary>
      public PrimitiveAppearance()
      {
        this.PrimitiveID = System.Guid.Empty;
        this.TimeStamp = -1;
        this.Duration = -1;
        this.IsContainerPrimitive = false;
      }

      /// <summary>
      /// Copies all four fields. Used when a loop body's appearances are added once per cycle, so
      /// each cycle owns separate entries whose TimeStamp is then reassigned by the enclosing pass.
      /// </summary>
      public PrimitiveAppearance Clone()
      {
        return new PrimitiveAppearance()
        {
          PrimitiveID = this.PrimitiveID,
          TimeStamp = this.TimeStamp,
          Duration = this.Duration,
          IsContainerPrimitive = this.IsContainerPrimitive,
        };
      }
    }

    /// <summary>
    /// Payload of EvtStimulus. It is built only in UpdateStimulus, after the stimulus data has
    /// passed the output restriction check.
    /// </summary>
    public class StimulusEventArgs : System.EventArgs
    {
      public StimulusEventArgs(int stimulusID, StgSignals stgSignals, enOutputMode outputMode)
      {
        this.StimulusID = stimulusID;
        this.StgSignals = stgSignals;
        this.OutputMode = outputMode;
      }

      public int StimulusID { get; private set; }
      public StgSignals StgSignals { get; private set; }
      public enOutputMode OutputMode { get; private set; }
    }

    public class MarkerPortEventArgs : System.EventArgs
    {
      public MarkerPortEventArgs(int stimulusID, int markerPortID)
      {
        this.StimulusID = stimulusID;
        this.MarkerPortID = markerPortID;
      }

      public int StimulusID { get; private set; }
      public int MarkerPortID { get; private set; }
    }

    public class TriggerPortEventArgs : System.EventArgs
    {
      public TriggerPortEventArgs(int stimulusID, int triggerPortID)
      {
        this.StimulusID = stimulusID;
        this.TriggerPortID = triggerPortID;
      }

      public int StimulusID { get; private set; }
      public int TriggerPortID { get; private set; }
    }

    public class FeedbackPortEventArgs : System.EventArgs
    {
      public FeedbackPortEventArgs(int stimulusID, int feedbackPortID)
      {
        this.StimulusID = stimulusID;
        this.FeedbackPortID = feedbackPortID;
      }

      public int StimulusID { get; private set; }
      public int FeedbackPortID { get; private set; }
    }

    /// <summary>
    /// Carries both values because StartMode and RetriggerAction each raise EvtStartMode with the
    /// current value of the other.
    /// </summary>
    public class StartModeEventArgs : System.EventArgs
    {
      public int StimulusID { get; private set; }
      public enStartMode StartMode { get; private set; }
      public enRetriggerAction RetriggerAction { get; private set; }

      public StartModeEventArgs(int stimulusID, enStartMode startMode, enRetriggerAction retriggerAction)
      {
        this.StimulusID = stimulusID;
        this.StartMode = startMode;
        this.RetriggerAction = retriggerAction;
      }
    }

    public class PrimitiveChangedEventArgs : System.EventArgs
    {
      public PrimitiveChangedEventArgs(PrimitiveBaseCore primitive)
      {
        this.Primitive = primitive;
      }

      public PrimitiveBaseCore Primitive { get; private set; }
    }

    /// <summary>
    /// OutputValid is false when the PositiveRange restriction found a negative stimulus value. In
    /// that case no EvtStimulus was raised for that update.
    /// </summary>
    public class OutputRestrictionEventArgs : System.EventArgs
    {
      public OutputRestrictionEventArgs(bool outputValid)
      {
        this.OutputValid = outputValid;
      }

      public bool OutputValid { get; private set; }
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised at the start of parseSettings and CopySettingsFrom, before Notify is switched off.
    /// </summary>
    public event ResetEventHandler EvtResetStarting;
    /// <summary>
    /// Raised after parseSettings, except when temporaryOnly is set, and at the end of
    /// CopySettingsFrom.
    /// </summary>
    public event ResetEventHandler EvtResetFinished;
    /// <summary>
    /// Raised only by UpdateStimulus, and only while Notify is true.
    /// </summary>
    public event System.Action<StimulusEventArgs> EvtStimulus;
    public event System.Action<MarkerPortEventArgs> EvtMarkerPort;
    public event System.Action<TriggerPortEventArgs> EvtTriggerPort;
    public event System.Action<FeedbackPortEventArgs> EvtFeedbackPort;
    public event System.Action<StartModeEventArgs> EvtStartMode;
    /// <summary>
    /// Raised for primitives added by AddPrimitive, for each primitive in NotifyLoadedPrimitives,
    /// and after a primitive reports a state change. Removing primitives and loading them in
    /// parseSettings do not raise it.
    /// </summary>
    public event System.Action<PrimitiveChangedEventArgs> EvtPrimitiveChanged;
    public event System.Action<OutputRestrictionEventArgs> EvtOutputRestriction;

    #endregion

    #region Members

    /// <summary>
    /// Root element name used by both writers. parseSettings throws if the root element has any
    /// other name.
    /// </summary>
    private const string name = "SettingsStimulator";
    /// <summary>
    /// Written as the Version attribute. parseSettings fills defaults for fields that files below
    /// versions 2, 3, 4 and 7 lack.
    /// </summary>
    private const int WriteVersion = 7;

    /// <summary>
    /// List order is playback order. A Start and an End PrimitiveLoopMarker, linked as
    /// counterparts, enclose the section that repeats Cycles times.
    /// </summary>
    private readonly System.Collections.Generic.List<PrimitiveBaseCore> primitives = new System.Collections.Generic.List<PrimitiveBaseCore>();
    /// <summary>
    /// Unrolled timeline derived from primitives. It is replaced wholesale by UpdateStimulus and
    /// parseSettings and read by the time lookups, the marker and blanking generators, and
    /// ExpandOverlay.
    /// </summary>
    private List<PrimitiveAppearance> primitiveAppearances = new List<PrimitiveAppearance>();
    private enOutputRestriciton outputRestriction;
    private long tick = 0;
    private int resolution = 0;
    private int range = 0;
    private int amplitudeFactor = 0;
    private int offset = 0;
    private int markerPortID = 0;
    private enStartMode startMode = enStartMode.Manual;
    private int triggerPortID = 0;
    private int feedbackPortID = 0;
    private enRetriggerAction retriggerAction = enRetriggerAction.Ignore;
    private bool loop = false;
    /// <summary>
    /// Enum names filled by SetSelectableStartModes. The list object itself is never replaced, so
    /// callers holding it see later updates.
    /// </summary>
    private readonly System.Collections.Generic.List<string> selectableStartModes;
    /// <summary>
    /// Besides being pushed to existing primitives by its setter, it is applied to each primitive
    /// read from XML, but only when it is non-zero.
    /// </summary>
    private long dataAcquisitionTick = 0;
    private bool externalStimulationElectrodeEnabled = false;

    #endregion

    #region Properties

    public PrimitiveArbitrary DefaultPrimitiveArbitrary { get; set; }

    public PrimitiveBiPhasicPulse DefaultPrimitiveBiPhasicPulse { get; set; }

    public PrimitivePositivePulse DefaultPrimitivePositivePulse { get; set; }

    public PrimitiveBiPhasicRamp DefaultPrimitiveBiPhasicRamp { get; set; }

    public PrimitiveConstant DefaultPrimitiveConstant { get; set; }

    public PrimitiveSinus DefaultPrimitiveSinus { get; set; }

    public PrimitiveLoopMarker DefaultPrimitiveLoop { get; set; }

    public string SerialNumber { get; set; }

    public int StimulusID { get; private set; }

    public enStimulatorProtocol StimulatorProtocol { get; set; }

    /// <summary>
    /// The value is passed to the six waveform defaults and to every PrimitiveBase in the list;
    /// loop markers and DefaultPrimitiveLoop are left out. Nothing is regenerated here, so the
    /// positive-range check in UpdateStimulus applies at the next update.
    /// </summary>
    public enOutputRestriciton OutputRestriction
    {
      get { return this.outputRestriction; }
      set
      {
        this.outputRestriction = value;

        this.DefaultPrimitiveArbitrary.OutputRestriction = value;
        this.DefaultPrimitiveBiPhasicPulse.OutputRestriction = value;
        this.DefaultPrimitivePositivePulse.OutputRestriction = value;
        this.DefaultPrimitiveBiPhasicRamp.OutputRestriction = value;
        this.DefaultPrimitiveConstant.OutputRestriction = value;
        this.DefaultPrimitiveSinus.OutputRestriction = value;

        foreach (PrimitiveBaseCore item in this.primitives)
        {
          if (item is PrimitiveBase)
          {
            (item as PrimitiveBase).OutputRestriction = value;
          }
        }
      }
    }

    /// <summary>
    /// Same propagation as OutputRestriction. It runs while parseSettings reads the Tick element,
    /// so it reaches only the primitives present at that moment.
    /// </summary>
    public long Tick
    {
      get { return this.tick; }
      set
      {
        this.tick = value;

        this.DefaultPrimitiveArbitrary.Tick = this.Tick;
        this.DefaultPrimitiveBiPhasicPulse.Tick = this.Tick;
        this.DefaultPrimitivePositivePulse.Tick = this.Tick;
        this.DefaultPrimitiveBiPhasicRamp.Tick = this.Tick;
        this.DefaultPrimitiveConstant.Tick = this.Tick;
        this.DefaultPrimitiveSinus.Tick = this.Tick;

        foreach (PrimitiveBaseCore item in this.primitives)
        {
          if (item is PrimitiveBase)
          {
            (item as PrimitiveBase).Tick = this.Tick;
          }
        }
      }
    }

    /// <summary>
    /// Write-only. The stored copy is reused by parseSettings for primitives created from XML.
    /// </summary>
    public long DataAcquisitionTick
    {
      set
      {
        this.dataAcquisitionTick = value;

        this.DefaultPrimitiveArbitrary.DataAcquisitionTick = value;
        this.DefaultPrimitiveBiPhasicPulse.DataAcquisitionTick = value;
        this.DefaultPrimitivePositivePulse.DataAcquisitionTick = value;
        this.DefaultPrimitiveBiPhasicRamp.DataAcquisitionTick = value;
        this.DefaultPrimitiveConstant.DataAcquisitionTick = value;
        this.DefaultPrimitiveSinus.DataAcquisitionTick = value;

        foreach (PrimitiveBaseCore item in this.primitives)
        {
          if (item is PrimitiveBase)
          {
            (item as PrimitiveBase).DataAcquisitionTick = value;
          }
        }
      }
    }

    /// <summary>
    /// Besides being propagated, Range is the clamp bound in GenerateStimulusData(true): values
    /// above Range become Range, and values below -Range become -Range.
    /// </summary>
    public int Range
    {
      get { return this.range; }
      set
      {
        this.range = value;

        this.DefaultPrimitiveArbitrary.Range = this.Range;
        this.DefaultPrimitiveBiPhasicPulse.Range = this.Range;
        this.DefaultPrimitivePositivePulse.Range = this.Range;
        this.DefaultPrimitiveBiPhasicRamp.Range = this.Range;
        this.DefaultPrimitiveConstant.Range = this.Range;
        this.DefaultPrimitiveSinus.Range = this.Range;

        foreach (PrimitiveBaseCore item in this.primitives)
        {
          if (item is PrimitiveBase)
          {
            (item as PrimitiveBase).Range = this.Range;
          }
        }
      }
    }

    public int Resolution
    {
      get { return this.resolution; }
      set
      {
        this.resolution = value;

        this.DefaultPrimitiveArbitrary.Resolution = this.Resolution;
        this.DefaultPrimitiveBiPhasicPulse.Resolution = this.Resolution;
        this.DefaultPrimitivePositivePulse.Resolution = this.Resolution;
        this.DefaultPrimitiveBiPhasicRamp.Resolution = this.Resolution;
        this.DefaultPrimitiveConstant.Resolution = this.Resolution;
        this.DefaultPrimitiveSinus.Resolution = this.Resolution;

        foreach (PrimitiveBaseCore item in this.primitives)
        {
          if (item is PrimitiveBase)
          {
            (item as PrimitiveBase).Resolution = this.Resolution;
          }
        }
      }
    }

    /// <summary>
    /// Percentage added on top of each value. With factor 50, a value of 1000 becomes 1000 +
    /// 1000*50/100 = 1500. A factor of -100 drives every value to 0.
    /// </summary>
    public int AmplitudeFactor
    {
      get { return this.amplitudeFactor; }
      set
      {
        this.amplitudeFactor = value;
        this.UpdateStimulus();
      }
    }

    /// <summary>
    /// Added after the percentage scaling. With Offset 10, the 1500 above becomes 1510. Points at
    /// Time 0 are excluded from both steps.
    /// </summary>
    public int Offset
    {
      get { return this.offset; }
      set
      {
        this.offset = value;
        this.UpdateStimulus();
      }
    }

    /// <summary>
    /// Passed unchanged into StgSignals.Loop on each UpdateStimulus.
    /// </summary>
    public bool Loop
    {
      get { return this.loop; }
      set
      {
        this.loop = value;
        this.UpdateStimulus();
      }
    }

    /// <summary>
    /// True as soon as any PrimitiveBase in the list has MarkerSignal set. An empty list, or one
    /// holding only loop markers, gives false.
    /// </summary>
    public bool MarkerSignal
    {
      get
      {
        foreach (PrimitiveBaseCore item in this.primitives)
        {
          if (item is PrimitiveBase)
          {
            PrimitiveBase primitive = item as PrimitiveBase;
            if (primitive.MarkerSignal)
            {
              return true;
            }
          }
        }

        return false;
      }
    }

    public System.Collections.Generic.List<int> SelectableMarkerPortIDs { get; internal set; }

    /// <summary>
    /// The event is raised on every assignment, even of an unchanged value, and regardless of
    /// Notify. Loads and copies therefore raise it as well.
    /// </summary>
    public int MarkerPortID
    {
      get { return this.markerPortID; }
      set
      {
        this.markerPortID = value;

        if (EvtMarkerPort != null)
        {
          EvtMarkerPort(new MarkerPortEventArgs(this.StimulusID, this.markerPortID));
        }
      }
    }

    /// <summary>
    /// Builds a new list from the enum names on each call, in declaration order ("None",
    /// "Blanking", ...). Changes made to the returned list are not kept.
    /// </summary>
    public System.Collections.Generic.List<string> SelectableArtefactSuppressions
    {
      get { return new List<string>(System.Enum.GetNames(typeof(enArtefactSuppression))); }
    }

    public enArtefactSuppression ArtefactSuppression { get; internal set; }

    public List<string> SelectableStartModes
    {
      get { return this.selectableStartModes; }
    }

    /// <summary>
    /// Raises EvtStartMode with the new start mode and the current RetriggerAction, even when
    /// Notify is false.
    /// </summary>
    public enStartMode StartMode
    {
      get { return this.startMode; }
      set
      {
        this.startMode = value;

        if (EvtStartMode != null)
        {
          EvtStartMode(new StartModeEventArgs(this.StimulusID, this.startMode, RetriggerAction));
        }
      }
    }

    /// <summary>
    /// Raises the same EvtStartMode as StartMode, carrying the current StartMode together with the
    /// new action.
    /// </summary>
    public enRetriggerAction RetriggerAction
    {
      get { return this.retriggerAction; }
      set
      {
        this.retriggerAction = value;

        if (EvtStartMode != null)
        {
          EvtStartMode(new StartModeEventArgs(this.StimulusID, this.StartMode, retriggerAction));
        }
      }
    }

    public System.Collections.Generic.List<int> SelectableTriggerPortIDs { get; internal set; }

    /// <summary>
    /// Raised without checking Notify, like the other port setters.
    /// </summary>
    public int TriggerPortID
    {
      get { return this.triggerPortID; }
      set
      {
        this.triggerPortID = value;

        if (this.EvtTriggerPort != null)
        {
          this.EvtTriggerPort(new TriggerPortEventArgs(this.StimulusID, this.triggerPortID));
        }
      }
    }

    public System.Collections.Generic.List<int> SelectableFeedbackPortIDs { get; internal set; }

    /// <summary>
    /// parseSettings also assigns this for files below version 4, so loading such a file raises
    /// EvtFeedbackPort.
    /// </summary>
    public int FeedbackPortID
    {
      get { return this.feedbackPortID; }
      set
      {
        this.feedbackPortID = value;

        if (EvtFeedbackPort != null)
        {
          EvtFeedbackPort(new FeedbackPortEventArgs(this.StimulusID, this.feedbackPortID));
        }
      }
    }

    public enOutputMode OutputMode { get; set; }

    public System.Collections.Generic.List<Branelor.InstrumentBase.InfoSite> Sites { get; private set; }

    public bool ExternalStimulationElectrodeEnabled
    {
      get
      {
        return this.externalStimulationElectrodeEnabled;
      }

      set
      {
        this.externalStimulationElectrodeEnabled = value;
      }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    public SettingsStimulator(int stimulusID)
    {
      // At this point no handler can be attached yet, so none of the events raised by the setters
      // below reach anyone.
      this.StimulusID = stimulusID;

      this.Sites = new System.Collections.Generic.List<Branelor.InstrumentBase.InfoSite>();

      // The Loop setter already runs UpdateStimulus. With an empty list it builds an empty
      // appearance timeline, and with no EvtStimulus listener it raises nothing.
      this.Loop = false;

      this.ArtefactSuppression = enArtefactSuppression.None;
      this.StartMode = enStartMode.Manual;

      this.SelectableMarkerPortIDs = new System.Collections.Generic.List<int>();
      // Each stimulus starts on the marker port whose ID equals its own stimulus ID.
      this.MarkerPortID = stimulusID;

      this.selectableStartModes = new System.Collections.Generic.List<string>();

      this.SelectableTriggerPortIDs = new System.Collections.Generic.List<int>();

      this.SelectableFeedbackPortIDs = new System.Collections.Generic.List<int>();

      #region Arbitrary
      // The defaults are templates. AddPrimitive initializes each new primitive from the matching
      // one via DeepCopy, and CopySettingsFrom copies them from another instance.
      this.DefaultPrimitiveArbitrary = new PrimitiveArbitrary();

      // The tick, range and resolution fields still hold 0 here. The real values arrive later
      // through the property setters, which push them into every default.
      this.DefaultPrimitiveArbitrary.Tick = this.Tick;
      this.DefaultPrimitiveArbitrary.Range = this.Range;
      this.DefaultPrimitiveArbitrary.Resolution = this.Resolution;

      this.DefaultPrimitiveArbitrary.MarkerSignal = false;
      this.DefaultPrimitiveArbitrary.MarkerSignalRepeat = false;
      this.DefaultPrimitiveArbitrary.MarkerSignalOffset = 0;
      this.DefaultPrimitiveArbitrary.MarkerSignalDuration = 500;

      this.DefaultPrimitiveArbitrary.Amplitude = 0;
      this.DefaultPrimitiveArbitrary.Cycles = 1;
      this.DefaultPrimitiveArbitrary.ISI = 0;

      this.DefaultPrimitiveArbitrary.DeltaAmplitude = 0;
      #endregion

      #region BiPhasicPulse
      this.DefaultPrimitiveBiPhasicPulse = new PrimitiveBiPhasicPulse();

      this.DefaultPrimitiveBiPhasicPulse.Tick = this.Tick;
      this.DefaultPrimitiveBiPhasicPulse.Range = this.Range;
      this.DefaultPrimitiveBiPhasicPulse.Resolution = this.Resolution;

      this.DefaultPrimitiveBiPhasicPulse.MarkerSignal = false;
      this.DefaultPrimitiveBiPhasicPulse.MarkerSignalRepeat = false;
      this.DefaultPrimitiveBiPhasicPulse.MarkerSignalOffset = 0;
      this.DefaultPrimitiveBiPhasicPulse.MarkerSignalDuration = 500;

      // Two phases of equal magnitude and opposite sign, negative first, each with duration 200
      // and no pause between them.
      this.DefaultPrimitiveBiPhasicPulse.AmplitudePulse1 = -1000000;
      this.DefaultPrimitiveBiPhasicPulse.DurationPulse1 = 200;

      this.DefaultPrimitiveBiPhasicPulse.DurationPause = 0L;

      this.DefaultPrimitiveBiPhasicPulse.AmplitudePulse2 = 1000000;
      this.DefaultPrimitiveBiPhasicPulse.DurationPulse2 = 200;

      this.DefaultPrimitiveBiPhasicPulse.Cycles = 1;
      this.DefaultPrimitiveBiPhasicPulse.ISI = 0L;

      this.DefaultPrimitiveBiPhasicPulse.DeltaAmplitudePulse1 = 0;
      this.DefaultPrimitiveBiPhasicPulse.DeltaDurationPulse1 = 0L;
      this.DefaultPrimitiveBiPhasicPulse.DeltaDurationPause = 0L;
      this.DefaultPrimitiveBiPhasicPulse.DeltaAmplitudePulse2 = 0;
      this.DefaultPrimitiveBiPhasicPulse.DeltaDurationPulse2 = 0L;
      #endregion

      #region PositivePulse
      this.DefaultPrimitivePositivePulse = new PrimitivePositivePulse();

      this.DefaultPrimitivePositivePulse.Tick = this.Tick;
      this.DefaultPrimitivePositivePulse.Range = this.Range;
      this.DefaultPrimitivePositivePulse.Resolution = this.Resolution;

      this.DefaultPrimitivePositivePulse.MarkerSignal = false;
      this.DefaultPrimitivePositivePulse.MarkerSignalRepeat = false;
      this.DefaultPrimitivePositivePulse.MarkerSignalOffset = 0;
      this.DefaultPrimitivePositivePulse.MarkerSignalDuration = 500;

      this.DefaultPrimitivePositivePulse.AmplitudePulse1 = 1000000;
      this.DefaultPrimitivePositivePulse.DurationPulse1 = 1000;

      this.DefaultPrimitivePositivePulse.Cycles = 1;
      this.DefaultPrimitivePositivePulse.ISI = 0L;

      this.DefaultPrimitivePositivePulse.DeltaAmplitudePulse1 = 0;
      this.DefaultPrimitivePositivePulse.DeltaDurationPulse1 = 0L;
      this.DefaultPrimitivePositivePulse.DeltaDurationPause = 0L;
      #endregion

      #region BiPhasicRamp
      this.DefaultPrimitiveBiPhasicRamp = new PrimitiveBiPhasicRamp();

      this.DefaultPrimitiveBiPhasicRamp.Tick = this.Tick;
      this.DefaultPrimitiveBiPhasicRamp.Range = this.Range;
      this.DefaultPrimitiveBiPhasicRamp.Resolution = this.Resolution;

      this.DefaultPrimitiveBiPhasicRamp.MarkerSignal = false;
      this.DefaultPrimitiveBiPhasicRamp.MarkerSignalRepeat = false;
      this.DefaultPrimitiveBiPhasicRamp.MarkerSignalOffset = 0;
      this.DefaultPrimitiveBiPhasicRamp.MarkerSignalDuration = 500;

      this.DefaultPrimitiveBiPhasicRamp.Amplitude = 100000;
      this.DefaultPrimitiveBiPhasicRamp.DurationRamp1 = 1000;
      this.DefaultPrimitiveBiPhasicRamp.DurationPause = 1000;
      this.DefaultPrimitiveBiPhasicRamp.DurationRamp2 = 1000;

      this.DefaultPrimitiveBiPhasicRamp.Cycles = 1;
      this.DefaultPrimitiveBiPhasicRamp.ISI = 0L;

      this.DefaultPrimitiveBiPhasicRamp.DeltaAmplitude = 0;
      this.DefaultPrimitiveBiPhasicRamp.DeltaDurationRamp1 = 0L;
      this.DefaultPrimitiveBiPhasicRamp.DeltaDurationPause = 0L;
      this.DefaultPrimitiveBiPhasicRamp.DeltaDurationRamp2 = 0L;
      #endregion

      #region Constant
      this.DefaultPrimitiveConstant = new PrimitiveConstant();

      this.DefaultPrimitiveConstant.Tick = this.Tick;
      this.DefaultPrimitiveConstant.Range = this.Range;
      this.DefaultPrimitiveConstant.Resolution = this.Resolution;

      this.DefaultPrimitiveConstant.MarkerSignal = false;
      this.DefaultPrimitiveConstant.MarkerSignalRepeat = false;
      this.DefaultPrimitiveConstant.MarkerSignalOffset = 0;
      this.DefaultPrimitiveConstant.MarkerSignalDuration = 500;

      this.DefaultPrimitiveConstant.Amplitude = 0;
      this.DefaultPrimitiveConstant.Length = 10000L;
      #endregion

      #region Sinus
      this.DefaultPrimitiveSinus = new PrimitiveSinus();

      this.DefaultPrimitiveSinus.Tick = this.Tick;
      this.DefaultPrimitiveSinus.Range = this.Range;
      this.DefaultPrimitiveSinus.Resolution = this.Resolution;

      this.DefaultPrimitiveSinus.MarkerSignal = false;
      this.DefaultPrimitiveSinus.MarkerSignalRepeat = false;
      this.DefaultPrimitiveSinus.MarkerSignalOffset = 0;
      this.DefaultPrimitiveSinus.MarkerSignalDuration = 500;

      this.DefaultPrimitiveSinus.Amplitude = 100000;
      this.DefaultPrimitiveSinus.Periode = 1000;
      this.DefaultPrimitiveSinus.Phase = 0;
      this.DefaultPrimitiveSinus.Shift = 0;

      this.DefaultPrimitiveSinus.Cycles = 1;
      this.DefaultPrimitiveSinus.ISI = 0L;

      this.DefaultPrimitiveSinus.DeltaAmplitude = 0;
      this.DefaultPrimitiveSinus.DeltaPeriode = 0L;
      #endregion

      #region LoopMarker
      // The type stays Undefined because AddPrimitive creates a separate Start and End marker and
      // copies these settings into both.
      this.DefaultPrimitiveLoop = new PrimitiveLoopMarker(PrimitiveLoopMarker.enLoopElementType.Undefined);
      this.DefaultPrimitiveLoop.Cycles = 1;
      #endregion
    }
    #endregion

    #region Methods

    /// <summary>
    /// Adds each site whose ID, and with withNameComparison also Name, is not already present.
    /// </summary>
    public void AddSites(System.Collections.Generic.List<Branelor.InstrumentBase.InfoSite> sites, bool withNameComparison)
    {
      foreach (Branelor.InstrumentBase.InfoSite item in sites)
      {
        bool notYetPresent = true;
        foreach (Branelor.InstrumentBase.InfoSite site in this.Sites)
        {
          // Because Sites grows during the outer loop, a duplicate inside the incoming list is
          // also skipped. Two items with ID 3 add one entry; with name comparison, items with ID 3
          // and different names add two.
          bool sameSite = 
            (withNameComparison)
            ? site.ID == item.ID && site.Name == item.Name
            : site.ID == item.ID;

          if (sameSite)
          { // allready added
            notYetPresent = false;
            break;
          }
        }

        if (notYetPresent)
        {
          this.Sites.Add(item);
        }
      }
    }

    /// <summary>
    /// For each given site, the last entry in Sites that matches by ID (and by Name when
    /// withNameComparison is true) is removed. Only one entry is removed per given item, so a list
    /// holding the same ID twice keeps one of them.
    /// </summary>
    public void RemoveSites(System.Collections.Generic.List<Branelor.InstrumentBase.InfoSite> sites, bool withNameComparison)
    {
      foreach (Branelor.InstrumentBase.InfoSite item in sites)
      {
        Branelor.InstrumentBase.InfoSite site = null;
        foreach (Branelor.InstrumentBase.InfoSite s in this.Sites)
        {
          if (withNameComparison)
          {
            if (s.ID == item.ID && s.Name == item.Name)
            {
              site = s;
            }
          }
          else
          {
            if (s.ID == item.ID)
            {
              site = s;
            }
          }
        }

        if (site != null)
        {
          this.Sites.Remove(site);
        }
      }
    }

    /// <summary>
    /// Same single-removal rule as the overload above, matching on ID alone.
    /// </summary>
    public void RemoveSites(System.Collections.Generic.List<int> hardwareChannelIDs)
    {
      foreach (int hardwareChannelID in hardwareChannelIDs)
      {
        Branelor.InstrumentBase.InfoSite site = null;
        foreach (Branelor.InstrumentBase.InfoSite s in this.Sites)
        {
          if (s.ID == hardwareChannelID)
          {
            site = s;
          }
        }

        if (site != null)
        {
          this.Sites.Remove(site);
        }
      }
    }

    public void RemoveSites()
    {
      this.Sites.Clear();
    }

    /// <summary>
    /// IDs are returned in Sites order, including any repeated IDs.
    /// </summary>
    public System.Collections.Generic.List<int> GetSiteIDs()
    {
      System.Collections.Generic.List<int> siteIDs = new System.Collections.Generic.List<int>();
      foreach (Branelor.InstrumentBase.InfoSite site in this.Sites)
      {
        siteIDs.Add(site.ID);
      }

      return siteIDs;
    }

    /// <summary>
    /// Overwrites an existing slot without subscribing to EvtState, raising events or regenerating.
    /// The index must already exist, which is why CopySettingsFrom pads the list with nulls first
    /// and calls NotifyLoadedPrimitives afterwards.
    /// </summary>
    public void SetExistingPrimitive(int index, PrimitiveBaseCore p)
    {
      this.primitives[index] = p;
    }

    /// <summary>
    /// Each call adds one more EvtState subscription per primitive, while RemovePrimitives and
    /// RemovePrimitive each remove one. Regeneration runs once, after all primitives have been
    /// announced.
    /// </summary>
    public void NotifyLoadedPrimitives()
    {
      foreach (PrimitiveBaseCore item in this.primitives)
      {
        item.EvtState += this.onPrimitiveStateChanged;

        if (EvtPrimitiveChanged != null)
        {
          EvtPrimitiveChanged(new PrimitiveChangedEventArgs(item));
        }
      }

      this.UpdateStimulus();
    }

    /// <summary>
    /// Add primitive.
    /// </summary>
    /// <param name="primitiveType">Type of primitive to add.</param>
    public System.Collections.Generic.List<PrimitiveBaseCore> AddPrimitive(int index, enPrimitiveType primitiveType)
    {
      // The new primitives are inserted at index, which must lie between 0 and Count. A type that
      // matches no branch inserts nothing, but regeneration still runs and an empty list is
      // returned.
      System.Collections.Generic.List<PrimitiveBaseCore> addedPrimitives = new System.Collections.Generic.List<PrimitiveBaseCore>();

      if (primitiveType == enPrimitiveType.Arbitrary)
      {
        PrimitiveArbitrary primitive = new PrimitiveArbitrary();
        primitive.DeepCopy(this.DefaultPrimitiveArbitrary);
        addedPrimitives.Add(primitive);
      }
      else if (primitiveType == enPrimitiveType.BiPhasicPulse)
      {
        PrimitiveBiPhasicPulse primitive = new PrimitiveBiPhasicPulse();
        primitive.DeepCopy(this.DefaultPrimitiveBiPhasicPulse);
        addedPrimitives.Add(primitive);
      }
      else if (primitiveType == enPrimitiveType.PositivePulse)
      {
        PrimitivePositivePulse primitive = new PrimitivePositivePulse();
        primitive.DeepCopy(this.DefaultPrimitivePositivePulse);
        addedPrimitives.Add(primitive);
      }

      else if (primitiveType == enPrimitiveType.BiPhasicRamp)
      {
        PrimitiveBiPhasicRamp primitive = new PrimitiveBiPhasicRamp();
        primitive.DeepCopy(this.DefaultPrimitiveBiPhasicRamp);
        addedPrimitives.Add(primitive);
      }
      else if (primitiveType == enPrimitiveType.Constant)
      {
        PrimitiveConstant primitive = new PrimitiveConstant();
        primitive.DeepCopy(this.DefaultPrimitiveConstant);
        addedPrimitives.Add(primitive);
      }
      else if (primitiveType == enPrimitiveType.Sinus)
      {
        PrimitiveSinus primitive = new PrimitiveSinus();
        primitive.DeepCopy(this.DefaultPrimitiveSinus);
        addedPrimitives.Add(primitive);
      }
      else if (primitiveType == enPrimitiveType.Loop)
      {
        // A loop is added as two adjacent markers, Start before End, linked to each other. Until a
        // primitive is moved between them, GenerateStimulusData treats the pair as an empty loop
        // and emits nothing for it.
        PrimitiveLoopMarker primitiveStart = new PrimitiveLoopMarker(PrimitiveLoopMarker.enLoopElementType.Start);
        primitiveStart.DeepCopy(this.DefaultPrimitiveLoop);

        PrimitiveLoopMarker primitiveEnd = new PrimitiveLoopMarker(PrimitiveLoopMarker.enLoopElementType.End);
        primitiveEnd.DeepCopy(this.DefaultPrimitiveLoop);

        primitiveStart.SetCounterPart(primitiveEnd);
        primitiveEnd.SetCounterPart(primitiveStart);

        addedPrimitives.Add(primitiveStart);
        addedPrimitives.Add(primitiveEnd);
      }

      // Inserted before the handlers are attached and the events raised, so EvtPrimitiveChanged
      // listeners already find the new primitives in the list.
      this.primitives.InsertRange(index, addedPrimitives);

      foreach (PrimitiveBaseCore primitive in addedPrimitives)
      {
        primitive.EvtState += this.onPrimitiveStateChanged;

        if (EvtPrimitiveChanged != null)
        {
          EvtPrimitiveChanged(new PrimitiveChangedEventArgs(primitive));
        }
      }

      this.UpdateStimulus();

      return addedPrimitives;
    }

    /// <summary>
    /// Remove primitive.
    /// </summary>
    public void RemovePrimitive(PrimitiveBaseCore primitive)
    {
      if (this.primitiveExists(primitive))
      {
        List<PrimitiveBaseCore> primitivesToRemove = new List<PrimitiveBaseCore>();

        primitivesToRemove.Add(primitive);

        // A loop marker is never removed alone. Its partner, found by matching an ID to
        // CounterPartID, is removed with it, whether the Start or the End marker was passed.
        if (primitive is PrimitiveLoopMarker)
        {
          foreach (PrimitiveBaseCore pbr in this.primitives)
          {
            if (pbr is PrimitiveLoopMarker)
            {
              if ((pbr as PrimitiveLoopMarker).ID == (primitive as PrimitiveLoopMarker).CounterPartID)
              {
                primitivesToRemove.Add(pbr);
                break;
              }
            }
          }
        }

        // Unsubscribing before removal stops later state changes of a removed primitive from
        // triggering UpdateStimulus here.
        foreach (PrimitiveBaseCore p in primitivesToRemove)
        {
          p.EvtState -= this.onPrimitiveStateChanged;
          this.primitives.Remove(p);
        }

        this.UpdateStimulus();
      }
    }

    public void RemovePrimitives()
    {
      foreach (PrimitiveBaseCore primitive in this.primitives)
      {
        primitive.EvtState -= this.onPrimitiveStateChanged;
      }

      this.primitives.Clear();

      this.UpdateStimulus();
    }

    /// <summary>
    /// toIndex counts positions after the primitive has been taken out. Moving A in [A, B, C] to
    /// index 2 gives [B, C, A]. A loop marker moves alone, and its partner stays where it is.
    /// </summary>
    public void MovePrimitive(PrimitiveBaseCore primitive, int toIndex)
    {
      if (this.primitiveExists(primitive))
      {
        this.primitives.Remove(primitive);
        this.primitives.Insert(toIndex, primitive);

        this.UpdateStimulus();
      }
    }

    public int GetPrimitiveCount()
    {
      return this.primitives.Count;
    }

    /// <summary>
    /// Linear search over the list, returning the first primitive with the given ID or null if none
    /// matches.
    /// </summary>
    private PrimitiveBaseCore getPrimitive(System.Guid id)
    {
      foreach (PrimitiveBaseCore primitive in this.primitives)
      {
        if (primitive.ID == id)
        {
          return primitive;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns null when the index is not below Count.
    /// </summary>
    public PrimitiveBaseCore GetPrimitive(int primitiveIndex)
    {
      if (this.primitiveIndexIsValid(primitiveIndex))
      {
        return this.primitives[primitiveIndex];
      }

      return null;
    }

    public PrimitiveBaseCore GetPrimitive(long timeStamp)
    {
      int primitiveIndex = this.GetPrimitiveIndex(timeStamp);

      if (primitiveIndex >= 0 && primitiveIndex < this.primitives.Count)
      {
        return this.primitives[primitiveIndex];
      }

      return null;
    }

    /// <summary>
    /// Scans the unrolled timeline in order and skips loop container entries. It takes the first
    /// appearance whose closed interval [TimeStamp, TimeStamp + Duration] holds timeStamp, then
    /// maps its ID back to a list index. With A on [0,100] and B on [100,150], time 100 returns A's
    /// index. Every cycle of a looped primitive maps to its single list index.
    /// </summary>
    public int GetPrimitiveIndex(long timeStamp)
    {
      foreach (PrimitiveAppearance pa in this.primitiveAppearances)
      {
        if (!pa.IsContainerPrimitive)
        {
          if (pa.TimeStamp <= timeStamp)
          {
            if (pa.TimeStamp + pa.Duration >= timeStamp)
            {
              System.Guid id = pa.PrimitiveID;

              for (int i = 0; i < this.primitives.Count; i++)
              {
                if (this.primitives[i].ID == id)
                {
                  return i;
                }
              }

              // The search ends at the first appearance covering the time. It returns -1 if that
              // appearance's ID is no longer in the list, without trying later appearances.
              break;
            }
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// Returns one (start, end) pair per appearance. A primitive of duration 50 in a two-cycle loop
    /// starting at 100 gives (100,150) and (150,200). A primitive that does not appear gives an
    /// empty list.
    /// </summary>
    public System.Collections.Generic.List<Tuple<long, long>> GetPrimitiveTimeStampsFromTo(PrimitiveBaseCore primitive)
    {
      System.Collections.Generic.List<Tuple<long, long>> primitiveTimeStampsFromTo = new System.Collections.Generic.List<Tuple<long, long>>();

      foreach (PrimitiveAppearance pa in this.primitiveAppearances)
      {
        if (pa.PrimitiveID == primitive.ID)
        {
          primitiveTimeStampsFromTo.Add(new Tuple<long, long>(pa.TimeStamp, pa.TimeStamp + pa.Duration));
        }
      }

      return primitiveTimeStampsFromTo;
    }

    /// <summary>
    /// Checks the unclamped data, so the scaling by AmplitudeFactor and Offset is included. The
    /// loop-end points, whose Value holds Cycles, are checked as well. An empty primitive list
    /// counts as within range.
    /// </summary>
    public bool IsWithinRange(int rangeToCheck)
    {
      bool isWithinRange = true;

      System.Collections.Generic.List<DataPoint> valueList = this.GenerateStimulusData(false);

      foreach (DataPoint dp in valueList)
      {
        if (System.Math.Abs(dp.Value) > rangeToCheck)
        {
          isWithinRange = false;
          break;
        }
      }

      return isWithinRange;
    }

    /// <summary>
    /// Builds the stimulus in two passes. The first finds loops with no PrimitiveBase between the
    /// Start marker and its counterpart. The second emits each primitive's ramp or step points
    /// once, in list order. Loops are not unrolled here: a kept Start marker adds (0,0) and its End
    /// adds (0,Cycles). Points are then scaled and offset in place and, if requested, clamped to
    /// ±Range.
    /// </summary>
    private System.Collections.Generic.List<DataPoint> GenerateStimulusData(bool limitToRange)
    {
      System.Collections.Generic.List<System.Guid> detectedLoopMarkersToRemove = new System.Collections.Generic.List<System.Guid>();

      for (int i = 0; i < this.primitives.Count; i++)
      {
        //Find Start Loops to prevent duplicate creation of data
        bool notifyContents = false;
        if (this.primitives[i] is PrimitiveLoopMarker)
        {
          notifyContents = (this.primitives[i] as PrimitiveLoopMarker).ElementType == PrimitiveLoopMarker.enLoopElementType.Start;
        }

        if (notifyContents)
        {
          System.Guid id = (this.primitives[i] as PrimitiveLoopMarker).ID;
          System.Guid counterPartId = (this.primitives[i] as PrimitiveLoopMarker).CounterPartID;

          bool unnecessaryLoop = true;
          // Walks forward from the Start marker until its counterpart. A nested loop marker
          // neither ends the walk nor counts as content. Reaching the end of the list without a
          // PrimitiveBase also marks the loop empty.
          for (int j = i + 1; j < this.primitives.Count; j++)
          {
            PrimitiveLoopMarker loopStart = (this.primitives[j] as PrimitiveLoopMarker);
            if (loopStart?.ID == counterPartId)
            {
              break;
            }

            if (this.primitives[j] is PrimitiveBase)
            {
              unnecessaryLoop = false;
              break;
            }
          }

          if (unnecessaryLoop)
          {
            detectedLoopMarkersToRemove.Add(id);
            detectedLoopMarkersToRemove.Add(counterPartId);
          }
        }
      }

      System.Collections.Generic.List<DataPoint> stimulusDataList = new System.Collections.Generic.List<DataPoint>();

      for (int i = 0; i < this.primitives.Count; i++)
      {
        System.Collections.Generic.List<DataPoint> valueList = new System.Collections.Generic.List<DataPoint>();
        PrimitiveBase primitiveBase = this.primitives[i] as PrimitiveBase;
        PrimitiveLoopMarker primitiveLoop = this.primitives[i] as PrimitiveLoopMarker;

        if (primitiveBase != null)
        {
          // Any protocol other than Ramp or Step produces no points for the primitive.
          if (this.StimulatorProtocol == enStimulatorProtocol.Ramp)
          {
            valueList.AddRange(primitiveBase.GetAsRamp());
          }
          else if (this.StimulatorProtocol == enStimulatorProtocol.Step)
          {
            valueList.AddRange(primitiveBase.GetAsStep());
          }
        }
        else if (primitiveLoop != null)
        {
          // Markers of empty loops are dropped entirely, so the pair adds no zero-time points to
          // the output.
          if (!detectedLoopMarkersToRemove.Contains(primitiveLoop.ID))
          {
            if (primitiveLoop.ElementType == PrimitiveLoopMarker.enLoopElementType.Start)
            {
              valueList.Add(new DataPoint(0, 0));
            }
            else if (primitiveLoop.ElementType == PrimitiveLoopMarker.enLoopElementType.End)
            {
              valueList.Add(new DataPoint(0, (int)primitiveLoop.Cycles));
            }
          }
        }

        if (valueList.Count > 0)
        {
          stimulusDataList.AddRange(valueList);
        }
      }

      //Add factor and offset after data creation for better Performance
      for (int i = 0; i < stimulusDataList.Count; i++)
      {
        // Points at Time 0 keep their raw Value, so the Cycles count stored in loop-end points is
        // not scaled. With integer values, the percentage term truncates: 7 with factor 50 adds 3,
        // not 3.5.
        if (stimulusDataList[i].Time != 0)
        {
          stimulusDataList[i].Value += (stimulusDataList[i].Value * this.AmplitudeFactor) / 100;
          stimulusDataList[i].Value += this.Offset;
        }
      }

      // Clamping comes after scaling. With Range 1000, a raw 800 at factor 50 becomes 1200 and is
      // then cut to 1000.
      if (limitToRange)
      {
        foreach (DataPoint dp in stimulusDataList)
        {
          if (dp.Value > this.Range)
          {
            dp.Value = this.Range;
          }
          else if (dp.Value < -this.Range)
          {
            dp.Value = -this.Range;
          }
        }
      }

      return stimulusDataList;
    }

    /// <summary>
    /// Follows the unrolled timeline, so a primitive in a loop with Cycles 2 contributes its
    /// GetMarker points twice. Entries whose ID does not resolve to a PrimitiveBase contribute
    /// nothing.
    /// </summary>
    private System.Collections.Generic.List<DataPoint> GenerateMarkerData()
    {
      System.Collections.Generic.List<DataPoint> stimulusMarkerList = new System.Collections.Generic.List<DataPoint>();

      foreach (PrimitiveAppearance pa in this.primitiveAppearances)
      {
        PrimitiveBase primitive = this.getPrimitive(pa.PrimitiveID) as PrimitiveBase;

        if (primitive != null)
        {
          System.Collections.Generic.List<DataPoint> markerList = primitive.GetMarker();
          if (markerList.Count > 0)
          {
            stimulusMarkerList.AddRange(markerList);
          }
        }
      }

      return stimulusMarkerList;
    }

    /// <summary>
    /// Same walk as GenerateMarkerData, collecting each appearance's GetBlank points.
    /// </summary>
    private System.Collections.Generic.List<DataPoint> GenerateBlankingData()
    {
      System.Collections.Generic.List<DataPoint> stimulusBlankingList = new System.Collections.Generic.List<DataPoint>();

      foreach (PrimitiveAppearance pa in this.primitiveAppearances)
      {
        PrimitiveBase primitive = this.getPrimitive(pa.PrimitiveID) as PrimitiveBase;

        if (primitive != null)
        {
          System.Collections.Generic.List<DataPoint> blankingList = primitive.GetBlank();
          if (blankingList.Count > 0)
          {
            stimulusBlankingList.AddRange(blankingList);
          }
        }
      }

      return stimulusBlankingList;
    }

    /// <summary>
    /// The appearance timeline is rebuilt even while Notify is false. This keeps the time lookups,
    /// ExpandOverlay and the marker and blanking data current during loads and copies that suppress
    /// events.
    /// </summary>
    public void UpdateStimulus()
    {
      this.primitiveAppearances = this.generatePrimitiveAppearances(0);

      if (this.Notify)
      {
        if (EvtStimulus != null)
        {
          // Signal generation is skipped entirely unless a listener exists, because it is the
          // costly part.
          System.Collections.Generic.List<DataPoint> sdlWithinRange = this.GenerateStimulusData(true);

          bool outputDataWithinRange = true;
          // Under PositiveRange, the first negative value after clamping shows a blocking message
          // box. EvtOutputRestriction(false) is then raised instead of EvtStimulus. Clamping keeps
          // the sign, so a value of -5 with Range 1000 still fails.
          if (this.outputRestriction == enOutputRestriciton.PositiveRange)
          {
            foreach (DataPoint dataPoint in sdlWithinRange)
            {
              if (dataPoint.Value < 0)
              {
                MessageBox.Show("Output is restricted to positive values. Please check your stimulus definition to eliminate negative output values.");
                outputDataWithinRange = false;
                break;
              }
            }
          }

          // Marker and blanking data are built only when the stimulus is sent, both from the
          // timeline rebuilt at the top of this method.
          if (outputDataWithinRange)
          {
            StgSignals stgSignals = new StgSignals();
            stgSignals.Stimulus = sdlWithinRange;
            stgSignals.Marker = this.GenerateMarkerData();
            stgSignals.Blank = this.GenerateBlankingData();
            stgSignals.Loop = this.Loop;

            EvtStimulus(new StimulusEventArgs(StimulusID, stgSignals, this.OutputMode));

            if (EvtOutputRestriction != null)
            {
              EvtOutputRestriction(new SettingsStimulator.OutputRestrictionEventArgs(true));
            }
          }
          else
          {
            if (EvtOutputRestriction != null)
            {
              EvtOutputRestriction(new SettingsStimulator.OutputRestrictionEventArgs(false));
            }
          }
        }
      }
    }
    #endregion

    #region Private helper functions
    /// <summary>
    /// Builds the full timeline from the first primitive with no limiter; Guid.Empty is the limiter
    /// value that none of the loop marker IDs is expected to carry.
    /// </summary>
    private List<PrimitiveAppearance> generatePrimitiveAppearances(int index)
    {
      return generatePrimitiveAppearances(index, System.Guid.Empty);
    }

    /// <summary>
    /// Recursively unrolls primitives from index onward, stopping at the marker whose ID is
    /// limiterID. Example: [A(100), Start(Cycles 2), B(50), End, C(30)] gives A at 0, a start
    /// container at 100 with Duration 100, B at 100, B at 150, a stop container at 200 with
    /// Duration -100, and C at 200.
    /// </summary>
    private List<PrimitiveAppearance> generatePrimitiveAppearances(int index, System.Guid limiterID)
    {
      System.Collections.Generic.List<PrimitiveAppearance> primitiveAppearances = new List<PrimitiveAppearance>();

      // An index past the end, such as the start of a body right after its last marker, yields an
      // empty timeline.
      if (index < 0 || index >= this.primitives.Count)
      {
        return primitiveAppearances;
      }

      bool loopMarkerStart = false;
      System.Guid primitiveId = System.Guid.Empty;

      for (int j = index; j < this.primitives.Count; j++)
      {
        System.Guid loopMarkerID = System.Guid.Empty;
        long timeStamp = -1;

        PrimitiveLoopMarker primitiveLoopMarker = this.primitives[j] as PrimitiveLoopMarker;
        if (primitiveLoopMarker != null)
        {
          // Reaching the counterpart of the loop this call was asked to unroll ends the body.
          if (primitiveLoopMarker.ID == limiterID)
          {
            break;
          }

          // The End marker of the loop already unrolled ends its skip region. Primitives after it
          // are added normally again.
          if (primitiveLoopMarker.ID == primitiveId)
          {
            loopMarkerStart = false;
            continue;
          }
          else if (!loopMarkerStart)
          {
            // Only the outermost loop seen by this call is handled here. Nested loops are unrolled
            // by the recursive calls on the body.
            loopMarkerStart = true;

            loopMarkerID = primitiveLoopMarker.ID;
            primitiveId = primitiveLoopMarker.CounterPartID;

            timeStamp = 0;

            // The body's length is the sum of its non-container durations, nested repetitions
            // included, and is then multiplied by Cycles. A body of 50 with Cycles 2 gives 100.
            foreach (PrimitiveAppearance primitiveAppearance in this.generatePrimitiveAppearances(j + 1, primitiveId))
            {
              if (!primitiveAppearance.IsContainerPrimitive)
              {
                timeStamp += primitiveAppearance.Duration;
              }
            }
            timeStamp = timeStamp * primitiveLoopMarker.Cycles;

            PrimitiveAppearance primitiveAppearanceStart = new PrimitiveAppearance();
            primitiveAppearanceStart.PrimitiveID = loopMarkerID;
            primitiveAppearanceStart.IsContainerPrimitive = true;
            primitiveAppearanceStart.Duration = timeStamp;
            primitiveAppearances.Add(primitiveAppearanceStart);

            //Generate all primitives repeated by cycle
            for (int cycle = 0; cycle < primitiveLoopMarker.Cycles; cycle++)
            {
              // The body is regenerated for every cycle, so each cycle gets its own appearance
              // objects. Their timestamps are relative to the body and are replaced by the final
              // pass below.
              foreach (PrimitiveAppearance primitiveAppearance in this.generatePrimitiveAppearances(j + 1, primitiveId))
              {
                primitiveAppearances.Add(primitiveAppearance.Clone());
              }
            }

            PrimitiveAppearance primitiveAppearanceStop = new PrimitiveAppearance();
            primitiveAppearanceStop.PrimitiveID = primitiveId;
            primitiveAppearanceStop.IsContainerPrimitive = true;
            // The stop entry carries the negated duration and points at the End marker's ID, which
            // ExpandOverlay uses as the loop limit.
            primitiveAppearanceStop.Duration = -timeStamp;

            primitiveAppearances.Add(primitiveAppearanceStop);
          }
        }

        // While loopMarkerStart is set, primitives belong to the unrolled body and were already
        // added, so adding them here would count them twice.
        if (!loopMarkerStart && this.primitives[j] is PrimitiveBase)
        {
          PrimitiveBase primitiveBase = this.primitives[j] as PrimitiveBase;

          PrimitiveAppearance primitiveAppearance = new PrimitiveAppearance();
          primitiveAppearance.PrimitiveID = primitiveBase.ID;
          primitiveAppearance.Duration = primitiveBase.Duration();
          primitiveAppearance.IsContainerPrimitive = false;

          primitiveAppearances.Add(primitiveAppearance);
        }
      }

      //Calculate TimeStamps for all elements
      long sumTimeStamp = 0;
      // Container entries take the current running time but do not advance it. In the example, the
      // start container and the first B both sit at 100.
      foreach (PrimitiveAppearance primitiveAppearance in primitiveAppearances)
      {
        primitiveAppearance.TimeStamp = sumTimeStamp;
        if (!primitiveAppearance.IsContainerPrimitive)
        {
          sumTimeStamp += primitiveAppearance.Duration;
        }
      }

      return primitiveAppearances;
    }
    #endregion

    #region
    /// <summary>
    /// The timeline is regenerated before EvtPrimitiveChanged is raised, so its listeners see
    /// appearances that reflect the change.
    /// </summary>
    private void onPrimitiveStateChanged(PrimitiveBaseCore.StateEventArgs stateEventArgs)
    {
      this.UpdateStimulus();

      if (EvtPrimitiveChanged != null)
      {
        EvtPrimitiveChanged(new PrimitiveChangedEventArgs(stateEventArgs.Primitive));
      }
    }

    /// <summary>
    /// Stores the enum names by ToString, replacing the previous contents of the same list object.
    /// </summary>
    internal void SetSelectableStartModes(List<enStartMode> selectableStartMode)
    {
      this.selectableStartModes.Clear();

      foreach (var item in selectableStartMode)
      {
        this.selectableStartModes.Add(item.ToString());
      }
    }
    #endregion

    #region Read/Write
    /// <summary>
    /// Writes only the parameters and primitives, not Sites. An empty file name writes nothing and
    /// returns false.
    /// </summary>
    public bool WriteStimulus(string fileName)
    {
      if (fileName.Length != 0)
      {
        var settings = new XmlWriterSettings
        {
          Indent = true,
          IndentChars = "    ",
        };

        using (XmlWriter writer = XmlWriter.Create(fileName, settings))
        {
          writer.WriteStartElement(name);
          writer.WriteAttributeString("Version", WriteVersion.ToString());

          this.writeParameters(writer);

          writer.WriteEndElement();
          writer.Flush();

          writer.Close();
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Unlike WriteStimulus, this also writes Sites and works inside the caller's document, so the
    /// caller owns the writer.
    /// </summary>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);

      writer.WriteAttributeString("Version", WriteVersion.ToString());

      this.writeParameters(writer);

      this.writeSites(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Enums are written by name and numbers with the current culture's ToString. parseSettings
    /// reads them back with Enum.Parse and int.Parse or long.Parse.
    /// </summary>
    private void writeParameters(XmlWriter writer)
    {
      writer.WriteElementString("StimulusID", this.StimulusID.ToString());

      writer.WriteElementString("SerialNumber", this.SerialNumber);

      writer.WriteElementString("StimulatorProtocol", this.StimulatorProtocol.ToString());

      writer.WriteElementString("OutputMode", this.OutputMode.ToString());

      writer.WriteElementString("OutputRestriction", this.OutputRestriction.ToString());

      writer.WriteElementString("Tick", this.Tick.ToString());

      writer.WriteElementString("Range", this.Range.ToString());

      writer.WriteElementString("Resolution", this.Resolution.ToString());

      writer.WriteElementString("AmplitudeFactor", this.AmplitudeFactor.ToString());

      writer.WriteElementString("Offset", this.Offset.ToString());

      writer.WriteElementString("Loop", this.Loop.ToString());

      writer.WriteElementString("MarkerPortID", this.MarkerPortID.ToString());

      writer.WriteElementString("ArtefactSuppression", this.ArtefactSuppression.ToString());

      writer.WriteElementString("StartMode", this.StartMode.ToString());

      writer.WriteElementString("TriggerPortID", this.TriggerPortID.ToString());

      writer.WriteElementString("FeedbackPortID", this.FeedbackPortID.ToString());

      writer.WriteElementString("RetriggerAction", this.RetriggerAction.ToString());

      // Written in lower case, unlike the other booleans. bool.Parse ignores case, so both forms
      // read back.
      writer.WriteElementString("ExternalStimulationElectrodeEnabled", this.ExternalStimulationElectrodeEnabled.ToString().ToLowerInvariant());

      // The Count attribute tells parseSettings how many child elements to read. Each child is
      // named after its PrimitiveType and has its content written by the primitive itself.
      writer.WriteStartElement("Primitives");
      writer.WriteAttributeString("Count", this.primitives.Count.ToString());
      foreach (PrimitiveBaseCore primitive in this.primitives)
      {
        writer.WriteStartElement(primitive.PrimitiveType.ToString());
        primitive.Write(writer);
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    private void writeSites(XmlWriter writer)
    {
      writer.WriteStartElement("Sites");
      writer.WriteAttributeString("Count", this.Sites.Count.ToString());
      foreach (Branelor.InstrumentBase.InfoSite site in this.Sites)
      {
        site.Write(writer);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// File loads keep this instance's StimulusID and SerialNumber (onlyParams). temporaryOnly
    /// skips EvtResetFinished and the final UpdateStimulus. listModeActive forces Loop off.
    /// </summary>
    public void ReadStimulus(string fileName, bool temporaryOnly, bool listModeActive)
    {
      var settings = new XmlReaderSettings();

      using (XmlReader reader = XmlReader.Create(fileName, settings))
      {
        this.parseSettings(reader, true, temporaryOnly, listModeActive);
      }
    }

    /// <summary>
    /// Reads everything, including StimulusID, SerialNumber and Sites, and finishes with
    /// EvtResetFinished and UpdateStimulus.
    /// </summary>
    public void Read(XmlReader reader)
    {
      this.parseSettings(reader, false, false, false);
    }

    /// <summary>
    /// Expects the reader before the root element. Root attributes set Version; defaults for older
    /// versions are applied before the elements are read, so any element present overrides them.
    /// Bad numbers, unknown enum names or a wrong root throw, and in that case Notify stays off.
    /// </summary>
    private void parseSettings(XmlReader reader, bool onlyParams, bool temporaryOnly, bool listModeActive)
    {
      if (EvtResetStarting != null)
      {
        EvtResetStarting(this);
      }

      // With Notify off, the setters below only rebuild the timeline. The port and start-mode
      // events fire anyway because their setters ignore Notify.
      bool notify = this.Notify;
      this.Notify = false;

      reader.Read();

      // The return value is unused. The call's MoveToContent step skips whitespace and
      // declarations, so reader.Name is the root element's name.
      reader.IsStartElement();
      if (name == reader.Name)
      {
        string versionString = reader.GetAttribute("Version");
        if (versionString != null)
        {
          // A missing Version attribute is treated as version 1, so every default below applies.
          this.Version = int.Parse(versionString);
        }
        else
        {
          this.Version = 1;
        }
      }
      else
      {
        throw new System.FieldAccessException("Cannot read SettingsStimulator");
      }

      if (this.Version < 2)
      {
        this.OutputMode = enOutputMode.Voltage;
      }

      if (this.Version < 3)
      {
        this.RetriggerAction = enRetriggerAction.Ignore;
      }

      if (this.Version < 4)
      {
        if (this.SelectableFeedbackPortIDs.Count > 0)
        {
          this.FeedbackPortID = this.SelectableFeedbackPortIDs[0];
        }
        else
        {
          this.FeedbackPortID = 0;
        }
      }

      if (this.Version < 7)
      {
        this.SerialNumber = string.Empty;
      }

      while (reader.Read())
      {
        // Empty elements are skipped, keeping the current value, except Primitives and Sites,
        // which are written as empty elements when Count is 0 and still have to clear the lists.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
        {
          break;
        }
        else if (reader.NodeType == XmlNodeType.Element && (!reader.IsEmptyElement || "Primitives" == reader.Name || "Sites" == reader.Name))
        {
          if ("StimulusID" == reader.Name)
          {
            // With onlyParams the element is still consumed by the loop but ignored, so a stimulus
            // file cannot change this instance's identity.
            if (!onlyParams)
            {
              this.StimulusID = int.Parse(reader.ReadString());
            }
          }
          else if ("SerialNumber" == reader.Name)
          {
            if (!onlyParams)
            {
              this.SerialNumber = reader.ReadString();
            }
          }
          else if ("StimulatorProtocol" == reader.Name)
          {
            this.StimulatorProtocol = (enStimulatorProtocol)Enum.Parse(typeof(enStimulatorProtocol), reader.ReadString());
          }
          else if ("OutputMode" == reader.Name)
          {
            this.OutputMode = (enOutputMode)Enum.Parse(typeof(enOutputMode), reader.ReadString());
          }
          else if ("OutputRestriction" == reader.Name)
          {
            this.OutputRestriction = (enOutputRestriciton)Enum.Parse(typeof(enOutputRestriciton), reader.ReadString());
          }
          else if ("Tick" == reader.Name)
          {
            this.Tick = long.Parse(reader.ReadString());
          }
          else if ("Range" == reader.Name)
          {
            this.Range = int.Parse(reader.ReadString());
          }
          else if ("Resolution" == reader.Name)
          {
            this.Resolution = int.Parse(reader.ReadString());
          }
          else if ("AmplitudeFactor" == reader.Name)
          {
            this.AmplitudeFactor = int.Parse(reader.ReadString());
          }
          else if ("Offset" == reader.Name)
          {
            this.Offset = int.Parse(reader.ReadString());
          }
          else if ("Loop" == reader.Name)
          {
            this.Loop = bool.Parse(reader.ReadString());

            // Assigned after Loop has been set from the file, so in list mode the loaded value
            // never survives.
            if (listModeActive == true)
            { // Disable Looping (sequential pulses) if in listmode
              this.Loop = false;
            }
          }
          else if ("MarkerPortID" == reader.Name)
          {
            this.MarkerPortID = int.Parse(reader.ReadString());
          }
          else if ("ArtefactSuppression" == reader.Name)
          {
            this.ArtefactSuppression = (enArtefactSuppression)Enum.Parse(typeof(enArtefactSuppression), reader.ReadString());
          }
          else if ("StartMode" == reader.Name)
          {
            this.StartMode = (enStartMode)Enum.Parse(typeof(enStartMode), reader.ReadString());
          }
          else if ("TriggerPortID" == reader.Name)
          {
            this.TriggerPortID = int.Parse(reader.ReadString());
          }
          else if ("RetriggerAction" == reader.Name)
          {
            this.RetriggerAction = (enRetriggerAction)Enum.Parse(typeof(enRetriggerAction), reader.ReadString());
          }
          else if ("FeedbackPortID" == reader.Name)
          {
            this.FeedbackPortID = int.Parse(reader.ReadString());
          }
          else if ("ExternalStimulationElectrodeEnabled" == reader.Name)
          {
            this.ExternalStimulationElectrodeEnabled = bool.Parse(reader.ReadString());
          }
          else if ("Primitives" == reader.Name)
          {
            // Clears the list and unsubscribes from the old primitives. With Notify off, this only
            // rebuilds an empty timeline.
            this.RemovePrimitives();
            int count = int.Parse(reader.GetAttribute("Count"));

            for (int i = 0; i < count; i++)
            {
              // Moves to the next node. IsStartElement then skips whitespace so that reader.Name
              // is the child element's name, which is parsed as the primitive type.
              reader.Read();

              reader.IsStartElement();
              PrimitiveBaseCore primitive = null;

              // An element name that is not an enPrimitiveType member makes Enum.Parse throw,
              // which aborts the load.
              enPrimitiveType primitiveType = (enPrimitiveType)Enum.Parse(typeof(enPrimitiveType), reader.Name);

              if (primitiveType == enPrimitiveType.Arbitrary)
              {
                primitive = new PrimitiveArbitrary();
                primitive.Read(reader);

                // The acquisition tick is applied after Read, so a non-zero stored value replaces
                // whatever the file supplied.
                if (this.dataAcquisitionTick != 0)
                {
                  ((PrimitiveArbitrary)primitive).DataAcquisitionTick = this.dataAcquisitionTick;
                }
              }

              else if (primitiveType == enPrimitiveType.BiPhasicRamp)
              {
                primitive = new PrimitiveBiPhasicRamp();
                primitive.Read(reader);

                if (this.dataAcquisitionTick != 0)
                {
                  ((PrimitiveBiPhasicRamp)primitive).DataAcquisitionTick = this.dataAcquisitionTick;
                }
              }
              else if (primitiveType == enPrimitiveType.BiPhasicPulse)
              {
                primitive = new PrimitiveBiPhasicPulse();
                primitive.Read(reader);

                if (this.dataAcquisitionTick != 0)
                {
                  ((PrimitiveBiPhasicPulse)primitive).DataAcquisitionTick = this.dataAcquisitionTick;
                }
              }
              else if (primitiveType == enPrimitiveType.PositivePulse)
              {
                primitive = new PrimitivePositivePulse();
                primitive.Read(reader);

                if (this.dataAcquisitionTick != 0)
                {
                  ((PrimitivePositivePulse)primitive).DataAcquisitionTick = this.dataAcquisitionTick;
                }
              }
              else if (primitiveType == enPrimitiveType.Constant)
              {
                primitive = new PrimitiveConstant();
                primitive.Read(reader);

                if (this.dataAcquisitionTick != 0)
                {
                  ((PrimitiveConstant)primitive).DataAcquisitionTick = this.dataAcquisitionTick;
                }
              }
              else if (primitiveType == enPrimitiveType.Sinus)
              {
                primitive = new PrimitiveSinus();
                primitive.Read(reader);

                if (this.dataAcquisitionTick != 0)
                {
                  ((PrimitiveSinus)primitive).DataAcquisitionTick = this.dataAcquisitionTick;
                }
              }
              else if (primitiveType == enPrimitiveType.Loop)
              {
                // Created as Undefined. Its element type and IDs come from primitive.Read, and the
                // partner link is restored after all primitives are read.
                primitive = new PrimitiveLoopMarker(PrimitiveLoopMarker.enLoopElementType.Undefined);
                primitive.Read(reader);
              }

              if (primitive != null)
              {
                // Primitives loaded here are subscribed to EvtState but not announced through
                // EvtPrimitiveChanged, unlike primitives added with AddPrimitive.
                primitive.EvtState += this.onPrimitiveStateChanged;
                this.primitives.Add(primitive);
              }
            }
          }
          else if ("Sites" == reader.Name)
          {
            // Replaces the current sites with the Count entries read by InfoSite.Read.
            this.Sites.Clear();
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
              InfoSite site = new InfoSite();
              site.Read(reader);
              this.Sites.Add(site);
            }
          }
        }
      }

      // Each Start marker is linked to the first later marker whose ID equals the Start's stored
      // CounterPartID, and the link is set in both directions. A Start with no such marker stays
      // unlinked.
      for (int i = 0; i < this.primitives.Count; i++)
      {
        if ((this.primitives[i] as PrimitiveLoopMarker)?.ElementType == PrimitiveLoopMarker.enLoopElementType.Start)
        {
          for (int j = i + 1; j < this.primitives.Count; j++)
          {
            PrimitiveLoopMarker loopEnd = (this.primitives[j] as PrimitiveLoopMarker);

            System.Guid? endId = loopEnd?.ID;
            System.Guid startId = (this.primitives[i] as PrimitiveLoopMarker).CounterPartID;

            if (endId.HasValue && endId == startId)
            {
              (this.primitives[i] as PrimitiveLoopMarker).SetCounterPart(loopEnd);
              loopEnd.SetCounterPart(this.primitives[i] as PrimitiveLoopMarker);
              break;
            }
          }
        }
      }

      // Rebuilt here because Notify was off and the primitives were added directly, bypassing
      // UpdateStimulus.
      this.primitiveAppearances = this.generatePrimitiveAppearances(0);

      this.Notify = notify;

      // With temporaryOnly, Notify is restored but nothing is pushed; the caller must call
      // UpdateStimulus itself.
      if (!temporaryOnly)
      {
        if (EvtResetFinished != null)
        {
          EvtResetFinished(this);
        }

        this.UpdateStimulus();
      }
    }

    private bool primitiveIndexIsValid(int index)
    {
      if (index < this.primitives.Count)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Membership uses List.Contains, so a primitive equal to one in the list, but not the list's
    /// own object, is also treated as present.
    /// </summary>
    private bool primitiveExists(PrimitiveBaseCore primitive)
    {
      return this.primitives.Contains(primitive);
    }

    /// <summary>
    /// Copies another instance's settings into this one while Notify is off, between
    /// EvtResetStarting and EvtResetFinished. StimulusID is not copied.
    /// </summary>
    internal void CopySettingsFrom(SettingsStimulator rhs)
    {
      if (this.EvtResetStarting != null)
      {
        this.EvtResetStarting(this);
      }

      bool tmpNotify = this.Notify;
      {
        this.Notify = false;
        this.SerialNumber = rhs.SerialNumber;
        // Set on the field only, so it is not pushed into the defaults or the primitives.
        this.dataAcquisitionTick = rhs.dataAcquisitionTick;
        this.AmplitudeFactor = rhs.AmplitudeFactor;
        this.ArtefactSuppression = rhs.ArtefactSuppression;
        this.DefaultPrimitiveArbitrary.DeepCopy(rhs.DefaultPrimitiveArbitrary);
        this.DefaultPrimitiveBiPhasicPulse.DeepCopy(rhs.DefaultPrimitiveBiPhasicPulse);
        this.DefaultPrimitivePositivePulse.DeepCopy(rhs.DefaultPrimitivePositivePulse);
        this.DefaultPrimitiveBiPhasicRamp.DeepCopy(rhs.DefaultPrimitiveBiPhasicRamp);
        this.DefaultPrimitiveConstant.DeepCopy(rhs.DefaultPrimitiveConstant);
        this.DefaultPrimitiveSinus.DeepCopy(rhs.DefaultPrimitiveSinus);
        this.DefaultPrimitiveLoop.DeepCopy(rhs.DefaultPrimitiveLoop);

        // The list is padded with nulls to rhs's count and each slot is then filled with rhs's
        // primitive object. Both instances therefore hold the same primitive instances;
        // NotifyLoadedPrimitives subscribes this instance to their EvtState as well.
        this.RemovePrimitives();
        for (int i = 0; i < rhs.GetPrimitiveCount(); i++)
        {
          this.primitives.Add(null);
        }

        for (int i = 0; i < rhs.GetPrimitiveCount(); i++)
        {
          PrimitiveBaseCore p = rhs.GetPrimitive(i);
          this.SetExistingPrimitive(i, p);
        }
        this.NotifyLoadedPrimitives();

        this.Loop = rhs.Loop;
        this.MarkerPortID = rhs.MarkerPortID;
        this.Offset = rhs.Offset;
        this.OutputMode = rhs.OutputMode;
        this.OutputRestriction = rhs.OutputRestriction;
        this.Range = rhs.Range;
        this.Resolution = rhs.Resolution;
        this.RetriggerAction = rhs.RetriggerAction;
        this.SelectableArtefactSuppressions.Clear();
        this.SelectableArtefactSuppressions.AddRange(rhs.SelectableArtefactSuppressions);
        this.SelectableMarkerPortIDs.Clear();
        this.SelectableMarkerPortIDs.AddRange(rhs.SelectableMarkerPortIDs);
        this.SelectableStartModes.Clear();
        this.selectableStartModes.AddRange(rhs.SelectableStartModes);
        this.SelectableTriggerPortIDs.Clear();
        this.SelectableTriggerPortIDs.AddRange(rhs.SelectableTriggerPortIDs);
        this.SelectableFeedbackPortIDs.Clear();
        this.SelectableFeedbackPortIDs.AddRange(rhs.SelectableFeedbackPortIDs);
        this.Sites.Clear();
        this.Sites.AddRange(rhs.Sites);
        this.StartMode = rhs.StartMode;
        this.StimulatorProtocol = rhs.StimulatorProtocol;
        this.Tick = rhs.Tick;
        this.TriggerPortID = rhs.TriggerPortID;
        this.FeedbackPortID = rhs.FeedbackPortID;
        this.ExternalStimulationElectrodeEnabled = rhs.ExternalStimulationElectrodeEnabled;
      }

      // Notify is restored only after all assignments. The setters and NotifyLoadedPrimitives
      // above therefore rebuilt the timeline but raised no EvtStimulus.
      this.Notify = tmpNotify;

      if (this.EvtResetFinished != null)
      {
        this.EvtResetFinished(this);
      }
    }

    /// <summary>
    /// For a waveform primitive, returns its own overlay. For a loop marker, the End resolves to
    /// its Start. The result then holds one list with one cycle of the loop body: each body
    /// primitive's overlay cycles placed one after another on a running time offset. An unknown ID
    /// gives an empty result.
    /// </summary>
    public List<List<DataPoint>> ExpandOverlay(Guid primitiveID)
    {
      List<List<DataPoint>> expandOverlay = new List<List<DataPoint>>();

      PrimitiveBase primitive = this.getPrimitive(primitiveID) as PrimitiveBase;

      if (primitive != null)
      {
        return primitive.ExpandOverlay();
      }

      PrimitiveLoopMarker loopMarker = this.getPrimitive(primitiveID) as PrimitiveLoopMarker;

      if (loopMarker != null)
      {
        if (loopMarker.ElementType == PrimitiveLoopMarker.enLoopElementType.End)
        {
          loopMarker = this.getPrimitive(loopMarker.CounterPartID) as PrimitiveLoopMarker;
        }

        if (loopMarker != null)
        {
          System.Guid loopID = loopMarker.ID;
          System.Guid limiterID = loopMarker.CounterPartID;

          bool inRange = false;

          System.Collections.Generic.List<int> loopContent = new System.Collections.Generic.List<int>();
          // Collects the timeline indices of the non-container entries between the loop's start
          // container and the stop container carrying the End marker's ID. Nested loop containers
          // are skipped, but their unrolled contents are included.
          for (int i = 0; i < this.primitiveAppearances.Count; i++)
          {
            PrimitiveAppearance primitiveAppearance = this.primitiveAppearances[i];

            if (primitiveAppearance.PrimitiveID == loopID)
            {
              inRange = true;
              continue;
            }
            else if (inRange)
            {
              if (!primitiveAppearance.IsContainerPrimitive && primitiveAppearance.PrimitiveID != limiterID)
              {
                loopContent.Add(i);
              }
              else if (primitiveAppearance.PrimitiveID == limiterID)
              {
                break;
              }
            }
          }

          long timStampOffset = 0;
          // Every outer cycle contributes the same number of entries, so the first Count / Cycles
          // of them form exactly one cycle. For a body of B with Cycles 2, the entries are B, B
          // and only the first B is expanded.
          for (int i = 0; i < (loopContent.Count / loopMarker.Cycles); i++)
          {
            if (expandOverlay.Count == 0)
            {
              expandOverlay.Add(new List<DataPoint>());
            }

            System.Guid primitiveId = this.primitiveAppearances[loopContent[i]].PrimitiveID;
            PrimitiveBase primitiveBase = this.getPrimitive(primitiveId) as PrimitiveBase;

            if (primitiveBase != null)
            {
              System.Collections.Generic.List<List<DataPoint>> overlayData = primitiveBase.ExpandOverlay();

              List<DataPoint> overlayModifiedTimeStamps = new List<DataPoint>();
              foreach (List<DataPoint> overlayCycle in overlayData)
              {
                foreach (DataPoint dataPoint in overlayCycle)
                {
                  overlayModifiedTimeStamps.Add(new DataPoint(timStampOffset + dataPoint.Time, dataPoint.Value));
                }

                // The offset advances by the last point's time of each overlay cycle. Cycles
                // ending at 100 and 100 place the second cycle at 100–200, and the next primitive
                // starts at 200.
                if (overlayCycle.Count > 0)
                {
                  timStampOffset += overlayCycle.Last().Time;
                }
              }

              // All primitives' shifted points are appended to a single list, so the result never
              // holds more than one inner list.
              expandOverlay[0].AddRange(overlayModifiedTimeStamps.GetRange(0, overlayModifiedTimeStamps.Count));
            }
          }
        }
      }

      return expandOverlay;
    }
    #endregion
  }
}
