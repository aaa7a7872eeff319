using System;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Contains a timestamp and a message
    /// </summary>
    public class DeviceErrorArgs : EventArgs
    {
        /// <summary>
        /// TimeStamp is kept as a raw long; its unit is set by whoever raises the event.
        /// </summary>
        public DeviceErrorArgs(long timeStamp, string message)
        {
            TimeStamp = timeStamp;
            Message = message;
        }

        public long TimeStamp { get; private set; }
        public string Message { get; private set; }
    }
}
