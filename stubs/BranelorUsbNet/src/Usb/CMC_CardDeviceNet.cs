// Stand-in for the device library's MEA device attached through the interface card.
namespace Branelor.Usb
{
    public class CMC_CardDeviceNet : CMeaDeviceNet
    {
        public CMC_CardDeviceNet(OnChannelDataNet onChannelData, OnErrorNet onError)
            : base(onChannelData, onError)
        {
        }
    }
}
