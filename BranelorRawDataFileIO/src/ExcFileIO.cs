using System;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Thrown when a file is missing or is not a raw data file in the expected format.
    /// </summary>
    public class ExcFileIO : Exception
    {
        public ExcFileIO(string message) : base(message)
        {
        }
    }
}
