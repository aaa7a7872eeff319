using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// this interface ist implemented by all timer instruments to allow the acquisition to start the timer when hardware has been started
    /// </summary>
    public interface IExperimentTimer
    {
        /// <summary>
        /// get tick, it is fired when an sweep has been finished or triggered
        /// </summary>
        event Action<ExperimentTimerChangedEventArgs> EvtTimerActivated;

        /// <summary>
        /// allows to run the timer
        /// </summary>
        void AllowTimer(bool allow);
    }
}
