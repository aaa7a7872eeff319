/*
 * Maps each headstage serial number to the channels it contributes, each with a hardware ID, an
 * offset, a generated name and an electrode type. Lookups by hardware ID scan headstages in
 * dictionary enumeration order and return the first match, so an ID repeated across headstages
 * resolves to the earliest one. A headstage's index is its position in the key list;
 * GetSerialNumbers, GetIndexFromSerialNumber and GetIndexFromHardewareIDWithOffset all derive it
 * the same way. The static builders create a fresh instance and fill it from headstage
 * descriptions, differing in how hardware IDs and offsets are chosen.
 */
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MultiLinearLayoutInfo
    {
        public class MultiLinearChannel
        {
            public int HwID { get; set; }

            public int Offset { get; set; }

            public string ChannelName { get; set; }

            /// <summary>
            /// When the element is absent in the XML, YAXLib ignores the error and uses Recording
            /// as the value.
            /// </summary>
            [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = MeaElectrode.EnElectrodeType.Recording)]
            public MeaElectrode.EnElectrodeType EnElectrodeType { get; set; }

            public MultiLinearChannel() { }

            public MultiLinearChannel(int hwid, int offset, string channelName, MeaElectrode.EnElectrodeType enElectrodeType)
            {
                this.HwID = hwid;
                this.Offset = offset;
                this.ChannelName = channelName;
                this.EnElectrodeType = enElectrodeType;
            }
        }


        /// <summary>
        /// YAXLib serializes this as HeadstageInfo pairs keyed by SerialNumber; the setter replaces
        /// the whole dictionary.
        /// </summary>
        [YAXDictionary(EachPairName = "HeadstageInfo", KeyName = "SerialNumber", ValueName = "MultiLinearChannels")]
        public Dictionary<string, List<MultiLinearChannel>> MultiLinear { get; set; }

        public MultiLinearLayoutInfo()
        {
            this.MultiLinear = new Dictionary<string, List<MultiLinearChannel>>();
        }

        /// <param name="multiLinear"></param>
        public MultiLinearLayoutInfo(Dictionary<string, List<MultiLinearChannel>> multiLinear)
        {
            // The caller's dictionary is kept by reference, so later changes made through either
            // reference are shared.
            this.MultiLinear = multiLinear;
        }

        /// <param name="serialNumber"></param>
        /// <param name="channels"></param>
        public void Add(string serialNumber, List<MultiLinearChannel> channels)
        {
            // Dictionary.Add throws ArgumentException for a serial number already present and
            // ArgumentNullException for a null key.
            this.MultiLinear.Add(serialNumber, channels);
        }

        public void UpdateElectrodeType(int hwid, MeaElectrode.EnElectrodeType enElectrodeType)
        {
            int count = 0;
            foreach (var item in this.MultiLinear)
            {
                // The loop stops at the first headstage holding the ID, so only one channel is
                // updated even if the ID occurs on several headstages.
                var channel = item.Value.Find(hw => hw.HwID == hwid);
                if (channel != null)
                {
                    channel.EnElectrodeType = enElectrodeType;
                    count++;
                    break;
                }
            }
        }

        /// <param name="hwid"></param>
        /// <returns></returns>
        public MeaElectrode.EnElectrodeType GetElectrodeTypeFromHardwareID(int hwid)
        {
            foreach (var item in this.MultiLinear)
            {
                var channel = item.Value.Find(hw => hw.HwID == hwid);
                if (channel != null)
                {
                    return channel.EnElectrodeType;
                }
            }
            // Unknown means no headstage holds this hardware ID.
            return MeaElectrode.EnElectrodeType.Unknown;
        }

        public List<int> GetAllHardwareIDs()
        {
            var ids = new List<int>();
            foreach (var item in this.MultiLinear)
            {
                foreach (var hw in item.Value)
                {
                    ids.Add(hw.HwID);
                }
            }
            return ids;
        }

        public List<string> GetAllChannelNames()
        {
            var ids = new List<string>();
            foreach (var item in this.MultiLinear)
            {
                foreach (var hw in item.Value)
                {
                    ids.Add(hw.ChannelName);
                }
            }
            return ids;
        }

        public int GetHardwareIDOffset(int hwID)
        {
            foreach (var item in this.MultiLinear)
            {
                foreach (var channel in item.Value)
                {
                    if (hwID == channel.HwID)
                    {
                        return channel.Offset;
                    }
                }
            }
            // Returning 0 for an unknown ID makes GetHardwareIDWithoutOffset return that ID
            // unchanged.
            return 0;
        }

        public int GetHardwareIDWithoutOffset(int hardwareID)
        {
            var offset = this.GetHardwareIDOffset(hardwareID);
            // A channel with HwID 40 and Offset 32 gives 8; for layouts built by
            // CreateLayoutInfoFromHeadstageInfo this equals the channel's index j within its
            // headstage.
            return hardwareID - offset;
        }

        public List<string> GetSerialNumbers()
        {
            return this.MultiLinear.Keys.ToList<string>();
        }

        public int GetIndexFromSerialNumber(string serialNumber)
        {
            // Returns -1 when the serial number is not a key.
            return this.GetSerialNumbers().IndexOf(serialNumber);
        }

        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public List<int> GetHardwareIDsForSerialNumber(string serialNumber)
        {
            var hardwareIDs = new List<int>();
            // The indexer throws KeyNotFoundException for an unknown serial number.
            foreach (var item in this.MultiLinear[serialNumber])
            {
                hardwareIDs.Add(item.HwID);
            }
            return hardwareIDs;
        }

        public List<int> GetHardwareIDsWithOffsetFromIndex(int index)
        {
            var serialNumbers = this.GetSerialNumbers();
            // An index outside 0 to key count minus 1 throws ArgumentOutOfRangeException. The IDs
            // are returned as stored, with their offset still included.
            var multiLinearChannels = this.MultiLinear[serialNumbers[index]];
            var hardwareIDs = new List<int>();
            for (int i = 0; i < multiLinearChannels.Count; i++)
            {
                hardwareIDs.Add(multiLinearChannels[i].HwID);
            }
            return hardwareIDs;
        }

        /// <param name="index"></param>
        /// <param name="hwid"></param>
        /// <returns></returns>
        public int GetHardwareIDWithOffsetFromIndex(int index, int hwid)
        {
            var serialNumbers = this.GetSerialNumbers();
            var multiLinearChannels = this.MultiLinear[serialNumbers[index]];
            for (int i = 0; i < multiLinearChannels.Count; i++)
            {
                // Matches on HwID minus Offset: with Offset 32, an input of 3 finds the channel
                // whose HwID is 35 and returns 35. Returns -1 when no channel matches.
                if ((multiLinearChannels[i].HwID - multiLinearChannels[i].Offset) == hwid)
                {
                    return multiLinearChannels[i].HwID;
                }
            }
            return -1;
        }

        /// <param name="hwID"></param>
        /// <returns></returns>
        public string GetSerialNumberForHwID(int hwID)
        {
            foreach (var item in this.MultiLinear)
            {
                foreach (var hw in item.Value)
                {
                    if (hw.HwID == hwID)
                    {
                        return item.Key;
                    }
                }
            }
            // An empty string means no headstage holds this hardware ID.
            return string.Empty;
        }

        public int GetIndexFromHardewareIDWithOffset(int hwid)
        {
            int index = 0;
            foreach (var item in this.MultiLinear)
            {
                foreach (var channel in item.Value)
                {
                    if (channel.HwID == hwid)
                    {
                        return index;
                    }
                }
                // The index counts headstages, not channels, so it lines up with positions in
                // GetSerialNumbers.
                index++;
            }
            return -1;
        }

        /// <param name="channelLayout"></param>
        /// <param name="multiLinear"></param>
        /// <param name="headstageOffset"></param>
        public static void CreateLayoutInfoFromHeadstageInfo(List<(string, int, List<MeaElectrode.EnElectrodeType>)> channelLayout, out MultiLinearLayoutInfo multiLinear, int headstageOffset)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int count = 0;
            foreach (var serialNumber in channelLayout)
            {
                var linearChannels = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
                for (int j = 0; j < serialNumber.Item2; j++)
                {
                    // The headstage position count shifts IDs by count*headstageOffset. With
                    // headstageOffset 32 the second headstage (count 1) gets IDs 32, 33, ... and
                    // stores offset 32 on each channel.
                    var hwid = j + (count * headstageOffset);
                    // count + 65 is a character code, so headstages are lettered A, B, C in order;
                    // count 1 and j 0 give "B_1".
                    var channelName = String.Format("{0}_{1}", System.Convert.ToChar(count + 65), j + 1);
                    // Item3 must hold at least Item2 electrode types, or the indexer throws.
                    linearChannels.Add(new MultiLinearLayoutInfo.MultiLinearChannel(hwid, count * headstageOffset, channelName, serialNumber.Item3[j]));
                }
                multiLinear.Add(serialNumber.Item1, linearChannels);
                count++;
            }
        }

        /// <param name="channelLayout"></param>
        /// <param name="multiLinear"></param>
        public static void CreateLayoutInfoFromHeadstageInfoNew(HeadstageChannelLayoutInfoList channelLayout, out MultiLinearLayoutInfo multiLinear, int headstageOffset)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int count = 0;
            foreach (var serialNumber in channelLayout)
            {
                var linearChannels = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
                for (int j = 0; j < serialNumber.NumberOfChannels; j++)
                {
                    // Hardware IDs are taken as given from the electrode info rather than
                    // computed. Only the stored offset depends on the headstage position, through
                    // count*headstageOffset.
                    var hwid = serialNumber.HeadstageElectrodeInfos[j].HardwareID;
                    // The letter comes from IndexInChannelOrder rather than the enumeration
                    // position, so IndexInChannelOrder 0 gives 'A'. The number after the
                    // underscore is still j+1.
                    var channelNumber = serialNumber.HeadstageElectrodeInfos[j].IndexInChannelOrder + 65;
                    var channelName = String.Format("{0}_{1}", System.Convert.ToChar(channelNumber), j + 1);
                    linearChannels.Add(new MultiLinearLayoutInfo.MultiLinearChannel(hwid, count * headstageOffset, channelName, serialNumber.HeadstageElectrodeInfos[j].ElectrodeType));
                }
                // A serial number appearing twice in channelLayout makes Add throw, because keys
                // must be unique.
                multiLinear.Add(serialNumber.SerialNumber, linearChannels);
                count++;
            }
        }

        /// <param name="channelLayout"></param>
        /// <param name="multiLinear"></param>
        public static void CreateLayoutInfoFromHeadstageInfoWithVariableOffset(HeadstageChannelLayoutInfoList channelLayout, out MultiLinearLayoutInfo multiLinear)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int count = 0;
            foreach (var serialNumber in channelLayout)
            {
                var linearChannels = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
                for (int j = 0; j < serialNumber.NumberOfChannels; j++)
                {
                    var hwid = serialNumber.HeadstageElectrodeInfos[j].HardwareID;
                    var channelNumber = serialNumber.HeadstageElectrodeInfos[j].IndexInChannelOrder + 65;
                    var channelName = String.Format("{0}_{1}", System.Convert.ToChar(channelNumber), j + 1);
                    // The offset comes per electrode from GetOffsetFromOrderedList for its
                    // IndexInChannelOrder, instead of from the headstage position as in
                    // CreateLayoutInfoFromHeadstageInfoNew.
                    int offset = channelLayout.GetOffsetFromOrderedList(serialNumber.HeadstageElectrodeInfos[j].IndexInChannelOrder);
                    linearChannels.Add(new MultiLinearLayoutInfo.MultiLinearChannel(hwid, offset, channelName, serialNumber.HeadstageElectrodeInfos[j].ElectrodeType));
                }
                multiLinear.Add(serialNumber.SerialNumber, linearChannels);
                count++;
            }
        }
    }
}
