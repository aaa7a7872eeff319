// Stand-in for the device library's enum of the layouts of the MEA2100-256 stimulation generator.
namespace Branelor.Usb
{
    public enum StimulationLayoutConfigurationEnumNet
    {
        Single,
        SixWell,
        NineWell
    }
}
