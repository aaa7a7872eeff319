// Stand-in for the device library's enum of the bands of a hardware filter.
namespace Branelor.Usb
{
    public enum FilterBandEnumNet
    {
        LOWPASS,
        FilterBand_High_pass
    }
}
