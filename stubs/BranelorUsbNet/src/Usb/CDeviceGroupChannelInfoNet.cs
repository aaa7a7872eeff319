// Stand-in for the device library's description of a channel group of an MEA device.
namespace Branelor.Usb
{
    public class CDeviceGroupChannelInfoNet
    {
    }
}
