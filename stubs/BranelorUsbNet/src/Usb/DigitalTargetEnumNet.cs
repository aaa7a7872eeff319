// Stand-in for the device library's enum of the targets of a digital source assignment.
namespace Branelor.Usb
{
    public enum DigitalTargetEnumNet
    {
        W2100DigitalOutAssignment,
        BranelorUsbDigitalTargetDigitalOutChannel,
        BranelorUsbDigitalTargetDigtalOutStartChannel,
        BranelorUsbDigitalTargetDigtalOutStopChannel
    }
}
