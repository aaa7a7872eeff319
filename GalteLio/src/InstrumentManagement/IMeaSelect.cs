using Branelor.MeaConfigurations;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// interface an instrument which allows to select one of the multiple mea arrays.
    /// Use <see cref="ICapableOfLayoutChange"/> for reading out the change event.
    /// </summary>
    public interface IMeaSelect
    {
        /// <summary>
        /// triggers a selected MEA layout if available
        /// </summary>
        /// <param name="connectorIndex">target connector index</param>
        void SetSelectedMeaLayout(MeaLayout layout, int selectedArrayIndex, int connectorIndex);

        /// <summary>
        /// triggers a selected MEA layout if available
        /// </summary>
        /// <param name="arrayIndex">target array index</param>
        /// <param name="connectorIndex">target connector index</param>
        void SetSelectedMeaArray(MeaLayout layout, int arrayIndex, int connectorIndex);
    }
}
