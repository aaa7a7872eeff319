namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// An instrument that exports data to files of its own beside the recordings.
    /// </summary>
    public interface IDataExportInstrument
    {
        void SetExportDataPath(string path);

        void SetExportFileNameBase(string fileName);
    }
}
