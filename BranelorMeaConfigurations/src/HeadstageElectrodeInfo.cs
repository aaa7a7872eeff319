/*
 * Holds one electrode's hardware ID, its place in channel order and its electrode type, each set
 * once by the constructor and read-only afterwards.
 */
namespace Branelor.MeaConfigurations
{
    public class HeadstageElectrodeInfo
    {
        public int HardwareID { get; private set; }
        public int IndexInChannelOrder { get; private set; }
        public MeaElectrode.EnElectrodeType ElectrodeType { get; private set; }

        public HeadstageElectrodeInfo(int hardwareID, int indexInChannelOrder, MeaElectrode.EnElectrodeType electrodeType)
        {
            HardwareID = hardwareID;
            IndexInChannelOrder = indexInChannelOrder;
            ElectrodeType = electrodeType;
        }
    }
}
