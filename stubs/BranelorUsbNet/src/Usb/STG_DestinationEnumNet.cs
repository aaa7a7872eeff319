// Stand-in for the device library's enum of the destinations of stimulus data in a stimulator.
namespace Branelor.Usb
{
    public enum STG_DestinationEnumNet
    {
        TO_CHIP,
        TO_OPTO,
        CSTG2XX_DD_SIDEBAND,
        CSTG2XX_DD_CURRENT,
        CSTG2XX_DD_SCU_VOLTAGE,
        CSTG2XX_DD_VOLTAGE
    }
}
