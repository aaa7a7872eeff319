using System;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// A time interval in which an instrument works on its triggered data, in microseconds.
    /// CurrentStart and CurrentStop bound the data; TriggerStart and TriggerStop are the triggers
    /// that began and ended the interval, -1 where the interval has no trigger at that end.
    /// </summary>
    public class WorkingInterval
    {
        public WorkingInterval()
        {
            TriggerStart = -1;
            TriggerStop = -1;
        }

        public long CurrentStart { get; set; }

        public long CurrentStop { get; set; }

        public long TriggerStart { get; set; }

        public long TriggerStop { get; set; }

        /// <summary>
        /// The Guid that the starting trigger event carried, null if none.
        /// </summary>
        public Guid? GuidFromEventInfo { get; set; }
    }
}
