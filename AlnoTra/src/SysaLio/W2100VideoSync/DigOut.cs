/*
 * Digital output channel, constructible only within this assembly; adds no members.
 */
namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class DigOut : DigInOutInfo
    {
        internal DigOut(int channelIndex)
            : base(channelIndex)
        {
        }
    }
}
