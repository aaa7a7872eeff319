namespace JaldeVia
{
    /// <summary>
    /// The sample rates of the wireless devices: 1, 2, 4 and 5 times 100 Hz, 1 kHz and 10 kHz.
    /// </summary>
    internal static class IsWirelessSampleRate
    {
        private static readonly int[] Steps = { 5, 4, 2, 1 };

        public static bool HasValue(int sampleRate)
        {
            foreach (int step in Steps)
            {
                for (int factor = 100; factor <= 10000; factor *= 10)
                {
                    if (sampleRate == step * factor)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
