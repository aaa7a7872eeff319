/*
 * Builds the stimulus sequence for an input-output curve. Ten amplitudes spaced evenly from
 * MinPulseAmplitude to MaxPulseAmplitude are optionally shuffled, repeated Repeat times and
 * expanded into parallel lists of phase durations and signed amplitudes according to PulseForm.
 * The amplitude choice lists are fixed in the constructor and kept out of YAXLib serialization,
 * while the settings are serialized, with a missing PulseForm read as BiphasicNegPos.
 */
namespace AlnoTra.DraneDor {
  using System.Collections.Generic;

  using YAXLib;


  public class IoCurveProperty {
    private const int NumberOfSpikes = 10;

    private readonly List<int> availableMinPulseAmplitudes_;
    [YAXDontSerialize]
    public List<int> AvailableMinPulseAmplitudes {
      get { return availableMinPulseAmplitudes_; }
    }

    private readonly List<int> availableMaxPulseAmplitudes_;
    [YAXDontSerialize]
    public List<int> AvailableMaxPulseAmplitudes {
      get { return availableMaxPulseAmplitudes_; }
    }

    private enPulseForm pulseForm_;
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = enPulseForm.BiphasicNegPos)]
    public enPulseForm PulseForm {
      get { return pulseForm_; }
      set { pulseForm_ = value; }
    }

    private int minPulseAmplitude_;
    public int MinPulseAmplitude {
      get { return minPulseAmplitude_; }
      set { minPulseAmplitude_ = value; }
    }

    private int maxPulseAmplitude_;
    public int MaxPulseAmplitude {
      get { return maxPulseAmplitude_; }
      set { maxPulseAmplitude_ = value; }
    }

    private long durationPulse_;
    public long DurationPulse {
      get { return durationPulse_; }
      set { durationPulse_ = value; }
    }

    private long durationPulsePause_;
    public long DurationPulsePause {
      get { return durationPulsePause_; }
      set { durationPulsePause_ = value; }
    }

    private int repeat_;
    public int Repeat {
      get { return repeat_; }
      set { repeat_ = value; }
    }

    private bool shuffleAmplitudes_;
    public bool ShuffleAmplitudes {
      get { return shuffleAmplitudes_; }
      set { shuffleAmplitudes_ = value; }
    }

    /// <summary>
    /// Index 4 of the min list and index 8 of the max list rely on the constructor's lists, so
    /// changing their order or length changes these defaults.
    /// </summary>
    public int DefaultMinPulseAmplitude {
      get { return AvailableMinPulseAmplitudes[4]; }// 50uA
    }

    public int DefaultMaxPulseAmplitude {
      get { return AvailableMaxPulseAmplitudes[8]; }// 100uA
    }

    public IoCurveProperty() {
      availableMinPulseAmplitudes_ = new List<int>() { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200 };
      availableMaxPulseAmplitudes_ = new List<int>() { 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200, 250 };

      pulseForm_ = enPulseForm.BiphasicNegPos;
      minPulseAmplitude_ = DefaultMinPulseAmplitude;
      maxPulseAmplitude_ = DefaultMaxPulseAmplitude;
      durationPulse_ = 200000L;
      durationPulsePause_ = 1000000000L;
      repeat_ = 1;
      shuffleAmplitudes_ = false;
    }

    public List<int> GenerateStimulationAmplitudes() {
      var retAmplitudes = new List<int>();
      for (int i = 0; i < NumberOfSpikes; i++) {
        // Multiplying before dividing keeps the last step exactly at the maximum; with min 50 and
        // max 100 the steps are 50, 55, 61, 66, ... 100, each truncated by integer division.
        var currentAmplitude = MinPulseAmplitude + (i * (MaxPulseAmplitude - MinPulseAmplitude) / (NumberOfSpikes - 1));
        retAmplitudes.Add(currentAmplitude);
      }
      if (ShuffleAmplitudes) {
        Shuffle(retAmplitudes);
      }
      return retAmplitudes;
    }

    private static readonly System.Random shuffleRandom_ = new System.Random();

    public static void Shuffle(List<int> list) {

      int n = list.Count;
      // Fisher-Yates shuffle; the shared Random is locked because it isn't thread-safe.
      while (n > 1) {
        n--;
        int k;
        lock (shuffleRandom_) { k = shuffleRandom_.Next(n + 1); }
        int x = list[k];
        list[k] = list[n];
        list[n] = x;
      }
    }

    public System.Tuple<List<long>, List<int>> GenerateIoCurve() {
      var durations = new List<long>();
      var amplitudes = new List<int>();
      for (var i = 0; i < Repeat; i++) {
        // Amplitudes are regenerated on each repeat, so with shuffling each repeat gets its own
        // order.
        var stimulationAmplitudes = GenerateStimulationAmplitudes();
        for (var j = 0; j < stimulationAmplitudes.Count; j++) {
          var currentAmplitude = stimulationAmplitudes[j];
          var polarity = +1;
          // Negative-first forms start with polarity -1, and biphasic forms add a second phase of
          // equal duration and opposite sign.
          if (PulseForm == enPulseForm.BiphasicNegPos || PulseForm == enPulseForm.MonophasicNeg)
            polarity = -1;
          durations.Add(DurationPulse);
          amplitudes.Add(polarity * currentAmplitude * 1000);
          if (PulseForm == enPulseForm.BiphasicNegPos || PulseForm == enPulseForm.BiphasicPosNeg) {
            durations.Add(DurationPulse);
            amplitudes.Add(-polarity * currentAmplitude * 1000);
          }
          if (DurationPulsePause <= 0)
            continue;
          // A zero-amplitude pause follows every pulse except the very last one and is left out
          // entirely when DurationPulsePause is zero or negative. With default settings one repeat
          // yields 10 biphasic pulses of two phases plus 9 pauses, 29 entries.
          if ((i != Repeat - 1) || (j != stimulationAmplitudes.Count - 1)) {
            durations.Add(DurationPulsePause);
            amplitudes.Add(0);
          }
        }
      }

      return System.Tuple.Create(durations, amplitudes);
    }
  }
}
