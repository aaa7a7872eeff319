namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// Whether the burst export writes one file, or a file per kind of result.
    /// </summary>
    public enum EnAsciiFormat
    {
        OneFile,
        MultipleFiles
    }
}
