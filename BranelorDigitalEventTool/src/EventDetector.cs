/*
 * Detects events on one digital channel of a raw data stream. It stores event definitions keyed by
 * EventID, and every change to them rebuilds lookup tables under a lock. DoWork scans each sample
 * of the channel and raises EvtDetect. In OR mode, each marked bit that changes in its marked
 * direction raises an event, and the last sample of the previous packet is kept so an edge across
 * a packet boundary is found. In AND mode, an event is raised once when every marked bit has its
 * level, and again only after the pattern breaks.
 */
using Branelor.DataStream;
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;

namespace Branelor.DigitalEventTool
{
	public class EventDetector : Instrument<uint>
	{
		public EventDetector(int id, string name, bool asynchron) : base(id, name, asynchron)
		{
			// The owner must set the channel ID before DoWork: packets are searched for this key
			// and skipped if it is missing.
			DigitalChannelID = -1;
			Tick = -1;
		}

		public int DigitalChannelID
		{
			get;
			set;
		}

		public long Tick
		{
			get;
			set;
		}

		/// <summary>
		/// set init values
		/// </summary>
		public override void Initialize()
		{
			// Clears the carry-over, so the first sample after this cannot form an edge with older
			// data.
			lastValue = 0;
			lastValueFromPreviousPacket = false;
		}

		#region Event definitions
		internal void SetEventDefinition(EventDefinition eventDefinition)
		{
			// A definition with the same EventID replaces the earlier one.
			if (eventDefinitions.ContainsKey(eventDefinition.EventID))
				eventDefinitions[eventDefinition.EventID] = eventDefinition;
			else
				eventDefinitions.Add(eventDefinition.EventID, eventDefinition);

			// DoWork reads only the tables built here, so each change to eventDefinitions must be
			// followed by Reset.
			Reset();
		}

		/// <summary>
		/// returns true if an event definition exists
		/// </summary>
		public bool HasDefinitions() { return eventDefinitions.Count > 0; }

		internal void RemoveEventDefinition(EventDefinition eventDefinition)
		{
			if (eventDefinitions.ContainsKey(eventDefinition.EventID))
				eventDefinitions.Remove(eventDefinition.EventID);

			Reset();
		}
		internal void RemoveEventDefinitions()
		{
			eventDefinitions.Clear();
			Reset();
		}
		
		/// <summary>
		/// Reset and DoWork both hold this lock, so a scan never sees half-rebuilt tables.
		/// </summary>
		private readonly object resetLock = new object();
		private List<int> eventIDs = new List<int>();
		private readonly Dictionary<int, EventDefinition> eventDefinitions = new Dictionary<int, EventDefinition>();
		
		private Dictionary<int, enCombineMode> combineModes = new Dictionary<int, enCombineMode>();
		/// <summary>
		/// For each EventID, the bit positions marked RisingEdge; lowBits holds those marked
		/// FallingEdge.
		/// </summary>
		private Dictionary<int, List<int>> highBits = new Dictionary<int, List<int>>();
		private Dictionary<int, List<int>> lowBits = new Dictionary<int, List<int>>();
		/// <summary>
		/// True while an AND pattern may fire. Every rebuild re-arms it, so a pattern already
		/// present fires again.
		/// </summary>
		private Dictionary<int, bool> notifyPatternOn = new Dictionary<int, bool>();
		private void Reset()
		{
			lock (resetLock)
			{
				eventIDs.Clear();
				combineModes.Clear();
				highBits.Clear();
				lowBits.Clear();
				notifyPatternOn.Clear();
				foreach (var key in eventDefinitions.Keys)
				{
					eventIDs.Add(key);
					combineModes.Add(key, eventDefinitions[key].CombineMode);
					notifyPatternOn.Add(key, true);
					var high = new List<int>();
					var low = new List<int>();
					// Ignore goes into neither list. Example: [Ignore, RisingEdge, FallingEdge]
					// gives high {1} and low {2}.
					for (int i = 0; i < eventDefinitions[key].BitStates.Count; i++)
					{
						if (eventDefinitions[key].BitStates[i] == enBitState.RisingEdge)
							high.Add(i);
						else if (eventDefinitions[key].BitStates[i] == enBitState.FallingEdge)
							low.Add(i);
					}
					highBits.Add(key, high);
					lowBits.Add(key, low);
				}
			}
		}
		#endregion

		#region Detection
		public override void DoWork(Dictionary<int, RawDataPacket<uint>> packet)
		{
			foreach (var rawDataStreamKey in packet.Keys)
			{
				if (packet[rawDataStreamKey].Data.ContainsKey(DigitalChannelID))
				{
					uint[] value = packet[rawDataStreamKey].Data[DigitalChannelID].Data;
					// Sample k is stamped From + k·Tick. Example: From 1000 and Tick 10 give 1000,
					// 1010, 1020.
					long timeStamp = packet[rawDataStreamKey].From;
					lock (resetLock)
					{
						for (int i = 0; i < value.Length; i++)
						{
							foreach (var eventID in eventIDs)
							{
								if (combineModes[eventID] == enCombineMode.OR)
								{
									// The first sample is compared only if a value was kept from
									// an earlier packet.
									if (i == 0)
									{
										if (lastValueFromPreviousPacket)
											CompareEdge(eventID, timeStamp, lastValue, value[i]);
									}
									else
									{
										CompareEdge(eventID, timeStamp, value[i-1], value[i]);
									}
								}
								else if (combineModes[eventID] == enCombineMode.AND)
								{
									CompareLevel(eventID, timeStamp, value[i]);
								}
							}
							timeStamp += Tick;
						}
						// An empty sample array keeps the earlier carry-over.
						if (value.Length > 0)
						{
							lastValue = value[value.Length - 1];
							lastValueFromPreviousPacket = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Notify only on edges
		/// </summary>
		private void CompareEdge(int eventID, long timeStamp, uint prevValue, uint value)
		{
			foreach (int bit in highBits[eventID])
			{
				// Bit 3 gives mask 8. Each bit that changes fires on its own, so two rising bits
				// in one sample give two events with the same timestamp.
				int bitMask = 0x01 << bit;
				if ((value & bitMask) > (prevValue & bitMask))
					EvtDetect?.Invoke(new DetectEventArgs(eventID, timeStamp, 0, value));
			}
			foreach (int bit in lowBits[eventID])
			{
				int bitMask = 0x01 << bit;
				if ((value & bitMask) < (prevValue & bitMask))
					EvtDetect?.Invoke(new DetectEventArgs(eventID, timeStamp, 0, value));
			}
		}

		/// <summary>
		/// Notify if pattern appears
		/// </summary>
		private void CompareLevel(int eventID, long timeStamp, uint value)
		{
			// The pattern matches only when every marked bit matches. Example: high {0} and low
			// {1} with value 0b01 gives 2 of 2. With no marked bits, 0 equals 0, so every sample
			// matches.
			int matchingBits = 0;
			foreach (int bit in highBits[eventID])
			{
				int bitMask = 0x01 << bit;
				if ((value & bitMask) > 0)
					matchingBits++;
			}
			foreach (int bit in lowBits[eventID])
			{
				int bitMask = 0x01 << bit;
				if ((value & bitMask) == 0)
					matchingBits++;
			}
			if (matchingBits == highBits[eventID].Count + lowBits[eventID].Count)
			{
				// Fires only on the change into a match. Any sample that does not match re-arms
				// the event.
				if (notifyPatternOn[eventID])
				{
					EvtDetect?.Invoke(new DetectEventArgs(eventID, timeStamp, 0, value));
					notifyPatternOn[eventID] = false;
				}
			}
			else
			{
				notifyPatternOn[eventID] = true;
			}
		}
		public event Action<DetectEventArgs> EvtDetect;
		public class DetectEventArgs
		{
			public DetectEventArgs(int eventID, long timeStamp, long duration, uint state)
			{
				// Duration is 0 and the payload is the whole channel value, not just the marked
				// bits.
				DataEvent = new DataEvent<uint>(eventID, timeStamp, duration, false, new uint[] { state });
			}
			public DataEvent<uint> DataEvent
			{
				get;
				private set;
			}
		}

		private uint lastValue;
		private bool lastValueFromPreviousPacket;
		#endregion
	}
}
