/*
 * Reads recording files whose headers and chunk headers are stored as fixed-width text fields of
 * the form key=value, with binary payload bytes between them. FileOpen parses the file header and
 * then follows the linked chain of recording headers, building for each recording its stream
 * descriptions, entity map, chunk index and entity sizes. Reading needs a positioning call first:
 * the SetReaderPosition overloads fill the per-entity cursor tables and currentRecordingID. The
 * ReadNext* and Read* methods then seek to that cursor, parse one chunk header, move the cursor
 * along the entity's chain and return the payload. The Get* methods combine positioning and
 * repeated reads to collect data over a time range, and all of them share one BinaryReader whose
 * position each read sets by seeking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    ///   A Reader class for the RawData &lt;.mcd&gt; File format
    /// </summary>
    public class Reader : DataIO, IRawDataReader
    {
        /// <summary>
        /// The reader on the open file. Chunk reads seek it to an absolute position before parsing,
        /// so its position between calls carries no meaning. GetFileInfo replaces it for a moment
        /// and then puts it back.
        /// </summary>
        private BinaryReader file;

        /// <summary>
        /// Recording whose EntityMap the ReadNext* and Read* methods use to turn a stream GUID and
        /// entity ID into an entity number. It stays -1 until a positioning call sets it, and every
        /// such call overwrites it.
        /// </summary>
        private int currentRecordingID = -1;

        // StreamID and EntityID are now combined (not distinguishable anymore)
        // File structure information
        private long fPosNextRecordingHdr = -1;
        /// <summary>
        /// Position of the previous chunk in the file-wide chain, as stored in the last chunk
        /// header parsed, whatever its entity; -1 stands for none.
        /// </summary>
        private long fPosPrev = -1;
        /// <summary>
        /// Position of the next chunk in the file-wide chain, taken from the last chunk header
        /// parsed; -1 stands for none.
        /// </summary>
        private long fPosNext = -1;
        /// <summary>
        /// Per-entity position of the chunk before the cursor, keyed by entity number. Backward
        /// reads in ReadAverages and ReadSegments follow it, and every parsed chunk header
        /// overwrites it with that chunk's stored previous-entity pointer.
        /// </summary>
        private readonly Dictionary<int, long> fPosPrevID = new Dictionary<int, long>();
        /// <summary>
        /// Per-entity position of the next chunk to read, keyed by entity number; -1 marks the end
        /// of the entity's chain. Entries are created only by positioning calls. A read for an
        /// entity that was never positioned throws KeyNotFoundException from this dictionary.
        /// </summary>
        private Dictionary<int, long> fPosNextID = new Dictionary<int, long>();

        /// <summary>
        /// Used only for decimal parsing, so filter cut-off values written with '.' as separator
        /// parse the same under any thread culture.
        /// </summary>
        private readonly System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        ///   Basic Constructor
        /// </summary>
        public Reader()
        {
            // RecordingHdr is created once per instance. Init clears it on every FileOpen instead
            // of replacing it, so a reference a caller already holds sees the reset.
            FileHdr = null;
            // Starts empty, so Recordings and the checks that consult RecordingHdr find no
            // recordings before the first FileOpen.
            RecordingHdr = new Dictionary<int, RecordingHeader>();
        }

        /// <summary>Gets the binary file header</summary>
        public FileHeader FileHdr { get; private set; }
        /// <summary>Gets the recording headers</summary>
        /// <value>A dictionary, mapping IDs to header structures.</value>
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        /// <summary>
        /// Gets the id of the recordings available in the file
        /// </summary>
        /// <value>A <see cref="List&lt;int&gt;">List&lt;int&gt;</see> of recording IDs.</value>
        public List<int> Recordings
        {
            // Builds a new list from the keys on each call, so callers may change it without
            // touching the header table.
            get { return new List<int>(RecordingHdr.Keys); }
        }

        /// <summary>
        /// Gets a value indicating whether there is an open file (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        public bool IsFileOpen { get; private set; }

        /// <summary>
        ///   Open the binary file for read
        /// </summary>
        /// <remarks>
        ///   Note, that if there is an open file, it will be closed.
        /// </remarks>
        /// <param name = "fileName">filename</param>
        public void FileOpen(string fileName)
        {
            // Reopening closes the current file first. Init below then drops all header and cursor
            // state from it.
            if (IsFileOpen)
                FileClose();

            // A missing path throws ExcFileIO further down; any earlier file has already been
            // closed by then.
            if (File.Exists(fileName))
            {
                // Resets headers and cursors before the new file is parsed, so entries from the
                // previous file cannot mix with the new ones.
                Init();

                // open event file for read
                file = new BinaryReader(File.OpenRead(fileName));

                // read file header
                FileHdr = ReadFileHeader();

                // read recording header
                fPosNextRecordingHdr = FileHdr.FPosFirstRecordingHdr;
                // Recording headers form a singly linked list: each stores the absolute position
                // of the next, and -1 ends the list. A file whose first pointer is -1 opens with
                // no recordings.
                while (fPosNextRecordingHdr != -1)
                {
                    // ReadRecordingHeader seeks on its own, so the order of headers in the file
                    // does not matter, only the chain of pointers.
                    RecordingHeader recHdr = ReadRecordingHeader(fPosNextRecordingHdr);
                    // Dictionary.Add throws ArgumentException when two headers carry the same
                    // RecordingID.
                    RecordingHdr.Add(recHdr.RecordingID, recHdr);
                    fPosNextRecordingHdr = recHdr.FPosNextRecordingHdr;
                }

                // Set only after every header parsed. An exception during parsing leaves it false,
                // and HasEntityID and the availability checks then reject all later calls.
                IsFileOpen = true;
                return;
            }
            // Reached only when the path does not exist.
            throw new ExcFileIO("File: " + fileName + " does not exist.");
        }

        /// <summary>
        /// Closes the binary file.
        /// </summary>
        public void FileClose()
        {
            // The header dictionaries survive closing. From here on only this flag makes the query
            // methods refuse work.
            IsFileOpen = false;
            // Close also closes the underlying FileStream that File.OpenRead created.
            file.Close();
        }

        /// <summary>
        /// Gets the file info.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>An object of class <see cref="InfoFile">InfoFile</see>.</returns>
        public InfoFile GetFileInfo(string fileName)
        {
            // Returned unchanged, with an empty ID and version -1, when the path does not exist.
            var fileInfo = new InfoFile("", -1);
            // open event file for read
            if (File.Exists(fileName))
            {
                // This temporarily uses the file field shared with FileOpen and restores the
                // previous reader afterwards, so an open file stays readable.
                var openFile = file;
                // The finally block restores the previous reader even when a header field is
                // missing and the keyed read throws ExcFileIO.
                try
                {
                    // The using block disposes the temporary reader and its stream before finally
                    // puts the earlier reader back.
                    using (file = new BinaryReader(File.OpenRead(fileName)))
                    {
                        // read file header
                        string fileID = ReadString("FileID", (int)FieldSize.Text);
                        // Both reads check their keys, so a file that does not begin with FileID
                        // and FileVersion fields throws instead of returning an InfoFile.
                        int fileVersion = ReadInt("FileVersion", (int)FieldSize.Text);
                        // Removes eol sequences and trailing spaces, CR and LF, so a padded ID
                        // such as "ABC  \r\n" becomes "ABC".
                        fileInfo = new InfoFile(fileID.Replace(eol, "").TrimEnd(System.Linq.Enumerable.ToArray(" " + '\r' + '\n')),
                                                fileVersion);

                    }
                }
                finally
                {
                    // Puts back the reader that was open before, or null if none was.
                    file = openFile;
                }
            }

            return fileInfo;
        }


        /// <summary>
        /// Sets the reader position. 
        /// Internal variables are set at the first chunk of every entity of the stream given by the arguments <see param="recording"/> and <see param="stream"/>.
        /// </summary>
        /// <param name="recording">The ID of the recording.</param>
        /// <param name="stream">The GUID of the stream.</param>
        public bool SetReaderPosition(int recording, Guid stream)
        {
            // Starts true. When HasEntityID rejects the recording or stream, the method returns
            // true without moving any cursor.
            bool back = true;

            if (!HasEntityID(recording, stream)) return back;
            // Set before the loop so later ReadNext* calls for this stream resolve entities in
            // this recording.
            currentRecordingID = recording;

            // Each entity of the stream is pointed at its first chunk. The result turns false when
            // any entity has no chunk, but the remaining entities are still positioned.
            foreach (var entityID in new List<int>(RecordingHdr[recording].EntityMap[stream].Values))
            {
                if (!SetReaderPosition(recording, entityID))
                    back = false;
            }

            return back;
        }
        /// <summary>
        /// Sets the reader position. 
        /// Internal variables are set at the fist entity given by the arguments <see param="recording"/>, <see param="stream"/> and <see param="id"/>.
        /// </summary>
        /// <param name="recording">The ID of the recording.</param>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="id">The ID of the channel, frame, segment, event exc.</param>
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            // False unless the recording, stream and ID all exist in the open file.
            bool back = false;

            if (!(HasEntityID(recording, stream, id)))
                return false;
            currentRecordingID = recording;

            // Maps the caller's channel, frame, segment or event ID to the file's entity number,
            // which keys the cursor tables.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][id];
            // Points the entity's cursor at its first chunk; the timestamp overloads position by
            // time instead.
            back = SetReaderPosition(recording, entityID);

            return back;
        }
        /// <summary>
        /// Sets the reader position.
        /// </summary>
        /// <param name="recording">The ID of the recording.</param>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="id">The ID of the streams entity, e.g. the ChannelID for analog data.</param>
        /// <param name="timeStamp">The intended timestamp</param>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            bool back = false;

            if (!HasEntityID(recording, stream, id))
                return false;

            // The entity number, sample interval and item byte size feed the time search that
            // matches the stream type.
            int entityID = RecordingHdr[recording].EntityMap[stream][id];
            long tick = RecordingHdr[recording].GetTick(stream, id);
            int typeSingleItem = RecordingHdr[recording].GetRawDataBytes(stream, id);

            // Each stream type has its own chunk-header layout, so each branch calls a search that
            // reads the matching header fields.
            if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.Frame)
            {
                back = SetFrameBasedReaderPosition(recording, entityID, timeStamp, typeSingleItem);
            }
            else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.TimeStamp)
            {
                back = SetTimeStampBasedReaderPosition(recording, entityID, timeStamp);
            }
            else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.Segment)
            {
                // The segment's PreInterval is passed multiplied by 1000. The last two arguments
                // are forward=true and precise=false, so when no chunk is late enough the cursor
                // ends at -1 and the next read returns null.
                var streamSegment = RecordingHdr[recording].SegmentStreams[stream];
                var segment = streamSegment.Entities.GetItem(id);
                back = SetSegmentBasedReaderPosition(recording, streamSegment.DataSubType, segment.PreInterval * 1000, entityID, timeStamp, tick, typeSingleItem, true, false);
            }
            else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.Event)
            {
                back = SetEventBasedReaderPosition(recording, entityID, timeStamp);
            }
            else
            {
                // Analog streams, and any type not matched above, use the search that derives each
                // chunk's end from its byte count and tick.
                back = SetReaderPosition(recording, entityID, timeStamp, tick, typeSingleItem);
            }

            return back;
        }

        /// <summary>
        /// Sets the reader position for "seek" in a segment stream. Compared to the other SetReaderPosition() methods, 
        /// the backward or forward search can be influenced with the parameter forward.
        /// </summary>
        /// <param name="recording">The ID of the recording.</param>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="id">The ID of the streams entity, e.g. the ChannelID for analog data.</param>
        /// <param name="timeStamp">The intended timestamp</param>
        /// <param name="forward">if set to <c>true</c> then search forward, otherwise backward.</param>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
        {
            bool back = false;

            // Non-segment streams return false at once. This line indexes RecordingHdr before
            // HasEntityID runs, so an unknown recording throws KeyNotFoundException here rather
            // than returning false.
            if (RecordingHdr[recording].GetStreamType(stream) != enStreamType.Segment)
                return back;

            if (!HasEntityID(recording, stream, id))
                return false;

            var entityID = RecordingHdr[recording].EntityMap[stream][id];
            long tick = RecordingHdr[recording].GetTick(stream, id);
            int typeSingleItem = RecordingHdr[recording].GetRawDataBytes(stream, id);

            var streamSegment = RecordingHdr[recording].SegmentStreams[stream];
            var segment = streamSegment.Entities.GetItem(id);
            // precise=true: when no chunk reaches timeStamp, both cursors point at the last chunk
            // visited instead of -1. The next read in either direction then returns that chunk.
            back = SetSegmentBasedReaderPosition(recording, streamSegment.DataSubType, segment.PreInterval * 1000, entityID, timeStamp, tick, typeSingleItem, forward, true);

            return back;
        }

        /// <summary>
        /// Sets the reader position for all entities of a stream.
        /// </summary>
        /// <param name="recording">The ID of the recording.</param>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="timeStamp">The intended timestamp</param>
        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            // Positions every entity ID the stream holds. A failure for one ID makes the result
            // false but does not stop the others.
            var ids = RecordingHdr[recording].GetIDs(stream);
            bool ret = true;
            // Each call also sets currentRecordingID, so after the loop reads use this recording.
            foreach (var channel in ids)
            {
                if(!SetReaderPosition(recording, stream, channel, timeStamp))
                    ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Sets the reader position for a sub set of entities of a stream
        /// </summary>
        /// <param name="recording">The ID of the recording.</param>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="channelIDs">The Channel IDs</param>
        /// <param name="timeStamp">The timestamp</param>
        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
        {
            // IDs the stream does not contain count as failures and are skipped. All other IDs are
            // still positioned.
            bool ret = true;
            foreach (var channel in channelIDs)
            {
                if (!RecordingHdr[recording].ContainsEntity(stream, channel))
                {
                    ret = false;
                    continue;
                }
                if (!SetReaderPosition(recording, stream, channel, timeStamp))
                    ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Reads the next data vector of analog type from the current reader position. Type of the channel must correspond with the type of the vector given in the parameters <see cref="T"/> and <see cref="typeSize"/>.
        /// </summary>
        /// <typeparam name="T">Kind of type</typeparam>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="id">The ID of the streams entity, e.g. the ChannelID for analog data.</param>
        /// <param name="typeSize">Size of the type</param>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Uses currentRecordingID, so a positioning call for the intended recording must come
            // first. Without one this lookup or the fPosNextID lookup below throws.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][id];
            DataChunk<T> values = null;

            // -1 means the entity's chain is exhausted, and the method returns null without
            // touching the file.
            long fPosCurrent = fPosNextID[entityID];
            long fPosBof = -1;

            if (fPosCurrent != fPosBof)
            {
                // Go to the next position
                file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                // Read the header
                if (entityID == ReadInt((int)FieldSize.Text))
                {
                    // Chunk header after the entity number: file-wide previous, entity previous,
                    // file-wide next and entity next positions, then the time stamp and the
                    // payload byte count. Storing the entity-next pointer is what moves the cursor
                    // forward for the next call.
                    fPosPrev = ReadLong((int)FieldSize.Text);
                    fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                    fPosNext = ReadLong((int)FieldSize.Text);
                    fPosNextID[entityID] = ReadLong((int)FieldSize.Text);
                    long fPosTime = ReadLong((int)FieldSize.Text);
                    // CheckSize rejects a negative count or one larger than the bytes left after
                    // the header, before any allocation.
                    int bytes = CheckSize(ReadInt((int)FieldSize.Text));

                    // ReadBytes returns fewer bytes than asked only at end of stream, and
                    // CheckSize has already ruled that out.
                    byte[] buffer = file.ReadBytes(bytes);
                    // typeSize must equal the byte size of T. For example, 400 bytes with typeSize
                    // 4 and T = int give 100 values. A byte count that does not fill whole
                    // elements leaves the array too small, and BlockCopy throws ArgumentException.
                    var buff = new T[bytes / typeSize];
                    Buffer.BlockCopy(buffer, 0, buff, 0, bytes);

                    // Last is true when this chunk's entity-next pointer is -1, that is when this
                    // is the entity's final chunk.
                    values = new DataChunk<T>(id, fPosTime, fPosNextID[entityID] == -1, buff);
                }
                else
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                        " (ID: " + id + ")");
            }
            // Null only when the cursor was already at -1 on entry.
            return values;
        }

        /// <summary>
        /// Reads the next analog for the same id.
        /// </summary>
        /// <typeparam name="T">Kind of type</typeparam>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="id">The ID of the streams entity, e.g. the ChannelID for analog data.</param>
        /// <param name="typeSize">Size of the type</param>
        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // The same chunk layout serves here, so it delegates straight to ReadNextAnalog.
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        /// <summary>
        /// Reads the next frame.
        /// </summary>
        /// <typeparam name="T">Kind of type</typeparam>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="id">The ID of the streams entity, e.g. the ChannelID for analog data.</param>
        /// <param name="typeSize">Size of the type</param>
        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Frame chunks share the analog chunk layout, so the same parser returns one frame per
            // call.
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        /// <summary>
        /// Reads the next average.
        /// </summary>
        /// <typeparam name="T">Kind of type</typeparam>
        /// <param name="stream">Kind of stream</param>
        /// <param name="averageID">The average ID.</param>
        /// <param name="typeSize">Size of the type.</param>
        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            // Like ReadNextAnalog but for average chunks, whose header carries extra fields and
            // two payload blocks.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][averageID];
            DataAverage<T> values = null;

            // -1 means no average chunk is left for this entity, and null is returned.
            var fPosCurrent = fPosNextID[entityID];
            long fPosBof = -1;

            if (fPosCurrent != fPosBof)
            {
                // Go to the next position
                file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                // Read the header
                if (entityID == ReadInt((int)FieldSize.Text))
                {
                    fPosPrev = ReadLong((int)FieldSize.Text);
                    fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                    fPosNext = ReadLong((int)FieldSize.Text);
                    fPosNextID[entityID] = ReadLong((int)FieldSize.Text);
                    // Read and discarded. SetSegmentBasedReaderPosition skips the same extra long
                    // for Average subtypes, so both parsers stay aligned on this layout.
                    ReadLong((int)FieldSize.Text);

                    // The averaged window's start and end times. GetDataAverage compares From plus
                    // the scaled pre-interval against its limits.
                    long fPosFrom = ReadLong((int)FieldSize.Text);
                    long fPosTo = ReadLong((int)FieldSize.Text);
                    int noOfRecordingsAveraged = ReadInt((int)FieldSize.Text);

                    // Skip selection storage
                    ReadString((int)FieldSize.Text);
                    ///////////////////////////////
                    var bytes = CheckSize(ReadInt((int)FieldSize.Text));
                    // Mean block: a byte count followed by raw values, converted like the analog
                    // payload.
                    byte[] buffer = file.ReadBytes(bytes);
                    var meanValues = new T[bytes / typeSize];
                    Buffer.BlockCopy(buffer, 0, meanValues, 0, bytes);
                    ///////////////////////////////
                    ReadString((int)FieldSize.Text);
                    ///////////////////////////////
                    bytes = CheckSize(ReadInt((int)FieldSize.Text));
                    // Variance block, laid out like the mean block and preceded by its own skipped
                    // string field.
                    buffer = file.ReadBytes(bytes);
                    var varianceValues = new T[bytes / typeSize];
                    Buffer.BlockCopy(buffer, 0, varianceValues, 0, bytes);
                    ///////////////////////////////

                    values = new DataAverage<T>(averageID, fPosFrom, fPosTo, (fPosNextID[entityID] == -1), meanValues, varianceValues, noOfRecordingsAveraged);
                }
                else
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                        " (ID: " + averageID + ")");
            }
            // Null only when the cursor was at -1 on entry.
            return values;
        }

        /// <summary>
        /// Reads the specified amount of averages from the current reader position moving forward or backward depending on parameter forward.
        /// </summary>
        /// <typeparam name="T">Kind of type</typeparam>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="averageID">The average id.</param>
        /// <param name="typeSize">Size of the type.</param>
        /// <param name="numberOfAverages">The number of averages.</param>
        /// <param name="forward">if set to <c>true</c> [forward].</param>
        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfAverages, bool forward) where T : struct
        {
            // Reads up to numberOfAverages chunks from the entity's cursor, forward along the
            // entity-next pointers or backward along the entity-previous pointers.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][averageID];
            var values = new List<DataAverage<T>>();

            int count = 0;
            long fPosCurrent;
            if (forward)
            {
                // Stops at the chain end or once enough chunks have been read. numberOfAverages
                // zero or below yields an empty list.
                while (fPosNextID[entityID] != -1 && count < numberOfAverages)
                {
                    // Go to the next position
                    fPosCurrent = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                    // Read the header
                    if (entityID == ReadInt((int)FieldSize.Text))
                    {
                        fPosPrev = ReadLong((int)FieldSize.Text);
                        // Each parsed header overwrites both entity cursors, so after the loop the
                        // cursor sits just past the last chunk read.
                        fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                        fPosNext = ReadLong((int)FieldSize.Text);
                        fPosNextID[entityID] = ReadLong((int)FieldSize.Text);
                        ReadLong((int)FieldSize.Text);

                        long fPosFrom = ReadLong((int)FieldSize.Text);
                        long fPosTo = ReadLong((int)FieldSize.Text);
                        int noOfRecordingsAveraged = ReadInt((int)FieldSize.Text);

                        // Skip selection storage
                        ReadString((int)FieldSize.Text);
                        ///////////////////////////////
                        int bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        var buffer = file.ReadBytes(bytes);
                        var meanValues = new T[bytes / typeSize];
                        Buffer.BlockCopy(buffer, 0, meanValues, 0, bytes);
                        ///////////////////////////////
                        ReadString((int)FieldSize.Text);
                        ///////////////////////////////
                        bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        buffer = file.ReadBytes(bytes);
                        var varianceValues = new T[bytes / typeSize];
                        Buffer.BlockCopy(buffer, 0, varianceValues, 0, bytes);
                        ///////////////////////////////

                        DataAverage<T> dataAverage = new DataAverage<T>(averageID, fPosFrom, fPosTo, (fPosNextID[entityID] == -1), meanValues, varianceValues, noOfRecordingsAveraged);
                        values.Add(dataAverage);
                        count++;
                    }
                    else
                        throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                            " (ID: " + averageID + ")");
                }
            }
            else
            {
                // Backward reading starts at the chunk before the last one read. For example,
                // after a forward read of chunk B in A→B→C, the previous pointer is A, so a
                // backward read of 2 returns A and then A's predecessor, never B.
                while (fPosPrevID[entityID] != -1 && count < numberOfAverages)
                {
                    // Go to the next position
                    file.BaseStream.Seek(fPosPrevID[entityID], SeekOrigin.Begin);

                    // Read the header
                    if (entityID == ReadInt((int)FieldSize.Text))
                    {
                        fPosPrev = ReadLong((int)FieldSize.Text);
                        // Overwriting the previous pointer steps one chunk further back per
                        // iteration. The next pointer becomes the chunk just read, so a following
                        // forward read returns it again.
                        fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                        fPosNext = ReadLong((int)FieldSize.Text);
                        fPosNextID[entityID] = ReadLong((int)FieldSize.Text);
                        ReadLong((int)FieldSize.Text);

                        long fPosFrom = ReadLong((int)FieldSize.Text);
                        long fPosTo = ReadLong((int)FieldSize.Text);
                        int noOfRecordingsAveraged = ReadInt((int)FieldSize.Text);

                        // Skip selection storage
                        ReadString((int)FieldSize.Text);
                        ///////////////////////////////
                        int bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        var buffer = file.ReadBytes(bytes);
                        var meanValues = new T[bytes / typeSize];
                        Buffer.BlockCopy(buffer, 0, meanValues, 0, bytes);
                        ///////////////////////////////
                        ReadString((int)FieldSize.Text);
                        ///////////////////////////////
                        bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        buffer = file.ReadBytes(bytes);
                        var varianceValues = new T[bytes / typeSize];
                        Buffer.BlockCopy(buffer, 0, varianceValues, 0, bytes);
                        ///////////////////////////////

                        DataAverage<T> dataAverage = new DataAverage<T>(averageID, fPosFrom, fPosTo, (fPosNextID[entityID] == -1), meanValues, varianceValues, noOfRecordingsAveraged);
                        values.Add(dataAverage);
                        count++;
                    }
                    else
                        throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                            " (ID: " + averageID + ")");
                }
                // Chunks were collected newest first, so reversing returns them in chain order.
                values.Reverse();
            }
            return values;
        }


        /// <summary>
        /// Reads the next segment with the specified unit.
        /// </summary>
        /// <typeparam name="T">The type of the data in the segment.</typeparam>
        /// <param name="stream">The GUID of the stream.</param>
        /// <param name="segmentID">The id of the segment.</param>
        /// <param name="unit">For which the next segment is to be returned.</param>
        /// <param name="typeSize">Size of the type.</param>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct
        {
            // Skips segments whose Tag differs from unit, until one matches or the chain ends.
            DataSegment<T> dataSegment;
            do
            {
                dataSegment = ReadNextSegment<T>(stream, segmentID, typeSize);
            } while (dataSegment != null && dataSegment.Tag != unit);

            // look ahead for the following segment with the same unit
            DataSegment<T> nextSegment;
            // Reads ahead to the following segment with the same unit, to learn whether
            // dataSegment is the last of its unit.
            do
            {
                nextSegment = ReadNextSegment<T>(stream, segmentID, typeSize);
            } while (nextSegment != null && nextSegment.Tag != unit);

            if (nextSegment != null)
            {
                // Moves the cursor back with a forward, non-precise search at nextSegment's time
                // stamp, so the next call can return that segment again. The look-ahead therefore
                // consumes nothing beyond dataSegment.
                SetReaderPosition(currentRecordingID, stream, segmentID, nextSegment.TimeStamp);
                return dataSegment;
            }

            // No later segment of this unit exists: returns a copy of the found segment flagged
            // Last, even if further segments of other units follow.
            if (dataSegment != null)
                return new DataSegment<T>(dataSegment.SegmentID, dataSegment.TimeStamp, true, dataSegment.Segments, dataSegment.Tag);

            // No segment of this unit remains: a sentinel with ID -1, no data, tag -1 and Last
            // set.
            return new DataSegment<T>(-1, 0, true, null, -1);
        }
        /// <summary>
        /// Reads the next segment data vector.
        /// </summary>
        /// <typeparam name="T">The data type of the segment..</typeparam>
        /// <param name="stream">The stream id.</param>
        /// <param name="segmentID">The segment id.</param>
        /// <param name="typeSize">Size of the single data element.</param>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            // Parses one segment chunk: the header, then a per-item byte count, an item count, and
            // for each item an int ID plus its payload; files of version 15 and later end the
            // chunk with a tag.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
            DataSegment<T> values = null;

            long fPosCurrent = fPosNextID[entityID];
            long fPosBof = -1;

            if (fPosCurrent != fPosBof)
            {
                // Go to the next position
                file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                // Read the header
                if (entityID == ReadInt((int)FieldSize.Text))
                {
                    fPosPrev = ReadLong((int)FieldSize.Text);
                    fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                    fPosNext = ReadLong((int)FieldSize.Text);
                    fPosNextID[entityID] = ReadLong((int)FieldSize.Text);

                    long fPosTime = ReadLong((int)FieldSize.Text);
                    int bytes = CheckSize(ReadInt((int)FieldSize.Text));
                    // The item count is checked against the remaining bytes like a byte count,
                    // which bounds the loop.
                    int number = CheckSize(ReadInt((int)FieldSize.Text));

                    var dataDictionary = new Dictionary<int, T[]>();
                    // Every item payload has the same length, so one chunk of 3 items with 80
                    // bytes each takes 3 × (ID field + 80 bytes).
                    for (int i = 0; i < number; i++)
                    {
                        var id = ReadInt((int)FieldSize.Text);
                        byte[] buffer = file.ReadBytes(bytes);
                        var bufferT = new T[bytes / typeSize];
                        Buffer.BlockCopy(buffer, 0, bufferT, 0, bytes);
                        // Dictionary.Add throws ArgumentException if two items in one chunk share
                        // an ID.
                        dataDictionary.Add(id, bufferT);
                    }

                    var tag = 0;
                    // The tag field exists only from version 15; older chunks get tag 0, which
                    // ReadNextSegment with a unit then compares against.
                    if (FileHdr.FileVersion >= 15)
                    {
                        tag = ReadInt((int)FieldSize.Text);
                    }
                    values = new DataSegment<T>(segmentID, fPosTime, fPosNextID[entityID] == -1, dataDictionary, tag);
                }
                else
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                        " (ID: " + segmentID + ")");
            }
            return values;
        }

        /// <summary>
        /// Reads the specified amount of data from the current reader position moving forward or backward depending on parameter forward.
        /// </summary>
        /// <typeparam name="T">Kind of type</typeparam>
        /// <param name="stream">The stream id.</param>
        /// <param name="segmentID">The segment id.</param>
        /// <param name="typeSize">Size of the type.</param>
        /// <param name="numberOfSegments">The number of segments.</param>
        /// <param name="forward">if set to <c>true</c> [forward].</param>
        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            // Segment counterpart of ReadAverages, with the same rules for count, direction and
            // cursor movement.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
            var values = new List<DataSegment<T>>();

            int count = 0;
            long fPosCurrent;
            if (forward)
            {
                while (fPosNextID[entityID] != -1 && count < numberOfSegments)
                {
                    // Go to the next position
                    fPosCurrent = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                    // Read the header
                    if (entityID == ReadInt((int)FieldSize.Text))
                    {
                        fPosPrev = ReadLong((int)FieldSize.Text);
                        fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                        fPosNext = ReadLong((int)FieldSize.Text);
                        fPosNextID[entityID] = ReadLong((int)FieldSize.Text);

                        long fPosTime = ReadLong((int)FieldSize.Text);
                        int bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        int number = CheckSize(ReadInt((int)FieldSize.Text));
                        var dataDictionary = new Dictionary<int, T[]>();
                        for (int i = 0; i < number; i++)
                        {
                            var id = ReadInt((int)FieldSize.Text);
                            byte[] buffer = file.ReadBytes(bytes);
                            var bufferT = new T[bytes / typeSize];
                            Buffer.BlockCopy(buffer, 0, bufferT, 0, bytes);
                            dataDictionary.Add(id, bufferT);
                        }

                        // Same version rule for the trailing tag as in ReadNextSegment.
                        var tag = FileHdr.FileVersion >= 15 ? ReadInt((int)FieldSize.Text) : 0;
                        values.Add(new DataSegment<T>(segmentID, fPosTime, fPosNextID[entityID] == -1, dataDictionary, tag));
                        count++;
                    }
                    else
                        throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                            " (ID: " + segmentID + ")");
                }
            }
            else
            {
                while (fPosPrevID[entityID] != -1 && count < numberOfSegments)
                {
                    // Go to the next position
                    file.BaseStream.Seek(fPosPrevID[entityID], SeekOrigin.Begin);

                    // Read the header
                    if (entityID == ReadInt((int)FieldSize.Text))
                    {
                        fPosPrev = ReadLong((int)FieldSize.Text);
                        fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                        fPosNext = ReadLong((int)FieldSize.Text);
                        fPosNextID[entityID] = ReadLong((int)FieldSize.Text);

                        long fPosTime = ReadLong((int)FieldSize.Text);
                        int bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        int number = CheckSize(ReadInt((int)FieldSize.Text));

                        var dataDictionary = new Dictionary<int, T[]>();
                        for (int i = 0; i < number; i++)
                        {
                            var id = ReadInt((int)FieldSize.Text);
                            byte[] buffer = file.ReadBytes(bytes);
                            var bufferT = new T[bytes / typeSize];
                            Buffer.BlockCopy(buffer, 0, bufferT, 0, bytes);
                            dataDictionary.Add(id, bufferT);
                        }

                        var tag = FileHdr.FileVersion >= 15 ? ReadInt((int)FieldSize.Text) : 0;
                        values.Add(new DataSegment<T>(segmentID, fPosTime, fPosNextID[entityID] == -1, dataDictionary, tag));
                        count++;
                    }
                    else
                        throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                            " (ID: " + segmentID + ")");
                }
                // Restores chain order after walking backward.
                values.Reverse();
            }
            return values;
        }


        /// <summary>
        /// Reads the next event data vector.
        /// </summary>
        /// <typeparam name="T">The data type of the event.</typeparam>
        /// <param name="stream">The stream id.</param>
        /// <param name="eventID">The event id.</param>
        /// <param name="typeSize">Size of the single data element.</param>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            // Event chunks carry a time stamp index after the time stamp and before the byte
            // count; the rest matches ReadNextAnalog.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][eventID];
            DataEvent<T> values = null;

            var fPosCurrent = fPosNextID[entityID];
            long fPosBof = -1;

            if (fPosCurrent != fPosBof)
            {
                // Go to the next position
                file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                // Read the header
                if (entityID == ReadInt((int)FieldSize.Text))
                {
                    fPosPrev = ReadLong((int)FieldSize.Text);
                    fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                    fPosNext = ReadLong((int)FieldSize.Text);
                    fPosNextID[entityID] = ReadLong((int)FieldSize.Text);

                    long fPosTime = ReadLong((int)FieldSize.Text);
                    // Passed through to DataEvent unchanged.
                    long timeStampIndex = ReadLong((int)FieldSize.Text);
                    int bytes = CheckSize(ReadInt((int)FieldSize.Text));

                    byte[] buffer = file.ReadBytes(bytes);
                    var buff = new T[bytes / typeSize];
                    Buffer.BlockCopy(buffer, 0, buff, 0, bytes);

                    values = new DataEvent<T>(eventID, fPosTime, timeStampIndex, fPosNextID[entityID] == -1, buff);
                }
                else
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                        " (ID: " + eventID + ")");
            }
            return values;
        }

        /// <summary>
        /// Reads the next time stamp data vector.
        /// </summary>
        /// <param name="stream">The stream id.</param>
        /// <param name="timeStampID">The time stamp id.</param>
        /// <returns></returns>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            // Time stamp chunks come in three payload layouts chosen by file version; each
            // produces the same DataTimeStamp shape.
            var entityID = RecordingHdr[currentRecordingID].EntityMap[stream][timeStampID];
            DataTimeStamp values = null;

            var fPosCurrent = fPosNextID[entityID];
            long fPosBof = -1;

            if (fPosCurrent != fPosBof)
            {
                // Go to the next position
                file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                // Read the header
                if (entityID == ReadInt((int)FieldSize.Text))
                {
                    fPosPrev = ReadLong((int)FieldSize.Text);
                    fPosPrevID[entityID] = ReadLong((int)FieldSize.Text);
                    fPosNext = ReadLong((int)FieldSize.Text);
                    fPosNextID[entityID] = ReadLong((int)FieldSize.Text);

                    long fPosTime = ReadLong((int)FieldSize.Text);
                    long timeStampIndex = ReadLong((int)FieldSize.Text);

                    // Version 17 and later: a count of entries, each a raw Int64 followed by an
                    // Int32, read with the reader's little-endian primitives.
                    if (FileHdr.FileVersion >= 17)
                    {
                        // CheckSize compares the entry count, not its byte length, with the
                        // remaining bytes.
                        var bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        var buff = new TimeStamp[bytes];
                        for (int i = 0; i < bytes; i++)
                        {
                            // Both parts of each entry go into the TimeStamp.
                            buff[i] = new TimeStamp(file.ReadInt64(), file.ReadInt32());
                        }

                        values = new DataTimeStamp(timeStampID, fPosTime, timeStampIndex, fPosNextID[entityID] == -1, buff);
                    }
                    else if (FileHdr.FileVersion >= 15)
                    {
                        // Versions 15 and 16 use the same entry layout, but the Int32 part is read
                        // only to stay aligned and is replaced by 0.
                        var bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        var buff = new TimeStamp[bytes];
                        for (int i = 0; i < bytes; i++)
                        {
                            var value = file.ReadInt64();
                            file.ReadInt32();
                            buff[i] = new TimeStamp( value, 0);
                        }

                        values = new DataTimeStamp(timeStampID, fPosTime, timeStampIndex, fPosNextID[entityID] == -1, buff);
                    }
                    else
                    {
                        // Older files hold a byte count of packed Int64 values. For example, 24
                        // bytes give 3 stamps, each with 0 as its second part.
                        int bytes = CheckSize(ReadInt((int)FieldSize.Text));
                        var buildFromOldVersions = new TimeStamp[bytes / sizeof(Int64)];
                        var timeStampIndices = new Int64[bytes / sizeof(Int64)];
                        var buffer = file.ReadBytes(bytes);
                        // A byte count that is not a multiple of 8 leaves the array too small, and
                        // BlockCopy throws ArgumentException.
                        Buffer.BlockCopy(buffer, 0, timeStampIndices, 0, bytes);
                        for (int i = 0; i < bytes / sizeof(Int64); i++)
                        {
                            buildFromOldVersions[i] = new TimeStamp(timeStampIndices[i], 0);
                        }

                        values = new DataTimeStamp(timeStampID, fPosTime, timeStampIndex, fPosNextID[entityID] == -1, buildFromOldVersions);
                    }
                }
                else
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString() +
                                        " (ID: " + timeStampID + ")");
            }
            return values;
        }

        #region Extensions
        /// <summary>
        /// Gets the events of a specific type of event of a specific recording.
        /// </summary>
        /// <typeparam name="T">The data type</typeparam>
        /// <param name="eventID">The event id.</param>
        /// <seealso cref="int"/>.
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream"> id of event stream.</param>
        /// <returns>A list of events, empty if no event found.</returns>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            // Returns all events of the entity in chain order, or an empty list.
            var events = new List<DataEvent<T>>();
            // Checks the whole recording span from 0 to Duration, which in effect only tests that
            // the file is open and the recording, stream and ID exist.
            if (!IsChannelAvailable(recording, stream, eventID, 0, RecordingHdr[recording].Duration))
                return events;
            // The entity check accepts any stream type, so this line confines the method to event
            // streams.
            if (!RecordingHdr[recording].EventStreams.ContainsKey(stream)) return events;

            // The element size comes from the event's description, so T must match its raw data
            // type.
            var typeSingleItem = RecordingHdr[recording].EventStreams[stream].Entities.GetItem(eventID).RawDataBytes;
            // Points the cursor at the first chunk. If there is none, the cursor is -1 and the
            // first read returns null.
            SetReaderPosition(recording, stream, eventID);
            // Ends on the first null or on the chunk flagged Last.
            while (true)
            {
                var  dataEvent = this.ReadNextEvent<T>(stream, eventID, typeSingleItem);
                if (dataEvent == null) break;
                events.Add(dataEvent);
                if (dataEvent.Last) break;
            }

            return events;
        }

        /// <summary>
        /// Gets the time stamps of a specific time stamp id of a specific recording.
        /// </summary>
        /// <param name="timeStampID">The time stamp id.</param>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <returns>An array of time stamps, empty if no time stamp found.</returns>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            // Collects every stamp of the entity into one array, or returns an empty array.
            var timeStamps = new List<TimeStamp>();
            if (!HasEntityID(recording, stream, timeStampID))
                return timeStamps.ToArray();
            // Restricts the method to time stamp streams.
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return timeStamps.ToArray();

            // Starts at the entity's first chunk, so the whole chain is read.
            SetReaderPosition(recording, stream, timeStampID);
            while (true)
            {
                var dc = ReadNextTimeStamp(stream, timeStampID);
                if (dc == null) break;
                timeStamps.AddRange(dc.TimeStamps);
                if (dc.Last) break;
            }
            return timeStamps.ToArray();
        }

        /// <summary>
        /// Gets the time stamps of a specific time stamp id, of a specified recording and in a given time frame.
        /// </summary>
        /// <param name="timeStampID">The time stamp id.</param>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="from">The from [µs].</param>
        /// <param name="to">The to [µs].</param>
        /// <returns>An array of time stamps in given time frame, empty if no time stamp found.</returns>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            // Range variant: the cursor is placed by time at from, and stamps are cut at to.
            var timeStamps = new List<TimeStamp>();
            // from must lie in [0, Duration) and not exceed to, while to may extend past Duration.
            if (!IsChannelStartAvailable(recording, stream, timeStampID, from, to))
                return timeStamps.ToArray();
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return timeStamps.ToArray();

            // A false result means no chunk contains or follows from, and the empty array is
            // returned.
            bool firstRead = SetReaderPosition(recording, stream, timeStampID, from);
            DataTimeStamp dc = null;
            while (firstRead)
            {
                dc = ReadNextTimeStamp(stream, timeStampID);
                if (dc == null) break;

                // Once a chunk's To reaches to, only its stamps earlier than to are kept and
                // reading stops. For example, with to = 1000 and a chunk To of 1200 holding 900
                // and 1100, only 900 is kept.
                if (dc.To >= to)
                {
                    timeStamps.AddRange(dc.TimeStamps.Where(ts => ts.Timestamp < to));
                    break;
                }

                timeStamps.AddRange(dc.TimeStamps);
                if (dc.Last) break;
            }
            return timeStamps.ToArray();
        }

        /// <summary>
        /// Gets the time stamps of a specific time stamp id, of a specified recording and in a given time frame.
        /// </summary>
        /// <param name="timeStampID">The time stamp id.</param>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="from">The from [µs].</param>
        /// <param name="to">The to [µs].</param>
        /// <param name="dispatchTo">The to [µs] to stop reading.</param>
        /// <param name="stopAtDispatchTo">Return null if no event exists between from and dispatchTo.</param>
        /// <returns>The time stamps or null if no time stamp found or an event (see parameter to) at which dispatchTo could be applied is found.</returns>
        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            // Only stream membership is checked here. Recording and ID are validated by the
            // positioning call, which returns false for unknown ones.
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return null;

            DataTimeStamp chunk = null;
            var timeStamps = new List<TimeStamp>();
            var chunkTimeStamps = new List<TimeStamp>();
            // With stopAtDispatchTo the earlier of to and dispatchTo bounds the read. For example,
            // to = 5000 and dispatchTo = 3000 give 3000.
            long actualTo = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            // If positioning fails, chunk stays null and the null branch below decides the result.
            if (SetReaderPosition(recording, stream, timeStampID, @from))
                while (true)
                {
                    chunk = ReadNextTimeStamp(stream, timeStampID);
                    if (chunk == null) break;
                    // The chunk reaching actualTo contributes only stamps below it and ends the
                    // loop.
                    if (chunk.To >= actualTo)
                    {
                        timeStamps.AddRange(chunk.TimeStamps.Where(ts => ts.Timestamp < actualTo));
                        break;
                    }

                    // Reused per chunk to hold the stamps that are not earlier than from.
                    chunkTimeStamps.Clear();
                    foreach (var ts in chunk.TimeStamps)
                    {
                        // The first chunk may start before from, because the search returns the
                        // chunk containing from, so earlier stamps are dropped here.
                        if (ts.Timestamp < @from) continue;
                        chunkTimeStamps.Add(ts);
                    }
                    if (chunkTimeStamps.Count > 0)
                        timeStamps.AddRange(chunkTimeStamps.ToArray());
                    if (chunk.Last) break;
                }

            // A null chunk means the last read found nothing; otherwise the loop ended on the
            // limit or on Last.
            if (chunk == null)
            {
                // Stamps gathered before the chain ran out are returned as a final packet reaching
                // to Duration.
                if (timeStamps.Count > 0)
                {
                    return new DataTimeStamp(
                        timeStampID, 
                        @from, 
                        RecordingHdr[recording].Duration, 
                        true,
                        timeStamps.ToArray());
                }
                // Nothing was read in range.
                return null;
            }

            bool isLast;
            // When dispatchTo falls at or before to, the dispatch point ends this request, so the
            // chunk and the result are marked last.
            if (stopAtDispatchTo && (dispatchTo <= to))
            {
                // SetLast changes the chunk object itself, not only this result.
                chunk.SetLast();
                isLast = true;
            }
            else
            {
                // Otherwise Last is inherited only when the chunk's final stamp was kept. A chunk
                // cut at actualTo leaves stamps for a later request, so the result is not last.
                if (timeStamps.Any() &&
                    timeStamps.Last() == chunk.TimeStamps.Last())
                {
                    isLast = chunk.Last;
                }
                else
                {
                    isLast = false;
                }
            }

            // A last packet reaches to the recording's Duration; otherwise it ends at actualTo,
            // where the next request can start.
            return new DataTimeStamp (
                timeStampID, 
                @from, 
                isLast ? RecordingHdr[recording].Duration : actualTo, 
                isLast, 
                timeStamps.ToArray());
        }


        /// <summary>
        /// Runs GetDataEvents for each ID with the same limits, keyed by event ID. Values may be
        /// null, and a repeated ID makes Add throw ArgumentException.
        /// </summary>
        public Dictionary<int, List<DataEvent<int>>> GetAllDataEvents(int recording, Guid guid, List<int> eventIDs, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            var all = new Dictionary<int, List<DataEvent<int>>>();
            foreach (var eventID in eventIDs)
            {
                all.Add(eventID, GetDataEvents(recording, guid, eventID, from, to, dispatchTo, stopAtDispatchTo));
            }
            return all;
        }
        /// <summary>
        /// Gets the events of a specific type of event of a specific recording in a specific time frame.
        /// </summary>
        /// <param name="eventID">The event id.</param>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="from">The from [samples].</param>
        /// <param name="to">The to[samples].</param>
        /// <param name="dispatchTo">The to[samples] to stop reading.</param>
        /// <param name="stopAtDispatchTo">Return null if no event exists between from and dispatchTo.</param>
        /// <returns>
        /// The event or null if no event found or an event (see parameter to) at which dispatchTo could be applied is found.
        /// </returns>
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            // Null here means the stream is not an event stream. Null is also returned below when
            // positioning fails, while an empty list means nothing lay in range.
            if (!RecordingHdr[recording].EventStreams.ContainsKey(stream)) return null;
            List<DataEvent<int>> events = null;
            // Same limit rule as GetDataTimeStamp: with stopAtDispatchTo the earlier of to and
            // dispatchTo.
            long actualTo = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            // Positions the event cursor at the first event at or after from.
            if (SetReaderPosition(recording, stream, eventID, from))
            {
                events = new List<DataEvent<int>>();
                while (true)
                {
                    // Payloads are read as int with a fixed element size of 4 bytes.
                    var dataEvent = this.ReadNextEvent<int>(stream, eventID, 4);
                    // The first event at or beyond actualTo is read but not kept, and it ends the
                    // loop.
                    if (dataEvent == null || dataEvent.TimeStamp >= actualTo) break;
                    events.Add(dataEvent);
                    if (dataEvent.Last) break;
                }
            }

            // When the dispatch point cuts the request, the last kept event is marked last so
            // consumers know no more follow.
            if(stopAtDispatchTo && events != null && events.Count > 0 && (dispatchTo <= to))
                events.Last().SetLast();
                             
            return events;
        }

        /// <summary>
        /// Gets the segments of a specific type of segments of a specific recording in a specific time frame.
        /// </summary>
        /// <param name="segmentID">The segment id.</param>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="from">The from [samples].</param>
        /// <param name="to">The to[samples].</param>
        /// <param name="dispatchTo">The to[samples] to stop reading.</param>
        /// <param name="stopAtDispatchTo">Return null if no event exists between from and dispatchTo.</param>
        /// <returns>
        /// The segments or null if no segment found or an segment (see parameter to) at which dispatchTo could be applied is found.
        /// </returns>
        public (bool success, List<DataSegment<int>> meanAndVariance) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            // The out flag reports whether a segment at or after to was met, which tells the
            // caller that data continues past this window.
            segmentWithTimestampLargerThanToExits = false;
            // Non-segment streams yield success with a null list.
            if (!RecordingHdr[recording].SegmentStreams.ContainsKey(stream)) return (true, null);
            var segments = new List<DataSegment<int>>();

            var success = false;
            // The segment search starts at the first chunk whose time stamp is at or after from.
            if (SetReaderPosition(recording, stream, segmentID, from))
            {
                while (true)
                {                    
                    var dataSegment = this.ReadNextSegment<int>(stream, segmentID, 4);
                    if (dataSegment == null) break;
                    // A segment at or after to is read but not kept, and it ends the loop.
                    if(dataSegment.TimeStamp >= to)
                    {
                        segmentWithTimestampLargerThanToExits = true;
                        break;
                    }
                    if (!stopAtDispatchTo)
                    {
                        segments.Add(dataSegment);
                    }
                    else
                    {
                        // With dispatch active, a segment at or after dispatchTo ends the loop
                        // without setting the out flag. For example, with to = 1000, dispatchTo =
                        // 500 and segments at 100 and 600, only 100 is kept.
                        if (dataSegment.TimeStamp >= dispatchTo) break;
                        segments.Add(dataSegment);
                    }
                    if (dataSegment.Last) break;
                }
            }
            
            // success is true only when dispatch applies, that is when stopAtDispatchTo is set and
            // dispatchTo ≤ to; the last kept segment is then flagged.
            if (stopAtDispatchTo && dispatchTo <= to)
            {
                success = true;
                if (segments.Count > 0)
                    segments.Last().SetLast();
            }


            // An empty result is reported as a null list, with success decided above.
            if (segments.Count == 0)
                return (success, null);

            return (success, segments);
        }

        /// <summary>
        /// Gets the averages of a specific type of averages of a specific recording in a specific time frame.
        /// </summary>
        /// <param name="segmentID">The segment id.</param>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="from">The from [samples].</param>
        /// <param name="to">The to[samples].</param>
        /// <param name="dispatchTo">The to[samples] to stop reading.</param>
        /// <param name="stopAtDispatchTo">Return null if no event exists between from and dispatchTo.</param>
        /// <returns>
        /// The averages or null if no segment found or an segment (see parameter to) at which dispatchTo could be applied is found.
        /// </returns>
        public (bool success, List<DataAverage<int>> averages) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            // Average counterpart of GetDataSegment, with the same result and out-flag rules.
            segmentWithTimestampLargerThanToExits = false;
            if (!RecordingHdr[recording].SegmentStreams.ContainsKey(stream)) return (true, null);
            var averages = new List<DataAverage<int>>();

            var success = false;
            if (SetReaderPosition(recording, stream, segmentID, from))
            {
                // Scaled by 1000 just like the value passed to the segment search, so window
                // comparisons use the same shifted time as positioning.
                long preInterval = RecordingHdr[recording].SegmentStreams[stream].Entities.GetItem(segmentID).PreInterval * 1000;
                while (true)
                {
                    var dataAverage = ReadNextAverage<int>(stream, segmentID, 4);
                    if (dataAverage == null) break;
                    // An average counts as beyond to when its From plus the pre-interval reaches
                    // to. For example, with From = 4000, preInterval = 1000 and to = 5000, it is
                    // excluded.
                    if(dataAverage.From + preInterval >= to)
                    {
                        segmentWithTimestampLargerThanToExits = true;
                        break;
                    }
                    if (!stopAtDispatchTo)
                    {
                        averages.Add(dataAverage);
                    }
                    else
                    {
                        // Same shifted comparison against dispatchTo.
                        if (dataAverage.From + preInterval >= dispatchTo) break;
                        averages.Add(dataAverage);
                    }
                    if (dataAverage.Last)
                    {
                        break;
                    }
                }
            }

            // Same success and last-flag rule as GetDataSegment.
            if (stopAtDispatchTo && dispatchTo <= to)
            {
                success = true;
                if (averages.Count > 0)
                    averages.Last().SetLast();
            }


            if (averages.Count == 0)
                return (success, null);

            return (success, averages);
        }

        /// <summary>
        /// Gets the channel data.
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="channelIDs">The channel ids.</param>
        /// <param name="from">[µs] </param>
        /// <param name="to">[µs]</param>
        /// <returns>
        /// A tuple (Dictionary&lt;long, T[]&gt; for each channel requested.
        /// </returns>
        public Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recording, Guid stream, IEnumerable<int> channelIDs, long from, long to) where T : struct
        {
            // Reads several analog channels over [from, to) and returns, for each channel, runs of
            // contiguous samples keyed by the time of their first sample.
            var data = new Dictionary<int, Dictionary<long, T[]>>();
            // Turns the IDs into an array once, so the checks and loops below do not enumerate the
            // source again.
            var channelIDsArray = channelIDs as int[] ?? channelIDs.ToArray();
            // If any requested channel fails the range check, the result is empty for all of them.
            if (channelIDsArray.Any(chan => !IsChannelStartAvailable(recording, stream, chan, from, to)))
                return data;
            // Only analog streams have the per-channel tick and byte size used below.
            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream)) return data;

            // Per-channel state, all keyed by channel ID: collected values, channel description,
            // first and end index into the current chunk, time span of the current and previous
            // chunk, start time of the open run, and the current chunk.
            var values = new Dictionary<int, List<T>>();
            var infoChannel = new Dictionary<int, InfoChannel>();
            var dataOffset = new Dictionary<int, int>();
            var dataLast = new Dictionary<int, int>();
            var chunkFrom = new Dictionary<int, long>();
            var chunkTo = new Dictionary<int, long>();
            var previousChunkTo = new Dictionary<int, long>();
            var actualFrom = new Dictionary<int, long>();
            var dataChunk = new Dictionary<int, DataChunk<T>>();
            // Channels finished during a pass are collected here and removed after the foreach,
            // since a HashSet cannot change while it is enumerated.
            var toDelete = new HashSet<int>();
            // Channels whose chain ran out before reaching from; they are left out of the second
            // phase.
            var endedChannels = new HashSet<int>();
            // Channels still active in the current phase.
            var remaining = new HashSet<int>();

            foreach (var chan in channelIDsArray)
            {
                data[chan] = new Dictionary<long, T[]>();
                values[chan] = new List<T>();
                infoChannel[chan] = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(chan);
                dataOffset[chan] = 0;
                dataLast[chan] = 0;
                chunkFrom[chan] = 0;
                chunkTo[chan] = 0;
                previousChunkTo[chan] = 0;
                actualFrom[chan] = 0;
                dataChunk[chan] = null;
            }

            // channels to analyzed in the next loop
            foreach (var chan in channelIDsArray)
                remaining.Add(chan);

            // Positions every entity of the stream, not only the requested ones, and the result is
            // ignored. Channels that end up with no chunk return null on the first read.
            SetReaderPosition(recording, stream, from);

            // read chunks of each channel until the chunk containing "from" is reached
            do
            {
                // Phase one: keeps reading each channel until it holds the chunk that contains
                // from or lies after it.
                foreach (var chan in remaining)
                {
                    var info = infoChannel[chan];
                    dataChunk[chan] = this.ReadNextAnalog<T>(stream, chan, info.RawDataBytes);
                    if (dataChunk[chan] == null)
                    {
                        toDelete.Add(chan);
                        endedChannels.Add(chan);
                        continue;
                    }
                    chunkFrom[chan] = dataChunk[chan].TimeStamp;
                    // The chunk's end is its start plus sample count times tick. For example, a
                    // start of 1000 with 500 samples and tick 100 ends at 51000, exclusive.
                    chunkTo[chan] = dataChunk[chan].TimeStamp + (long)dataChunk[chan].Data.Length * info.Tick;
                    actualFrom[chan] = chunkFrom[chan];
                    // The chunk reaches past from, so this channel is done with phase one.
                    if (from < chunkTo[chan])
                    {
                        toDelete.Add(chan);
                    }
                }
                // Phase one repeats until every channel has a chunk or has ended.
                if(toDelete.Count > 0)
                {
                    remaining.ExceptWith(toDelete);
                    toDelete.Clear();
                }
            } while (remaining.Count > 0);

            // Phase two uses all requested channels except those that ran out in phase one.
            foreach (var chan in channelIDsArray)
                remaining.Add(chan);
            // Ended channels keep their empty dictionaries in the result.
            remaining.ExceptWith(endedChannels);

            
            // At position from find start value index and the to value index
            while (true)
            {
                foreach (var chan in remaining)
                {
                    var info = infoChannel[chan];

                    // Only a chunk that starts before from gets a nonzero start index. For
                    // example, with chunk start 1000, tick 100 and from 1250, the index is 2 and
                    // the run starts at 1200, the sample time rounded down.
                    if (from > chunkFrom[chan] && from < chunkTo[chan])
                    {
                        dataOffset[chan] = (int)((from - chunkFrom[chan])
                                           / info.Tick);
                        actualFrom[chan] = chunkFrom[chan] + dataOffset[chan] * info.Tick;
                    }
                    else
                    {
                        dataOffset[chan] = 0;
                    }
                    // This can happen only on the first chunk, before any values were gathered,
                    // because later chunks starting at or after to are caught further down.
                    if (to < chunkFrom[chan])
                    {
                        toDelete.Add(chan);
                        continue;
                    }
                    else if (to > chunkFrom[chan] && to < chunkTo[chan])
                    {
                        // Exclusive end index inside the chunk. For example, with chunk start
                        // 1000, tick 100 and to 1350, the index is 3, so the samples at 1000, 1100
                        // and 1200 are taken.
                        dataLast[chan] = (int)((to - dataChunk[chan].TimeStamp)
                                         / info.Tick);
                    }
                    else
                    {
                        // When to lies at or beyond the chunk's end, or exactly at its start, the
                        // whole rest of the chunk is taken.
                        dataLast[chan] = dataChunk[chan].Data.Length;
                    }


                    // The copy runs from the start index up to the end index, sample by sample,
                    // into the channel's open run.
                    for (int i = dataOffset[chan]; i < dataLast[chan]; i++)
                    {
                        values[chan].Add(dataChunk[chan].Data[i]);
                    }

                    // The entity's final chunk closes the open run and finishes the channel.
                    if (dataChunk[chan].Last) // only one chunk in actual interval
                    {
                        data[chan].Add(actualFrom[chan], values[chan].ToArray());
                        values[chan].Clear();
                        toDelete.Add(chan);
                        continue;
                    }

                    // Kept so the next chunk's start can be compared with this chunk's end to
                    // detect a gap.
                    previousChunkTo[chan] = chunkTo[chan];
                    dataChunk[chan] = this.ReadNextAnalog<T>(stream, chan, info.RawDataBytes);
                    if(dataChunk[chan] == null)
                    {
                        data[chan].Add(actualFrom[chan], values[chan].ToArray());
                        values[chan].Clear();
                        toDelete.Add(chan);
                        continue;
                    }

                    chunkFrom[chan] = dataChunk[chan].TimeStamp;
                    chunkTo[chan] = dataChunk[chan].TimeStamp + (long)dataChunk[chan].Data.Length * info.Tick;

                    // The next chunk lies at or after to, so the open run is stored and the
                    // channel finishes without using that chunk.
                    if (to <= chunkFrom[chan])
                    {
                        data[chan].Add(actualFrom[chan], values[chan].ToArray());
                        values[chan].Clear();
                        toDelete.Add(chan);
                        continue;
                    }
                    // A gap between chunks closes the open run. A following chunk that starts
                    // exactly at the previous end simply continues it.
                    if (previousChunkTo[chan] < chunkFrom[chan])
                    {
                        // If a run already exists under the same start time, the new values are
                        // appended to it and the channel stops.
                        if(data[chan].ContainsKey(actualFrom[chan]))
                        {
                            var newValues = data[chan][actualFrom[chan]].Concat(values[chan].ToArray()).ToArray();
                            data[chan][actualFrom[chan]] = newValues;

                            toDelete.Add(chan); 
                            values[chan].Clear();
                        }
                        else
                        {
                            // Stores the run and starts a new one at the chunk after the gap.
                            data[chan].Add(actualFrom[chan], values[chan].ToArray());
                            values[chan].Clear();
                            actualFrom[chan] = chunkFrom[chan];
                        }
                    }    
                    else if(previousChunkTo[chan] > chunkFrom[chan])
                    {
                        // Overlapping chunks are only logged, and their values keep flowing into
                        // the same run.
                        System.Diagnostics.Trace.TraceError("Timestamps of channel {0} not in order: prev to: {1}, current from: {2}", chan, previousChunkTo[chan], chunkFrom[chan]);
                    }
                    
                }
                // Finished channels leave the set between passes, and the loop ends when none
                // remain.
                if(toDelete.Count > 0)
                {
                    remaining.ExceptWith(toDelete);
                    toDelete.Clear();
                }
                if (remaining.Count == 0) break;
            }

            return data;
        }


        /// <summary>
        /// Reads the raw data chunks for one channel in the given time frame from file into a 
        /// dictionary with start timestaps as keys.
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="channelID">The id of the channel.</param>
        /// <param name="from">The start frame in µsecs relative to the start of the recording.</param>
        /// <param name="to">The end frame in µsecs relative to the start of the recording.</param>
        /// <returns>
        /// The raw data in the time frame. Empty when channel was not found.
        /// </returns>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            // Single-channel version of the range read: runs of contiguous samples in [from, to),
            // keyed by the time of each run's first sample.
            var data = new Dictionary<long, T[]>();
            // Same range rule as GetTimeStamps: from must lie before Duration, while to may exceed
            // it.
            if (!IsChannelStartAvailable(recording, stream, channelID, from, to))
                return data;
            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream)) return data;

            var values = new List<T>();
            var infoChannel = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);

            long chunkFrom, chunkTo;
            long actualFrom = 0;
            // Positioning by time below returns false when no chunk contains or follows from, and
            // the result is then empty.
            DataChunk<T> dataChunk = null;
            //define first chunk to read
            if (!SetReaderPosition(recording, stream, channelID, from)) return data;

            // read chunks until the data chunk to be read contains the data asked for by 
            // the parameter "from"
            do
            {
                // Reads forward while from lies beyond the chunk's end. A chunk ending exactly at
                // from is kept here, and the index logic below then takes nothing from it.
                dataChunk = this.ReadNextAnalog<T>(stream, channelID, infoChannel.RawDataBytes);

                // Chain ended before reaching from.
                if (dataChunk == null) return data;

                chunkFrom = dataChunk.TimeStamp;
                // Exclusive end time, worked as in the multi-channel overload.
                chunkTo = dataChunk.TimeStamp + (long)dataChunk.Data.Length * infoChannel.Tick;
                actualFrom = chunkFrom;
            } while (from > chunkTo );

            // read the data chunks from the first chunk until the last
            while (true)
            {
                #region calc indices for data insert
                int dataOffset, dataLast;
                // Only the first chunk can start before from, so later chunks start at index 0.
                if ((from > chunkFrom) && (from < chunkTo))
                {
                    dataOffset = (int)((from - chunkFrom)
                                       / infoChannel.Tick);
                    actualFrom = chunkFrom + dataOffset * infoChannel.Tick;
                }
                else
                {
                    dataOffset = 0;
                }

                // Reachable only on the first chunk, since later chunks starting at or after to
                // end the loop further down; the dictionary is then returned empty.
                if (to < chunkFrom)
                {
                    break;
                }

                // Exclusive end index: with to = 1350, chunk start 1000 and tick 100, samples 0, 1
                // and 2 are taken.
                if (to > chunkFrom && to < chunkTo)
                {
                    dataLast = (int)((to - dataChunk.TimeStamp) / infoChannel.Tick);
                }
                else
                {
                    // Takes the whole chunk when to lies at or beyond its end, or exactly at its
                    // start.
                    dataLast = dataChunk.Data.Length;
                }

                #endregion
                for (int i = dataOffset; i < dataLast; i++)
                {
                    values.Add(dataChunk.Data[i]);
                }

                // The entity's final chunk ends the run and the read.
                if (dataChunk.Last) // only one chunk in actual interval
                {
                    data.Add(actualFrom, values.ToArray());
                    break;
                }

                // Compared with the next chunk's start to detect gaps or overlaps.
                var previousChunkTo = chunkTo;


                // read next chunk
                dataChunk = this.ReadNextAnalog<T>(stream, channelID, infoChannel.RawDataBytes);
                // The chain ended without a Last flag, so the gathered run is stored and the read
                // ends.
                if (dataChunk == null)
                {
                    data.Add(actualFrom, values.ToArray());
                    break;
                }
                chunkFrom = dataChunk.TimeStamp;
                chunkTo = dataChunk.TimeStamp + (long)dataChunk.Data.Length * infoChannel.Tick;
                // The next chunk starts at or after to, so none of its samples belong to the
                // request.
                if (to <= chunkFrom)
                {
                    data.Add(actualFrom, values.ToArray());
                    break;
                }

                // For example, a chunk covering 0 to 1000 followed by one starting at 1500 stores
                // key 0 and opens key 1500. Overlapping chunks also start a new run here.
                if (previousChunkTo != chunkFrom) // there are gaps where no value was recorded: start new vector
                {
                    data.Add(actualFrom, values.ToArray());
                    values = new List<T>();
                    actualFrom = chunkFrom;
                }
            }

            return data;
        }

        /// <summary>
        /// Gets the raw data chunks for one channel from file into a 
        /// dictionary with start timestaps as keys. 
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="channelID">The id of the channel.</param>
        /// <returns>
        /// The raw data. Empty when channel was not found.
        /// </returns>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            // Reads the whole channel from its first chunk, split into runs at every discontinuity
            // between chunks.
            var data = new Dictionary<long, T[]>();
            // No range check is done here, only that the file is open and the entity exists.
            if (!HasEntityID(recording, stream, channelID))
                return data;
            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream)) return data;

            var values = new List<T>();
            var infoChannel = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);
            long chunkFrom = 0, chunkTo = 0, actualFrom = 0;

            DataChunk<T> dataChunk = null;
            // Points the cursor at the entity's first chunk; false means the entity has no chunks.
            if (!SetReaderPosition(recording, stream, channelID)) return data;
            // If the cursor were -1 this returns null, giving an empty result.
            dataChunk = this.ReadNextAnalog<T>(stream, channelID, infoChannel.RawDataBytes);
            if (dataChunk == null) return data;

            chunkFrom = dataChunk.TimeStamp;
            chunkTo = dataChunk.TimeStamp + (long)dataChunk.Data.Length * infoChannel.Tick;
            actualFrom = chunkFrom;

            while (true)
            {
                // Whole chunks are appended, since no range is involved.
                values.AddRange(dataChunk.Data);
                if (dataChunk.Last) // only one chunk in actual interval
                {
                    data.Add(actualFrom, values.ToArray());
                    break;
                }

                // Kept to compare with the next chunk's start.
                var previousChunkTo = chunkTo;

                dataChunk = this.ReadNextAnalog<T>(stream, channelID, infoChannel.RawDataBytes);
                if (dataChunk == null)
                {
                    data.Add(actualFrom, values.ToArray());
                    break;
                }
                chunkFrom = dataChunk.TimeStamp;
                chunkTo = dataChunk.TimeStamp + (long)dataChunk.Data.Length * infoChannel.Tick;
                // A chunk that does not start exactly at the previous end opens a new run under
                // its own start time.
                if (previousChunkTo != chunkFrom)
                {
                    data.Add(actualFrom, values.ToArray());
                    // ToArray made a copy, so clearing the list for reuse leaves the stored array
                    // intact.
                    values.Clear();
                    actualFrom = chunkFrom;
                }
            }

            return data;
        }

        /// <summary>
        /// Gets the raw data of a specified frame stream and frame ID from the start to the end of record. 
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="frameID">The id of the frame at which the data should be read.</param>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            // Covers the recording from 0 to its Duration.
            return GetFrameData<T>(recording, stream, frameID, 0, RecordingHdr[recording].Duration);
        }

        /// <summary>
        /// Gets the raw data of a specified frame stream and frame ID within a specified time frame.
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="frameID">The id of the frame at which the data should be read.</param>
        /// <param name="from">The from [µs].</param>
        /// <param name="to">The to [µs].</param>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            // An empty packet is returned when any check or the positioning fails.
            var frameDictionary = new Dictionary<int, DataChunk<T>>();
            RawDataPacket<T> packet = new RawDataPacket<T>(0, 0, frameDictionary);

            // Unlike the analog readers, to must not exceed Duration here.
            if (!IsChannelAvailable(recording, stream, frameID, from, to))
                return packet;
            if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream)) return packet;

            var infoF = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
            // The number of frames to read follows from the tick. For example, from 0 to 1,000,000
            // with tick 40,000 gives 25 frames; a zero tick throws DivideByZeroException.
            var numFrames = (to - from) / infoF.Tick;
            // Starts as a default chunk, so the packet's end time below can be taken even when no
            // frame was read.
            DataChunk<T> dataChunk = new DataChunk<T>();
            // The frame search places the cursor at the first frame at or after from.
            if (!SetReaderPosition(recording, stream, frameID, from))
                return packet;

            int i = 0;
            while (i < numFrames)
            {
                // Stops early when the chain ends before the computed frame count is reached.
                var nextChunk = this.ReadNextAnalog<T>(stream, frameID, infoF.RawDataBytes);
                if (nextChunk == null) break;
                dataChunk = nextChunk;
                // Keys are 0, 1, 2 and so on in read order, not time stamps.
                frameDictionary.Add(i, dataChunk);
                i++;
            }

            // The packet spans from the requested start to the time stamp of the last frame read.
            packet = new RawDataPacket<T>(from, dataChunk.TimeStamp, frameDictionary);
            return packet;
        }

        /// <summary>
        /// Gets the raw data of a specified frame stream and frame ID from the start of the record to the end of record. 
        /// Returns only the data of a specified frame channel index
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="frameID">The id of the frame at which the data should be read.</param>
        /// <param name="frameChannelIndex">The index of the channel (element) in the frame</param>
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            // Covers the recording from 0 to its Duration.
            return GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, 0, RecordingHdr[recording].Duration);
        }

        /// <summary>
        /// Gets the raw data of a specified frame stream and frame ID within a specified time frame. 
        /// Returns only the data of a specified frame channel index
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="stream">The id of the stream.</param>
        /// <param name="frameID">The id of the frame at which the data should be read.</param>
        /// <param name="frameChannelIndex">The index of the channel (element) in the frame</param>
        /// <param name="from">The from [µs].</param>
        /// <param name="to">The to [µs].</param>
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            // Picks one element out of each frame and groups the values by frame time stamp, so
            // frames sharing a time stamp end up in one array.
            var timestampValue = new Dictionary<long, T[]>();
            if (!IsChannelAvailable(recording, stream, frameID, from, to))
                return timestampValue;
            if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
                return timestampValue;

            var values = new List<T>();
            var infoF = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);

            // The result is ignored; an exhausted cursor makes the next read return null.
            SetReaderPosition(recording, stream, frameID, from);
            // No frame at all gives an empty dictionary.
            DataChunk<T> dataChunk = this.ReadNextAnalog<T>(stream, frameID, infoF.RawDataBytes);
            if (dataChunk == null) return timestampValue;
            var timestamp = dataChunk.TimeStamp;
            while (true)
            {
                // frameChannelIndex must be inside the frame's data; otherwise
                // IndexOutOfRangeException is thrown.
                values.Add(dataChunk.Data[frameChannelIndex]);
                long oldTimestamp = dataChunk.TimeStamp;
                dataChunk = this.ReadNextAnalog<T>(stream, frameID, infoF.RawDataBytes);
                if (dataChunk == null)
                {
                    timestampValue.Add(timestamp, values.ToArray());
                    break;
                }
                // A changed time stamp closes the current group. For example, stamps 0, 0 and 40
                // give key 0 with two values, then key 40.
                if (oldTimestamp != dataChunk.TimeStamp)
                {
                    timestampValue.Add(timestamp, values.ToArray());
                    values = new List<T>();
                    timestamp = dataChunk.TimeStamp;
                }
                // The first frame at or after to is not added; the group closed just before it has
                // already been stored.
                if (dataChunk.TimeStamp >= to) break;
            }
            return timestampValue;
        }
        #endregion

        #region Internal stuff
        /// <summary>
        /// Determines whether there is an entityID for the specified stream Guid.
        /// </summary>
        /// <param name="recording">The recording.</param>
        /// <param name="stream">The stream.</param>
        private bool HasEntityID(int recording, Guid stream)
        {
            // Used by the first-chunk positioning overloads: file open, recording known, and
            // stream present in the entity map.
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;
            return true;
        }

        /// <summary>
        /// Determines whether there is an entityID for the specified stream Guid and entity ID.
        /// </summary>
        /// <param name="recording">The recording.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The ID.</param>
        private bool HasEntityID(int recording, Guid stream, int id)
        {
            // Adds the check that the stream maps this ID to an entity.
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;
            if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                return false;
            return true;
        }

        /// <summary>
        /// Range check requiring the whole window inside the recording. With Duration 10,000, the
        /// window 0 to 10,000 passes and 0 to 10,001 fails.
        /// </summary>
        private bool IsChannelAvailable(int recording, Guid stream, int id, long from, long to)
        {
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;
            if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                return false;
            if (from < 0)
                return false;
            if (from > to)
                return false;
            // The upper bound here applies to to.
            if (RecordingHdr[recording].Duration < to)
                return false;

            return true;
        }

        /// <summary>
        /// Range check that only needs the start inside the recording. With Duration 10,000, the
        /// window 9,999 to 20,000 passes, while a start of 10,000 fails.
        /// </summary>
        private bool IsChannelStartAvailable(int recording, Guid stream, int id, long from, long to)
        {
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;
            if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                return false;
            if (from < 0)
                return false;
            if (from > to)
                return false;
            // The upper bound here applies to from, exclusively.
            if (RecordingHdr[recording].Duration <= from)
                return false;

            return true;
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        private void Init()
        {
            // Clears the file-structure pointers, cursor tables and headers, so nothing from a
            // previous file survives FileOpen.
            fPosNextRecordingHdr = -1;
            fPosPrev = -1;
            fPosNext = -1;
            fPosPrevID.Clear();
            fPosNextID.Clear();
            FileHdr = null;
            RecordingHdr.Clear();

        }

        /// <summary>
        /// Set the internal variables to point to the first chunk of the given entity.
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="entityID">The entity id.</param>
        private bool SetReaderPosition(int recording, int entityID)
        {
            // Set internal variables
            currentRecordingID = recording;
            // Takes the entity's first-chunk position recorded while the headers were parsed; the
            // entity-previous cursor is left as it was.
            fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
            fPosNext = fPosNextID[entityID];

            // False when the entity has no chunk at all, that is when its first position is -1.
            return fPosNext != -1;
        }

        /// <summary>
        /// Sets the next chunk position of the entity to the last indexed chunk not later than the given timestamp.
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="entityID">The entity id.</param>
        /// <param name="timeStamp">The time stamp [µs].</param>
        private void SetIndexBasedReaderPosition(int recording, int entityID, long timeStamp)
        {
            // Uses the entity's index rows (time, file position) to start the linear search near
            // timeStamp instead of at the first chunk.
            var header = RecordingHdr[recording];
            // Without an index, or when even the first indexed time lies after timeStamp, the
            // search starts at the first chunk. ReadIndex adds only non-empty tables, so row 0
            // exists whenever the key does.
            if (!header.Index.ContainsKey(entityID) || header.Index[entityID][0, 0] > timeStamp)
            {
                fPosNextID[entityID] = header.GetFirstEntityChunk(entityID);
                return;
            }

            // The scan keeps the position of the last row whose time is not after timeStamp. For
            // example, rows (0,p0), (1000,p1), (2000,p2) and timeStamp 1500 give p1; the early
            // break relies on the rows ascending by time.
            var index = header.Index[entityID];
            for (int i = 0, length = index.GetLength(0); i < length; i++)
            {
                if (index[i, 0] > timeStamp) break;
                fPosNextID[entityID] = index[i, 1];
            }
        }

        /// <summary>
        /// Places the cursor of a time stamp entity on the first chunk that contains timeStamp or
        /// starts after it.
        /// </summary>
        private bool SetTimeStampBasedReaderPosition(int recording, int entityID, long timeStamp)
        {
            var found = false;

            // Search through the index
            SetIndexBasedReaderPosition(recording, entityID, timeStamp);
            // -1 here is possible only when the index lookup fell back to an entity without
            // chunks.
            if (fPosNextID[entityID] == -1)
                return false;

            // Search through the file until the timestamp is reached
            long fPosNextChunk = fPosNextID[entityID];
            long prev = -1, prevID = -1, next = -1;
            long fPosCurrent, lastPrev, lastPrevID, lastNext;
            // Walks the entity chain from the index start, keeping the previous header's pointers
            // in the last* variables.
            do
            {
                lastPrev = prev;
                lastPrevID = prevID;
                lastNext = next;
                fPosCurrent = fPosNextChunk;
                file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
                // Entity number, read only to step past it.
                ReadInt((int)FieldSize.Text);
                prev = ReadLong((int)FieldSize.Text);
                prevID = ReadLong((int)FieldSize.Text);
                next = ReadLong((int)FieldSize.Text);
                fPosNextChunk = ReadLong((int)FieldSize.Text);
                // The two longs after the pointers serve here as the chunk's time range;
                // ReadNextTimeStamp reads the same two fields as time stamp and time stamp index.
                long chunkFrom = ReadLong((int)FieldSize.Text);
                long chunkTo = ReadLong((int)FieldSize.Text);
                // Found when the chunk contains timeStamp or starts after it. With chunks [0,1000)
                // and [3000,4000), timeStamp 2000 selects the second chunk, the first one after
                // the gap.
                if (chunkFrom <= timeStamp && timeStamp < chunkTo)
                    found = true;
                else if (timeStamp < chunkFrom)
                    found = true;
            } while (next != -1 && fPosNextChunk != -1 && !found);

            // Not found: the cursor stays at the index-based start and false is returned.
            if (!found)
                return false;

            // The cursor is left as if the chunk visited just before had been read last: that
            // chunk's stored previous pointers, with the found chunk as next, so the next read
            // returns the found chunk. When the found chunk was the first visited, the previous
            // values are -1.
            fPosPrev = lastPrev;
            fPosPrevID[entityID] = lastPrevID;
            fPosNext = lastNext;
            fPosNextID[entityID] = fPosCurrent;
            currentRecordingID = recording;

            return found;
        }

        /// <summary>
        /// Set entity position. Reference point is the given timestamp.
        /// </summary>
        /// <param name="recording">The id of the recording.</param>
        /// <param name="entityID">The entity id.</param>
        /// <param name="timeStamp">The reference time stamp.</param>
        private bool SetEventBasedReaderPosition(int recording, int entityID, long timeStamp /*[µs]*/)
        {
            // Places an event entity's cursor on the first chunk whose time stamp is at or after
            // timeStamp.
            var found = false;

            // Search through the index
            SetIndexBasedReaderPosition(recording, entityID, timeStamp);
            if (fPosNextID[entityID] == -1)
                return false;

            // Search through the file until the timestamp is reached
            long fPosNextChunk = fPosNextID[entityID];
            long prev = -1, prevID = -1, next = -1;
            long fPosCurrent, lastPrev, lastPrevID, lastNext;
            do
            {
                lastPrev = prev;
                lastPrevID = prevID;
                lastNext = next;
                fPosCurrent = fPosNextChunk;
                file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
                ReadInt((int)FieldSize.Text);
                prev = ReadLong((int)FieldSize.Text);
                prevID = ReadLong((int)FieldSize.Text);
                next = ReadLong((int)FieldSize.Text);
                fPosNextChunk = ReadLong((int)FieldSize.Text);
                // Event headers hold the time stamp, then a time stamp index and a byte count.
                long chunkTime = ReadLong((int)FieldSize.Text);
                // The index and byte count are read only to pass them; each iteration seeks afresh
                // anyway.
                ReadLong((int)FieldSize.Text);
                ReadInt((int)FieldSize.Text);
                // Events are matched by their single time stamp, with no end time.
                if (chunkTime >= timeStamp)
                    found = true;
            } while (next != -1 && fPosNextChunk != -1 && !found);

            // Same cursor state as in the time stamp search: positioned so the next read returns
            // the found event.
            if (found)
            {
                fPosPrev = lastPrev;
                fPosPrevID[entityID] = lastPrevID;
                fPosNext = lastNext;
                fPosNextID[entityID] = fPosCurrent;
                currentRecordingID = recording;
                return found;
            }

            // Every event lies before timeStamp: the entity cursor is set past the end. Its next
            // position is -1 and its previous one is the last chunk visited, so forward reads
            // return null.
            fPosPrev = lastNext;
            fPosPrevID[entityID] = fPosCurrent;
            fPosNext = -1;
            fPosNextID[entityID] = -1;
            currentRecordingID = recording;

            return found;
        }

        /// <summary>
        /// Places a frame entity's cursor on the first frame whose time stamp is at or after
        /// timeStamp; typeSingleItem is not used by the search.
        /// </summary>
        private bool SetFrameBasedReaderPosition(int recording, int entityID, long timeStamp, int typeSingleItem)
        {
            var found = false;

            // Search through the index
            SetIndexBasedReaderPosition(recording, entityID, timeStamp);
            if (fPosNextID[entityID] == -1)
                return false;

            // Search through the file until the timestamp is reached
            long fPosNextChunk = fPosNextID[entityID];
            long prev = -1, prevID = -1, next = -1;
            long fPosCurrent, lastPrev, lastPrevID, lastNext;
            do
            {
                lastPrev = prev;
                lastPrevID = prevID;
                lastNext = next;
                fPosCurrent = fPosNextChunk;
                file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
                ReadInt((int)FieldSize.Text);
                prev = ReadLong((int)FieldSize.Text);
                prevID = ReadLong((int)FieldSize.Text);
                next = ReadLong((int)FieldSize.Text);
                fPosNextChunk = ReadLong((int)FieldSize.Text);
                // Frames are matched by their single time stamp, like events.
                long chunkTime = ReadLong((int)FieldSize.Text);
                // The same comparison as in the event search, written from the other side.
                if (timeStamp <= chunkTime)
                    found = true;
            } while (next != -1 && fPosNextChunk != -1 && !found);

            // Not found: the cursor stays at the index-based start and false is returned, unlike
            // the event search, which moves it past the end.
            if (!found)
                return false;

            fPosPrev = lastPrev;
            fPosPrevID[entityID] = lastPrevID;
            fPosNext = lastNext;
            fPosNextID[entityID] = fPosCurrent;
            currentRecordingID = recording;

            return found;
        }

        /// <summary>
        /// Analog search: each chunk's end is derived from its byte count, the item byte size and
        /// the sample interval, since the header stores only the start.
        /// </summary>
        private bool SetReaderPosition(int recording, int entityID, long timeStamp, long interval, int typeSingleItem)
        {
            var found = false;

            // Search through the index
            SetIndexBasedReaderPosition(recording, entityID, timeStamp);
            if (fPosNextID[entityID] == -1)
                return false;

            // Search through the file until the timestamp is reached
            long fPosNextChunk = fPosNextID[entityID];
            long prev = -1, prevID = -1, next = -1;
            long fPosCurrent, lastPrev, lastPrevID, lastNext;
            do
            {
                lastPrev = prev;
                lastPrevID = prevID;
                lastNext = next;
                fPosCurrent = fPosNextChunk;
                file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
                ReadInt((int)FieldSize.Text);
                prev = ReadLong((int)FieldSize.Text);
                prevID = ReadLong((int)FieldSize.Text);
                next = ReadLong((int)FieldSize.Text);
                fPosNextChunk = ReadLong((int)FieldSize.Text);
                long chunkFrom = ReadLong((int)FieldSize.Text);
                // The payload byte count that follows the start time in the header.
                int bytes = ReadInt((int)FieldSize.Text);
                // The integer division happens before the multiplication. For example, a start of
                // 0 with 4000 bytes, 2 bytes per item and interval 50 gives 2000 items and an end
                // of 100,000.
                long chunkTo = chunkFrom + bytes / typeSingleItem * interval;
                // Found when the chunk contains timeStamp or is the first to start after it, as in
                // the time stamp search.
                if (chunkFrom <= timeStamp && timeStamp < chunkTo)
                    found = true;
                else if (timeStamp < chunkFrom)
                    found = true;
            } while (next != -1 && fPosNextChunk != -1 && !found);

            // Same cursor state as in the other searches when found.
            if (found)
            {
                fPosPrev = lastPrev;
                fPosPrevID[entityID] = lastPrevID;
                fPosNext = lastNext;
                fPosNextID[entityID] = fPosCurrent;
                currentRecordingID = recording;
                return found;
            }

            // No chunk reaches timeStamp: the cursor is set past the end, as in the event search.
            fPosPrev = lastNext;
            fPosPrevID[entityID] = fPosCurrent;
            fPosNext = -1;
            fPosNextID[entityID] = -1;
            currentRecordingID = recording;

            return found;
        }

        /// <summary>
        /// Set internal variables to point referenced by id and the given time stamp.
        /// </summary>
        /// <param name="recording">The recording.</param>
        /// <param name="entityID">The entity id.</param>
        /// <param name="timeStamp">The time stamp [µs].</param>
        private bool SetSegmentBasedReaderPosition(int recording, enSegmentSubType dataSubType, long preInterval, int entityID, long timeStamp /*[µs]*/, long timeShiftInSegment, int typeSingleItem, bool forward, bool precise)
        {
            // Segment search. Which chunk counts as reached depends on the subtype, and the
            // forward and precise flags decide where the cursor ends up.
            var found = false;

            // Search through the index
            SetIndexBasedReaderPosition(recording, entityID, timeStamp);
            if (fPosNextID[entityID] == -1)
                return false;

            // Search through the file until the timestamp is reached
            long fPosNextChunk = fPosNextID[entityID];
            long prev = -1, prevID = -1, next = -1;
            long fPosCurrent, lastPrev, lastPrevID, lastNext;
            do
            {
                lastPrev = prev;
                lastPrevID = prevID;
                lastNext = next;
                fPosCurrent = fPosNextChunk;
                file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
                ReadInt((int)FieldSize.Text);
                prev = ReadLong((int)FieldSize.Text);
                prevID = ReadLong((int)FieldSize.Text);
                next = ReadLong((int)FieldSize.Text);
                fPosNextChunk = ReadLong((int)FieldSize.Text);
                // Average chunks carry one extra long before the time stamp, which ReadNextAverage
                // also discards.
                if (dataSubType == enSegmentSubType.Average)
                    ReadLong((int)FieldSize.Text);
                long chunkTime = ReadLong((int)FieldSize.Text);
                // The field after the time stamp is read and not used.
                ReadLong((int)FieldSize.Text);

                // Spike and cutout chunks are matched by their time stamp. Average chunks are
                // matched after shifting their time by preInterval.
                switch (dataSubType)
                {
                    case enSegmentSubType.Spike:
                    case enSegmentSubType.Cutout:
                        // The first spike or cutout at or after timeStamp is selected.
                        if (timeStamp <= chunkTime)
                            found = true;
                        break;
                    case enSegmentSubType.Average:
                        // For example, an average chunk at 5000 with a preInterval of 1000 matches
                        // a timeStamp of 5800, since 6000 ≥ 5800.
                        if (timeStamp <= chunkTime + preInterval)
                            found = true;
                        break;
                    // Other subtypes fail at once, leaving the cursor at the index-based start.
                    default:
                        return false;
                }
            } while (next != -1 && fPosNextChunk != -1 && !found);

            if (found)
            {
                // Forward leaves the found chunk as next, so it is read first.
                if (forward)
                {
                    fPosPrev = lastPrev;
                    fPosPrevID[entityID] = lastPrevID;
                    fPosNext = lastNext;
                    fPosNextID[entityID] = fPosCurrent;
                }
                else
                {
                    // Backward takes the found chunk's own pointers, so a forward read continues
                    // after it and a backward read starts with the chunk before it.
                    fPosPrev = prev;
                    fPosPrevID[entityID] = prevID;
                    fPosNext = next;
                    fPosNextID[entityID] = fPosNextChunk;
                }
                currentRecordingID = recording;
                return found;
            }

            // Precise and not found: both entity cursors point at the last chunk visited, so a
            // read in either direction returns it.
            if (precise)
            {
                // The file-wide values both take the next pointer from the header before the last
                // chunk.
                fPosPrev = lastNext;
                fPosPrevID[entityID] = fPosCurrent;
                fPosNext = lastNext;
                fPosNextID[entityID] = fPosCurrent;
                currentRecordingID = recording;
                return found;
            }

            // Not precise and not found: the cursor is set past the end, so forward reads return
            // null.
            fPosPrev = lastNext;
            fPosPrevID[entityID] = fPosCurrent;
            fPosNext = -1;
            fPosNextID[entityID] = -1;
            currentRecordingID = recording;

            return found;
        }

        /// <summary>
        /// The field order must match the file exactly, because each read consumes the next
        /// fixed-width field; the version read second decides the widths and presence of the fields
        /// that follow.
        /// </summary>
        private FileHeader ReadFileHeader()
        {
            var header = new FileHeader();
            // A keyed read, so a file not starting with a FileID field throws ExcFileIO at once.
            header.Magic = ReadString("FileID", (int)FieldSize.Text);
            header.FileVersion = ReadInt((int)FieldSize.Text);
            header.FPosFirstRecordingHdr = ReadLong((int)FieldSize.Text);

            // From version 14 the name field has width 100; earlier files use the standard width.
            if (header.FileVersion > 13)
                header.MeaName = ReadString(100);
            else
                header.MeaName = ReadString((int)FieldSize.Text);

            // Serial number and layout exist from version 10; older files have one int field in
            // their place, which is discarded.
            if (header.FileVersion >= 10)
            {
                header.MeaSN = ReadString((int)FieldSize.Text);
                if (header.FileVersion > 13)
                    header.MeaLayout = ReadString(100);
                else
                    header.MeaLayout = ReadString((int)FieldSize.Text);
            }
            else
            {
                ReadInt((int)FieldSize.Text);
            }

            // Read only to step past it.
            ReadString((int)FieldSize.Text);
            header.DateTicks = ReadLong((int)FieldSize.Text);
            header.ProgramName = ReadString((int)FieldSize.Text);
            header.ProgramVersion = ReadString((int)FieldSize.Text);
            // The Guid constructor throws FormatException when the text is not a GUID.
            header.Guid = new Guid(ReadString((int)FieldSize.Text));

            if (header.FileVersion >= 13)
            {
                // Tick unit and exponent exist from version 13; older headers leave TickUnit unset
                // here.
                var unit = (enUnit)Enum.Parse(typeof(enUnit), ReadString((int)FieldSize.Text));
                int exponent = ReadInt((int)FieldSize.Text);
                header.TickUnit = new Unit(unit, exponent);
            }

            // The comment field width comes from fieldCommentSize rather than the standard width.
            header.Comment = ReadString(fieldCommentSize);
            // The checksum is stored as read; nothing here verifies it.
            header.CheckSum = ReadLong((int)FieldSize.Text);

            return header;
        }

        /// <summary>
        /// Parses one recording header at an absolute position. Its stream section has three
        /// layouts chosen by file version, and the entity size table and the per-entity indexes are
        /// read through temporary jumps elsewhere in the file.
        /// </summary>
        private RecordingHeader ReadRecordingHeader(long position)
        {
            // Recording headers can lie anywhere in the file, so reading begins with a seek.
            file.BaseStream.Seek(position, SeekOrigin.Begin);

            var header = new RecordingHeader();
            header.RecordingID = ReadInt("RecordingID", (int)FieldSize.Text);
            header.FPosFirstChunk = ReadLong((int)FieldSize.Text);
            header.FPosNextRecordingHdr = ReadLong((int)FieldSize.Text);

            // From version 10 the sizes table is stored separately; ReadEntitySizes jumps there
            // and returns, so parsing continues here.
            if (FileHdr.FileVersion >= 10)
            {
                header.FPosEntitiySizes = ReadLong((int)FieldSize.Text);
                ReadEntitySizes(header, header.FPosEntitiySizes);
            }

            header.RecordingType = ReadString((int)FieldSize.Text);
            header.TimeStamp = ReadLong((int)FieldSize.Text);
            header.Duration = ReadLong((int)FieldSize.Text);

            // From version 14 the label field has width 200.
            if (FileHdr.FileVersion > 13)
                header.Label = ReadString(200);
            else
                header.Label = ReadString((int)FieldSize.Text);

            // Before version 7 only counts per kind are stored; version 7 lists streams grouped by
            // kind; later versions list typed streams one by one.
            if (FileHdr.FileVersion < 7)
            {
                ReadStreamsBeforeVersion7(header);
            }
            else if (FileHdr.FileVersion == 7)
            {
                ReadStreamsVersion7(header);
            }
            else
            {
                // A keyed count, so a misaligned header throws ExcFileIO here.
                int streams = ReadInt("Streams", (int)FieldSize.Text);
                for (int i = 0; i < streams; i++)
                {
                    var stream = new Guid(ReadString("Stream", (int)FieldSize.Text));
                    // Enum.Parse throws ArgumentException for a type name not in enStreamType.
                    var streamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString((int)FieldSize.Text));
                    switch (streamType)
                    {
                        case enStreamType.Frame:
                            ReadFrameStream(header, stream);
                            break;
                        case enStreamType.Analog:
                            ReadAnalogStream(header, stream);
                            break;
                        case enStreamType.Event:
                            ReadEventStream(header, stream);
                            break;
                        case enStreamType.Segment:
                            ReadSegmentStream(header, stream);
                            break;
                        case enStreamType.TimeStamp:
                            ReadTimeStampStream(header, stream);
                            break;
                    }
                }
            }

            // Ends the header; its position is not used afterwards, since chunks are reached by
            // stored pointers.
            header.Comment = ReadString(fieldCommentSize);

            return header;
        }

        /// <summary>
        /// Old layout without stream GUIDs: at most one stream of each kind is built from counts,
        /// using fixed subtypes.
        /// </summary>
        private void ReadStreamsBeforeVersion7(RecordingHeader header)
        {
            int frames = ReadInt("Frames", (int)FieldSize.Text);
            if (frames > 0)
            {
                var frameStream = new InfoStreamFrame();
                // The GUID is generated on every open, so these streams get different GUIDs each
                // time the same file is opened.
                frameStream.Stream = Guid.NewGuid();
                frameStream.StreamType = enStreamType.Frame;
                frameStream.DataSubType = enFrameSubType.Electrode;
                frameStream.SourceStream = Guid.Empty;
                if (!header.FrameStreams.ContainsKey(frameStream.Stream))
                {
                    header.FrameStreams.Add(frameStream.Stream, frameStream);
                    header.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());
                    for (int i = 0; i < frames; i++)
                    {
                        int entityID = ReadEntityID(header);
                        var frame = ReadInfoFrame();
                        header.FrameStreams[frameStream.Stream].Entities.Add(frame);
                        header.EntityMap[frameStream.Stream].Add(frame.ID, entityID);
                        // Sizes are derived as the recording's duration divided by the tick. For
                        // example, Duration 1,000,000 with tick 100 gives 10,000; a zero tick
                        // throws DivideByZeroException.
                        header.EntitySizes.Add(entityID, header.Duration / frame.Tick);
                    }
                }
            }

            int channels = ReadInt("Channels", (int)FieldSize.Text);
            if (channels > 0)
            {
                var analogStream = new InfoStreamAnalog();
                analogStream.Stream = Guid.NewGuid();
                analogStream.StreamType = enStreamType.Analog;
                analogStream.DataSubType = enAnalogSubType.Electrode;
                analogStream.SourceStream = Guid.Empty;
                if (!header.AnalogStreams.ContainsKey(analogStream.Stream))
                {
                    header.AnalogStreams.Add(analogStream.Stream, analogStream);
                    header.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());
                    for (int i = 0; i < channels; i++)
                    {
                        int entityID = ReadEntityID(header);
                        var channel = ReadInfoChannel();
                        header.AnalogStreams[analogStream.Stream].Entities.Add(channel);
                        header.EntityMap[analogStream.Stream].Add(channel.ID, entityID);
                        header.EntitySizes.Add(entityID, header.Duration / channel.Tick);
                    }
                }
            }

            // The event count is read only to pass it; no event stream is built for these files.
            ReadInt("Events", (int)FieldSize.Text);

            int segments = ReadInt("Segments", (int)FieldSize.Text);
            // Without segments the stream section ends here, and the caller reads the comment
            // next.
            if (segments <= 0)
                return;

            var segmentStream = new InfoStreamSegment();
            segmentStream.Stream = Guid.NewGuid();
            segmentStream.StreamType = enStreamType.Segment;
            segmentStream.DataSubType = enSegmentSubType.Average;
            segmentStream.SourceStream = Guid.Empty;
            if (header.SegmentStreams.ContainsKey(segmentStream.Stream))
                return;

            header.SegmentStreams.Add(segmentStream.Stream, segmentStream);
            header.EntityMap.Add(segmentStream.Stream, new Dictionary<int, int>());
            for (int i = 0; i < segments; i++)
            {
                int entityID = ReadEntityID(header);
                var segment = ReadInfoSegment();
                header.SegmentStreams[segmentStream.Stream].Entities.Add(segment);
                header.EntityMap[segmentStream.Stream].Add(segment.ID, entityID);
                // Each segment entity gets size 1.
                header.EntitySizes.Add(entityID, 1);
            }
        }

        /// <summary>
        /// Version 7 layout: streams with GUIDs and subtypes, grouped as frames, analog, events and
        /// segments.
        /// </summary>
        private void ReadStreamsVersion7(RecordingHeader header)
        {
            int count = ReadInt("FrameStreams", (int)FieldSize.Text);
            for (int i = 0; i < count; i++)
            {
                var frameStream = new InfoStreamFrame();
                // The GUID text is a keyed field named Stream.
                frameStream.Stream = new Guid(ReadString("Stream", (int)FieldSize.Text));
                frameStream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString((int)FieldSize.Text));
                frameStream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadString((int)FieldSize.Text));
                frameStream.SourceStream = Guid.Empty;
                if (header.FrameStreams.ContainsKey(frameStream.Stream))
                    continue;

                header.FrameStreams.Add(frameStream.Stream, frameStream);
                header.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());
                int entities = ReadInt("Entities", (int)FieldSize.Text);
                for (int j = 0; j < entities; j++)
                {
                    int entityID = ReadEntityID(header);
                    var frame = ReadInfoFrame();
                    header.FrameStreams[frameStream.Stream].Entities.Add(frame);
                    header.EntityMap[frameStream.Stream].Add(frame.ID, entityID);
                    // Sizes are derived from Duration and tick as in the older layout.
                    header.EntitySizes.Add(entityID, header.Duration / frame.Tick);
                }
            }

            count = ReadInt("AnalogStreams", (int)FieldSize.Text);
            for (int i = 0; i < count; i++)
            {
                var analogStream = new InfoStreamAnalog();
                analogStream.Stream = new Guid(ReadString("Stream", (int)FieldSize.Text));
                analogStream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString((int)FieldSize.Text));
                analogStream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadString((int)FieldSize.Text));
                analogStream.SourceStream = Guid.Empty;
                if (header.AnalogStreams.ContainsKey(analogStream.Stream))
                    continue;

                header.AnalogStreams.Add(analogStream.Stream, analogStream);
                header.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());
                int entities = ReadInt("Entities", (int)FieldSize.Text);
                for (int j = 0; j < entities; j++)
                {
                    int entityID = ReadEntityID(header);
                    var channel = ReadInfoChannel();
                    header.AnalogStreams[analogStream.Stream].Entities.Add(channel);
                    header.EntityMap[analogStream.Stream].Add(channel.ID, entityID);
                    header.EntitySizes.Add(entityID, header.Duration / channel.Tick);
                }
            }

            // The event stream count is read only to pass it and is replaced by the segment stream
            // count on the next line.
            count = ReadInt("EventStreams", (int)FieldSize.Text);
            count = ReadInt("SegmentStreams", (int)FieldSize.Text);
            for (int i = 0; i < count; i++)
            {
                var segmentStream = new InfoStreamSegment();
                segmentStream.Stream = new Guid(ReadString("Stream", (int)FieldSize.Text));
                segmentStream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString((int)FieldSize.Text));
                segmentStream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadString((int)FieldSize.Text));
                segmentStream.SourceStream = Guid.Empty;
                if (header.SegmentStreams.ContainsKey(segmentStream.Stream))
                    continue;

                header.SegmentStreams.Add(segmentStream.Stream, segmentStream);
                header.EntityMap.Add(segmentStream.Stream, new Dictionary<int, int>());
                int entities = ReadInt("Entities", (int)FieldSize.Text);
                for (int j = 0; j < entities; j++)
                {
                    int entityID = ReadEntityID(header);
                    var segment = ReadInfoSegment();
                    header.SegmentStreams[segmentStream.Stream].Entities.Add(segment);
                    header.EntityMap[segmentStream.Stream].Add(segment.ID, entityID);
                    // Segment entities again get size 1.
                    header.EntitySizes.Add(entityID, 1);
                }
            }
        }

        /// <summary>
        /// Parses one frame stream of the typed layout and registers its entities. Sizes for this
        /// layout come from the separate table that ReadEntitySizes loaded.
        /// </summary>
        private void ReadFrameStream(RecordingHeader header, Guid stream)
        {
            var frameStream = new InfoStreamFrame();
            frameStream.Stream = stream;
            frameStream.StreamType = enStreamType.Frame;
            frameStream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadString((int)FieldSize.Text));

            if (FileHdr.FileVersion > 13)
                frameStream.Label = ReadString(200);
            else
                frameStream.Label = ReadString((int)FieldSize.Text);

            // The source stream GUID is stored in a field of width 100.
            frameStream.SourceStream = new Guid(ReadString(100));
            if (header.FrameStreams.ContainsKey(frameStream.Stream))
                return;

            header.FrameStreams.Add(frameStream.Stream, frameStream);
            header.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());
            // The entity count is keyed, so misalignment throws here.
            int entities = ReadInt("Entities", (int)FieldSize.Text);
            for (int i = 0; i < entities; i++)
            {
                int entityID = ReadEntityID(header);
                var frame = ReadInfoFrame();
                header.FrameStreams[frameStream.Stream].Entities.Add(frame);
                header.EntityMap[frameStream.Stream].Add(frame.ID, entityID);
            }
        }

        /// <summary>
        /// Analog counterpart of ReadFrameStream; the label exists only from version 10.
        /// </summary>
        private void ReadAnalogStream(RecordingHeader header, Guid stream)
        {
            var analogStream = new InfoStreamAnalog();
            analogStream.Stream = stream;
            analogStream.StreamType = enStreamType.Analog;
            analogStream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadString((int)FieldSize.Text));

            // Before version 10 no label field is read.
            if (FileHdr.FileVersion >= 10)
            {
                if (FileHdr.FileVersion > 13)
                    analogStream.Label = ReadString(200);
                else
                    analogStream.Label = ReadString((int)FieldSize.Text);
            }

            // Source stream GUID, again in a field of width 100.
            analogStream.SourceStream = new Guid(ReadString(100));
            if (header.AnalogStreams.ContainsKey(analogStream.Stream))
                return;

            header.AnalogStreams.Add(analogStream.Stream, analogStream);
            header.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());
            int entities = ReadInt("Entities", (int)FieldSize.Text);
            for (int i = 0; i < entities; i++)
            {
                int entityID = ReadEntityID(header);
                var channel = ReadInfoChannel();
                header.AnalogStreams[analogStream.Stream].Entities.Add(channel);
                header.EntityMap[analogStream.Stream].Add(channel.ID, entityID);
            }
        }

        /// <summary>
        /// Event counterpart; its entities carry their source channel descriptions.
        /// </summary>
        private void ReadEventStream(RecordingHeader header, Guid stream)
        {
            var eventStream = new InfoStreamEvent();
            eventStream.Stream = stream;
            eventStream.StreamType = enStreamType.Event;
            // Enum.Parse throws ArgumentException for an unknown subtype name.
            eventStream.DataSubType = (enEventSubType)Enum.Parse(typeof(enEventSubType), ReadString((int)FieldSize.Text));

            if (FileHdr.FileVersion > 13)
                eventStream.Label = ReadString(200);
            else
                eventStream.Label = ReadString((int)FieldSize.Text);

            eventStream.SourceStream = new Guid(ReadString(100));
            if (header.EventStreams.ContainsKey(eventStream.Stream))
                return;

            header.EventStreams.Add(eventStream.Stream, eventStream);
            header.EntityMap.Add(eventStream.Stream, new Dictionary<int, int>());
            int entities = ReadInt("Entities", (int)FieldSize.Text);
            for (int i = 0; i < entities; i++)
            {
                int entityID = ReadEntityID(header);
                var infoEvent = ReadInfoEvent();
                header.EventStreams[eventStream.Stream].Entities.Add(infoEvent);
                header.EntityMap[eventStream.Stream].Add(infoEvent.ID, entityID);
            }
        }

        /// <summary>
        /// Time stamp counterpart with the same field order as the event stream.
        /// </summary>
        private void ReadTimeStampStream(RecordingHeader header, Guid stream)
        {
            var timeStampStream = new InfoStreamTimeStamp();
            timeStampStream.Stream = stream;
            timeStampStream.StreamType = enStreamType.TimeStamp;
            // Same subtype parsing rule as the other stream readers.
            timeStampStream.DataSubType = (enTimeStampSubType)Enum.Parse(typeof(enTimeStampSubType), ReadString((int)FieldSize.Text));

            if (FileHdr.FileVersion > 13)
                timeStampStream.Label = ReadString(200);
            else
                timeStampStream.Label = ReadString((int)FieldSize.Text);

            timeStampStream.SourceStream = new Guid(ReadString(100));
            if (header.TimeStampStreams.ContainsKey(timeStampStream.Stream))
                return;

            header.TimeStampStreams.Add(timeStampStream.Stream, timeStampStream);
            header.EntityMap.Add(timeStampStream.Stream, new Dictionary<int, int>());
            int entities = ReadInt("Entities", (int)FieldSize.Text);
            for (int i = 0; i < entities; i++)
            {
                int entityID = ReadEntityID(header);
                var infoTimeStamp = ReadInfoTimeStamp();
                header.TimeStampStreams[timeStampStream.Stream].Entities.Add(infoTimeStamp);
                header.EntityMap[timeStampStream.Stream].Add(infoTimeStamp.ID, entityID);
            }
        }

        /// <summary>
        /// Segment counterpart; the label exists only from version 10.
        /// </summary>
        private void ReadSegmentStream(RecordingHeader header, Guid stream)
        {
            var segmentStream = new InfoStreamSegment();
            segmentStream.Stream = stream;
            segmentStream.StreamType = enStreamType.Segment;
            segmentStream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadString((int)FieldSize.Text));

            // Before version 10 no label field is read.
            if (FileHdr.FileVersion > 9)
            {
                if (FileHdr.FileVersion > 13)
                    segmentStream.Label = ReadString(200);
                else
                    segmentStream.Label = ReadString((int)FieldSize.Text);
            }

            segmentStream.SourceStream = new Guid(ReadString(100));
            if (header.SegmentStreams.ContainsKey(segmentStream.Stream))
                return;

            header.SegmentStreams.Add(segmentStream.Stream, segmentStream);
            header.EntityMap.Add(segmentStream.Stream, new Dictionary<int, int>());
            int entities = ReadInt("Entities", (int)FieldSize.Text);
            for (int i = 0; i < entities; i++)
            {
                int entityID = ReadEntityID(header);
                var segment = ReadInfoSegment();
                header.SegmentStreams[segmentStream.Stream].Entities.Add(segment);
                header.EntityMap[segmentStream.Stream].Add(segment.ID, entityID);
            }
        }

        /// <summary>
        /// Reads an entity's number, first-chunk position and index position. The index is loaded
        /// at once through a temporary jump, so the header read continues right after.
        /// </summary>
        private int ReadEntityID(RecordingHeader header)
        {
            int entityID;
            // The key name changed after version 6; the field itself stays the same.
            if (FileHdr.FileVersion <= 6)
                entityID = ReadInt("StreamID", (int)FieldSize.Text);
            else
                entityID = ReadInt("Entity", (int)FieldSize.Text);

            // Dictionary.Add throws ArgumentException if two entities share a number within one
            // recording.
            long fPosFirstChunk = ReadLong((int)FieldSize.Text);
            header.FPosFirstEntityChunk.Add(entityID, fPosFirstChunk);

            // -1 means the entity has no index, and ReadIndex returns without reading.
            long fPosIndex = ReadLong((int)FieldSize.Text);
            ReadIndex(header, fPosIndex);

            return entityID;
        }

        /// <summary>
        /// Reads a frame description: the reference frame, IDs and label, the frame rectangle, data
        /// type and unit, the conversion factors, the tick and the filter settings.
        /// </summary>
        private InfoFrame ReadInfoFrame()
        {
            var info = new InfoFrame();

            // The reference rectangle is stored as left, top, right, bottom.
            int refLeft = ReadInt((int)FieldSize.Text);
            int refTop = ReadInt((int)FieldSize.Text);
            int refRight = ReadInt((int)FieldSize.Text);
            int refBottom = ReadInt((int)FieldSize.Text);
            info.ReferenceFrame = new Frame(refLeft, refTop, refRight, refBottom);

            // Group IDs exist from version 8.
            info.ID = ReadInt((int)FieldSize.Text);
            if (FileHdr.FileVersion >= 8)
                info.GroupID = ReadInt((int)FieldSize.Text);

            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString((int)FieldSize.Text);

            int left = ReadInt((int)FieldSize.Text);
            int top = ReadInt((int)FieldSize.Text);
            int right = ReadInt((int)FieldSize.Text);
            int bottom = ReadInt((int)FieldSize.Text);
            info.Frame = new Frame(left, top, right, bottom);

            // Enum.Parse throws ArgumentException for an unknown data type name.
            info.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadString((int)FieldSize.Text));
            info.ADZero = ReadInt((int)FieldSize.Text);
            if (FileHdr.FileVersion >= 12)
                info.ADCBits = ReadInt((int)FieldSize.Text);

            // Unit and exponent exist from version 7.
            if (FileHdr.FileVersion >= 7)
            {
                var unit = (enUnit)Enum.Parse(typeof(enUnit), ReadString((int)FieldSize.Text));
                int exponent = ReadInt((int)FieldSize.Text);
                info.Unit = new Unit(unit, exponent);
            }

            // A keyed count; from version 11 the loop below is driven by the frame bounds instead.
            int conversionFactors = ReadInt("ConversionFactors", (int)FieldSize.Text);
            // From version 11 all factors sit in one variable-length, space-separated field.
            if (FileHdr.FileVersion > 10)
            {
                // ReadVariableField reads the size field first, then that many characters.
                string[] factors = ReadVariableField().Split(' ');
                int k = 0;
                // The order is column-major with inclusive bounds. For example, left 1, right 2,
                // top 1 and bottom 2 give the factors for (1,1), (1,2), (2,1), (2,2). Too few
                // tokens throw IndexOutOfRangeException, and long.Parse throws on non-numeric
                // text.
                for (int x = info.Frame.Left; x <= info.Frame.Right; x++)
                {
                    for (int y = info.Frame.Top; y <= info.Frame.Bottom; y++)
                    {
                        info.SetSensorConversionFactor(x, y, long.Parse(factors[k]));
                        k++;
                    }
                }
            }
            else
            {
                // Older files hold one field of width 20 per factor, placed column-major by index.
                // With height 3, index 4 gives column 1, row 1, stored at (2,2).
                for (int i = 0; i < conversionFactors; i++)
                {
                    // Before version 7 each factor is preceded by two extra fields, which are
                    // discarded.
                    if (FileHdr.FileVersion < 7)
                    {
                        ReadInt(20);
                        ReadInt(20);
                    }
                    long factor = ReadInt(20);
                    // The reference frame's height sets how many rows make up one column.
                    int column = i / info.ReferenceFrame.Height;
                    int row = i % info.ReferenceFrame.Height;
                    info.SetSensorConversionFactor(column + 1, row + 1, factor);
                }
            }

            // The tick follows the factors, then the high-pass and low-pass filter settings.
            info.Tick = ReadLong((int)FieldSize.Text);
            info.HighPassFilterType = ReadString((int)FieldSize.Text);
            info.HighPassFilterOrder = ReadInt((int)FieldSize.Text);
            info.HighPassFilterCutOffFrequency = ReadDecimal((int)FieldSize.Text);
            info.LowPassFilterType = ReadString((int)FieldSize.Text);
            info.LowPassFilterOrder = ReadInt((int)FieldSize.Text);
            info.LowPassFilterCutOffFrequency = ReadDecimal((int)FieldSize.Text);

            return info;
        }

        /// <summary>
        /// Reads a channel description; event, time stamp and segment descriptions embed the same
        /// layout for their source channels.
        /// </summary>
        private InfoChannel ReadInfoChannel()
        {
            var info = new InfoChannel();
            info.ID = ReadInt((int)FieldSize.Text);
            if (FileHdr.FileVersion >= 8)
                info.GroupID = ReadInt((int)FieldSize.Text);

            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString((int)FieldSize.Text);

            // Enum.Parse throws ArgumentException for an unknown data type name.
            info.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadString((int)FieldSize.Text));
            info.ADZero = ReadInt((int)FieldSize.Text);
            if (FileHdr.FileVersion >= 12)
                info.ADCBits = ReadInt((int)FieldSize.Text);

            if (FileHdr.FileVersion >= 7)
            {
                var unit = (enUnit)Enum.Parse(typeof(enUnit), ReadString((int)FieldSize.Text));
                int exponent = ReadInt((int)FieldSize.Text);
                info.Unit = new Unit(unit, exponent);
            }

            // The conversion factor is read as a long with the standard width.
            info.ConversionFactor = ReadLong((int)FieldSize.Text);
            // Offset exists from version 18 and electrode group from version 16, both in fields of
            // width 20.
            if (FileHdr.FileVersion >= 18)
                info.Offset = ReadInt(20);
            if (FileHdr.FileVersion > 15)
                info.ElectrodeGroup = ReadInt(20);

            // The tick and filter settings close the channel record in every version.
            info.Tick = ReadLong((int)FieldSize.Text);
            info.HighPassFilterType = ReadString((int)FieldSize.Text);
            info.HighPassFilterOrder = ReadInt((int)FieldSize.Text);
            info.HighPassFilterCutOffFrequency = ReadDecimal((int)FieldSize.Text);
            info.LowPassFilterType = ReadString((int)FieldSize.Text);
            info.LowPassFilterOrder = ReadInt((int)FieldSize.Text);
            info.LowPassFilterCutOffFrequency = ReadDecimal((int)FieldSize.Text);

            return info;
        }

        /// <summary>
        /// Reads an event description followed by its source channel descriptions.
        /// </summary>
        private InfoEvent ReadInfoEvent()
        {
            var info = new InfoEvent();
            info.ID = ReadInt((int)FieldSize.Text);
            info.GroupID = ReadInt((int)FieldSize.Text);

            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString((int)FieldSize.Text);

            info.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadString((int)FieldSize.Text));

            // A keyed count, so misalignment throws here.
            int sourceChannels = ReadInt("SourceChannels", (int)FieldSize.Text);
            for (int i = 0; i < sourceChannels; i++)
            {
                var channel = ReadInfoChannel();
                // Source channels are keyed by their ID; a repeated ID throws ArgumentException.
                info.SourceChannels.Add(channel.ID, channel);
            }

            return info;
        }

        /// <summary>
        /// Reads a time stamp description: IDs, label, unit, and the source channels.
        /// </summary>
        private InfoTimeStamp ReadInfoTimeStamp()
        {
            var info = new InfoTimeStamp();
            info.ID = ReadInt((int)FieldSize.Text);
            info.GroupID = ReadInt((int)FieldSize.Text);

            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString((int)FieldSize.Text);

            // Unit name, then exponent, read in that order; the argument order fixes the order of
            // the reads.
            var unit = new Unit((enUnit)Enum.Parse(typeof(enUnit), ReadString((int)FieldSize.Text)), ReadInt((int)FieldSize.Text));
            info.Unit = unit;

            int sourceChannels = ReadInt("SourceChannels", (int)FieldSize.Text);
            for (int i = 0; i < sourceChannels; i++)
            {
                var channel = ReadInfoChannel();
                info.SourceChannels.Add(channel.ID, channel);
            }

            return info;
        }

        /// <summary>
        /// Reads a segment description. Its ID field exists only from version 7, so older files
        /// derive the ID below.
        /// </summary>
        private InfoSegment ReadInfoSegment()
        {
            var info = new InfoSegment();
            // Before version 7 the ID stays unset until after the source channels are read.
            if (FileHdr.FileVersion >= 7)
                info.ID = ReadInt((int)FieldSize.Text);
            if (FileHdr.FileVersion >= 8)
                info.GroupID = ReadInt((int)FieldSize.Text);

            // Enum.Parse throws ArgumentException for an unknown segment type name.
            info.SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), ReadString((int)FieldSize.Text));

            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString((int)FieldSize.Text);

            // PreInterval is stored unscaled; the positioning and average readers multiply it by
            // 1000.
            info.PreInterval = ReadInt((int)FieldSize.Text);
            info.PostInterval = ReadInt((int)FieldSize.Text);

            int sourceChannels = ReadInt("SourceChannels", (int)FieldSize.Text);
            for (int i = 0; i < sourceChannels; i++)
            {
                var channel = ReadInfoChannel();
                info.SourceChannels.Add(channel.ID, channel);
            }

            // old files: the segment takes the ID of its first source channel
            if (FileHdr.FileVersion < 7)
            {
                // With no source channels, keys[0] throws ArgumentOutOfRangeException.
                var keys = new List<int>(info.SourceChannels.Keys);
                info.ID = info.SourceChannels[keys[0]].ID;
            }

            return info;
        }

        /// <summary>
        /// Loads the entity-size table stored elsewhere and returns to the caller's position, so
        /// header parsing continues unchanged.
        /// </summary>
        private void ReadEntitySizes(RecordingHeader header, long position)
        {
            // -1 means the recording has no size table.
            if (position == -1)
                return;

            // Saved so the final seek can resume header parsing where it left off.
            long fPosCurrent = file.BaseStream.Position;
            file.BaseStream.Seek(position, SeekOrigin.Begin);

            int count = ReadInt("EntitySizes", (int)FieldSize.Text);
            for (int i = 0; i < count; i++)
            {
                int entity = ReadInt("Entity", (int)FieldSize.Text);
                long size = ReadLong("Size", (int)FieldSize.Text);
                header.EntitySizes.Add(entity, size);
            }

            // Restores the position saved before the jump.
            file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
        }

        /// <summary>
        /// Loads an entity's index of (time, file position) pairs into a two-column table and
        /// restores the stream position afterwards.
        /// </summary>
        private void ReadIndex(RecordingHeader header, long position)
        {
            if (position == -1)
                return;

            long fPosCurrent = file.BaseStream.Position;
            file.BaseStream.Seek(position, SeekOrigin.Begin);

            int entityID;
            // As in ReadEntityID, the key name changed after version 6.
            if (FileHdr.FileVersion <= 6)
                entityID = ReadInt("StreamIDIndex", (int)FieldSize.Text);
            else
                entityID = ReadInt("EntityIndex", (int)FieldSize.Text);

            // The count is the number of longs, and it must be even because they form pairs.
            int count = CheckSize(ReadInt((int)FieldSize.Text));
            // The cast to long keeps count × 8 from overflowing int before it is compared with the
            // remaining bytes.
            if (count % 2 != 0 || (long)count * 8 > file.BaseStream.Length - file.BaseStream.Position)
                throw new ExcFileIO("Wrong File Format. Invalid index size " + count);
            if (count > 0)
            {
                // Each value is 8 bytes. For example, a count of 6 reads 48 bytes and gives 3
                // rows.
                int bytes = count * 8;
                byte[] buffer = file.ReadBytes(bytes);
                var indexValues = new long[count];
                Buffer.BlockCopy(buffer, 0, indexValues, 0, bytes);

                // Dictionary.Add throws ArgumentException if the entity already has an index.
                header.Index.Add(entityID, new long[count / 2, 2]);
                int row = 0;
                int column = 0;
                // Value 0 fills row 0, column 0; the loop places the rest.
                header.Index[entityID][row, column] = indexValues[0];
                for (int i = 1; i < indexValues.Length; i++)
                {
                    // Even indices open a new row in column 0, odd ones fill column 1. So [t0, p0,
                    // t1, p1] becomes rows (t0, p0) and (t1, p1).
                    if (i % 2 == 0)
                    {
                        row++;
                        column = 0;
                    }
                    else
                    {
                        column = 1;
                    }
                    header.Index[entityID][row, column] = indexValues[i];
                }
            }

            // Restores the position saved before the jump.
            file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
        }

        /// <summary>
        /// Unkeyed read. Only the text between the first '=' and the next one is returned, and a
        /// field without '=' gives "".
        /// </summary>
        private string ReadString(int size)
        {
            string[] field = ReadField(size);
            // The key part is ignored, so a misaligned read is not detected here.
            if (field.Length > 1)
                return field[1];
            return "";
        }

        /// <summary>
        /// Unkeyed integer read. A field without '=' gives 0; int.Parse uses the current culture
        /// and throws FormatException on other text.
        /// </summary>
        private int ReadInt(int size)
        {
            string[] field = ReadField(size);
            // Padding was trimmed, so a field such as "Count=12   " parses to 12.
            if (field.Length > 1)
                return int.Parse(field[1]);
            return 0;
        }

        /// <summary>
        /// Long counterpart of the unkeyed integer read, with the same rules.
        /// </summary>
        private long ReadLong(int size)
        {
            string[] field = ReadField(size);
            if (field.Length > 1)
                return long.Parse(field[1]);
            return 0;
        }

        /// <summary>
        /// Double counterpart, parsed with the current culture.
        /// </summary>
        private double ReadDouble(int size)
        {
            string[] field = ReadField(size);
            if (field.Length > 1)
                return double.Parse(field[1]);
            return 0d;
        }

        /// <summary>
        /// Decimal counterpart, parsed with the fixed en-US culture.
        /// </summary>
        private decimal ReadDecimal(int size)
        {
            string[] field = ReadField(size);
            // The fixed culture makes "0.5" parse as one half under any thread culture.
            if (field.Length > 1)
                return decimal.Parse(field[1], culture);
            return decimal.Zero;
        }

        /// <summary>
        /// Keyed read: the key part, with eol removed, must equal key, otherwise ExcFileIO names
        /// the missing key. For example, "RecordingID=3" read with key "RecordingID" returns "3".
        /// </summary>
        private string ReadString(string key, int size)
        {
            string[] field = ReadField(size);
            // A field that has the key but no '=' also counts as missing.
            if (field.Length > 1 && field[0].Replace(eol, "") == key)
                return field[1];
            throw new ExcFileIO("Wrong File Format. Can not find " + key);
        }

        /// <summary>
        /// Keyed integer read. A key mismatch throws ExcFileIO, while bad number text throws
        /// FormatException from int.Parse.
        /// </summary>
        private int ReadInt(string key, int size)
        {
            string[] field = ReadField(size);
            if (field.Length > 1 && field[0].Replace(eol, "") == key)
                return int.Parse(field[1]);
            throw new ExcFileIO("Wrong File Format. Can not find " + key);
        }

        /// <summary>
        /// Keyed long read with the same rules.
        /// </summary>
        private long ReadLong(string key, int size)
        {
            string[] field = ReadField(size);
            if (field.Length > 1 && field[0].Replace(eol, "") == key)
                return long.Parse(field[1]);
            throw new ExcFileIO("Wrong File Format. Can not find " + key);
        }

        /// <summary>
        /// Keyed double read, parsed with the current culture.
        /// </summary>
        private double ReadDouble(string key, int size)
        {
            string[] field = ReadField(size);
            if (field.Length > 1 && field[0].Replace(eol, "") == key)
                return double.Parse(field[1]);
            throw new ExcFileIO("Wrong File Format. Can not find " + key);
        }

        /// <summary>
        /// Keyed decimal read, parsed with the en-US culture.
        /// </summary>
        private decimal ReadDecimal(string key, int size)
        {
            string[] field = ReadField(size);
            if (field.Length > 1 && field[0].Replace(eol, "") == key)
                return decimal.Parse(field[1], culture);
            throw new ExcFileIO("Wrong File Format. Can not find " + key);
        }

        /// <summary>
        /// Reads a fixed size "key=value" field and returns its trimmed parts.
        /// </summary>
        private string[] ReadField(int size)
        {
            // ReadChars counts characters in the reader's encoding, which defaults to UTF-8. For
            // ASCII text one character is one byte, so a field of width n advances the stream n
            // bytes.
            string field = new string(file.ReadChars(size));
            // Each part is trimmed, so padding spaces and line breaks around key and value drop
            // out.
            return field.Split(new[] { '=' }).Select(part => part.Trim()).ToArray();
        }

        /// <summary>
        /// Reads a field whose size is given by a preceding "FieldSize" field.
        /// </summary>
        private string ReadVariableField()
        {
            // The length comes from a keyed FieldSize field and is checked against the remaining
            // bytes before reading.
            int size = CheckSize(ReadInt("FieldSize", (int)FieldSize.Text));
            return new string(file.ReadChars(size));
        }

        /// <summary>
        /// Checks that a size or count read from the file is not negative and does not exceed the remaining file length.
        /// </summary>
        private int CheckSize(int value)
        {
            // Bounds a count or size by the bytes left after the current position. For example,
            // with length 1000 and position 900, a value of 150 throws while 100 passes.
            if (value < 0 || value > file.BaseStream.Length - file.BaseStream.Position)
                throw new ExcFileIO("Wrong File Format. Invalid size " + value);
            return value;
        }
        #endregion
    }
}
