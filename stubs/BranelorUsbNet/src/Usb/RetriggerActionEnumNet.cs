// Stand-in for the device library's enum of what a stimulator does when it is triggered again.
namespace Branelor.Usb
{
    public enum RetriggerActionEnumNet
    {
        CSTG2XX_RA_IGNORE,
        CSTG2XX_RA_GATE,
        CSTG2XX_RA_RESTART,
        CSTG2XX_RA_STOP
    }
}
