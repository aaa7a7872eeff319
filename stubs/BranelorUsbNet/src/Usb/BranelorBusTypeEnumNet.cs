// Stand-in for the device library's bus types, in the order of DeviceID.EnBranelorBusType.
namespace Branelor.Usb
{
    public enum BranelorBusTypeEnumNet
    {
        BranelorUsbBus,
        BranelorTcpBus
    }
}
