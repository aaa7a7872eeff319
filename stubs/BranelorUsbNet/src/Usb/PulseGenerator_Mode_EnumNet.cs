// Stand-in for the device library's enum of the modes of the W2100 pulse generator.
namespace Branelor.Usb
{
    public enum PulseGenerator_Mode_EnumNet
    {
        Both,
        Off
    }
}
