using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// base interface for export instruments
    /// </summary>
    public interface IExportInstrument
    {
        /// <summary>
        /// set the target directory for the data
        /// </summary>
        void SetExportDataPath(string path);

        /// <summary>
        /// set the base file name 
        /// </summary>
        void SetExportFileNameBase(string fileName);

        /// <summary>
        /// Raised when an export fails.
        /// </summary>
        event Action<ExportErrorEventArgs> EvtExportError;
    }
}
