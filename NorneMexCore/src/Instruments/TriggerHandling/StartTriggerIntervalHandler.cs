namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Each trigger starts an interval that lasts until the next trigger.
    /// </summary>
    public class StartTriggerIntervalHandler : OpenIntervalHandler
    {
        protected override bool StopTriggerStartsNextInterval => true;
    }
}
