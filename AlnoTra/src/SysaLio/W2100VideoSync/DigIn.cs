/*
 * Digital input channel; only code in this assembly can create instances.
 */
namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class DigIn : DigInOutInfo
    {
        internal DigIn(int channelIndex)
            : base(channelIndex)
        {
        }
    }
}
