/*
 * Holds three per-key dictionaries for statistics estimates, next detection timestamps and last
 * measured values. The constructor creates them empty, so callers can add entries at once through
 * the public fields.
 */
using GalteLio.Numerics;
using System.Collections.Generic;

namespace CommonInstruments.CommonSpikeDetector
{

  public class DetectionDataStore
  {

    public DetectionDataStore()
    {
      statValEstimates = new Dictionary<int, DescriptiveStatistics>();
      nextDetectionTimeStamp = new Dictionary<int, long>();
      lastMeasuredValue = new Dictionary<int?, int?>();
    }

    public Dictionary<int, DescriptiveStatistics>         statValEstimates;
    public Dictionary<int, long>                          nextDetectionTimeStamp;
    public Dictionary<int?, int?>                         lastMeasuredValue;
  }
}
