using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// How a data stream takes part in a trigger setup: continuously, within the trigger
    /// intervals, or both, and which trigger configuration (0 or 1) is its.
    /// </summary>
    public class TriggerStreamConfiguration
    {
        public TriggerStreamConfiguration()
        {
        }

        public TriggerStreamConfiguration(StreamID streamID)
        {
            StreamID = streamID;
        }

        public StreamID StreamID { get; set; }

        public bool IsContinuous { get; set; }

        public bool IsTriggered { get; set; }

        public int TriggerConfigurationIndex { get; set; }
    }
}
