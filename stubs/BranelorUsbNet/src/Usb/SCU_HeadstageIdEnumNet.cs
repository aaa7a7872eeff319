// Stand-in for the device library's enum of the headstages that the signal collector unit reports;
// DeviceID.FromHeadstageID reads their numbers as DeviceID.EnScuHeadstageId.
namespace Branelor.Usb
{
    public enum SCU_HeadstageIdEnumNet
    {
        HEADST_ID_MEA2100_60_21 = 2,
        HEADST_ID_MEA2100_120_21 = 3,
        HEADST_ID_MEA2100_60_2_21 = 4,
        HEADST_ID_MEA2100_120_22_21 = 5,
        HEADST_ID_MEA2100_10LP_21 = 6,
        HEADST_ID_MEA2100_60_1_LP_21 = 7,
        HEADST_ID_MEA2100_60_10_LP_21 = 8,
        HEADST_ID_MEA2100_300_10_21 = 9
    }
}
