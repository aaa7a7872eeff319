using System.Collections.Generic;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// The event streams available to trigger an instrument.
    /// </summary>
    public class TriggerStreamInfoList
    {
        public TriggerStreamInfoList()
        {
            AvailableTriggerStreams = new List<TriggerStreamInfo>();
        }

        public List<TriggerStreamInfo> AvailableTriggerStreams { get; set; }

        public int Count => AvailableTriggerStreams.Count;
    }
}
