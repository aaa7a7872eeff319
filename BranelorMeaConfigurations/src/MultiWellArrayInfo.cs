/*
 * Builds, copies and loads the well layout of a plate. Static factories make a one-by-one grid
 * from a channel count, or one array per headstage from a MultiLinearLayoutInfo.
 * GetSingleWellInfoForArray makes a single-well view of one array index, CopyAndSwap clones a
 * layout while replacing one entry, and ReadXml fills an instance from the "Multiwell" element.
 * Each layout holds grid size, routing name, channel count and offset, a name prefix and the list
 * of ElectrodeArrayInfo entries. The factories shape each array as rows of at most eight
 * electrodes, with the row count rounded up.
 */
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Well layout of a plate: the grid of arrays, channel routing and per-array info.
    /// </summary>
    public class MultiWellArrayInfo
    {
        /// <summary>
        /// Grid columns in physical topology.
        /// </summary>
        public int ArrayGridColumns { get; private set; }

        /// <summary>
        /// Grid rows in physical topology
        /// </summary>
        public int ArrayGridRows { get; private set; }

        public string ChannelRoutingName { get; private set; }

        internal int ChannelRoutingNumChannels { get; set; }

        /// <summary>
        /// When YAXLib finds no value here it raises no error and uses 0, the same default ReadXml
        /// applies when ChannelRoutingOffset is absent.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        internal int ChannelRoutingOffset { get; set; }

        public string NamePrefix { get; private set; }

        public List<ElectrodeArrayInfo> ElectrodeArrayInfos { get; private set; }

        /// <summary>
        /// Empty constructor for XML deserialization.
        /// </summary>
        public MultiWellArrayInfo()
        {
            // The list exists from construction, so GetSingleWellInfoForArray and CopyAndSwap can
            // add entries to a new instance without creating one first.
            this.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
        }

        /// <param name="numChannels"></param>
        /// <param name="namePrefix"></param>
        /// <returns></returns>
        public static MultiWellArrayInfo GetSingleArrayInfo(int numChannels, string namePrefix)
        {
            var arrayInfo = new MultiWellArrayInfo();
            arrayInfo.ArrayGridColumns = 1;
            arrayInfo.ArrayGridRows = 1;
            // Rows of eight, rounded up: 60 channels give 59 / 8 + 1 = 8 rows of 8 columns, and 5
            // channels give 1 row of 5 columns. For 0 channels, -1 / 8 truncates to 0, so the
            // result is 1 row and 0 columns.
            var numRows = ((numChannels - 1) / 8) + 1;
            var numCols = numChannels >= 8 ? 8 : numChannels;
            arrayInfo.ChannelRoutingName = "Standard";
            arrayInfo.ChannelRoutingNumChannels = numChannels;
            arrayInfo.ChannelRoutingOffset = 0;
            arrayInfo.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            // The arguments follow the order used in ReadXml. This is array index 0, named "A",
            // with an empty label prefix and creation type, at grid cell 0,0, and the computed
            // columns and rows as its display grid.
            var singleArrayInfo = new ElectrodeArrayInfo(0, "A", string.Empty, "", 0, 0, numCols, numRows, false, 0);
            singleArrayInfo.NumberOfGroups = 0;
            arrayInfo.ElectrodeArrayInfos.Add(singleArrayInfo);
            arrayInfo.NamePrefix = namePrefix;
            return arrayInfo;
        }

        /// <param name="numChannels"></param>
        /// <param name="namePrefix"></param>
        /// <returns></returns>
        public static MultiWellArrayInfo GetLinearLayoutInfo(int numChannels, string namePrefix)
        {
            // Builds the same layout as GetSingleArrayInfo, with every step and value the same.
            var arrayInfo = new MultiWellArrayInfo();
            arrayInfo.ArrayGridColumns = 1;
            arrayInfo.ArrayGridRows = 1;
            var numRows = ((numChannels - 1) / 8) + 1;
            var numCols = numChannels >= 8 ? 8 : numChannels;
            arrayInfo.ChannelRoutingName = "Standard";
            arrayInfo.ChannelRoutingNumChannels = numChannels;
            arrayInfo.ChannelRoutingOffset = 0;
            arrayInfo.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            var singleArrayInfo = new ElectrodeArrayInfo(0, "A", string.Empty, "", 0, 0, numCols, numRows, false, 0);
            singleArrayInfo.NumberOfGroups = 0;
            arrayInfo.ElectrodeArrayInfos.Add(singleArrayInfo);
            arrayInfo.NamePrefix = namePrefix;
            return arrayInfo;
        }

        /// <summary>
        /// Collects every entry with this ArrayIndex as a separate single array. The routing
        /// channel count is the number of matching entries, not their electrode count.
        /// </summary>
        public MultiWellArrayInfo GetSingleWellInfoForArray(int arrayIndex)
        {
            var arrayInfo = new MultiWellArrayInfo();
            arrayInfo.ArrayGridColumns = 1;
            arrayInfo.ArrayGridRows = 1;
            arrayInfo.ChannelRoutingName = "Standard";
            // Counts the matching entries, and that count becomes the routing channel count below.
            int numChannelsCount = 0;
            foreach (var elInfo in this.ElectrodeArrayInfos)
            {
                if (elInfo.ArrayIndex == arrayIndex)
                {
                    // A fresh entry is built from the name alone. Only the creation type,
                    // placeholder flag and display grid are carried over from the source entry.
                    var sInfo = ElectrodeArrayInfo.GetSingleArrayInfo(elInfo.ArrayName);
                    sInfo.ArrayCreationType = elInfo.ArrayCreationType;
                    sInfo.IsPlaceholder = elInfo.IsPlaceholder;
                    sInfo.SetArrayLayout(elInfo.DisplayGridColumns, elInfo.DisplayGridRows);
                    arrayInfo.ElectrodeArrayInfos.Add(sInfo);
                    numChannelsCount++;
                }
            }
            arrayInfo.ChannelRoutingNumChannels = numChannelsCount;
            arrayInfo.ChannelRoutingOffset = 0;
            return arrayInfo;
        }

        /// <summary>
        /// One array per headstage, placed side by side in a single grid row. The grid has 0 rows
        /// when there are no headstages. Each array uses the same 8-per-row shape as
        /// GetSingleArrayInfo.
        /// </summary>
        public static MultiWellArrayInfo GetMultiwellInfoFromMultiLinear(MultiLinearLayoutInfo multiLinear, string prefix)
        {
            var arrayInfo = new MultiWellArrayInfo();
            arrayInfo.ChannelRoutingName = "Standard";
            // The routing channel count is the total number of hardware IDs across all headstages,
            // not a per-headstage count.
            arrayInfo.ChannelRoutingNumChannels = multiLinear.GetAllHardwareIDs().Count;
            arrayInfo.ChannelRoutingOffset = 0;
            arrayInfo.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            arrayInfo.ArrayGridColumns = multiLinear.GetSerialNumbers().Count;
            // With 3 serial numbers the grid is 3 columns by 1 row. With none it is 0 by 0, and
            // the loop below adds no arrays.
            arrayInfo.ArrayGridRows = multiLinear.GetSerialNumbers().Count == 0 ? 0 : 1;
            foreach (var item in ForeachHelper.WithIndex(multiLinear.GetSerialNumbers()))
            {
                var numChannels = multiLinear.GetHardwareIDsForSerialNumber(item.Value).Count;
                var numRows = ((numChannels - 1) / 8) + 1;
                var numCols = numChannels >= 8 ? 8 : numChannels;
                // The headstage's position is used both as array index and as grid column, its
                // serial number becomes the array name, and every array sits in grid row 0.
                var singleArrayInfo = new ElectrodeArrayInfo(item.Index, item.Value, string.Empty, "", item.Index, 0, numCols, numRows, false, 0);
                arrayInfo.ElectrodeArrayInfos.Add(singleArrayInfo);
            }
            arrayInfo.NamePrefix = prefix;
            return arrayInfo;
        }

        /// <param name="swapArrayIndex"></param>
        /// <param name="swappedArrayInfo"></param>
        /// <returns></returns>
        public MultiWellArrayInfo CopyAndSwap(int swapArrayIndex, ElectrodeArrayInfo swappedArrayInfo)
        {
            var arrayInfo = new MultiWellArrayInfo();
            arrayInfo.ArrayGridColumns = this.ArrayGridColumns;
            arrayInfo.ArrayGridRows = this.ArrayGridRows;
            arrayInfo.ChannelRoutingName = this.ChannelRoutingName;
            arrayInfo.ChannelRoutingNumChannels = this.ChannelRoutingNumChannels;
            arrayInfo.ChannelRoutingOffset = this.ChannelRoutingOffset;
            arrayInfo.NamePrefix = this.NamePrefix;

            // Entries keep their positions. If swapArrayIndex lies outside 0 to Count - 1, the
            // result is a plain copy with no entry replaced.
            for (int i = 0; i < this.ElectrodeArrayInfos.Count; i++)
            {
                if (i == swapArrayIndex)
                {
                    // The given entry is added by reference, not through Copy, so the new layout
                    // shares that object with the caller.
                    arrayInfo.ElectrodeArrayInfos.Add(swappedArrayInfo);
                }
                else
                {
                    // Every entry other than the swapped one is duplicated with Copy.
                    arrayInfo.ElectrodeArrayInfos.Add(this.ElectrodeArrayInfos[i].Copy());
                }
            }

            return arrayInfo;
        }

        /// <param name="xdoc"></param>
        public void ReadXml(XDocument xdoc)
        {
            // The list is reset first. Without a "Multiwell" element the list stays empty, while
            // the grid, routing and prefix properties keep their earlier values.
            this.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            var multi = xdoc.Root.Element("Multiwell");
            if (multi != null)
            {
                // Elements read without a null check are required. A missing one throws
                // NullReferenceException, and a non-numeric value makes int.Parse throw. Neither
                // is caught here, so the exception reaches the caller with the list possibly half
                // filled.
                this.ArrayGridColumns = int.Parse(multi.Element("ArrayGridColumns").Value);
                this.ArrayGridRows = int.Parse(multi.Element("ArrayGridRows").Value);
                this.ChannelRoutingName = multi.Element("ChannelRouting").Value;
                this.ChannelRoutingNumChannels = int.Parse(multi.Element("ChannelRoutingNumChannels").Value);
                // ChannelRoutingOffset is optional and defaults to 0 when absent.
                var element = multi.Element("ChannelRoutingOffset");
                if (element != null)
                {
                    this.ChannelRoutingOffset = int.Parse(element.Value);
                }
                else
                {
                    this.ChannelRoutingOffset = 0;
                }
                this.NamePrefix = multi.Element("NamePrefix").Value;
                foreach (var item in multi.Element("ElectrodeArrays").Elements("Array"))
                {
                    var arrayIndex = int.Parse(item.Element("ArrayIndex").Value);
                    var arrayName = item.Element("ArrayName").Value;
                    // ArrayLabelPrefix, ArrayCreationType and NumberOfGroups are optional per
                    // array, defaulting to an empty string, an empty string and 0.
                    var el = item.Element("ArrayLabelPrefix");
                    string arrayLabelPrefix;
                    if (el != null)
                    {
                        arrayLabelPrefix = item.Element("ArrayLabelPrefix").Value;
                    }
                    else
                    {
                        arrayLabelPrefix = string.Empty;
                    }
                    var arrayCreationType = item.Element("ArrayCreationType")?.Value ?? "";
                    var arrayGridColumn = int.Parse(item.Element("ArrayGridColumn").Value);
                    var arrayGridRow = int.Parse(item.Element("ArrayGridRow").Value);
                    var displayGridColumns = int.Parse(item.Element("DisplayGridColumns").Value);
                    var displayGridRows = int.Parse(item.Element("DisplayGridRows").Value);
                    int numberOfGroups;
                    if (item.Element("NumberOfGroups") != null)
                    {
                        numberOfGroups = int.Parse(item.Element("NumberOfGroups").Value);
                    }
                    else
                    {
                        numberOfGroups = 0;
                    }
                    this.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(arrayIndex, arrayName, arrayLabelPrefix, arrayCreationType, arrayGridColumn, arrayGridRow, displayGridColumns, displayGridRows, false, numberOfGroups));
                }
            }
        }
    }
}
