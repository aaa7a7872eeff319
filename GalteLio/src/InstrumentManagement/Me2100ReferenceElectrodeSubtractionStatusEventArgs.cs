using System;
using Branelor.DeviceTools;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised when the reference electrode subtraction of a headstage is switched on or off.
    /// </summary>
    public class Me2100ReferenceElectrodeSubtractionStatusEventArgs : EventArgs
    {
        public Me2100ReferenceElectrodeSubtractionStatusEventArgs(DeviceID deviceID, int hsIndex, bool status)
        {
            this.DeviceID = deviceID;
            this.HsIndex = hsIndex;
            this.Status = status;
        }

        public DeviceID DeviceID { get; }

        /// <summary>
        /// The headstage connector index, 0 to 3.
        /// </summary>
        public int HsIndex { get; }

        /// <summary>
        /// True while the subtraction is on.
        /// </summary>
        public bool Status { get; }
    }
}
