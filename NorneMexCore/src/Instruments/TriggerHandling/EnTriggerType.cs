namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// How triggers make up the intervals in which an instrument works.
    /// </summary>
    public enum EnTriggerType
    {
        /// <summary>A start trigger and a stop trigger bound each interval.</summary>
        START_STOP,

        /// <summary>Triggers alternately start and stop an interval.</summary>
        TOGGLE,
        Toggle = TOGGLE,

        /// <summary>Each trigger gives a window of fixed length around it.</summary>
        SWEEP,

        /// <summary>Like SWEEP, for data segments.</summary>
        SEGMENT,

        /// <summary>Each trigger starts an interval that lasts until the next.</summary>
        Bipolar,

        /// <summary>A window around each rising edge.</summary>
        PosEdge,

        /// <summary>A window around each falling edge.</summary>
        NegEdge,
    }
}
