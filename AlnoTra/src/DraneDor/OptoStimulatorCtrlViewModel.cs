/*
 * Binds the two channels of an opto stimulus pattern, Pattern[0] and Pattern[1] of the held
 * OptoStimulatorProperty, to a WPF view. Each setter writes straight into the model and raises
 * StimulusData1 or StimulusData2, whose getters rebuild the chart series from
 * GenerateUnrolledStimulus. Time fields that have a unit choice go through Units objects that hold
 * a nanosecond value. The view edits them in the selected unit, and the result is snapped to the
 * device time resolution by MakeMultipleOfSampleTime before it is stored. Replacing
 * OptoStimulatorProperty reloads those Units and notifies every bound property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Branelor.DeviceTools;
using AlnoTra.DraneDor;
using GalteLio.UserInteraction;
using SciChart.Charting.Model.DataSeries;
using WpfTools.MVVM;

namespace AlnoTra.DraneDor
{
  internal class OptoStimulatorCtrlViewModel : ViewModelBase
  {
    /// <summary>
    /// Model that every property reads and writes; the constructor creates one and the
    /// OptoStimulatorProperty setter can replace it.
    /// </summary>
    private OptoStimulatorProperty optoStimulatorProperty;
    /// <summary>
    /// Only feeds IsOptoStimulationVisible; it can be set but not read back.
    /// </summary>
    private EnW2100StimulationType stimulationType;
    /// <summary>
    /// The six Units fields cache their pattern values. Their getters read the cache rather than
    /// Pattern, so a change made to Pattern elsewhere shows up only after OptoStimulatorProperty is
    /// reassigned.
    /// </summary>
    private readonly Units durationPulsePause1Units;
    private readonly Units durationPulsePause2Units;
    private readonly Units durationPause1Units;
    private readonly Units durationPause2Units;
    private readonly Units startDelay1Units;
    /// <summary>
    /// Passed to GenerateUnrolledStimulus for channel 1 to decide whether the plot includes the
    /// start delay.
    /// </summary>
    private bool displayStartDelay1;
    private readonly Units startDelay2Units;
    private bool displayStartDelay2;
    /// <summary>
    /// Only drives the sample-rate warning text and its visibility flag.
    /// </summary>
    private decimal _displaySampleRate;
    /// <summary>
    /// Passed to GetAvailableTriggerAS for both the start list and the stop list.
    /// </summary>
    private bool allowFeedbackAsStart;

    public OptoStimulatorProperty OptoStimulatorProperty
    {
      get { return optoStimulatorProperty; }
      set
      {
        // If the new value compares equal, nothing is reloaded or notified.
        if (optoStimulatorProperty == value) return;
        optoStimulatorProperty = value;
        // The Units must be reloaded before the notifications below, because the duration, pause
        // and delay getters read from the Units and not from Pattern. The pattern needs at least
        // two entries.
        durationPulsePause1Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[0].DurationPulsePause;
        durationPulsePause2Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[1].DurationPulsePause;
        durationPause1Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[0].DurationPause;
        durationPause2Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[1].DurationPause;
        startDelay1Units.TimeInNanoSeconds = optoStimulatorProperty.Pattern[0].StartDelay;
        startDelay2Units.TimeInNanoSeconds = optoStimulatorProperty.Pattern[1].StartDelay;
        // Every bound property reads from the replaced model, so all of them are re-notified,
        // including the trigger lists and MaxAmplitude.
        OnChanged("AmplitudePulse1");
        OnChanged("AmplitudePulse2");
        OnChanged("DurationPulse1");
        OnChanged("DurationPulse2");
        OnChanged("DurationPulsePause1");
        OnChanged("DurationPulsePause2");
        OnChanged("DurationPulsePause1Unit");
        OnChanged("DurationPulsePause2Unit");
        OnChanged("StartDelay1");
        OnChanged("StartDelay2");
        OnChanged("AvailableStartDelayUnits1");
        OnChanged("AvailableStartDelayUnits2");
        OnChanged("SelectedStartDelayUnit1");
        OnChanged("SelectedStartDelayUnit2");
        OnChanged("RepeatPulse1");
        OnChanged("RepeatPulse2");
        OnChanged("DurationPause1");
        OnChanged("DurationPause2");
        OnChanged("DurationPause1Unit");
        OnChanged("DurationPause2Unit");
        OnChanged("Repeat1");
        OnChanged("Repeat2");
        OnChanged("ShowDownloadChannel1");
        OnChanged("ShowDownloadChannel2");
        OnChanged("StimulusData1");
        OnChanged("StimulusData2");
        OnChanged("AvailableStartModes");
        OnChanged("StartMode1");
        OnChanged("StartMode2");
        OnChanged("AvailableStopModes");
        OnChanged("StopMode1");
        OnChanged("StopMode2");
        OnChanged("StopImmediatelyAfterLastPulse1");
        OnChanged("StopImmediatelyAfterLastPulse2");
        OnChanged("MaxAmplitude");
      }
    }

    public EnW2100StimulationType StimulationType
    {
      set
      {
        stimulationType = value;
        OnChanged("IsOptoStimulationVisible");
      }
    }

    public System.Windows.Visibility IsOptoStimulationVisible
    {
      get
      {
        return stimulationType == EnW2100StimulationType.Opto ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public bool AllowUserEditSettings
    {
      get { return allowUserEditSettings; }
      set
      {
        allowUserEditSettings = value;
        OnChanged("AllowUserEditSettings");
      }
    }

    public IDataSeries<double, double> StimulusData1
    {
      get
      {
        // A new series is built on every read. It is empty when DownloadChannel1 is false.
        return ConvertStimulusToDataSeries(OptoStimulatorProperty.DownloadChannel1, OptoStimulatorProperty.GenerateUnrolledStimulus(0, DisplayStartDelay1));
      }
    }

    public IDataSeries<double, double> StimulusData2
    {
      get
      {
        return ConvertStimulusToDataSeries(OptoStimulatorProperty.DownloadChannel2, OptoStimulatorProperty.GenerateUnrolledStimulus(1, DisplayStartDelay2));
      }
    }

    public int AmplitudePulse1
    {
      // The amplitude is shown at 1/1,000,000 of the stored value, the same scale as MaxAmplitude.
      // Integer division truncates: a stored 5,500,000 shows as 5, and writing 5 back stores
      // 5,000,000.
      get { return OptoStimulatorProperty.Pattern[0].AmplitudePulse / 1000000; }
      set
      {
        OptoStimulatorProperty.Pattern[0].AmplitudePulse = value * 1000000;
        OnChanged("StimulusData1");
      }
    }

    public int AmplitudePulse2
    {
      get { return OptoStimulatorProperty.Pattern[1].AmplitudePulse / 1000000; }
      set
      {
        OptoStimulatorProperty.Pattern[1].AmplitudePulse = value * 1000000;
        OnChanged("StimulusData2");
      }
    }

    public long DurationPulse1
    {
      // The getter truncates to whole units of 1,000,000, the factor of the "ms" unit. With a
      // resolution of 20,000, an entry of 0 is stored as 20,000 because mustNotBeZero is set, and
      // it still reads back as 0.
      get { return OptoStimulatorProperty.Pattern[0].DurationPulse / 1000000; }
      set
      {
        OptoStimulatorProperty.Pattern[0].DurationPulse = MakeMultipleOfSampleTime(value * 1000 * 1000, true);
        OnChanged("StimulusData1");
      }
    }

    public long DurationPulse2
    {
      get { return OptoStimulatorProperty.Pattern[1].DurationPulse / 1000000; }
      set
      {
        OptoStimulatorProperty.Pattern[1].DurationPulse = MakeMultipleOfSampleTime(value * 1000 * 1000, true);
        OnChanged("StimulusData2");
      }
    }

    public long DurationPulsePause1
    {
      get { return durationPulsePause1Units.Time; }
      // Assigning Time converts the entry from the selected unit to nanoseconds. The snapped value
      // is then written back into the Units so that the displayed Time shows the rounded result,
      // and the pattern gets the same value.
      set
      {
        durationPulsePause1Units.Time = value;
        durationPulsePause1Units.TimeInNanoSeconds = MakeMultipleOfSampleTime(durationPulsePause1Units.TimeInNanoSeconds);

        OptoStimulatorProperty.Pattern[0].DurationPulsePause = durationPulsePause1Units.TimeInNanoSeconds;
        OnChanged("DurationPulsePause1Unit");
        OnChanged("StimulusData1");
      }
    }

    public string DurationPulsePause1Unit
    {
      get { return durationPulsePause1Units.Unit; }
      set
      {
        // Time is reassigned to itself after the unit change, and the resulting nanosecond value
        // goes to the pattern. Unlike the value setter, this path does not snap to the time
        // resolution.
        durationPulsePause1Units.SelectedUnit = value;
        durationPulsePause1Units.Time = durationPulsePause1Units.Time;

        OptoStimulatorProperty.Pattern[0].DurationPulsePause = durationPulsePause1Units.TimeInNanoSeconds;
        OnChanged("DurationPulsePause1");
        OnChanged("StimulusData1");
      }
    }

    public List<string> AvailableDurationPulsePause1Units
    {
      get { return durationPulsePause1Units.UnitNames; }
    }

    public long DurationPulsePause2
    {
      get { return durationPulsePause2Units.Time; }
      set
      {
        durationPulsePause2Units.Time = value;
        durationPulsePause2Units.TimeInNanoSeconds = MakeMultipleOfSampleTime(durationPulsePause2Units.TimeInNanoSeconds);

        OptoStimulatorProperty.Pattern[1].DurationPulsePause = durationPulsePause2Units.TimeInNanoSeconds;
        OnChanged("DurationPulsePause2Unit");
        OnChanged("StimulusData2");
      }
    }

    public string DurationPulsePause2Unit
    {
      get { return durationPulsePause2Units.Unit; }
      set
      {
        durationPulsePause2Units.SelectedUnit = value;
        durationPulsePause2Units.Time = durationPulsePause2Units.Time;

        OptoStimulatorProperty.Pattern[1].DurationPulsePause = durationPulsePause2Units.TimeInNanoSeconds;
        OnChanged("DurationPulsePause2");
        OnChanged("StimulusData2");
      }
    }

    public List<string> AvailableDurationPulsePause2Units
    {
      get { return durationPulsePause2Units.UnitNames; }
    }

    public int RepeatPulse1
    {
      get { return OptoStimulatorProperty.Pattern[0].RepeatPulse; }
      set
      {
        // The equality guard skips both the write and the plot rebuild when nothing has changed.
        if (value == OptoStimulatorProperty.Pattern[0].RepeatPulse) return;
        OptoStimulatorProperty.Pattern[0].RepeatPulse = value;
        OnChanged("StimulusData1");
      }
    }

    public int RepeatPulse2
    {
      get { return OptoStimulatorProperty.Pattern[1].RepeatPulse; }
      set
      {
        if (value == OptoStimulatorProperty.Pattern[1].RepeatPulse) return;
        OptoStimulatorProperty.Pattern[1].RepeatPulse = value;
        OnChanged("StimulusData2");
      }
    }

    public long DurationPause1
    {
      get { return durationPause1Units.Time; }
      set
      {
        durationPause1Units.Time = value;
        durationPause1Units.TimeInNanoSeconds = MakeMultipleOfSampleTime(durationPause1Units.TimeInNanoSeconds);

        OptoStimulatorProperty.Pattern[0].DurationPause = durationPause1Units.TimeInNanoSeconds;
        OnChanged("DurationPause1Unit");
        OnChanged("StimulusData1");
      }
    }

    public string DurationPause1Unit
    {
      get { return durationPause1Units.Unit; }
      set
      {
        durationPause1Units.SelectedUnit = value;
        durationPause1Units.Time = durationPause1Units.Time;
        
        OptoStimulatorProperty.Pattern[0].DurationPause = durationPause1Units.TimeInNanoSeconds;
        OnChanged("DurationPause1");
        OnChanged("StimulusData1");
      }
    }

    public List<string> AvailableDurationPause1Units
    {
      get { return durationPause1Units.UnitNames; }
    }

    public long DurationPause2
    {
      get { return durationPause2Units.Time; }
      set
      {
        durationPause2Units.Time = value;
        durationPause2Units.TimeInNanoSeconds = MakeMultipleOfSampleTime(durationPause2Units.TimeInNanoSeconds);

        OptoStimulatorProperty.Pattern[1].DurationPause = durationPause2Units.TimeInNanoSeconds;
        OnChanged("DurationPause2Unit");
        OnChanged("StimulusData2");
      }
    }

    public string DurationPause2Unit
    {
      get { return durationPause2Units.Unit; }
      set
      {
        durationPause2Units.SelectedUnit = value;
        durationPause2Units.Time = durationPause2Units.Time;

        OptoStimulatorProperty.Pattern[1].DurationPause = durationPause2Units.TimeInNanoSeconds;
        OnChanged("DurationPause2");
        OnChanged("StimulusData2");
      }
    }

    public List<string> AvailableDurationPause2Units
    {
      get { return durationPause2Units.UnitNames; }
    }

    public int Repeat1
    {
      get { return OptoStimulatorProperty.Pattern[0].Repeat; }
      set
      {
        if (value == OptoStimulatorProperty.Pattern[0].Repeat) return;
        OptoStimulatorProperty.Pattern[0].Repeat = value;
        OnChanged("StimulusData1");
      }
    }

    public int Repeat2
    {
      get { return OptoStimulatorProperty.Pattern[1].Repeat; }
      set
      {
        if (value == OptoStimulatorProperty.Pattern[1].Repeat) return;
        OptoStimulatorProperty.Pattern[1].Repeat = value;
        OnChanged("StimulusData2");
      }
    }

    public bool StopImmediatelyAfterLastPulse1
    {
      // This reads the field directly; it is the same object that the OptoStimulatorProperty
      // getter returns.
      get { return optoStimulatorProperty.Pattern[0].StopImmediatelyAfterLastPulse; }
      set
      {
        if (value == optoStimulatorProperty.Pattern[0].StopImmediatelyAfterLastPulse) return;
        optoStimulatorProperty.Pattern[0].StopImmediatelyAfterLastPulse = value;
        OnChanged("StimulusData1");
      }
    }

    public bool StopImmediatelyAfterLastPulse2
    {
      get { return optoStimulatorProperty.Pattern[1].StopImmediatelyAfterLastPulse; }
      set
      {
        if (value == optoStimulatorProperty.Pattern[1].StopImmediatelyAfterLastPulse) return;
        optoStimulatorProperty.Pattern[1].StopImmediatelyAfterLastPulse = value;
        OnChanged("StimulusData2");
      }
    }

    public long StartDelay1
    {
      get { return startDelay1Units.Time; }
      set
      {
        // This has the same convert, snap and store sequence as the duration setters, applied to
        // channel 1's start delay.
        startDelay1Units.Time = value;
        startDelay1Units.TimeInNanoSeconds = MakeMultipleOfSampleTime(startDelay1Units.TimeInNanoSeconds);

        optoStimulatorProperty.Pattern[0].StartDelay = startDelay1Units.TimeInNanoSeconds;
        OnChanged("SelectedStartDelayUnit1");
        OnChanged("StimulusData1");
      }
    }

    public List<string> AvailableStartDelayUnits1
    {
      get { return startDelay1Units.UnitNames; }
    }

    public string SelectedStartDelayUnit1
    {
      get => startDelay1Units.Unit;
      set
      {
        // Only "µs" is snapped here. The Time is scaled ×1000 to nanoseconds, rounded, then
        // divided back with integer division. With a resolution of 20,000: 35 µs → 35,000 →
        // (35,000+10,000)/20,000 = 2 → 40,000 → 40 µs. Other units reassign Time unchanged.
        startDelay1Units.SelectedUnit = value;
        if (value == "µs")
        {
          startDelay1Units.Time = (MakeMultipleOfSampleTime(startDelay1Units.Time * 1000) / 1000);
        }
        else
        {
          startDelay1Units.Time = startDelay1Units.Time;
        }

        optoStimulatorProperty.Pattern[0].StartDelay = startDelay1Units.TimeInNanoSeconds;
        OnChanged("StartDelay1");
        OnChanged("StimulusData1");
      }
    }

    public bool DisplayStartDelay1
    {
      // Toggling this only re-plots channel 1. The pattern's StartDelay is unaffected.
      get => displayStartDelay1;
      set
      {
        displayStartDelay1 = value;
        OnChanged("StimulusData1");
      }
    }

    public long StartDelay2
    {
      get { return startDelay2Units.Time; }
      set
      {
        startDelay2Units.Time = value;
        startDelay2Units.TimeInNanoSeconds = MakeMultipleOfSampleTime(startDelay2Units.TimeInNanoSeconds);

        optoStimulatorProperty.Pattern[1].StartDelay = startDelay2Units.TimeInNanoSeconds;
        OnChanged("SelectedStartDelayUnit2");
        OnChanged("StimulusData2");
      }
    }

    public List<string> AvailableStartDelayUnits2
    {
      get { return startDelay2Units.UnitNames; }
    }

    public string SelectedStartDelayUnit2
    {
      get => startDelay2Units.Unit;
      set
      {
        startDelay2Units.SelectedUnit = value;
        if (value == "µs")
        {
          startDelay2Units.Time = (MakeMultipleOfSampleTime(startDelay2Units.Time * 1000) / 1000);
        }
        else
        {
          startDelay2Units.Time = startDelay2Units.Time;
        }

        optoStimulatorProperty.Pattern[1].StartDelay = startDelay2Units.TimeInNanoSeconds;
        OnChanged("StartDelay2");
        OnChanged("StimulusData2");
      }
    }

    public bool DisplayStartDelay2
    {
      get => displayStartDelay2;
      set
      {
        displayStartDelay2 = value;
        OnChanged("StimulusData2");
      }
    }

    public List<string> AvailableStartModes
    {
      get
      {
        // Both start and stop lists come from the channel-0 triggers, and the channel-2 modes are
        // chosen from these same lists.
        return optoStimulatorProperty.StartTrigger[0].GetAvailableTriggerAS(allowFeedbackAsStart);
      }
    }

    public string StartMode1
    {
      get
      {
        return optoStimulatorProperty.StartTrigger[0].GetSelectedTriggerAS();
      }
      // These trigger setters raise no change notification, so the plot and the lists are not
      // refreshed when they change.
      set
      {
        optoStimulatorProperty.StartTrigger[0].SetTriggerFromString(value);
      }
    }

    public string StartMode2
    {
      get
      {
        return optoStimulatorProperty.StartTrigger[1].GetSelectedTriggerAS();
      }
      set
      {
        optoStimulatorProperty.StartTrigger[1].SetTriggerFromString(value);
      }
    }

    public List<string> AvailableStopModes
    {
      get
      {
        return optoStimulatorProperty.StopTrigger[0].GetAvailableTriggerAS(allowFeedbackAsStart);
      }
    }

    public string StopMode1
    {
      get
      {
        return optoStimulatorProperty.StopTrigger[0].GetSelectedTriggerAS();
      }
      set
      {
        optoStimulatorProperty.StopTrigger[0].SetTriggerFromString(value);
      }
    }

    public string StopMode2
    {
      get
      {
        return optoStimulatorProperty.StopTrigger[1].GetSelectedTriggerAS();
      }
      set
      {
        optoStimulatorProperty.StopTrigger[1].SetTriggerFromString(value);
      }
    }
        

    /// <summary>
    /// New view models start with editing allowed.
    /// </summary>
    private bool allowUserEditSettings = true;

    public OptoStimulatorCtrlViewModel()
    {
      // Setup mirrors the OptoStimulatorProperty setter without its notifications. The Units must
      // exist before they are loaded from a fresh model's first two patterns. Assigning
      // DisplayStartDelay1 and DisplayStartDelay2 through their properties raises StimulusData
      // notices.
      optoStimulatorProperty = new OptoStimulatorProperty();
      durationPulsePause1Units = BuildDurationPulsePauseUnits();
      durationPulsePause2Units = BuildDurationPulsePauseUnits();
      durationPause1Units = BuildDurationPauseUnits();
      durationPause2Units = BuildDurationPauseUnits();
      startDelay1Units = BuildStartDelayUnits();
      startDelay2Units = BuildStartDelayUnits();
      durationPulsePause1Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[0].DurationPulsePause;
      durationPulsePause2Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[1].DurationPulsePause;
      durationPause1Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[0].DurationPause;
      durationPause2Units.TimeInNanoSeconds = OptoStimulatorProperty.Pattern[1].DurationPause;
      startDelay1Units.TimeInNanoSeconds = optoStimulatorProperty.Pattern[0].StartDelay;
      startDelay2Units.TimeInNanoSeconds = optoStimulatorProperty.Pattern[1].StartDelay;
      DisplayStartDelay1 = true;
      DisplayStartDelay2 = true;
      allowFeedbackAsStart = true;
    }

    private Units BuildDurationPulsePauseUnits()
    {
      // Each factor is nanoseconds per unit, for example "min" = 60 × 1,000,000,000. Each channel
      // gets its own Units instance, so unit choices for channel 1 and channel 2 do not affect
      // each other.
      Units units = new Units();
      units.Add(new Unit("min", 60 * 1000000000L));
      units.Add(new Unit("s", 1000000000L));
      units.Add(new Unit("ms", 1000000L));
      return units;
    }

    private Units BuildDurationPauseUnits()
    {
      // Pauses add hours on top of the pulse-pause units.
      Units units = new Units();
      units.Add(new Unit("h", 60 * 60 * 1000000000L));
      units.Add(new Unit("min", 60 * 1000000000L));
      units.Add(new Unit("s", 1000000000L));
      units.Add(new Unit("ms", 1000000L));
      return units;
    }

    private Units BuildStartDelayUnits()
    {
      // Start delay is the only quantity offered in "µs", which is why only that unit gets the
      // extra snapping in the SelectedStartDelayUnit setters.
      Units units = new Units();
      units.Add(new Unit("min", 60 * 1000000000L));
      units.Add(new Unit("s", 1000000000L));
      units.Add(new Unit("ms", 1000000L));
      units.Add(new Unit("µs", 1000L));
      return units;
    }

    public bool ShowDownloadChannel1
    {
      get { return OptoStimulatorProperty.DownloadChannel1; }
      set
      {
        // The flag also decides whether ConvertStimulusToDataSeries produces any points for
        // channel 1.
        if (value == OptoStimulatorProperty.DownloadChannel1) return;
        OptoStimulatorProperty.DownloadChannel1 = value;
        OnChanged("StimulusData1");
      }
    }

    public bool ShowDownloadChannel2
    {
      get { return OptoStimulatorProperty.DownloadChannel2; }
      set
      {
        if (value == OptoStimulatorProperty.DownloadChannel2) return;
        OptoStimulatorProperty.DownloadChannel2 = value;
        OnChanged("StimulusData2");
      }
    }

    public long MinAmplitude { get { return 0; } }

    /// <summary>
    /// This uses the same ÷1,000,000 scale as AmplitudePulse1 and AmplitudePulse2, so the two
    /// bounds match the displayed amplitude.
    /// </summary>
    public long MaxAmplitude { get { return optoStimulatorProperty.CurrentRangeInNanoAmp / 1000000; } }

    /// <summary>
    /// The sampling rate of the device used for opto stimulation.
    /// </summary>
    public decimal DisplaySampleRate
    {
      get => _displaySampleRate;
      set
      {
        _displaySampleRate = value;

        OnChanged(nameof(DisplaySampleRate));
        OnChanged(nameof(DisplaySampleRateWarning));
        OnChanged(nameof(ShowSampleRateWarning));
      }
    }

    /// <summary>
    /// 1000 / rate gives milliseconds per sample, so a rate of 500 gives 2 ms.
    /// </summary>
    public string DisplaySampleRateWarning => $"If you use the Stimulator events, make sure that the pulse length is greater than {1000 / DisplaySampleRate} ms (the time of one sample), otherwise events may be missed.";

    /// <summary>
    /// From the formula above, at 1000 or below one sample lasts at least 1 ms.
    /// </summary>
    public bool ShowSampleRateWarning => _displaySampleRate <= 1000;

    private IDataSeries<double, double> ConvertStimulusToDataSeries(bool downloadChannel, Tuple<List<long>, List<int>> stimulus)
    {
      // Item1 holds segment durations and Item2 holds levels. Both are divided by 1e6, so x is on
      // the same scale as DurationPulse. Item2 must be non-empty and at least as long as Item1.
      IDataSeries<double, double> series = new XyDataSeries<double, double>();

      if (downloadChannel)
      {
        // A leading zero point just before t = 0 and a trailing zero just after the end pin the
        // trace to zero on both sides.
        series.Append(-1e-6, new double[] { 0 });

        List<double> x = new List<double>();
        List<double> y = new List<double>();
        double t = 0;
        // Each level is placed at the start time of its segment, and a final point repeats the
        // last level at the end time. For durations [1e6, 2e6] and levels [5e6, 0], x is [0, 1, 3]
        // and y is [5, 0, 0].
        for (int i = 0; i < stimulus.Item1.Count; i++)
        {
          x.Add(t);
          y.Add(stimulus.Item2[i] / 1e6);
          t += stimulus.Item1[i] / 1e6;
        }
        x.Add(t);
        y.Add(stimulus.Item2.Last() / 1e6);
        series.Append(x, new[] { y });

        series.Append(t + 1e-6, new double[] { 0 });
      }

      return series;
    }

    private long MakeMultipleOfSampleTime(long time, bool mustNotBeZero = false)
    {
      // A resolution of 0 turns snapping off and returns the input unchanged.
      if (optoStimulatorProperty.TimeResolutionInNanoSeconds == 0) return time;

      long rest = time % optoStimulatorProperty.TimeResolutionInNanoSeconds;
      
      // Rounds to the nearest multiple, with halves rounding up, and leaves exact multiples as
      // they are. With a resolution of 20,000: 30,000 → 40,000/20,000 = 2 → 40,000; 29,999 →
      // 39,999/20,000 = 1 → 20,000; 0 → 0.
      long timeResult = rest != 0 || time == 0 ? ((time + optoStimulatorProperty.TimeResolutionInNanoSeconds / 2) / optoStimulatorProperty.TimeResolutionInNanoSeconds) * optoStimulatorProperty.TimeResolutionInNanoSeconds: time;

      // Callers that need a non-zero length, such as the pulse-duration setters, get one
      // resolution step instead of 0.
      if (timeResult == 0 && mustNotBeZero)
      {
        timeResult = optoStimulatorProperty.TimeResolutionInNanoSeconds;
      }

      return timeResult;
    }

    public void SetFeedbackAsStartModeEnabled(bool feedbackAsStartModeEnabled)
    {
      // Only the flag is stored. AvailableStartModes and AvailableStopModes pick it up the next
      // time they are read, for example after OptoStimulatorProperty is reassigned.
      allowFeedbackAsStart = feedbackAsStartModeEnabled;
    }
  }
}
