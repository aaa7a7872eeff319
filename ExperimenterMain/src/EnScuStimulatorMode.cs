namespace ExperimenterMain
{
    /// <summary>
    /// The SCU stimulator modes as ApplicationSettings.ScuStimulatorMode stores them.
    /// </summary>
    internal static class EnScuStimulatorMode
    {
        public const int SingleInstance = 0;
        public const int MultiInstance = 1;
        public const int FirstInstance = 2;
    }
}
