/*
 * Carries one marker: ID, time stamp, source, type and label. The constructor sets them once; only
 * Type stays writable afterwards.
 */
using System;

namespace Branelor.DataStream
{
	public class DataMarker
	{
		public DataMarker(int id, long timeStamp, EnMarkerSource source, EnMarkerType type, string label)
		{
			MarkerID = id;
			TimeStamp = timeStamp;
			Source = source;
			Type = type;
			Label = label;
		}
		
		public int MarkerID { get; private set; }
		public long TimeStamp { get; private set; }
		public EnMarkerSource Source { get; private set; }
		public EnMarkerType Type { get; set; }
		public string Label { get; private set; }
	}
}
