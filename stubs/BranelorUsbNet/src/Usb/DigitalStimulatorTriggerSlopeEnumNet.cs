// Stand-in for the device library's enum of the slopes of the digital stimulator triggers.
namespace Branelor.Usb
{
    public enum DigitalStimulatorTriggerSlopeEnumNet
    {
        RISING_EDGE,
        FALLING_EDGE
    }
}
