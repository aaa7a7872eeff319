using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using YAXLib;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Identifies a port: the instrument it belongs to, whether it is an in, out or trigger in
    /// port, and the stream it carries. Two port IDs are equal when all of these are.
    /// </summary>
    public class PortID
    {
        public PortID()
        {
        }

        public PortID(IMultichannelSuiteInstrument parentInstrument, EnStreamType streamType, EnStreamSpecificType streamSpecificType, Port.EnPortType portType)
        {
            ParentInstrument = parentInstrument;
            PortType = portType;
            StreamType = streamType;
            StreamSpecificType = streamSpecificType;
        }

        /// <summary>
        /// Not saved with a connection: a loaded connection gets port IDs of the loaded instruments.
        /// </summary>
        [YAXDontSerialize]
        public IMultichannelSuiteInstrument ParentInstrument { get; private set; }

        public Port.EnPortType PortType { get; private set; }

        public EnStreamType StreamType { get; private set; }

        public EnStreamSpecificType StreamSpecificType { get; private set; }

        /// <summary>
        /// Gives the port another specific stream type, so that it is found, and matches, under that type.
        /// </summary>
        public void OverWriteStreamSpecificType(EnStreamSpecificType streamSpecificType)
        {
            StreamSpecificType = streamSpecificType;
        }

        public override bool Equals(object obj)
        {
            return obj is PortID other
                && ReferenceEquals(ParentInstrument, other.ParentInstrument)
                && PortType == other.PortType
                && StreamType == other.StreamType
                && StreamSpecificType == other.StreamSpecificType;
        }

        public override int GetHashCode()
        {
            return ((int)PortType * 397) ^ ((int)StreamType * 31) ^ (int)StreamSpecificType;
        }

        public override string ToString()
        {
            return PortType + " " + StreamType + "/" + StreamSpecificType;
        }
    }
}
