using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Holds the packets of the triggered streams of an instrument, per stream and in arrival
    /// order, until the working intervals that need them are known. Times are in microseconds.
    /// </summary>
    public class TriggeredDataQueue
    {
        private readonly object syncLock = new object();
        private readonly Dictionary<StreamID, List<DataEventArgs>> packets = new Dictionary<StreamID, List<DataEventArgs>>();
        private readonly Dictionary<StreamID, decimal> sampleRates = new Dictionary<StreamID, decimal>();

        /// <summary>
        /// Registers a stream; with a sample rate above 0 its sampled packets are cut to the
        /// intervals asked for.
        /// </summary>
        public void AddStream(StreamID streamID, decimal sampleRate)
        {
            lock (syncLock)
            {
                if (!packets.ContainsKey(streamID))
                {
                    packets.Add(streamID, new List<DataEventArgs>());
                }

                sampleRates[streamID] = sampleRate;
            }
        }

        public void SetSampleRate(StreamID streamID, decimal sampleRate)
        {
            lock (syncLock)
            {
                if (packets.ContainsKey(streamID))
                {
                    sampleRates[streamID] = sampleRate;
                }
            }
        }

        public List<StreamID> GetStreamIDs()
        {
            lock (syncLock)
            {
                return packets.Keys.ToList();
            }
        }

        public void AddData(StreamID streamID, DataEventArgs dataEventArgs)
        {
            lock (syncLock)
            {
                if (!packets.TryGetValue(streamID, out List<DataEventArgs> streamPackets))
                {
                    streamPackets = new List<DataEventArgs>();
                    packets.Add(streamID, streamPackets);
                }

                streamPackets.Add(dataEventArgs);
            }
        }

        public void RemoveStream(StreamID streamID)
        {
            lock (syncLock)
            {
                packets.Remove(streamID);
                sampleRates.Remove(streamID);
            }
        }

        /// <summary>
        /// Drops the packets of all streams; the streams stay registered.
        /// </summary>
        public void ClearAllData()
        {
            lock (syncLock)
            {
                foreach (List<DataEventArgs> streamPackets in packets.Values)
                {
                    streamPackets.Clear();
                }
            }
        }

        /// <summary>
        /// True if no stream is registered.
        /// </summary>
        public bool IsEmpty()
        {
            lock (syncLock)
            {
                return packets.Count == 0;
            }
        }

        /// <summary>
        /// True if the queue holds at least one packet.
        /// </summary>
        public bool HasData()
        {
            lock (syncLock)
            {
                return packets.Values.Any(p => p.Count > 0);
            }
        }

        /// <summary>
        /// The packets of all streams that hold data of the interval [from, to), ordered by their
        /// start time. Sampled packets of a stream with a sample rate are cut to the interval;
        /// other packets come whole.
        /// </summary>
        public List<DataEventArgs> GetDataPacketsFromTo(long from, long to)
        {
            lock (syncLock)
            {
                var result = new List<DataEventArgs>();
                foreach (KeyValuePair<StreamID, List<DataEventArgs>> stream in packets)
                {
                    sampleRates.TryGetValue(stream.Key, out decimal sampleRate);
                    foreach (DataEventArgs packet in stream.Value.Where(p => p.GetTimestamp() < to && (p.GetTimestamp() >= from || p.GetEndTimestamp() > from)))
                    {
                        DataEventArgs part = packet is DataPacketEventArgs dataPacket && sampleRate > 0 ? Cut(dataPacket, from, to, sampleRate) : packet;
                        if (part != null)
                        {
                            result.Add(part);
                        }
                    }
                }

                return result.OrderBy(p => p.GetTimestamp()).ToList();
            }
        }

        /// <summary>
        /// Drops the packets that hold no data at or after <paramref name="timestamp"/>.
        /// </summary>
        public void CatchUp(long timestamp)
        {
            lock (syncLock)
            {
                foreach (List<DataEventArgs> streamPackets in packets.Values)
                {
                    streamPackets.RemoveAll(p => p.GetTimestamp() < timestamp && p.GetEndTimestamp() <= timestamp);
                }
            }
        }

        private static DataPacketEventArgs Cut(DataPacketEventArgs packet, long from, long to, decimal sampleRate)
        {
            RawDataPacket<int> data = packet.DataPacket;
            if (data.From >= from && data.To <= to)
            {
                return packet;
            }

            int tick = (int)(1000000m / sampleRate);
            RawDataPacket<int> part = data.GetCopyFromTo(Math.Max(from, data.From), Math.Min(to, data.To), tick);
            return part == null ? null : new DataPacketEventArgs(packet.StreamID, part);
        }
    }
}
