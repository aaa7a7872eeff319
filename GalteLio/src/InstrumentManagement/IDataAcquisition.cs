using Branelor.Tools;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// provides methods to handle the data sampling process
    /// </summary>
    public interface IDataAcquisition
    {
        /// <summary>
        /// starts a new sampling process
        /// </summary>
        ResultTuple StartDataAcquisition();

        /// <summary>
        /// stops an existing acquisition process
        /// </summary>
        void StopDataAcquisition();

        /// <summary>
        /// cleans up before shutting down
        /// </summary>
        void HandleShutdown();
    }
}
