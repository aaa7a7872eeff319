namespace Branelor.Tools
{
    /// <summary>
    /// Unit factors.
    /// </summary>
    public static class Constants
    {
        public const double MillisecondsPerSecond = 1000.0;
    }
}
