// Stand-in for the device library's enum of the positions of the reference electrode switch.
namespace Branelor.Usb
{
    public enum ReferenceElectrodeSwitchPositionEnumNet
    {
        Position1,
        Position2,
        Position3,
        Position4,
        ShortCircuit
    }
}
