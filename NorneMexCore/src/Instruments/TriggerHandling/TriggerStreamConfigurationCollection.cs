/*
 * Holds the per-stream trigger settings in a list, and finds an entry by its stream ID, returning
 * the first match.
 */
using System.Collections.Generic;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// The streams of a trigger setup with how each takes part.
    /// </summary>
    public class TriggerStreamConfigurationCollection
    {
        public TriggerStreamConfigurationCollection()
        {
            TriggerStreamConfigurations = new List<TriggerStreamConfiguration>();
        }

        public List<TriggerStreamConfiguration> TriggerStreamConfigurations { get; set; }

        public bool Contains(StreamID streamID)
        {
            return Find(streamID) != null;
        }

        public TriggerStreamConfiguration Find(StreamID streamID)
        {
            // Entries with a null StreamID never match, and with duplicate stream IDs only the
            // first entry is found, so Contains and Find always agree.
            return TriggerStreamConfigurations.Find(c => c.StreamID != null && c.StreamID.Equals(streamID));
        }
    }
}
