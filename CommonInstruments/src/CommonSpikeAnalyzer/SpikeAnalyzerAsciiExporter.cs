/*
 * Writes the spike analyzer's results as tab-separated text, either with every section in one file
 * or with each section in its own file. ExportAllToFile is the entry point. It stores the analyzer
 * in a field, works out the target name, keeps only the electrodes listed in the configuration,
 * and asks before any existing file is replaced. It then hands off to the combined or the
 * per-section writer. Each section builder appends to a StringBuilder and pulls its data from the
 * stored analyzer, so that field must be set before any private builder runs. Text is built fully
 * in memory and written with one StreamWriter per file at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// Manages ascii export of Spike Analyzer
    /// </summary>
    public class SpikeAnalyzerAsciiExporter
    {
        /// <summary>
        /// Holds the spike analyzer
        /// </summary>
        private SpikeAnalyzerBase spikeAnalyzer;

        /// <summary>
        /// Exports all available data to common file
        /// </summary>
        /// <param name="analyzer">Spike analyzer with data</param>
        /// <param name="fileName">File name</param>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="layout">Mea layout</param>
        /// <param name="arrayIndex">Array index</param>
        /// <param name="config">Export configuration</param>
        public void ExportAllToFile(SpikeAnalyzerBase analyzer, string fileName, List<MeaElectrode> electrodes, MeaLayout layout, int arrayIndex, SpikeAnalyzerAsciiExportConfig config)
        {
            // Every private builder below reads this field instead of taking the analyzer as a
            // parameter, so it has to be assigned before any of them is called; it keeps the
            // analyzer of the most recent call.
            spikeAnalyzer = analyzer;

            // With a layout of exactly one array the name passes through unchanged; otherwise the
            // array name is inserted before the extension, e.g. "run.txt" for array "A" becomes
            // "run_A.txt" in the same directory.
            string saveFileName = CreateFileName(fileName, layout, arrayIndex);

            // Filtering keeps the caller's order, and this filtered list decides which electrodes
            // appear and in what column order in every section; electrodes whose HardwareID is not
            // in config.Electrodes are dropped.
            electrodes = electrodes.Where(e => config.Electrodes.Contains(e.HardwareID)).ToList();

            // If AsciiFormat is neither of the two handled values, neither branch runs and nothing
            // is written.
            if (config.AsciiFormat == EnAsciiFormat.AllInOneFile)
            {
                // A refusal in the overwrite dialog ends the export before any text is built, so
                // the existing file stays untouched.
                if (!CheckIfOverrideFile(saveFileName))
                {
                    return;
                }

                ExportAllToCommonFile(saveFileName, electrodes, arrayIndex, config);
            }
            else if (config.AsciiFormat == EnAsciiFormat.OneFilePerParameter)
            {
                // Keys are the section suffix constants and values are full paths built from the
                // (possibly array-suffixed) base name; only enabled sections get an entry.
                Dictionary<string, string> filesToBeExported = CreateFileNames(saveFileName, config);
                // All target paths are checked together so the user answers one dialog for the
                // whole set; declining cancels every file, not just the existing ones.
                if (!CheckIfOverrideFiles(filesToBeExported.Values))
                {
                    return;
                }

                // The dictionary is passed on so each section writer looks up its own path by
                // suffix key.
                ExportAllToFiles(filesToBeExported, electrodes, arrayIndex, config);
            }
        }

        /// <summary>
        /// Exports all to common file
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="arrayIndex">Array index</param>
        /// <param name="config">Export configuration</param>
        private void ExportAllToCommonFile(string fileName, List<MeaElectrode> electrodes, int arrayIndex, SpikeAnalyzerAsciiExportConfig config)
        {
            // Sections are appended in a fixed order: title, instantaneous, binned, histograms,
            // numerical results, each only when enabled, so the file layout follows that sequence
            // whatever the configuration order.
            StringBuilder stringBuilder = new StringBuilder();

            CreateHeader(stringBuilder);

            if (config.InstantaneousExportConfig.Enabled)
            {
                AppendInstParams(electrodes, stringBuilder, config.InstantaneousExportConfig);
            }

            if (config.BinnedExportConfig.Enabled)
            {
                AppendBinnedParams(electrodes, stringBuilder, config.BinnedExportConfig);
            }

            if (config.HistogramExportConfig.Enabled)
            {
                ExportHistograms(electrodes, stringBuilder, spikeAnalyzer);
            }

            if (config.NumericalResults)
            {
                AppendNumericalResults(electrodes, stringBuilder);
            }

            // The file is opened only after all text is built, so an exception while collecting
            // data leaves any existing file unchanged; StreamWriter(path) creates or truncates the
            // file and the using block flushes and closes it.
            using (var outputFile = new StreamWriter(fileName))
            {
                outputFile.Write(stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Appends Numerical Results
        /// </summary>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="stringBuilder">Used Stringbuilder</param>
        private void AppendNumericalResults(List<MeaElectrode> electrodes, StringBuilder stringBuilder)
        {
            // Two blank lines separate this block from whatever section came before it; in
            // per-section mode they appear right after the title line.
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Numerical Results:");
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Channel\tNumber Of Spikes");

            // A blank line sits between the column header and the first data row.
            stringBuilder.AppendLine(string.Empty);

            // Rows follow the order in which the analyzer yields its (element, count) pairs, one
            // line per pair, e.g. an element named "12" with 42 spikes gives "12\t42".
            foreach (var (element, numberOfSpikes) in spikeAnalyzer.CreateNumericalResultsData(electrodes))
            {
                stringBuilder.AppendLine($"{element.Name}\t{numberOfSpikes}");
            }
        }

        /// <summary>
        /// Appends histograms
        /// </summary>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="sb">Used Stringbuilder</param>
        /// <param name="spikeAnalyzer">Spike analyzer which provides data</param>
        public static void ExportHistograms(List<MeaElectrode> electrodes, StringBuilder sb, SpikeAnalyzerBase spikeAnalyzer)
        {
            // This method is public and static and takes the analyzer as an argument, so it does
            // not depend on the spikeAnalyzer field being set.
            sb.AppendLine(string.Empty);
            sb.AppendLine(string.Empty);
            sb.AppendLine("Histograms:");
            sb.AppendLine(string.Empty);

            // The header is two rows: electrode names under "Interval", then "[ms]" and one "N"
            // per electrode.
            foreach (string st in CreateHistogramFileHeader(electrodes))
            {
                sb.AppendLine(st);
            }

            // {interval}\t{n1}\t{n2}\t{n3}...\n
            foreach (((long start, long end) interval, List<long> numberOfSpikes) ex in spikeAnalyzer.CreateHistogramData(electrodes))
            {
                // Each interval becomes one row; the counts are written in the order the analyzer
                // returns them, so they line up with the header columns only while that order
                // matches the electrode list.
                List<string> stringOfNumberOfSpikes = new List<string>();

                foreach (long numberOfSpikes in ex.numberOfSpikes)
                {
                    stringOfNumberOfSpikes.Add(numberOfSpikes.ToString());
                }

                // An interval with start 0 and end 100 and counts 3 and 5 gives "0ms-100ms\t3\t5";
                // data rows have no trailing tab, unlike the header rows.
                string line = $"{ex.interval.start}ms-{ex.interval.end}ms\t{string.Join("\t", stringOfNumberOfSpikes)}";

                sb.AppendLine(line);
            }
        }

        /// <summary>
        /// Creates the Histogram File Header
        /// </summary>
        /// <param name="electrodes">Electrodes</param>
        /// <returns>Histogram File Header</returns>
        private static List<string> CreateHistogramFileHeader(List<MeaElectrode> electrodes)
        {
            // Both header rows are built by string concatenation with a tab after every cell, so
            // each ends with a trailing tab.
            List<string> histogramFileHeader = new List<string>();

            // Create the header
            string firstLine = "Interval\t";

            foreach (MeaElectrode electrode in electrodes)
            {
                // For electrodes "12" and "13" the first row becomes "Interval\t12\t13\t".
                firstLine += electrode.Name + "\t";
            }

            histogramFileHeader.Add(firstLine);

            // The same variable is reused for the second row, which starts with the unit of the
            // interval column.
            firstLine = "[ms]\t";

            foreach (MeaElectrode electrode in electrodes)
            {
                // The electrode itself is not read here; the loop only emits one "N" per electrode
                // so this row has as many cells as the name row, e.g. "[ms]\tN\tN\t".
                firstLine += "N\t";
            }

            histogramFileHeader.Add(firstLine);

            return histogramFileHeader;
        }

        /// <summary>
        /// Appends BinnedParameters to file
        /// </summary>
        /// <param name="electrodes">Enabled electrodes</param>
        /// <param name="stringBuilder">Used Stringbuilder</param>
        /// <param name="exportConfiguration">Export configuration</param>
        private void AppendBinnedParams(List<MeaElectrode> electrodes, StringBuilder stringBuilder, BinnedExportConfig exportConfiguration)
        {
            // Unlike the instantaneous section, binned data is one table for all electrodes: one
            // row per time bin, with columns grouped by electrode and, within each electrode, by
            // enabled parameter.
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Binned Parameters:");
            stringBuilder.AppendLine(string.Empty);

            // Three header rows come first: electrode name per column, parameter export name, then
            // unit in brackets.
            foreach (string st in CreateExportBinnedFileHeader(electrodes, exportConfiguration))
            {
                stringBuilder.AppendLine(st);
            }

            // Data rows are collected first and appended after the loop, so the header stays above
            // every data row.
            List<string> linesToAppend = new List<string>();

            // Each item pairs a bin timestamp with, per element, a list of (parameter,
            // description, raw value) triples.
            foreach (var (timeStamp, parameterList) in spikeAnalyzer.CreateBinnedParameterData(electrodes))
            {
                List<string> exportParametersStrings = new List<string>();
                foreach (var (element, parameterDataOfElement) in parameterList)
                {
                    List<string> valueList = new List<string>();

                    foreach (var (parameter, parameterDescription, value) in parameterDataOfElement)
                    {
                        // Disabled parameters are skipped both here and in the header; the header
                        // lists enabled parameters in Enum.GetValues order, so values land under
                        // the right heading only while the analyzer supplies them in that same
                        // order.
                        if (exportConfiguration.IsParameterEnabled(parameter))
                        {
                            double conversionFactor = parameterDescription.ConversionFactorForExport;
                            // The raw value is divided by the description's export factor and
                            // formatted with its Precision as fixed-point, e.g. 0.25 with factor
                            // 0.001 and Precision 2 gives "250.00"; formatting uses the current
                            // culture, so the decimal separator can differ between machines.
                            double convertedValue = value / conversionFactor;
                            string valueString = convertedValue.ToString("F" + parameterDescription.Precision);

                            valueList.Add(valueString);
                        }
                    }

                    // The values of one element are appended to the row's flat list, so all
                    // enabled values of one element sit next to each other, matching the header's
                    // grouping.
                    foreach (string valueString in valueList)
                    {
                        exportParametersStrings.Add(valueString);
                    }
                }

                string exportParameters = string.Join("\t", exportParametersStrings);
                // Bin timestamps always get five decimals, e.g. 1.5 becomes "1.50000".
                string t = timeStamp.ToString("F5");
                linesToAppend.Add($"{t}\t{exportParameters}");
            }

            foreach (string lineToAppend in linesToAppend)
            {
                stringBuilder.AppendLine(lineToAppend);
            }
        }

        /// <summary>
        /// Creates file header for export
        /// </summary>
        /// <param name="electrodes">Enabled electrodes</param>
        /// <param name="exportConfiguration">Export configuration</param>
        /// <returns>File header</returns>
        private List<string> CreateExportBinnedFileHeader(List<MeaElectrode> electrodes, BinnedExportConfig exportConfiguration)
        {
            // Each of the three header rows starts with one cell for the time column: "t", an
            // empty cell, then "[s]".
            List<string> headerRows = new List<string>();

            //  Create column header
            string columnValueForTime = "t";

            List<string> headerRow1 = new List<string>();
            headerRow1.Add(columnValueForTime);
            foreach (MeaElectrode branelorElectrode in electrodes)
            {
                // Enum.GetValues yields the values sorted by underlying value, and that order sets
                // the column order inside each electrode group.
                foreach (EnSpikeAnalyzerBinParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
                {
                    if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                    {
                        // The electrode name is repeated once per enabled parameter so every
                        // column is labelled; with electrodes A and B and two enabled parameters
                        // the row is "t\tA\tA\tB\tB".
                        headerRow1.Add(branelorElectrode.Name);
                    }
                }
            }
            headerRows.Add(string.Join("\t", headerRow1));

            //  Create column header
            string columnValueForNames = "";

            List<string> headerRow2 = new List<string>();
            headerRow2.Add(columnValueForNames);

            foreach (MeaElectrode branelorElectrode in electrodes)
            {
                foreach (EnSpikeAnalyzerBinParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
                {
                    if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                    {
                        // ParameterHelper.GetDescription supplies the export name and unit; the
                        // same filter and order as the first row keep these cells under the
                        // matching electrode.
                        headerRow2.Add($"{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).NameForExport}");
                    }
                }
            }
            headerRows.Add(string.Join("\t", headerRow2));
            // The units row puts "[s]" over the time column, and each parameter unit is wrapped in
            // brackets.
            string columnValueForUnits = "[s]";

            List<string> headerRow3 = new List<string>();
            headerRow3.Add(columnValueForUnits);
            // Add "[" + "]" for all columns if the result should be shown
            foreach (MeaElectrode branelorElectrode in electrodes)
            {
                foreach (EnSpikeAnalyzerBinParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
                {
                    if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                    {
                        headerRow3.Add($"[{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).UnitForExport}]");
                    }
                }
            }
            headerRows.Add(string.Join("\t", headerRow3));

            return headerRows;
        }

        /// <summary>
        /// Appends instantaneousParameters
        /// </summary>
        /// <param name="electrodes">Enabled electrodes</param>
        /// <param name="stringBuilder">Used Stringbuilder</param>
        /// <param name="exportConfiguration">Export configuration</param>
        private void AppendInstParams(List<MeaElectrode> electrodes, StringBuilder stringBuilder, InstantaneousExportConfig exportConfiguration)
        {
            // Here every electrode gets its own block: its three header rows, one row per time
            // value, then a blank line.
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Instantaneous Parameters:");
            stringBuilder.AppendLine(string.Empty);

            foreach (MeaElectrode branelorElectrode in electrodes)
            {
                foreach (string st in CreateExportInstFileHeader(branelorElectrode, exportConfiguration))
                {
                    stringBuilder.AppendLine(st);
                }

                // The result carries timeValues and parameterNameValues, a list of ((parameter,
                // description), values) entries. When timeValues is null the electrode still gets
                // its header and trailing blank line but no data rows.
                var singleElectrodeParameterData = spikeAnalyzer.CreateParameterDataForElectrode(branelorElectrode);
                if (singleElectrodeParameterData.timeValues != null)
                {
                    // The loop index selects the same position in timeValues and in every
                    // parameter's value list, so each value list must hold at least as many
                    // entries as timeValues.
                    for (int parameterValues = 0; parameterValues < singleElectrodeParameterData.timeValues.Count; parameterValues++)
                    {
                        string parameter = string.Empty;
                        parameter += singleElectrodeParameterData.timeValues[parameterValues].ToString("F5") + "\t";

                        // This counter tracks the position of the current entry in
                        // parameterNameValues so its description can be read by index; it advances
                        // for disabled parameters too, keeping it equal to the foreach position.
                        int rowIndexForCurrentTime = 0;
                        foreach (var ((enSpikeAnalyzerParameter, _), parameterValueList) in singleElectrodeParameterData.parameterNameValues)
                        {
                            if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                            {
                                double conversionFactor = singleElectrodeParameterData.parameterNameValues[rowIndexForCurrentTime].Item1.Item2
                                    .ConversionFactorForExport;
                                double convertedValue = parameterValueList[parameterValues] / conversionFactor;
                                // Each cell is followed by a tab, so data rows end with a trailing
                                // tab, while the header rows built with string.Join do not.
                                string valueString = convertedValue.ToString("F" + singleElectrodeParameterData.parameterNameValues[rowIndexForCurrentTime].Item1.Item2.Precision) + "\t";

                                parameter += valueString;
                            }

                            rowIndexForCurrentTime++;
                        }

                        stringBuilder.AppendLine(parameter);
                    }
                }

                // The blank line separates this electrode's block from the next one.
                stringBuilder.AppendLine(string.Empty);
            }
        }

        /// <summary>
        /// Appends a value if the parameter is selected.
        /// A corresponding character is appended at the correct position if necessary
        /// </summary>
        /// <param name="isSelectedForExport">Is selected for export</param>
        /// <param name="value">Value which should be appended</param>
        /// <param name="line">Line which should be extended by the value</param>
        /// <param name="elementWasNotJustAddedToTheLine">Is set to false if the value was appended</param>
        private void AppendValueIfVisible(bool isSelectedForExport, string value, StringBuilder line, ref bool elementWasNotJustAddedToTheLine)
        {
            if (!isSelectedForExport)
            {
                return;
            }

            if (!elementWasNotJustAddedToTheLine)
            {
                line.Append("\t");
            }

            line.Append(value);

            elementWasNotJustAddedToTheLine = false;
        }

        /// <summary>
        /// Creates export file header for instantaneous parameters
        /// </summary>
        /// <param name="branelorElectrode">Electrode</param>
        /// <param name="exportConfiguration">Current exporter configuration</param>
        /// <returns>File header</returns>
        private List<string> CreateExportInstFileHeader(MeaElectrode branelorElectrode, InstantaneousExportConfig exportConfiguration)
        {
            // The layout matches the binned header but covers a single electrode and the
            // EnSpikeAnalyzerParameter values, again in Enum.GetValues order.
            List<string> headerRows = new List<string>();

            //  Create column header
            string columnValueForTime = "t";

            List<string> headerRow1 = new List<string>();
            headerRow1.Add(columnValueForTime);

            foreach (EnSpikeAnalyzerParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
            {
                if (!exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    continue;
                }

                // The name is repeated for each enabled parameter so the first row has one cell
                // per data column, e.g. "t\t12\t12" for two enabled parameters.
                headerRow1.Add(branelorElectrode.Name);
            }

            headerRows.Add(string.Join("\t", headerRow1));

            //  Create column header
            string columnValueForNames = "";

            List<string> headerRow2 = new List<string>();
            headerRow2.Add(columnValueForNames);

            foreach (EnSpikeAnalyzerParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
            {
                if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    // Same filter and order as the first row, so each export name sits under its
                    // electrode cell.
                    headerRow2.Add($"{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).NameForExport}");
                }
            }

            headerRows.Add(string.Join("\t", headerRow2));
            string columnValueForUnits = "[s]";
            
            List<string> headerRow3 = new List<string>();
            // This cell holds "[s]" above the time column, so this row lines up with the two rows
            // above it.
            headerRow3.Add(columnValueForUnits);

            foreach (EnSpikeAnalyzerParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
            {
                // Add "[" + "]" for all columns which should be appended
                if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    columnValueForUnits += "[" + ParameterHelper.GetDescription(enSpikeAnalyzerParameter).UnitForExport + "]" + "\t";
                    headerRow3.Add($"[{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).UnitForExport}]");
                }
            }
            headerRows.Add(string.Join("\t", headerRow3));

            return headerRows;
        }

        /// <summary>
        /// Exports all to several files
        /// </summary>
        /// <param name="filesToBeExported">Files to be exported</param>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="arrayIndex">Array index</param>
        /// <param name="config">Export configuration</param>
        private void ExportAllToFiles(Dictionary<string, string> filesToBeExported, List<MeaElectrode> electrodes, int arrayIndex, SpikeAnalyzerAsciiExportConfig config)
        {
            // Each enabled section is written to its own file, one after another, and each file
            // starts with the title line. An exception partway leaves the files already written in
            // place.
            bool exportInst = config.InstantaneousExportConfig.Enabled;

            // Export Inst params
            if (exportInst && filesToBeExported.ContainsKey(SpikeAnalyzerAsciiExportConfig.InstantaneousFileSuffix))
            {
                StringBuilder stringBuilderInst = new StringBuilder();

                CreateHeader(stringBuilderInst);

                ExportInstParamsInSeparatedFile(electrodes, stringBuilderInst, config.InstantaneousExportConfig);

                // The path is looked up by the same suffix key that CreateFileNames used when it
                // built the dictionary.
                using (var outputFileInst = new StreamWriter(filesToBeExported[SpikeAnalyzerAsciiExportConfig.InstantaneousFileSuffix]))
                {
                    outputFileInst.Write(stringBuilderInst.ToString());
                }
            }

            // Export binned params
            if (config.BinnedExportConfig.Enabled && filesToBeExported.ContainsKey(SpikeAnalyzerAsciiExportConfig.BinnedFileSuffix))
            {
                StringBuilder stringBuilderBin = new StringBuilder();

                CreateHeader(stringBuilderBin);

                ExportBinnedParamsInSeparatedFile(electrodes, stringBuilderBin, config.BinnedExportConfig);

                using (var outputFileBin = new StreamWriter(filesToBeExported[SpikeAnalyzerAsciiExportConfig.BinnedFileSuffix]))
                {
                    outputFileBin.Write(stringBuilderBin.ToString());
                }
            }

            // Export Histograms
            if (config.HistogramExportConfig.Enabled && filesToBeExported.ContainsKey(SpikeAnalyzerAsciiExportConfig.HistogramFileSuffix))
            {
                StringBuilder stringBuilderHistogram = new StringBuilder();

                CreateHeader(stringBuilderHistogram);

                ExportHistogramInSeparatedFile(electrodes, stringBuilderHistogram);

                using (var outputFileHistogram = new StreamWriter(filesToBeExported[SpikeAnalyzerAsciiExportConfig.HistogramFileSuffix]))
                {
                    outputFileHistogram.Write(stringBuilderHistogram.ToString());
                }
            }

            // Numerical results are a plain flag on the configuration, not a sub-configuration
            // with its own Enabled property.
            if (config.NumericalResults && filesToBeExported.ContainsKey(SpikeAnalyzerAsciiExportConfig.NumericalResultsFileSuffix))
            {
                StringBuilder stringBuilderNumericalResults = new StringBuilder();
                CreateHeader(stringBuilderNumericalResults);

                ExportNumericalResultsInSeparatedFile(electrodes, stringBuilderNumericalResults);

                using (var outputFileNumericalResults = new StreamWriter(filesToBeExported[SpikeAnalyzerAsciiExportConfig.NumericalResultsFileSuffix]))
                {
                    outputFileNumericalResults.Write(stringBuilderNumericalResults.ToString());
                }
            }
        }

        /// <summary>
        /// The numerical results block has the same layout in both modes, including its two leading
        /// blank lines.
        /// </summary>
        private void ExportNumericalResultsInSeparatedFile(List<MeaElectrode> electrodes, StringBuilder stringBuilder)
        {
            // Relies on the spikeAnalyzer field set by ExportAllToFile.
            AppendNumericalResults(electrodes, stringBuilder);
        }

        /// <summary>
        /// Exports Histogram in a separated file
        /// </summary>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="stringBuilder">String builder</param>
        private void ExportHistogramInSeparatedFile(List<MeaElectrode> electrodes, StringBuilder stringBuilder)
        {
            // Histograms look the same as in the combined file; the stored analyzer is passed to
            // the static builder.
            ExportHistograms(electrodes, stringBuilder, spikeAnalyzer);
        }

        /// <summary>
        /// Exports binned parameters in a separated file
        /// </summary>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="stringBuilder">String builder</param>
        /// <param name="exportConfiguration">Export configuration</param>
        private void ExportBinnedParamsInSeparatedFile(List<MeaElectrode> electrodes, StringBuilder stringBuilder, BinnedExportConfig exportConfiguration)
        {
            // In per-section mode the binned data is laid out in long form: one row per electrode
            // per time bin, with the electrode name in the first column and one column per enabled
            // parameter.
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Binned Parameters:");
            stringBuilder.AppendLine(string.Empty);

            // First column: Name of electrode
            List<string> rows = new List<string>();

            // "Name\t" and "t" are appended without a line break, so they end up at the start of
            // the first header row built below.
            stringBuilder.Append("Name\t");

            // Next column: time value
            stringBuilder.Append("t");

            // The empty first element makes string.Join start the row with a tab. After the
            // "Name\tt" already written, the first header row reads, for enabled parameters P and
            // Q, "Name\tt\tP\tQ".
            string columnValueForParameterName = "";
            List<string> exportParams = new List<string>();
            exportParams.Add(columnValueForParameterName);

            foreach (EnSpikeAnalyzerBinParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
            {
                if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    exportParams.Add($"{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).NameForExport}");
                }
            }

            rows.Add(string.Join("\t", exportParams));

            // The leading tab leaves the cell under "Name" empty and puts "[s]" under "t", e.g.
            // "\t[s]\t[u1]\t[u2]".
            string columnValueForParameterUnit = "\t[s]";
            List<string> exportUnits = new List<string>();
            exportUnits.Add(columnValueForParameterUnit);

            foreach (EnSpikeAnalyzerBinParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
            {
                if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    exportUnits.Add($"[{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).UnitForExport}]");
                }
            }

            rows.Add(string.Join("\t", exportUnits));

            // Both header rows are appended only now, after the "Name\tt" prefix, which completes
            // the first of them.
            foreach (string row in rows)
            {
                stringBuilder.AppendLine(row);
            }

            foreach (MeaElectrode branelorElectrode in electrodes)
            {
                // Binned data for one electrode has the same shape as the instantaneous data:
                // timeValues plus ((parameter, description), values) entries. A null timeValues
                // produces no rows for that electrode.
                var singleElectrodeParameterData = spikeAnalyzer.CreateBinnedParameterDataForElectrode(branelorElectrode);
                if (singleElectrodeParameterData.timeValues != null)
                {
                    for (int parameterValues = 0; parameterValues < singleElectrodeParameterData.timeValues.Count; parameterValues++)
                    {
                        // The electrode name goes straight into the builder, and
                        // AppendLine(parameter) below finishes the same row with the time and
                        // values.
                        stringBuilder.Append(branelorElectrode.Name + "\t");

                        string parameter = string.Empty;
                        parameter += singleElectrodeParameterData.timeValues[parameterValues].ToString("F5") + "\t";

                        // This counter mirrors the foreach position so the description can be read
                        // by index; it advances for skipped parameters as well.
                        int rowIndexForCurrentTime = 0;
                        foreach (var ((enSpikeAnalyzerParameter, _), parameterValueList) in singleElectrodeParameterData.parameterNameValues)
                        {
                            if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                            {
                                double conversionFactor = singleElectrodeParameterData.parameterNameValues[rowIndexForCurrentTime].Item1.Item2
                                    .ConversionFactorForExport;
                                double convertedValue = parameterValueList[parameterValues] / conversionFactor;
                                // Values are divided by the export factor and formatted with the
                                // description's precision, each followed by a tab, so rows end
                                // with a trailing tab.
                                string valueString = convertedValue.ToString("F" + singleElectrodeParameterData.parameterNameValues[rowIndexForCurrentTime].Item1.Item2.Precision) + "\t";

                                parameter += valueString;
                            }

                            rowIndexForCurrentTime++;
                        }

                        stringBuilder.AppendLine(parameter);
                    }
                }
            }
        }
        
        /// <summary>
        /// Exports the instantaneous parameters in a separated file
        /// </summary>
        /// <param name="electrodes">Electrodes</param>
        /// <param name="stringBuilder">String builder</param>
        /// <param name="exportConfiguration">Export configuration</param>
        private void ExportInstParamsInSeparatedFile(List<MeaElectrode> electrodes, StringBuilder stringBuilder, InstantaneousExportConfig exportConfiguration)
        {
            // Uses the same long-form layout as the separate binned file, but with instantaneous
            // parameters and CreateParameterDataForElectrode as the data source.
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Instantaneous Parameters:");
            stringBuilder.AppendLine(string.Empty);

            // First column: Name of electrode
            List<string> rows = new List<string>();

            // "Name\t" and "t" are written without a line break, so they begin the first header
            // row appended below.
            stringBuilder.Append("Name\t");

            // Next column: time value
            stringBuilder.Append("t");

            string columnValueForParameterName = "";
            List<string> exportParams = new List<string>();
            exportParams.Add(columnValueForParameterName);

            foreach (EnSpikeAnalyzerParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
            {
                if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    exportParams.Add($"{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).NameForExport}");
                }
            }
            // With enabled parameters P and Q this row, after the prefix, becomes "Name\tt\tP\tQ".
            rows.Add(string.Join("\t", exportParams));

            // The leading tab leaves the Name column empty in the units row and puts "[s]" under
            // the time column.
            string columnValueForParameterUnit = "\t[s]";
            List<string> exportUnits = new List<string>();
            exportUnits.Add(columnValueForParameterUnit);

            foreach (EnSpikeAnalyzerParameter enSpikeAnalyzerParameter in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
            {
                if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                {
                    exportUnits.Add($"[{ParameterHelper.GetDescription(enSpikeAnalyzerParameter).UnitForExport}]");
                }
            }

            rows.Add(string.Join("\t", exportUnits));

            foreach (string row in rows)
            {
                stringBuilder.AppendLine(row);
            }

            foreach (MeaElectrode branelorElectrode in electrodes)
            {
                // When timeValues is null this electrode contributes no rows; the loop moves on
                // without adding any separator.
                var singleElectrodeParameterData = spikeAnalyzer.CreateParameterDataForElectrode(branelorElectrode);
                if (singleElectrodeParameterData.timeValues != null)
                {
                    for (int parameterValues = 0; parameterValues < singleElectrodeParameterData.timeValues.Count; parameterValues++)
                    {
                        // Each row begins with the electrode name, so rows from different
                        // electrodes can be told apart in one table.
                        stringBuilder.Append(branelorElectrode.Name + "\t");

                        string parameter = string.Empty;
                        parameter += singleElectrodeParameterData.timeValues[parameterValues].ToString("F5") + "\t";

                        // Kept in step with the foreach position so the description at the same
                        // index supplies the factor and precision.
                        int rowIndexForCurrentTime = 0;
                        foreach (var ((enSpikeAnalyzerParameter, _), parameterValueList) in singleElectrodeParameterData.parameterNameValues)
                        {
                            if (exportConfiguration.IsParameterEnabled(enSpikeAnalyzerParameter))
                            {
                                double conversionFactor = singleElectrodeParameterData.parameterNameValues[rowIndexForCurrentTime].Item1.Item2
                                    .ConversionFactorForExport;
                                double convertedValue = parameterValueList[parameterValues] / conversionFactor;
                                string valueString = convertedValue.ToString("F" + singleElectrodeParameterData.parameterNameValues[rowIndexForCurrentTime].Item1.Item2.Precision) + "\t";

                                parameter += valueString;
                            }

                            rowIndexForCurrentTime++;
                        }
                        // Completes the row that was started with the electrode name.
                        stringBuilder.AppendLine(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a file header
        /// </summary>
        /// <param name="stringBuilder">Used StringBuilder</param>
        private static void CreateHeader(StringBuilder stringBuilder)
        {
            // Every output file, in both modes, starts with this title line followed by a blank
            // line.
            stringBuilder.AppendLine("Multi Channel Experimenter Spike Analyzer ASCII Export");
            stringBuilder.AppendLine();
        }

        /// <summary>
        /// Creates a file name
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="layout">Users MeaLayout </param>
        /// <param name="arrayIndex">Array Index</param>
        /// <returns>Created file name</returns>
        private static string CreateFileName(string fileName, MeaLayout layout, int arrayIndex)
        {
            // Any count other than one, including zero, leads to the array name being added to the
            // file name.
            int arrays = layout.GetNumberOfArrays();

            if (arrays != 1)
            {
                string saveName = layout.GetArrayNameFromArrayIndex(arrayIndex);

                return CreateSingleFileName(fileName, saveName);
            }

            return fileName;
        }

        /// <summary>
        /// Creates a single file name
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="saveName">Save Name for the file</param>
        /// <returns>Created file name</returns>
        private static string CreateSingleFileName(string fileName, string saveName)
        {
            // The Personal folder is used only when GetDirectoryName returns null, as it does for
            // a root path.
            string directory = Path.GetDirectoryName(fileName);
            if (directory == null)
            {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // The extra part is joined with an underscore before the original extension, e.g.
            // "D:\rec\exp.txt" with saveName "X" gives "D:\rec\exp_X.txt".
            string saveFileName = Path.GetFileNameWithoutExtension(fileName) + "_" + saveName +
                                  Path.GetExtension(fileName);
            saveFileName = Path.Combine(directory, saveFileName);

            return saveFileName;
        }

        /// <summary>
        /// Creates file names
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="exportConfiguration">Export configuration</param>
        /// <returns>List of names</returns>
        private Dictionary<string, string> CreateFileNames(string fileName, SpikeAnalyzerAsciiExportConfig exportConfiguration)
        {
            // Receives the name that may already carry an array suffix, so per-section names can
            // carry two suffixes, e.g. "run_A_X.txt". Dictionary.Add would throw if two suffix
            // constants were equal.
            Dictionary<string, string> names = new Dictionary<string, string>();

            bool exportInst = exportConfiguration.InstantaneousExportConfig.Enabled;
            if (exportInst)
            {
                string saveFileName = CreateSingleFileName(fileName, SpikeAnalyzerAsciiExportConfig.InstantaneousFileSuffix);
                names.Add(SpikeAnalyzerAsciiExportConfig.InstantaneousFileSuffix, saveFileName);
            }

            if (exportConfiguration.BinnedExportConfig.Enabled)
            {
                string saveFileName = CreateSingleFileName(fileName, SpikeAnalyzerAsciiExportConfig.BinnedFileSuffix);
                names.Add(SpikeAnalyzerAsciiExportConfig.BinnedFileSuffix, saveFileName);
            }

            if (exportConfiguration.HistogramExportConfig.Enabled)
            {
                string saveFileName = CreateSingleFileName(fileName, SpikeAnalyzerAsciiExportConfig.HistogramFileSuffix);
                names.Add(SpikeAnalyzerAsciiExportConfig.HistogramFileSuffix, saveFileName);
            }

            if (exportConfiguration.NumericalResults)
            {
                string saveFileName = CreateSingleFileName(fileName, SpikeAnalyzerAsciiExportConfig.NumericalResultsFileSuffix);
                names.Add(SpikeAnalyzerAsciiExportConfig.NumericalResultsFileSuffix, saveFileName);
            }

            return names;
        }

        /// <summary>
        /// Checks before saving if the file exists. If the file exists, a dialog appears asking the user whether to overwrite the file or not.
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>True, if the file should be saved, else false</returns>
        private static bool CheckIfOverrideFile(string fileName)
        {
            // Returns true without a dialog when the file is absent; any answer other than Yes in
            // the modal MessageBox cancels.
            bool returnStatement = true;
            if (File.Exists(fileName))
            {
                if (MessageBox.Show($"'{fileName}' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    returnStatement = false;
                }
            }
            return returnStatement;
        }

        /// <summary>
        /// Checks before saving if the files exist. If the files exist, a dialog appears asking the user whether to overwrite the files or not.
        /// </summary>
        /// <param name="fileNames">List of file names</param>
        /// <returns>True, if the files should be saved, else false</returns>
        private static bool CheckIfOverrideFiles(IEnumerable<string> fileNames)
        {
            bool returnStatement = true;

            // Only the paths that already exist are collected, so the dialog names just those.
            List<string> alreadyExistingFiles = fileNames.Where(File.Exists).ToList();
            int numberOfAlreadyExistingFiles = alreadyExistingFiles.Count;

            // With no existing files no case matches and the method returns true without showing a
            // dialog.
            switch (numberOfAlreadyExistingFiles)
            {
                case 1:
                    // A single existing file gets the same wording as in CheckIfOverrideFile.
                    if (MessageBox.Show($"'{alreadyExistingFiles[0]}' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        returnStatement = false;
                    }

                    break;
                case int count when count > 1:
                    // Every existing path is listed on its own line in one dialog, and a single
                    // answer covers them all.
                    string messageBoxString = "The following files already exist:" + Environment.NewLine + Environment.NewLine;

                    foreach (string existingFile in alreadyExistingFiles)
                    {
                        messageBoxString += existingFile + Environment.NewLine;
                    }

                    // Any answer other than Yes cancels the whole export, including files that did
                    // not exist yet.
                    if (MessageBox.Show(messageBoxString + "\nDo you want to replace them?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        returnStatement = false;
                    }

                    break;
            }

            return returnStatement;
        }
    }
}
