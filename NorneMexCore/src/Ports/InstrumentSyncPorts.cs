using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// The sync ports of an instrument. The instruments of this program have none.
    /// </summary>
    public class InstrumentSyncPorts
    {
        private readonly List<SyncPort> syncPorts = new List<SyncPort>();

        public List<SyncPort> GetSyncInPorts()
        {
            return syncPorts.Where(p => p.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.SyncIn).ToList();
        }

        public List<SyncPort> GetSyncOutPorts()
        {
            return syncPorts.Where(p => p.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.SyncOut).ToList();
        }

        /// <summary>
        /// The first sync in port, null if the instrument has none.
        /// </summary>
        public SyncPort GetSyncInPort()
        {
            return GetSyncInPorts().FirstOrDefault();
        }

        /// <summary>
        /// The first sync out port, null if the instrument has none.
        /// </summary>
        public SyncPort GetSyncOutPort()
        {
            return GetSyncOutPorts().FirstOrDefault();
        }
    }
}
