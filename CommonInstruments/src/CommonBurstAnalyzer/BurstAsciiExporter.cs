/*
 * Writes burst-analysis results for one electrode array to tab-separated text, either as one
 * combined file or as one file per enabled section. ExportBurstAnalyzerSettings is the entry
 * point. It works out the array's path, keeps only the electrodes chosen in the config, asks
 * before overwriting existing files, then hands off to ExportOneFile or ExportMultipleFiles. Both
 * build text in a StringBuilder through the section writers, which all lay out cells with
 * AppendEntryToLine. The four properties must be set before exporting, since the section writers
 * read the view model, detectors and id map from them.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using GalteLio.Parameter;

using BranelorDisplayControls.BurstAnalyzerDisplay;
using BranelorDisplayControls.BurstAnalyzerParameterDisplay;

using Branelor.MeaConfigurations;
using Branelor.Tools;


namespace CommonInstruments.CommonBurstAnalyzer
    {
    /// <summary>
    /// Holds no state of its own beyond the four injected properties, so one instance can export
    /// several arrays in turn.
    /// </summary>
    internal class BurstAsciiExporter
        {
        /// <summary>
        /// Source of the per-burst parameter series shown in the display; only the two settings
        /// writers read it.
        /// </summary>
        public BurstAnalyzerViewModel BurstAnalyzerViewModel { private get; set; }

        /// <summary>
        /// Network burst detectors keyed by array index; a missing key makes both network sections
        /// write nothing for that array.
        /// </summary>
        public Dictionary<int, NetworkBurstDetector> NetworkBurstDetectors { private get; set; }

        /// <summary>
        /// Per-channel burst detectors keyed by the timestamp id found through TimeStampIdToHwId,
        /// not by hardware id.
        /// </summary>
        public Dictionary<int, BurstDetector> BurstDetectors { private get; set; }

        /// <summary>
        /// Maps timestamp ids to hardware ids; ExportBursts looks it up in reverse with TryGetKey
        /// to find the detector key for an electrode.
        /// </summary>
        public BiDirectionalDictionary<int, long> TimeStampIdToHwId { private get; set; }

        /// <summary>
        /// The electrodes list passed in is not changed, because the filtered list is a new local
        /// copy. arrayIndex picks both the network detector and the network view model entry.
        /// </summary>
        public void ExportBurstAnalyzerSettings(string exportFilePath, List<MeaElectrode> electrodes, MeaLayout meaLayout, int arrayIndex, BurstAsciiExportConfig config)
            {
            // With several arrays on the layout, the array name is added to the file name so that
            // each array gets its own file.
            var arrayExportFilePath = GetExportFilePath(exportFilePath, meaLayout, arrayIndex);

            // Where keeps the caller's electrode order, so rows come out in that order and not in
            // the order of config.Electrodes.
            electrodes = electrodes.Where(e => config.Electrodes.Contains(e.HardwareID)).ToList();
            // In one-file mode every section goes into the same file, so only that single path
            // needs the overwrite check.
            if (config.AsciiFormat == EnAsciiFormat.OneFile)
                {
                // A false return means the user declined to overwrite, and nothing is written.
                if (CheckIfFileExistsAndWarnIfTrue(arrayExportFilePath))
                    {
                    ExportOneFile(arrayExportFilePath, electrodes, arrayIndex, config);
                    }

                return;
                }

            // Holds one path per enabled section, keyed by section name; paths get section
            // suffixes only when more than one section is enabled.
            var files = GetExportFilePathsFileExtensionDictionary(arrayExportFilePath, config);
            // Every clash is listed in one prompt, and declining it cancels all files, not just
            // the existing ones.
            if (CheckIfFileExistsAndWarnIfTrue(files.Values) == false)
                {
                return;
                }

            ExportMultipleFiles(files, electrodes, arrayIndex, config);
            }

        /// <summary>
        /// Sections are written in a fixed order: burst parameters, aggregated bursts, network
        /// parameters, aggregated network results. Each writer returns at once when its section is
        /// disabled, so a disabled section leaves no trace except the shared header.
        /// </summary>
        void ExportOneFile(string exportFilePath, List<MeaElectrode> electrodes, int arrayIndex, BurstAsciiExportConfig config)
            {
            var sb = new StringBuilder();
            AddHeader(sb);

            ExportBurstSettings(electrodes, sb, config.BurstExportConfig);
            ExportBursts(electrodes, sb, config.AggregatedBurstExportConfig, TimeStampIdToHwId, BurstDetectors);
            ExportNetworkBurstSettings(arrayIndex, sb, config.NetworkBurstExportConfig);
            ExportAggregatedNetworkBurstResultsForArray(arrayIndex, sb, config.AggregatedNetworkBurstExportConfig, NetworkBurstDetectors);

            // StreamWriter with a bare path creates the file or overwrites it, which is why the
            // overwrite prompt has to come first.
            using (var sw = new StreamWriter(exportFilePath))
                {
                sw.Write(sb.ToString());
                }
            }

        /// <summary>
        /// Each section is written only when it is enabled and has a path in the dictionary. Each
        /// file gets its own header. The per-channel burst parameters use the single-table layout
        /// here, not the per-electrode blocks used in one-file mode.
        /// </summary>
        void ExportMultipleFiles(IReadOnlyDictionary<string, string> exportFilePaths, List<MeaElectrode> electrodes, int arrayIndex, BurstAsciiExportConfig config)
            {
            bool burstExportConfigEnabled = config.BurstExportConfig.Enabled;

            if (burstExportConfigEnabled && exportFilePaths.ContainsKey("Bursts"))
                {
                var sb = new StringBuilder();
                AddHeader(sb);
                ExportBurstSettingsTable(electrodes, sb, config.BurstExportConfig);

                using (var sw = new StreamWriter(exportFilePaths["Bursts"]))
                    {
                    sw.Write(sb.ToString());
                    }
                }

            if (config.AggregatedBurstExportConfig.Enabled && exportFilePaths.ContainsKey("Bursts_Aggregated"))
                {
                var sb = new StringBuilder();
                AddHeader(sb);

                ExportBursts(electrodes, sb, config.AggregatedBurstExportConfig, TimeStampIdToHwId, BurstDetectors);

                using (var sw = new StreamWriter(exportFilePaths["Bursts_Aggregated"]))
                    {
                    sw.Write(sb.ToString());
                    }
                }

            if (config.NetworkBurstExportConfig.Enabled && exportFilePaths.ContainsKey("NetworkBursts"))
                {
                var sb = new StringBuilder();
                AddHeader(sb);
                ExportNetworkBurstSettings(arrayIndex, sb, config.NetworkBurstExportConfig);

                using (var sw = new StreamWriter(exportFilePaths["NetworkBursts"]))
                    {
                    sw.Write(sb.ToString());
                    }
                }

            if (config.AggregatedNetworkBurstExportConfig.Enabled && exportFilePaths.ContainsKey("NetworkBursts_Aggregated"))
                {
                var sb = new StringBuilder();
                AddHeader(sb);

                ExportAggregatedNetworkBurstResultsForArray(arrayIndex, sb, config.AggregatedNetworkBurstExportConfig, NetworkBurstDetectors);

                using (var sw = new StreamWriter(exportFilePaths["NetworkBursts_Aggregated"]))
                    {
                    sw.Write(sb.ToString());
                    }
                }
            }

        /// <summary>
        /// Writes one block per electrode, each with three header rows (the channel name over every
        /// active column, then parameter names, then units) followed by one row per burst. The time
        /// column appears only when config.TimeStamp is set, and a parameter column appears only
        /// when IsParameterActive is true for it.
        /// </summary>
        void ExportBurstSettings(List<MeaElectrode> electrodes, StringBuilder export, BurstExportConfig config)
            {
            if (!config.Enabled)
                {
                return;
                }

            export.AppendLine(string.Empty);
            export.AppendLine("Parameters:");
            export.AppendLine(string.Empty);

            foreach (var electrode in electrodes)
                {
                // Resetting firstEntry to true before each row keeps every row from starting with
                // a tab.
                bool firstEntry = true;
                AppendEntryToLine(config.TimeStamp, "t", export, ref firstEntry);

                var channelname = electrode.Name;
                // Enum.GetValues returns values in ascending numeric order, so the column order
                // follows the enum's numeric order.
                foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                    {
                    AppendEntryToLine(config.IsParameterActive(item), channelname, export, ref firstEntry);
                    }

                export.Append(Environment.NewLine);
                firstEntry = true;

                AppendEntryToLine(config.TimeStamp, "", export, ref firstEntry);
                foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                    {
                    AppendEntryToLine(config.IsParameterActive(item), ParameterHelper.GetDescription(item).NameForExport, export, ref firstEntry);
                    }

                export.Append(Environment.NewLine);
                firstEntry = true;

                AppendEntryToLine(config.TimeStamp, "[s]", export, ref firstEntry);
                foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                    {
                    AppendEntryToLine(config.IsParameterActive(item), "[" + ParameterHelper.GetDescription(item).UnitForExport + "]", export, ref firstEntry);
                    }

                export.Append(Environment.NewLine);
                // A null view model, for example for an electrode with nothing to display, still
                // leaves that electrode's three header rows and blank line.
                var viewModel = BurstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.BurstAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID);

                if (viewModel != null)
                    {
                    // The series at index 2 sets the row count and supplies the time values, so
                    // every other series is read at the same index i and must have at least that
                    // many points.
                    for (int i = 0; i < viewModel.RenderableSeriesViewModels[2].DataSeries.Count; i++)
                        {
                        firstEntry = true;
                        // F5 gives a fixed five decimals, and ToString uses the current culture,
                        // so the decimal separator depends on the machine's locale.
                        var str = ((double)viewModel.RenderableSeriesViewModels[2].DataSeries.XValues[i]).ToString("F5");
                        AppendEntryToLine(config.TimeStamp, str, export, ref firstEntry);

                        Array enumValues = Enum.GetValues(typeof(EnBurstAnalyzerParameter));
                        for (int j = 0; j < enumValues.Length; j++)
                            {
                            var item = (EnBurstAnalyzerParameter) enumValues.GetValue(j);
                            var factor = ParameterHelper.GetDescription(item).ConversionFactorForExport;
                            // The enum's numeric value is used as the index into
                            // RenderableSeriesViewModels, so each enum value must be a valid
                            // series index. For example, a y value of 1500 with a conversion
                            // factor of 1000 and a precision of 2 is written as "1.50".
                            str = ((double)viewModel.RenderableSeriesViewModels[(int) enumValues.GetValue(j)].DataSeries.YValues[i] / factor).ToString("F" + ParameterHelper.GetDescription(item).Precision);

                            // Values are converted and formatted even for inactive parameters;
                            // AppendEntryToLine then drops them, so a bad index or value still
                            // fails when its column is hidden.
                            AppendEntryToLine(config.IsParameterActive(item), str, export, ref firstEntry);
                            }

                        export.Append(Environment.NewLine);
                        }
                    }

                export.AppendLine(string.Empty);
                }
            }

        /// <summary>
        /// Writes a single table for all electrodes, with a leading Name column, one shared pair of
        /// header rows, and then one row per burst per electrode.
        /// </summary>
        void ExportBurstSettingsTable(List<MeaElectrode> electrodes, StringBuilder export, BurstExportConfig config)
            {
            if (!config.Enabled)
                {
                return;
                }

            export.AppendLine(string.Empty);
            export.AppendLine("Parameters:");
            export.AppendLine(string.Empty);

            export.Append("Name");
            // firstEntry starts false because "Name" already fills the first cell, and it is never
            // set back to true. So every later cell, including the first cell of the units row, is
            // preceded by a tab.
            bool firstEntry = false;
            AppendEntryToLine(config.TimeStamp, "t", export, ref firstEntry);
            foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                {
                AppendEntryToLine(config.IsParameterActive(item), ParameterHelper.GetDescription(item).NameForExport, export, ref firstEntry);
                }

            export.Append(Environment.NewLine);

            // Since firstEntry is still false, this row starts with a tab, which leaves the Name
            // column empty under "Name".
            AppendEntryToLine(config.TimeStamp, "[s]", export, ref firstEntry);
            foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                {
                AppendEntryToLine(config.IsParameterActive(item), "[" + ParameterHelper.GetDescription(item).UnitForExport + "]", export, ref firstEntry);
                }

            export.Append(Environment.NewLine);

            foreach (var electrode in electrodes)
                {
                var viewModel = BurstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.BurstAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID);

                if (viewModel != null)
                    {
                    for (int i = 0; i < viewModel.RenderableSeriesViewModels[2].DataSeries.Count; i++)
                        {
                        // Each burst row repeats the electrode name in the first column so that
                        // rows can be told apart in the flat table.
                        export.Append(electrode.Name);
                        var str = ((double)viewModel.RenderableSeriesViewModels[2].DataSeries.XValues[i]).ToString("F5");
                        AppendEntryToLine(config.TimeStamp, str, export, ref firstEntry);

                        Array enumValues = Enum.GetValues(typeof(EnBurstAnalyzerParameter));
                        for (int j = 0; j < enumValues.Length; j++)
                            {
                            var item = (EnBurstAnalyzerParameter)enumValues.GetValue(j);
                            var factor = ParameterHelper.GetDescription(item).ConversionFactorForExport;
                            str = ((double)viewModel.RenderableSeriesViewModels[(int)enumValues.GetValue(j)].DataSeries.YValues[i] / factor).ToString("F" + ParameterHelper.GetDescription(item).Precision);

                            AppendEntryToLine(config.IsParameterActive(item), str, export, ref firstEntry);
                            }

                        export.Append(Environment.NewLine);
                        }
                    }
                }
            }

        /// <summary>
        /// Writes the network burst parameters for one array as a single table in the same layout
        /// as one electrode block, minus the channel-name row. It writes nothing when the array has
        /// no network detector or the section is disabled.
        /// </summary>
        void ExportNetworkBurstSettings(int arrayIndex, StringBuilder export, BurstExportConfig config)
            {
            if (!NetworkBurstDetectors.ContainsKey(arrayIndex))
                {
                return;
                }

            bool enabled = config.Enabled;
            if (!enabled)
                {
                return;
                }

            export.AppendLine(string.Empty);
            export.AppendLine("Network Bursts:");
            export.AppendLine(string.Empty);

            bool firstEntry = true;
            AppendEntryToLine(config.TimeStamp, "t", export, ref firstEntry);
            foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                {
                AppendEntryToLine(config.IsParameterActive(item), ParameterHelper.GetDescription(item).NameForExport, export, ref firstEntry);
                }

            export.Append(Environment.NewLine);
            firstEntry = true;

            AppendEntryToLine(config.TimeStamp, "[s]", export, ref firstEntry);
            foreach (EnBurstAnalyzerParameter item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                {
                AppendEntryToLine(config.IsParameterActive(item), "[" + ParameterHelper.GetDescription(item).UnitForExport + "]", export, ref firstEntry);
                }

            export.Append(Environment.NewLine);

            // The zoom display items are indexed by arrayIndex. A null entry yields only the
            // section heading and the two header rows.
            var viewModel = BurstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.NetworkBurstAnalyzerParameterZoomDisplayViewModelItems[arrayIndex];

            if (viewModel != null)
                {
                // As in the per-channel tables, series 2 provides the row count and time column,
                // and the enum values index the other series.
                for (int i = 0; i < viewModel.RenderableSeriesViewModels[2].DataSeries.Count; i++)
                    {
                    firstEntry = true;
                    var str = ((double)viewModel.RenderableSeriesViewModels[2].DataSeries.XValues[i]).ToString("F5");
                    AppendEntryToLine(config.TimeStamp, str, export, ref firstEntry);

                    Array enumValues = Enum.GetValues(typeof(EnBurstAnalyzerParameter));
                    for (int j = 0; j < enumValues.Length; j++)
                        {
                        var item = (EnBurstAnalyzerParameter)enumValues.GetValue(j);
                        var factor = ParameterHelper.GetDescription(item).ConversionFactorForExport;
                        str = ((double)viewModel.RenderableSeriesViewModels[(int)enumValues.GetValue(j)].DataSeries.YValues[i] / factor).ToString("F" + ParameterHelper.GetDescription(item).Precision);

                        AppendEntryToLine(config.IsParameterActive(item), str, export, ref firstEntry);
                        }
                    
                    export.Append(Environment.NewLine);
                    }
                }

            export.AppendLine(string.Empty);
            }

        /// <summary>
        /// Builds the section-name-to-path map used in multi-file mode. When exactly one section is
        /// enabled, it keeps the path unchanged. When several are enabled, each gets a suffix; for
        /// example, "run.txt" with bursts and network bursts enabled becomes "run_Bursts.txt" and
        /// "run_NetworkBursts.txt". With none enabled the map is empty, so nothing is prompted or
        /// written.
        /// </summary>
        static Dictionary<string, string> GetExportFilePathsFileExtensionDictionary(string exportFilePath, BurstAsciiExportConfig config)
            {
            var files = new Dictionary<string, string>();

            var numberOfEnabledExports = config.GetNumberOfEnabledExports();
            // Only the count from GetNumberOfEnabledExports decides whether suffixes are used,
            // while the Enabled flags below decide which keys are added.
            bool multipleExportFilesWithFileExtensions = numberOfEnabledExports > 1;

            if (config.BurstExportConfig.Enabled)
                {
                files.Add("Bursts", multipleExportFilesWithFileExtensions ? GetFilePathWithFileExtension(exportFilePath, "Bursts") : exportFilePath);
                }

            if (config.AggregatedBurstExportConfig.Enabled)
                {
                files.Add("Bursts_Aggregated", multipleExportFilesWithFileExtensions ? GetFilePathWithFileExtension(exportFilePath, "Bursts_Aggregated") : exportFilePath);
                }

            if (config.NetworkBurstExportConfig.Enabled)
                {
                files.Add("NetworkBursts", multipleExportFilesWithFileExtensions ? GetFilePathWithFileExtension(exportFilePath, "NetworkBursts") : exportFilePath);
                }

            if (config.AggregatedNetworkBurstExportConfig.Enabled)
                {
                files.Add("NetworkBursts_Aggregated", multipleExportFilesWithFileExtensions ? GetFilePathWithFileExtension(exportFilePath, "NetworkBursts_Aggregated") : exportFilePath);
                }

            return files;
            }

        /// <summary>
        /// Each file starts with the same title line and a blank line, whatever sections follow.
        /// </summary>
        static void AddHeader(StringBuilder sb)
            {
            sb.AppendLine("Multi Channel Experimenter Burst Analyzer ASCII Export");
            sb.AppendLine();
            }

        /// <summary>
        /// Writes one row per electrode with the aggregated statistics of its burst detector, under
        /// a header with a Channel column. Being public and static, it takes its id map and
        /// detectors as arguments instead of reading the instance properties.
        /// </summary>
        public static void ExportBursts(List<MeaElectrode> channelsAll, StringBuilder export, AggregatedBurstExportConfig config, BiDirectionalDictionary<int, long> timeStampIdToHwId, Dictionary<int, BurstDetector> burstDetectors)
            {
            if (!config.Enabled)
                {
                return;
                }

            AddHeaderToAggregatedBurstAscii(export, config, true, "Aggregated Burst Results:");
            foreach (var channel in channelsAll)
                {
                // firstEntry starts false because the channel name fills the first cell, so the
                // first statistic gets a tab.
                bool firstEntry = false;
                export.Append(channel.Name);

                int id;
                // Channels with no timestamp-id mapping get a row with their name only.
                if (timeStampIdToHwId.TryGetKey(channel.HardwareID, out id))
                    {
                    // The id comes from the map, and the dictionary indexer throws
                    // KeyNotFoundException if no detector was added under it.
                    var detector = burstDetectors[id];

                    var numberOfSpikes = detector.NumberOfSpikes;
                    var numberOfBursts = detector.NumberOfBursts;
                    var percentageSpikesInBursts = detector.PercentageSpikesInBursts;
                    var meanBurstDuration = detector.MeanBurstDuration;
                    var meanSpikesInBursts = detector.MeanSpikesInBursts;
                    var meanInterBurstInterval = detector.MeanInterBurstInterval;
                    var meanSpikeRate = detector.MeanSpikeRate;

                    AppendEntryToLine(config.TotalSpikeCount, numberOfSpikes.ToString(), export, ref firstEntry);
                    AppendEntryToLine(config.TotalBurstCount, numberOfBursts.ToString(), export, ref firstEntry);
                    // The percentage is written with one decimal and the means with two, all in
                    // the current culture.
                    AppendEntryToLine(config.PercentageSpikesInBurst, percentageSpikesInBursts.ToString("F1"), export, ref firstEntry);
                    // The burst duration and inter-burst interval are divided by
                    // Constants.MillisecondsPerSecond before formatting; the other statistics are
                    // written as stored.
                    AppendEntryToLine(config.MeanBurstDuration, (meanBurstDuration / Constants.MillisecondsPerSecond).ToString("F2"), export, ref firstEntry);
                    AppendEntryToLine(config.MeanSpikesInBursts, meanSpikesInBursts.ToString("F2"), export, ref firstEntry);
                    AppendEntryToLine(config.MeanSpikeRate, meanSpikeRate.ToString("F2"), export, ref firstEntry);
                    AppendEntryToLine(config.MeanInterBurstInterval, (meanInterBurstInterval / Constants.MillisecondsPerSecond).ToString("F2"), export, ref firstEntry);
                    }

                // The newline is added even for unmapped channels, so every electrode gets exactly
                // one row.
                export.Append(Environment.NewLine);
                }
            }

        /// <summary>
        /// Writes a single row of aggregated network statistics for the array, using the same
        /// columns and formatting as ExportBursts but with no channel column. The enabled check
        /// comes before the detector check, so either one being false leaves the text unchanged.
        /// </summary>
        public static void ExportAggregatedNetworkBurstResultsForArray(int arrayIndex, StringBuilder export, AggregatedBurstExportConfig config, Dictionary<int, NetworkBurstDetector> networkBurstDetectors)
            {
            if (!config.Enabled)
                {
                return;
                }

            if (!networkBurstDetectors.ContainsKey(arrayIndex))
                {
                return;
                }

            AddHeaderToAggregatedBurstAscii(export, config, false, "Aggregated Network Burst Results:");


            var detector = networkBurstDetectors[arrayIndex];

            var numberOfSpikes = detector.NumberOfSpikes;
            var numberOfBursts = detector.NumberOfBursts;
            var percentageSpikesInBursts = detector.PercentageSpikesInBursts;
            var meanBurstDuration = detector.MeanBurstDuration;
            var meanSpikesInBursts = detector.MeanSpikesInBursts;
            var meanInterBurstInterval = detector.MeanInterBurstInterval;
            var meanSpikeRate = detector.MeanSpikeRate;

            // firstEntry starts true here because there is no leading channel cell before the
            // first statistic.
            var firstEntry = true;
            AppendEntryToLine(config.TotalSpikeCount, numberOfSpikes.ToString(), export, ref firstEntry);
            AppendEntryToLine(config.TotalBurstCount, numberOfBursts.ToString(), export, ref firstEntry);
            AppendEntryToLine(config.PercentageSpikesInBurst, percentageSpikesInBursts.ToString("F1"), export, ref firstEntry);
            AppendEntryToLine(config.MeanBurstDuration, (meanBurstDuration / Constants.MillisecondsPerSecond).ToString("F2"), export, ref firstEntry);
            AppendEntryToLine(config.MeanSpikesInBursts, meanSpikesInBursts.ToString("F2"), export, ref firstEntry);
            AppendEntryToLine(config.MeanSpikeRate, meanSpikeRate.ToString("F2"), export, ref firstEntry);
            AppendEntryToLine(config.MeanInterBurstInterval, (meanInterBurstInterval / Constants.MillisecondsPerSecond).ToString("F2"), export, ref firstEntry);

            export.Append(Environment.NewLine);
            }

        /// <summary>
        /// Writes a section heading after two blank lines, then a row of column names and a row of
        /// units. The per-column flags in config decide which columns appear, matching the data
        /// rows. addChannelHeader adds a leading channel column to both rows.
        /// </summary>
        static void AddHeaderToAggregatedBurstAscii(StringBuilder export, AggregatedBurstExportConfig config, bool addChannelHeader, string headerText)
            {
            export.AppendLine(string.Empty);
            export.AppendLine(string.Empty);
            export.AppendLine(headerText);
            export.AppendLine(string.Empty);

            bool firstEntry = true;
            if (addChannelHeader)
                {
                export.Append("Channel");
                firstEntry = false;
                }

            AppendEntryToLine(config.TotalSpikeCount, "Number Of Spikes", export, ref firstEntry);
            AppendEntryToLine(config.TotalBurstCount, "Number Of Bursts", export, ref firstEntry);
            AppendEntryToLine(config.PercentageSpikesInBurst, "% Spikes in Bursts", export, ref firstEntry);
            AppendEntryToLine(config.MeanBurstDuration, "Mean Burst Duration", export, ref firstEntry);
            AppendEntryToLine(config.MeanSpikesInBursts, "Mean Spikes In Bursts", export, ref firstEntry);
            AppendEntryToLine(config.MeanSpikeRate, "Mean Spike Rate", export, ref firstEntry);
            AppendEntryToLine(config.MeanInterBurstInterval, "Mean Interburst Interval", export, ref firstEntry);

            export.Append(Environment.NewLine);

            firstEntry = true;
            if (addChannelHeader)
                {
                // Appending an empty string and clearing firstEntry leaves the channel cell blank
                // while keeping the tab before the next cell, so units line up under their names.
                export.Append("");
                firstEntry = false;
                }

            AppendEntryToLine(config.TotalSpikeCount, "", export, ref firstEntry);
            AppendEntryToLine(config.TotalBurstCount, "", export, ref firstEntry);
            AppendEntryToLine(config.PercentageSpikesInBurst, "[%]", export, ref firstEntry);
            AppendEntryToLine(config.MeanBurstDuration, "[ms]", export, ref firstEntry);
            AppendEntryToLine(config.MeanSpikesInBursts, "", export, ref firstEntry);
            AppendEntryToLine(config.MeanSpikeRate, "[Hz]", export, ref firstEntry);
            AppendEntryToLine(config.MeanInterBurstInterval, "[ms]", export, ref firstEntry);

            export.Append(Environment.NewLine);
            }


        /// <summary>
        /// Returns true when the export may go ahead, either because no listed path exists or
        /// because the user chose Yes. One existing file gets the same single-file wording as the
        /// string overload; several are listed in one prompt.
        /// </summary>
        static bool CheckIfFileExistsAndWarnIfTrue(IEnumerable<string> exportFilePaths)
            {
            const bool ok = true;

            // Only paths that already exist are kept, and the count picks between no prompt, the
            // single-file prompt and the list prompt.
            var check = exportFilePaths.Where(File.Exists).ToList();

            if (check.Count == 1)
                {
                if (MessageBox.Show("'" + check[0] + "' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                    return false;
                    }

                return ok;
                }

            if (check.Count > 1)
                {
                var str = "The following files already exist:" + Environment.NewLine + Environment.NewLine;
                foreach (var file in check)
                    {
                    // Repeated string concatenation is used here because the list contains at most
                    // one path per section.
                    str += file + Environment.NewLine;
                    }

                if (MessageBox.Show(str + "\nDo you want to replace them?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                    return false;
                    }
                }

            return ok;
            }

        /// <summary>
        /// For a single-array layout, returns the path unchanged. Otherwise the array name is
        /// inserted before the extension, so "run.txt" for an array named "A" becomes "run_A.txt".
        /// </summary>
        public static string GetExportFilePath(string exportFilePath, MeaLayout meaLayout, int arrayIndex)
            {
            int numberOfArrays = meaLayout.GetNumberOfArrays();
            if (numberOfArrays == 1)
                {
                return exportFilePath;
                }

            var arrayName = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            return GetFilePathWithFileExtension(exportFilePath, arrayName);
            }

        /// <summary>
        /// Inserts "_" plus the suffix between the file name and its extension and keeps the
        /// directory. When the path has no directory information, Path.GetDirectoryName returns
        /// null and the user's Personal folder is used instead. A bare file name gives an empty
        /// directory, not null, so the result stays relative.
        /// </summary>
        static string GetFilePathWithFileExtension(string path, string suffix)
            {
            var dir = Path.GetDirectoryName(path);
            if (dir == null)
                {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

            var file = Path.GetFileNameWithoutExtension(path) + "_" + suffix + Path.GetExtension(path);
            file = Path.Combine(dir, file);

            return file;
            }

        /// <summary>
        /// Appends one cell when condition is true, with a tab before it unless it is the first
        /// cell of the row. When condition is false, nothing is appended and firstEntry is left as
        /// it was, so hidden columns leave no empty cells. For example, starting with firstEntry
        /// true and calls for "a" (shown), "b" (hidden) and "c" (shown) produce "a\tc".
        /// </summary>
        static void AppendEntryToLine(bool condition, string entry, StringBuilder line, ref bool firstEntry)
            {
            if (!condition)
                {
                return;
                }

            if (firstEntry == false)
                {
                line.Append("\t");
                }

            line.Append(entry);
            firstEntry = false;
            }

        /// <summary>
        /// Returns true when the path does not exist or the user agrees to replace it. Being
        /// public, it is also the single-path check used in one-file mode.
        /// </summary>
        public static bool CheckIfFileExistsAndWarnIfTrue(string fullFileName)
            {
            if (!File.Exists(fullFileName))
                {
                return true;
                }

            if (MessageBox.Show("'" + fullFileName + "' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                return false;
                }

            return true;
            }
        }
    }
