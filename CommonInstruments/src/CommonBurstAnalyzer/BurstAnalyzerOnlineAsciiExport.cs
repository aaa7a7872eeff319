/*
 * Writes burst analyzer results as tab-separated text, one output stream per electrode array.
 * Opening the result files creates an empty row buffer for each array. AddBurstAnalyserData
 * appends one result to its array's buffer and, when that array has a writer, formats all buffered
 * rows, writes them and empties the buffer. WriteBurstAnalyserData drains every buffer the same
 * way, and both hold writerLock across append, format and clear. ExportAggregatedBurst appends
 * burst tables and network burst summaries to each array's writer.
 */
namespace CommonInstruments.CommonBurstAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Branelor.MeaConfigurations;
    using Branelor.Tools;

    using BranelorDisplayControls.BurstAnalyzerDisplay;

    using GalteLio.Parameter;
    using GalteLio.Tools;

    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Core.Streams;

    internal class BurstAnalyzerOnlineAsciiExport : OnlineAsciiExportBase
    {
        /// <summary>
        /// Rows not yet written, keyed by array index. The bool records whether the result came
        /// from an offline instrument, which decides how the channel column is filled.
        /// </summary>
        private Dictionary<int, List<Tuple<bool, BurstAnalyzerData>>> dictionaryBurstAnalyzerData;

        /// <summary>
        /// The buffer map is replaced before the base call so it already exists when the per-array
        /// overload adds its entry to it. Reopening therefore discards any rows still buffered from
        /// an earlier run.
        /// </summary>
        public override void OpenAnalyzerResultFiles(bool isOfflineInstrument, int instanceIndex, string instrumentName, string defaultExportDataPath, string exportFileNameBase, StreamSettings streamSettings)
        {
            this.dictionaryBurstAnalyzerData = new Dictionary<int, List<Tuple<bool, BurstAnalyzerData>>>();
            base.OpenAnalyzerResultFiles(isOfflineInstrument, instanceIndex, instrumentName, defaultExportDataPath, exportFileNameBase, streamSettings);
        }

        protected override void OpenAnalyzerResultFiles(int instanceIndex, string instrumentName, string defaultExportDataPath, string exportFileNameBase, StreamSettings streamSettings, int arrayIndex)
        {
            // Dictionary.Add throws if the same array index is opened twice.
            this.dictionaryBurstAnalyzerData.Add(arrayIndex, new List<Tuple<bool, BurstAnalyzerData>>());
            base.OpenAnalyzerResultFiles(instanceIndex, instrumentName, defaultExportDataPath, exportFileNameBase, streamSettings, arrayIndex);
        }

        /// <summary>
        /// Adds a name line and a unit line after the shared header. Both lines start with a
        /// channel column, which has an empty unit, and a time column in seconds. Then each
        /// EnBurstAnalyzerParameter value adds one tab-terminated column, in enum order. Data rows
        /// write Duration, Count, Frequency and InterBurstInterval in a fixed sequence, so header
        /// and rows line up only while the enum lists exactly those members in that order.
        /// </summary>
        protected override StringBuilder GetParameterAndUnitLines(string instrumentDisplayName, InstrumentSettings settings)
        {
            var builder = new StringBuilder();
            this.GetHeader(builder, instrumentDisplayName);

            var parameterAndUnitLines = "Channel\tt\t";
            foreach (EnBurstAnalyzerParameter parameter in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
            {
                parameterAndUnitLines = parameterAndUnitLines + ParameterHelper.GetDescription(parameter).NameForExport + "\t";
            }

            builder.AppendLine(parameterAndUnitLines);
            var unitLine = "\t[s]\t";
            foreach (EnBurstAnalyzerParameter parameter in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
            {
                unitLine = unitLine + "[" + ParameterHelper.GetDescription(parameter).UnitForExport + "]" + "\t";
            }

            builder.AppendLine(unitLine);
            return builder;
        }

        /// <summary>
        /// While no writer map is open, the result is dropped. Offline results use the hardware ID
        /// directly as the array index; online ones map it through the layout. If the array has no
        /// writer, the row stays buffered until a later write for that array.
        /// </summary>
        public void AddBurstAnalyserData(bool isOfflineInstrument, MeaLayout meaLayout, BurstAnalyzerData data)
        {
            lock (this.writerLock)
            {
                if (this.mapArrayIndexToStreamWriter != null)
                {
                    var arrayIndex = isOfflineInstrument ? data.Hwid : meaLayout.GetArrayFromHardwareID(data.Hwid);

                    this.dictionaryBurstAnalyzerData[arrayIndex].Add(Tuple.Create(isOfflineInstrument, data));
                    if (this.mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out var streamWriter))
                    {
                        var lines = this.GetBurstAnalyzerData(arrayIndex, meaLayout);
                        streamWriter.Write(lines.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Formats each buffered row of one array as one line and then empties the buffer, so the
        /// caller must write the returned text or those rows are lost. Each value is divided by its
        /// parameter's export conversion factor and printed in fixed-point with that parameter's
        /// precision.
        /// </summary>
        private StringBuilder GetBurstAnalyzerData(int arrayIndex, MeaLayout meaLayout)
        {
            var builder = new StringBuilder();
            foreach (var item in this.dictionaryBurstAnalyzerData[arrayIndex])
            {
                // Offline results carry no electrode name, so their channel column reads N; online
                // results look the electrode up by hardware ID.
                var line = item.Item1 ? "N\t" : meaLayout.GetElectrodeFromHardwareID(item.Item2.Hwid).Name + "\t";
                // Divides by 1e6 and prints five decimals, e.g. 2500000 becomes 2.50000 in the
                // current culture's number format.
                line = line + (item.Item2.Timestamp / 1e6).ToString("F5") + "\t";
                var conversionFactor = ParameterHelper.GetDescription(EnBurstAnalyzerParameter.Duration).ConversionFactorForExport;
                line = line + (item.Item2.Duration / conversionFactor).ToString("F" + ParameterHelper.GetDescription(EnBurstAnalyzerParameter.Duration).Precision) + "\t";

                conversionFactor = ParameterHelper.GetDescription(EnBurstAnalyzerParameter.Count).ConversionFactorForExport;
                line = line + (item.Item2.SpikeCount / conversionFactor).ToString("F" + ParameterHelper.GetDescription(EnBurstAnalyzerParameter.Count).Precision) + "\t";

                conversionFactor = ParameterHelper.GetDescription(EnBurstAnalyzerParameter.Frequency).ConversionFactorForExport;
                line = line + (item.Item2.SpikeFrequency / conversionFactor).ToString("F" + ParameterHelper.GetDescription(EnBurstAnalyzerParameter.Frequency).Precision) + "\t";

                // long.MinValue marks a result with no preceding burst, such as the first network
                // burst, and is written as NaN. This is the last column, so no tab follows it.
                if (item.Item2.InterBurstInterval != long.MinValue)
                {
                    conversionFactor = ParameterHelper.GetDescription(EnBurstAnalyzerParameter.InterBurstInterval).ConversionFactorForExport;
                    line = line + (item.Item2.InterBurstInterval / conversionFactor).ToString("F" + ParameterHelper.GetDescription(EnBurstAnalyzerParameter.InterBurstInterval).Precision);
                }
                else
                {
                    line = line + "NaN";
                }

                builder.AppendLine(line);
            }

            this.dictionaryBurstAnalyzerData[arrayIndex].Clear();
            return builder;
        }

        public void WriteBurstAnalyserData(MeaLayout meaLayout)
        {
            lock (this.writerLock)
            {
                if (this.mapArrayIndexToStreamWriter != null)
                {
                    foreach (var arrayIndex in this.dictionaryBurstAnalyzerData.Keys)
                    {
                        if (this.mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out var streamWriter))
                        {
                            var lines = this.GetBurstAnalyzerData(arrayIndex, meaLayout);
                            streamWriter.Write(lines.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs over array indices from 0 up to the layout's array count and builds each array's
        /// text in memory before writing it in one call. The text holds the bursts of the array's
        /// selected electrodes first, then its aggregated network burst results, each with a
        /// default export configuration.
        /// </summary>
        public void ExportAggregatedBurst(StreamSettings streamSettings, BiDirectionalDictionary<int, long> biDictionary,
    Dictionary<int, BurstDetector> burstDetectorOnlineProviders, Dictionary<int, NetworkBurstDetector> networkBurstDetectorOnlineProviders)
        {
            var streamWriters = this.mapArrayIndexToStreamWriter;
            if (streamWriters == null)
            {
                return;
            }

            // Arrays without an open writer are skipped.
            for (var arrayIndex = 0; arrayIndex < streamSettings.MeaLayout.GetNumberOfArrays(); arrayIndex++)
            {
                var electrodes = ElectrodeHelper.GetSelectedMeaElectrodesForArray(streamSettings.ChannelStateMap, streamSettings.MeaLayout, arrayIndex);
                if (!this.mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out var burstWriter))
                {
                    continue;
                }
                var builder = new StringBuilder();
                var aggregatedBurstExportConfig = new AggregatedBurstExportConfig();
                BurstAsciiExporter.ExportBursts(electrodes, builder, aggregatedBurstExportConfig, biDictionary, burstDetectorOnlineProviders);
                BurstAsciiExporter.ExportAggregatedNetworkBurstResultsForArray(arrayIndex, builder, new AggregatedBurstExportConfig(), networkBurstDetectorOnlineProviders);

                burstWriter.Write(builder.ToString());
            }
        }
    }
}
