// Stand-in for the device library's enum of the modes of a stimulation electrode.
namespace Branelor.Usb
{
    public enum ElectrodeModeEnumNet
    {
        CSTG2XX_EM_DISABLED,
        CSTG2XX_EM_ENABLED_DEDICATED
    }
}
