// Stand-in for the device library's enum of the channel groups of a device's data acquisition.
namespace Branelor.Usb
{
    public enum DacqGroupChannelEnumNet
    {
        DACQ_GROUP_CHANNEL_ELECTRODE,
        SINGLE_ELECTRODE,
        SINGLE_ANALOG
    }
}
