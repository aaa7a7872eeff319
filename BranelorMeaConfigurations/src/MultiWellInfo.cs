/*
 * Keeps a multiwell array layout (MultiWellArrayInfo) together with the channel routing
 * (MeaChannelRouting) that maps channels onto it, plus a routing name. Static factories build both
 * halves from a channel count, a list of hardware ids, an electrode dictionary or a multi-linear
 * layout. CopyAndSwap and GetMultiwellInfoForArray derive new layout/routing pairs from an
 * existing instance. ReadXml loads the layout from one document, then loads the routing from a
 * second file whose name the layout supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Branelor.MeaConfigurations
{
    public class MultiWellInfo
    {
        public const string StandardRoutingName = "Standard";
        public const string DeserializedRoutingName = "Deserialized";

        /// <summary>
        /// These three read through MultiwellArrayInfo, so on an instance that no factory, ReadXml
        /// or GetMultiwellInfoForArray has filled they throw NullReferenceException.
        /// </summary>
        public int NumberOfArrays => MultiwellArrayInfo.ElectrodeArrayInfos.Count;
        public int ArrayGridColumns => MultiwellArrayInfo.ArrayGridColumns;
        public int ArrayGridRows => MultiwellArrayInfo.ArrayGridRows;

        /// <summary>
        /// Separate from MultiwellArrayInfo.ChannelRoutingName; ReadXml reads the layout's name and
        /// leaves this property unchanged.
        /// </summary>
        public string ChannelRoutingName { get; set; }

        public MultiWellArrayInfo MultiwellArrayInfo { get; private set; }
        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }

        /// <summary>
        /// Only this class can replace the routing; other code in the assembly can read it.
        /// </summary>
        internal MeaChannelRouting ChannelRouting { get; private set; }

        // dummies are used to allow testing in the software if no modulation arrays were
        // specified and to allow using the same code when there is no actual array info
        public static MultiWellInfo GetDummyInfo(int numChannels, int offset, string prefix)
        {
            MultiWellInfo info = new MultiWellInfo
            {
                ChannelRoutingName = StandardRoutingName,
                ChannelRouting = new MeaChannelRouting()
            };

            // The array info must be assigned first, because the next line sizes the routing from
            // its ChannelRoutingNumChannels, e.g. numChannels 60 and offset 0 give a standard
            // routing over those 60 channels.
            info.MultiwellArrayInfo = MultiWellArrayInfo.GetSingleArrayInfo(numChannels, prefix);

            info.ChannelRouting.CreateStandardRouting(info.MultiwellArrayInfo.ChannelRoutingNumChannels, offset);
            return info;
        }

        public static MultiWellInfo GetDummyInfo(List<int> hwids, string prefix)
        {
            MultiWellInfo info = new MultiWellInfo
            {
                ChannelRoutingName = StandardRoutingName,
                ChannelRouting = new MeaChannelRouting(),
                MultiwellArrayInfo = MultiWellArrayInfo.GetSingleArrayInfo(hwids.Count, prefix)
            };

            // The array is sized by hwids.Count, while the routing is built from the id values
            // themselves.
            info.ChannelRouting.CreateStandardRouting(hwids);
            return info;
        }

        public static MultiWellInfo GetDummyInfo(Dictionary<int, bool> electrodes, string prefix)
        {
            MultiWellInfo info = new MultiWellInfo
            {
                ChannelRoutingName = StandardRoutingName,
                ChannelRouting = new MeaChannelRouting(),
                MultiwellArrayInfo = MultiWellArrayInfo.GetSingleArrayInfo(electrodes.Count, prefix)
            };

            // The array size counts every dictionary entry, whether its value is true or false.
            info.ChannelRouting.CreateStandardRouting(electrodes);
            return info;
        }

        public static MultiWellInfo GetInfoFromMultiLinear(MultiLinearLayoutInfo multiLinear, string prefix)
        {
            // Uses a fixed routing name rather than StandardRoutingName. Routing and layout are
            // built independently from the same multiLinear.
            MultiWellInfo info = new MultiWellInfo
            {
                ChannelRoutingName = "W2100Multiwell",
                ChannelRouting = new MeaChannelRouting()
            };

            info.ChannelRouting.CreateFromMultiLinear(multiLinear);

            info.MultiwellArrayInfo = MultiWellArrayInfo.GetMultiwellInfoFromMultiLinear(multiLinear, prefix);
            return info;
        }

        /// <summary>
        /// Returns a new instance in which the array at swapArrayIndex takes the given hardware ids
        /// and grid size. Every other array keeps its existing layout.
        /// </summary>
        public MultiWellInfo CopyAndSwap(int swapArrayIndex, List<int> hwidsSwapArray, int swapArrayCols, int swapArrayRows)
        {
            MultiWellInfo newInfo = new MultiWellInfo
            {
                ChannelRoutingName = ChannelRoutingName,
                ChannelRouting = ChannelRouting.CopyAndSwap(swapArrayIndex, hwidsSwapArray)
            };

            // we want to keep the array grid info of the array we swapped into
            int swapArrayCol = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayGridColumn;
            int swapArrayRow = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayGridRow;
            string arrayName = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayName;
            string prefixName = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayLabelPrefix;
            string arrayCreationType = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayCreationType;

            // Keeps the old entry's grid position, name, label prefix and creation type, and takes
            // the new column and row counts, e.g. swapping in an 8 x 8 array at index 2 keeps
            // index 2's cell in the well grid.
            ElectrodeArrayInfo arrayInfo = new ElectrodeArrayInfo(swapArrayIndex, arrayName, prefixName, arrayCreationType, swapArrayCol, swapArrayRow, swapArrayCols, swapArrayRows, false, 0);
            newInfo.MultiwellArrayInfo = MultiwellArrayInfo.CopyAndSwap(swapArrayIndex, arrayInfo);

            return newInfo;
        }

        /// <summary>
        /// Overwrites this instance with a single-well view of arrayIndex taken from meaWellInfo.
        /// ChannelRoutingName is not changed.
        /// </summary>
        public void GetMultiwellInfoForArray(int arrayIndex, MultiWellInfo meaWellInfo)
        {
            MultiwellArrayInfo = meaWellInfo.MultiwellArrayInfo.GetSingleWellInfoForArray(arrayIndex);
            ChannelRouting = meaWellInfo.ChannelRouting.GetSingleWellRoutingForArray(arrayIndex);
            // The routing has to be assigned before this line, since the channel count is the
            // number of ids it reports for the array. The offset is reset to 0 because the routing
            // now covers only that array.
            MultiwellArrayInfo.ChannelRoutingNumChannels = ChannelRouting.GetIDsForArray(arrayIndex).Count;
            MultiwellArrayInfo.ChannelRoutingOffset = 0;
        }

        /// <summary>
        /// Replaces only the routing and marks it as Deserialized. MultiwellArrayInfo is kept as
        /// is.
        /// </summary>
        public void RecreateChannelRoutingFromElectrodes(List<MeaElectrode> electrodes)
        {
            ChannelRoutingName = DeserializedRoutingName;
            ChannelRouting = new MeaChannelRouting();
            ChannelRouting.CreateRoutingFromElectrodeDescription(electrodes);
        }

        public void ReadXml(XDocument xDoc, string path)
        {
            MultiwellArrayInfo = new MultiWellArrayInfo();
            MultiwellArrayInfo.ReadXml(xDoc);
            ChannelRouting = new MeaChannelRouting();

            // For example, path "cfg" and routing name "Standard" give "cfg/Standard.xml", using
            // the platform's path separator.
            string fileName = Path.Combine(path, MultiwellArrayInfo.ChannelRoutingName);
            fileName += ".xml";

            // Only the standard name may fall back to a generated routing. Any other name whose
            // file is missing makes XDocument.Load throw FileNotFoundException.
            if (MultiwellArrayInfo.ChannelRoutingName == StandardRoutingName && !File.Exists(fileName))
            {
                ChannelRouting.CreateStandardRouting(MultiwellArrayInfo.ChannelRoutingNumChannels, MultiwellArrayInfo.ChannelRoutingOffset);
                return;
            }

            XDocument xDocRouting = XDocument.Load(fileName);
            ChannelRouting.ReadXml(xDocRouting);
        }

        public static MultiWellInfo GetLinearLayoutInfo(List<int> hwids, string namePrefix)
        {
            MultiWellInfo info = new MultiWellInfo
            {
                ChannelRoutingName = StandardRoutingName,
                ChannelRouting = new MeaChannelRouting(),
                MultiwellArrayInfo = MultiWellArrayInfo.GetLinearLayoutInfo(hwids.Count, namePrefix)
            };

            info.ChannelRouting.CreateStandardRouting(hwids);
            return info;
        }

        /// <summary>
        /// Unlike the hwids overload, this one always routes with offset 0.
        /// </summary>
        public static MultiWellInfo GetLinearLayoutInfo(int numChannels, string namePrefix)
        {
            MultiWellInfo info = new MultiWellInfo
            {
                ChannelRoutingName = StandardRoutingName,
                ChannelRouting = new MeaChannelRouting(),
                MultiwellArrayInfo = MultiWellArrayInfo.GetLinearLayoutInfo(numChannels, namePrefix)
            };

            info.ChannelRouting.CreateStandardRouting(numChannels, 0);
            return info;
        }
    }
}
