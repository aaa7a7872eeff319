/*
 * Defines result records produced by analyzers: single bursts, per-ID burst summaries, PSTH
 * entries, spike events holding per-spike records, and sweep events. Every value is fixed by a
 * constructor and exposed through get-only properties or readonly fields. Collections passed into
 * SpikeAnalyzerEvent and into the dictionary constructor of SweepAnalyzerEvent are stored by
 * reference, so later changes the caller makes to them still show through. Sweep results are
 * looked up by EnSweepAnalyzerParameter keys rather than through separate properties.
 */
using System.Collections.Generic;

namespace GalteLio.Parameter
{
  /// <summary>
  /// Capsules data of a burst that was "found" by a burst
  /// detection, such as hwid, timestamp of the first spike,
  /// duration, number of spikes, spike frequency and
  /// inter-burst interval
  /// </summary>
  public class BurstAnalyzerData
  {
    public int Hwid { get; }

    public long Timestamp { get; }

    public long Duration { get; }

    public int SpikeCount { get; }

    public double SpikeFrequency { get; }

    public long InterBurstInterval { get; }

    /// <summary>
    /// Stores all six values unchanged; nothing here checks that Duration, SpikeCount and
    /// SpikeFrequency agree with each other.
    /// </summary>
    public BurstAnalyzerData(int hwid, long timestamp, long duration, int spikeCount, double spikeFrequency, long interBurstInterval)
    {
      Hwid = hwid;
      Timestamp = timestamp;
      Duration = duration;
      SpikeCount = spikeCount;
      SpikeFrequency = spikeFrequency;
      InterBurstInterval = interBurstInterval;
    }
  }


  /// <summary>
  /// Holds totals and means for one ID; the constructor only stores what it is given, so all
  /// counting and averaging happens in the caller.
  /// </summary>
  public class BurstAnalyzerAggregatedData
  {
    public int ID { get; }

    public long TotalSpikeCount { get; }

    public long TotalBurstCount { get; }

    public double MeanDuration { get; }

    public double MeanSpikesInBursts { get; }

    public double MeanSpikeRate { get; }

    public double MeanInterBurstInterval { get; }

    public double PercentageSpikesInBursts { get; }

    public BurstAnalyzerAggregatedData(int id, long totalSpikeCount, long totalBurstCount, double meanDuration, double meanSpikesInBursts, double meanSpikeRate, double meanInterBurstInterval, double percentageSpikesInBursts)
    {
      ID = id;
      TotalSpikeCount = totalSpikeCount;
      TotalBurstCount = totalBurstCount;
      MeanDuration = meanDuration;
      MeanSpikesInBursts = meanSpikesInBursts;
      MeanSpikeRate = meanSpikeRate;
      MeanInterBurstInterval = meanInterBurstInterval;
      PercentageSpikesInBursts = percentageSpikesInBursts;
    }
  }


  /// <summary>
  /// NumberOfSpikes is a double, so it can carry averaged or fractional counts as well as whole
  /// ones.
  /// </summary>
  public class PsthAnalyzerData
  {
    public PsthAnalyzerData(long timestamp, double numberOfSpikes, double meanSpikeFrequency, double relativeTimestampOfFirstSpike)
    {
      Timestamp = timestamp;
      NumberOfSpikes = numberOfSpikes;
      MeanSpikeFrequency = meanSpikeFrequency;
      RelativeTimestampOfFirstSpike = relativeTimestampOfFirstSpike;
    }

    public long Timestamp { get; }

    public double NumberOfSpikes { get; }

    public double MeanSpikeFrequency { get; }

    public double RelativeTimestampOfFirstSpike { get; }
  }


  /// <summary>
  /// Groups per-spike records under one ID; the list reference is kept, not copied.
  /// </summary>
  public class SpikeAnalyzerEvent
  {
    public SpikeAnalyzerEvent(int id, List<SpikeAnalyzerData> analyzerData)
    {
      ID = id;
      AnalyzerData = analyzerData;
    }

    public int ID { get; }

    public List<SpikeAnalyzerData> AnalyzerData { get; }
  }


  /// <summary>
  /// Exposes its values as public readonly fields rather than properties; they cannot change once
  /// the constructor returns.
  /// </summary>
  public class SpikeAnalyzerData
  {
    public readonly long timestamp;
    public readonly double isi;
    public readonly double frequency;
    public readonly double number;

    public SpikeAnalyzerData(long timestamp, double isi, double frequency, double number)
    {
      this.timestamp = timestamp;
      this.isi = isi;
      this.frequency = frequency;
      this.number = number;
    }
  }


  /// <summary>
  /// Capsules data of a sweep that was "found" by a sweep
  /// detection
  /// </summary>
  public class SweepAnalyzerEvent
  {
    /// <summary>
    /// Each of the ten measurements becomes one dictionary entry, so an event built this way always
    /// has every one of these keys.
    /// </summary>
    public SweepAnalyzerEvent(int hwid, long timestamp, double minimum, double maximum, double peakPeak, double timeMinimum, double timeMaximum, double slope, double slope1090, double slope2080, double slope3070, double area)
    {
      Hwid = hwid;
      Timestamp = timestamp;

      ParameterValues = new Dictionary<EnSweepAnalyzerParameter, double>() {
        { EnSweepAnalyzerParameter.Minimum, minimum },
        { EnSweepAnalyzerParameter.Maximum, maximum },
        { EnSweepAnalyzerParameter.PeakPeak, peakPeak },
        { EnSweepAnalyzerParameter.TimeMinimum, timeMinimum },
        { EnSweepAnalyzerParameter.TimeMaximum, timeMaximum },
        { EnSweepAnalyzerParameter.Slope, slope },
        { EnSweepAnalyzerParameter.Slope1090, slope1090 },
        { EnSweepAnalyzerParameter.Slope2080, slope2080 },
        { EnSweepAnalyzerParameter.Slope3070, slope3070 },
        { EnSweepAnalyzerParameter.Area, area }
      };
    }

    /// <summary>
    /// Keeps the given dictionary as is, which may hold any subset of keys, so readers should use
    /// TryGetValue rather than the indexer.
    /// </summary>
    public SweepAnalyzerEvent(int hwid, long timestamp, Dictionary<EnSweepAnalyzerParameter, double> parameterValues)
    {
      Hwid = hwid;
      Timestamp = timestamp;
      ParameterValues = parameterValues;
    }

    public int Hwid { get; }

    public long Timestamp { get; }

    /// <summary>
    /// The property is get-only, but the dictionary itself can still be modified.
    /// </summary>
    public Dictionary<EnSweepAnalyzerParameter, double> ParameterValues { get; }
  }
}
