// Stand-in for the device library's MEA device attached by USB.
namespace Branelor.Usb
{
    public class CMeaUSBDeviceNet : CMeaDeviceNet
    {
        public CMeaUSBDeviceNet(OnChannelDataNet onChannelData, OnErrorNet onError)
            : base(onChannelData, onError)
        {
        }
    }
}
