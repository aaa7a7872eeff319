// Stand-in for the device library's enum of the modes of the reference electrode.
namespace Branelor.Usb
{
    public enum ReferenceElectrodeModeEnumNet
    {
        ReferenceElectrode,
        ChannelLocalReferenced,
        Unused0,
        Unused1
    }
}
