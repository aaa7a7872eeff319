// Stand-in for the device library's enum of the analog sources of the realtime feedback.
namespace Branelor.Usb
{
    public enum AnalogSourceEnumNet
    {
        ADCAnalogSource,
        IOEUAnalogSource
    }
}
