/*
 * Streams PSTH analyzer values to open per-array text files as data arrives, one row per channel
 * per update. GetParameterAndUnitLines supplies the column headings, listing every
 * EnPsthAnalyzerParameter in enum order without any selection, and Update writes rows under
 * writerLock through mapArrayIndexToStreamWriter. Rows always carry three fixed values, so
 * headings and values line up only while the enum holds exactly those three in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using System.Windows;
using GalteLio.Tools;
using NorneMex.Core.Instruments.Accessories;

namespace CommonInstruments.CommonPSTH {
    internal class PsthAnalyzerOnlineAsciiExport : OnlineAsciiExportBase {
        #region override AbstractAsciiExport

        protected override StringBuilder GetParameterAndUnitLines(String instrumentDisplayName, InstrumentSettings settings) {

            StringBuilder result = new StringBuilder();
            base.GetHeader(result, instrumentDisplayName);

            {
                // The Channel cell and the empty first cell of the unit line form the
                // electrode-name column; every cell ends in a tab.
                var parameterLine = "Channel\tt\t";
                foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                    parameterLine += parameter.GetDescription().NameForExport + "\t";
                }
                result.AppendLine(parameterLine);
                var unitLine = "\t[s]\t";
                foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                    unitLine += "[" + parameter.GetDescription().UnitForExport + "]\t";
                }
                result.AppendLine(unitLine);
            }
            return result;
        }

        /// <summary>
        /// Writes one line per channel under writerLock, so the writers are not changed mid-update.
        /// This does nothing while no writers are open.
        /// </summary>
        public void Update(Dictionary<Int32, Int32> latencies, MeaLayout layout, Dictionary<Int32, PsthAnalyzerData> parameters) {
            lock (writerLock) {
                if (null != mapArrayIndexToStreamWriter) {
                    foreach (KeyValuePair<Int32, PsthAnalyzerData> pair in parameters) {
                        int channel = pair.Key;
                        PsthAnalyzerData data = pair.Value;
                        // Each channel goes to the writer of its own array; channels whose array
                        // has no open writer are skipped.
                        int arrayIndex = layout.GetArrayFromHardwareID(channel);
                        StreamWriter dataStreamWriter;
                        if (!mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out dataStreamWriter)) {
                            continue;
                        }
                        StringBuilder lineStringBuilder = GetSingleValueParameterOutputLine(layout, data, channel);
                        dataStreamWriter.Write(lineStringBuilder.ToString());
                    }
                    return;
                }
            }
        }
        #endregion
        #region private Methods

        /// <summary>
        /// Builds one row: electrode name, then the timestamp divided by one million with five
        /// decimals as seconds (2500000 becomes 2.50000), then spike count, mean spike frequency
        /// and relative first-spike timestamp, each divided by its export conversion factor,
        /// formatted with its precision and followed by a tab.
        /// </summary>
        private StringBuilder GetSingleValueParameterOutputLine(MeaLayout layout, PsthAnalyzerData parameterData, Int32 channel) {
            StringBuilder result = new StringBuilder();

            string line = layout.GetElectrodeFromHardwareID(channel).Name + "\t";
            line += (parameterData.Timestamp / 1000000.0).ToString("F5") + "\t";

            var conversionFactor = EnPsthAnalyzerParameter.NumberOfSpikes.GetDescription().ConversionFactorForExport;

            line += (parameterData.NumberOfSpikes / conversionFactor).ToString($"F{EnPsthAnalyzerParameter.NumberOfSpikes.GetDescription().Precision}") + "\t";

            conversionFactor = EnPsthAnalyzerParameter.MeanSpikeFrequency.GetDescription().ConversionFactorForExport;

            line += (parameterData.MeanSpikeFrequency / conversionFactor).ToString($"F{EnPsthAnalyzerParameter.MeanSpikeFrequency.GetDescription().Precision}") + "\t";

            conversionFactor = EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike.GetDescription().ConversionFactorForExport;

            line += (parameterData.RelativeTimestampOfFirstSpike / conversionFactor).ToString($"F{EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike.GetDescription().Precision}") + "\t";

            result.AppendLine(line);
            return result;
        }
        #endregion
    }
}
