// Stand-in for the device library's enum of the digital inputs that are sent with the data stream
// (flags).
namespace Branelor.Usb
{
    [System.Flags]
    public enum DigitalDatastreamEnableEnumNet
    {
        IOEU_TTL_INPUT_ENABLE = 1,
        MEAUP_VCMD_IF_DIGITAL_INPUT_CH1_ENABLE = 2,
        MEAUP_IOEU_VCMD_IF_DIGITAL_INPUT_CH2_ENABLE = 4,
        TRIGGER_INPUT_ENABLE = 8
    }
}
