using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// This class wraps up a List of HeadstageChannelLayoutInfo objects and provides convience fucntions to work with them in the right order
    /// </summary>
    public class HeadstageChannelLayoutInfoList : IEnumerable<HeadstageChannelLayoutInfo>
    {
        private List<HeadstageChannelLayoutInfo> layoutInfos;

        public HeadstageChannelLayoutInfoList()
        {
            layoutInfos = new List<HeadstageChannelLayoutInfo>();
        }

        //for easy iteration in a foreach loop in right order
        public IEnumerator<HeadstageChannelLayoutInfo> GetEnumerator()
        {
            return layoutInfos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void AddHeadstageChannelLayoutInfo(HeadstageChannelLayoutInfo i)
        {
            layoutInfos.Add(i);
        }

        /// <summary>
        /// Sums the channel counts of every headstage whose hardware index is below the given
        /// index. Example: headstages 0, 1, 2 with 32, 16, 32 channels give an offset of 48 for
        /// index 2. Duplicate indices are both counted, and an empty list gives 0.
        /// </summary>
        public int GetOffsetFromOrderedList(int index)
        {
            List<HeadstageChannelLayoutInfo> orderedLayInfo = new List<HeadstageChannelLayoutInfo>();
            // The ordered copy does not change the sum; it only fixes the order in which the
            // counts are visited.
            foreach (var l in layoutInfos.OrderBy(x => x.HeadstageIndexInHwOrder))
            {
                orderedLayInfo.Add(l);
            }
            int offset = 0;
            for (int i = 0; i < orderedLayInfo.Count; i++)
            {
                if (orderedLayInfo[i].HeadstageIndexInHwOrder < index)
                {
                    offset += orderedLayInfo[i].NumberOfChannels;
                }
            }
            return offset;
        }
    }
}
