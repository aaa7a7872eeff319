namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A data in port whose streams an instrument processes only within trigger intervals.
    /// </summary>
    public class TriggeredDataInPort : DataInPort
    {
        public TriggeredDataInPort(PortID portID, EnPortMultiplicity multiplicity)
            : base(portID, multiplicity)
        {
        }
    }
}
