using System.Collections.Generic;
using System.Linq;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Class that stores the state of a group of channels
    /// </summary>
    public class AdcChannelGroup
    {
        /// <summary>
        /// Number of channels in the group
        /// </summary>
        public int NumberOfChannels { get; internal set; }
        /// <summary>
        /// Dictionary that maps a HW channel ID to the current availability of a channel for recording.
        /// </summary>
        internal Dictionary<int, bool> HardwareChannelStates { get; private set; }

        public AdcChannelGroup()
        {
            HardwareChannelStates = new Dictionary<int,bool>();
        }
        
        /// <summary>
        /// Clears the states and reinitializes all state to "Available"
        /// </summary>
        internal void Init(int channelStartID)
        {
            HardwareChannelStates.Clear();
            // Every channel starts enabled; IDs run contiguously from channelStartID, e.g. start
            // 60 with 4 channels gives 60..63. NumberOfChannels must be set before calling.
            for (int i = 0; i < NumberOfChannels; ++i)
            {
                HardwareChannelStates.Add(channelStartID + i, true);
            }
        }

        public bool IsChannelEnabled(int hardwareID)
        {
            // An ID outside the group reads as disabled rather than throwing.
            return HardwareChannelStates.ContainsKey(hardwareID) && HardwareChannelStates[hardwareID];
        }

        public void EnableChannel(int hardwareID, bool enable) {
            // Uses the indexer, so an ID not yet in the group is added to it instead of being
            // rejected.
            HardwareChannelStates[hardwareID] = enable; 
        }

        public List<int> GetAvailableHardwareIDs()
        {
            // Returns every ID in the group, whether enabled or not, as a new list the caller may
            // change.
            return new List<int>(HardwareChannelStates.Keys);
        }

        public bool ContainsChannel(int hardwareID)
        {
            return HardwareChannelStates.ContainsKey(hardwareID);
        }
        
        public List<int> GetSelectedHardwareIDs()
        {
            // Only IDs whose state is true, i.e. the channels switched on for recording.
            return HardwareChannelStates.Where(element => element.Value).Select(element => element.Key).ToList();
        }
    }
}
