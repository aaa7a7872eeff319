using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port that receives from data out ports: it checks whether an out port may be connected,
    /// and it subscribes to and unsubscribes from the out ports connected to it.
    /// </summary>
    public abstract class InputPort : Port
    {
        /// <summary>
        /// Is called when a connection to an out port is established.
        /// </summary>
        public abstract void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID);

        /// <summary>
        /// Is called when the connection to the out port <paramref name="outPort"/> is removed.
        /// </summary>
        public abstract void HandleDisconnectFromOutPort(PortID outPort);

        /// <summary>
        /// Whether <paramref name="outPort"/> may be connected to this port: it must exist, carry a
        /// stream of a type this port takes, and the port's multiplicity must leave room for it.
        /// </summary>
        public virtual ResultTuple CanConnectToOutPort(DataOutPort outPort)
        {
            if (outPort == null)
            {
                return ResultTuple.CreateFailTuple("No output port to connect");
            }

            if (!AcceptsStreamType(outPort.ID.StreamType))
            {
                return ResultTuple.CreateFailTuple("The input port does not take streams of type " + outPort.ID.StreamType);
            }

            if (PortMultiplicity == EnPortMultiplicity.Single && NumberOfConnections > 0)
            {
                return ResultTuple.CreateFailTuple("Only one connection to this input port is allowed");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Whether the port takes streams of <paramref name="streamType"/>; by default only its own type.
        /// </summary>
        public virtual bool AcceptsStreamType(EnStreamType streamType)
        {
            return streamType == ID.StreamType;
        }
    }
}
