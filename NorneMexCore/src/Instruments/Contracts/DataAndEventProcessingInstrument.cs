namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// Base of the data processing instruments that also work on the events they receive, such as
    /// triggers.
    /// </summary>
    public abstract class DataAndEventProcessingInstrument : DataProcessingInstrument
    {
    }
}
