namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// Which aggregated burst results the export writes; all of them by default.
    /// </summary>
    public class AggregatedBurstExportConfig
    {
        public bool Enabled { get; set; } = true;

        public bool TotalSpikeCount { get; set; } = true;

        public bool TotalBurstCount { get; set; } = true;

        public bool PercentageSpikesInBurst { get; set; } = true;

        public bool MeanBurstDuration { get; set; } = true;

        public bool MeanSpikesInBursts { get; set; } = true;

        public bool MeanSpikeRate { get; set; } = true;

        public bool MeanInterBurstInterval { get; set; } = true;
    }
}
