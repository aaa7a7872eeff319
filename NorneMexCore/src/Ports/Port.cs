namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port of an instrument, through which it sends or receives a stream.
    /// <para>Its <see cref="ID"/> names the instrument it belongs to.</para>
    /// </summary>
    public abstract class Port
    {
        public enum EnPortType
        {
            InPort,
            OutPort,
            TriggerInPort,
            TriggerIn = TriggerInPort,
        }

        public PortID ID { get; protected set; }

        public EnPortMultiplicity PortMultiplicity { get; protected set; }

        /// <summary>
        /// The text shown for the port, the name of its stream.
        /// </summary>
        public string Description { get; set; }

        public int NumberOfConnections { get; protected set; }
    }
}
