namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port that sends a stream.
    /// </summary>
    public interface IDataOutPort
    {
        PortID ID { get; }
    }
}
