/*
 * Holds one channel's stimulus pattern as plain settable values for YAXLib serialization. The view
 * model stores its durations and delays here in nanosecond-scaled units.
 */
using YAXLib;

namespace AlnoTra.DraneDor
{
  public class OptoStimulatorPattern
  {
    public int AmplitudePulse { get; set; }
    public long DurationPulse { get; set; }
    public long DurationPulsePause { get; set; }
    public int RepeatPulse { get; set; }
    
    public long DurationPause { get; set; }
    public int Repeat { get; set; }
    public bool StopImmediatelyAfterLastPulse { get; set; }

    /// <summary>
    /// Data with no StartDelay entry still loads, with StartDelay set to 0.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
    public long StartDelay { get; set; }

    public OptoStimulatorPattern ()
    {
    }

    public OptoStimulatorPattern(int amplitudePulse, long durationPulse,
        long durationPulsePause, int repeatPulse,
        long durationPause, int repeat,
        bool stopImmediatelyAfterLastPulse, long startDelay)
    {
      AmplitudePulse = amplitudePulse;
      DurationPulse = durationPulse;
      DurationPulsePause = durationPulsePause;
      RepeatPulse = repeatPulse;
      DurationPause = durationPause;
      Repeat = repeat;
      StopImmediatelyAfterLastPulse = stopImmediatelyAfterLastPulse;
      StartDelay = startDelay;
    }
  }
}
