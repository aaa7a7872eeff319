using System.Collections.Generic;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port that receives streams; it holds the settings of each stream it receives.
    /// </summary>
    public interface IDataInPort
    {
        PortID ID { get; }

        List<StreamSettings> InPortStreamSettings { get; }
    }
}
