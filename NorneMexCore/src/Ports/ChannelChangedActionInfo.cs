using System.Collections.Generic;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Which channels a ChannelChanged action deselected and which it selected, by hardware ID.
    /// </summary>
    public class ChannelChangedActionInfo
    {
        public ChannelChangedActionInfo(List<int> deselectedHwIDs, List<int> selectedHwIDs)
        {
            DeselectedHwIDs = deselectedHwIDs;
            SelectedHwIDs = selectedHwIDs;
        }

        public List<int> DeselectedHwIDs { get; private set; }

        public List<int> SelectedHwIDs { get; private set; }
    }
}
