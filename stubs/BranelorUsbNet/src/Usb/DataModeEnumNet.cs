// Stand-in for the device library's enum of the data modes of a device. A hardware mode names
// the sample format it sends: the MEA2100 feedback mode 32 bit samples with the resolution
// extended by a float part, the W2100 and signal collector unit modes 32 bit samples extended
// by an integer part.
namespace Branelor.Usb
{
    public enum DataModeEnumNet
    {
        MCDAQLib_DATAMODE_16BIT,
        MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_FLOAT_RESOLUTION,
        MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION,
        FB_DATA_MODE = MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_FLOAT_RESOLUTION,
        W2100_COMBINED_MODE = MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION,
        SCU_DATA_MODE = MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION,
        SCU_ALLTYPE_DATA_MODE = MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION
    }
}
