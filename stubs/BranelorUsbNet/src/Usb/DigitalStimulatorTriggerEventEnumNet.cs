// Stand-in for the device library's enum of the events of the digital stimulator triggers.
namespace Branelor.Usb
{
    public enum DigitalStimulatorTriggerEventEnumNet
    {
        START,
        STOP
    }
}
