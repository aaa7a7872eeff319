// Stand-in for the device library's enum of the states of a stimulator trigger.
namespace Branelor.Usb
{
    public enum Stg200xTriggerStatusEnumNet
    {
        CSTG2XX_TS_INVALID = 0,
        CSTG2XX_TS_STOP = 1,
        CSTG2XX_TS_START = 2,
        TRG_STATUS_RUNNING = CSTG2XX_TS_START
    }
}
