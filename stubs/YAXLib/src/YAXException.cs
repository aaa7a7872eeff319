// Stand-in for YAXLib's YAXException (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// Base of the serializer's exceptions; thrown itself for a value that cannot be read.
    /// </summary>
    public class YAXException : Exception
    {
        public YAXException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
