// Stand-in for the device library's description of a channel group of the W2100.
namespace Branelor.Usb
{
    public class CDeviceGroupChannelInfoW2100Net
    {
    }
}
