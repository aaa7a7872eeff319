// Stand-in for the device library's enum of the types of a hardware filter.
namespace Branelor.Usb
{
    public enum FilterTypeEnumNet
    {
        FirmwareConfigurable
    }
}
