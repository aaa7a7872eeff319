// Stand-in for the device library's handler of device arrival and removal.
namespace Branelor.Usb
{
    public delegate void OnDeviceArrivalRemoval(CBranelorUsbListEntryNet entry);
}
