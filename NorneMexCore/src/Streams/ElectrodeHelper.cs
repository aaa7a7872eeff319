using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Electrodes of a layout as a stream selects them.
    /// </summary>
    public static class ElectrodeHelper
    {
        /// <summary>
        /// The electrodes of array <paramref name="arrayIndex"/> whose channels the map selects, in
        /// the layout's order; without a map, all electrodes of the array.
        /// </summary>
        public static List<MeaElectrode> GetSelectedMeaElectrodesForArray(ChannelStateMap channelStateMap, MeaLayout meaLayout, int arrayIndex)
        {
            return meaLayout.GetHardwareIDsForArray(arrayIndex)
                .Where(id => channelStateMap == null || (channelStateMap.ChannelIDs.TryGetValue(id, out var state) && state == ChannelStateMap.EnChannelState.Selected))
                .Select(meaLayout.GetElectrodeFromHardwareID)
                .Where(e => e != null)
                .ToList();
        }
    }
}
