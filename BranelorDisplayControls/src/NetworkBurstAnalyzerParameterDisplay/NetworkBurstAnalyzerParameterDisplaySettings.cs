namespace BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The settings of the network burst parameter display, kept with the burst analyzer's settings.
    /// </summary>
    public class NetworkBurstAnalyzerParameterDisplaySettings
    {
    }
}
