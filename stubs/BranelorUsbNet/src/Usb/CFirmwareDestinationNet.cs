// Stand-in for the device library's firmware destinations of a device.
namespace Branelor.Usb
{
    public enum CFirmwareDestinationNet
    {
        FIRMWARE_DESTINATION_DL,
        FeedbackFirmware
    }
}
