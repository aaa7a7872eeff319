/*
 * Writes PSTH analyzer parameter results for a chosen set of electrodes to tab-separated text
 * files on demand. ExportAllToFile is the entry point: it keeps the analyzer in a field that the
 * row writers read later, derives a base file name per array, filters the electrodes, asks before
 * overwriting, then builds either one combined file or one file per output kind. Each file's text
 * is built fully in a StringBuilder and only then written in one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Text;
using GalteLio.Parameter;
using Branelor.MeaConfigurations;

namespace CommonInstruments.CommonPSTH {
    /// <summary>
    /// responsible for saving results manually to asci files
    /// </summary>
    public class PsthAnalyzerAsciiExporter {
        #region private members
        /// <summary>
        /// Set by ExportAllToFile and read by addParametersTo and writeParameterHeadContentTo to
        /// fetch per-electrode data, so those must not run before an export call has assigned it.
        /// </summary>
        private PsthInstrumentBase psthInstrument;
        #endregion

        #region public methods
        /// <summary>
        /// Formats other than the two handled below produce no file and no prompt. If the user
        /// declines to replace an existing file, the method returns without writing anything.
        /// </summary>
        public void ExportAllToFile(PsthInstrumentBase analyzer, String fileName, List<MeaElectrode> electrodes, MeaLayout layout, Int32 arrayIndex, PsthAnalyzerAsciiExportConfig config) {
            psthInstrument = analyzer;
            // With a single array the given name is used as is; otherwise the array name is
            // appended, e.g. run.txt for array A becomes run_A.txt.
            String baseFileName = GetBaseFileName(fileName, layout, arrayIndex);
            // Keeps only electrodes whose HardwareID appears in config.Electrodes, in the incoming
            // order; an empty selection still gives a file with headers but no electrode data.
            electrodes = electrodes.Where(e => config.Electrodes.Contains(e.HardwareID)).ToList();
            if (config.AsciiFormat == EnAsciiFormat.AllInOneFile) {
                if (!checkIfFileCanBeReplace(baseFileName)) {
                    return;
                }

                writeSingleFile(baseFileName, electrodes, arrayIndex, config);
            }
            else if (config.AsciiFormat == EnAsciiFormat.OneFilePerParameter) {
                // Empty when parameter export is disabled, in which case the replace check passes
                // and writeAllFiles writes nothing.
                var fileDictionary = getFileNameDictionary(baseFileName, config);
                if (!areAllFilesReplaceable(fileDictionary.Values)) {
                    return;
                }
                writeAllFiles(fileDictionary, electrodes, arrayIndex, config);
            }
        }
        #endregion

        #region Write Single File
        /// <summary>
        /// When parameter export is disabled the file holds only the title header; StreamWriter
        /// creates or overwrites the file.
        /// </summary>
        private void writeSingleFile(String fileName, List<MeaElectrode> electrodes, Int32 arrayIndex, PsthAnalyzerAsciiExportConfig config) {
            var ascii = new StringBuilder();
            writeHeader(ascii);
            if (config.ParameterExportConfig.Enabled) {
                addParametersTo(electrodes, ascii, config.ParameterExportConfig);
            }
            using (StreamWriter sw = new StreamWriter(fileName)) {
                sw.Write(ascii.ToString());
            }
        }

        /// <summary>
        /// Each electrode becomes its own block: three heading lines, one row per timestamp, then a
        /// blank line. A row is the timestamp with five decimals, then each enabled parameter's
        /// value divided by its export conversion factor and printed with that parameter's
        /// precision; every cell ends in a tab. Example: value 2500, factor 1000, precision 2 gives
        /// 2.50. Each parameter's Data must hold at least Timestamps.Count entries, since it is
        /// indexed by timestamp position.
        /// </summary>
        private void addParametersTo(IEnumerable<MeaElectrode> electrodes, StringBuilder builder, ParameterExportConfig settings) {
            builder.AppendLine(string.Empty);
            {
                builder.AppendLine("Parameters:");
                builder.AppendLine(string.Empty);
            }
            foreach (var electrode in electrodes) {
                foreach (var headerLine in getDescriptionLinesForElectrode(electrode, settings)) {
                    builder.AppendLine(headerLine);
                }
                var parameterData = psthInstrument.CreateParameterDataForElectrode(electrode);
                // Without timestamps only the heading lines and the closing blank line are written
                // for this electrode.
                if (parameterData.Timestamps != null) {
                    for (var i = 0; i < parameterData.Timestamps.Count; i++) {
                        var line = String.Empty;
                        line += parameterData.Timestamps[i].ToString("F5") + "\t";
                        // index follows the position in parameterData.Parameter and also advances
                        // for disabled parameters, so Parameter[index] is the same entry as
                        // parameter.
                        var index = 0;
                        foreach (var parameter in parameterData.Parameter) {
                            var description = parameter.Description;
                            var data = parameter.Data;
                            if (settings.IsParameterEnabled(description.Parameter)) {
                                var conversionFactor = parameterData.Parameter[index].Description.OriginalData.ConversionFactorForExport;
                                var convertedData = data[i] / conversionFactor;
                                var paddedData = convertedData.ToString($"F{description.OriginalData.Precision}") + "\t";
                                line += paddedData;
                            }
                            index++;
                        }
                        builder.AppendLine(line);
                    }
                }
                builder.AppendLine(string.Empty);
            }
        }

        /// <summary>
        /// Builds three tab-joined heading lines whose columns follow the declaration order of
        /// EnPsthAnalyzerParameter, filtered to enabled ones: the electrode name over each
        /// parameter column after a t column, export names after an empty cell, and units with [s]
        /// for time. Example with two enabled parameters on electrode A1: the first line is t, A1,
        /// A1. Data rows take their order from parameterData.Parameter, so headings match values
        /// only when that list follows the enum order.
        /// </summary>
        private List<string> getDescriptionLinesForElectrode(MeaElectrode electrode, ParameterExportConfig settings) {
            var lines = new List<string>();
            var timeHeading = "t";
            var line1 = new List<string>() { timeHeading };
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                if (settings.IsParameterEnabled(parameter)) {
                    line1.Add(electrode.Name);
                }
            }

            lines.Add(string.Join("\t", line1));

            var emptyCell = "";
            var line2 = new List<string>() { emptyCell };
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                if (settings.IsParameterEnabled(parameter)) {
                    line2.Add(parameter.GetDescription().NameForExport);
                }
            }
            lines.Add(string.Join("\t", line2));

            var unitLine = "[s]";
            var units = new List<string> { unitLine };
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                if (settings.IsParameterEnabled(parameter)) {
                    unitLine += "[" + parameter.GetDescription().UnitForExport + "]\t";
                    units.Add("[" + parameter.GetDescription().UnitForExport + "]");
                }
            }
            lines.Add(string.Join("\t", units));
            return lines;
        }
        #endregion

        #region Write All Files

        /// <summary>
        /// Writes only the parameter file; the dictionary holds that key only when parameter export
        /// is enabled, so nothing is written otherwise.
        /// </summary>
        private void writeAllFiles(IDictionary<string, string> fileDictionary, List<MeaElectrode> electrodes, Int32 arrayIndex, PsthAnalyzerAsciiExportConfig config) {

            var isParamExportEnabled = config.ParameterExportConfig.Enabled;
            if (isParamExportEnabled && fileDictionary.ContainsKey(PsthAnalyzerAsciiExportConfig.ParameterFileSuffix)) {
                var paramAscii = new StringBuilder();
                writeHeader(paramAscii);
                writeParameterHeadContentTo(electrodes, paramAscii, config.ParameterExportConfig);
                using (StreamWriter sw = new StreamWriter(fileDictionary[PsthAnalyzerAsciiExportConfig.ParameterFileSuffix])) {
                    sw.Write(paramAscii.ToString());
                }
            }
        }

        /// <summary>
        /// Produces one table for all electrodes instead of per-electrode blocks: a Name column
        /// repeats the electrode name on every row and no blank line separates electrodes. Values
        /// use the same conversion and formatting as addParametersTo.
        /// </summary>
        private void writeParameterHeadContentTo(List<MeaElectrode> electrodes, StringBuilder builder, ParameterExportConfig settings) {
            builder.AppendLine(string.Empty);
            {
                builder.AppendLine("Parameters:");
                builder.AppendLine(string.Empty);
            }
            List<string> lines = new List<string>();
            // Name and t are appended without a line break; the empty first cell of names supplies
            // the tab after t, so the first heading line reads Name, t, then the parameter names.
            builder.Append("Name\t");
            builder.Append("t");
            var emptyCell = "";
            var names = new List<string>() { emptyCell };
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                if (settings.IsParameterEnabled(parameter)) {
                    names.Add(parameter.GetDescription().NameForExport);
                }
            }
            lines.Add(string.Join("\t", names));

            var unitLine = "[s]";
            // The empty first entry leaves the Name column blank so [s] sits under t.
            var units = new List<string> { string.Empty, unitLine };
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter))) {
                if (settings.IsParameterEnabled(parameter)) {
                    units.Add("[" + parameter.GetDescription().UnitForExport + "]");
                }
            }
            lines.Add(string.Join("\t", units));
            foreach (var line in lines) {
                builder.AppendLine(line);
            }

            foreach (var electrode in electrodes) {

                var parameterData = psthInstrument.CreateParameterDataForElectrode(electrode);
                if (parameterData.Timestamps != null) {
                    for (var i = 0; i < parameterData.Timestamps.Count; i++) {
                        builder.Append(electrode.Name + "\t");
                        var line = String.Empty;
                        line += parameterData.Timestamps[i].ToString("F5") + "\t";
                        var index = 0;
                        foreach (var parameter in parameterData.Parameter) {
                            var description = parameter.Description;
                            var data = parameter.Data;
                            if (settings.IsParameterEnabled(description.Parameter)) {
                                var conversionFactor = parameterData.Parameter[index].Description.OriginalData.ConversionFactorForExport;
                                var convertedData = data[i] / conversionFactor;
                                var paddedData = convertedData.ToString($"F{description.OriginalData.Precision}") + "\t";
                                line += paddedData;
                            }
                            index++;
                        }
                        builder.AppendLine(line);
                    }
                }
            }
        }
        #endregion

        #region writeHeaderToStreams

        /// <summary>
        /// Every export file starts with this title line and a blank line.
        /// </summary>
        private static void writeHeader(StringBuilder ascii) {
            var snippet = "Multi Channel Experimenter Psth Analyzer ASCII Export";
            ascii.AppendLine(snippet);
            ascii.AppendLine();
        }
        #endregion

        #region filenames
        private static string GetBaseFileName(string fileName, MeaLayout layout, Int32 arrayIndex) {
            var numberOfArrays = layout.GetNumberOfArrays();
            if (numberOfArrays == 1) {
                return fileName;
            }
            else {
                var arrayName = layout.GetArrayNameFromArrayIndex(arrayIndex);
                return MakeUniqueFileName(fileName, arrayName);
            }
        }

        /// <summary>
        /// Inserts _ and the suffix between name and extension, keeping the directory, e.g.
        /// data\run.txt with suffix A gives data\run_A.txt; the result is not checked for
        /// existence.
        /// </summary>
        private static string MakeUniqueFileName(string fullPath, string suffix) {
            string directory = Path.GetDirectoryName(fullPath);

            // Path.GetDirectoryName returns null for a root path, in which case the file goes to
            // the Personal folder.
            if (null == directory) {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            string unique = Path.GetFileNameWithoutExtension(fullPath) + "_" + suffix + Path.GetExtension(fullPath);
            unique = Path.Combine(directory, unique);

            return unique;
        }

        /// <summary>
        /// Maps each output kind's suffix to its full path; only the parameter file is added here,
        /// named after the base name plus _ and ParameterFileSuffix.
        /// </summary>
        private Dictionary<string, string> getFileNameDictionary(String baseFileName, PsthAnalyzerAsciiExportConfig settings) {
            var dict = new Dictionary<string, string>();
            var isParamExportEnabled = settings.ParameterExportConfig.Enabled;

            if (isParamExportEnabled) {
                var paramFilename = MakeUniqueFileName(baseFileName, PsthAnalyzerAsciiExportConfig.ParameterFileSuffix);
                dict.Add(PsthAnalyzerAsciiExportConfig.ParameterFileSuffix, paramFilename);
            }
            return dict;
        }

        #endregion

        #region MessageBox

        /// <summary>
        /// Returns true without asking when the file is absent; otherwise a modal Yes/No dialog
        /// decides and any answer but Yes cancels.
        /// </summary>
        private static bool checkIfFileCanBeReplace(String fileName) {
            if (File.Exists(fileName)) {
                if (MessageBox.Show("'" + fileName + "' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Asks once for the whole set: one existing file gets the single-file prompt, several are
        /// listed in one dialog, none pass without a dialog. Declining cancels the entire export.
        /// </summary>
        private static bool areAllFilesReplaceable(IEnumerable<String> fileNames) {
            var existingFiles = fileNames.Where(File.Exists).ToList();
            if (existingFiles.Count == 1) {
                if (MessageBox.Show("'" + existingFiles[0] + "' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes) {
                    return false;
                }
            }
            if (existingFiles.Count > 1) {
                var sb = "The following files already exist:" + Environment.NewLine + Environment.NewLine;
                foreach (var file in existingFiles) {
                    sb += file + Environment.NewLine;
                }
                if (MessageBox.Show(sb + "\nDo you want to replace them?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes) {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
