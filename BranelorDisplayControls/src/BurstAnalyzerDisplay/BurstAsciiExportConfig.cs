/*
 * Holds what one burst export writes: the electrodes, the file format and four sub-configurations
 * (single and network bursts, each plain and aggregated), each with its own Enabled flag. The
 * constructor creates all four with their defaults, so a new config has every export enabled.
 * CreateFromViewModel takes the export dialog's configuration and puts the dialog's selected
 * electrodes into it.
 */
using System.Collections.Generic;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// What a burst export writes: the electrodes, the format, and the four kinds of results.
    /// </summary>
    public class BurstAsciiExportConfig
    {
        public BurstAsciiExportConfig()
        {
            // Starts empty; CreateFromViewModel replaces it with the dialog's selection.
            Electrodes = new List<int>();
            BurstExportConfig = new BurstExportConfig();
            AggregatedBurstExportConfig = new AggregatedBurstExportConfig();
            // Network bursts reuse the types of the single-burst configs, so they have the same
            // options and defaults.
            NetworkBurstExportConfig = new BurstExportConfig();
            AggregatedNetworkBurstExportConfig = new AggregatedBurstExportConfig();
        }

        public List<int> Electrodes { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts as OneFile, the enum's first member.
        /// </summary>
        public EnAsciiFormat AsciiFormat { get; set; }

        public BurstExportConfig BurstExportConfig { get; set; }

        public AggregatedBurstExportConfig AggregatedBurstExportConfig { get; set; }

        public BurstExportConfig NetworkBurstExportConfig { get; set; }

        public AggregatedBurstExportConfig AggregatedNetworkBurstExportConfig { get; set; }

        /// <summary>
        /// Counts the Enabled flags of the four sub-configurations; with the defaults it returns 4,
        /// and 0 when all are switched off.
        /// </summary>
        public int GetNumberOfEnabledExports()
        {
            int count = 0;
            count += BurstExportConfig.Enabled ? 1 : 0;
            count += AggregatedBurstExportConfig.Enabled ? 1 : 0;
            count += NetworkBurstExportConfig.Enabled ? 1 : 0;
            count += AggregatedNetworkBurstExportConfig.Enabled ? 1 : 0;
            return count;
        }

        /// <summary>
        /// The configuration the export dialog holds, with the electrodes selected in it.
        /// </summary>
        public static BurstAsciiExportConfig CreateFromViewModel(BurstAsciiExportDialogViewModel viewModel)
        {
            // This is the dialog's own ExportConfig object, so setting Electrodes changes the
            // dialog's config too, and later edits in the dialog show in the returned config.
            var config = viewModel.ExportConfig;
            config.Electrodes = viewModel.GetSelectedElectrodes();
            return config;
        }
    }
}
