// Stand-in for the device library's result codes of device calls.
namespace Branelor.Usb
{
    public enum CUsbExceptionNumberEnumNet : uint
    {
        CUSBE_OK = 0,
        CUSBE_DEVICE_NOT_FOUND = 0xA0230001,
        CUSBE_DEVICE_NOT_CONNECTED = 0xA0230002
    }
}
