/*
 * Computes per-channel spike statistics for one event. AnalyzeSpikes walks the
 * channel-to-timestamp-id map, fetches each channel's spike timestamps and its first region of
 * interest from the settings stored by SetSettings, and passes them to the nested algorithm. The
 * algorithm keeps the spikes inside the region and builds a PsthAnalyzerData per channel holding
 * spike count, mean frequency and first spike time. SetSettings must run before AnalyzeSpikes,
 * because the settings field starts out null.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using GalteLio.Parameter;

namespace CommonInstruments.CommonPSTH
{
    public class PsthAnalyzer
    {
        private PsthAnalyzerSettings settings;

        /// <summary>
        /// The output dictionary is always new and is keyed by channel id. A channel whose
        /// timestamp id has no entry in spikeTsDataPerEvent is left out. First throws if a
        /// channel's region collection is empty.
        /// </summary>
        public void AnalyzeSpikes(string serialNumber, long eventTimeStamp, Dictionary<int, TimeStamp[]> spikeTsDataPerEvent, Dictionary<int, int> mapHwIdsToTsId, out Dictionary<int, PsthAnalyzerData> analyzerDataPerEvent)
        {
            analyzerDataPerEvent = new Dictionary<int, PsthAnalyzerData>();

            foreach (var kvp in mapHwIdsToTsId)
            {
                var channelId = kvp.Key;
                var tsId = kvp.Value;
                TimeStamp[] spikeTimeStamps;
                if (!spikeTsDataPerEvent.TryGetValue(tsId, out spikeTimeStamps))
                {
                    continue;
                }

                var roi = settings.RoiDictionary[serialNumber].RoisPerChannel[channelId].First();
                var data = PsthAnalyzerAlgorithm.CalculateAnalyzerData(eventTimeStamp, channelId, spikeTimeStamps, roi);
                analyzerDataPerEvent.Add(channelId, data);
            }
        }

        public void SetSettings(PsthAnalyzerSettings psthAnalyzerSettings)
        {
            settings = psthAnalyzerSettings;
        }

        private static class PsthAnalyzerAlgorithm
        {
            public static PsthAnalyzerData CalculateAnalyzerData(long eventTimeStamp, int channelNumber, TimeStamp[] timeStamps, Roi roi)
            {
                // Both region bounds are divided by 1000 in integer arithmetic before being
                // compared with spike timestamps; for example, From 50999 and To 250000 give the
                // range 50 to 250.
                var analysisStartTimestamp = roi.From / 1000;
                var analysisEndTimestamp = roi.To / 1000;

                RemoveTimestampsOutsideOfRegionOfInterest(analysisStartTimestamp, analysisEndTimestamp, ref timeStamps, out var timeStampsInsideRoi);

                var cnt = timeStampsInsideRoi.Count;

                double firstSpike;
                double meanSpikeFrequency;
                switch (cnt)
                {
                    // With no spike kept, both values are NaN. With one spike there is a first
                    // spike time, but the frequency is NaN because there is no interval.
                    case 0:
                        meanSpikeFrequency = double.NaN;
                        firstSpike = double.NaN;
                        break;
                    case 1:
                        meanSpikeFrequency = double.NaN;
                        firstSpike = timeStampsInsideRoi.First().Timestamp;
                        break;
                    default:
                        meanSpikeFrequency = 0;
                        // The mean frequency averages 1e6 divided by each gap between consecutive
                        // kept spikes. For example, timestamps 100, 300 and 800 give terms 5000
                        // and 2000, so the mean is 3500. Two equal timestamps would add an
                        // infinite term.
                        for (var i = 0; i < timeStampsInsideRoi.Count - 1; i++)
                        {
                            meanSpikeFrequency += 1e6 / (timeStampsInsideRoi[i + 1].Timestamp - timeStampsInsideRoi[i].Timestamp);
                        }

                        meanSpikeFrequency /= (timeStampsInsideRoi.Count - 1);
                        firstSpike = timeStampsInsideRoi.First().Timestamp;
                        break;
                }

                return new PsthAnalyzerData(eventTimeStamp, cnt, meanSpikeFrequency, firstSpike);
            }

            /// <summary>
            /// Keeps the timestamps from start up to, but not including, end. The loop stops at the
            /// first timestamp at or past end, so it depends on the array being in ascending order.
            /// The ref array itself is never changed.
            /// </summary>
            private static void RemoveTimestampsOutsideOfRegionOfInterest(long analysisStartTimestamp, long analysisEndTimestamp, ref TimeStamp[] timeStamps, out List<TimeStamp> timeStampsInsideRoi)
            {
                timeStampsInsideRoi = new List<TimeStamp>();
                foreach (var ts in timeStamps)
                {
                    var timestamp = ts.Timestamp;
                    if (timestamp < analysisStartTimestamp)
                    {
                        continue;
                    }

                    if (timestamp >= analysisEndTimestamp)
                    {
                        break;
                    }

                    timeStampsInsideRoi.Add(ts);
                }
            }
        }
    }
}
