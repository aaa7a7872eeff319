namespace Branelor.NeuroTools
{
    /// <summary>
    /// A burst of spikes, on one channel or across a network of channels. Times are in µs.
    /// </summary>
    public class Burst
    {
        /// <summary>
        /// Without <paramref name="spikeFrequency"/>, the frequency is the spike count over the
        /// duration.
        /// </summary>
        public Burst(int id, long timestamp, long duration, int spikeCount, double? spikeFrequency = null)
        {
            ID = id;
            Timestamp = timestamp;
            Duration = duration;
            SpikeCount = spikeCount;
            SpikeFrequency = spikeFrequency ?? spikeCount * 1e6 / duration;
        }

        /// <summary>
        /// The channel (or, for a network burst, the array) the burst belongs to.
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// The time of the first spike of the burst.
        /// </summary>
        public long Timestamp { get; }

        /// <summary>
        /// From the first to the last spike of the burst.
        /// </summary>
        public long Duration { get; }

        public int SpikeCount { get; }

        /// <summary>
        /// Spikes per second within the burst.
        /// </summary>
        public double SpikeFrequency { get; }
    }
}
