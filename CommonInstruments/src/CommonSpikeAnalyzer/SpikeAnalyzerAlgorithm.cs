/*
 * Computes spike statistics for one channel from successive blocks of ascending timestamps. Per
 * spike it gives the interspike interval and the instantaneous frequency, and it keeps a
 * 100-column interval histogram and a running count. Per fixed-length time bin it gives the spike
 * count and the mean rate. The previous timestamp and the count for the still-open bin carry over
 * between blocks, so intervals and bins can span block boundaries.
 */
using System.Collections.Generic;
using Branelor.DataStream;
using GalteLio.Parameter;
using NorneMex;
using NorneMex.Core.Instruments.Accessories;

namespace CommonInstruments.CommonSpikeAnalyzer
{
  public class SpikeAnalyzerAlgorithm
  {
    /// <summary>
    /// With 100 columns of 10000 µs, the histogram covers intervals below one second; for example,
    /// an interval of 25300 µs lands in column 2.
    /// </summary>
    public static long histogramColumnWidthInMicroSecs = 10000;
    private const long histogramWidthInMicroSecs = 1000000;
    private const long numberOfHistogramColumns = 100;

    private long[] histogram;
    private long lastTimeStamp;
    private long totalNumberOfSpikes;

    private SpikeAnalyzerSettings settings;

    /// <summary>
    /// Start of the bin that is still open. It advances by one bin length for each emitted bin, and
    /// Reset does not change it.
    /// </summary>
    private long startTimeOfCurrentBin;

    /// <summary>
    /// Spikes already counted toward the open bin from earlier blocks. They are added to the bin's
    /// count when it closes, and the count is then cleared.
    /// </summary>
    private long tmpN;

    public SpikeAnalyzerAlgorithm()
    {
      lastTimeStamp = long.MinValue;
    }

    public void AnalyzeTimestamps(SpikeTimestampsEventArgs timestampsEventArgs, out List<SpikeAnalyzerData> analyzerData, 
      out List<SpikeAnalyzerData> analyzerDataBin)
    {
      analyzerData = AnalyzeSpikes(timestampsEventArgs);
      analyzerDataBin = AverageSpikes(timestampsEventArgs);
    }

    private List<SpikeAnalyzerData> AnalyzeSpikes(SpikeTimestampsEventArgs e)
    {
      List<SpikeAnalyzerData> analyzerData = new List<SpikeAnalyzerData>();
      foreach (var ts in e.Timestamp.TimeStamps)
      {
        long lastTimeStampBefore = lastTimeStamp;
        // The first spike after construction or Reset has no predecessor, so its interval and
        // frequency are NaN, but it is still counted.
        if (lastTimeStampBefore == long.MinValue)
        {
          analyzerData.Add(new SpikeAnalyzerData(ts.Timestamp, double.NaN, double.NaN, double.NaN));
        }
        else
        {
          double isi = ts.Timestamp - lastTimeStamp;
          // Intervals of 100 columns or more are left out of the histogram but are still reported.
          if (isi / histogramColumnWidthInMicroSecs < numberOfHistogramColumns)
          {
            histogram[(long)(isi / histogramColumnWidthInMicroSecs)]++;
          }
          // With microsecond timestamps this gives Hz; for example, an interval of 25000 gives 40.
          double instFreq = (1e6 / isi);
          analyzerData.Add(new SpikeAnalyzerData(ts.Timestamp, isi, instFreq, double.NaN));
        }

        lastTimeStamp = ts.Timestamp;
        totalNumberOfSpikes++;
      }
      return analyzerData;
    }

    private List<SpikeAnalyzerData> AverageSpikes(SpikeTimestampsEventArgs e)
    {
      List<SpikeAnalyzerData> analyzerData = new List<SpikeAnalyzerData>();
      long binTimeInMicroSeconds = settings.BinTime / 1000;
      var timeStampFrom = e.Timestamp.From;
      var timeStampTo = e.Timestamp.To;
      // The open bin starts after this block ends, so all of the block's spikes go into the
      // pending count and no bin is emitted.
      if (startTimeOfCurrentBin > timeStampTo)
      {
        tmpN += e.Timestamp.TimeStamps.Length;
        return analyzerData;
      }
      while (startTimeOfCurrentBin <= timeStampTo)
      {
        if (startTimeOfCurrentBin <= timeStampFrom)
        {
          // The open bin ended before this block began, so it closes with only the carried count.
          // A gap between blocks emits one such bin per loop pass.
          if (startTimeOfCurrentBin + binTimeInMicroSeconds <= timeStampFrom)
          {
            // current bin ends before the current block, thus save statistics
            double freqBin = tmpN * 1E6 / binTimeInMicroSeconds;
            analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTimeInMicroSeconds,
              double.NaN, freqBin, tmpN));
            tmpN = 0;
            startTimeOfCurrentBin += binTimeInMicroSeconds;
          }
          else if (startTimeOfCurrentBin + binTimeInMicroSeconds > timeStampFrom && startTimeOfCurrentBin + binTimeInMicroSeconds <= timeStampTo)
          {
            var num = GetNumberOfSpikesInBin(timeStampFrom, startTimeOfCurrentBin + binTimeInMicroSeconds, e.Timestamp.TimeStamps) + tmpN;
            var freqBin = (double)num * 1E6 / binTimeInMicroSeconds;
            analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTimeInMicroSeconds, double.NaN, freqBin, num));
            tmpN = 0;
            startTimeOfCurrentBin += binTimeInMicroSeconds;
          }
          else
          {
            // The bin outlasts the block, so the block's spikes are carried forward and the loop
            // stops until the next block arrives.
            tmpN += GetNumberOfSpikesInBin(timeStampFrom, timeStampTo, e.Timestamp.TimeStamps);
            break;
          }
        }
        else if (startTimeOfCurrentBin <= timeStampTo)
        {
          if (startTimeOfCurrentBin + binTimeInMicroSeconds > timeStampTo)
          {
            tmpN += GetNumberOfSpikesInBin(startTimeOfCurrentBin, timeStampTo, e.Timestamp.TimeStamps);
            break;
          }
          else
          {
            var num = GetNumberOfSpikesInBin(startTimeOfCurrentBin, startTimeOfCurrentBin + binTimeInMicroSeconds, e.Timestamp.TimeStamps) + tmpN;
            var freqBin = (double)num * 1E6 / binTimeInMicroSeconds;
            analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTimeInMicroSeconds, double.NaN, freqBin, num));
            tmpN = 0;
            startTimeOfCurrentBin += binTimeInMicroSeconds;
          }
        }
        else
        {
          break;
        }
      }
      return analyzerData;
    }

    /// <summary>
    /// Counts timestamps in the half-open interval [binStartTime, currentBinEndTime). It stops at
    /// the first timestamp at or past the end, so the array must be sorted ascending.
    /// </summary>
    private int GetNumberOfSpikesInBin(long binStartTime, long currentBinEndTime, TimeStamp[] ts)
    {
      int spikeCount = 0;
      foreach (var t in ts)
      {
        if (t.Timestamp < currentBinEndTime)
        {
          if (t.Timestamp >= binStartTime)
          {
            spikeCount++;
          }
        }
        else
        {
          break;
        }
      }
      return spikeCount;
    }

    public void Reset()
    {
      lastTimeStamp = long.MinValue;
      histogram = new long[numberOfHistogramColumns];
      totalNumberOfSpikes = 0;
      tmpN = 0;
    }

    public void SetStartTimeForFirstBin(long startTime)
    {
      startTimeOfCurrentBin = startTime;
    }

    /// <summary>
    /// Closes every bin that ends at or before maxToTick: the first gets the carried count and
    /// later ones get zero. For example, start 0, length 100000 and maxToTick 250000 emit bins
    /// ending at 100000 and 200000.
    /// </summary>
    public List<SpikeAnalyzerData> GetAnalyzerDataForMissingBins(long maxToTick)
    {
      List<SpikeAnalyzerData> analyzerData = new List<SpikeAnalyzerData>();
      long binTimeInMicroSeconds = settings.BinTime / 1000;
      
      while (startTimeOfCurrentBin + binTimeInMicroSeconds <= maxToTick)
      {
        double freqBin = tmpN * 1E6 / binTimeInMicroSeconds;
        analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTimeInMicroSeconds, double.NaN, freqBin, tmpN));
        tmpN = 0;
        startTimeOfCurrentBin += binTimeInMicroSeconds;
      }
      return analyzerData;
    }

    public long[] GetHistogram()
    {
      return histogram;
    }

    public long GetTotalNumberOfSpikes()
    {
      return totalNumberOfSpikes;
    }

    public void SetSettings(SpikeAnalyzerSettings spikeAnalyzerSettings)
    {
      settings = spikeAnalyzerSettings;
    }
  }
}
