using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.Tools;

namespace Branelor.Dispatcher
{
    /// <summary>
    /// Replays the electrode data of a recording file: reads the chunks of the chosen channels in
    /// the order they were written and hands each round of chunks on as one packet, at the pace
    /// they were recorded.
    /// </summary>
    public class Dispatcher : DispatcherBase
    {
        private const int Int32Size = 4;

        private IRawDataReader reader;
        private Thread replayThread;
        private volatile bool stopRequested;

        /// <summary>
        /// The file identifier a data file must carry to be opened.
        /// </summary>
        public string FileMagic { get; set; }

        /// <summary>
        /// With this set, the replay starts over at the end of the file until it is stopped (a file
        /// without data of the chosen channels is replayed once).
        /// </summary>
        public bool ReplayUntilStop { get; set; }

        /// <summary>
        /// With this set, every further pass of the file continues the time of the one before,
        /// so the time stamps keep rising.
        /// </summary>
        public bool IncrementTimeAfterEachLoop { get; set; }

        public bool IsFileOpen { get; private set; }

        /// <summary>
        /// A packet of 32 bit samples of one stream, keyed by channel ID.
        /// </summary>
        public event Action<Guid, RawDataPacket<int>> EvtRawDataInt32;

        /// <summary>
        /// Opens a raw data file and closes the one open before. A missing file, a file that is no
        /// raw data file and one with another identifier than FileMagic stay closed; the result
        /// tells why.
        /// </summary>
        public ResultTuple FileOpen(string fileName)
        {
            FileClose();
            var fileReader = new Reader();
            try
            {
                fileReader.FileOpen(fileName);
            }
            catch (ExcFileIO e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }

            if (!string.IsNullOrEmpty(FileMagic) && fileReader.FileHdr.Magic != FileMagic)
            {
                fileReader.FileClose();
                return ResultTuple.CreateFailTuple("File: " + fileName + " is no " + FileMagic + " file.");
            }

            reader = fileReader;
            IsFileOpen = true;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stops the replay and closes the open raw data file.
        /// </summary>
        public void FileClose()
        {
            Stop();
            if (reader is Reader fileReader)
            {
                fileReader.FileClose();
            }

            reader = null;
            IsFileOpen = false;
        }

        /// <summary>
        /// Opens a file of the older MC_Rack format.
        /// </summary>
        public void FileOpenMcd(string fileName, string pathToConfigFiles)
        {
            FileClose();
            var mcdFileHandler = new McdFileHandler(pathToConfigFiles);
            var info = new ExperimentFileInfo { FileDirectory = Path.GetDirectoryName(fileName), FileName = Path.GetFileName(fileName) };
            IsFileOpen = mcdFileHandler.OpenMcdFile(info, false, out _).IsOK();
            reader = IsFileOpen ? mcdFileHandler : null;
        }

        /// <summary>
        /// Starts replaying the given channels of the given streams from the time stamp
        /// startTime [µs] on.
        /// </summary>
        public void Replay(long startTime, List<(Guid StreamGuid, List<int> ChannelIDs)> streamsAndChannels)
        {
            Stop();
            if (!IsFileOpen)
            {
                OnEvtState(enState.EnStop);
                return;
            }

            stopRequested = false;
            replayThread = new Thread(() => ReplayFile(startTime, streamsAndChannels)) { IsBackground = true, Name = "Replay" };
            replayThread.Start();
        }

        public void Stop()
        {
            stopRequested = true;
            if (replayThread != null && replayThread != Thread.CurrentThread)
            {
                replayThread.Join();
            }

            replayThread = null;
        }

        private void ReplayFile(long startTime, List<(Guid StreamGuid, List<int> ChannelIDs)> streamsAndChannels)
        {
            var clock = Stopwatch.StartNew();
            long timeOffset = 0;
            long firstFrom = -1;
            long lastTo;
            do
            {
                lastTo = startTime;
                foreach (int recording in reader.Recordings.OrderBy(r => r))
                {
                    foreach (var (streamGuid, channelIDs) in streamsAndChannels)
                    {
                        RecordingHeader header = reader.RecordingHdr[recording];
                        List<int> ids = channelIDs.Where(id => header.ContainsEntity(streamGuid, id)).ToList();
                        if (ids.Count == 0)
                        {
                            continue;
                        }

                        reader.SetReaderPosition(recording, streamGuid, ids, startTime);
                        while (!stopRequested)
                        {
                            var chunks = new Dictionary<int, DataChunk<int>>();
                            foreach (int id in ids)
                            {
                                DataChunk<int> chunk = reader.ReadNextAnalog<int>(streamGuid, id, Int32Size);
                                if (chunk == null)
                                {
                                    break;
                                }

                                chunks[id] = new DataChunk<int>(id, chunk.TimeStamp + timeOffset, chunk.Last, chunk.Data);
                            }

                            if (chunks.Count < ids.Count)
                            {
                                break;
                            }

                            DataChunk<int> first = chunks[ids[0]];
                            long from = first.TimeStamp;
                            long to = from + first.Data.Length * header.AnalogStreams[streamGuid].Entities.GetItem(ids[0]).Tick;
                            if (firstFrom < 0)
                            {
                                firstFrom = from;
                            }

                            // The packet is handed on once the time it spans has passed since the start.
                            long due = (to - firstFrom) / 1000 - clock.ElapsedMilliseconds;
                            if (due > 0)
                            {
                                Thread.Sleep((int)due);
                            }

                            EvtRawDataInt32?.Invoke(streamGuid, new RawDataPacket<int>(from, to, chunks));
                            lastTo = Math.Max(lastTo, to - timeOffset);
                        }
                    }
                }

                if (IncrementTimeAfterEachLoop)
                {
                    timeOffset += lastTo - startTime;
                }
            }
            while (ReplayUntilStop && !stopRequested && lastTo > startTime);

            if (!stopRequested)
            {
                OnEvtState(enState.EnStop);
            }
        }
    }
}
