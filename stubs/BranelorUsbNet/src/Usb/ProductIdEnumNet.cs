// Stand-in for the device library's USB product IDs; the numbers are the IDs themselves.
namespace Branelor.Usb
{
    public enum ProductIdEnumNet : ushort
    {
    }
}
