using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised before and after a stimulator downloads its stimulus to the device.
    /// </summary>
    public class StimulusDownloadEventArgs : EventArgs
    {
        public StimulusDownloadEventArgs(bool fromSleepMode)
        {
            this.FromSleepMode = fromSleepMode;
        }

        /// <summary>
        /// True when the download happens on waking up from the suspend mode's sleep.
        /// </summary>
        public bool FromSleepMode { get; }
    }
}
