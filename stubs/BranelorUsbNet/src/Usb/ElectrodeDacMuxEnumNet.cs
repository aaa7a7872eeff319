// Stand-in for the device library's enum of the sources an electrode's stimulation DAC multiplexer
// selects.
namespace Branelor.Usb
{
    public enum ElectrodeDacMuxEnumNet
    {
        CSTG2XX_DM_CHANNEL_POS
    }
}
