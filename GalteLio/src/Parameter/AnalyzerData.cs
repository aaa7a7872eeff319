/*
 * Holds digital-output stimulus settings: lines of pulses with optional row repeats, groups of
 * begin/end/repeat values, a global repeat flag and a start trigger. Text-facing properties parse
 * user input into the nullable typed values and are excluded from YAXLib serialization, so only
 * the typed values are stored. A pulse duration is accepted only while duration times unit factor
 * is a multiple of 20.
 */
namespace GalteLio.Parameter
{
  public class StimulusInfo
  {
    public System.Collections.Generic.List<DigitalOutPulseLine> DigitalOutPulseLines { get; set; }
    public System.Collections.Generic.List<GroupInfo> Groups { get; set; }
    public bool GlobalRepeat { get; set; }

    public EnStartStopTrigger StartTrigger { get; set; }
  }

  public class GroupInfo
  {
    public GroupInfo() { }

    public GroupInfo(int begin, int? end, int? repeat)
    {
      Begin = begin;
      End = end;
      Repeat = repeat;
    }

    public int Begin { get; set; }
    public int? End { get; set; }
    public int? Repeat { get; set; }
  }

  public class DigitalOutPulseLine
  {
    public DigitalOutPulseLine()
    {
      // Every new line starts with three default pulses.
      DigitalOutPulses = new System.Collections.Generic.List<DigitalOutPulse>{new DigitalOutPulse(), new DigitalOutPulse(), new DigitalOutPulse()};
    }

    public System.Collections.Generic.List<DigitalOutPulse> DigitalOutPulses { get; set; }
    public int? RowRepeat { get; set; }

    [YAXLib.YAXDontSerialize]
    public string RowRepeatString
    {
      get
      {
        return RowRepeat != null ? RowRepeat.ToString() : string.Empty;
      }
      set
      {
        // Negative or non-numeric text fails uint parsing, and values above int.MaxValue are also
        // rejected; both clear RowRepeat, so "5" gives 5 and "-1" gives null.
        if (!uint.TryParse(value, out var rowRepeat) || rowRepeat > int.MaxValue)
        {
          RowRepeat = null;
        }
        else
        {
          RowRepeat = (int)rowRepeat;
        }
      }
    }
  }

  public class DigitalOutPulse
  {
    public int? Value { get; set; }
    public ulong? Duration { get; set; }

    private ulong unitFactor;

    public DigitalOutPulse()
    {
      // Duration is still null here, so the setter always accepts this initial factor.
      UnitFactor = 1000;
    }

    public ulong UnitFactor
    {
      get
      {
        return unitFactor;
      }
      set
      {
        // A new factor is silently ignored if it would break the rule; for example, with Duration
        // 3, factor 10 gives 30 % 20 = 10 and is rejected, while 1000 gives 3000 and is kept.
        if (Duration == null || (Duration.Value * value % 20 == 0))
        {
          unitFactor = value;
        }
      }
    }

    [YAXLib.YAXDontSerialize]
    public string ValueString
    {
      get
      {
        return Value != null ? Value.ToString() : string.Empty;
      }
      set
      {
        // Unparsable text clears Value; numbers above 1 leave the previous Value unchanged, so
        // only 0 or 1 is ever stored.
        if(!uint.TryParse(value, out uint val))
        {
          Value = null;
        }
        else if (val <= 1)
        {
          Value = (int)val;
        }
      }
    }

    [YAXLib.YAXDontSerialize]
    public string DurationString
    {
      get
      {
        return Duration != null ? Duration.ToString() : string.Empty;
      }
      set
      {
        if (!ulong.TryParse(value, out var duration))
        {
          Duration = null;
        }
        else if (duration != 0 && (duration * UnitFactor % 20 == 0))
        {
          Duration = duration;
        }
      }
    }
  }
}
