/*
 * Holds a fixed channel index from -1 to 15, where -1 means undefined, and checks it in the
 * constructor; it displays as one-based text and orders by index.
 */
using System;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class DigInOutInfo : IComparable
    {
        public const int MaxChannelIndex = 15;
        public const int UndefinedChannel = -1;
        readonly int channelIndex;
        public DigInOutInfo(int channelIndex)
        {
            if (!IsChannelIndexInValidRange(channelIndex))
            {
                Exception argumentException = new ArgumentException("Channel Index has to be between 0 and " +
                                                                 MaxChannelIndex);
                throw argumentException;
            }
            this.channelIndex = channelIndex;
        }

        bool IsChannelIndexInValidRange(int index)
        {
            // Accepts -1 as well as 0 to 15; values such as 16 or -2 throw.
            return index >= UndefinedChannel && index <= MaxChannelIndex;
        }

        public int ChannelIndex => channelIndex;
        public string Name => this.ToString();
        public override string ToString()
        {
            // Index 0 shows as "1", 15 as "16", and -1 as "N/A".
            return ChannelIndex == UndefinedChannel ? "N/A" : (ChannelIndex + 1).ToString();
        }

        public int CompareTo(object obj)
        {
            // Throws InvalidCastException when obj is not a DigInOutInfo.
            DigInOutInfo other = (DigInOutInfo)obj;
            return this.ChannelIndex.CompareTo(other.ChannelIndex);
        }
    }
}
