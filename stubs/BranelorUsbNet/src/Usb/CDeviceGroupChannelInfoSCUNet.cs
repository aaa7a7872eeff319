// Stand-in for the device library's description of a channel group of the signal collector unit.
namespace Branelor.Usb
{
    public class CDeviceGroupChannelInfoSCUNet
    {
    }
}
