using System;
using Branelor.DeviceTools;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised by the data acquisition when the number of connected headstages changes.
    /// </summary>
    public class ConnectedHeadstageChangedEventArgs : EventArgs
    {
        public ConnectedHeadstageChangedEventArgs(int numberOfConnectedHeadstages, DeviceID deviceID, bool notifyOtherInstances)
        {
            this.NumberOfConnectedHeadstages = numberOfConnectedHeadstages;
            this.DeviceID = deviceID;
            this.NotifyOtherInstances = notifyOtherInstances;
        }

        public int NumberOfConnectedHeadstages { get; }

        public DeviceID DeviceID { get; }

        /// <summary>
        /// True when the other running program instances are to be told of the change.
        /// </summary>
        public bool NotifyOtherInstances { get; }
    }
}
