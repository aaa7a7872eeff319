/*
 * GetGroupings takes channel entries, each an index with a signed flag, and returns a new
 * GroupingInfo list; each GroupingInfo holds an offset and a length.
 */
using System.Collections.Generic;

namespace JaldeVia
{
	public static class HardwareIDGrouping
	{
		public static List<GroupingInfo> GetGroupings(List<(int hardwareChIndex, bool signed)> hardwareIDs)
		{
			var result = new List<GroupingInfo>();

			return result;
		}
	}

	public class GroupingInfo
	{
		public int Offset { get; set; }

		public int Length { get; set; }
	}
}
