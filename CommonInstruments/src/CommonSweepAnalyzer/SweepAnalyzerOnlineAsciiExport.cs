/*
 * Writes sweep analyzer results as tab-separated text: a header with column names and units, then
 * one line per call with an electrode name, timestamps and parameter values. Parameters are split
 * by enum value: those below 10 repeat once per ROI, and those at 10 or above appear once, only
 * when there is more than one ROI. GetParameterAndUnitLines and WriteSweepAnalyzerResultToFile
 * must build columns in the same order with the same ROI count, or values land under the wrong
 * headings. Writes are serialized by writerLock and go to the stream writer of the array that the
 * first event's hardware ID maps to.
 */
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using GalteLio.Tools;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Accessories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class SweepAnalyzerOnlineAsciiExport : OnlineAsciiExportBase
    {        
        protected override StringBuilder GetParameterAndUnitLines(string instrumentDisplayName, InstrumentSettings settings)
        {
            StringBuilder res = new StringBuilder();

            // sb and res are the same builder, so the header from GetHeader comes before both
            // column lines.
            StringBuilder sb = res;
            GetHeader(sb, instrumentDisplayName);

            // The name line holds the channel column, the time column, then export names; with 2
            // ROIs every parameter below 10 appears twice before the single set of higher ones.
            string dataLines = "Channel\tt\t";

            List<EnSweepAnalyzerParameter> allSweepAnalyzerParameter = new List<EnSweepAnalyzerParameter>(Enum.GetValues(typeof(EnSweepAnalyzerParameter)).Cast<EnSweepAnalyzerParameter>());
            // Enum values below 10 get one column per ROI; values 10 and above get a single set of
            // columns.
            List<EnSweepAnalyzerParameter> paramsForAllRois = allSweepAnalyzerParameter.Where(e => (int)e < 10).ToList();
            List<EnSweepAnalyzerParameter> paramsForRoi0And1 = allSweepAnalyzerParameter.Where(e => (int)e >= 10).ToList();
            for (int i = 0; i < ((SweepAnalyzerSettings)settings).NumberOfRois; i++)
            {
                foreach (EnSweepAnalyzerParameter sweepAnalyzerParameter in paramsForAllRois)
                {
                    dataLines += ParameterHelper.GetDescription(sweepAnalyzerParameter).NameForExport + "\t";
                }
            }
            if (((SweepAnalyzerSettings)settings).NumberOfRois > 1)
            {
                foreach (EnSweepAnalyzerParameter sweepAnalyzerParameter in paramsForRoi0And1)
                {
                    dataLines += ParameterHelper.GetDescription(sweepAnalyzerParameter).NameForExport + "\t";
                }
            }
            res.AppendLine(dataLines);

            // The unit line matches the name line column by column; the leading tab leaves the
            // channel column blank and [s] labels the time column.
            dataLines = "\t[s]\t";
            for (int i = 0; i < ((SweepAnalyzerSettings)settings).NumberOfRois; i++)
            {
                foreach (EnSweepAnalyzerParameter sweepAnalyzerParameter in paramsForAllRois)
                {
                    dataLines += "[" + ParameterHelper.GetDescription(sweepAnalyzerParameter).UnitForExport + "]\t";
                }
            }
            if (((SweepAnalyzerSettings)settings).NumberOfRois > 1)
            {
                foreach (EnSweepAnalyzerParameter sweepAnalyzerParameter in paramsForRoi0And1)
                {
                    dataLines += "[" + ParameterHelper.GetDescription(sweepAnalyzerParameter).UnitForExport + "]\t";
                }
            }
            res.AppendLine(dataLines);            
            return res;
        }

        public void WriteSweepAnalyzerResultToFile(int numberOfRois, MeaLayout meaLayout, Dictionary<int, List<List<SweepAnalyzerEvent>>> sweepAnalyzerEvents)
        {
            lock (writerLock)
            {
                // When no writer map exists, the call writes nothing.
                if (mapArrayIndexToStreamWriter != null)
                {
                    List<EnSweepAnalyzerParameter> allSweepAnalyzerParameter = new List<EnSweepAnalyzerParameter>(Enum.GetValues(typeof(EnSweepAnalyzerParameter)).Cast<EnSweepAnalyzerParameter>());
                    List<EnSweepAnalyzerParameter> paramsForAllRois = allSweepAnalyzerParameter.Where(e => (int)e < 10).ToList();
                    List<EnSweepAnalyzerParameter> paramsForRoi0And1 = allSweepAnalyzerParameter.Where(e => (int)e >= 10).ToList();

                    StringBuilder data = new StringBuilder();
                    // The first event's hardware ID picks the electrode and output file for the
                    // whole call; an empty dictionary or empty list makes First throw.
                    int hwid = sweepAnalyzerEvents.First().Value.First().First().Hwid;
                    int arrayIndex = meaLayout.GetArrayFromHardwareID(hwid);
                    // If the array has no writer, the results are dropped without notice.
                    if (mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out StreamWriter streamWriter))
                    {
                        string dataLines = meaLayout.GetElectrodeFromHardwareID(hwid).Name + "\t";
                        // All entries and all their event lists go onto one line, and each list
                        // adds its own timestamp and values.
                        foreach (KeyValuePair<int, List<List<SweepAnalyzerEvent>>> keyValuePair in sweepAnalyzerEvents)
                        {
                            foreach (List<SweepAnalyzerEvent> sweepAnalyzerEventList in keyValuePair.Value)
                            {
                                long time = sweepAnalyzerEventList.First().Timestamp;
                                // Dividing by 1,000,000 and keeping five decimals turns 1234567
                                // into 1.23457, matching the [s] unit; the decimal separator
                                // follows the current culture.
                                dataLines += (time / 1000000.0).ToString("F5") + "\t";
                                // Each list needs at least numberOfRois events in ROI order, and
                                // numberOfRois should equal the NumberOfRois setting used for the
                                // header.
                                for (int roiIndex = 0; roiIndex < numberOfRois; roiIndex++)
                                {
                                    foreach (EnSweepAnalyzerParameter sweepAnalyzerParameter in paramsForAllRois)
                                    {
                                        double conversionFactorForExport = ParameterHelper.GetDescription(sweepAnalyzerParameter).ConversionFactorForExport;
                                        // The raw value is divided by the export factor and
                                        // rounded to the parameter's precision, so 0.0025 with
                                        // factor 0.001 and precision 1 gives 2.5.
                                        dataLines += (sweepAnalyzerEventList[roiIndex].ParameterValues[sweepAnalyzerParameter] / conversionFactorForExport).ToString("F" + ParameterHelper.GetDescription(sweepAnalyzerParameter).Precision.ToString()) + "\t";
                                    }
                                }
                                if (numberOfRois > 1)
                                {
                                    foreach (EnSweepAnalyzerParameter sweepAnalyzerParameter in paramsForRoi0And1)
                                    {
                                        double conversionFactorForExport = ParameterHelper.GetDescription(sweepAnalyzerParameter).ConversionFactorForExport;
                                        // These values are read from the event at index 2, so with
                                        // more than one ROI each list must hold at least three
                                        // events.
                                        dataLines += (sweepAnalyzerEventList[2].ParameterValues[sweepAnalyzerParameter] / conversionFactorForExport).ToString("F" + ParameterHelper.GetDescription(sweepAnalyzerParameter).Precision.ToString()) + "\t";
                                    }
                                }
                            }
                        }
                        data.AppendLine(dataLines);
                        // The line ends with a trailing tab and a newline, and it is not flushed
                        // here.
                        streamWriter.Write(data.ToString());
                    }
                }
            }
        }
    }
}
