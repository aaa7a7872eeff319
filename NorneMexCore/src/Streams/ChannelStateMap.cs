using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// The state of each channel of a stream, keyed by the channel's hardware ID.
    /// </summary>
    public class ChannelStateMap
    {
        public enum EnChannelState
        {
            None,
            Default,
            Selected,
            Deselected,
            Unselected,
            REC,
            OFF,
            Reference,
            Disabled,
            Unavailable,
            NotAvailable,
            NotVisible,
            eUnused,

            // The channel is on: the sources set it under one name, the readers ask under another.
            Active = Selected,
            Valid = Selected,
            Snippets = Selected,
            VisibleEnabled = Selected,
            csSelected = Selected,

            // The channel is off: a headstage's deselected channel is set under this name.
            VisibleDisabled = Deselected,
        }

        public ChannelStateMap()
        {
            ChannelIDs = new Dictionary<int, EnChannelState>();
        }

        /// <summary>
        /// The channel states by hardware ID.
        /// </summary>
        public Dictionary<int, EnChannelState> ChannelIDs { get; set; }

        public int Count => ChannelIDs.Count;

        public void Add(int hardwareID, EnChannelState state)
        {
            ChannelIDs[hardwareID] = state;
        }

        public void Clear()
        {
            ChannelIDs.Clear();
        }

        public ChannelStateMap Copy()
        {
            return new ChannelStateMap { ChannelIDs = new Dictionary<int, EnChannelState>(ChannelIDs) };
        }

        public int GetNumberOfChannels()
        {
            return ChannelIDs.Count;
        }

        public int GetNumberOfSelectedChannels()
        {
            return ChannelIDs.Count(c => c.Value == EnChannelState.Selected);
        }

        /// <summary>
        /// The hardware IDs of the selected channels, in ascending order.
        /// </summary>
        public List<int> GetSelectedChannelIDs()
        {
            return ChannelIDs.Where(c => c.Value == EnChannelState.Selected).Select(c => c.Key).OrderBy(id => id).ToList();
        }

        /// <summary>
        /// Selects or deselects every channel; returns this map.
        /// </summary>
        public ChannelStateMap SetAllChannelsSelected(bool selected)
        {
            foreach (int id in ChannelIDs.Keys.ToList())
            {
                ChannelIDs[id] = selected ? EnChannelState.Selected : EnChannelState.Deselected;
            }

            return this;
        }

        /// <summary>
        /// Builds the map from the hardware IDs of all channels: the channels that
        /// <paramref name="streamHwIDs"/> holds are selected, the others are unavailable.
        /// </summary>
        public void GenerateMapFromHwIDs(List<int> hwIDs, List<int> streamHwIDs)
        {
            ChannelIDs = new Dictionary<int, EnChannelState>();
            var inStream = new HashSet<int>(streamHwIDs);
            foreach (int id in hwIDs)
            {
                ChannelIDs[id] = inStream.Contains(id) ? EnChannelState.Selected : EnChannelState.Unavailable;
            }
        }

        /// <summary>
        /// Takes over the states of <paramref name="other"/>: its channels get its states, and the
        /// channels it does not hold are deselected.
        /// </summary>
        public void GenerateMapWithSelection(ChannelStateMap other)
        {
            foreach (int id in ChannelIDs.Keys.ToList())
            {
                if (!other.ChannelIDs.ContainsKey(id) && ChannelIDs[id] == EnChannelState.Selected)
                {
                    ChannelIDs[id] = EnChannelState.Deselected;
                }
            }

            foreach (KeyValuePair<int, EnChannelState> channel in other.ChannelIDs)
            {
                ChannelIDs[channel.Key] = channel.Value;
            }
        }

        /// <summary>
        /// Compares the selected channels of this map with those of <paramref name="other"/>:
        /// deselected are the channels selected here and not there, selected those selected there
        /// and not here.
        /// </summary>
        public (List<int> deselected, List<int> selected) CompareSelectedHwIDs(ChannelStateMap other)
        {
            List<int> mine = GetSelectedChannelIDs();
            List<int> theirs = other == null ? new List<int>() : other.GetSelectedChannelIDs();
            return (mine.Except(theirs).ToList(), theirs.Except(mine).ToList());
        }
    }
}
