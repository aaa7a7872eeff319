using Branelor.DeviceTools;
using GalteLio.Parameter;

namespace AlnoTra.SysaLio
{
    /// <summary>
    /// The digital out sources of the stimulators of an MEA2100: the sync outputs of stimulators 1
    /// to 3 of the instance (virtual device) that owns the bit.
    /// </summary>
    public static class MeaStimulator
    {
        private static readonly EnMea2100DigitalSource[,] SyncSources =
        {
            { EnMea2100DigitalSource.DigOutStimulator02_DigOut02, EnMea2100DigitalSource.DigOutStimulator02_DigOut03, EnMea2100DigitalSource.DigOutStimulator02_DigOut04 },
            { EnMea2100DigitalSource.DigOutStimulator05_DigOut02, EnMea2100DigitalSource.DigOutStimulator05_DigOut03, EnMea2100DigitalSource.DigOutStimulator05_DigOut04 },
            { EnMea2100DigitalSource.DigOutMEA2100_42_DigOut02, EnMea2100DigitalSource.DigOutMEA2100_42_DigOut03, EnMea2100DigitalSource.DigOutMEA2100_42_DigOut04 },
            { EnMea2100DigitalSource.DigOutMEA2100_43_DigOut02, EnMea2100DigitalSource.DigOutMEA2100_43_DigOut03, EnMea2100DigitalSource.DigOutMEA2100_43_DigOut04 }
        };

        /// <summary>
        /// The source of the sync of the stimulator the bit is set to; <paramref
        /// name="unwiredSource"/> for a stimulator or instance that has none.
        /// </summary>
        public static EnMea2100DigitalSource DigSyncStimulationCustomToCustomDigitalOutSource(BitInfo bitInfo, EnMea2100DigitalSource unwiredSource)
        {
            int stimulator = bitInfo.DigitalOutInstrument - EnDigitalOutInstrument.Stimulator1;
            if (bitInfo.VirtualVirtualDevice >= 0 && bitInfo.VirtualVirtualDevice < SyncSources.GetLength(0) && stimulator >= 0 && stimulator < SyncSources.GetLength(1))
            {
                return SyncSources[bitInfo.VirtualVirtualDevice, stimulator];
            }

            return unwiredSource;
        }
    }
}
