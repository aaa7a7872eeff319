using System;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Simple class that contains the result of an invoke (bool), and a message (if available) describing the result.
    /// </summary>
    public class DeviceResult
    {
        private Tuple<bool, string> result;
        public DeviceResult(bool isOk, string msg)
        {
            // Both parts are fixed at construction, so a result cannot change afterwards.
            result = Tuple.Create(isOk, msg);
        }

        public static DeviceResult CreateOkResult()
        {
            // A successful result carries an empty message, never null.
            return new DeviceResult(true, string.Empty);
        }

        public static DeviceResult CreateFailResult(string msg)
        {
            return new DeviceResult(false, msg);
        }

        public static DeviceResult Create(Tuple<bool, string> tuple)
        {
            // Throws NullReferenceException on a null tuple.
            return new DeviceResult(tuple.Item1, tuple.Item2);;
        }

        public bool IsOK()
        {
            return result.Item1;
        }

        public string Message
        {
            get
            {
                return result.Item2;
            }
        }
    }
}
