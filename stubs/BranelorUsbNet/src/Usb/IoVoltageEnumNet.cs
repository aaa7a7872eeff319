// Stand-in for the device library's enum of the IO voltages of an interface board.
namespace Branelor.Usb
{
    public enum IoVoltageEnumNet
    {
        Five_Volt,
        Three3_Volt
    }
}
