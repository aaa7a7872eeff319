using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A data in port that takes the continuous streams of every type, such as the input of a
    /// recorder.
    /// </summary>
    public class ContinuousDataInPort : DataInPort
    {
        public ContinuousDataInPort(PortID portID, EnPortMultiplicity multiplicity)
            : base(portID, multiplicity)
        {
        }

        public override bool AcceptsStreamType(EnStreamType streamType)
        {
            return true;
        }
    }
}
