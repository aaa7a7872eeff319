/*
 * Serializes recordings into one file built from fixed-width "Field=value" text lines mixed with
 * raw binary payloads. Calls must come in this order: WriteFileHdr first, then for each recording
 * WriteRecordingHdr, any number of data writes, and FinishRecording. Each data chunk joins two
 * chains of links, one across all entities and one per entity. The backward links are written
 * directly. The forward links are written as -1 placeholders and later overwritten in place by
 * seeking back, which works because writeField emits the same width for a given field size. A
 * sampled per-entity index and per-entity sizes build up in memory, and FinishRecording appends
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.ExceptionServices;
using System.Globalization;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Every method shares one BinaryWriter and its stream position. All public methods except Open
    /// and Close take writeLock. After overwriting an earlier line, each method seeks back to the
    /// end of the stream before it releases the lock.
    /// </summary>
    public class Writer : DataIO, IWriter
    {
	    #region Variables

        /// <summary>
        /// Serializes everything that moves the stream position or changes the per-recording state.
        /// writeData and writeNextHdrFPos depend on the caller already holding it.
        /// </summary>
        private readonly object writeLock = new object();

        /// <summary>
        /// Header of the recording being written. Data methods look up entity numbers in its
        /// EntityMap and add to its EntitySizes, which FinishRecording then writes out.
        /// </summary>
        private RecordingHeader recordingHdr;
        
        // NOTE: This applies to the next header position of many types of segments.
        //       There is one in the beginning of the chunk, one for the channel ID and one for the channel specific
        //       headder chunk.
        //       It is convenient to keep track of all these <b>Hdr</b> positions so that often used lines
        //       don't have to be re-written entirely. Since we can jump back when we need a position set,
        //       it is faster to just overwrite this one exact line.
        private long hdrFPosFirstRecordingHdr = -1;
        /// <summary>
        /// The field that the next chunk of any entity must overwrite: the recording header's
        /// FPosNext at first, then the FPosNext line of the latest chunk.
        /// </summary>
        private long hdrFPosNextSegmentHdr = -1;
        /// <summary>
        /// Position of the Duration line in the current recording header. FinishRecording
        /// overwrites it and then sets this back to -1.
        /// </summary>
        private long hdrFPosDuration = -1;
        /// <summary>
        /// Position where FinishRecording starts the EntitySizes block.
        /// </summary>
        private long fPosEntitySizes = -1;
        /// <summary>
        /// Position of the FPosEntitySizes placeholder in the current recording header.
        /// </summary>
        private long hdrFPosEntitySizes = -1;
        /// <summary>
        /// Start position of the current recording header. It is written into the previous
        /// recording's link line, or into the file header's FPosFirstRecordingHdr.
        /// </summary>
        private long fPosNextRecordingHdr = -1;
        /// <summary>
        /// Position of the current recording's FPosNextRecordingHdr placeholder. It stays -1 until
        /// the first recording header, which is how WriteRecordingHdr decides to overwrite the file
        /// header instead. It is kept across recordings, so the recordings form a chain.
        /// </summary>
        private long hdrFPosNextRecordingHdr = -1;
        /// <summary>
        /// Start position of the chunk header that writeData is writing.
        /// </summary>
        private long fPosDataChunkHdr = -1;
        /// <summary>
        /// Start of the most recent chunk of any entity, or -1 before a recording's first chunk. It
        /// is written as FPosPrev of the next chunk.
        /// </summary>
        private long fPosPrevSegmentHdr = -1;
        
        // ReSharper disable once InconsistentNaming
        private Dictionary<int, long> hdrFPosNextChSegmentHdr = new Dictionary<int, long>();
        /// <summary>
        /// For each entity, the start of its latest chunk, or -1 before it has one. It becomes
        /// FPosPrevID of that entity's next chunk.
        /// </summary>
        private Dictionary<int, long> fPosPrevChSegmentHdr = new Dictionary<int, long>();
        /// <summary>
        /// For each entity, the position of its FPosIndex placeholder in the recording header.
        /// </summary>
        private Dictionary<int, long> hdrFPosIndex = new Dictionary<int, long>();
        /// <summary>
        /// For each entity, the position of its index block, filled in by FinishRecording.
        /// </summary>
        private Dictionary<int, long> fPosIndex = new Dictionary<int, long>();

        /// <summary>
        /// For each entity, a flat list alternating timestamp and chunk position, with one pair per
        /// sampled chunk. FinishRecording writes it out as raw 8-byte values.
        /// </summary>
        private Dictionary<int, List<long>> index = new Dictionary<int, List<long>>();
        /// <summary>
        /// For each entity, the number of chunks written so far in this recording. It drives index
        /// sampling and is also the Index value written by WriteAverage.
        /// </summary>
        private Dictionary<int, int> indexCount = new Dictionary<int, int>();
        /// <summary>
        /// For each entity, the index sampling step: 100 for frame entities and 10 for every other
        /// kind.
        /// </summary>
        private Dictionary<int, int> indexInterval = new Dictionary<int, int>();

        private BinaryWriter file;
        /// <summary>
        /// Scratch payload buffers start at one byte and are replaced only when a payload of a
        /// different length arrives. The data buffer is shared by WriteAnalog and WriteFrame under
        /// writeLock.
        /// </summary>
        private byte[] writeDataByteBuffer = new byte[1];
        private byte[] writeSegmentByteBuffer = new byte[1];
        private byte[] writeEventByteBuffer = new byte[1];

        /// <summary>
        /// Used only for the filter cut-off frequencies. The other numeric fields format with the
        /// current culture through plain ToString().
        /// </summary>
        private readonly CultureInfo culture = new CultureInfo("en-US");
		#endregion Variables

		#region Methods
        #region Basics

        /// <param name="fileName">The relative or absolute path to the file to open.</param>
        public void Open(String fileName)
        {
            // FileMode.Create replaces any existing file, and the stream starts at position 0,
            // which is where WriteFileHdr writes.
            file = new BinaryWriter(File.Open(fileName, FileMode.Create));
        }


        public void Close()
        {
            // Closing the writer also closes its stream. If FinishRecording has not run, the last
            // recording's placeholders still read -1.
            file.Close();
        }
        #endregion Basics


        #region FileHeader and RecordingHeaders metadata
        /// <summary>
        /// Writes the file header at the current position. It must run before the first
        /// WriteRecordingHdr, which seeks to the FPosFirstRecordingHdr line remembered here.
        /// </summary>
        public void WriteFileHdr(FileHeader hdr)
        {
            lock (writeLock)
            {
                // Magic, FileVersion, fieldCommentSize and eol come from the base class.
                writeField((int)FieldSize.Text, "FileID", Magic);
                writeField((int)FieldSize.Text, "FileVersion", FileVersion.ToString());
                
                // Remember this placeholder so the first recording header can overwrite it with
                // its own start position.
                hdrFPosFirstRecordingHdr = file.BaseStream.Position;
                writeField((int) FieldSize.Text, "FPosFirstRecordingHdr", (-1).ToString());
                
                writeField(2 * (int)FieldSize.Text, "MeaName", hdr.MeaName);
                writeField((int)FieldSize.Text, "MeaSN", hdr.MeaSN);
                writeField(2 * (int)FieldSize.Text, "MeaLayout", hdr.MeaLayout);

                // The date is written twice. The invariant-culture text drops fractions of a
                // second, while DateTicks keeps the exact tick count.
                var dateTime = new DateTime(hdr.DateTicks);
                writeField((int)FieldSize.Text, "Date", dateTime.ToString(CultureInfo.InvariantCulture));
                writeField((int)FieldSize.Text, "DateTicks", hdr.DateTicks.ToString());

                writeField((int)FieldSize.Text, "ProgramName", hdr.ProgramName);
                writeField((int)FieldSize.Text, "ProgramVersion", hdr.ProgramVersion);
                writeField((int)FieldSize.Text, "Guid", hdr.Guid.ToString());

                writeField((int)FieldSize.Text, "TickUnit", hdr.TickUnit.Type.ToString());
                writeField((int)FieldSize.Text, "TickUnitExponent", hdr.TickUnit.Exponent.ToString());
                
                writeField(fieldCommentSize, "Comment", hdr.Comment);
                writeField((int)FieldSize.Text, "CheckSum", hdr.CheckSum.ToString());
            }
        }


        /// <summary>
        /// Starts a new recording. It clears all per-recording link and index state, links this
        /// header from the previous one, and writes the stream and entity descriptions. It does not
        /// finish the previous recording, so FinishRecording must already have run for it.
        /// </summary>
        public void WriteRecordingHdr(RecordingHeader hdr)
        {
            lock (writeLock)
            {
                recordingHdr = hdr;
                // Chunks never link back across recordings: the first chunk gets FPosPrev=-1, and
                // every entity's FPosPrevID starts over.
                fPosPrevSegmentHdr = -1;
                fPosPrevChSegmentHdr.Clear();

                hdrFPosNextSegmentHdr = -1;
                hdrFPosNextChSegmentHdr.Clear();
                hdrFPosIndex.Clear();

                fPosIndex.Clear();

                // The field-info methods below rebuild the index state entity by entity.
                index.Clear();
                indexCount.Clear();
                indexInterval.Clear();

                // The stream is at its end here, so this is where the new header starts.
                fPosNextRecordingHdr = file.BaseStream.Position;
                 
                // A value of -1 means there is no earlier recording header, so the file header's
                // line is overwritten instead. Otherwise the previous recording's
                // FPosNextRecordingHdr line is overwritten; for example, a second recording
                // starting at 5000 writes 5000 there.
                if (hdrFPosNextRecordingHdr != -1)
                {
                    file.BaseStream.Seek(hdrFPosNextRecordingHdr, SeekOrigin.Begin);
                    writeField((int) FieldSize.Text, "FPosNextRecordingHdr", fPosNextRecordingHdr.ToString());
                    // The overwritten line lies earlier in the file, so return to the end before
                    // appending.
                    file.BaseStream.Seek(0, SeekOrigin.End);
                }
                else
                {
                    // This depends on WriteFileHdr having recorded the position. If it is still
                    // -1, the seek targets a negative position and throws.
                    file.BaseStream.Seek(hdrFPosFirstRecordingHdr, SeekOrigin.Begin);
                    writeField((int) FieldSize.Text, "FPosFirstRecordingHdr", fPosNextRecordingHdr.ToString());
                    file.BaseStream.Seek(0, SeekOrigin.End);
                }

                writeField((int) FieldSize.Text, "RecordingID", hdr.RecordingID.ToString());

                // The recording's first data chunk overwrites this line with its own position,
                // through writeNextHdrFPos.
                hdrFPosNextSegmentHdr = file.BaseStream.Position;
                writeField((int) FieldSize.Text, "FPosNext", (-1).ToString());
                
                // This becomes the line that the next WriteRecordingHdr overwrites.
                hdrFPosNextRecordingHdr = file.BaseStream.Position;
                writeField((int) FieldSize.Text, "FPosNextRecordingHdr", (-1).ToString());

                // FinishRecording fills this in with the start of the EntitySizes block.
                hdrFPosEntitySizes = file.BaseStream.Position;
                writeField((int) FieldSize.Text, "FPosEntitySizes", (-1).ToString());

                writeField((int)FieldSize.Text, "RecordingType", hdr.RecordingType);

                writeField((int)FieldSize.Text, "TimeStamp", hdr.TimeStamp.ToString());

                // FinishRecording overwrites this line with its duration argument.
                hdrFPosDuration = file.BaseStream.Position;
                writeField((int)FieldSize.Text, "Duration", hdr.Duration.ToString());
                
                writeField(200, "Label", hdr.Label);

                //write number of streams
                int streams = 0;
                // Total across the five stream kinds. The descriptions follow in the order frame,
                // analog, event, segment, time stamp.
                streams += hdr.FrameStreams.Count;
                streams += hdr.AnalogStreams.Count;
                streams += hdr.EventStreams.Count;
                streams += hdr.SegmentStreams.Count;
                streams += hdr.TimeStampStreams.Count;
                writeField((int)FieldSize.Text, "Streams", streams.ToString());

                //write fieldnames and dimensions (and implicite the actual dimensions!)
                writeFrameFieldInfo(hdr);
                writeChannelFieldInfo(hdr);
                writeEventFieldInfo(hdr);
                writeSegmentFieldInfo(hdr);
                writeTimeStampFieldInfo(hdr);

                //write comment
                writeField(fieldCommentSize, "Comment", hdr.Comment);
            }
        }


        /// <summary>
        /// Describes each frame stream and its frame entities, and registers each entity's link
        /// placeholders and index state. Dictionary.Add throws if two entities in one recording
        /// share a number, whatever their stream kind.
        /// </summary>
        private void writeFrameFieldInfo(RecordingHeader hdr)
        {
            foreach (var stream in hdr.FrameStreams.Keys)
            {
                writeField((int) FieldSize.Text, "Stream", hdr.FrameStreams[stream].Stream.ToString());
                writeField((int) FieldSize.Text, "DataType", hdr.FrameStreams[stream].StreamType.ToString());
                writeField((int) FieldSize.Text, "SubDataType", hdr.FrameStreams[stream].DataSubType.ToString());
                writeField(4*(int) FieldSize.Text, "Label", hdr.FrameStreams[stream].Label);
                writeField(2*(int) FieldSize.Text, "SourceStream", hdr.FrameStreams[stream].SourceStream.ToString());

                // Entities gives how many entity descriptions follow for this stream.
                var frames = hdr.FrameStreams[stream].Entities.GetItems();
                writeField((int) FieldSize.Text, "Entities", frames.Count.ToString());
                foreach (var frame in frames.Values)
                {
                    // EntityMap turns the stream GUID and item ID into the entity number used in
                    // every chunk header.
                    var entity = hdr.EntityMap[stream][frame.ID];

                    // -1 means no chunk of this entity exists yet, so its first chunk writes
                    // FPosPrevID=-1.
                    fPosPrevChSegmentHdr.Add(entity, -1);

                    writeField((int) FieldSize.Text, "Entity", entity.ToString());

                    // The entity's first chunk seeks to this line and writes its own position
                    // there.
                    hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosNextID", (-1).ToString());

                    // FinishRecording fills this in with the position of the entity's index block.
                    hdrFPosIndex.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosIndex", (-1).ToString());
                    
                    writeField((int)FieldSize.Text, "ReferenceLeft", frame.ReferenceFrame.Left.ToString());
                    writeField((int)FieldSize.Text, "ReferenceTop", frame.ReferenceFrame.Top.ToString());
                    writeField((int)FieldSize.Text, "ReferenceRight", frame.ReferenceFrame.Right.ToString());
                    writeField((int)FieldSize.Text, "ReferenceBottom", frame.ReferenceFrame.Bottom.ToString());
                    
                    writeField((int) FieldSize.Text, "FrameID", frame.ID.ToString());
                    writeField((int) FieldSize.Text, "GroupID", frame.GroupID.ToString()); 
                    writeField(4 * (int)FieldSize.Text, "Label", frame.Label);
                    writeField((int)FieldSize.Text, "Left", frame.Frame.Left.ToString());
                    writeField((int)FieldSize.Text, "Top", frame.Frame.Top.ToString());
                    writeField((int) FieldSize.Text, "Right", frame.Frame.Right.ToString());
                    writeField((int) FieldSize.Text, "Bottom", frame.Frame.Bottom.ToString());
                    writeField((int) FieldSize.Text, "RawDataType", frame.RawDataType.ToString());
                    writeField((int) FieldSize.Text, "ADZero", frame.ADZero.ToString());
                    writeField((int) FieldSize.Text, "ADCBits", frame.ADCBits.ToString());

                    writeField((int)FieldSize.Text, "Unit", frame.Unit.Type.ToString());
                    writeField((int)FieldSize.Text, "Exponent", frame.Unit.Exponent.ToString());

                    // ConversionFactors holds the number of selected sensors, whereas the string
                    // below has one value for every cell of the frame rectangle.
                    var locations = frame.GetSelectedSensors();
                    writeField((int)FieldSize.Text, "ConversionFactors", locations.Count.ToString());
                    String convFactorMatrixString = "";
                    // Values run column by column with inclusive bounds. For example, Left=0,
                    // Right=1, Top=0, Bottom=1 gives the order (0,0) (0,1) (1,0) (1,1), so four
                    // space-separated values.
                    for (int x = frame.Frame.Left; x <= frame.Frame.Right; x++)
                    {
                        for (int y = frame.Frame.Top; y <= frame.Frame.Bottom; y++)
                        {
                            convFactorMatrixString += frame.GetSensorConversionFactor(x, y) + " ";
                        }
                    }
                    // Drop the separator after the last value.
                    convFactorMatrixString = convFactorMatrixString.TrimEnd(' ');
                    // The string's length varies, so it goes out with a FieldSize line rather than
                    // as a fixed-width field.
                    writeStringAndSize(convFactorMatrixString);

                    writeField((int)FieldSize.Text, "Tick", frame.Tick.ToString());

                    writeField((int) FieldSize.Text, "HighPassFilterType", frame.HighPassFilterType);
                    writeField((int) FieldSize.Text, "HighPassFilterOrder", frame.HighPassFilterOrder.ToString());
                    // Formatted with the en-US culture field rather than the current culture.
                    writeField((int) FieldSize.Text, "HighPassFilterCutOffFrequency",
                        frame.HighPassFilterCutOffFrequency.ToString(culture));
                    writeField((int) FieldSize.Text, "LowPassFilterType", frame.LowPassFilterType);
                    writeField((int) FieldSize.Text, "LowPassFilterOrder", frame.LowPassFilterOrder.ToString());
                    writeField((int) FieldSize.Text, "LowPassFilterCutOffFrequency",
                        frame.LowPassFilterCutOffFrequency.ToString(culture));
                    
                    // Frames are indexed at every 100th chunk.
                    index.Add(entity, new List<long>());
                    indexCount.Add(entity, 0);
                    indexInterval.Add(entity, 100);
                }
            }           
        }


        /// <summary>
        /// Uses the same layout as the frame descriptions, but for analog streams, and
        /// writeChannelInfo writes each channel's details.
        /// </summary>
        private void writeChannelFieldInfo(RecordingHeader hdr)
        {
            foreach (var stream in hdr.AnalogStreams.Keys)
            {
                writeField((int) FieldSize.Text, "Stream", hdr.AnalogStreams[stream].Stream.ToString());
                writeField((int) FieldSize.Text, "DataType", hdr.AnalogStreams[stream].StreamType.ToString());
                writeField((int) FieldSize.Text, "SubDataType", hdr.AnalogStreams[stream].DataSubType.ToString());
                writeField(4*(int) FieldSize.Text, "Label", hdr.AnalogStreams[stream].Label);
                writeField(2*(int) FieldSize.Text, "SourceStream", hdr.AnalogStreams[stream].SourceStream.ToString());

                var channels = hdr.AnalogStreams[stream].Entities.GetItems();
                writeField((int) FieldSize.Text, "Entities", channels.Count.ToString());
                foreach (var channel in channels.Values)
                {
                    var entity = hdr.EntityMap[stream][channel.ID];

                    fPosPrevChSegmentHdr.Add(entity, -1);

                    writeField((int) FieldSize.Text, "Entity", entity.ToString());

                    hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosNextID", (-1).ToString());

                    hdrFPosIndex.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosIndex", (-1).ToString());

                    writeChannelInfo(channel);

                    //indices
                    index.Add(entity, new List<long>());
                    indexCount.Add(entity, 0);
                    // Analog channels are indexed at every 10th chunk.
                    indexInterval.Add(entity, 10);

                    
                }
            }
        }


        /// <summary>
        /// Describes event streams. Each event entity is followed by a SourceChannels count and one
        /// full channel description per source channel.
        /// </summary>
        private void writeEventFieldInfo(RecordingHeader hdr)
        {
            foreach (var stream in hdr.EventStreams.Keys)
            {
                writeField((int) FieldSize.Text, "Stream", hdr.EventStreams[stream].Stream.ToString());
                writeField((int) FieldSize.Text, "DataType", hdr.EventStreams[stream].StreamType.ToString());
                writeField((int) FieldSize.Text, "SubDataType", hdr.EventStreams[stream].DataSubType.ToString());
                writeField(4*(int) FieldSize.Text, "Label", hdr.EventStreams[stream].Label);
                writeField(2*(int) FieldSize.Text, "SourceStream", hdr.EventStreams[stream].SourceStream.ToString());

                var events = hdr.EventStreams[stream].Entities.GetItems();
                writeField((int) FieldSize.Text, "Entities", events.Count.ToString());
                foreach (var ev in events.Values)
                {
                    var entity = hdr.EntityMap[stream][ev.ID];

                    fPosPrevChSegmentHdr.Add(entity, -1);

                    writeField((int) FieldSize.Text, "Entity", entity.ToString());

                    hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosNextID", (-1).ToString());

                    hdrFPosIndex.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosIndex", (-1).ToString());
                    
                    writeField((int) FieldSize.Text, "EventID", ev.ID.ToString());
                    writeField((int) FieldSize.Text, "GroupID", ev.GroupID.ToString());
                    writeField(4*(int)FieldSize.Text, "Label", ev.Label);
                    writeField((int) FieldSize.Text, "RawDataType", ev.RawDataType.ToString());

                    // This count tells how many writeChannelInfo blocks follow.
                    writeField((int)FieldSize.Text, "SourceChannels", ev.SourceChannels.Count.ToString());
                    foreach (var sourceChannelID in ev.SourceChannels.Keys)
                    {
                        var channel = ev.SourceChannels[sourceChannelID];
                        writeChannelInfo(channel);
                    }

                    index.Add(entity, new List<long>());
                    indexCount.Add(entity, 0);
                    indexInterval.Add(entity, 10);

                    
                }
            }
        }


        /// <summary>
        /// Writes one channel description as fixed-width lines. Analog entities and the source
        /// channels of event, segment and time stamp entities all use it, so they share this field
        /// order.
        /// </summary>
        private void writeChannelInfo(InfoChannel channel)
        {
            writeField((int) FieldSize.Text, "ChID", channel.ID.ToString());
            writeField((int) FieldSize.Text, "GroupID", channel.GroupID.ToString());
            writeField(4*(int)FieldSize.Text, "Label", channel.Label);
            writeField((int) FieldSize.Text, "RawDataType", channel.RawDataType.ToString());
            writeField((int) FieldSize.Text, "ADZero", channel.ADZero.ToString());
            writeField((int) FieldSize.Text, "ADCBits", channel.ADCBits.ToString());

            writeField((int)FieldSize.Text, "Unit", channel.Unit.Type.ToString());
            writeField((int)FieldSize.Text, "Exponent", channel.Unit.Exponent.ToString());

            writeField((int)FieldSize.Text, "ConversionFactor", channel.ConversionFactor.ToString());

            // Offset and ElectrodeGroup use a 20-character field, so writeField cuts longer
            // values.
            writeField(20, "Offset", channel.Offset.ToString());
            writeField(20, "ElectrodeGroup", channel.ElectrodeGroup.ToString());
            writeField((int)FieldSize.Text, "Tick", channel.Tick.ToString());

            writeField((int) FieldSize.Text, "HighPassFilterType", channel.HighPassFilterType);
            writeField((int) FieldSize.Text, "HighPassFilterOrder", channel.HighPassFilterOrder.ToString());
            writeField((int) FieldSize.Text, "HighPassFilterCutOffFrequency",
                channel.HighPassFilterCutOffFrequency.ToString(culture));
            writeField((int) FieldSize.Text, "LowPassFilterType", channel.LowPassFilterType);
            writeField((int) FieldSize.Text, "LowPassFilterOrder", channel.LowPassFilterOrder.ToString());
            writeField((int) FieldSize.Text, "LowPassFilterCutOffFrequency",
                channel.LowPassFilterCutOffFrequency.ToString(culture));
        }


        /// <summary>
        /// Describes time stamp streams, with each entity's unit and its source channels.
        /// </summary>
        private void writeTimeStampFieldInfo(RecordingHeader hdr)
        {
            foreach (var stream in hdr.TimeStampStreams.Keys)
            {
                writeField((int) FieldSize.Text, "Stream", hdr.TimeStampStreams[stream].Stream.ToString());
                writeField((int) FieldSize.Text, "DataType", hdr.TimeStampStreams[stream].StreamType.ToString());
                writeField((int) FieldSize.Text, "SubDataType", hdr.TimeStampStreams[stream].DataSubType.ToString());
                writeField(4*(int) FieldSize.Text, "Label", hdr.TimeStampStreams[stream].Label);
                writeField(2*(int) FieldSize.Text, "SourceStream", hdr.TimeStampStreams[stream].SourceStream.ToString());

                var timeStamps = hdr.TimeStampStreams[stream].Entities.GetItems();
                writeField((int) FieldSize.Text, "Entities", timeStamps.Count.ToString());
                foreach (var ts in timeStamps.Values)
                {
                    var entity = hdr.EntityMap[stream][ts.ID];

                    fPosPrevChSegmentHdr.Add(entity, -1);

                    writeField((int) FieldSize.Text, "Entity", entity.ToString());

                    hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosNextID", (-1).ToString());

                    hdrFPosIndex.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosIndex", (-1).ToString());

                    writeField((int) FieldSize.Text, "TimeStampID", ts.ID.ToString());
                    writeField((int) FieldSize.Text, "GroupID", ts.GroupID.ToString());
                    writeField(4*(int)FieldSize.Text, "Label", ts.Label);
                    
                    writeField((int) FieldSize.Text, "UnitType", ts.Unit.Type.ToString());
                    writeField((int) FieldSize.Text, "UnitExponent", ts.Unit.Exponent.ToString());

                    writeField((int)FieldSize.Text, "SourceChannels", ts.SourceChannels.Count.ToString());
                    foreach (var sourceChannelID in ts.SourceChannels.Keys)
                    {
                        var channel = ts.SourceChannels[sourceChannelID];
                        writeChannelInfo(channel);
                    }

                    index.Add(entity, new List<long>());
                    indexCount.Add(entity, 0);
                    indexInterval.Add(entity, 10);
                }
            }
        }


        /// <summary>
        /// Describes segment streams, including each segment's type, pre- and post-intervals, and
        /// its source channels.
        /// </summary>
        private void writeSegmentFieldInfo(RecordingHeader hdr)
        {
            foreach (var stream in hdr.SegmentStreams.Keys)
            {
                writeField((int) FieldSize.Text, "Stream", hdr.SegmentStreams[stream].Stream.ToString());
                writeField((int) FieldSize.Text, "DataType", hdr.SegmentStreams[stream].StreamType.ToString());
                writeField((int) FieldSize.Text, "SubDataType", hdr.SegmentStreams[stream].DataSubType.ToString());
                writeField(4*(int) FieldSize.Text, "Label", hdr.SegmentStreams[stream].Label);
                writeField(2*(int) FieldSize.Text, "SourceStream", hdr.SegmentStreams[stream].SourceStream.ToString());

                var segments = hdr.SegmentStreams[stream].Entities.GetItems();
                writeField((int) FieldSize.Text, "Entities", segments.Count.ToString());
                foreach (var segment in segments.Values)
                {
                    var entity = hdr.EntityMap[stream][segment.ID];

                    fPosPrevChSegmentHdr.Add(entity, -1);

                    writeField((int) FieldSize.Text, "Entity", entity.ToString());

                    hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosNextID", (-1).ToString());

                    hdrFPosIndex.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "FPosIndex", (-1).ToString());

                    writeField((int) FieldSize.Text, "SegmentID", segment.ID.ToString());
                    writeField((int) FieldSize.Text, "GroupID", segment.GroupID.ToString());
                    writeField((int) FieldSize.Text, "SegmentType", segment.SegmentType.ToString());
                    writeField(4 * (int)FieldSize.Text, "Label", segment.Label);
                    writeField((int)FieldSize.Text, "PreInterval", segment.PreInterval.ToString());
                    writeField((int)FieldSize.Text, "PostInterval", segment.PostInterval.ToString());

                    writeField((int)FieldSize.Text, "SourceChannels", segment.SourceChannels.Count.ToString());
                    foreach (var sourceChannelID in segment.SourceChannels.Keys)
                    {
                        var channel = segment.SourceChannels[sourceChannelID];
                        writeChannelInfo(channel);
                    }

                    index.Add(entity, new List<long>());
                    indexCount.Add(entity, 0);
                    indexInterval.Add(entity, 10);

                    
                }
            }
            
        }



        /// <summary>
        /// Closes the current recording. It appends the entity size table and one index block per
        /// entity, then seeks back to fill in FPosEntitySizes, Duration and each entity's
        /// FPosIndex, and finishes at the stream end. It must run once per recording, before the
        /// next WriteRecordingHdr and before Close. A second call for the same recording adds the
        /// entities to fPosIndex again, and Add throws.
        /// </summary>
        public void FinishRecording(long duration)
        {
            lock (writeLock)
            {
                // Remember where the size table starts so the header can point to it.
                fPosEntitySizes = file.BaseStream.Position;

                //entity sizes            
                writeField((int) FieldSize.Text, "EntitySizes", recordingHdr.EntitySizes.Count.ToString());

                // One Entity/Size pair per entity. Analog and time stamp sizes count samples or
                // stamps; the other kinds count chunks.
                foreach (var entity in recordingHdr.EntitySizes.Keys)
                {
                    writeField((int) FieldSize.Text, "Entity", entity.ToString());
                    writeField((int) FieldSize.Text, "Size", recordingHdr.EntitySizes[entity].ToString());
                }

                // A snapshot of the index keys. Both loops below walk this same list, so each
                // FPosIndex line receives the position of its own block.
                var byKeySorted = new List<int>(index.Keys);
                for (int i = 0; i < byKeySorted.Count; i++)
                {
                    // write indices
                    int entity = byKeySorted[i];
                    // Each long takes 8 bytes, copied in the machine's byte order. For example,
                    // three sampled chunks give 6 longs, or 48 bytes.
                    var indices = new byte[index[entity].Count*8];
                    Buffer.BlockCopy(index[entity].ToArray(), 0, indices, 0, index[entity].Count*8);

                    fPosIndex.Add(entity, file.BaseStream.Position);
                    writeField((int) FieldSize.Text, "EntityIndex", entity.ToString());
                    // Size counts longs, not bytes or pairs.
                    writeField((int) FieldSize.Text, "Size", index[entity].Count.ToString());
                    file.Write(indices, 0, indices.Length);
                }

                //write entity sizes chunk position for reading
                if (hdrFPosEntitySizes != -1)
                {
                    // This runs once per recording header, because the position is then set to -1.
                    file.BaseStream.Seek(hdrFPosEntitySizes, SeekOrigin.Begin);
                    writeField((int) FieldSize.Text, "FPosEntitySizes", fPosEntitySizes.ToString());
                    hdrFPosEntitySizes = -1;
                }
                
                //write true duration if it was unknown earlier
                if (hdrFPosDuration != -1)
                {
                    // Replaces the Duration written by WriteRecordingHdr with the final value, in
                    // the same field width.
                    file.BaseStream.Seek(hdrFPosDuration, SeekOrigin.Begin);
                    writeField((int)FieldSize.Text, "Duration", duration.ToString());
                    hdrFPosDuration = -1;
                }
                
                //write hdr pos for entity indices
                for (int i = 0; i < byKeySorted.Count; i++)
                {
                    int entity = byKeySorted[i];
                    // The seeks are absolute, so these lines can be overwritten in any order.
                    file.BaseStream.Seek(hdrFPosIndex[entity], SeekOrigin.Begin);
                    writeField((int) FieldSize.Text, "FPosIndex", fPosIndex[entity].ToString());
                }

                //reset file pointer
                file.BaseStream.Seek(0, SeekOrigin.End);
            }
        }


        #endregion FileHeader and RecordingHeaders metadata


        #region Recording Data

        #region Analog and Frame

        /// <summary>
        /// Appends one analog chunk: the chunk header from writeData, TimeStamp and byte Size
        /// lines, then the raw samples. typeSize must be the byte size of T. For example, 1000
        /// shorts with typeSize 2 give 2000 bytes. Buffer.BlockCopy accepts only arrays of
        /// primitive types.
        /// </summary>
        public void WriteAnalog<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct
        {
            lock (writeLock)
            {
                int entity = recordingHdr.EntityMap[stream][id];

                Int32 size = data.Length*typeSize;
                // The buffer is written whole, so it must be exactly size bytes. It is reallocated
                // only when the length changes.
                if (writeDataByteBuffer.Length != size)
                {
                    writeDataByteBuffer = new byte[size];
                }
                // Copying before writeData means a failing copy leaves no partial chunk in the
                // file.
                Buffer.BlockCopy(data, 0, writeDataByteBuffer, 0, size);
            
                writeData(entity, timeStamp);

                writeField((int) FieldSize.Text, "TimeStamp", timeStamp.ToString());
                writeField((int) FieldSize.Text, "Size", size.ToString());

                file.Write(writeDataByteBuffer, 0, writeDataByteBuffer.Length);

                //update internal counter
                indexCount[entity] = indexCount[entity] + 1;
                // indexCount rises only after writeData, so the first chunk is tested with 0 and
                // is indexed. Analog sizes grow by the number of samples.
                recordingHdr.EntitySizes[entity] = recordingHdr.EntitySizes[entity] + data.Length;
            }
        }

        /// <summary>
        /// Same chunk layout as WriteAnalog, sharing its scratch buffer, but EntitySizes grows by
        /// one per frame chunk.
        /// </summary>
        public void WriteFrame<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct
        {
            lock (writeLock)
            {
                int entity = recordingHdr.EntityMap[stream][id];

                Int32 size = data.Length*typeSize;
                if (writeDataByteBuffer.Length != size)
                {
                    writeDataByteBuffer = new byte[size];
                }
                Buffer.BlockCopy(data, 0, writeDataByteBuffer, 0, size);

                writeData(entity, timeStamp);

                writeField((int) FieldSize.Text, "TimeStamp", timeStamp.ToString());
                writeField((int) FieldSize.Text, "Size", size.ToString());

                file.Write(writeDataByteBuffer, 0, writeDataByteBuffer.Length);

                //update internal counter
                indexCount[entity] = indexCount[entity] + 1;
                recordingHdr.EntitySizes[entity] = recordingHdr.EntitySizes[entity] + 1;
            }
        }
        #endregion Analog and Frame


        #region Segment and Event
        /// <summary>
        /// Appends one segment chunk with one payload per source entity. Every array is copied with
        /// the first entry's byte length, so all must be equally long. With an empty dictionary,
        /// Size and SourceEntities are 0 and no payload follows. Tag defaults to -1.
        /// </summary>
        public void WriteSegment<T>(Guid stream, int id, Int64 timeStamp,
            Dictionary<Int32, T[]> data, Int32 typeSize, Int32 tag = -1) where T : struct
        {
            lock (writeLock)
            {
                int entity = recordingHdr.EntityMap[stream][id];

                Int32 size = 0;
                // Only the first entry sets size; the loop breaks straight away.
                foreach (var entry in data)
                {
                    size = entry.Value.Length*typeSize;
                    if (writeSegmentByteBuffer.Length != size)
                    {
                        writeSegmentByteBuffer = new byte[size];
                    }
                    break;
                }

                writeData(entity, timeStamp);

                writeField((int) FieldSize.Text, "TimeStamp", timeStamp.ToString());
                writeField((int) FieldSize.Text, "Size", size.ToString());

                writeField((int) FieldSize.Text, "SourceEntities", data.Count.ToString());

                foreach (var entry in data)
                {
                    // Each entry reuses the same buffer: a SourceEntity line naming the key, then
                    // the raw bytes.
                    Buffer.BlockCopy(entry.Value, 0, writeSegmentByteBuffer, 0, size);
                    writeField((int) FieldSize.Text, "SourceEntity", entry.Key.ToString());
                    file.Write(writeSegmentByteBuffer, 0, writeSegmentByteBuffer.Length);
                }

                // Tag comes after all the payloads.
                writeField((int) FieldSize.Text, "Tag", tag.ToString());

                //update internal counter
                indexCount[entity] = indexCount[entity] + 1;
                recordingHdr.EntitySizes[entity] = recordingHdr.EntitySizes[entity] + 1;
            }
        }


        /// <summary>
        /// Appends one event chunk, with TimeStamp, Duration and byte Size lines followed by the
        /// raw data in its own scratch buffer.
        /// </summary>
        public void WriteEvent<T>(Guid stream, int id, Int64 timeStamp, Int64 duration, T[] data,
            Int32 typeSize) where T : struct
        {
            lock (writeLock)
            {
                int entity = recordingHdr.EntityMap[stream][id];

                Int32 size = data.Length*typeSize;
                if (writeEventByteBuffer.Length != size)
                {
                    writeEventByteBuffer = new byte[size];
                }
                Buffer.BlockCopy(data, 0, writeEventByteBuffer, 0, size);

                writeData(entity, timeStamp);

                writeField((int) FieldSize.Text, "TimeStamp", timeStamp.ToString());
                writeField((int) FieldSize.Text, "Duration", duration.ToString());
                writeField((int) FieldSize.Text, "Size", size.ToString());

                file.Write(writeEventByteBuffer, 0, writeEventByteBuffer.Length);

                //update internal counter
                indexCount[entity] = indexCount[entity] + 1;
                recordingHdr.EntitySizes[entity] = recordingHdr.EntitySizes[entity] + 1;
            }
        }
        #endregion Segment and Event


        #region Timestamp and Averageview

        /// <summary>
        /// Appends one chunk covering from..to, and the index and chunk header use from as its
        /// timestamp. Size is the number of stamps. Each stamp is written as Timestamp then Tag,
        /// using the BinaryWriter overloads for their types.
        /// </summary>
        public void WriteTimeStamp(Guid stream, int id, Int64 from, Int64 to, TimeStamp[] data)
        {
            lock (writeLock)
            {
                int entity = recordingHdr.EntityMap[stream][id];

                writeData(entity, from);

                writeField((int) FieldSize.Text, "From", from.ToString());
                writeField((int) FieldSize.Text, "To", to.ToString());
                writeField((int) FieldSize.Text, "Size", data.Length.ToString());
                foreach (TimeStamp t in data)
                {
                    file.Write(t.Timestamp);
                    file.Write(t.Tag);
                }

                //update internal counter
                indexCount[entity] = indexCount[entity] + 1;
                recordingHdr.EntitySizes[entity] = recordingHdr.EntitySizes[entity] + data.Length;
            }
        }


        /// <summary>
        /// Appends an averaged block: Index, From, To and Samples lines, then a bare Mean marker
        /// with its Size and bytes, then a bare StdDev marker with its Size and bytes. Both arrays
        /// are converted before the lock is taken. stddev is copied with mean's byte length, so it
        /// must be at least as long.
        /// </summary>
        public void WriteAverage<T>(Guid stream, int id, Int64 from, Int64 to, T[] mean, T[] stddev,
            Int32 samples, Int32 typeSize) where T : struct
        {
            Int32 size = mean.Length*typeSize;
            byte[] meanByteBuffer = new byte[size];
            byte[] stddevByteBuffer = new byte[size];
            Buffer.BlockCopy(mean, 0, meanByteBuffer, 0, size);
            Buffer.BlockCopy(stddev, 0, stddevByteBuffer, 0, size);
            
            lock (writeLock)
            {
                int entity = recordingHdr.EntityMap[stream][id];
                writeData(entity, from);

                // Index is the entity's chunk count before this chunk, starting at 0.
                writeField((int) FieldSize.Text, "Index", indexCount[entity].ToString());
                writeField((int) FieldSize.Text, "From", from.ToString());
                writeField((int) FieldSize.Text, "To", to.ToString());
                writeField((int) FieldSize.Text, "Samples", samples.ToString());
                // An empty value writes only the field name, so this line reads Mean.
                writeField((int) FieldSize.Text, "Mean", "");
                writeField((int) FieldSize.Text, "Size", size.ToString());
                file.Write(meanByteBuffer, 0, meanByteBuffer.Length);
                writeField((int) FieldSize.Text, "StdDev", "");
                writeField((int) FieldSize.Text, "Size", size.ToString());
                file.Write(stddevByteBuffer, 0, stddevByteBuffer.Length);

                //update internal counter
                indexCount[entity] = indexCount[entity] + 1;
                recordingHdr.EntitySizes[entity] = recordingHdr.EntitySizes[entity] + 1;
            }
        }
        #endregion Timestamp and Averageview

        #endregion Recording Data


        #region Data Chunk Writing
        //not thread safe, needs to be handled externally!
        private void writeData(int entity, Int64 timeStamp)
        {
            // Writes the chunk header shared by all data kinds. First it overwrites the previous
            // forward links, then it writes Entity, FPosPrev, FPosPrevID and -1 placeholders for
            // FPosNext and FPosNextID. The stream is left after them for the caller's payload. The
            // caller must hold writeLock, with the stream at its end.
            fPosDataChunkHdr = file.BaseStream.Position;

            // With interval 10, chunks numbered 0, 10 and 20 are indexed, so 25 chunks add three
            // pairs.
            if (indexCount[entity]%indexInterval[entity] == 0)
            {
                index[entity].Add(timeStamp);
                index[entity].Add(fPosDataChunkHdr);
            }

            // Points the previous FPosNext line, in the recording header or the last chunk, and
            // this entity's previous FPosNextID line at this chunk.
            writeNextHdrFPos(entity, fPosDataChunkHdr);

            writeField((int) FieldSize.Text, "Entity", entity.ToString());
            writeField((int) FieldSize.Text, "FPosPrev", fPosPrevSegmentHdr.ToString());
            // This is updated only after the old value is written, so FPosPrev names the preceding
            // chunk.
            fPosPrevSegmentHdr = fPosDataChunkHdr;

            // keep pointer information
            writeField((int) FieldSize.Text, "FPosPrevID", fPosPrevChSegmentHdr[entity].ToString());
            // fPosPrevSegmentHdr now holds this chunk's position, so this records the chunk as the
            // entity's latest.
            fPosPrevChSegmentHdr[entity] = fPosPrevSegmentHdr;

            // The next chunk of any entity, and the next chunk of this entity, will overwrite
            // these two placeholders.
            hdrFPosNextSegmentHdr = file.BaseStream.Position;
            writeField((int) FieldSize.Text, "FPosNext", (-1).ToString());

            hdrFPosNextChSegmentHdr[entity] = file.BaseStream.Position;
            writeField((int) FieldSize.Text, "FPosNextID", (-1).ToString());
        }

        /// <summary>
        /// Both target lines were written with the same field size, so each rewrite replaces
        /// exactly one line without shifting anything after it.
        /// </summary>
        private void writeNextHdrFPos(int entity, long fPosHdr)
        {
            //jump back to the header field which stores the position of the next header chunk / data chunk
            file.BaseStream.Seek(hdrFPosNextSegmentHdr, SeekOrigin.Begin);

            //write position of this data chunk as the next
            writeField((int) FieldSize.Text, "FPosNext", fPosHdr.ToString());

            // The per-entity target is either the FPosNextID line in the entity's description or
            // the one in its previous chunk.
            file.BaseStream.Seek(hdrFPosNextChSegmentHdr[entity], SeekOrigin.Begin);
            writeField((int) FieldSize.Text, "FPosNextID", fPosHdr.ToString());

            //reset file pointer
            file.BaseStream.Seek(0, SeekOrigin.End);
        }
        #endregion Data Chunk Writing


        #region Helper functions
        /// <summary>
        /// Writes the specified field and value to file and checks for field length.
        /// Remaining writing space in the field will be filled with spaces,
        /// so the line will end properly
        /// </summary>
        /// <param name="fieldSize">Size of the field.</param>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        private void writeField(int fieldSize, String field, String value)
        {
            // Produces Field=value (cut if needed), padded with spaces to fieldSize minus the eol
            // length, then eol. For example, fieldSize 20, field Offset and a 15-character value:
            // 6+15+3 is at least 20, so the value is cut to 11 characters.
            String strValue;

            // An empty value writes only the field name, which serves as a marker line such as
            // Mean or StdDev.
            if (value.Length == 0)
            {
                strValue = field;
            }
            else if (field.Length + value.Length + 3 >= fieldSize)
            {
                // The cut keeps the text at fieldSize-2 characters.
                strValue = field + "=" + value.Substring(0, fieldSize - field.Length - 3);
            }
            else
            {
                strValue = field + "=" + value;
            }

            //Fillup Whitespace and make line end properly
            String completeLine = strValue.PadRight(fieldSize - eol.Length, ' ');
            completeLine += eol;

            // BinaryWriter encodes the characters with its encoding, UTF-8 as opened here, so a
            // line takes fieldSize bytes only when every character is single-byte.
            file.Write(completeLine.ToCharArray());
        }


        /// <summary>
        /// Writes a string and its size to file
        /// </summary>
        /// <param name="text">The text</param>
        private void writeStringAndSize(String text)
        {
            // The eol is included in FieldSize, which counts characters, and the raw characters
            // follow with no padding.
            text += eol;
            char[] bytes = text.ToCharArray();
            writeField((int) FieldSize.Text, "FieldSize", bytes.Length.ToString());
            file.Write(bytes);
        }
        #endregion Helper functions
	    #endregion Methods
	}
}
