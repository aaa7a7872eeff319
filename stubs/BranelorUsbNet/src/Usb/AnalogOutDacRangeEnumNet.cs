// Stand-in for the device library's ranges of the analog output DAC, numbered like
// DataSource.EnAnalogOutDacRange.
namespace Branelor.Usb
{
    public enum AnalogOutDacRangeEnumNet
    {
    }
}
