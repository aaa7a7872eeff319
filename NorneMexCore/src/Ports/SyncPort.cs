using Branelor.Tools;
using NorneMex.Core.Instruments.Contracts;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port that links two instruments so that they run in step, without a data stream: an
    /// instrument's sync out port is connected to the sync in ports of others.
    /// </summary>
    public class SyncPort
    {
        public enum EnSyncPortType
        {
            SyncIn,
            SyncOut,
        }

        public SyncPort(SyncPortID syncPortID)
        {
            SyncPortID = syncPortID;
        }

        public SyncPortID SyncPortID { get; private set; }

        public int NumberOfConnections { get; private set; }

        /// <summary>
        /// Whether <paramref name="outPort"/>, a sync out port, may be connected to this sync in port.
        /// </summary>
        public ResultTuple CanConnectToSyncOutPort(SyncPort outPort)
        {
            if (SyncPortID.SyncPortType != EnSyncPortType.SyncIn || outPort?.SyncPortID.SyncPortType != EnSyncPortType.SyncOut)
            {
                return ResultTuple.CreateFailTuple("Direction of connection not allowed");
            }

            return ResultTuple.CreateOkTuple();
        }

        public void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, SyncPort outPort, bool isFromDeserialize)
        {
            NumberOfConnections++;
            outPort.NumberOfConnections++;
        }

        public void HandleDisconnectFromOutPort(SyncPortID outPort)
        {
            NumberOfConnections--;
        }

        public void RemoveOutgoingConnection()
        {
            NumberOfConnections--;
        }
    }
}
