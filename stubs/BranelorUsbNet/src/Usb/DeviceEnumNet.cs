// Stand-in for the device library's device classes that a device list can be limited to. The
// stand-in lists every named device whatever class is asked for; BRANELOR_MEA_DEVICE has the
// number of BranelorUsbListDeviceEnum.BRANELOR_MEA_DEVICE.
namespace Branelor.Usb
{
    public enum DeviceEnumNet
    {
        UNKNOWN = 0,
        BRANELOR_MEA_DEVICE = 6,
        BRANELOR_ALL_DEVICES = 0xFFFE,
        DEVICE_ALL = 0xFFFF
    }
}
