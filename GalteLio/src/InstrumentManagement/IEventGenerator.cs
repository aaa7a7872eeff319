using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// interface for object, who generates events, when they happended
    /// </summary>
    public interface IEventGenerator
    {
        /// <summary>
        /// event fires, when a single event occured
        /// </summary>
        event Action<GeneratedEventArgs> EvtGeneratedEvent;
    }
}
