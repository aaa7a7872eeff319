/*
 * Routes blocks of spike timestamps to one SpikeAnalyzerAlgorithm per timestamp ID and wraps each
 * algorithm's per-spike and per-bin results in SpikeAnalyzerEvent objects keyed by that ID. The
 * other methods pass settings, resets and bin start times to every registered algorithm, or
 * collect histograms and pending bins from all of them. Callers register IDs with AddAnalyzer,
 * then call SetSettings, Reset and SetStartTimeForFirstBin before AnalyzeSpikes, because the
 * algorithm reads its settings when binning and only Reset allocates its histogram.
 */
using System.Collections.Generic;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;

namespace CommonInstruments.CommonSpikeAnalyzer
{
  public class Analyzer
  {
    readonly Dictionary<int, SpikeAnalyzerAlgorithm> spikeAnalyzerAlgorithms;

    public Analyzer()
    {
      spikeAnalyzerAlgorithms = new Dictionary<int, SpikeAnalyzerAlgorithm>();
    }

    public void Clear()
    {
      spikeAnalyzerAlgorithms.Clear();
    }

    /// <summary>
    /// Dictionary.Add throws on an ID that is already registered, so Clear must come first when the
    /// set is rebuilt.
    /// </summary>
    public void AddAnalyzer(int id)
    {
      spikeAnalyzerAlgorithms.Add(id, new SpikeAnalyzerAlgorithm());
    }

    public void AnalyzeSpikes(SpikeTimestampsEventArgs spikeTimestampsEventArgs, out SpikeAnalyzerEvent spikeAnalyzerEvent,
      out SpikeAnalyzerEvent spikeAnalyzerEventBin)
    {
      int id = spikeTimestampsEventArgs.Timestamp.TimeStampID;
      // Blocks for IDs that were never registered are ignored and both outputs are null, so
      // callers must check before using them.
      if (!spikeAnalyzerAlgorithms.ContainsKey(id))
      {
        spikeAnalyzerEvent = null;
        spikeAnalyzerEventBin = null;
        return;
      }

      spikeAnalyzerAlgorithms[id].AnalyzeTimestamps(spikeTimestampsEventArgs, 
        out var analyzerData, out var analyzerDataBin);
      spikeAnalyzerEvent = new SpikeAnalyzerEvent(id, analyzerData);
      spikeAnalyzerEventBin = new SpikeAnalyzerEvent(id, analyzerDataBin);
    }

    public void Reset()
    {
      foreach (SpikeAnalyzerAlgorithm analyzer in spikeAnalyzerAlgorithms.Values)
      {
        analyzer.Reset();
      }
    }

    public void SetStartTimeForFirstBin(long startTime)
    {
      foreach (SpikeAnalyzerAlgorithm analyzer in spikeAnalyzerAlgorithms.Values)
      {
        analyzer.SetStartTimeForFirstBin(startTime);
      }
    }

    /// <summary>
    /// Unlike the overload above, this throws KeyNotFoundException for an unknown ID.
    /// </summary>
    public void SetStartTimeForFirstBin(int id, long startTime)
    {
      spikeAnalyzerAlgorithms[id].SetStartTimeForFirstBin(startTime);
    }

    public Dictionary<int, SpikeAnalyzerEvent> GetAnalyzerDataForMissingBins(long maxToTick)
    {
      Dictionary<int, SpikeAnalyzerEvent> missingBins = new Dictionary<int, SpikeAnalyzerEvent>();
      foreach (var kvp in spikeAnalyzerAlgorithms)
      {
        List<SpikeAnalyzerData> missing = kvp.Value.GetAnalyzerDataForMissingBins(maxToTick);
        missingBins.Add(kvp.Key, new SpikeAnalyzerEvent(kvp.Key, missing));
      }

      return missingBins;
    }

    public void SetSettings(SpikeAnalyzerSettings spikeAnalyzerSettings)
    {
      foreach (SpikeAnalyzerAlgorithm analyzer in spikeAnalyzerAlgorithms.Values)
      {
        analyzer.SetSettings(spikeAnalyzerSettings);
      }
    }

    public Dictionary<int, long[]> GetHistograms()
    {
      Dictionary<int, long[]> histogramsMap = new Dictionary<int, long[]>();
      foreach (var analyzer in spikeAnalyzerAlgorithms)
      {
        long[] histogram = analyzer.Value.GetHistogram();
        histogramsMap.Add(analyzer.Key, histogram);
      }

      return histogramsMap;
    }

    /// <summary>
    /// Returns null for an unknown ID. Otherwise it returns the algorithm's live array, which Reset
    /// later replaces with a new one.
    /// </summary>
    public long[] GetHistogram(int id)
    {
      SpikeAnalyzerAlgorithm spikeAnalyzerAlgorithm;
      return spikeAnalyzerAlgorithms.TryGetValue(id, out spikeAnalyzerAlgorithm) ? spikeAnalyzerAlgorithm.GetHistogram() : null;
    }

    public long GetTotalNumberOfSpikes(int id)
    {
      return spikeAnalyzerAlgorithms[id].GetTotalNumberOfSpikes();
    }
  }
}
