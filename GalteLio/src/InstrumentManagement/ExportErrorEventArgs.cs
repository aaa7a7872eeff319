using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised by an export instrument when writing its export files fails.
    /// </summary>
    public class ExportErrorEventArgs : EventArgs
    {
        public ExportErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
