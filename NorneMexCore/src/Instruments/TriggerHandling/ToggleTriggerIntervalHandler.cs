namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Triggers alternately start and stop an interval.
    /// </summary>
    public class ToggleTriggerIntervalHandler : OpenIntervalHandler
    {
        protected override bool StopTriggerStartsNextInterval => false;
    }
}
