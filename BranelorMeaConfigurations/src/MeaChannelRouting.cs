using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.Tools;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Structure to store the routing of the Hardware ID (the input signals id from the HW)
    /// to the MultiWellId (array index and electrode index)
    /// as well as to the connector channel  / headstage channel number
    /// </summary>
    public class MeaChannelRouting
    {
        public int Version { get; private set; } = 1;
        public string MeaID { get; private set; }

        /// <summary>
        /// link an hardware ID with a MultiWellID
        /// </summary>
        public BiDirectionalDictionary<int, MultiWellID> ChannelRouting { get; set; }

        /// <summary>
        /// If there are some input signals which do not belong to any electrode (dummies or events etc)
        /// store them here
        /// </summary>
        public List<MultiWellID> AdditionalChannels { get; set; }

        public MeaChannelRouting()
        {
            AdditionalChannels = new List<MultiWellID>();
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
        }

        /// <summary>
        /// Any earlier content is dropped first, so an unrecognised or missing root leaves the
        /// routing empty. MeaID and Version keep their previous values in that case. Missing
        /// elements or non-numeric values throw.
        /// </summary>
        public void ReadXml(XDocument xDoc)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            AdditionalChannels = new List<MultiWellID>();
            var root = xDoc.Root;
            if (root != null && root.Name == "BranelorMeaChannelRouting")
            {
                var headerNode = root.Element("Header");
                MeaID = headerNode.Element("MeaID").Value;
                Version = int.Parse(headerNode.Element("Version").Value);
                foreach (var chanNode in root.Element("Channels").Elements("Channel"))
                {
                    var hardwareID = int.Parse(chanNode.Element("ID").Value);
                    var arrayIndex = int.Parse(chanNode.Element("ArrayIndex").Value);
                    var electrodeID = int.Parse(chanNode.Element("ElectrodeID").Value);
                    if (hardwareID == -1) //hardware ID -1 = additional channel
                    {
                        AdditionalChannels.Add(new MultiWellID(arrayIndex, electrodeID));
                    }
                    else
                    {
                        // The add call lets duplicate hardware IDs reach the dictionary.
                        ChannelRouting.Add(hardwareID, new MultiWellID(arrayIndex, electrodeID));
                    }
                }
            }
        }

        /// <summary>
        /// For some special layouts (like 14+2 linear layout) the mea
        /// file does not have any ElectrodeID to HardwareID mapping yet
        /// we can/have set one up using a fixed mapping from the layout
        /// </summary>
        public void CreateRoutingFromElectrodeDescription(List<MeaElectrode> electrodes)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            foreach (MeaElectrode electrode in electrodes)
            {
                // Each electrode must already carry its hardware ID; the -1 left by the
                // constructor or by ReadXml would collide on the second such electrode.
                ChannelRouting.Add(electrode.HardwareID, new MultiWellID(electrode.ArrayIndex, electrode.ID));
            }
        }

        public void CreateStandardRouting(List<int> hwIds)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            foreach (int hw in hwIds)
            {
                // Every hardware ID maps to the electrode with the same number in array 0.
                ChannelRouting.Add(hw, new MultiWellID(0, hw));
            }
        }

        /// <summary>
        /// Take the expected columns count of the headstage and map the selected channels
        /// as channel n goes to column n
        /// </summary>
        public void CreateStandardRouting(int numChannels, int offset)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            //for x columns = exactly x channels we use this
            for (int c = 0; c < numChannels; c++)
            {
                // Example: with offset 32 and 4 channels, hardware IDs 32 to 35 map to electrodes
                // 0 to 3.
                int index = offset + c;
                ChannelRouting.Add(index, new MultiWellID(0, c));
            }
        }

        public void CreateStandardRouting(Dictionary<int, bool> electrodes)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            int index = 0;
            foreach (var kvp in electrodes)
            {
                if (kvp.Value)
                {
                    ChannelRouting.Add(kvp.Key, new MultiWellID(0, index));
                }
                // The index advances for unselected entries too, so each electrode number keeps
                // the position of its entry in the dictionary's enumeration order.
                index++;
            }
        }

        public void CreateStandardRouting(List<MeaElectrode> electrodesTemplate, int offSet = 0)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            //we need to renumber the hw ids from zero
            //this is correct for all currently supported devices
            foreach (MeaElectrode hwid in electrodesTemplate)
            {
                // Example: with offSet 64, template electrode 5 is routed from hardware ID 69.
                ChannelRouting.Add(hwid.ID + offSet, new MultiWellID(0, hwid.ID));
            }
        }
        public void CreateFromMultiLinear(MultiLinearLayoutInfo multiLinear)
        {
            ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();
            foreach (var recording in multiLinear.GetSerialNumbers().WithIndex())
            {
                foreach (var hwID in multiLinear.GetHardwareIDsForSerialNumber(recording.Value).WithIndex())
                {
                    // The serial number's position gives the array, and each hardware ID's
                    // position within that serial number gives the electrode.
                    ChannelRouting.Add(hwID.Value, new MultiWellID(recording.Index, hwID.Index));
                }
            }
        }

        public List<Tuple<int, int>> GetIDsForArray(int arrayIndex)
        {
            var channels = new List<Tuple<int, int>>();
            foreach (var kvp in ChannelRouting)
            {
                if (kvp.Value.ArrayID == arrayIndex)
                {
                    //this is comvoluted: we need to return id2elecID using elecId2ID
                    var tuple = Tuple.Create(kvp.Key, kvp.Value.ElectrodeID);
                    channels.Add(tuple);
                }
            }
            return channels;
        }

        public MeaChannelRouting GetSingleWellRoutingForArray(int arrayIndex)
        {
            var routing = new MeaChannelRouting();
            routing.Version = Version;
            routing.MeaID = MeaID;
            routing.ChannelRouting = new BiDirectionalDictionary<int, MultiWellID>();

            foreach (var kvp in ChannelRouting)
            {
                if (kvp.Value.ArrayID == arrayIndex)
                {
                    // Electrodes move to array 0, and the original array index is passed as the
                    // third argument.
                    var mwID = new MultiWellID(0, kvp.Value.ElectrodeID, arrayIndex);
                    routing.ChannelRouting.Add(kvp.Key, mwID);
                }
            }
            return routing;
        }

        public MeaChannelRouting Copy()
        {
            var copy = new MeaChannelRouting();
            foreach (var item in AdditionalChannels)
            {
                copy.AdditionalChannels.Add(item.Copy());
            }
            foreach (var item in ChannelRouting)
            {
                copy.ChannelRouting.Add(item.Key, item.Value.Copy());
            }
            copy.MeaID = MeaID;
            copy.Version = Version;
            return copy;
        }

        /// <summary>
        /// Routes for the swapped array are rebuilt from the list, so position idx becomes
        /// electrode idx. Any hardware ID that is still used by another array would be added twice.
        /// </summary>
        public MeaChannelRouting CopyAndSwap(int swapArrayIndex, List<int> hwidsForSwappedArray)
        {
            var copy = new MeaChannelRouting();
            foreach (var item in AdditionalChannels)
            {
                copy.AdditionalChannels.Add(item.Copy());
            }
            foreach (var item in ChannelRouting)
            {
                if (item.Value.ArrayID != swapArrayIndex)
                {
                    copy.ChannelRouting.Add(item.Key, item.Value.Copy());
                }
            }
            for (int idx = 0; idx < hwidsForSwappedArray.Count; idx++)
            {
                int hwid = hwidsForSwappedArray[idx];
                copy.ChannelRouting.Add(hwid, new MultiWellID(swapArrayIndex, idx));
            }
            copy.MeaID = MeaID;
            copy.Version = Version;
            return copy;

        }
    }

}
