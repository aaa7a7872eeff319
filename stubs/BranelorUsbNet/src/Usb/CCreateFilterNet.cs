// Stand-in for the device library's description of a filter that the realtime feedback creates.
namespace Branelor.Usb
{
    public class CCreateFilterNet
    {
    }
}
