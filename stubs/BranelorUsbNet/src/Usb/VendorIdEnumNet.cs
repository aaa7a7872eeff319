// Stand-in for the device library's USB vendor IDs; the numbers are the IDs themselves.
namespace Branelor.Usb
{
    public enum VendorIdEnumNet : ushort
    {
    }
}
