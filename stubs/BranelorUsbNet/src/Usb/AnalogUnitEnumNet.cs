// Stand-in for the device library's enum of the physical units of analog values.
namespace Branelor.Usb
{
    public enum AnalogUnitEnumNet
    {
        Volt,
        Ampere,
        Kelvin
    }
}
