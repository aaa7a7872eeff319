// Stand-in for the device library's sample sizes in the acquisition queues.
namespace Branelor.Usb
{
    public enum SampleDstSizeNet
    {
        SampleDstSize16Bit,
        SampleDstSize32Bit
    }
}
