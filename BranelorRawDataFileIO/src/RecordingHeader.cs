/*
 * Holds the metadata of one recording: the streams it contains, grouped into five kinds (analog,
 * frame, segment, event, timestamp) and keyed by Guid, plus the entities registered under each
 * stream. An Add*Stream call registers a stream once and gives it an empty ID map. Each later
 * Add*Entity call for that stream takes the next number from a counter shared by every stream
 * kind, maps the entity's ID to that number and gives it a size of zero. Sizes, ticks, raw byte
 * counts and first-chunk positions are then looked up by stream Guid and entity ID, and -1 comes
 * back when nothing matches.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.RawDataFileIO
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles")]
    public class RecordingHeader
    {
        /// <summary>
        /// Running entity number shared by all five stream kinds, so numbers are unique within the
        /// recording. Starting at -1 makes the first entity 0; for example, two analog channels and
        /// then one frame get 0, 1 and 2.
        /// </summary>
        private int entity = -1;

        /// <summary>
        /// The three positions start at -1, the same value the lookup methods below return for "not
        /// found".
        /// </summary>
        internal long FPosFirstChunk { get; set; } = -1;
        internal long FPosNextRecordingHdr { get; set; } = -1;
        internal long FPosEntitiySizes { get; set; } = -1;

        internal Dictionary<int, long[,]> Index = new Dictionary<int, long[,]>();
        /// <summary>
        /// For each stream Guid, maps an entity ID to its recording-wide entity number. That
        /// number, not the ID, is the key into EntitySizes and FPosFirstEntityChunk.
        /// </summary>
        internal Dictionary<Guid, Dictionary<int, int>> EntityMap { get; private set; }
        /// <summary>
        /// Keyed by entity number and read through GetFirstEntityChunk.
        /// </summary>
        internal Dictionary<int, long> FPosFirstEntityChunk = new Dictionary<int, long>();
        /// <summary>
        /// Keyed by entity number. Each Add*Entity call seeds it with 0, and SetSize overwrites the
        /// value later.
        /// </summary>
        internal Dictionary<int, long> EntitySizes = new Dictionary<int, long>();


        public int RecordingID { get; set; }
        public string RecordingType { get; set; }

        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; private set; }
        public Dictionary<Guid, InfoStreamFrame> FrameStreams { get; private set; }
        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; private set; }
        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; private set; }
        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; private set; }

        public string Label { get; set; }
        public string Comment { get; set; }
        public long TimeStamp { get; set; }
        public long Duration { get; set; }

        /// <summary>
        /// A new header has empty strings, -1 for the ID, timestamp and duration, and no streams or
        /// entities.
        /// </summary>
        public RecordingHeader()
        {
            RecordingID = -1;
            RecordingType = "";
            EntityMap = new Dictionary<Guid, Dictionary<int, int>>();

            AnalogStreams = new Dictionary<Guid, InfoStreamAnalog>();
            FrameStreams = new Dictionary<Guid, InfoStreamFrame>();
            SegmentStreams = new Dictionary<Guid, InfoStreamSegment>();
            EventStreams = new Dictionary<Guid, InfoStreamEvent>();
            TimeStampStreams = new Dictionary<Guid, InfoStreamTimeStamp>();

            Label = "";
            Comment = "";

            TimeStamp = -1;
            Duration = -1;
        }

        #region Add Steams
        public void AddAnalogStream(Guid stream, Guid sourceStream, enAnalogSubType subType, String streamLabel)
        {
            // A second call with the same Guid is ignored, so the first call's source stream,
            // subtype and label are kept.
            if (AnalogStreams.ContainsKey(stream))
                return;

            InfoStreamAnalog info = new InfoStreamAnalog
            {
                Stream = stream,
                StreamType = enStreamType.Analog,
                SourceStream = sourceStream,
                DataSubType = subType,
                Label = streamLabel,
            };

            AnalogStreams.Add(info.Stream, info);

            // The Guid may already have a map if it was registered under another stream kind. In
            // that case the existing map is shared rather than replaced, which keeps the entities
            // already mapped there.
            if (EntityMap.ContainsKey(stream))
                return;

            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        public void AddAnalogStreamChannel(Guid stream, InfoChannel info)
        {
            // The counter advances on every call, even when info.ID is already mapped for this
            // stream. In that case the old mapping stays and the new number only gets a zero entry
            // in EntitySizes.
            entity++;
            // AddAnalogStream must have been called for this Guid first. Otherwise both dictionary
            // indexers here throw KeyNotFoundException.
            AnalogStreams[stream].Entities.Add(info);

            if (!EntityMap[stream].ContainsKey(info.ID))
                EntityMap[stream].Add(info.ID, entity);

            if (!EntitySizes.ContainsKey(entity))
                EntitySizes.Add(entity, 0);
        }

        public void AddFrameStream(Guid stream, Guid sourceStream, enFrameSubType subType, String streamLabel)
        {
            if (FrameStreams.ContainsKey(stream))
                return;

            InfoStreamFrame info = new InfoStreamFrame
            {
                Stream = stream,
                StreamType = enStreamType.Frame,
                SourceStream = sourceStream,
                DataSubType = subType,
                Label = streamLabel,
            };

            FrameStreams.Add(info.Stream, info);

            if (EntityMap.ContainsKey(stream))
                return;

            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Uses the same numbering and ordering rules as AddAnalogStreamChannel, and likewise needs
        /// AddFrameStream to have been called first.
        /// </summary>
        public void AddFrameStreamEntity(Guid stream, InfoFrame info)
        {
            entity++;
            FrameStreams[stream].Entities.Add(info);

            if (!EntityMap[stream].ContainsKey(info.ID))
                EntityMap[stream].Add(info.ID, entity);

            if (!EntitySizes.ContainsKey(entity))
                EntitySizes.Add(entity, 0);
        }

        public void AddEventStream(Guid stream, Guid sourceStream, enEventSubType subType, String streamLabel)
        {
            if (EventStreams.ContainsKey(stream))
                return;

            InfoStreamEvent info = new InfoStreamEvent
            {
                Stream = stream,
                StreamType = enStreamType.Event,
                SourceStream = sourceStream,
                DataSubType = subType,
                Label = streamLabel,
            };

            EventStreams.Add(info.Stream, info);

            if (EntityMap.ContainsKey(stream))
                return;

            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Uses the same numbering and ordering rules as AddAnalogStreamChannel, with
        /// AddEventStream called first.
        /// </summary>
        public void AddEventStreamEntity(Guid stream, InfoEvent info)
        {
            entity++;
            EventStreams[stream].Entities.Add(info);

            if (!EntityMap[stream].ContainsKey(info.ID))
                EntityMap[stream].Add(info.ID, entity);

            if (!EntitySizes.ContainsKey(entity))
                EntitySizes.Add(entity, 0);
        }

        public void AddTimeStampStream(Guid stream, Guid sourceStream, enTimeStampSubType subType, String streamLabel)
        {
            if (TimeStampStreams.ContainsKey(stream))
                return;

            InfoStreamTimeStamp info = new InfoStreamTimeStamp
            {
                Stream = stream,
                StreamType = enStreamType.TimeStamp,
                SourceStream = sourceStream,
                DataSubType = subType,
                Label = streamLabel,
            };

            TimeStampStreams.Add(info.Stream, info);

            if (EntityMap.ContainsKey(stream))
                return;

            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Uses the same numbering and ordering rules as AddAnalogStreamChannel, with
        /// AddTimeStampStream called first.
        /// </summary>
        public void AddTimeStampStreamEntity(Guid stream, InfoTimeStamp info)
        {
            entity++;
            TimeStampStreams[stream].Entities.Add(info);

            if (!EntityMap[stream].ContainsKey(info.ID))
                EntityMap[stream].Add(info.ID, entity);

            if (!EntitySizes.ContainsKey(entity))
                EntitySizes.Add(entity, 0);
        }

        public void AddSegmentStream(Guid stream, Guid sourceStream, enSegmentSubType subType, String streamLabel)
        {
            if (SegmentStreams.ContainsKey(stream))
                return;

            InfoStreamSegment info = new InfoStreamSegment
            {
                Stream = stream,
                StreamType = enStreamType.Segment,
                SourceStream = sourceStream,
                DataSubType = subType,
                Label = streamLabel,
            };

            SegmentStreams.Add(info.Stream, info);

            if (EntityMap.ContainsKey(stream))
                return;

            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Uses the same numbering and ordering rules as AddAnalogStreamChannel, with
        /// AddSegmentStream called first.
        /// </summary>
        public void AddSegmentStreamEntity(Guid stream, InfoSegment info)
        {
            entity++;
            SegmentStreams[stream].Entities.Add(info);

            if (!EntityMap[stream].ContainsKey(info.ID))
                EntityMap[stream].Add(info.ID, entity);

            if (!EntitySizes.ContainsKey(entity))
                EntitySizes.Add(entity, 0);
        }
        #endregion

        /// <summary>
        /// The kinds are checked in a fixed order: analog, frame, timestamp, event, segment. If a
        /// Guid sits in more than one kind, the first match wins. Undefined means no kind has it.
        /// </summary>
        public enStreamType GetStreamType(Guid stream)
        {
            if (AnalogStreams.ContainsKey(stream))
                return enStreamType.Analog;
            if (FrameStreams.ContainsKey(stream))
                return enStreamType.Frame;
            if (TimeStampStreams.ContainsKey(stream))
                return enStreamType.TimeStamp;
            if (EventStreams.ContainsKey(stream))
                return enStreamType.Event;
            if (SegmentStreams.ContainsKey(stream))
                return enStreamType.Segment;
            return enStreamType.Undefined;
        }

        /// <summary>
        /// Does nothing if the stream has no map or the ID is not mapped, so sizes can only be set
        /// for entities already added. When the ID is mapped, the size for its entity number is
        /// overwritten, or added if missing.
        /// </summary>
        public void SetSize(Guid stream, int id, long size)
        {
            if (EntityMap.ContainsKey(stream))
            {
                if (EntityMap[stream].ContainsKey(id))
                {
                    int entity = EntityMap[stream][id];

                    if (EntitySizes.ContainsKey(entity))
                        EntitySizes[entity] = size;
                    else
                        EntitySizes.Add(entity, size);
                }
            }
        }

        /// <summary>
        /// Returns -1 when the stream, ID or size entry is missing. An entity that was added but
        /// never given a size returns 0, because of the seed from Add*Entity.
        /// </summary>
        public long GetSize(Guid stream, int id)
        {
            long val = -1;

            if (EntityMap.ContainsKey(stream))
            {
                if (EntityMap[stream].ContainsKey(id))
                {
                    int entity = EntityMap[stream][id];

                    if (EntitySizes.ContainsKey(entity))
                        return EntitySizes[entity];
                }
            }

            return val;
        }

        /// <summary>
        /// Only analog, frame and segment streams carry a tick here; timestamp and event streams
        /// always give -1. A segment takes its tick from the first key its SourceChannels
        /// collection enumerates. A missing item, or a segment with no source channels, also gives
        /// -1.
        /// </summary>
        internal long GetTick(Guid stream, int id)
        {
            if (AnalogStreams.ContainsKey(stream))
            {
                InfoChannel ch = AnalogStreams[stream].Entities.GetItem(id);
                if (ch != null)
                    return ch.Tick;
            }
            else if (FrameStreams.ContainsKey(stream))
            {
                InfoFrame fr = FrameStreams[stream].Entities.GetItem(id);
                if (fr != null)
                    return fr.Tick;
            }
            else if (SegmentStreams.ContainsKey(stream))
            {
                InfoSegment seg = SegmentStreams[stream].Entities.GetItem(id);
                if (seg != null)
                {
                    // The keys are copied into a list so the first one can be taken by index.
                    List<int> srcCh = new List<int>(seg.SourceChannels.Keys);

                    if (srcCh.Count > 0)
                        return seg.SourceChannels[srcCh[0]].Tick;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without affecting the stream's entity
        /// collection. An unknown Guid gives an empty list, not null.
        /// </summary>
        internal List<int> GetIDs(Guid stream)
        {
            List<int> ids = new List<int>();

            if (AnalogStreams.ContainsKey(stream))
            {
                ids = new List<int>(AnalogStreams[stream].Entities.GetIDs());
            }
            else if (FrameStreams.ContainsKey(stream))
            {
                ids = new List<int>(FrameStreams[stream].Entities.GetIDs());
            }
            else if (TimeStampStreams.ContainsKey(stream))
            {
                ids = new List<int>(TimeStampStreams[stream].Entities.GetIDs());
            }
            else if (EventStreams.ContainsKey(stream))
            {
                ids = new List<int>(EventStreams[stream].Entities.GetIDs());
            }
            else if (SegmentStreams.ContainsKey(stream))
            {
                ids = new List<int>(SegmentStreams[stream].Entities.GetIDs());
            }

            return ids;
        }

        /// <summary>
        /// Returns true only if the Guid belongs to one of the five kinds and that stream's entity
        /// collection contains the ID. Unlike GetSize, it checks the stream's entities rather than
        /// EntityMap.
        /// </summary>
        public bool ContainsEntity(Guid stream, int id)
        {
            if (AnalogStreams.ContainsKey(stream))
            {
                return AnalogStreams[stream].Entities.Contains(id);
            }

            if (FrameStreams.ContainsKey(stream))
            {
                return FrameStreams[stream].Entities.Contains(id);
            }

            if (TimeStampStreams.ContainsKey(stream))
            {
                return TimeStampStreams[stream].Entities.Contains(id);
            }

            if (EventStreams.ContainsKey(stream))
            {
                return EventStreams[stream].Entities.Contains(id);
            }

            if (SegmentStreams.ContainsKey(stream))
            {
                return SegmentStreams[stream].Entities.Contains(id);
            }

            return false;
        }

        /// <summary>
        /// Follows the same pattern as GetTick. Timestamp and event streams return -1, and a
        /// segment reports the raw byte count of the first source channel its SourceChannels
        /// enumerates.
        /// </summary>
        internal int GetRawDataBytes(Guid stream, int id)
        {
            if (AnalogStreams.ContainsKey(stream))
            {
                InfoChannel ch = AnalogStreams[stream].Entities.GetItem(id);
                if (ch != null)
                    return ch.RawDataBytes;
            }
            else if (FrameStreams.ContainsKey(stream))
            {
                InfoFrame fr = FrameStreams[stream].Entities.GetItem(id);
                if (fr != null)
                    return fr.RawDataBytes;
            }
            else if (SegmentStreams.ContainsKey(stream))
            {
                InfoSegment seg = SegmentStreams[stream].Entities.GetItem(id);
                if (seg != null)
                {
                    List<int> srcCh = new List<int>(seg.SourceChannels.Keys);

                    if (srcCh.Count > 0)
                        return seg.SourceChannels[srcCh[0]].RawDataBytes;
                }
            }
            return -1;
        }

        /// <summary>
        /// Takes the recording-wide entity number, not an entity ID; callers translate the ID
        /// through EntityMap first. Returns -1 when no position has been stored for that number.
        /// </summary>
        internal long GetFirstEntityChunk(int entity)
        {
            long val = -1;

            if (FPosFirstEntityChunk.ContainsKey(entity))
                val = FPosFirstEntityChunk[entity];

            return val;
        }
    }
}
