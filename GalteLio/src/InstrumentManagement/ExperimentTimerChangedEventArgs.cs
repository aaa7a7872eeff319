using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised when an instrument's experiment timer setting is switched on or off.
    /// </summary>
    public class ExperimentTimerChangedEventArgs : EventArgs
    {
        public ExperimentTimerChangedEventArgs(EnExperimentTimer experimentTimer, bool activated)
        {
            this.ExperimentTimer = experimentTimer;
            this.Activated = activated;
        }

        public EnExperimentTimer ExperimentTimer { get; }

        public bool Activated { get; }
    }
}
