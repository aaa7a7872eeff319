/*
 * Merges a recording file, read by an inner Reader, with extra event streams built from an Abet
 * event file, and offers both as one IRawDataReader. FileOpen opens the inner reader and takes its
 * headers. It turns each Abet event name into a time-event stream in recording 0's header,
 * optionally sets a correction duration from two trigger streams, and loads each Abet stream's
 * events into memory as pairs of longs. GetEvents, GetDataEvents and ReadNextEvent then serve
 * streams keyed in mapEventIdToChannelId from memory, and every other call goes to the inner
 * reader. FileOpen must run before any read.
 */
using LanreRex;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataInterface
{
    public class AbetEventDataReader : IRawDataReader
    {
        readonly string abetEventFilePath;
        /// <summary>
        /// Start and stop trigger stream GUIDs; Guid.Empty in either one skips the trigger
        /// correction in GetStartTriggerTimestamp.
        /// </summary>
        readonly Guid startTriggerGuid;
        readonly Guid stopTriggerGuid;
        /// <summary>
        /// Inner reader, created by FileOpen; every call that is not about an Abet stream is
        /// forwarded to it.
        /// </summary>
        Reader rawDataReader;
        /// <summary>
        /// Abet stream GUID to a map of event ID to channel ID. Its key set decides whether
        /// GetEvents, GetDataEvents and ReadNextEvent answer from memory. It is null until
        /// FileOpen, so those calls throw NullReferenceException before it.
        /// </summary>
        Dictionary<Guid, Dictionary<int, int>> mapEventIdToChannelId;
        /// <summary>
        /// Each Abet stream's events in list order; each pair's values become the second and third
        /// DataEvent constructor arguments.
        /// </summary>
        Dictionary<Guid, List<Tuple<long, long>>> allAbetEvents;
        /// <summary>
        /// Per-stream cursor for ReadNextEvent, reset to 0 only by FileOpen.
        /// </summary>
        Dictionary<Guid, int> currentReadingIndices;

        /// <summary>
        /// For Abet streams, takes every stored event from GetEvents and keeps those with from
        /// &lt;= timestamp &lt; actualTo. If stopAtDispatchTo is set and dispatchTo &lt;= to, it
        /// also marks the last kept event with SetLast. Example: from 0, to 1000, dispatchTo 600
        /// gives actualTo 600, so timestamps 0 to 599 are kept and the last one is marked. With
        /// dispatchTo 1200 the limit stays 1000 and nothing is marked. The recording argument is
        /// not used for Abet streams.
        /// </summary>
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            if (mapEventIdToChannelId.ContainsKey(stream))
            {
                // Abet streams select their stored events as the wrapped reader selects events.
                long actualTo = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
                var events = GetEvents<int>(recording, stream, eventID).Where(e => e.TimeStamp >= from && e.TimeStamp < actualTo).ToList();
                if (stopAtDispatchTo && events.Count > 0 && dispatchTo <= to)
                    events.Last().SetLast();
                return events;
            }
            return rawDataReader.GetDataEvents(recording, stream, eventID, from, to, dispatchTo, stopAtDispatchTo);
        }

        public FileHeader FileHdr { get; private set; }
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }
        /// <summary>
        /// Builds a new list of the header's recording numbers on every get, so changing it leaves
        /// RecordingHdr untouched.
        /// </summary>
        public List<int> Recordings { get { return new List<int>(RecordingHdr.Keys); } }

        /// <summary>
        /// Only stores the path and the trigger GUIDs; nothing is read until FileOpen.
        /// </summary>
        public AbetEventDataReader(string abetEventFilePath, Guid startTriggerGuid, Guid stopTriggerGuid)
        {
            this.abetEventFilePath = abetEventFilePath;
            this.startTriggerGuid = startTriggerGuid;
            this.stopTriggerGuid = stopTriggerGuid;
        }

        /// <summary>
        /// Order matters here. mapEventIdToChannelId is created before the stream settings because
        /// building them adds to it. The trigger correction is set on abetFileHandling before any
        /// events are fetched from it. A name's position in the Abet name list serves both as the
        /// index for its stream GUID and as the marker index for its events.
        /// </summary>
        public void FileOpen(string fileName)
        {
            rawDataReader = new Reader();
            rawDataReader.FileOpen(fileName);
            FileHdr = rawDataReader.FileHdr;
            RecordingHdr = rawDataReader.RecordingHdr;

            AbetFileHandling abetFileHandling = new AbetFileHandling(abetEventFilePath);
            List<String> tormeraEventNamesList = abetFileHandling.GetTormeraEventNames();
            List<NorneMex.Core.Streams.StreamSettings> streamSettingsList = new List<NorneMex.Core.Streams.StreamSettings>();
            // CreateNewStreamSettings adds each new stream GUID here and then fills in its
            // event-to-channel entries.
            mapEventIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();
            int idx = 0;
            foreach (var name in tormeraEventNamesList)
            {
                var streamSettings = CreateNewStreamSettings(idx, name);
                streamSettingsList.Add(streamSettings);
                idx++;
            }
            foreach (var streamSettings in streamSettingsList)
            {
                AddEventStreamToDataFileInfo(streamSettings);
            }

            allAbetEvents = new Dictionary<Guid, List<Tuple<long, long>>>();
            // This is true only when both trigger timestamps were found and the correction
            // duration was set. The flag is handed to every GetAllEventsForMarkerIndex call below.
            var success = GetStartTriggerTimestamp(abetFileHandling);
            idx = 0;
            // idx restarts at 0 so each stream fetches events with the same index its GUID was
            // created from.
            foreach (var s in streamSettingsList)
            {
                allAbetEvents[s.StreamID.Guid] = new List<Tuple<long, long>>();
                allAbetEvents[s.StreamID.Guid] = abetFileHandling.GetAllEventsForMarkerIndex(idx, success);
                idx++;
            }

            currentReadingIndices = new Dictionary<Guid, int>();
            foreach (var s in streamSettingsList)
            {
                currentReadingIndices[s.StreamID.Guid] = 0;
            }
        }

        /// <summary>
        /// Runs only when both trigger GUIDs are set. It searches recording 0's event streams of
        /// subtype Time for each GUID and takes that stream's first event timestamp. Only if
        /// neither is left at -1 does it pass stop minus start to SetCorrectionDuration and return
        /// true. For example, start 1,000,000 and stop 4,000,000 give 3,000,000.
        /// </summary>
        private bool GetStartTriggerTimestamp(AbetFileHandling abet)
        {
            long startTriggerTimestamp = -1;
            long stopTriggerTimestamp = -1;
            var hasStartTriggerGUID = startTriggerGuid != Guid.Empty;
            if (hasStartTriggerGUID)
            {
                if (stopTriggerGuid != Guid.Empty)
                {
                    // Loops over a copy of the event streams, which by now also contains the Abet
                    // streams added earlier in FileOpen.
                    foreach (var eventStream in RecordingHdr[0].EventStreams.ToList())
                    {
                        if (eventStream.Value != null)
                        {
                            if (eventStream.Value.DataSubType == enEventSubType.Time && eventStream.Key == startTriggerGuid)
                                startTriggerTimestamp = GetTimestampFromInfoStreamEvent(eventStream);
                            if (eventStream.Value.DataSubType == enEventSubType.Time && eventStream.Key == stopTriggerGuid)
                                stopTriggerTimestamp = GetTimestampFromInfoStreamEvent(eventStream);
                        }
                    }
                }
            }
            if (startTriggerTimestamp == -1)
            {
                return false;
            }
            else
            {
                if (stopTriggerTimestamp == -1)
                {
                    return false;
                }
                else
                {
                    var correctionDuration = stopTriggerTimestamp - startTriggerTimestamp;
                    abet.SetCorrectionDuration(correctionDuration);
                    return true;
                }
            }
        }

        /// <summary>
        /// Positions the inner reader on recording 0 and this stream, then tries the entity IDs in
        /// order. It returns the timestamp of the first event of the first ID that has any events;
        /// -1 means none was found.
        /// </summary>
        private long GetTimestampFromInfoStreamEvent(KeyValuePair<Guid, InfoStreamEvent> eventStream)
        {
            rawDataReader.SetReaderPosition(0, eventStream.Key);
            foreach (var eventID in eventStream.Value.Entities.GetIDs())
            {
                var events = rawDataReader.GetEvents<int>(0, eventStream.Key, eventID);
                if (events.Count > 0)
                {
                    return events[0].TimeStamp;
                }
            }
            return -1;
        }

        /// <summary>
        /// Registers one Abet stream in recording 0's header with its source stream, subtype and
        /// label. It then adds the entities GetItems(0) returns, since CreateNewStreamSettings
        /// gives all its events GroupID 0, and calls SetSize with 0 and 1.
        /// </summary>
        private void AddEventStreamToDataFileInfo(NorneMex.Core.Streams.StreamSettings s)
        {
            RecordingHdr[0].AddEventStream(s.StreamID.Guid, s.InfoStream.SourceStream, ((InfoStreamEvent)s.InfoStream).DataSubType, s.InfoStream.Label);
            foreach (var item in ((InfoStreamEvent)s.InfoStream).Entities.GetItems(0))
            {
                RecordingHdr[0].AddEventStreamEntity(s.StreamID.Guid, item);
            }
            RecordingHdr[0].SetSize(s.StreamID.Guid, 0, 1);
        }

        /// <summary>
        /// Adds one InfoEvent per channel the state map marks Selected, numbered 0, 1 and so on per
        /// stream, and records each number's channel ID. With the single channel 0 set up below, a
        /// selected channel 0 yields event 0 mapped to channel 0. If the state map or the layout is
        /// null, no events are added.
        /// </summary>
        private NorneMex.Core.Streams.StreamSettings CreateNewStreamSettings(int eventIndex, string name)
        {
            NorneMex.Core.Streams.StreamSettings s = CreateNewStreamSettingsForOneChannel(eventIndex, name);
            {
                var channelStateMap = s.ChannelStateMap;
                if (channelStateMap != null)
                {
                    if (s.MeaLayout != null)
                    {
                        int idx = 0;
                        foreach (var item in s.ChannelStateMap.ChannelIDs)
                        {
                            if (item.Value == NorneMex.Core.Streams.ChannelStateMap.EnChannelState.Selected)
                            {
                                var ev = new InfoEvent
                                {
                                    Label = name,
                                    ID = idx,
                                    GroupID = 0
                                };
                                var si = new InfoChannel
                                {
                                    ID = item.Key,
                                    Label = "AbetEvent" //Hardcode Label for easier use  
                                };
                                ev.SourceChannels[item.Key] = si;
                                ((InfoStreamEvent)s.InfoStream).Entities.Add(ev);
                                mapEventIdToChannelId[s.InfoStream.Stream].Add(idx, item.Key);
                                idx++;
                            }
                        }
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Creates a Time-subtype event stream with no source stream, whose GUID AbetGuidManager
        /// derives from the index, and uses a single channel 0 for its state map and linear layout.
        /// Dictionary.Add throws if two indices yield the same GUID.
        /// </summary>
        private NorneMex.Core.Streams.StreamSettings CreateNewStreamSettingsForOneChannel(int eventIndex, string name)
        {
            var s = new NorneMex.Core.Streams.StreamSettings(NorneMex.Core.Streams.EnStreamType.Event, NorneMex.Core.Streams.EnStreamSpecificType.Events, "Digital Events", false);
            var guid = AbetGuidManager.GetGuidForAbetChannel(eventIndex);
            s.InfoStream = new InfoStreamEvent
            {
                Label = name,
                Stream = guid,
                SourceStream = Guid.Empty,
                StreamType = enStreamType.Event
            };
            s.StreamID.Guid = guid;
            ((InfoStreamEvent)s.InfoStream).DataSubType = enEventSubType.Time;
            mapEventIdToChannelId.Add(s.InfoStream.Stream, new Dictionary<int, int>());
            var channelIds = new List<int>() { 0 };
            s.ChannelStateMap = new NorneMex.Core.Streams.ChannelStateMap();
            s.ChannelStateMap.GenerateMapFromHwIDs(channelIds, channelIds);
            s.MeaLayout = MeaLayout.GetStandardValidLinearLayout(channelIds, "Abet", "Single", 1);
            return s;
        }

        public void FileClose()
        {
            rawDataReader.FileClose();
        }

        public InfoFile GetFileInfo(string fileName)
        {
            return rawDataReader.GetFileInfo(fileName);
        }

        /// <summary>
        /// This and the other SetReaderPosition overloads move only the inner reader; the Abet
        /// cursors used by ReadNextEvent stay where they are.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            return rawDataReader.SetReaderPosition(recording, stream, id);
        }

        public bool SetReaderPosition(int recording, Guid stream)
        {
            return rawDataReader.SetReaderPosition(recording, stream);
        }

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            return rawDataReader.SetReaderPosition(recording, stream, id, timeStamp);
        }

        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
        {
            return rawDataReader.SetReaderPosition(recording, stream, channelIDs, timeStamp);
        }

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
        {
            return rawDataReader.SetReaderPosition(recording, stream, id, timeStamp, forward);
        }

        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            return rawDataReader.SetReaderPosition(recording, stream, timeStamp);
        }

        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextAnalog<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextAnalogForTheSameID<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextFrame<T>(stream, id, typeSize);
        }

        /// <summary>
        /// For Abet streams, returns the event at the cursor, advances the cursor and flags the
        /// list's last event. With three events, calls return indices 0, 1 and 2, the third
        /// flagged, and a fourth call throws ArgumentOutOfRangeException. typeSize is unused, and
        /// the result is null unless T is int.
        /// </summary>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            if (mapEventIdToChannelId.ContainsKey(stream))
            {
                int index = currentReadingIndices[stream];
                var events = allAbetEvents[stream];
                var tup = events[index];
                currentReadingIndices[stream]++;
                bool notify = index == events.Count - 1;
                return (object)CreateDataEventFromTuple<int>(eventID, tup, notify) as DataEvent<T>;
            }
            return rawDataReader.ReadNextEvent<T>(stream, eventID, typeSize);
        }

        /// <summary>
        /// The cast through object is needed because DataEvent&lt;int&gt; cannot convert to
        /// DataEvent&lt;T1&gt; directly; as yields null unless T1 is int.
        /// </summary>
        private DataEvent<T1> CreateDataEventFromTuple<T1>(int eventID, Tuple<long, long> tuple, bool notify) where T1 : struct
        {
            return (object)new DataEvent<int>(eventID, tuple.Item1, tuple.Item2, notify) as DataEvent<T1>;
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextSegment<T>(stream, segmentID, typeSize);
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextSegment<T>(stream, segmentID, unit, typeSize);
        }

        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            return rawDataReader.ReadSegments<T>(stream, segmentID, typeSize, numberOfSegments, forward);
        }

        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextAverage<T>(stream, averageID, typeSize);
        }

        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            return rawDataReader.ReadAverages<T>(stream, averageID, typeSize, numberOfSegments, forward);
        }


        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            return rawDataReader.ReadNextTimeStamp(stream, timeStampID);
        }

        /// <summary>
        /// For Abet streams, returns a new list of every stored event, with notify set on the last
        /// one only, whatever the recording; an empty stream gives an empty list.
        /// </summary>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            if (mapEventIdToChannelId.ContainsKey(stream))
            {
                var tupleList = new List<DataEvent<T>>();
                var idx = 0;
                var listSize = allAbetEvents[stream].Count;
                foreach (var tup in allAbetEvents[stream])
                {
                    var notify = idx == listSize - 1;
                    tupleList.Add(CreateDataEventFromTuple<T>(eventID, tup, notify));
                    idx++;
                }
                return tupleList;
            }
            return rawDataReader.GetEvents<T>(recording, stream, eventID);
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            return rawDataReader.GetTimeStamps(recording, stream, timeStampID);
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            return rawDataReader.GetTimeStamps(recording, stream, timeStampID, from, to);
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            return rawDataReader.GetChannelData<T>(recording, stream, channelID);
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            return rawDataReader.GetChannelData<T>(recording, stream, channelID, from, to);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            return rawDataReader.GetFrameData<T>(recording, stream, frameID);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            return rawDataReader.GetFrameData<T>(recording, stream, frameID, from, to);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            return rawDataReader.GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            return rawDataReader.GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, from, to);
        }

        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            return rawDataReader.GetDataTimeStamp(recording, stream, timeStampID, from, to, dispatchTo, stopAtDispatchTo);
        }

        /// <summary>
        /// GetDataSegment
        /// </summary>
        public (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo,
            bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            return rawDataReader.GetDataSegment(recording, stream, segmentID, from, to, dispatchTo, stopAtDispatchTo, out segmentWithTimestampLargerThanToExits);
        }

        public (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            segmentWithTimestampLargerThanToExits = false;
            return (true, null);
        }
    }
}
