// Stand-in for the device library's headstage IDs that an interface board reports, numbered like
// DeviceID.EnHeadstageId.
namespace Branelor.Usb
{
    public enum HeadstageIdEnumNet
    {
        SCU = 2
    }
}
