/*
 * Represents one electrode layout, either one array or several arrays in wells, built from an XML
 * file, from YAX-serialized text, or by the static factories that make synthetic grids. A private
 * header holds the identity fields, `MultiWellInfo` describes the arrays and their channel
 * routing, and `electrodes` is one flat list covering all arrays. Each per-array query finds its
 * electrodes by matching hardware IDs against the routing pairs `(hardwareID, electrodeID)` for
 * that array, so the routing and the electrode list must agree. Most members dereference
 * `MultiWellInfo` without a null check, so it must be assigned before they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Branelor.DeviceTools;
using Branelor.Tools;
using YAXLib;

namespace Branelor.MeaConfigurations
{
	#region class MeaLayout

	/// <summary>
	/// Provides the mea layout.
	/// </summary>
	public class MeaLayout
	{
		#region Member

		/// <summary>
		/// Backing store for MeaID, MeaName, ArrayTypeName, Version, FileDate and IsCustomLayout.
		/// The factories and Load replace the whole object, which changes all of those properties
		/// at once. The constructor creates an empty header so these accessors do not hit null
		/// before a load.
		/// </summary>
		private MeaLayoutHeader meaLayoutHeader;

		/// <summary>
		/// Prefix handed to the MultiWellInfo factories whenever a linear or single-array synthetic
		/// layout is built.
		/// </summary>
		private const string LinearLayoutNamePrefix = "Lin";

		/// <summary>
		/// Sentinels returned by the lookups below when nothing matches, for example
		/// GetElectrodeIDFromRowCol, GetGroupFromRowCol and GetArrayFromHardwareID.
		/// </summary>
		public const int InvalidElectrodeID = -1;
		public const int InvalidHardwareID = -1;
		public const int InvalidGroupID = -1;
		public const int InvalidArrayIndex = -1;

		#endregion

		#region Properties

		/// <summary>
		/// Determines if single well layout has been created from a multiwell layout.
		/// (This flag is only needed for the ListBox to show the name correctly)
		/// </summary>
		[YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning, DefaultValue = false)]
		public bool IsSingleWellFromMultiWell { get; set; }

		/// <summary>
		/// Determines if the layout is a W2100 multiwell layout.
		/// </summary>
		[YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning, DefaultValue = false)]
		public bool IsW2100Multiwell { get; set; }

		/// <summary>
		/// Provides multi well info.
		/// </summary>
		[YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning)]
		public MultiWellInfo MultiWellInfo { get; set; }

		/// <summary>
		/// Holds the array index that GetMeaLayoutForArray extracted from its source layout.
		/// </summary>
		public int ArrayIndexOfSingleWellFromMultiWell { get; set; }

		/// <summary>
		/// Provides electrodes.
		/// </summary>
		[YAXSerializeAs("Electrodes")]
		public List<MeaElectrode> electrodes { get; set; }

		/// <summary>
		/// Builds a new list on every call by filtering through the routing. Loops that call this
		/// repeatedly rebuild it each time. The elements are the same instances held in
		/// `electrodes`, so changing one changes the layout.
		/// </summary>
		public IReadOnlyList<MeaElectrode> Electrodes(int arrayIndex)
		{
			return GetElectrodesForArray(arrayIndex);
		}

		/// <summary>
		/// Provides meaID.
		/// </summary>
		public string MeaID
		{
			get { return meaLayoutHeader.MeaID; }
			set { meaLayoutHeader.MeaID = value; }
		}

		/// <summary>
		/// Provides meaName.
		/// </summary>
		public string MeaName
		{
			get { return meaLayoutHeader.MeaName; }
			private set { meaLayoutHeader.MeaName = value; }
		}

		/// <summary>
		/// Provides arrayTypeName.
		/// </summary>
		public string ArrayTypeName
		{
			get { return meaLayoutHeader.ArrayTypeName; }
			private set { meaLayoutHeader.ArrayTypeName = value; }
		}

		/// <summary>
		/// Provides iconFile.
		/// </summary>
		public string IconFile { get; private set; }

		/// <summary>
		/// Provides version.
		/// </summary>
		public int Version
		{
			get { return meaLayoutHeader.Version; }
			private set { meaLayoutHeader.Version = value; }
		}

		/// <summary>
		/// Provides fileDate.
		/// </summary>
		public string FileDate
		{
			get { return meaLayoutHeader.FileDate; }
			set { meaLayoutHeader.FileDate = value; }
		}

		/// <summary>
		/// Determins if it is a custom layout.
		/// If it is true, additional properties are set.
		/// </summary>
		public bool IsCustomLayout
		{
			get { return meaLayoutHeader.IsCustom; }
		}

		/// <summary>
		/// Returns 0 when there are no array infos. Otherwise it indexes directly, so arrayIndex
		/// must lie within the list. MultiWellInfo must be non-null.
		/// </summary>
		public int DisplayGridColumns(int arrayIndex)
		{
			if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
			{
				return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].DisplayGridColumns;
			}
			return 0;
		}

		public int DisplayGridRows(int arrayIndex)
		{
			if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
			{
				return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].DisplayGridRows;
			}
			return 0;
		}

		/// <summary>
		/// Determines if the multi well info is available.
		/// </summary>
		public bool HasValidMultiWellInfo
		{
			// Checks only for null and says nothing about whether the arrays or the routing are
			// populated.
			get { return this.MultiWellInfo != null; }
		}
		#endregion Properites

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the layout.
		/// </summary>
		public MeaLayout()
		{
			// MultiWellInfo stays null here, so every factory and loader assigns it before any
			// array query runs.
			this.IsSingleWellFromMultiWell = false;
			this.meaLayoutHeader = new MeaLayoutHeader();
			this.electrodes = new List<MeaElectrode>();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the dummy layout (array index is invalid)
		/// </summary>
		/// <param name="meaName">The mea name</param>
		/// <returns></returns>
		public static MeaLayout GetDummyLayout(string meaName)
		{
			// Lays the dummy out on an 8×8 grid. That gives 64 positions, of which 60 remain after
			// the corners are skipped below.
			const int numElectrodesPerColumn = 8;

			MeaLayout dummyLayout = new MeaLayout
			{
				meaLayoutHeader = MeaLayoutHeader.GetDummyHeader(meaName, "Dummy", "MEA", "DummyID"),
				MultiWellInfo = MultiWellInfo.GetDummyInfo(60, 0, "MEA")
			};
			// SetArrayLayout takes columns first and rows second, as in the linear factories
			// below.
			dummyLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numElectrodesPerColumn, numElectrodesPerColumn);

			// Increments only for positions that are kept, so electrode IDs and hardware IDs both
			// run from 0 to 59 without gaps.
			int id = 0;
			// ReSharper disable once ForCanBeConvertedToForeach
			for (int i = 0; i < numElectrodesPerColumn * numElectrodesPerColumn; i++)
			{
				// Skips the four corner cells (0, 7, 56, 63), leaving the 60 electrodes announced
				// to GetDummyInfo.
				switch (i)
				{
					case 0:
					case 7:
					case 56:
					case 63:
						continue;
				}
				// An int plus a string concatenates, so the name is the column digit followed by
				// the row digit. For i=1: (1%8+1)=2 and (1/8+1)=1, giving "21". For i=9 the name
				// is "22".
				string name = (i % numElectrodesPerColumn + 1) + (i / numElectrodesPerColumn + 1).ToString();
				// The constructor arguments are (id, arrayIndex, name, row, column, type, group).
				// Here row is i/8 and column is i%8, so positions fill row by row.
				MeaElectrode elec = new MeaElectrode(id, 0, name, i / numElectrodesPerColumn, i % numElectrodesPerColumn, MeaElectrode.EnElectrodeType.RecordingStimulation, 0);
				elec.SetHardwareID(id);
				dummyLayout.electrodes.Add(elec);
				id++;
			}

			return dummyLayout;
		}

		/// <summary>
		/// Get the e xisting auxiliary channels as linear layout.
		/// </summary>
		/// <param name="electrodes">Dict with electrodeID as key and (isValid, channel name) as value</param>
		/// <returns></returns>
		public static MeaLayout GetAuxiliaryChannelsLinearLayout(Dictionary<int, Tuple<bool, string>> electrodes)
		{
			MeaLayout linearLayout = new MeaLayout
			{
				meaLayoutHeader = MeaLayoutHeader.GetDummyHeader("Linear " + electrodes.Count, "AuxLinear", "Linear",
					"Linear " + electrodes.Count)
			};


			// Reduces the input to hardware ID → validity, which is all GetDummyInfo needs for the
			// routing.
			var validIDs = electrodes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Item1);
			linearLayout.MultiWellInfo = MultiWellInfo.GetDummyInfo(validIDs, LinearLayoutNamePrefix);
			// Uses one row with one column per input entry, including invalid entries, while
			// electrodes are packed into the leftmost columns.
			linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(electrodes.Count, 1);

			// `id` counts every dictionary entry and `channelId` counts only valid ones. Electrode
			// IDs and default labels therefore follow position in the input, while grid columns
			// are packed. Example: {10:(true,""), 11:(false,"x"), 12:(true,"")} gives ID 0 label
			// "1" column 0 hardware 10, then ID 2 label "3" column 1 hardware 12.
			int id = 0;
			int channelId = 0;
			// ReSharper disable once ForCanBeConvertedToForeach
			foreach (var kvp in electrodes)
			{
				var isValid = kvp.Value.Item1;
				var label = kvp.Value.Item2;

				if (isValid)
				{
					// An empty or null channel name falls back to the one-based position in the
					// dictionary's enumeration order.
					if (string.IsNullOrEmpty(label))
					{
						label = (id + 1).ToString();
					}
					var electrode = new MeaElectrode(id, 0, label, 0, channelId, MeaElectrode.EnElectrodeType.Recording, 0);
					// The hardware ID is the dictionary key, not the position, so lookups by
					// hardware ID return the caller's channel numbers.
					electrode.SetHardwareID(kvp.Key);
					linearLayout.electrodes.Add(electrode);
					channelId += 1;
				}
				id += 1;
			}

			return linearLayout;
		}


		/// <summary>
		/// Get the Linear hardware layout from hardware dictionary.
		/// </summary>
		/// <param name="hardwareIDs">List of channels that are valid and should be shown.</param>
		/// <param name="usageLabel">The label identifying the usage of the returned layout.</param>
		/// <param name="arrayType">The array type name for the returned layout.</param>
		/// <param name="maxNumRows">The maximum number of rows to switch to multiple columns.</param>
		/// <returns></returns>
		public static MeaLayout GetStandardValidLinearLayout(List<int> hardwareIDs, string usageLabel, string arrayType, int maxNumRows)
		{
			MeaLayout linearLayout = new MeaLayout();

			// Column count is ceil(count / maxNumRows) in integer arithmetic. For 10 IDs and
			// maxNumRows 4: 9/4+1 = 3 columns, and rows = min(10, 4) = 4. An empty list gives 1
			// column and 0 rows. maxNumRows must be positive, or the division throws.
			int numGridColumns = (hardwareIDs.Count - 1) / maxNumRows + 1;
			int numGridRows = Math.Min(hardwareIDs.Count, maxNumRows);

			// This overload of the dummy header also takes the validity flag, here always true.
			linearLayout.meaLayoutHeader =
				MeaLayoutHeader.GetDummyHeader(true, arrayType + hardwareIDs.Count, usageLabel, arrayType, arrayType + hardwareIDs.Count);

			linearLayout.MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(hardwareIDs, LinearLayoutNamePrefix);
			linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numGridColumns, numGridRows);

			for (int i = 0; i < hardwareIDs.Count; i++)
			{
				// Fills column by column. With maxNumRows 4, i=5 lands in column 1, row 1.
				int gridColumn = i / maxNumRows;
				int gridRow = i % maxNumRows;
				// Electrode ID is the list position and the label is the position plus one. The
				// caller's hardware ID is attached on the next line.
				MeaElectrode elec = new MeaElectrode(i, 0, (i + 1).ToString(), gridRow, gridColumn, MeaElectrode.EnElectrodeType.Recording, 0);
				elec.SetHardwareID(hardwareIDs[i]);
				linearLayout.electrodes.Add(elec);
			}
			return linearLayout;
		}


		public static MeaLayout GetStandardLinearLayout(Dictionary<int, string> channels, string arrayType, int maxNumRows)
		{
			MeaLayout linearLayout = new MeaLayout();
			// Same column-major geometry as GetStandardValidLinearLayout, counted over the
			// dictionary entries.
			int numGridColumns = (channels.Count - 1) / maxNumRows + 1;
			int numGridRows = Math.Min(channels.Count, maxNumRows);
			linearLayout.meaLayoutHeader =
				MeaLayoutHeader.GetDummyHeader(arrayType + channels.Count, "Linear", arrayType, arrayType + channels.Count);
			linearLayout.MultiWellInfo = MultiWellInfo.GetDummyInfo(channels.Keys.ToList(), LinearLayoutNamePrefix);
			linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numGridColumns, numGridRows);
			int index = 0;
			// Labels come from the dictionary values and hardware IDs from the keys, both taken in
			// the dictionary's enumeration order, which also sets the grid position.
			foreach (KeyValuePair<int, string> channel in channels)
			{
				int gridColumn = index / maxNumRows;
				int gridRow = index % maxNumRows;
				MeaElectrode elec = new MeaElectrode(index, 0, channel.Value, gridRow, gridColumn, MeaElectrode.EnElectrodeType.Recording, 0);
				elec.SetHardwareID(channel.Key);
				linearLayout.electrodes.Add(elec);
				index++;
			}
			return linearLayout;
		}

		/// <summary>
		/// Initializes a new instance of the MeaLayout class.
		/// </summary>
		public static MeaLayout CreateLayoutFromDefinition(Tuple<int, int> size, Dictionary<int, Tuple<int, int>> mapIdToDisplayCell, Dictionary<int, string> labels, string usageLabel, string arrayType, int arrayIndex)
		{
			MeaLayout linearLayout = new MeaLayout();
			// The name and ID embed the slot count, for example arrayType "X" with 8 cells gives
			// name "X_8-Slot" and ID "X8".
			linearLayout.meaLayoutHeader = MeaLayoutHeader.GetDummyHeader(arrayType + "_" + mapIdToDisplayCell.Count + "-Slot", usageLabel, arrayType, arrayType + mapIdToDisplayCell.Count);
			linearLayout.MultiWellInfo = MultiWellInfo.GetDummyInfo(mapIdToDisplayCell.Keys.ToList(), LinearLayoutNamePrefix);
			// `size` is (rows, columns), so Item2 goes in as the column count.
			linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(size.Item2, size.Item1);
			int index = 0;
			foreach (var idToGridPosTuple in mapIdToDisplayCell)
			{
				// Each cell tuple is (row, column). `labels` must contain every key of
				// mapIdToDisplayCell, or the indexer throws. Electrodes carry the given
				// arrayIndex, and IDs follow enumeration order.
				MeaElectrode elec = new MeaElectrode(index, arrayIndex, labels[idToGridPosTuple.Key], idToGridPosTuple.Value.Item1, idToGridPosTuple.Value.Item2, MeaElectrode.EnElectrodeType.Recording, 0);
				elec.SetHardwareID(idToGridPosTuple.Key);
				linearLayout.electrodes.Add(elec);
				index++;
			}
			return linearLayout;
		}

		public static MeaLayout CreateMultiLinearLayout(bool valid, MultiLinearLayoutInfo multiLinear, string name, string usageLabel, string arrayType, int maxNumRows, bool withMultiWell)
		{
			// These two lists are parallel and are indexed together below, so position k in one
			// must describe the same channel as position k in the other.
			List<int> hardwareIDs = multiLinear.GetAllHardwareIDs();
			List<string> channelNames = multiLinear.GetAllChannelNames();

			MeaLayout linearLayout = new MeaLayout();
			// Without wells, every channel goes into one array laid out column by column. With
			// wells, each multilinear entry becomes its own array.
			if (!withMultiWell)
			{
				linearLayout.IsW2100Multiwell = false;

				int numGridColumns = (hardwareIDs.Count - 1) / maxNumRows + 1;
				int numGridRows = Math.Min(hardwareIDs.Count, maxNumRows);

				linearLayout.meaLayoutHeader =
					MeaLayoutHeader.GetDummyHeader(valid, name + hardwareIDs.Count, usageLabel, arrayType, arrayType + hardwareIDs.Count);

				// The multilinear info is attached right after this and before the loop, because
				// the loop reads hardware ID offsets from it through MultiWellInfo.
				linearLayout.MultiWellInfo = MultiWellInfo.GetDummyInfo(hardwareIDs, LinearLayoutNamePrefix);
				linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numGridColumns, numGridRows);
				linearLayout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

				for (int i = 0; i < hardwareIDs.Count; i++)
				{
					int gridColumn = i / maxNumRows;
					int gridRow = i % maxNumRows;

					// The electrode type comes from the multilinear description of that hardware
					// ID rather than being fixed as Recording.
					var recordingType = multiLinear.GetElectrodeTypeFromHardwareID(hardwareIDs[i]);

					MeaElectrode elec = new MeaElectrode(i, 0, channelNames[i], gridRow, gridColumn, recordingType, 0);
					elec.HardwareIDOffset = linearLayout.MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDOffset(hardwareIDs[i]);
					elec.SetHardwareID(hardwareIDs[i]);
					linearLayout.electrodes.Add(elec);
				}

				// Writes the same rows and columns again onto the first array info, which is also
				// where SetArrayLayout put them.
				SetElectrodeArrayInfo(linearLayout, numGridRows, numGridColumns);

			}
			else
			{
				linearLayout.IsW2100Multiwell = true;
				linearLayout.MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, LinearLayoutNamePrefix);
				linearLayout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

				// `channelIndex` runs across all entries and indexes the flat lists from 329–330.
				// Those lists must therefore list channels entry by entry, in the same order as
				// the dictionary enumerates its entries.
				int channelIndex = 0;
				int arrayIndex = 0;
				// ReSharper disable once ForCanBeConvertedToForeach
				foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> pair in multiLinear.MultiLinear)
				{
					int numElectrodes = pair.Value.Count;
					int numGridColumns = (numElectrodes - 1) / maxNumRows + 1;
					int numGridRows = Math.Min(numElectrodes, maxNumRows);

					// The header depends only on the total channel count, so each pass writes an
					// identical header.
					linearLayout.meaLayoutHeader =
						MeaLayoutHeader.GetDummyHeader(valid, arrayType + hardwareIDs.Count, usageLabel, arrayType, arrayType + hardwareIDs.Count);

					linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].SetArrayLayout(numGridColumns, numGridRows);
					// An entry with no channels becomes a placeholder array with 1 column and 0
					// rows. Placeholders are skipped by the serial-number based counts further
					// down.
					linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].IsPlaceholder = (pair.Value.Count == 0);

					for (int i = 0; i < pair.Value.Count; i++)
					{
						int gridColumn = i / maxNumRows;
						int gridRow = i % maxNumRows;

						var recordingType = multiLinear.GetElectrodeTypeFromHardwareID(hardwareIDs[channelIndex]);

						// Electrode IDs restart at 0 in each array, while hardware IDs and names
						// come from the running flat index.
						MeaElectrode elec = new MeaElectrode(i, arrayIndex, channelNames[channelIndex], gridRow, gridColumn, recordingType, 0);
						elec.HardwareIDOffset = linearLayout.MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDOffset(hardwareIDs[channelIndex]);
						elec.SetHardwareID(hardwareIDs[channelIndex]);
						linearLayout.electrodes.Add(elec);
						channelIndex++;
					}
					arrayIndex++;
				}
			}

			return linearLayout;
		}

		public static MeaLayout GetStandardDummyLinearLayout(bool valid, int numChannels, int offset, int maxNumRows, string usageLabel)
		{
			MeaLayout linearLayout = new MeaLayout();
			// With offset 100 and 3 channels, CreateElectrodes makes IDs and hardware IDs 100–102,
			// labelled "1" to "3".
			int numGridColumns = (numChannels - 1) / maxNumRows + 1;
			int numGridRows = Math.Min(numChannels, maxNumRows);
			linearLayout.meaLayoutHeader =
				MeaLayoutHeader.GetDummyHeader(valid, "Linear " + numChannels, usageLabel, "Linear", "Linear " + numChannels);
			linearLayout.MultiWellInfo = MultiWellInfo.GetDummyInfo(numChannels, offset, LinearLayoutNamePrefix);
			linearLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numGridColumns, numGridRows);

			CreateElectrodes(numChannels, 0, offset, maxNumRows, linearLayout);
			SetElectrodeArrayInfo(linearLayout, numGridRows, numGridColumns);

			return linearLayout;
		}

		/// <summary>
		/// Updates only the first array info and does nothing when there is none, so it suits
		/// single-array layouts.
		/// </summary>
		private static void SetElectrodeArrayInfo(MeaLayout dummyLayout, int displayRows, int displayColumns)
		{
			ElectrodeArrayInfo electrodeArrayInfo = dummyLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.FirstOrDefault();
			if (electrodeArrayInfo != null)
			{
				electrodeArrayInfo.DisplayGridColumns = displayColumns;
				electrodeArrayInfo.DisplayGridRows = displayRows;
			}
		}

		/// <summary>
		/// Shifts both the electrode ID and the hardware ID by `offset`. Labels stay one-based
		/// positions. Placement is column-major with at most maxNumRows rows per column.
		/// </summary>
		private static void CreateElectrodes(int numChannels, int arrayIndex, int offset, int maxNumRows, MeaLayout dummyLayout)
		{
			for (int i = 0; i < numChannels; i++)
			{
				int gridColumn = i / maxNumRows;
				int gridRow = i % maxNumRows;
				MeaElectrode elec = new MeaElectrode(offset + i, arrayIndex, (i + 1).ToString(), gridRow, gridColumn, MeaElectrode.EnElectrodeType.Recording, 0);
				elec.SetHardwareID(offset + i);
				dummyLayout.electrodes.Add(elec);
			}
		}
		/// <summary>
		/// Gets the layout only for one array when multilayout contains multiple arrays.
		/// This function does not copy all IDs.
		/// The layout can then be used for creation of new heatmap, but no hardwareIDs are available.
		/// </summary>
		/// <param name="arrayIndex">The index of the array</param>
		/// <param name="layout">The current layout</param>
		/// <returns>New MeaLayout containing the requested array</returns>
		public static MeaLayout GetMeaLayoutForArray(int arrayIndex, MeaLayout layout)
		{
			MeaLayout meaLayoutForArray = new MeaLayout();
			// The flag is set only when the source has more than one array, so splitting a
			// single-array layout keeps MeaName as its display name.
			meaLayoutForArray.IsSingleWellFromMultiWell = layout.HasValidMultiWellInfo && layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 1;
			meaLayoutForArray.ArrayIndexOfSingleWellFromMultiWell = arrayIndex;
			meaLayoutForArray.meaLayoutHeader = layout.meaLayoutHeader.Copy();
			meaLayoutForArray.IsW2100Multiwell = layout.IsW2100Multiwell;
			// The electrodes are read through the source's routing before the new MultiWellInfo is
			// filled from it. The new layout gets new MeaElectrode instances, so adding or
			// removing electrodes does not touch the source list.
			var electrodesForArray = layout.GetElectrodesForArray(arrayIndex);
			meaLayoutForArray.MultiWellInfo = new MultiWellInfo();
			meaLayoutForArray.MultiWellInfo.GetMultiwellInfoForArray(arrayIndex, layout.MultiWellInfo);

			foreach (MeaElectrode electrode in electrodesForArray)
			{
				meaLayoutForArray.electrodes.Add(new MeaElectrode(electrode));
			}
			return meaLayoutForArray;
		}
		public static MeaLayout GetMultiWellMeaLayoutWithChangedArray(MeaLayout templateMultiwellLayout, 
			int arrayIndex, 
			IEnumerable<MeaElectrode> electrodesOfNewArray,
			MeaLayoutHeader newHeader = null)
		{
			// Returns null for an index at or past the array count, and before anything else is
			// built.
			if (arrayIndex >= templateMultiwellLayout.GetNumberOfArrays())
			{
				return null;
			}

			// Captured from the template before anything changes. It decides which template
			// electrodes belong to the array being replaced.
			List<int> hardwareIDsForArray = templateMultiwellLayout.GetHardwareIDsForArray(arrayIndex);

			MeaLayout newMeaLayout = new MeaLayout();
			newMeaLayout.IsW2100Multiwell = templateMultiwellLayout.IsW2100Multiwell;

			if (newHeader == null)
			{
				newMeaLayout.meaLayoutHeader = templateMultiwellLayout.meaLayoutHeader.Copy();
			}
			else
			{
				newMeaLayout.meaLayoutHeader = newHeader;
			}

			// Materializes the sequence once so that the Select and Max calls below do not
			// enumerate it several times.
			var electrodes = electrodesOfNewArray as IList<MeaElectrode> ?? electrodesOfNewArray.ToList();
			var newHardwareIDs = electrodes.Select(e => e.HardwareID).ToList();

			// Grid size is the largest column or row plus one. For example, columns 0–7 give 8.
			// The electrodes must not be empty, because Max on an empty sequence throws.
			int numCols = electrodes.Select(e => e.GridColumn).Max() + 1;
			int numRows = electrodes.Select(e => e.GridRow).Max() + 1;

			// Copies the template info with the chosen array's routing and geometry replaced by
			// the new hardware IDs and grid size.
			newMeaLayout.MultiWellInfo = templateMultiwellLayout.MultiWellInfo.CopyAndSwap(arrayIndex, newHardwareIDs, numCols, numRows);


			// Keeps every template electrode outside the replaced array. These are added by
			// reference, so the new layout and the template share those instances.
			foreach (MeaElectrode electrode in templateMultiwellLayout.electrodes)
			{
				if (!hardwareIDsForArray.Contains(electrode.HardwareID))
				{
					newMeaLayout.electrodes.Add(electrode);
				}
			}

			// The new array's electrodes go after the kept ones. Per-array order still comes from
			// the routing, not from this list.
			newMeaLayout.electrodes.AddRange(electrodes);

			return newMeaLayout;
		}

		public int GetHardwareIDWithoutOffset(int hardwareID)
		{
			// Without multilinear info no offsets apply, and the ID is returned unchanged.
			if (MultiWellInfo.MultiLinearLayoutInfo == null)
			{
				return hardwareID;
			}
			return MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDWithoutOffset(hardwareID);
		}

		/// <summary>
		/// Evaluate the given xml file.
		/// </summary>
		/// <param name="pathFileName">The full path file name to load.</param>
		/// <returns>A device result object with pass or fail in form of a bool value.</returns>
		public DeviceResult Load(string pathFileName)
		{
			DeviceResult deviceResult;
			// Reads the header first, so IsCustomLayout is known before the electrodes are
			// processed below.
			XDocument xmlDocument = XDocument.Load(pathFileName);
			string fullPath = Path.GetDirectoryName(pathFileName);
			this.meaLayoutHeader = new MeaLayoutHeader();
			this.meaLayoutHeader.ReadXml(xmlDocument);

			// A NullReferenceException while reading the well info becomes a fail result. That
			// return happens before IconFile and the electrodes are touched.
			try
			{
				this.MultiWellInfo = new MultiWellInfo();
				this.MultiWellInfo.ReadXml(xmlDocument, fullPath);
			}
			catch (NullReferenceException ex)
			{
				deviceResult = DeviceResult.CreateFailResult(ex.Message);
				return deviceResult;
			}

			// GetDirectoryName returns null for a root path. The check runs after
			// MultiWellInfo.ReadXml has already been given that null directory.
			if (fullPath == null)
			{
				deviceResult = DeviceResult.CreateFailResult("Path not found");
				return deviceResult;
			}
			// The icon sits beside the layout file with the same base name, for example
			// "/layouts/a.xml" gives "/layouts/a.png".
			this.IconFile = Path.Combine(fullPath, Path.GetFileNameWithoutExtension(pathFileName) + ".png");

			if (xmlDocument.Root != null)
			{
				try
				{
					// Element returns null when ElectrodeLayout is missing. The following instance
					// call then throws, and the catch below turns that into a fail result.
					var electrodes = xmlDocument.Root.Element("ElectrodeLayout").Elements("Electrodes").Elements("Electrode");
					this.electrodes = new List<MeaElectrode>();
					// With no array infos, the electrode list stays empty but the result is still
					// OK.
					if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
					{
						List<MeaElectrode> availableElectrodes = new List<MeaElectrode>();
						foreach (XElement el in electrodes) 
						{
							MeaElectrode electrode = new MeaElectrode();
							electrode.ReadXml(el);
							availableElectrodes.Add(electrode);
							// Custom layouts use the electrode ID as the hardware ID and put every
							// electrode in array 0.
							if (this.meaLayoutHeader.IsCustom)
							{
								electrode.SetHardwareID(electrode.ID);
								electrode.SetArrayIndex(0);
							}

						}

						if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count == 1)
						{
							int electrodeIdOffset = 0;
							//The 252 and 256 well legacy MEA130 layouts are in the special case mapping
							if (availableElectrodes.Count == 256 || availableElectrodes.Count == 252)
							{
								electrodeIdOffset = this.MultiWellInfo.MultiwellArrayInfo.ChannelRoutingOffset;
							}

							// Single-array files get a standard routing built from the file
							// electrodes, shifted by the routing offset only in the case noted
							// above.
							this.MultiWellInfo.ChannelRouting.CreateStandardRouting(availableElectrodes, electrodeIdOffset);
						}

						if (this.meaLayoutHeader.IsCustom && this.MultiWellInfo.NumberOfArrays == 1)
						{
							// For a custom single-array layout, this runs after the standard
							// routing call, so the electrode description is applied last.
							this.MultiWellInfo.ChannelRouting.CreateRoutingFromElectrodeDescription(availableElectrodes);
						}

						// Expands routing into the final list. For each array and each
						// (hardwareID, electrodeID) pair, every file electrode with that ID is
						// copied with the pair's hardware ID and the array's index. One file
						// electrode can therefore appear in several arrays, and an electrode with
						// no pair is dropped.
						foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
						{
							foreach (Tuple<int, int> hwIDtoElectrodeIDTuple in this.MultiWellInfo.ChannelRouting.GetIDsForArray(electrodeArrayInfo.ArrayIndex))
							{
								foreach (MeaElectrode el in availableElectrodes)
								{
									if (el.ID == hwIDtoElectrodeIDTuple.Item2)
									{
										MeaElectrode elec = new MeaElectrode(el);
										elec.SetHardwareID(hwIDtoElectrodeIDTuple.Item1);
										elec.SetArrayIndex(electrodeArrayInfo.ArrayIndex);
										// Arrays without a label prefix keep the electrode names
										// from the file unchanged.
										if (electrodeArrayInfo.ArrayLabelPrefix != null)
										{
											elec.SetNamePrefix(electrodeArrayInfo.ArrayLabelPrefix);
										}

										this.electrodes.Add(elec);
									}
								}
							}
						}
					}
					deviceResult = DeviceResult.CreateOkResult();
				}
				catch (NullReferenceException ex)
				{
					deviceResult = DeviceResult.CreateFailResult(ex.Message);
				}
			}
			else
			{
				deviceResult = DeviceResult.CreateFailResult("root element not found");
			}
			return deviceResult;
		}

		/// <summary>
		/// Quick loader to get the MultiwellInfo from a file.
		/// </summary>
		public bool LoadMultiWellInfo(string fileNamePath)
		{
			if (string.IsNullOrEmpty(fileNamePath))
			{
				return false;
			}

			XDocument xmlDocument = XDocument.Load(fileNamePath);
			string fullPath = Path.GetDirectoryName(fileNamePath);
			if (fullPath == null)
			{
				return false;
			}

			MeaLayoutHeader header = new MeaLayoutHeader();
			header.ReadXml(xmlDocument);

			this.MultiWellInfo = new MultiWellInfo();
			this.MultiWellInfo.ReadXml(xmlDocument, fullPath);

			return true;
		}

		/// <summary>
		/// Evaluate the given xml file for a custom layout.
		/// </summary>
		/// <param name="pathFileName">The full path file name to load.</param>
		/// <returns></returns>
		public (MeaLayoutCustom, ResultTuple) LoadCustomInfo(string pathFileName)
		{
			XDocument xDocument = XDocument.Load(pathFileName);
			string fullPath = Path.GetDirectoryName(pathFileName);
			// The header is replaced even when the file turns out not to be custom, so MeaID and
			// similar properties then reflect the new file.
			this.meaLayoutHeader = new MeaLayoutHeader();
			this.meaLayoutHeader.ReadXml(xDocument);

			if (this.meaLayoutHeader.IsCustom)
			{
				try
				{
					MeaLayoutCustom customInfo = new MeaLayoutCustom();
					ResultTuple customResult = customInfo.ReadXml(xDocument);
					// When the custom reader reports a non-OK result, control falls through to the
					// final return, which reports "Not a custom layout".
					if (customResult.IsOK())
					{
						// The icon name is taken as the custom info gives it, without combining it
						// with the file's directory as Load does.
						this.IconFile = customInfo.IconFileName;
						return (customInfo, ResultTuple.CreateOkTuple());
					}
				}
				catch (NullReferenceException ex)
				{
					ResultTuple customResult = ResultTuple.CreateFailTuple(ex.Message);
					return (null, customResult);
				}
			}
			return (null, ResultTuple.CreateFailTuple("Not a custom layout"));
		}

		public void GenerateDefaultMultiwellInfo()
		{
			// Marks every electrode hardware ID as valid. Duplicate hardware IDs collapse into one
			// entry through the indexer.
			Dictionary<int, bool> ids = new Dictionary<int, bool>();
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (MeaElectrode electrode in this.electrodes)
			{
				ids[electrode.HardwareID] = true;
			}
			this.MultiWellInfo = MultiWellInfo.GetDummyInfo(ids, "DummyMEA_");
		}

		public MeaLayoutHeader GetHeaderCopy()
		{
			return this.meaLayoutHeader.Copy();
		}

		public bool HasGroups()
		{
			// True as soon as any array declares at least one group. It is false when there are no
			// arrays.
			bool hasGroups = false;
			foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
			{
				if (electrodeArrayInfo.NumberOfGroups > 0)
				{
					hasGroups = true;
					break;
				}
			}
			return hasGroups;
		}

		public bool HasGroups(int arrayIndex)
		{
			return GetNumberOfGroupsForArray(arrayIndex) > 0;
		}

		public int GetNumberOfGroupsForArray(int arrayIndex)
		{
			// Same guard as DisplayGridColumns: 0 when there are no array infos, otherwise
			// arrayIndex must be in range.
			if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
			{
				return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].NumberOfGroups;
			}
			return 0;
		}

		public int GetNumberOfArrays()
		{
			return this.MultiWellInfo.NumberOfArrays;
		}

		public int GetNumberOfArrayGridRows()
		{
			return this.MultiWellInfo.ArrayGridRows;
		}

		public int GetNumberOfArrayGridColumns()
		{
			return this.MultiWellInfo.ArrayGridColumns;
		}

		public int GetMultiWellIndexFromArrayRowCol(int row, int col)
		{
			// Keeps scanning after a match, so if several infos share a cell, the last one's
			// ArrayIndex wins. Returns -1 when none match.
			int index = InvalidArrayIndex;
			foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
			{
				if (electrodeArrayInfo.ArrayGridRow == row && electrodeArrayInfo.ArrayGridColumn == col)
				{
					index = electrodeArrayInfo.ArrayIndex;
				}
			}
			return index;
		}

		public string GetArrayNameFromArrayRowCol(int row, int col)
		{
			string name = "N/A";
			// A genuine single-array layout reports its MEA name for any cell. A single well cut
			// from a multiwell uses the array name at the matching cell, and "N/A" when no cell
			// matches.
			if (this.MultiWellInfo.NumberOfArrays == 1 && !IsSingleWellFromMultiWell)
			{
				name = this.MeaName;
			}
			else
			{
				foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
				{
					if (electrodeArrayInfo.ArrayGridRow == row && electrodeArrayInfo.ArrayGridColumn == col)
					{
						name = electrodeArrayInfo.ArrayName;
						break;
					}
				}
			}
			return name;
		}

		public string GetArrayNameFromArrayIndex(int index)
		{
			// With one array, MeaName is returned whatever the index is. Otherwise out-of-range
			// indices give "N/A" instead of throwing.
			if (this.MultiWellInfo.NumberOfArrays == 1)
			{
				return MeaName;
			}
			if (index < 0 || index >= this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count)
			{
				return "N/A";
			}
			return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[index].ArrayName;
		}

		public string GetMultiwellArrayNameFromArrayIndex(int index)
		{
			// Unlike GetArrayNameFromArrayIndex, this has no single-array shortcut and no range
			// check.
			return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[index].ArrayName;
		}

		public int GetElectrodeIDFromRowCol(int r, int c, int arrayIndex)
		{
			// Returns the first electrode at that cell in routing order. Every call rebuilds the
			// per-array list, so repeated calls cost a full routing × electrodes scan each time.
			foreach (MeaElectrode electrode in Electrodes(arrayIndex))
			{
				if (electrode.GridRow == r && electrode.GridColumn == c)
				{
					return electrode.ID;
				}
			}
			return InvalidElectrodeID;
		}

		public int GetGroupFromRowCol(int r, int c, int arrayIndex)
		{
			// Returns the group of the first electrode at the cell, or -1 when the cell is empty.
			foreach (MeaElectrode electrode in Electrodes(arrayIndex))
			{
				if (electrode.GridRow == r && electrode.GridColumn == c)
				{
					return electrode.Group;
				}
			}
			return InvalidGroupID;
		}

		public string GetNameFromElectrodeId(int electrodeID, int arrayIndex)
		{
			// Electrode IDs are unique only within an array, so the array index is needed to find
			// the right one.
			foreach (MeaElectrode electrode in Electrodes(arrayIndex))
			{
				if (electrode.ID == electrodeID)
				{
					return electrode.Name;
				}
			}
			return "N/A";
		}

		public MeaElectrode GetElectrodeFromId(int electrodeID, int arrayIndex)
		{
			foreach (MeaElectrode electrode in Electrodes(arrayIndex))
			{
				if (electrode.ID == electrodeID)
				{
					return electrode;
				}
			}
			return null;
		}

		public MeaElectrode GetElectrodeFromHardwareID(int hardwareID)
		{
			// Searches all arrays and returns the first electrode in list order, or null.
			foreach (MeaElectrode electrode in this.electrodes)
			{
				if (electrode.HardwareID == hardwareID)
				{
					return electrode;
				}
			}
			return null;
		}

		public int GetArrayFromHardwareID(int hardwareID)
		{
			// With several arrays, the answer comes from the routing table. With one array it is 0
			// whenever any electrode carries that hardware ID.
			if (GetNumberOfArrays() > 1)
			{
				if (this.MultiWellInfo.ChannelRouting.ChannelRouting.ContainsKey(hardwareID))
				{
					return this.MultiWellInfo.ChannelRouting.ChannelRouting[hardwareID].ArrayID;
				}
				return InvalidArrayIndex;
			}

			foreach (MeaElectrode electrode in this.electrodes)
			{
				if (electrode.HardwareID == hardwareID)
				{
					return 0;
				}
			}
			return InvalidArrayIndex;
		}

		public MeaElectrode GetElectrodeFromRowCol(int row, int col, int arrayIndex)
		{
			foreach (MeaElectrode electrode in Electrodes(arrayIndex))
			{
				if (electrode.GridRow == row && electrode.GridColumn == col)
				{
					return electrode;
				}
			}
			return null;
		}

		public MeaElectrode GetElectrodeFromRowColForArray(int row, int col, int arrayIndex)
		{
			// Gives the same result as GetElectrodeFromRowCol, because Electrodes(arrayIndex) also
			// delegates to GetElectrodesForArray.
			foreach (MeaElectrode electrode in GetElectrodesForArray(arrayIndex))
			{
				if (electrode.GridRow == row && electrode.GridColumn == col)
				{
					return electrode;
				}
			}
			return null;
		}

		public int GetNumberOfRecordingElectrodes()
		{
			// Recording, RecordingStimulation and RecordingReference count as recording, and all
			// other types are left out.
			return this.electrodes.Count(meaElectrode => meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.Recording ||
															  meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation ||
															  meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingReference);
		}

		/// <summary>
		/// Returns the number of ALL electrodes, not only recording ones.
		/// </summary>
		/// <returns></returns>
		public int GetNumberOfAllElectrodes()
		{
			return this.electrodes.Count;
		}

		/// <summary>
		/// Returns the number of ALL available electrodes, WE DON'T CARE IF THE RECORDING TYPE IS CORRECT
		/// </summary>
		/// <returns></returns>
		public int GetNumberOfAllAvailableElectrodes(bool isMe2100MultiInstance)
		{
			// Collects the names of arrays that are not placeholders, and these are used as serial
			// numbers.
			List<string> serialNumbers = new List<string>();
			foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
			{
				if (!electrodeArrayInfo.IsPlaceholder)
				{
					serialNumbers.Add(electrodeArrayInfo.ArrayName);
				}
			}

			int numElectrodes = 0;
			// When the flag is set, only array 0's routed hardware IDs are counted. Otherwise the
			// count is summed over each non-placeholder serial.
			if (isMe2100MultiInstance)
			{
				numElectrodes = GetHardwareIDsForArray(0).Count;
			}
			else
			{
				foreach (string currentSerial in serialNumbers)
				{
					numElectrodes += GetW2100MultiwellHardwareIDsForSerialNumber(currentSerial).Count;
				}
			}
			return numElectrodes;
		}

		public bool HasMultiLinearLayoutInfo()
		{
			return GetMultiLinearLayoutInfo() != null;
		}

		/// <summary>
		/// Returns the hardwareIDs of the connected serial numbers only (if available)
		/// </summary>
		/// <returns></returns>
		public List<int> GetAvailableElectrodeHardwareIDs()
		{
			List<string> serialNumbers = new List<string>();
			foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
			{
				if (!electrodeArrayInfo.IsPlaceholder)
				{
					serialNumbers.Add(electrodeArrayInfo.ArrayName);
				}
			}

			List<int> hardwareIDs = new List<int>();
			// Without multilinear info, placeholders are not filtered and every routed hardware ID
			// is returned. With it, only the channels of non-placeholder serials are returned.
			if (this.MultiWellInfo.MultiLinearLayoutInfo == null)
			{
				hardwareIDs = GetElectrodeHardwareIDs();
			}
			else
			{
				foreach (string currentSerial in serialNumbers)
				{
					hardwareIDs.AddRange(this.MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDsForSerialNumber(currentSerial));
				}
			}
			return hardwareIDs;
		}

		public List<int> GetRecordingElectrodeIDs()
		{
			return this.electrodes.Where(meaElectrode => meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.Recording ||
															   meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation ||
															   meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingReference).Select(meaElectrode => meaElectrode.ID).ToList();
		}

		public List<MeaElectrode> GetRecordingElectrodes()
		{
			return this.electrodes.Where(meaElectrode => meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.Recording ||
															   meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation ||
															   meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingReference).ToList();
		}

		public DisplayElectrodeArrayLayout GetDisplayElectrodeArrayLayout(int arrayIndex)
		{
			// Entries are keyed by hardware ID, so two electrodes with the same hardware ID in one
			// array collide in AddElectrode.
			DisplayElectrodeArrayLayout elArrayLayout = new DisplayElectrodeArrayLayout();
			//The electrode ID's relate to the SelectionID's used in BranelorRack and BranelorCmos. The ids of the electrodes are kept to 
			//retain a reference to the point of the selected electrode.
			foreach (MeaElectrode electrode in GetElectrodesForArray(arrayIndex))
			{
				electrode.SetHardwareID(electrode.HardwareID);
				elArrayLayout.AddElectrode(electrode.HardwareID, electrode);
			}

			// Rows and columns are copied only for an index inside the array-info list. Otherwise
			// the display layout keeps whatever defaults it was created with.
			if (this.MultiWellInfo != null &&
				this.MultiWellInfo.MultiwellArrayInfo != null &&
				this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos != null &&
				arrayIndex < this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count)
			{
				elArrayLayout.DisplayLayoutRows = this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].DisplayGridRows;
				elArrayLayout.DisplayLayoutColumns = this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].DisplayGridColumns;
			}
			return elArrayLayout;
		}

		public string GetSerialNumberForHWID(int hwid)
		{
			// Without multilinear info the whole layout has one serial number, the header's, for
			// any hardware ID.
			if (this.MultiWellInfo.MultiLinearLayoutInfo == null)
			{
				return this.meaLayoutHeader.SerialNumber;
			}
			return this.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumberForHwID(hwid);
		}

		public List<int> GetElectrodeHardwareIDs()
		{
			List<int> allIDs = new List<int>();
			// With multilinear info, IDs are listed in channel order per serial entry. Otherwise
			// they come from the routing, array by array.
			if (this.MultiWellInfo.MultiLinearLayoutInfo != null)
			{
				foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> entry in this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear)
				{
					foreach (MultiLinearLayoutInfo.MultiLinearChannel channel in entry.Value)
					{
						allIDs.Add(channel.HwID);
					}
				}
			}
			else
			{
				for (int i = 0; i < this.MultiWellInfo.NumberOfArrays; i++)
				{
					foreach (Tuple<int, int> idPair in this.MultiWellInfo.ChannelRouting.GetIDsForArray(i))
					{
						allIDs.Add(idPair.Item1);
					}
				}
			}
			return allIDs;
		}

		public int GetHardwareID(int arrayIndex, int electrodeID)
		{
			// List.Find returns null for a tuple when nothing matches, so electrodeID must be
			// routed in that array or reading Item1 throws.
			var list = this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex).Find(tuple => (tuple.Item2 == electrodeID));
			return list.Item1;
		}

		public List<int> GetHardwareIDsForArray(int arrayIndex)
		{
			// Preserves routing order. An array with no routing pairs gives an empty list.
			return this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex).Select(tuple => tuple.Item1).ToList();
		}

		public int GetElectrodeIDForArray(int arrayIndex, int hardwareID)
		{
			// Returns the first routed electrode ID for that hardware ID, or -1.
			foreach (Tuple<int, int> idPair in this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex))
			{
				if (hardwareID == idPair.Item1)
				{
					return idPair.Item2;
				}
			}
			return InvalidElectrodeID;
		}

		private List<MeaElectrode> GetElectrodesForArray(int arrayIndex)
		{
			List<MeaElectrode> electrodes = new List<MeaElectrode>();
			// Results follow routing order, not list order. Every electrode carrying a routed
			// hardware ID is added, so a hardware ID shared by several electrodes, or routed
			// twice, yields repeated or extra entries.
			foreach (Tuple<int, int> idPair in this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex))
			{
				// ReSharper disable once LoopCanBeConvertedToQuery
				foreach (MeaElectrode electrode in this.electrodes)
				{
					if (electrode.HardwareID == idPair.Item1)
					{
						electrodes.Add(electrode);
					}
				}
			}
			return electrodes;
		}

		/// <summary>
		/// Gives `electrode` the hardware ID that the target array routes to whichever of its
		/// electrodes sits at the same grid cell. If several pairs match, the last one wins. With
		/// no match the electrode is left unchanged, and its array index is never touched here.
		/// </summary>
		public void ChangeArrayForElectrode(MeaElectrode electrode, int arrayIndex)
		{
			List<MeaElectrode> arrayElectrodes = GetElectrodesForArray(arrayIndex);
			List<Tuple<int, int>> ids = this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex);
			foreach (MeaElectrode arrayElectrode in arrayElectrodes)
			{
				if (arrayElectrode.GridRow == electrode.GridRow && arrayElectrode.GridColumn == electrode.GridColumn)
				{
					foreach (Tuple<int, int> idPair in ids)
					{
						if (idPair.Item2 == arrayElectrode.ID)
						{
							electrode.SetHardwareID(idPair.Item1);
						}
					}
				}
			}
		}

		public List<string> GetSerialNumbers()
		{
			// With multilinear info its serial list is used. Otherwise array names stand in, so a
			// single-array layout reports MeaName.
			MultiLinearLayoutInfo multiLinearInfo = GetMultiLinearLayoutInfo();
			if (multiLinearInfo != null)
			{
				return multiLinearInfo.GetSerialNumbers();
			}
			List<string> serialNumbers = new List<string>();
			int numArrays = this.GetNumberOfArrays();
			for (int i = 0; i < numArrays; i++)
			{
				serialNumbers.Add(this.GetArrayNameFromArrayIndex(i));
			}
			return serialNumbers;
		}

		public List<int> GetW2100MultiwellHardwareIDsForSerialNumber(string serialNumber)
		{
			MultiLinearLayoutInfo multiLinearInfo = GetMultiLinearLayoutInfo();
			if (multiLinearInfo != null)
			{
				return multiLinearInfo.GetHardwareIDsForSerialNumber(serialNumber);
			}

			// Returns the routed hardware IDs of the first array whose name equals the serial, or
			// null when none matches.
			int multiWellArrayIndex = InvalidArrayIndex;
			int numArrays = this.GetNumberOfArrays();
			for (int i = 0; i < numArrays; i++)
			{
				if (this.GetMultiwellArrayNameFromArrayIndex(i) == serialNumber)
				{
					multiWellArrayIndex = i;
					break;
				}
			}
			if (multiWellArrayIndex != InvalidArrayIndex)
			{
				return this.GetHardwareIDsForArray(multiWellArrayIndex);
			}
			return null;
		}

		public int GetSelectedHeadstageIndexForAssertCheck()
		{
			int headstageIndex = 0;

			// Without multilinear info the index is 0.
			if (this.MultiWellInfo.MultiLinearLayoutInfo != null)
			{
				IEnumerable<KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>> validHeadstages = this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Where(i => Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(i.Key));
				KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>[] keyValuePairs = validHeadstages as KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>[] ?? validHeadstages.ToArray();
				if (keyValuePairs.Any())
				{
					// The index is the smallest hardware ID of the first entry whose key passes
					// the serial check, divided by 64 in integer division. For example, a minimum
					// HwID of 130 gives 2. When no key passes, the index is 0.
					int firstHardwareId = keyValuePairs.First().Value.Min(i => i.HwID);
					headstageIndex = firstHardwareId / 64;
				}
				else
				{
					headstageIndex = 0;
				}
			}

			return headstageIndex;
		}

		public int GetSelectedHeadstageIndexForAssertCheck2()
		{
			// Returns -1 when no key passes the serial check, and 0 when the matching entry has no
			// channels. Otherwise it returns the index derived from that entry's first listed
			// channel, not its smallest one. MultiLinearLayoutInfo must be non-null.
			int selectedHeadstage = -1;
			string validHeadstage = this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.FirstOrDefault(
				serialNumber => Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber));
			if (!string.IsNullOrEmpty(validHeadstage))
			{
				List<MultiLinearLayoutInfo.MultiLinearChannel> channels = this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear[validHeadstage];
				if (channels.Any())
				{
					MultiLinearLayoutInfo.MultiLinearChannel firstChannel = channels.First();
					selectedHeadstage = this.MultiWellInfo.MultiLinearLayoutInfo.GetIndexFromHardewareIDWithOffset(firstChannel.HwID);
				}
				else
				{
					selectedHeadstage = 0;
				}
			}

			return selectedHeadstage;

		}

		public int GetMultiLinearIndexFromSerialNumber(string serial)
		{
			// Requires multilinear info and dereferences it directly.
			return GetMultiLinearLayoutInfo().GetIndexFromSerialNumber(serial);
		}

		public MultiLinearLayoutInfo GetMultiLinearLayoutInfo()
		{
			return this.MultiWellInfo.MultiLinearLayoutInfo;
		}

		public int GetArrayID(int hwid)
		{
			int arrayID;
			MultiLinearLayoutInfo multiLinearLayoutInfo = GetMultiLinearLayoutInfo();

			// Multilinear layouts derive the array from the offset hardware ID. Others use routing
			// or electrode membership through GetArrayFromHardwareID.
			if (multiLinearLayoutInfo != null)
			{
				arrayID = multiLinearLayoutInfo.GetIndexFromHardewareIDWithOffset(hwid);
			}
			else
			{
				arrayID = (GetArrayFromHardwareID(hwid));
			}

			return arrayID;
		}

		public int GetElectrodeGroupID(int hwid)
		{
			// An electrode with this hardware ID must exist, because a null result is
			// dereferenced.
			return GetElectrodeFromHardwareID(hwid).Group;
		}

		private void SetArrayIndexOnElectrodes()
		{
			foreach (MeaElectrode electrode in this.electrodes)
			{
				// Falls back to -1 when MultiWellInfo or its routing is null. Every electrode's
				// hardware ID must have a routing entry for the indexer to find.
				int arrayIndex = this.MultiWellInfo?.ChannelRouting?.ChannelRouting[electrode.HardwareID]?.ArrayID ?? -1;
				electrode.SetArrayIndex(arrayIndex);
			}
		}

		public String GetXmlString()
		{
			// Refreshes each electrode's array index from the routing first, so the serialized
			// electrodes carry their current arrays.
			this.SetArrayIndexOnElectrodes();
			return YaxSerialization.ToXmlString(this);
		}

		public static ResultTuple FromXmlString(String xmlString, out MeaLayout meaLayout)
		{
			ResultTuple result = YaxSerialization.FromXmlString(xmlString, out meaLayout);

			// Rebuilds the routing from the deserialized electrodes, because every per-array query
			// reads through the routing. If deserialization gives no layout, the result is
			// returned as is.
			if (meaLayout != null)
				meaLayout.MultiWellInfo.RecreateChannelRoutingFromElectrodes(meaLayout.electrodes);

			return result;
		}

		internal static MeaLayout GetCombinedLayout(List<MeaLayout> layouts, bool electrodeTypeFromMultiLinear, MultiLinearLayoutInfo multiLinear, string name, string arrayType)
		{
			// Merges per-array source layouts into one layout with one array per multilinear
			// entry. `layouts` is read by position, so it must have at least as many elements as
			// there are entries. A null element leaves that array without electrodes.
			MeaLayout combinedMeaLayout = new MeaLayout();
			combinedMeaLayout.MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, "Comb");
			combinedMeaLayout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;
			// Despite the name, this is the flat list of hardware IDs for all channels, in entry
			// order. serialIndex walks it in step with the channels.
			List<int> serials = multiLinear.GetAllHardwareIDs();

			// Starts with each entry's original channel list. Entries whose layout is null are
			// later written back unchanged.
			Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> modifiedMultiLinear = new Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>();

			int serialIndex = 0;
			int arrayIndex = 0;
			foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multiLinearLayoutInfo in multiLinear.MultiLinear)
			{
				modifiedMultiLinear.Add(multiLinearLayoutInfo.Key, multiLinearLayoutInfo.Value);

				combinedMeaLayout.meaLayoutHeader = MeaLayoutHeader.GetDummyHeader(name + serials.Count, "Combined", arrayType, arrayType + serials.Count);
				// An entry with no channels is marked as a placeholder, whether or not a layout
				// exists for it.
				combinedMeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].IsPlaceholder = (multiLinearLayoutInfo.Value.Count == 0);
				MeaLayout layout = layouts[arrayIndex];
				if (layout != null)
				{
					if (arrayIndex == 0)
					{
						// The routing name is set once, on the first array, and only if that array
						// has a layout.
						combinedMeaLayout.MultiWellInfo.ChannelRoutingName = "CombRouting";
					}
					// Geometry and group count are taken from array 0 of the source layout, which
					// is treated as single-array.
					int numGridColumns = layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].DisplayGridColumns;
					int numGridRows = layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].DisplayGridRows;
					combinedMeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].SetArrayLayout(numGridColumns, numGridRows);
					combinedMeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].NumberOfGroups = layout.GetNumberOfGroupsForArray(0);
					List<int> invalidIndices = new List<int>();
					for (int i = 0; i < multiLinearLayoutInfo.Value.Count; i++)
					{
						// The source electrode is found at the combined hardware ID minus the
						// channel's offset. For example, ID 70 with offset 64 looks up 6 in the
						// source.
						MeaElectrode electrode = layout.GetElectrodeFromHardwareID(serials[serialIndex] - multiLinearLayoutInfo.Value[i].Offset);

						if (electrode != null)
						{
							MeaElectrode elec;
							// When set, the type comes from the multilinear info. Otherwise the
							// source type is kept and also written into the multilinear info, so
							// the two stay consistent.
							if (electrodeTypeFromMultiLinear)
							{
								var recordingType = combinedMeaLayout.MultiWellInfo.MultiLinearLayoutInfo.GetElectrodeTypeFromHardwareID(serials[serialIndex]);
								elec = new MeaElectrode(electrode.ID, arrayIndex, electrode.Name, electrode.GridRow, electrode.GridColumn, recordingType, electrode.Group);
							}
							else
							{
								elec = new MeaElectrode(electrode.ID, arrayIndex, electrode.Name, electrode.GridRow, electrode.GridColumn, electrode.ElectrodeType, electrode.Group);
								combinedMeaLayout.MultiWellInfo.MultiLinearLayoutInfo.UpdateElectrodeType(serials[serialIndex], electrode.ElectrodeType);
							}
							elec.HardwareIDOffset = multiLinearLayoutInfo.Value[i].Offset;
							elec.SetHardwareID(serials[serialIndex]);
							combinedMeaLayout.electrodes.Add(elec);
						}
						else
						{
							// Channels with no source electrode are recorded so they can be
							// dropped from the entry's channel list below.
							invalidIndices.Add(i);
						}
						serialIndex++;
					}

					List<MultiLinearLayoutInfo.MultiLinearChannel> checkedChannels = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
					for (int i = 0; i < multiLinearLayoutInfo.Value.Count; i++)
					{
						if (!invalidIndices.Contains(i))
						{
							checkedChannels.Add(multiLinearLayoutInfo.Value[i]);
						}
					}

					modifiedMultiLinear[multiLinearLayoutInfo.Key] = checkedChannels;
				}
				else
				{
					// Still advances past the skipped entry's channels, so later entries stay
					// aligned with the flat ID list.
					serialIndex += multiLinearLayoutInfo.Value.Count;
				}
				arrayIndex++;
			}

			// Routing is rebuilt from the merged electrodes so that per-array lookups find them.
			combinedMeaLayout.MultiWellInfo.RecreateChannelRoutingFromElectrodes(combinedMeaLayout.electrodes);

			// The pruned channel lists are written into the caller's multiLinear object once
			// enumeration has finished, so the argument is modified in place.
			foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> keyValuePair in modifiedMultiLinear)
			{
				multiLinear.MultiLinear[keyValuePair.Key] = keyValuePair.Value;
			}

			return combinedMeaLayout;
		}

		/// <summary>
		/// Modifies the given layout and returns the same instance. Each hardware ID is moved from
		/// its connector-relative value to the absolute value. For example, connectorIndex 2,
		/// fixedOffset 32 and ID 70 look up electrode 6 and set it to 70.
		/// </summary>
		public static MeaLayout GetLayoutWithOffset(MeaLayout meaLayout, MultiLinearLayoutInfo multiLinear, int connectorIndex, int fixedOffset)
		{
			meaLayout.MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, "MEA");
			meaLayout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

			List<int> serials = multiLinear.GetAllHardwareIDs();
			for (int serialIndex = 0; serialIndex < serials.Count; serialIndex++)
			{
				// An electrode must exist at every shifted ID, because the result is dereferenced
				// without a check.
				MeaElectrode electrode = meaLayout.GetElectrodeFromHardwareID(serials[serialIndex] - connectorIndex * fixedOffset);
				// The offset is cleared because the stored hardware ID becomes the absolute value.
				electrode.HardwareIDOffset = 0;
				electrode.SetHardwareID(serials[serialIndex]);
			}
			return meaLayout;
		}
		#endregion Methods
	}
	#endregion
}
