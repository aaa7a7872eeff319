// Stand-in for the device library's sample sizes on the bus.
namespace Branelor.Usb
{
    public enum SampleSizeNet
    {
        SampleSize16Bit,
        SampleSize24Signed,
        SampleSize32Signed,
        SampleSize16_SignedFixPoint_3_11
    }
}
