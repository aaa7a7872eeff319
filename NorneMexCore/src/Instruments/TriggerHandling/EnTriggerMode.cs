namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// What starts or stops an instrument's work.
    /// </summary>
    public enum EnTriggerMode
    {
        /// <summary>Nothing: the user starts and stops by hand.</summary>
        NONE,

        /// <summary>At once, when data processing starts.</summary>
        INSTANT,

        /// <summary>A time after the start.</summary>
        Timer,

        /// <summary>An event of an event stream.</summary>
        Event,
        Evt = Event,

        /// <summary>An external TTL signal.</summary>
        TTL,

        /// <summary>A signal of the MEA device.</summary>
        Mea,
    }
}
