/*
 * Reads a recorded data file through the CMC_StreamFileNet library and serves it through
 * IRawDataReader as a single recording with ID 0. OpenMcdFile opens the file and picks an MEA
 * layout from the source type or the MEA name. It then sorts each stream by the first four
 * characters of its buffer ID into electrode, auxiliary, digital, filter, spike or trigger stream
 * settings, and registers them in a RecordingHeader and a StreamSettingsPersistent. Unless only a
 * file list is being loaded, it also counts samples, spikes and events by reading each stream to
 * its end. All reader state lives in dictionaries keyed by stream GUID, so a SetReaderPosition
 * call must come before ReadNextAnalog, ReadNextSegment or ReadNextEvent. Digital words are
 * decoded up front into per-bit edge lists, which are served under a fixed digital-event GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using MC_StreamNetLib;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using Convert = System.Convert;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Instances hold cursors and decoded buffers for each stream, so every read call changes state
    /// seen by later calls. OpenMcdFile must run first, because it creates the per-stream
    /// dictionaries and RecordingHdr that all reader methods index.
    /// </summary>
    public class McdFileHandler : IRawDataReader
    {
        /// <summary>
        /// Width of one digital word. Bit indices 0 to 15 serve as event IDs and as channel keys of
        /// the digital-event stream, and BitN tests exactly this many bits.
        /// </summary>
        private const int BitCountOfDigitalAnalogChannel = 16;
        /// <summary>
        /// Per stream GUID, true after SetReaderPosition and false after the first read. While it
        /// is true, the next read restarts from the stream's first chunk or first event.
        /// </summary>
        private Dictionary<Guid, bool> readFirstChunk;
        /// <summary>
        /// Current chunk cursor per analog stream. ReadNextAnalog, ReadNextAnalogForTheSameID and
        /// both GetChannelData overloads move this same cursor, so mixing them changes where the
        /// others continue.
        /// </summary>
        private Dictionary<Guid, CMC_ChunkNet> chunkNet;
        /// <summary>
        /// Library stream handle per GUID. Several GUIDs can share one handle: a spike cutout
        /// stream and its timestamp stream, and the raw digital stream and the digital-event
        /// stream.
        /// </summary>
        private Dictionary<Guid, CMC_StreamNet> streamNet;
        /// <summary>
        /// Handle of the open file. It is created in OpenMcdFile and is the source of layout,
        /// times, version and streams.
        /// </summary>
        private CMC_StreamFileNet fileNet;
        /// <summary>
        /// Last decoded chunk per stream. Values are interleaved by channel and already have AD
        /// zero subtracted, and ReadNextAnalog cuts each channel's slice from it.
        /// </summary>
        private Dictionary<Guid, int[]> arrMultiplexedData;
        /// <summary>
        /// Per stream, a flag for each hardware ID (or bit index for the digital-event stream)
        /// telling whether that channel has already taken its slice of the current decoded chunk.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, bool>> channelRead;
        /// <summary>
        /// Start time of the current decoded chunk per stream, in 100 ns ticks relative to the file
        /// start. It is divided by 10 when a DataChunk is built.
        /// </summary>
        private Dictionary<Guid, long> timeStampTicks;
        /// <summary>
        /// Per spike cutout stream, maps segment ID to hardware ID. BuildMetaInfoGroupSpikes fills
        /// it, and ReadNextSegment and the segment count in OpenMcdFile both depend on it.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> mapSegmentIdToChannelId;
        /// <summary>
        /// Current spike event cursor per cutout stream. One cursor is shared by every segment ID
        /// of that stream.
        /// </summary>
        private Dictionary<Guid, CMC_EvtSpikeNet> evtSpikeNet;
        /// <summary>
        /// Maps a spike timestamp stream to its cutout stream. Timestamps have no reader of their
        /// own and are taken from the cutouts.
        /// </summary>
        private Dictionary<Guid, Guid> mapTimestampStreamGuidToCutoutStreamGuid;
        /// <summary>
        /// Per spike cutout stream, maps the channel ID reported by channel GetID (and matched
        /// against event GetChannel) to the hardware ID. The spike cursor uses it to filter events
        /// by channel.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> bufferIndexToHwid;
        /// <summary>
        /// Per event stream, maps event ID to hardware ID. BuildFirstLevelGroupTrigger fills it,
        /// and ReadNextEvent uses it to check that an event ID exists.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> mapEventIdToChannelId;
        /// <summary>
        /// Current trigger event cursor per event stream. It is shared by all event IDs of that
        /// stream.
        /// </summary>
        private Dictionary<Guid, CMC_EvtTriggerNet> evtTriggerNet;
        /// <summary>
        /// Directory that holds the MEA layout files, each named after its layout with an .xml
        /// extension.
        /// </summary>
        private readonly string configFilePath;
        /// <summary>
        /// Collects every stream setting built in OpenMcdFile. GetStreamSettings hands out this
        /// same instance.
        /// </summary>
        private StreamSettingsPersistent streamSettingsPersistent;
        /// <summary>
        /// Names of the spike streams seen while opening. They are joined with newlines into
        /// SpikeCutoutToolTip.
        /// </summary>
        private List<string> spikeBufferNames;
        /// <summary>
        /// Per bit index, the position of the next edge to hand out from digitalChannelBitEvents.
        /// SetReaderPosition on the digital-event stream sets it back to 0.
        /// </summary>
        private readonly Dictionary<int, int> digitalChannelBitEventsCurrentPointer = new Dictionary<int, int>();
        /// <summary>
        /// Per bit index, the list of edges that bitN built when the file was opened. The last
        /// entry of every non-empty list has Last set to true.
        /// </summary>
        private Dictionary<int, List<DataEvent<int>>> digitalChannelBitEvents = new Dictionary<int, List<DataEvent<int>>>();
        /// <summary>
        /// Local ticks of the file start. Chunk, spike and trigger times subtract it, so all data
        /// times are relative to the file start.
        /// </summary>
        private long fileStartTimeStampTicks;

        private enum MeaSourceType
        {
            PlainLayout,
            MeaLayout,
            DoubleMeaLayout,
            DefinedLayout,
            UnknownSourceType
        }
        /// <summary>
        /// Returns success with a null list and reports no later segment, without touching the
        /// file.
        /// </summary>
        public (bool, List<Branelor.DataStream.DataAverage<int>>) GetDataAverage(
            int recording,
            Guid stream,
            int segmentID,
            long from,
            long to,
            long dispatchTo,
            bool stopAtDispatchTo,
            out bool segmentWithTimestampLargerThanToExits)
        {
            // Set before returning, because an out parameter must be assigned on every path.
            segmentWithTimestampLargerThanToExits = false;
            return (true, null);
        }
        /// <summary>
        /// Returns null for any input and reads nothing.
        /// </summary>
        public List<Branelor.DataStream.DataEvent<int>> GetDataEvents(
            int recording,
            Guid stream,
            int eventID,
            long from,
            long to,
            long dispatchTo,
            bool stopAtDispatchTo) => null;

        /// <summary>Gets the header of the file.</summary>
        /// <value>
        /// The header of the file.
        /// </value>
        public FileHeader FileHdr
        {
            // Assigned only when OpenMcdFile gets as far as DefineFileInformation. After a failed
            // open it keeps its earlier value, which is null on a new instance.
            get;private set;
        }
        /// <summary>Gets the recording header.</summary>
        /// <value>
        /// The recording header.
        /// </value>
        public Dictionary<int, RecordingHeader> RecordingHdr
        {
            // Null until OpenMcdFile runs, and afterwards it holds exactly one entry with key 0.
            // Reader methods index [0] directly.
            get;
            private set;
        }
        /// <summary>Gets the recordings.</summary>
        /// <value>
        /// The recordings.
        /// </value>
        public List<int> Recordings => new List<int>(this.RecordingHdr.Keys);

        /// <summary>Initializes a new instance of the <see cref="McdFileHandler"/> class.</summary>
        /// <param name="configFilePath">The configuration file path.</param>
        public McdFileHandler(string configFilePath) => this.configFilePath = configFilePath;

        /// <summary>Opens the MCD file.</summary>
        /// <param name="info">The informations.</param>
        /// <param name="loadingFileList">The loading file list.</param>
        /// <param name="mcdFileInfo">The MCD file information.</param>
        /// <returns></returns>
        public ResultTuple OpenMcdFile(ExperimentFileInfo info, bool loadingFileList, out McdFileInfo mcdFileInfo)
        {
            // Cleared on each open, so the tooltip lists only the spike streams of this file.
            this.spikeBufferNames = new List<string>();
            // Recording 0 is the only recording. Its header collects stream registrations and
            // sizes during the stream loop below.
            RecordingHeader recordingHeader = new RecordingHeader();
            Dictionary<int, RecordingHeader> recordingHeaders = new Dictionary<int, RecordingHeader>
            {
                {
                    0,
                    recordingHeader
                }
            };
            // Published before the stream loop because the counting calls inside it go through
            // SetReaderPosition and ReadNext methods, which look the stream GUIDs up in
            // RecordingHdr[0].
            this.RecordingHdr = recordingHeaders;
            // Clears ID, type, label and comment. TimeStamp and Duration are overwritten further
            // down.
            this.InitializeRecordingHeader(recordingHeader);

            // All GUID-keyed state is created anew here, so opening another file drops the
            // cursors, maps and buffers of the previous one.
            this.readFirstChunk = new Dictionary<Guid, bool>();
            this.chunkNet = new Dictionary<Guid, CMC_ChunkNet>();
            this.streamNet = new Dictionary<Guid, CMC_StreamNet>();
            this.fileNet = new CMC_StreamFileNet();
            this.channelRead = new Dictionary<Guid, Dictionary<int, bool>>();
            this.timeStampTicks = new Dictionary<Guid, long>();
            this.arrMultiplexedData = new Dictionary<Guid, int[]>();
            this.mapSegmentIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();
            this.evtSpikeNet = new Dictionary<Guid, CMC_EvtSpikeNet>();
            this.mapTimestampStreamGuidToCutoutStreamGuid = new Dictionary<Guid, Guid>();
            this.bufferIndexToHwid = new Dictionary<Guid, Dictionary<int, int>>();
            this.mapEventIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();
            this.evtTriggerNet = new Dictionary<Guid, CMC_EvtTriggerNet>();
            // A fresh settings object per open. Every stream built below is appended to its
            // AllSettings.
            this.streamSettingsPersistent = new StreamSettingsPersistent();
            string filename = Path.Combine(info.FileDirectory, info.FileName);
            // Any result other than OK ends the open before any stream is read.
            FileOpenResultNet openResult = this.fileNet.OpenFile(filename);
            if (openResult != FileOpenResultNet.FileOpenResult_OK)
            {
                // On failure, the out value is null and a fail tuple is returned. RecordingHdr
                // already holds the new empty header, and FileHdr is left unchanged.
                Trace.TraceWarning(string.Format("OpenMcdFile for {0} failed: {1}", filename, openResult));
                mcdFileInfo = null;
                return ResultTuple.CreateFailTuple("Failed to open mcd file.");
            }

            // The file start is read before any stream, because every later time value, including
            // the counting reads in this method, subtracts fileStartTimeStampTicks.
            CMC_TimeStampNet startTime = this.fileNet.GetStartTime();
            this.fileStartTimeStampTicks = startTime.GetLocalDateTimeTicks();
            // Only the ticks are needed, so the timestamp object is disposed at once.
            startTime.Dispose();
            // This one layout object answers every MEA number, subtype and hardware-ID query in
            // the stream loop.
            CMC_LayoutNet layout = this.fileNet.GetLayout();
            McdFileInfo fileInfo = new McdFileInfo();
            string meaSourceName;
            // Source type 0, or type 3 when the first MEA is named "Headstage", gets a linear
            // layout sized from the channel count. Other sources are mapped by MEA name.
            if (this.fileNet.GetSourceType() == 0 || this.fileNet.GetSourceType() == 3 && layout.GetNameOfConfigMEA((ushort)0) == "Headstage")
            {
                // Example: 60 total channels is not a listed size, so the electrode count is used
                // instead. If that is also 60, no case matches and the name becomes MEA_unknown.
                short totalChannels = this.fileNet.GetTotalChannels();
                short layoutChannels = totalChannels;
                short electrodeChannels = this.fileNet.GetElectrodeChannels();
                // Any total that is not a supported linear size falls back to the electrode
                // channel count. If that is not supported either, the result is MEA_unknown.
                switch (totalChannels)
                {
                    case 2:
                    case 4:
                    case 8:
                    case 16:
                    case 32:
                    case 34:
                    case 64:
                    case 128:
                    case 256:
                        break;
                    default:
                        layoutChannels = electrodeChannels;
                        break;
                }
                switch (layoutChannels)
                {
                    case 256:
                        meaSourceName = "Linear256";
                        break;
                    case 128:
                        meaSourceName = "Linear128";
                        break;
                    case 64:
                        meaSourceName = "Linear64";
                        break;
                    case 34:
                        meaSourceName = "Linear34";
                        break;
                    case 32:
                        meaSourceName = "Linear32";
                        break;
                    case 16:
                        meaSourceName = "Linear16";
                        break;
                    case 8:
                        meaSourceName = "Linear8";
                        break;
                    case 4:
                        meaSourceName = "Linear4";
                        break;
                    case 2:
                        meaSourceName = "Linear2";
                        break;
                    default:
                        meaSourceName = "MEA_unknown";
                        break;
                }
            }
            else
                meaSourceName = this.translateMEANameFromDataFile(layout.GetNameOfConfigMEA((ushort)0));
            // Each 32-bit version word holds two 16-bit parts. For example, 0x00020003 gives 2.3.
            int versionMajorHigh = this.fileNet.GetSoftwareVersionMajor() >> 16;
            int versionMajorLow = this.fileNet.GetSoftwareVersionMajor() & ushort.MaxValue;
            int versionMinorHigh = this.fileNet.GetSoftwareVersionMinor() >> 16;
            int versionMinorLow = this.fileNet.GetSoftwareVersionMinor() & ushort.MaxValue;
            fileInfo.SwVersion = string.Format("{0:d}.{1:d}.{2:d}.{3:d}", versionMajorHigh, versionMajorLow, versionMinorHigh, versionMinorLow);
            this.streamSettingsPersistent.RecorderDataFileSettings.SwVersion = string.Format("{0:d}.{1:d}.{2:d}.{3:d}", versionMajorHigh, versionMajorLow, versionMinorHigh, versionMinorLow);
            fileInfo.DataSource = this.fileNet.GetDataSourceName();
            this.streamSettingsPersistent.RecorderDataFileSettings.DataSource = this.fileNet.GetDataSourceName();
            // This second start-time object stays alive to the end of the method, where its
            // DateTime and ticks go to DefineFileInformation.
            CMC_TimeStampNet recordingStartTime = this.fileNet.GetStartTime();
            CMC_TimeStampNet stopTime = this.fileNet.GetStopTime();
            fileInfo.StartTime = recordingStartTime.GetLocalDateTime();
            fileInfo.StopTime = stopTime.GetLocalDateTime();
            // The recording header stores absolute local ticks, while data times are stored
            // relative to the file start.
            recordingHeader.TimeStamp = recordingStartTime.GetLocalDateTimeTicks();
            // Ticks are 100 ns, so dividing by 10 gives the duration in microseconds.
            recordingHeader.Duration = (stopTime.GetLocalDateTimeTicks() - recordingStartTime.GetLocalDateTimeTicks()) / 10L;
            this.streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStart = recordingStartTime.GetLocalDateTime();
            this.streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStop = stopTime.GetLocalDateTime();
            this.streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetFirstRecordedData = long.MinValue;
            this.streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetLastRecordedData = long.MinValue;
            // Every opened file gets this same device ID, whatever its content.
            this.streamSettingsPersistent.RecorderDataFileSettings.DeviceID = Branelor.DeviceTools.DeviceID.CreateMC_Card("0001");
            // Mode 0 counts as triggered only with more than one sweep, so 3 sweeps give true and
            // 1 sweep gives false. Mode 1 is always triggered, and any other mode leaves
            // IsTriggeredFile at its default.
            int recordingModeNet = this.fileNet.GetRecordingMode();
            int sweepCount = this.fileNet.GetSweepCount();
            if (recordingModeNet == 0)
                fileInfo.IsTriggeredFile = sweepCount > 1;
            else if (recordingModeNet == 1)
                fileInfo.IsTriggeredFile = true;
            // Gathers size-counting errors, one message plus a newline per failing stream. The
            // loop keeps going after an error.
            string message = string.Empty;
            MeaLayout mea = null;
            // With an unknown MEA no layout is loaded and no streams are read.
            // DefineFileInformation then reports the failure.
            if (meaSourceName != "MEA_unknown")
            {
                // Builds configFilePath combined with the layout name plus .xml. The layout name
                // must therefore match a file in that directory.
                string meaLayoutPath = this.buildPathOfMeaLayout(this.configFilePath, meaSourceName);
                mea = new MeaLayout();
                mea.Load(meaLayoutPath);
                // The display name comes from the loaded layout, not from the name used to find
                // the file.
                fileInfo.MeaName = mea.MeaName;

                //iterate over file's streams, find all relevant streams
                for (int ch = 0; ch < this.fileNet.GetStreamCount(); ++ch)
                {
                    // The streams are visited in file order. A kind that appears more than once
                    // overwrites the per-kind counts in fileInfo, so the last stream of that kind
                    // wins.
                    var tmpStream = this.fileNet.GetStream(ch);
                    var bufferID = tmpStream.GetBufferID();
                    // The first four characters of the buffer ID select the stream kind. The last
                    // four are parsed as the instrument number.
                    var bufferIDPrefix = bufferID.Substring(0, 4);

                    //analog electrode channels
                    if (bufferIDPrefix == "elec")
                    {
                        // Settings for raw electrode data. Every later read of this stream is
                        // keyed by the GUID set on the next line.
                        var eSds = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw,
                            "Electrode Raw Data", true);
                        eSds.StreamID.Guid = McdGuidManager.GetGuidForStream(EnStreamType.Electrode,
                            EnStreamSpecificType.ElectrodeRaw, bufferID);
                        // Example: a buffer ID ending in "0003" gives instrument 3. Int32.Parse
                        // throws if the last four characters are not digits.
                        var eInstId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                        eSds.StreamID.SetSourceInstrument(eInstId);
                        eSds.InfoStream = new InfoStreamAnalog();
                        // Registers the library handle under the GUID, so later reader calls can
                        // find the stream.
                        streamNet[eSds.StreamID.Guid] = tmpStream;

                        // Hardware IDs in channel order. This order is the interleaving order of
                        // samples within a chunk, so a channel's position in this list is its
                        // offset in each frame.
                        var electrodeIDs = getElectrodeHwIDsFromChannelStream(tmpStream);
                        // The MEA is identified by the first channel's hardware ID. Streams with
                        // no channels would fail here.
                        var meaNumber = layout.GetMeaNumber((ushort) electrodeIDs[0]);
                        // GenerateMapFromHwIDs gets every electrode channel of that MEA together
                        // with the recorded subset. BuildFirstLevelGroup later makes entries only
                        // for channels the map marks Selected.
                        var hwIdsInMea = new List<int>(layout.GetElectrodeChannelHWIDsForMea(meaNumber));
                        eSds.ChannelStateMap = new ChannelStateMap();
                        eSds.ChannelStateMap.GenerateMapFromHwIDs(hwIdsInMea, electrodeIDs);
                        eSds.MeaLayout = mea;

                        // The sample rate, conversion factor, unit, exponent and AD values set
                        // here are read back by CreateInfoChannel, so they must be set before
                        // BuildFirstLevelGroup.
                        eSds.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                        eSds.PhysicalUnitInfoHandler.SetSampleRate(
                            Convert.ToDecimal(tmpStream.GetSampleRate()));
                        double uvscale = tmpStream.GetUnitsPerAD();
                        // Conversion to picovolts matches Exponent -12. This assumes GetUnitsPerAD
                        // is in volts.
                        eSds.PhysicalUnitInfoHandler.SetConversionFactor(Convert.ToDecimal(uvscale * 1e12));
                        eSds.PhysicalUnitInfoHandler.Unit = "V";
                        eSds.PhysicalUnitInfoHandler.Exponent = -12;
                        eSds.PhysicalUnitInfoHandler.AdcZero = (int) tmpStream.GetADZero();
                        // AD zero is stored here for the settings. The sample readers subtract the
                        // stream's own GetADZero value directly.
                        eSds.PhysicalUnitInfoHandler.NumberOfAdcBits = (int) tmpStream.GetADBits();

                        // Order matters: BuildFirstLevelGroup creates the InfoChannel entities
                        // from the channel map and unit info, and BuildSecondLevelGroup then
                        // copies the selected ones into the recording header.
                        BuildFirstLevelGroup(eSds, bufferID);
                        BuildSecondLevelGroup(eSds, electrodeIDs, recordingHeader);
                        
                        streamSettingsPersistent.AllSettings.Add(eSds);

                        // Total counts every electrode channel on the MEA. Selected counts only
                        // those present in this stream.
                        fileInfo.TotalElectrodeChannels =hwIdsInMea.Count;
                        fileInfo.SelectedElectrodeChannels = electrodeIDs.Count;
                        fileInfo.ElectrodeSampleRate = Convert.ToDecimal(tmpStream.GetSampleRate());
                        fileInfo.ElectrodeRawData = true;

                        // When only a file list is loaded, the costly full pass over the chunks is
                        // skipped and the header sizes stay unset.
                        if (!loadingFileList)
                        {
                            // A failing stream is still registered. Its message is queued and
                            // reported after the loop.
                            ResultTuple result = SetRecordingHeaderStreamSize(electrodeIDs, eSds, recordingHeader);
                            if (!result.IsOK())
                            {
                                message += result.Message;
                                message += "\n";
                            }
                        }
                    }

                    //analog auxiliary channels
                    else if (bufferIDPrefix == "anlg")
                    {
                        // analog
                        var aSds = new SampledDataStreamSettings(EnStreamType.Aux, EnStreamSpecificType.AuxRaw,
                            "Auxiliary Analog Data", false);
                        // Auxiliary raw data gets its GUID the same way as electrode data, but
                        // with the Aux kind, so the two never collide for the same buffer ID.
                        aSds.StreamID.Guid = McdGuidManager.GetGuidForStream(EnStreamType.Aux,
                            EnStreamSpecificType.AuxRaw, bufferID);
                        var aInstId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                        aSds.StreamID.SetSourceInstrument(aInstId);
                        aSds.InfoStream = new InfoStreamAnalog();
                        streamNet[aSds.StreamID.Guid] = tmpStream;

                        var electrodeIDs = getElectrodeHwIDsFromChannelStream(tmpStream);
                        // Every auxiliary hardware ID in the layout is offered, and
                        // GenerateMapFromHwIDs gets the recorded ones as the subset.
                        var availableHwIds = new List<int>(layout.GetAnalogChannelHWIDs());
                        aSds.ChannelStateMap = new ChannelStateMap();
                        aSds.ChannelStateMap.GenerateMapFromHwIDs(availableHwIds, electrodeIDs);

                        var customLayout =
                            new Dictionary<int, Tuple<bool, string>>();
                        // Labels follow the position in the available list, not the hardware ID.
                        // For example, the third available ID is labelled A3 whatever its number.
                        for (var hwIdIterator = 0; hwIdIterator < availableHwIds.Count; ++hwIdIterator)
                        {
                            var pair = new Tuple<bool, string>(true, "A" + (hwIdIterator + 1).ToString());
                            customLayout.Add(availableHwIds[hwIdIterator], pair);
                        }

                        // Auxiliary streams get a linear layout built from these labels instead of
                        // the MEA layout loaded from file.
                        aSds.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(customLayout);
                        aSds.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                        aSds.PhysicalUnitInfoHandler.SetSampleRate(
                            Convert.ToDecimal(tmpStream.GetSampleRate()));
                        double uvscale = tmpStream.GetUnitsPerAD();
                        aSds.PhysicalUnitInfoHandler.SetConversionFactor(Convert.ToDecimal(uvscale * 1e12));
                        aSds.PhysicalUnitInfoHandler.Unit = "V";
                        aSds.PhysicalUnitInfoHandler.Exponent = -12;
                        aSds.PhysicalUnitInfoHandler.AdcZero = (int) tmpStream.GetADZero();
                        aSds.PhysicalUnitInfoHandler.NumberOfAdcBits = (int) tmpStream.GetADBits();

                        BuildFirstLevelGroup(aSds, bufferID);
                        BuildSecondLevelGroup(aSds, electrodeIDs, recordingHeader);
                        
                        streamSettingsPersistent.AllSettings.Add(aSds);

                        // The counts come from the layout's analog ID list and this stream's
                        // channels. A second analog stream overwrites them.
                        fileInfo.TotalAnalogChannels = availableHwIds.Count;
                        fileInfo.SelectedAnalogChannels = electrodeIDs.Count;
                        fileInfo.AnalogSampleRate = Convert.ToDecimal(tmpStream.GetSampleRate());
                        fileInfo.AnalogRawData = true;

                        if (!loadingFileList)
                        {
                            ResultTuple result = SetRecordingHeaderStreamSize(electrodeIDs, aSds, recordingHeader);
                            if (!result.IsOK())
                            {
                                message += result.Message;
                                message += "\n";
                            }
                        }
                    }

                    //digital lines channels
                    else if (bufferIDPrefix == "digi")
                    {
                        // Raw digital words are handled as an analog stream, so the generic analog
                        // readers can serve them.
                        var diSds = new SampledDataStreamSettings(EnStreamType.Digital,
                            EnStreamSpecificType.DigitalRaw, "Digital Data", false);
                        diSds.StreamID.Guid = McdGuidManager.GetGuidForStream(EnStreamType.Digital,
                            EnStreamSpecificType.DigitalRaw, bufferID);
                        var instId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                        diSds.StreamID.SetSourceInstrument(instId);
                        diSds.InfoStream = new InfoStreamAnalog();
                        streamNet[diSds.StreamID.Guid] = tmpStream;

                        var electrodeIDs = getElectrodeHwIDsFromChannelStream(tmpStream);
                        // The digital layout lists every digital hardware ID. The recorded ones
                        // become the selected subset.
                        var availableDigitalHwIds = new List<int>(layout.GetDigitalChannelHWIDs());
                        diSds.ChannelStateMap = new ChannelStateMap();
                        diSds.ChannelStateMap.GenerateMapFromHwIDs(availableDigitalHwIds, electrodeIDs);
                        diSds.MeaLayout = MeaLayout.GetStandardValidLinearLayout(
                            availableDigitalHwIds, "Digital", "Single", 8);

                        diSds.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                        diSds.PhysicalUnitInfoHandler.SetSampleRate(
                            Convert.ToDecimal(tmpStream.GetSampleRate()));
                        // A conversion factor of zero and the unit "unknown" make
                        // CreateInfoChannel give these channels an Unknown unit with exponent 0.
                        diSds.PhysicalUnitInfoHandler.SetConversionFactor(decimal.Zero);
                        diSds.PhysicalUnitInfoHandler.Unit = "unknown";
                        diSds.PhysicalUnitInfoHandler.Exponent = 0;
                        diSds.PhysicalUnitInfoHandler.AdcZero = (int) tmpStream.GetADZero();
                        diSds.PhysicalUnitInfoHandler.NumberOfAdcBits = (int) tmpStream.GetADBits();

                        BuildFirstLevelGroup(diSds, bufferID);
                        BuildSecondLevelGroup(diSds, electrodeIDs, recordingHeader);

                        streamSettingsPersistent.AllSettings.Add(diSds);

                        // Counts for the digital lines. A later digital stream replaces them.
                        fileInfo.TotalDigitalChannels = availableDigitalHwIds.Count;
                        fileInfo.SelectedDigitalChannels = electrodeIDs.Count;
                        fileInfo.DigitalSampleRate = Convert.ToDecimal(tmpStream.GetSampleRate());
                        fileInfo.DigitalRawData = true;

                        if (!loadingFileList)
                        {
                            ResultTuple result =
                                this.SetRecordingHeaderStreamSize(electrodeIDs, diSds, recordingHeader);
                            if (!result.IsOK())
                            {
                                message += result.Message;
                                message += "\n";
                            }
                        }

                        if (!loadingFileList)
                        {
                            // The per-bit edges are computed here, so that the "Digital Events"
                            // stream below only lists bits that really change, and so its sizes
                            // are known.
                            this.digitalChannelBitEvents =
                                this.bitN(diSds.StreamID.Guid, 4);
                            // Every bit starts reading from its first edge.
                            foreach (KeyValuePair<int, List<DataEvent<int>>> keyValuePair in digitalChannelBitEvents)
                                this.digitalChannelBitEventsCurrentPointer[keyValuePair.Key] = 0;

                            MeaSubTypeNet meaSubType;

                            // The subtype is fixed to the double layout, so
                            // BuildFirstLevelGroupTrigger picks DTlEvents, since the empty label
                            // matches neither named trigger.
                            meaSubType = MeaSubTypeNet.st_MEA_Double_Layout;

                            StreamSettings setting;
                            setting = new StreamSettings(EnStreamType.EventGroup,
                                EnStreamSpecificType.DigitalTriggerEvent, "Digital Events", false);

                            Guid guidDigitalEvents;
                            // The digital event stream uses a fixed GUID looked up by key rather
                            // than one derived from the buffer ID. If the file has several digital
                            // streams, each one overwrites the same entry.
                            McdGuidManager.McdGuids.TryGetValue("dig_evt1", out guidDigitalEvents);
                            setting.StreamID.Guid = guidDigitalEvents;
                            setting.InfoStream = new InfoStreamEvent();
                            // The event GUID points at the raw digital handle. SetReaderPosition
                            // and ReadNextAnalog treat this GUID as a 16-channel stream keyed by
                            // bit index.
                            streamNet[setting.StreamID.Guid] = tmpStream;

                            // Only bits that have at least one edge become channels of the event
                            // stream.
                            var hwIdsDigitalEvents = digitalChannelBitEvents.Where(k => k.Value.Count > 0).Select(pair => pair.Key).ToList();

                            setting.ChannelStateMap = new ChannelStateMap();
                            // Bit indices take the place of hardware IDs here. The same list is
                            // passed as both the available and the recorded set.
                            setting.ChannelStateMap.GenerateMapFromHwIDs(hwIdsDigitalEvents, hwIdsDigitalEvents);

                            setting.MeaLayout = MeaLayout.GetStandardValidLinearLayout(hwIdsDigitalEvents, "Digital", "Single", 8);

                            // An empty label is passed so the event subtype is chosen from the
                            // layout subtype alone.
                            BuildFirstLevelGroupTrigger(setting, bufferID, meaSubType, "");
                            BuildSecondLevelGroupTrigger(setting, recordingHeader);

                            streamSettingsPersistent.AllSettings.Add(setting);

                            foreach (KeyValuePair<int, List<DataEvent<int>>> keyValuePair in this.digitalChannelBitEvents)
                            {
                                // Each bit's size is its number of edges, and bits with no edges
                                // get size 0. For example, a line that toggles 5 times records 5.
                                recordingHeader.SetSize(guidDigitalEvents, keyValuePair.Key, keyValuePair.Value.Count);
                            }
                        }

                        // Set for every digital stream, even when the event stream above was not
                        // built because only a file list is loaded.
                        fileInfo.HasTriggerEvents = true;
                    }

                    //electrode filter
                    else if (bufferIDPrefix == "filt")
                    {
                        // The channel list is read before the branch because its first entry
                        // decides the branch.
                        List<int> electrodeIDs = getElectrodeHwIDsFromChannelStream(tmpStream);

                        // The layout subtype of the first channel decides whether filtered data is
                        // electrode or auxiliary. Any other subtype is skipped.
                        MeaSubTypeNet meaSubType = layout.GetMeaSubType(((ushort)electrodeIDs[0]));
                        // Filter data on a plain-layout channel is treated as electrode data, and
                        // on an MEA-layout channel as auxiliary data. Any other subtype registers
                        // nothing for this stream.
                        if (meaSubType == MeaSubTypeNet.st_MEA_Plain_layout)
                        {
                            //electrode
                            var fltSDS = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeFilter,
                            "Filter Data", true)
                            {
                                StreamID = {Guid = McdGuidManager.GetGuidForStream(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeFilter, bufferID)}
                            };
                            var instId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                            fltSDS.StreamID.SetSourceInstrument(instId);
                            fltSDS.InfoStream = new InfoStreamAnalog();
                            streamNet[fltSDS.StreamID.Guid] = tmpStream;

                            var meaNumber = layout.GetMeaNumber((ushort)electrodeIDs[0]);
                            var hwIdsInMea = new List<int>(layout.GetElectrodeChannelHWIDsForMea(meaNumber));
                            fltSDS.ChannelStateMap = new ChannelStateMap();
                            fltSDS.ChannelStateMap.GenerateMapFromHwIDs(hwIdsInMea, electrodeIDs);

                            fltSDS.MeaLayout = mea;
                            fltSDS.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                            fltSDS.PhysicalUnitInfoHandler.SetSampleRate(Convert.ToDecimal(tmpStream.GetSampleRate()));
                            double uvscale = tmpStream.GetUnitsPerAD();
                            fltSDS.PhysicalUnitInfoHandler.SetConversionFactor(Convert.ToDecimal(uvscale * 1e12));
                            fltSDS.PhysicalUnitInfoHandler.Unit = "V";
                            fltSDS.PhysicalUnitInfoHandler.Exponent = -12;
                            fltSDS.PhysicalUnitInfoHandler.AdcZero = (int)tmpStream.GetADZero();
                            fltSDS.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)tmpStream.GetADBits();

                            BuildFirstLevelGroup(fltSDS, bufferID);
                            BuildSecondLevelGroup(fltSDS, electrodeIDs, recordingHeader);
                            
                            streamSettingsPersistent.AllSettings.Add(fltSDS);

                            fileInfo.FilterData = true;

                            if (!loadingFileList)
                            {
                                var result = this.SetRecordingHeaderStreamSize(electrodeIDs, fltSDS, recordingHeader);
                                if (!result.IsOK())
                                {
                                    message += result.Message;
                                    message += "\n";
                                }
                            }
                        }
                        else if (meaSubType == MeaSubTypeNet.st_MEA_Mea_layout)
                        {
                            //auxiliary filter
                            var fltSDS = new SampledDataStreamSettings(EnStreamType.Aux, EnStreamSpecificType.ElectrodeFilter,
                                "Filter Data", true)
                            {
                                StreamID = {Guid = McdGuidManager.GetGuidForStream(EnStreamType.Aux, EnStreamSpecificType.ElectrodeFilter, bufferID)}
                            };
                            var instId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                            fltSDS.StreamID.SetSourceInstrument(instId);
                            fltSDS.InfoStream = new InfoStreamAnalog();
                            streamNet[fltSDS.StreamID.Guid] = tmpStream;

                            var availableAuxHwIds = new List<int>(layout.GetAnalogChannelHWIDs());
                            fltSDS.ChannelStateMap = new ChannelStateMap();
                            fltSDS.ChannelStateMap.GenerateMapFromHwIDs(availableAuxHwIds, electrodeIDs);

                            // Labels A1, A2 and so on follow list position, as for raw auxiliary
                            // data.
                            var customLayout = new Dictionary<int, Tuple<bool, string>>();
                            for (var hwIdIterator = 0; hwIdIterator < availableAuxHwIds.Count; ++hwIdIterator)
                            {
                                var pair = new Tuple<bool, string>(true, "A" + (hwIdIterator + 1).ToString());
                                customLayout.Add(availableAuxHwIds[hwIdIterator], pair);
                            }

                            fltSDS.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(customLayout);
                            fltSDS.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                            fltSDS.PhysicalUnitInfoHandler.SetSampleRate(Convert.ToDecimal(tmpStream.GetSampleRate()));
                            double uvscale = tmpStream.GetUnitsPerAD();
                            fltSDS.PhysicalUnitInfoHandler.SetConversionFactor(Convert.ToDecimal(uvscale * 1e12));
                            fltSDS.PhysicalUnitInfoHandler.Unit = "V";
                            fltSDS.PhysicalUnitInfoHandler.Exponent = -12;
                            fltSDS.PhysicalUnitInfoHandler.AdcZero = (int)tmpStream.GetADZero();
                            fltSDS.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)tmpStream.GetADBits();
                            
                            BuildFirstLevelGroup(fltSDS, bufferID);
                            BuildSecondLevelGroup(fltSDS, electrodeIDs, recordingHeader);

                            streamSettingsPersistent.AllSettings.Add(fltSDS);

                            fileInfo.FilterData = true;

                            if (!loadingFileList)
                            {
                                var result = this.SetRecordingHeaderStreamSize(electrodeIDs, fltSDS, recordingHeader);
                                if (!result.IsOK())
                                {
                                    message += result.Message;
                                    message += "\n";
                                }
                            }
                        }
                    }

                    //spike detection
                    else if (bufferIDPrefix == "spks")
                    {
                        // The library name, not the buffer ID, goes into the tooltip.
                        spikeBufferNames.Add(tmpStream.GetName());

                        // A spike stream yields two settings, cutouts (segments) and timestamps,
                        // and both are served from the same library stream.
                        SampledDataStreamSettings sds =
                            new SampledDataStreamSettings(EnStreamType.SpikeTrain,
                                EnStreamSpecificType.SpikeTrainRaw, "Spike Data", true)
                            {
                                StreamID = {Guid = McdGuidManager.GetGuidForStream(EnStreamType.SpikeTrain, EnStreamSpecificType.SpikeTrainRaw, bufferID)}
                            };
                        InstrumentIdentifier instrumentIdentifier =
                            new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                        sds.StreamID.SetSourceInstrument(instrumentIdentifier);
                        sds.InfoStream = new InfoStreamSegment();
                        streamNet[sds.StreamID.Guid] = tmpStream;

                        // The timestamp GUID comes from a timestamp buffer ID that McdGuidManager
                        // derives from the spike buffer ID, so it is distinct from the cutout
                        // GUID.
                        var sdst =
                            new StreamSettings(EnStreamType.SpikeTrainTimestamps,
                                EnStreamSpecificType.SpikeTrainTimestampsRaw, "Spike Timestamps", true)
                            {
                                StreamID = {Guid = McdGuidManager.GetGuidForStream(EnStreamType.SpikeTrainTimestamps,
                                    EnStreamSpecificType.SpikeTrainTimestampsRaw, McdGuidManager.GetTimestampBufferIdFromSpikeBufferId(bufferID))}
                            };
                        instrumentIdentifier = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                        sdst.StreamID.SetSourceInstrument(instrumentIdentifier);
                        sdst.InfoStream = new InfoStreamTimeStamp();
                        // Both GUIDs share the handle. Timestamp reads are still routed through
                        // the cutout stream's cursor.
                        streamNet[sdst.StreamID.Guid] = tmpStream;

                        var electrodeIDs = getElectrodeHwIDsFromChannelStream(tmpStream);
                        var meaNumber = layout.GetMeaNumber((ushort)electrodeIDs[0]);
                        var hwIdsInMea = new List<int>(layout.GetElectrodeChannelHWIDsForMea(meaNumber));

                        //spike data cutout
                        sds.ChannelStateMap = new ChannelStateMap();
                        // Both settings get maps built from the same two lists, so timestamp
                        // entity IDs and segment IDs number the selected channels alike.
                        sds.ChannelStateMap.GenerateMapFromHwIDs(hwIdsInMea, electrodeIDs);

                        //spike timestamps
                        sdst.ChannelStateMap = new ChannelStateMap();
                        sdst.ChannelStateMap.GenerateMapFromHwIDs(hwIdsInMea, electrodeIDs);

                        sds.MeaLayout = mea;
                        sdst.MeaLayout = mea;

                        sds.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                        sds.PhysicalUnitInfoHandler.SetSampleRate(Convert.ToDecimal(tmpStream.GetSampleRate()));
                        var uvscale = tmpStream.GetUnitsPerAD();
                        sds.PhysicalUnitInfoHandler.SetConversionFactor(Convert.ToDecimal(uvscale * 1e12));
                        sds.PhysicalUnitInfoHandler.Unit = "V";
                        sds.PhysicalUnitInfoHandler.Exponent = -12;
                        sds.PhysicalUnitInfoHandler.AdcZero = (int)tmpStream.GetADZero();
                        sds.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)tmpStream.GetADBits();

                        // BuildMetaInfoGroupSpikes has to run before the counting below, because
                        // it fills mapSegmentIdToChannelId and the timestamp-to-cutout map.
                        BuildMetaInfoGroupSpikes(sds, sdst, bufferID);
                        BuildSecondLevelGroupSpikes(sds, recordingHeader);
                        BuildSecondLevelGroupTimestamps(sdst, recordingHeader);

                        streamSettingsPersistent.AllSettings.Add(sds);
                        streamSettingsPersistent.AllSettings.Add(sdst);

                        fileInfo.SpikeCutoutData = true;

                        //hardware id manager
                        bufferIndexToHwid.Add(sds.StreamID.Guid, new Dictionary<int, int>());
                        for (short i = 0; i < tmpStream.GetChannelCount(); i++)
                        {
                            CMC_ChannelNet channel = tmpStream.GetChannel(i);
                            var hwId = channel.GetHWID();
                            var bufferIndex = channel.GetID();
                            bufferIndexToHwid[sds.StreamID.Guid].Add(bufferIndex, hwId);
                        }

                        // Counts spike cutouts for each segment by reading them all. This needs
                        // the maps filled in by BuildMetaInfoGroupSpikes and the bufferIndexToHwid
                        // entries built just above.
                        if (!loadingFileList)
                        {
                            // One full pass over the spike events per segment ID, so the cost
                            // grows with channels times events.
                            foreach (var pair in this.mapSegmentIdToChannelId[sds.StreamID.Guid])
                            {
                                // For a segment stream this only sets readFirstChunk, so the next
                                // ReadNextSegment places the cursor for this segment ID.
                                this.SetReaderPosition(0, sds.StreamID.Guid, pair.Key);
                                DataSegment<int> dataSegment;
                                long segmentCount = 0;
                                do
                                {
                                    dataSegment = this.ReadNextSegment<int>(sds.StreamID.Guid, pair.Key, 0);
                                    if (dataSegment != null)
                                        segmentCount++;
                                }
                                while (dataSegment != null && !dataSegment.Last);
                                // One timestamp belongs to each cutout, so both streams get the
                                // same count per segment ID.
                                recordingHeader.SetSize(sds.StreamID.Guid, pair.Key, segmentCount);
                                recordingHeader.SetSize(sdst.StreamID.Guid, pair.Key, segmentCount);
                            }
                        }
                    }

                    //triggers
                    else if (bufferIDPrefix == "trig")
                    {
                        // As with filter data, the first channel's layout subtype picks electrode,
                        // auxiliary or digital events.
                        List<int> electrodeIDs = this.getElectrodeHwIDsFromChannelStream(tmpStream);

                        MeaSubTypeNet meaSubType = layout.GetMeaSubType((ushort)electrodeIDs[0]);
                        tmpStream.GetChannelCount();
                        // The first channel's name is the label passed on to
                        // BuildFirstLevelGroupTrigger, where two exact names select special event
                        // subtypes.
                        string channelName = tmpStream.GetChannel((short)0).GetDecoratedName();
                        if (meaSubType == MeaSubTypeNet.st_MEA_Plain_layout)
                        {
                            var setting = new StreamSettings(EnStreamType.EventGroup, EnStreamSpecificType.ElectrodeEvent,
                                "Electrode Events", false)
                            {
                                StreamID = { Guid = McdGuidManager.GetGuidForStream(EnStreamType.EventGroup, EnStreamSpecificType.ElectrodeEvent, bufferID) }
                            };
                            var instId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                            setting.StreamID.SetSourceInstrument(instId);
                            setting.InfoStream = new InfoStreamEvent();
                            streamNet[setting.StreamID.Guid] = tmpStream;

                            var meaNumber = layout.GetMeaNumber((ushort)electrodeIDs[0]);
                            var hwIdsInMea = new List<int>(layout.GetElectrodeChannelHWIDsForMea(meaNumber));

                            setting.ChannelStateMap = new ChannelStateMap();
                            setting.ChannelStateMap.GenerateMapFromHwIDs(hwIdsInMea, electrodeIDs);
                            setting.MeaLayout = mea;

                            BuildFirstLevelGroupTrigger(setting, bufferID, meaSubType, channelName);
                            BuildSecondLevelGroupTrigger(setting, recordingHeader);

                            streamSettingsPersistent.AllSettings.Add(setting);

                            // Counting reads the whole event stream once for every event ID.
                            if (!loadingFileList)
                                SetRecordingHeaderNumberOfEvents(setting, recordingHeader);
                        }
                        else if (meaSubType == MeaSubTypeNet.st_MEA_Mea_layout)
                        {
                            var setting = new StreamSettings(EnStreamType.EventGroup, EnStreamSpecificType.AuxEvent, "Auxiliary Events", false)
                            {
                                StreamID = { Guid = McdGuidManager.GetGuidForStream(EnStreamType.EventGroup, EnStreamSpecificType.AuxEvent, bufferID) }
                            };
                            var instId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                            setting.StreamID.SetSourceInstrument(instId);
                            setting.InfoStream = new InfoStreamEvent();
                            streamNet[setting.StreamID.Guid] = tmpStream;

                            var availableAuxHwIds = new List<int>(layout.GetAnalogChannelHWIDs());
                            setting.ChannelStateMap = new ChannelStateMap();
                            setting.ChannelStateMap.GenerateMapFromHwIDs(availableAuxHwIds, electrodeIDs);

                            var customLayout = new Dictionary<int, Tuple<bool, string>>();
                            for (var hwIdIterator = 0; hwIdIterator < availableAuxHwIds.Count; ++hwIdIterator)
                            {
                                var pair = new Tuple<bool, string>(true, "A" + (hwIdIterator + 1).ToString());
                                customLayout.Add(availableAuxHwIds[hwIdIterator], pair);
                            }

                            setting.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(customLayout);

                            BuildFirstLevelGroupTrigger(setting, bufferID, meaSubType, channelName);
                            BuildSecondLevelGroupTrigger(setting, recordingHeader);

                            streamSettingsPersistent.AllSettings.Add(setting);

                            if (!loadingFileList)
                                SetRecordingHeaderNumberOfEvents(setting, recordingHeader);
                        }
                        else if (meaSubType == MeaSubTypeNet.st_MEA_Double_Layout)
                        {
                            // Trigger streams on the double layout get a GUID derived from their
                            // buffer ID, separate from the fixed digital-event GUID used for
                            // decoded bit edges.
                            var setting = new StreamSettings(EnStreamType.EventGroup, EnStreamSpecificType.DigitalTriggerEvent, "Digital Events", false)
                            {
                                StreamID = { Guid = McdGuidManager.GetGuidForStream(EnStreamType.EventGroup, EnStreamSpecificType.DigitalTriggerEvent, bufferID) }
                            };
                            var instId = new InstrumentIdentifier(Int32.Parse(bufferID.Substring(bufferID.Length - 4, 4)));
                            setting.StreamID.SetSourceInstrument(instId);
                            setting.InfoStream = new InfoStreamEvent();
                            streamNet[setting.StreamID.Guid] = tmpStream;

                            var hwIdsDigital = new List<int>(layout.GetDigitalChannelHWIDs());
                            setting.ChannelStateMap = new ChannelStateMap();
                            setting.ChannelStateMap.GenerateMapFromHwIDs(hwIdsDigital, electrodeIDs);
                            setting.MeaLayout = MeaLayout.GetStandardValidLinearLayout(hwIdsDigital, "Digital", "Single", 8);

                            BuildFirstLevelGroupTrigger(setting, bufferID, meaSubType, channelName);
                            BuildSecondLevelGroupTrigger(setting, recordingHeader);

                            streamSettingsPersistent.AllSettings.Add(setting);

                            if (!loadingFileList)
                                SetRecordingHeaderNumberOfEvents(setting, recordingHeader);
                        }
                        // Set for every trigger stream, including those whose subtype matched no
                        // branch and registered nothing.
                        fileInfo.HasTriggerEvents = true;
                    }
                }
            }
            else
                fileInfo.MeaName = meaSourceName;
            // Example: spike streams named a and b give the tooltip "a\nb" with no trailing
            // newline.
            fileInfo.SpikeCutoutToolTip = string.Empty;
            for (int index = 0; index < spikeBufferNames.Count; ++index)
            {
                if (index == 0)
                    fileInfo.SpikeCutoutToolTip += spikeBufferNames[index];
                else
                    fileInfo.SpikeCutoutToolTip = fileInfo.SpikeCutoutToolTip + "\n" + spikeBufferNames[index];
            }
            // The out value is set before the error check, so callers get the collected file info
            // even when size counting failed.
            mcdFileInfo = fileInfo;
            // Problems with stream sizes are gathered and returned together. In that case FileHdr
            // is left unset.
            if (message != string.Empty)
                return ResultTuple.CreateFailTuple(message);
            // A new header is created only on this path. DefineFileInformation returns a fail
            // tuple when mea is null, meaning the MEA was unknown.
            this.FileHdr = new FileHeader();
            return this.DefineFileInformation(mea, recordingStartTime.GetLocalDateTime(), recordingStartTime.GetLocalDateTimeTicks(), fileInfo.SwVersion);
        }

        /// <summary>
        /// Sets the header to neutral values. OpenMcdFile later writes TimeStamp and Duration.
        /// </summary>
        private void InitializeRecordingHeader(RecordingHeader recordingHeader)
        {
            recordingHeader.RecordingID = 0;
            recordingHeader.RecordingType = string.Empty;
            recordingHeader.TimeStamp = 0L;
            recordingHeader.Duration = 0L;
            recordingHeader.Label = string.Empty;
            recordingHeader.Comment = string.Empty;
        }

        /// <summary>
        /// Registers an event stream with its subtype and label, then adds its entities group by
        /// group, for group keys 0 up to GetNumberOfArrays() minus one.
        /// </summary>
        private void BuildSecondLevelGroupTrigger(StreamSettings newStreamSettingsEntity, RecordingHeader recordingHeader)
        {
            recordingHeader.AddEventStream(newStreamSettingsEntity.StreamID.Guid, newStreamSettingsEntity.InfoStream.SourceStream,
                ((InfoStreamEvent)newStreamSettingsEntity.InfoStream).DataSubType, newStreamSettingsEntity.InfoStream.Label);
            for (var key = 0; key < newStreamSettingsEntity.MeaLayout.GetNumberOfArrays(); ++key)
            {
                foreach (InfoEvent streamEntity in ((InfoStreamEvent) newStreamSettingsEntity.InfoStream).Entities.GetItems(key))
                    recordingHeader.AddEventStreamEntity(newStreamSettingsEntity.StreamID.Guid, streamEntity);
            }
        }

        /// <summary>
        /// Counts events by reading the stream to its end. This needs the ID map built by
        /// BuildFirstLevelGroupTrigger.
        /// </summary>
        private void SetRecordingHeaderNumberOfEvents(StreamSettings newStreamSettingsEntity, RecordingHeader recordingHeader)
        {
            // Trigger reads are not filtered by channel, so every event ID of a trigger stream
            // gets the total event count of the whole stream.
            foreach (KeyValuePair<int, int> pair in this.mapEventIdToChannelId[newStreamSettingsEntity.StreamID.Guid])
            {
                // Each ID is rewound first, so the count starts at the stream's first event.
                this.SetReaderPosition(0, newStreamSettingsEntity.StreamID.Guid, pair.Key);
                long eventCount = 0;
                DataEvent<int> dataEvent;
                do
                {
                    dataEvent = this.ReadNextEvent<int>(newStreamSettingsEntity.StreamID.Guid, pair.Key, 0);
                    if (dataEvent != null)
                        ++eventCount;
                }
                while (dataEvent != null && !dataEvent.Last);
                recordingHeader.SetSize(newStreamSettingsEntity.StreamID.Guid, pair.Key, eventCount);
            }
        }

        /// <summary>
        /// Adds up samples per channel over all chunks and writes the same total for every recorded
        /// channel. It fails only when the stream has no first chunk.
        /// </summary>
        private ResultTuple SetRecordingHeaderStreamSize(List<int> electrodeIDs, SampledDataStreamSettings newStreamSettingsEntity, RecordingHeader recordingHeader)
        {
            long streamSize = 0;

            // The handle must have been stored under this GUID earlier in the stream loop.
            CMC_ChunkNet chunk = streamNet[newStreamSettingsEntity.StreamID.Guid].GetFirstChunk();
            if (chunk.IsNull())
                return ResultTuple.CreateFailTuple("Could not read data chunk for stream " + newStreamSettingsEntity.StreamID.Name);
            do
            {
                // GetSize() is read as a byte count, so dividing by 2 gives samples and dividing
                // by the channel count gives samples per channel. For example, 4000 bytes across
                // 10 channels is 200 samples per channel. Chunks are assumed to hold whole frames.
                streamSize += chunk.GetSize() / 2 / electrodeIDs.Count;
                chunk = streamNet[newStreamSettingsEntity.StreamID.Guid].GetNextChunk(chunk);
            }
            while (!chunk.IsNull());
            // Every channel of an interleaved stream has the same length, so one total covers them
            // all.
            foreach (int electrodeID in electrodeIDs)
                recordingHeader.SetSize(newStreamSettingsEntity.StreamID.Guid, electrodeID, streamSize);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Fills FileHdr from the open file. Checksum and GUID are fixed values, not read from the
        /// file.
        /// </summary>
        private ResultTuple DefineFileInformation(MeaLayout meaLayout, DateTime date, long dateTicks, string swVersion)
        {
            ResultTuple resultTuple = ResultTuple.CreateOkTuple();
            FileHdr.CheckSum = -1;
            FileHdr.Comment = fileNet.GetComment();
            FileHdr.Date = date;
            FileHdr.DateTicks = dateTicks;
            // The same mode codes as in OpenMcdFile: 0 is continuous, 1 is triggered, and any
            // other value is unknown.
            int recordingModeNet = fileNet.GetRecordingMode();
            if (recordingModeNet == 0)
                FileHdr.FileType = "continuous";
            else if (recordingModeNet == 1)
                FileHdr.FileType = "triggered";
            else
                FileHdr.FileType = "unknown";

            FileHdr.FileVersion = (int)fileNet.GetHeaderVersion();
            FileHdr.Guid = Guid.Empty;
            FileHdr.Magic = "MC_Rack";
            // meaLayout is null only when the MEA name was unknown. Every other header field is
            // still written, and the result is a failure.
            if (meaLayout != null)
            {
                FileHdr.MeaName = meaLayout.MeaName;
                // Preference order for the layout ID: the electrode layout, then the global
                // layout, then "N/A".
                if (streamSettingsPersistent.GetElectrodeMeaLayout() == null)
                {
                    MeaLayout globalMeaLayout = streamSettingsPersistent.GetGlobalMeaLayout();
                    if (globalMeaLayout != null)
                        FileHdr.MeaLayout = globalMeaLayout.MeaID;
                    else
                        FileHdr.MeaLayout = "N/A";
                }
                else
                    FileHdr.MeaLayout = streamSettingsPersistent.GetElectrodeMeaLayout().MeaID;
            }
            else
                resultTuple = ResultTuple.CreateFailTuple("Could not find MEA layout");
            // Program name and version are written on both the success and the failure path.
            FileHdr.ProgramName = "MC_Rack";
            FileHdr.ProgramVersion = swVersion;
            return resultTuple;
        }
        /// <summary>
        /// Translates the name of the mea from data file
        /// (has to support all messages coming from SourceInfo(dataSourceName))
        /// </summary>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <returns></returns>
        private string translateMEANameFromDataFile(string dataSourceName)
        {
            // Exact, case-sensitive match. Several file names can lead to one layout, as the first
            // two cases show. Each result must name a layout file in configFilePath.
            switch (dataSourceName)
            {
                case "Mea60":
                case "MEA 8x8 100/10":
                    return "MEA_60MEA100_10";
                case "W2100":
                    return "Linear32";
                case "MEA 8x8 200/10":
                    return "MEA_60MEA200_10";
                case "MEA 8x8 200/30":
                    return "MEA_60MEA200_30";
                case "MEA 6x10 500/10":
                    return "MEA_60MEA500_10_iR";
                case "MEA 6x10 500/30":
                    return "MEA_60MEA500_30_iR";
                case "pMEA 8x8 200/30":
                    return "MEA_60pMEA200_30_iR";
                case "6-Well-MEA":
                    return "MEA_6Well_60MEA_200_30";
                case "FlexMEA-36":
                    return "FlexMEA_36";
                case "4QMEA1000":
                    return "MEA_60-4QMEA1000";
                case "FlexMEA72":
                    return "FlexMea72";
                case "MEA120 200/30":
                    return "MEA_120MEA200_30_iR";
                case "HexaMEA 40/10":
                    return "MEA_60HexaMEA40_10";
                case "256MEA 100/30":
                    return "MEA_256MEA100_30_iR";
                case "pMEA-32S12-L1":
                    return "pMEA32S12_L1";
                case "pMEA-32S12-L2":
                    return "pMEA32S12_L2";
                case "pMEA-32S12-L3":
                    return "pMEA32S12_L3";
                case "pMEA-32S12-L4":
                    return "pMEA32S12_L4";
                case "Linear64":
                    return "Linear64";
                case "Linear32":
                    return "Linear32";
                case "Linear16":
                    return "Linear16";
                case "Linear60":
                    return "Linear60";
                case "Linear8":
                    return "Linear8";
                case "Linear4":
                    return "Linear4";
                case "Linear2":
                    return "Linear2";
                case "EcoMEA 8x8 700/100":
                    return "MEA_60EcoMEA";
                case "pMEA 6x10 100/30":
                    return "MEA_60pMEA100_30_iR";
                case "3D MEA 8x8 200/40":
                    return "MEA_60_3DMEA_8x8_200_40";
                case "9-Well-256MEA 300/30":
                    return "MEA_9Well_256MEA_300_30";
                default:
                    return "MEA_unknown";
            }
        }
        /// <summary>
        /// Gets the stream settings.
        /// </summary>
        /// <param name="ssp">The SSP.</param>
        public void GetStreamSettings(out StreamSettingsPersistent ssp) => ssp = streamSettingsPersistent;
        /// <summary>
        /// Builds a new list on every call, in channel order. Position in the list equals channel
        /// offset within an interleaved frame, which the analog readers rely on.
        /// </summary>
        private List<int> getElectrodeHwIDsFromChannelStream(CMC_StreamNet stream)
        {
            List<int> electrodeIDs = new List<int>();
            for (short channelIndex = 0; channelIndex < stream.GetChannelCount(); ++channelIndex)
            {
                CMC_ChannelNet channel = stream.GetChannel(channelIndex);
                electrodeIDs.Add(channel.GetHWID());
            }
            return electrodeIDs;
        }

        /// <summary>
        /// Example: the name Linear32 resolves to Linear32.xml inside the given directory.
        /// </summary>
        private string buildPathOfMeaLayout(string configFilePath, string MEAName) => Path.Combine(configFilePath, MEAName + ".xml");
        /// <summary>
        /// Builds the second level group which includes the selected channels of an analog stream.
        /// </summary>
        /// <param name="newStreamSettingsEntity">The new stream settings entity.</param>
        /// <param name="electrodeIDs">The electrode i ds.</param>
        /// <param name="recordingHeader">The recording header.</param>
        private void BuildSecondLevelGroup(SampledDataStreamSettings newStreamSettingsEntity, List<int> electrodeIDs, RecordingHeader recordingHeader)
        {
            // The subtype comes from the specific type, with filter streams split by their stream
            // type.
            enAnalogSubType analogType = this.getAnalogType(newStreamSettingsEntity.StreamID.StreamType,
                newStreamSettingsEntity.StreamID.SpecificType);
            recordingHeader.AddAnalogStream(newStreamSettingsEntity.StreamID.Guid, newStreamSettingsEntity.InfoStream.SourceStream,
                analogType, newStreamSettingsEntity.InfoStream.Label);
            foreach (int electrodeID in electrodeIDs)
            {
                // Indexes by hardware ID. This assumes GenerateMapFromHwIDs has entered every
                // recorded channel.
                ChannelStateMap.EnChannelState enChannelState = newStreamSettingsEntity.ChannelStateMap.ChannelIDs[electrodeID];

                // Channels that are not Selected are skipped, even when they are in the recorded
                // list.
                if (enChannelState != ChannelStateMap.EnChannelState.Selected)
                {
                    continue;
                }
                // The entity is looked up by hardware ID, because CreateInfoChannel uses the
                // hardware ID as the InfoChannel ID.
                InfoChannel streamEntity = ((InfoStreamAnalog)newStreamSettingsEntity.InfoStream).Entities.GetItem(electrodeID);
                recordingHeader.AddAnalogStreamChannel(newStreamSettingsEntity.StreamID.Guid, streamEntity);
            }
        }
        /// <summary>
        /// Builds the second level filter group containing the selected segments.
        /// </summary>
        /// <param name="newStreamSettingsEntity">The new stream settings entity.</param>
        /// <param name="recordingHeader">The recording header.</param>
        private void BuildSecondLevelGroupSpikes(StreamSettings newStreamSettingsEntity, RecordingHeader recordingHeader)
        {
            // Registers the cutout stream as raw segments, then its segment entities group by
            // group.
            recordingHeader.AddSegmentStream(newStreamSettingsEntity.StreamID.Guid, newStreamSettingsEntity.InfoStream.SourceStream,
                enSegmentSubType.RawSegments, newStreamSettingsEntity.InfoStream.Label);
            for (int key = 0; key < newStreamSettingsEntity.MeaLayout.GetNumberOfArrays(); ++key)
            {
                foreach (InfoSegment streamEntity in ((InfoStreamSegment)newStreamSettingsEntity.InfoStream).Entities.GetItems(key))
                    recordingHeader.AddSegmentStreamEntity(newStreamSettingsEntity.StreamID.Guid, streamEntity);
            }
        }

        /// <summary>
        /// Registers the paired timestamp stream and its entities, grouped the same way as the
        /// segments.
        /// </summary>
        private void BuildSecondLevelGroupTimestamps(StreamSettings newStreamSettingsEntity, RecordingHeader recordingHeader)
        {
            recordingHeader.AddTimeStampStream(newStreamSettingsEntity.StreamID.Guid, newStreamSettingsEntity.InfoStream.SourceStream,
                enTimeStampSubType.Default, newStreamSettingsEntity.InfoStream.Label);
            for (int key = 0; key < newStreamSettingsEntity.MeaLayout.GetNumberOfArrays(); ++key)
            {
                foreach (InfoTimeStamp streamEntity in ((InfoStreamTimeStamp)newStreamSettingsEntity.InfoStream).Entities.GetItems(key))
                    recordingHeader.AddTimeStampStreamEntity(newStreamSettingsEntity.StreamID.Guid, streamEntity);
            }
        }

        private void BuildMetaInfoGroupSpikes(SampledDataStreamSettings sdsSegmentCutout, StreamSettings sdsTimestampInformation,
            string SpikeBufferIDKey)
        {
            // The segment entity list is cleared before being rebuilt for this stream.
            var infoSegmentCollection = ((InfoStreamSegment) sdsSegmentCutout.InfoStream).Entities;
            infoSegmentCollection.Clear();

            sdsTimestampInformation.InfoStream.Label = SpikeBufferIDKey;
            sdsTimestampInformation.InfoStream.Stream = sdsTimestampInformation.StreamID.Guid;
            sdsTimestampInformation.InfoStream.SourceStream = Guid.Empty;
            sdsTimestampInformation.InfoStream.StreamType = enStreamType.TimeStamp;
            ((InfoStreamTimeStamp)sdsTimestampInformation.InfoStream).DataSubType = enTimeStampSubType.Default;

            sdsSegmentCutout.InfoStream.Label = SpikeBufferIDKey;
            sdsSegmentCutout.InfoStream.Stream = sdsSegmentCutout.StreamID.Guid;
            sdsSegmentCutout.InfoStream.SourceStream = Guid.Empty;
            sdsSegmentCutout.InfoStream.StreamType = enStreamType.Segment;
            ((InfoStreamSegment)sdsSegmentCutout.InfoStream).DataSubType = enSegmentSubType.RawSegments;

            // Links the timestamp stream to its cutouts, so SetReaderPosition, ReadNextTimeStamp
            // and GetTimeStamps can reach the shared cursor.
            mapTimestampStreamGuidToCutoutStreamGuid[sdsTimestampInformation.InfoStream.Stream] = sdsSegmentCutout.InfoStream.Stream;

            // The segment ID is the running index over the selected channels, in ChannelIDs order.
            // ReadNextSegment depends on this mapping to find the source hardware ID.
            mapSegmentIdToChannelId.Add(sdsSegmentCutout.InfoStream.Stream, new Dictionary<int, int>());
            // Without a channel map or layout no entities are built and the segment map stays
            // empty, so segment counting in OpenMcdFile does nothing.
            if (sdsSegmentCutout.ChannelStateMap != null && sdsSegmentCutout.MeaLayout != null)
            {
                int entityId = 0;
                // Walks the timestamp map but builds InfoChannels from the cutout settings, so
                // timestamp entities share the cutout stream's unit and tick.
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelId in sdsTimestampInformation.ChannelStateMap.ChannelIDs)
                {
                    if (channelId.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        InfoTimeStamp infoTimestamps = new InfoTimeStamp
                        {
                            ID = entityId,
                            GroupID = sdsTimestampInformation.MeaLayout.GetArrayFromHardwareID(channelId.Key)
                        };
                        InfoChannel infoChannel =
                            CreateInfoChannel(sdsSegmentCutout, channelId);
                        infoTimestamps.SourceChannels[channelId.Key] = infoChannel;
                        infoTimestamps.Label = infoChannel.Label;
                        ((InfoStreamTimeStamp) sdsTimestampInformation.InfoStream).Entities.Add(infoTimestamps);
                        entityId += 1;
                    }
                }

                entityId = 0;

                // One spike info object gives the pre- and post-trigger intervals used for every
                // segment of the stream.
                CMC_InfoSpikeNet infoSpikeNet = streamNet[sdsSegmentCutout.StreamID.Guid].GetInfoSpike();

                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelId in sdsSegmentCutout.ChannelStateMap.ChannelIDs)
                {
                    if (channelId.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        InfoSegment infoSegment = new InfoSegment
                        {
                            ID = entityId,
                            GroupID = sdsSegmentCutout.MeaLayout.GetArrayFromHardwareID(channelId.Key),
                            SegmentType = enSegmentType.INFO_SEGMENT,
                            PreInterval = (long)infoSpikeNet.GetPreTrigger_us(),
                            PostInterval = (long)infoSpikeNet.GetPostTrigger_us()
                        };
                        InfoChannel infoChannel =
                            CreateInfoChannel(sdsSegmentCutout, channelId);
                        infoSegment.Label = infoChannel.Label;
                        infoSegment.SourceChannels[channelId.Key] = infoChannel;
                        InfoStreamSegment infoStreamSegment = (InfoStreamSegment)sdsSegmentCutout.InfoStream;
                        infoStreamSegment.Entities.Add(infoSegment);

                        // Example: selected hardware IDs 12, 13 and 21 become segments 0, 1 and 2
                        // mapped to 12, 13 and 21.
                        mapSegmentIdToChannelId[sdsSegmentCutout.InfoStream.Stream].Add(entityId, channelId.Key);
                        entityId += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the top-level analog stream info: the buffer ID as label, no source stream, and
        /// one InfoChannel per Selected channel.
        /// </summary>
        private void BuildFirstLevelGroup(SampledDataStreamSettings newStreamSettingsEntity, string bufferKeyID)
        {
            newStreamSettingsEntity.InfoStream.Label = bufferKeyID;
            newStreamSettingsEntity.InfoStream.Stream = newStreamSettingsEntity.StreamID.Guid;
            newStreamSettingsEntity.InfoStream.SourceStream = Guid.Empty;
            newStreamSettingsEntity.InfoStream.StreamType = enStreamType.Analog;
            // Filter streams carry the Electrode or Aux stream type, so they land in the matching
            // case. An unlisted stream type keeps whatever subtype was there before.
            switch (newStreamSettingsEntity.StreamID.StreamType)
            {
                case EnStreamType.Electrode:
                    ((InfoStreamAnalog)newStreamSettingsEntity.InfoStream).DataSubType = enAnalogSubType.Electrode;
                    break;
                case EnStreamType.Aux:
                    ((InfoStreamAnalog)newStreamSettingsEntity.InfoStream).DataSubType = enAnalogSubType.Auxiliary;
                    break;
                case EnStreamType.Digital:
                    ((InfoStreamAnalog)newStreamSettingsEntity.InfoStream).DataSubType = enAnalogSubType.Digital;
                    break;
            }

            ((InfoStreamAnalog)newStreamSettingsEntity.InfoStream).Entities.Clear();
            // Enumeration order of ChannelIDs sets the order of the entities.
            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelId in newStreamSettingsEntity.ChannelStateMap.ChannelIDs)
            {
                if (channelId.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    InfoChannel newInfoChannel = CreateInfoChannel(newStreamSettingsEntity, channelId);
                    ((InfoStreamAnalog)newStreamSettingsEntity.InfoStream).Entities.Add(newInfoChannel);
                }
            }
        }
        /// <summary>Builds the first level filter group.</summary>
        /// <param name="newStreamSettingsEntity">The new stream settings entity.</param>
        /// <param name="bufferKeyID">The buffer key identifier.</param>
        /// <param name="meaSubType">Type of the mea sub.</param>
        /// <param name="dataLabel">The data label.</param>
        private void BuildFirstLevelGroupTrigger(StreamSettings newStreamSettingsEntity, string bufferKeyID,
            MeaSubTypeNet meaSubType, string dataLabel)
        {
            ((InfoStreamEvent) newStreamSettingsEntity.InfoStream).Entities.Clear();
            // Trigger streams are labelled with the buffer ID, and the channel name goes into each
            // source channel instead.
            newStreamSettingsEntity.InfoStream.Label = bufferKeyID;
            newStreamSettingsEntity.InfoStream.Stream = newStreamSettingsEntity.StreamID.Guid;
            newStreamSettingsEntity.InfoStream.SourceStream = Guid.Empty;
            newStreamSettingsEntity.InfoStream.StreamType = enStreamType.Event;
            enEventSubType enumEventSubtype;
            // These exact channel names choose the event subtype before the layout subtype is
            // considered.
            if (dataLabel == "Automatic Trigger")
                enumEventSubtype = enEventSubType.IGainChangeEvents;
            else if (dataLabel == "Manual Trigger")
                enumEventSubtype = enEventSubType.ManualTriggerEvents;
            else
                switch (meaSubType)
                {
                    // Plain, MEA and unknown layout subtypes all give stimulus trigger events.
                    // Only the double layout gives DTlEvents.
                    case MeaSubTypeNet.st_MEA_Plain_layout:
                        enumEventSubtype = enEventSubType.StimTriggerEvents;
                        break;
                    case MeaSubTypeNet.st_MEA_Mea_layout:
                        enumEventSubtype = enEventSubType.StimTriggerEvents;
                        break;
                    case MeaSubTypeNet.st_MEA_Double_Layout:
                        enumEventSubtype = enEventSubType.DTlEvents;
                        break;
                    default:
                        enumEventSubtype = enEventSubType.StimTriggerEvents;
                        break;
                }
            ((InfoStreamEvent) newStreamSettingsEntity.InfoStream).DataSubType = enumEventSubtype;
            // Event IDs are running indices over the selected channels, mapped here to hardware
            // IDs. This throws if the same stream GUID is set up twice.
            mapEventIdToChannelId.Add(newStreamSettingsEntity.InfoStream.Stream, new Dictionary<int, int>());
            // Without a map or layout the stream has no entities, and its event-ID map stays
            // empty, so event counting does nothing.
            if (newStreamSettingsEntity.ChannelStateMap != null && newStreamSettingsEntity.MeaLayout != null)
            {
                int eventId = 0;
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelId in newStreamSettingsEntity.ChannelStateMap.ChannelIDs)
                {
                    if (channelId.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        // The event's own label is empty. Its single source channel carries the
                        // hardware ID and the label passed in.
                        InfoEvent newInfoEvent = new InfoEvent
                        {
                            Label = string.Empty,
                            ID = eventId,
                            GroupID = newStreamSettingsEntity.MeaLayout.GetArrayFromHardwareID(channelId.Key),
                            SourceChannels = { [channelId.Key] = (new InfoChannel
                            {
                                ID = channelId.Key,
                                Label = dataLabel
                            })
                            }
                        };
                        ((InfoStreamEvent) newStreamSettingsEntity.InfoStream).Entities.Add(newInfoEvent);
                        // Example: selected hardware IDs 3 and 8 become events 0 and 1, mapped to
                        // 3 and 8.
                        mapEventIdToChannelId[newStreamSettingsEntity.InfoStream.Stream].Add(eventId, channelId.Key);
                        eventId += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Unlisted specific types give Electrode. ElectrodeFilter with a stream type other than
        /// Electrode or Aux also stays Electrode.
        /// </summary>
        private enAnalogSubType getAnalogType(EnStreamType streamType, EnStreamSpecificType specificType)
        {
            enAnalogSubType enumAnalogSubtype = enAnalogSubType.Electrode;
            switch (specificType)
            {
                case EnStreamSpecificType.ElectrodeRaw:
                    enumAnalogSubtype = enAnalogSubType.Electrode;
                    break;
                case EnStreamSpecificType.AuxRaw:
                    enumAnalogSubtype = enAnalogSubType.Auxiliary;
                    break;
                case EnStreamSpecificType.DigitalRaw:
                    enumAnalogSubtype = enAnalogSubType.Digital;
                    break;
                case EnStreamSpecificType.ElectrodeFilter:
                    if (streamType == EnStreamType.Electrode)
                        enumAnalogSubtype = enAnalogSubType.Electrode;
                    else if (streamType == EnStreamType.Aux)
                        enumAnalogSubtype = enAnalogSubType.Auxiliary;
                    break;
            }
            return enumAnalogSubtype;
        }

        /// <summary>
        /// Builds channel metadata keyed by hardware ID. Units and tick come from the settings'
        /// unit info, and the label comes from the MEA layout.
        /// </summary>
        private InfoChannel CreateInfoChannel(SampledDataStreamSettings newStreamSettingsEntity,
            KeyValuePair<int, ChannelStateMap.EnChannelState> cPair)
        {
            InfoChannel newInfoChannel = new InfoChannel();
            newInfoChannel.ID = cPair.Key;
            if (newStreamSettingsEntity.PhysicalUnitInfoHandler != null)
            {
                // The cast drops any fraction. Example: GetUnitsPerAD of 0.0000001 gives 100000
                // picovolts per step.
                newInfoChannel.ConversionFactor = (long) newStreamSettingsEntity.PhysicalUnitInfoHandler.GetConversionFactor();
                newInfoChannel.ADCBits = newStreamSettingsEntity.PhysicalUnitInfoHandler.NumberOfAdcBits;
                newInfoChannel.ADZero = newStreamSettingsEntity.PhysicalUnitInfoHandler.AdcZero;
                // AD zero is stored as 0 because the read paths have already subtracted it from
                // the samples.
                newInfoChannel.ADZero = 0;
                // Sample period in microseconds. For example, 25000 Hz gives 40.
                newInfoChannel.Tick =
                    (long) (1000000 / newStreamSettingsEntity.PhysicalUnitInfoHandler.GetSampleRate());
                // "V" keeps its exponent, "unknown" gives an unknown unit that keeps its exponent,
                // and anything else gives an unknown unit with exponent 0.
                newInfoChannel.Unit = newStreamSettingsEntity.PhysicalUnitInfoHandler.Unit != "V"
                    ? (newStreamSettingsEntity.PhysicalUnitInfoHandler.Unit != "unknown"
                        ? new Unit(enUnit.Unknown, 0)
                        : new Unit(enUnit.Unknown, newStreamSettingsEntity.PhysicalUnitInfoHandler.Exponent))
                    : new Unit(enUnit.Volt, newStreamSettingsEntity.PhysicalUnitInfoHandler.Exponent);
            }
            else
            {
                // Without unit info the channel gets a zero factor and tick, an Unknown unit, and
                // ADCBits of -1.
                newInfoChannel.ConversionFactor = 0L;
                newInfoChannel.Tick = 0L;
                newInfoChannel.Unit = new Unit(enUnit.Unknown, 0);
                newInfoChannel.ADZero = 0;
                newInfoChannel.ADCBits = -1;
            }
            // Filter cutoff, order and type are always set to -1 or empty. No filter information
            // is read from the file.
            newInfoChannel.HighPassFilterCutOffFrequency = -1M;
            newInfoChannel.HighPassFilterOrder = -1;
            newInfoChannel.HighPassFilterType = string.Empty;
            newInfoChannel.Label = string.Empty;
            // The group is the layout array that holds this hardware ID. The electrode lookup
            // below uses that array.
            newInfoChannel.GroupID = newStreamSettingsEntity.MeaLayout.GetArrayFromHardwareID(cPair.Key);
            int electrodeIdForArray =
                newStreamSettingsEntity.MeaLayout.GetElectrodeIDForArray(newInfoChannel.GroupID, cPair.Key);
            // Hardware IDs with no electrode in the layout get an empty label.
            if (electrodeIdForArray == -1)
                newInfoChannel.Label = string.Empty;
            else
            {
                MeaElectrode electrodeFromId = newStreamSettingsEntity.MeaLayout.GetElectrodeFromId(electrodeIdForArray, 0);
                newInfoChannel.Label = electrodeFromId.Name;
            }
            newInfoChannel.LowPassFilterCutOffFrequency = -1M;
            newInfoChannel.LowPassFilterOrder = -1;
            newInfoChannel.LowPassFilterType = string.Empty;
            // Samples are always handed out as int arrays, matching the int-only reader paths.
            newInfoChannel.RawDataType = enRawDataType.Int;
            return newInfoChannel;
        }
        /// <summary>
        /// Files the close.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public void FileClose() => throw new NotSupportedException();
        /// <summary>
        /// Files the open.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="NotSupportedException"></exception>
        public void FileOpen(string fileName) => throw new NotSupportedException();
        /// <summary>
        /// Gets the information file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public InfoFile GetFileInfo(string fileName) => throw new NotSupportedException();
        /// <summary>
        /// Sets the reader position.
        /// </summary>
        /// <param name="recording">The recording to read.</param>
        /// <param name="stream">The stream to be read.
        /// 
        /// Precondition
        /// 
        /// 1. 0 &lt;= recordingHeader &lt; GetNumberOfRecordings()
        /// 2. stream exists in file
        /// 
        /// Postcondition
        /// 
        /// reader.NextAnalog() returns chunks for stream, beginning in recording at start.
        /// </param>
        /// <returns></returns>
        public bool SetReaderPosition(int recording, Guid stream) => this.SetReaderPosition(recording, stream, -1);

        /// <summary>
        /// Only recording 0 exists. Analog streams and the digital-event stream reset their
        /// per-channel flags to "all read" so the next analog read decodes a fresh chunk. Timestamp
        /// streams reset the cutout stream they map to. Any GUID that is not a known stream throws.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            // If the key is missing, the GUID stays Guid.Empty, and that value is then treated as
            // the digital-event stream.
            Guid digitalEventsGuid;
            McdGuidManager.McdGuids.TryGetValue("dig_evt1", out digitalEventsGuid);
            // Only recording 0 exists, so any other value throws.
            if (recording != 0)
                throw new ArgumentException();
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream) || stream == digitalEventsGuid)
            {
                // The id argument does not limit analog rewinding: all channels of the stream
                // restart together.
                this.readFirstChunk[stream] = true;
                this.channelRead[stream] = new Dictionary<int, bool>();
                List<int> channelIds;
                if (stream == digitalEventsGuid)
                {
                    // The digital-event stream has one entry per bit of a 16-bit digital word. Its
                    // event IDs are bit indices 0 to 15, not hardware IDs.
                    channelIds = Enumerable.Range(0, BitCountOfDigitalAnalogChannel).ToList();
                    // The id of -1 from the two-argument overload rewinds all 16 bits. Any other
                    // id rewinds only that bit's edge list.
                    if (id == -1)
                    {
                        foreach (int channelId in channelIds)
                            this.digitalChannelBitEventsCurrentPointer[channelId] = 0;
                    }
                    else
                        this.digitalChannelBitEventsCurrentPointer[id] = 0;
                }
                else
                    channelIds = this.getElectrodeHwIDsFromChannelStream(this.streamNet[stream]);
                // All flags set to true makes the next ReadNextAnalog decode a chunk before
                // serving a slice.
                foreach (int channelId in channelIds)
                    this.channelRead[stream][channelId] = true;
                return true;
            }
            // For cutout streams only the flag is set. The next ReadNextSegment places the cursor
            // on the first event of the requested segment's channel.
            if (RecordingHdr[0].SegmentStreams.ContainsKey(stream))
            {
                this.readFirstChunk[stream] = true;
                return true;
            }
            // Timestamp streams have no reader of their own. They are read through the spike
            // cutout stream they are paired with, so that stream's reader is reset.
            if (RecordingHdr[0].TimeStampStreams.ContainsKey(stream) && this.mapTimestampStreamGuidToCutoutStreamGuid.ContainsKey(stream))
            {
                this.readFirstChunk[this.mapTimestampStreamGuidToCutoutStreamGuid[stream]] = true;
                return true;
            }
            // Event streams share one cursor across event IDs, so rewinding for one ID rewinds all
            // of them.
            if (!RecordingHdr[0].EventStreams.ContainsKey(stream))
                throw new ArgumentException();
            this.readFirstChunk[stream] = true;
            return true;
        }
        /// <summary>
        /// Sets the reader position.
        /// </summary>
        /// <param name="recording">The recording to read.</param>
        /// <param name="stream">The stream to be read.</param>
        /// <param name="id">The source channel unit to restrict position setting, e.g. 'source channel = from electrode X'.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <returns></returns>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp) => this.SetReaderPosition(recording, stream, id);
        /// <summary>
        /// Sets the reader position.
        /// </summary>
        /// <param name="recording">The recording to read.</param>
        /// <param name="stream">The stream to be read.</param>
        /// <param name="channelIDs">The channel ids.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <returns></returns>
        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
        {
            // Returns false if any channel is not part of the stream. Positioning still goes on
            // for the remaining channels.
            bool allSet = true;
            // Every channel is tried, so one unknown ID does not stop the others from being
            // positioned.
            foreach (int channelId in channelIDs)
            {
                if (!RecordingHdr[recording].ContainsEntity(stream, channelId))
                    allSet = false;
                else if (!this.SetReaderPosition(recording, stream, channelId, timeStamp))
                    allSet = false;
            }
            return allSet;
        }

        /// <summary>
        /// Positioning by time in a direction is not offered, and neither is the overload below.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward) => throw new NotSupportedException();

        public bool SetReaderPosition(int recording, Guid stream, long timeStamp) => throw new NotSupportedException();

        /// <summary>
        /// Example with channels A and B after SetReaderPosition: reading A decodes the first
        /// chunk, serves A, moves the pointer on and marks only A as read. Reading B serves B from
        /// the same buffer. Reading A again finds all read, so it decodes the now current chunk.
        /// typeSize is ignored, and T must be int.
        /// </summary>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            Guid digitalEventsGuid;
            McdGuidManager.McdGuids.TryGetValue("dig_evt1", out digitalEventsGuid);
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream) || stream == digitalEventsGuid)
            {
                if (typeof(T) == typeof(int))
                {
                    // For the digital-event GUID the valid IDs are bit indices 0 to 15, and each
                    // index also gives the slice position within a frame.
                    List<int> list = stream == digitalEventsGuid ? Enumerable.Range(0, BitCountOfDigitalAnalogChannel).ToList() : this.getElectrodeHwIDsFromChannelStream(this.streamNet[stream]);
                    if (!list.Contains(id))
                        throw new ArgumentException();
                    // A chunk is decoded once and then handed out channel by channel. A channel
                    // can only be read again after every channel of the stream has taken its
                    // slice. A second read of the same channel before that throws.
                    if (!this.channelRead[stream][id] || this.allChannelsRead(stream))
                    {
                        // Set by SetReaderPosition, so after a rewind the cursor goes back to the
                        // stream's first chunk.
                        if (this.readFirstChunk[stream])
                        {
                            this.chunkNet[stream] = this.streamNet[stream].GetFirstChunk();
                            this.readFirstChunk[stream] = false;
                        }
                        // When every channel is marked read, the current chunk has been fully
                        // handed out, so the next one is decoded. SetReaderPosition marks all
                        // channels read, which is what makes the first call decode the first
                        // chunk.
                        if (this.allChannelsRead(stream))
                        {
                            // Decodes the chunk under the cursor and stores its file-relative
                            // start for the DataChunk timestamp.
                            this.arrMultiplexedData[stream] = this.readDataFromChunk(this.chunkNet[stream], this.streamNet[stream].GetADZero());
                            long ticks = this.chunkNet[stream].GetTimeStampFrom().GetLocalDateTimeTicks();
                            this.timeStampTicks[stream] = ticks - this.fileStartTimeStampTicks;
                        }
                        // The position in the list is the channel's offset in each interleaved
                        // frame.
                        int channelIndex = list.IndexOf(id);
                        int[] chunkdataArrayOfChannel = this.getChunkdataArrayOfChannel(channelIndex, this.streamNet[stream].GetChannelCount(), this.arrMultiplexedData[stream]);
                        // The chunk pointer moves ahead as soon as the first channel of a chunk is
                        // served. All flags are then reset so the other channels can read this
                        // same decoded buffer. As a result, the Last flag in the returned chunk
                        // reports whether a following chunk exists, not the state of the chunk
                        // being served.
                        if (this.allChannelsRead(stream))
                        {
                            this.chunkNet[stream] = this.streamNet[stream].GetNextChunk(this.chunkNet[stream]);
                            this.channelRead[stream] = new Dictionary<int, bool>();
                            foreach (int key in list)
                                this.channelRead[stream][key] = false;
                        }
                        this.channelRead[stream][id] = true;
                        // Timestamps are file-relative .NET ticks of 100 ns, so dividing by 10
                        // gives microseconds.
                        return new DataChunk<int>(id, this.timeStampTicks[stream] / 10L, this.chunkNet[stream].IsNull(), chunkdataArrayOfChannel) as DataChunk<T>;
                    }
                    // Reached when this channel has already read the current chunk while other
                    // channels have not.
                    throw new ArgumentException();
                }
                // Only int samples are supported.
                throw new NotSupportedException();
            }
            // The GUID is neither an analog stream nor the digital-event stream.
            throw new ArgumentException();
        }
        /// <summary>
        /// Reads one channel and moves straight to the next chunk without using the per-channel
        /// read flags. Calls for other channels of the same stream share this chunk pointer, so
        /// mixing them skips data.
        /// </summary>
        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Decodes the chunk under the cursor on every call, with no read flags involved, then
            // moves the cursor on.
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    List<int> list = this.getElectrodeHwIDsFromChannelStream(this.streamNet[stream]);
                    if (list.Contains(id))
                    {
                        if (this.readFirstChunk[stream])
                        {
                            this.chunkNet[stream] = this.streamNet[stream].GetFirstChunk();
                            this.readFirstChunk[stream] = false;
                        }
                        this.arrMultiplexedData[stream] = this.readDataFromChunk(this.chunkNet[stream], this.streamNet[stream].GetADZero());
                        long ticks = this.chunkNet[stream].GetTimeStampFrom().GetLocalDateTimeTicks();
                        this.timeStampTicks[stream] = ticks - this.fileStartTimeStampTicks;
                        int channelIndex = list.IndexOf(id);
                        int[] chunkdataArrayOfChannel = this.getChunkdataArrayOfChannel(channelIndex, this.streamNet[stream].GetChannelCount(), this.arrMultiplexedData[stream]);
                        this.chunkNet[stream] = this.streamNet[stream].GetNextChunk(this.chunkNet[stream]);
                        return new DataChunk<int>(id, this.timeStampTicks[stream] / 10L, this.chunkNet[stream].IsNull(), chunkdataArrayOfChannel) as DataChunk<T>;
                    }
                    // The hardware ID is not a channel of this stream.
                    throw new ArgumentException();
                }
                throw new NotSupportedException();
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Converts one chunk to signed sample values. The buffer is sized to GetSize() shorts, but
        /// only the first GetSize()/2 entries are converted, so GetSize() is treated as a byte
        /// count with 2 bytes per sample. Each short is reinterpreted as unsigned before AD zero is
        /// subtracted. For example, raw 0x8000 with AD zero 32768 gives 0 rather than a negative
        /// number.
        /// </summary>
        private int[] readDataFromChunk(CMC_ChunkNet arrChunkNet, int arrAdZero)
        {
            int size = arrChunkNet.GetSize();
            short[] arrData = new short[size];
            arrChunkNet.ReadData(arrData);
            int length = size / 2;
            int[] values = new int[length];
            for (int index = 0; index < length; ++index)
                values[index] = (ushort)arrData[index] - arrAdZero;
            return values;
        }

        /// <summary>
        /// Picks one channel out of interleaved data laid out as s0c0, s0c1, ..., s1c0, and so on.
        /// With 4 channels, 12 values and blockID 2, the result is the values at indices 2, 6 and
        /// 10. Any leftover values that do not make up a whole frame are dropped by the integer
        /// division.
        /// </summary>
        private int[] getChunkdataArrayOfChannel(int blockID, int blockCount, int[] multiDataArray)
        {
            int[] channelData = new int[multiDataArray.Length / blockCount];
            for (int index = 0; index < multiDataArray.Length / blockCount; ++index)
                channelData[index] = multiDataArray[blockID + index * blockCount];
            return channelData;
        }

        /// <summary>
        /// Works on a copy of the keys. An empty flag dictionary counts as fully read, and a stream
        /// never positioned throws because it has no entry.
        /// </summary>
        private bool allChannelsRead(Guid stream)
        {
            foreach (int key in this.channelRead[stream].Keys.ToList<int>())
            {
                if (!this.channelRead[stream][key])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The unit argument is dropped, and typeSize is passed on where the overload expects it.
        /// </summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct => this.ReadNextSegment<T>(stream, segmentID, typeSize);

        public List<DataSegment<T>> ReadSegments<T>(
            Guid stream,
            int segmentID,
            int typeSize,
            int numberOfSegments,
            bool forward)
            where T : struct
        {
            // Batched and backward segment reads, as well as averages and frames below, throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct => throw new NotSupportedException();

        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct => throw new NotSupportedException();

        /// <summary>
        /// Reads the i next time stamp.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="timeStampID">The time stamp identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            // Example: 23 spikes for one ID are returned in batches of 10, 10 and 3, and the third
            // batch has Last set. A later call finds the cursor empty and returns an empty result
            // with -1 times and Last set. Rewinding goes through SetReaderPosition on the
            // timestamp GUID.
            if (this.mapTimestampStreamGuidToCutoutStreamGuid.ContainsKey(stream))
            {
                List<long> timeStamps = new List<long>();
                DataSegment<int> dataSegment;
                do
                {
                    dataSegment = this.ReadNextSegment<int>(this.mapTimestampStreamGuidToCutoutStreamGuid[stream], timeStampID, 0);
                    if (dataSegment != null)
                    {
                        timeStamps.Add(dataSegment.TimeStamp);
                        // A batch closes at 10 timestamps or at the channel's last spike,
                        // whichever comes first.
                        if (timeStamps.Count == 10 || dataSegment.Last)
                        {
                            TimeStamp[] timeStampArray = buildDataTimeStampInformation(timeStamps);
                            return new DataTimeStamp(timeStampID, timeStamps[0], timeStamps[timeStamps.Count - 1], dataSegment.Last, timeStampArray);
                        }
                    }
                }
                while (dataSegment != null && !dataSegment.Last);

                TimeStamp[] emptyTimeStampArray = buildDataTimeStampInformation(timeStamps);
                // Reached only when the first read already returns null, so the times are -1 and
                // the array is empty.
                return new DataTimeStamp(timeStampID, -1L, -1L, true, emptyTimeStampArray);
            }
            throw new ArgumentException();
        }
        /// <summary>
        /// Pairs each tick value with sample index 0.
        /// </summary>
        private static TimeStamp[] buildDataTimeStampInformation(List<long> timeStampsInTicks)
        {
            List<int> intList = new List<int>();
            intList.AddRange(Enumerable.Range(0, timeStampsInTicks.Count).Select(count => 0));
            return timeStampsInTicks.Zip(intList, (ticktimestamp, sampleidx) => new TimeStamp(ticktimestamp, sampleidx)).ToArray();
        }
        /// <summary>
        /// Returns the next spike cutout for one segment ID, meaning one source channel. The shared
        /// spike cursor skips events that belong to other channels. Null means none are left.
        /// </summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            // The event under the cursor is returned without checking its channel. Filtering
            // happens only when the cursor is placed or moved on, so switching segment IDs needs a
            // SetReaderPosition in between.
            if (RecordingHdr[0].SegmentStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    // An unknown segment ID throws here. The value looked up is the hardware ID of
                    // the segment's channel.
                    int sourceIdFromBufferId = this.mapSegmentIdToChannelId[stream][segmentID];
                    if (this.readFirstChunk[stream])
                    {
                        this.initializeNextEvent(stream, sourceIdFromBufferId);
                        this.readFirstChunk[stream] = false;
                    }
                    // A null cursor means this channel has no spikes left, or never had any.
                    if (this.evtSpikeNet[stream].IsNull())
                        return null;
                    int count = this.evtSpikeNet[stream].GetCount();
                    // GetCount samples are read, each reinterpreted as unsigned before the
                    // stream's AD zero is subtracted, as in readDataFromChunk.
                    short[] bytedata = new short[count];
                    this.evtSpikeNet[stream].GetADDataArray(bytedata);
                    int[] values = new int[count];
                    for (int index = 0; index < count; ++index)
                        values[index] = (ushort)bytedata[index] - this.streamNet[stream].GetADZero();
                    CMC_TimeStampNet timeStamp = this.evtSpikeNet[stream].GetTimeStamp();
                    // File-relative 100 ns ticks. The timestamp object is disposed once they have
                    // been read.
                    long ticks =
                        timeStamp.GetLocalDateTimeTicks() -
                        this.fileStartTimeStampTicks;
                    timeStamp.Dispose();
                    // This looks ahead and leaves the cursor on the next matching event, which
                    // will be the following read. When nothing matches, the cursor becomes a null
                    // event and later calls return null.
                    bool last = !this.nextBufferEventExistsForSourceID(stream, sourceIdFromBufferId);
                    Dictionary<int, int[]> data = new Dictionary<int, int[]>
                    {
                      {
                        sourceIdFromBufferId,
                        values
                      }
                    };
                    // The ticks are divided by 10 for microseconds. Data is keyed by the channel's
                    // hardware ID.
                    return new DataSegment<int>(segmentID, ticks / 10L, last, data, 0) as DataSegment<T>;
                }
                throw new NotSupportedException();
            }
            throw new ArgumentException();
        }
        /// <summary>
        /// Places the spike cursor on the first event whose channel maps to the requested hardware
        /// ID, or on a null event if there is none. Event channel numbers are buffer indices and
        /// are translated through bufferIndexToHwid.
        /// </summary>
        private void initializeNextEvent(Guid streamID, int bufferId)
        {
            // Starts from the stream's first spike of any channel.
            this.evtSpikeNet[streamID] = (CMC_EvtSpikeNet)this.streamNet[streamID].GetFirstEvent();
            if (this.evtSpikeNet[streamID].IsNull())
                return;
            // Each event's channel is mapped through bufferIndexToHwid and compared with the
            // wanted hardware ID until one matches.
            while (this.bufferIndexToHwid[streamID][this.evtSpikeNet[streamID].GetChannel()] != bufferId)
            {
                if (!this.evtSpikeNet[streamID].Next())
                {
                    // No event matched, so the cursor becomes an empty event object, which the
                    // reader treats as exhausted.
                    this.evtSpikeNet[streamID] = new CMC_EvtSpikeNet();
                    return;
                }
            }
        }

        /// <summary>
        /// Steps past the current event first, so the event just returned is never matched again.
        /// On success the cursor stays on the match.
        /// </summary>
        private bool nextBufferEventExistsForSourceID(Guid streamID, int bufferId)
        {
            while (this.evtSpikeNet[streamID].Next())
            {
                if (this.bufferIndexToHwid[streamID][this.evtSpikeNet[streamID].GetChannel()] == bufferId)
                    return true;
            }
            // When no match remains, the cursor is replaced by an empty event so later reads
            // return null.
            this.evtSpikeNet[streamID] = new CMC_EvtSpikeNet();
            return false;
        }
        /// <summary>
        /// Updates the events.
        /// </summary>
        /// <param name="recording">The recording.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="eventID">The event stream item identifier.</param>
        /// <returns></returns>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            // Rewinds first, so every call returns that ID's events from the start.
            this.SetReaderPosition(recording, stream, eventID);
            List<DataEvent<T>> dataEventList = new List<DataEvent<T>>();
            while (true)
            {
                // Reads until a null or an event marked Last. For trigger streams Last means the
                // stream's final event, whatever its channel.
                DataEvent<T> dataEvent = this.ReadNextEvent<T>(stream, eventID, 4);
                if (dataEvent != null)
                    dataEventList.Add(dataEvent);
                if (dataEvent != null && !dataEvent.Last)
                    continue;
                break;
            }
            return dataEventList;
        }

        /// <summary>
        /// The Id argument is ignored. The cursor starts at the stream's first event for every
        /// event ID.
        /// </summary>
        private void initializeTriggerEvent(Guid streamID, int Id)
        {
            this.evtTriggerNet[streamID] = (CMC_EvtTriggerNet)this.streamNet[streamID].GetFirstEvent();
        }

        /// <summary>
        /// Moves the shared cursor one event forward without looking at the channel. The bufferId
        /// argument is ignored.
        /// </summary>
        private bool hasEventInTrigger(Guid streamID, int bufferId) => ((CMC_EventNet)evtTriggerNet[streamID]).Next();

        /// <summary>
        /// Produces one event for each bit that differs between two consecutive digital words, with
        /// the event ID set to the bit index and Info set to the new bit value. For example, a
        /// change from 0b0101 to 0b0110 gives bit 0 going to 0 and bit 1 going to 1. The event time
        /// is anchor + index × samplePeriod, in microseconds.
        /// </summary>
        private static List<DataEvent<int>> BitN(long anchorTimeStamp, int anchorSampleIndex,
            int samplePeriod, int lastDigitalData, int nextDigitalData)
        {
            List<DataEvent<int>> dataEventList = new List<DataEvent<int>>();
            // Example: anchor 1000 µs, sample index 3 and period 100 µs give an event at 1300 µs.
            long eventTimeStamp = anchorTimeStamp + anchorSampleIndex * samplePeriod;
            int changedBits = lastDigitalData ^ nextDigitalData;
            for (int index = 0; index < BitCountOfDigitalAnalogChannel; ++index)
            {
                if ((changedBits & 1 << index) != 0)
                {
                    int bitValue = (nextDigitalData & 1 << index) == 0 ? 0 : 1;
                    // Edges are built with duration 0 and Last false. bitN marks each bit's final
                    // edge afterwards.
                    dataEventList.Add(new DataEvent<int>(index, eventTimeStamp, 0L, false, new int[1]
                    {
                        bitValue
                    }));
                }
            }
            return dataEventList;
        }

        /// <summary>
        /// Decodes the whole first channel of the digital stream into per-bit edge lists up front,
        /// so ReadNextEvent only steps through lists that are already built. This uses the shared
        /// analog reader state and resets it first.
        /// </summary>
        private Dictionary<int, List<DataEvent<int>>> bitN(Guid streamGuid, int typeSize)
        {
            // Lists for all 16 bits exist up front, so ReadNextEvent and the size loop in
            // OpenMcdFile can index any bit.
            Dictionary<int, List<DataEvent<int>>> dictionary = new Dictionary<int, List<DataEvent<int>>>();
            foreach (int index in Enumerable.Range(0, BitCountOfDigitalAnalogChannel))
                dictionary[index] = new List<DataEvent<int>>();
            // The two-argument overload rewinds the digital stream's chunk cursor and read flags
            // before decoding starts.
            this.SetReaderPosition(0, streamGuid);
            DataChunk<int> dataChunk = null;
            this.streamNet[streamGuid].GetChannelCount();
            // The sample period in whole microseconds. For example, a rate of 10000 Hz gives 100.
            // Rates that do not divide 1,000,000 evenly are rounded, so edge times drift over long
            // chunks.
            int samplePeriod = Convert.ToInt32(1000000.0 / this.streamNet[streamGuid].GetSampleRate());
            // Only the first channel's hardware ID is decoded, and its 16-bit words supply all bit
            // edges.
            int hwid = this.streamNet[streamGuid].GetChannel(0).GetHWID();
            int lastDigitalData = 0;
            bool firstChunk = true;
            do
            {
                // Chunk timestamps are microseconds from the file start, so every edge time below
                // is too.
                dataChunk = this.ReadNextAnalog<int>(streamGuid, hwid, typeSize);
                if (dataChunk == null)
                    break;
                // The first sample is used as the starting state, so the initial value of each bit
                // is never reported as an edge.
                if (firstChunk)
                {
                    lastDigitalData = dataChunk.Data[0];
                    firstChunk = false;
                }
                // Compares this chunk's first sample with the last sample of the previous chunk,
                // so an edge that falls on a chunk boundary is not lost.
                if (dataChunk.Data[0] != lastDigitalData)
                {
                    foreach (DataEvent<int> dataEvent in BitN(dataChunk.TimeStamp, 0, samplePeriod, lastDigitalData, dataChunk.Data[0]))
                        dictionary[dataEvent.EventID].Add(dataEvent);
                }
                for (int index = 1; index < dataChunk.Data.Length; ++index)
                {
                    if (dataChunk.Data[index] != dataChunk.Data[index - 1])
                    {
                        // Example: chunk time 2000 µs, period 100 µs and samples [5, 5, 6]. Sample
                        // 2 differs, and 0101 to 0110 gives bit 0 going to 0 and bit 1 going to 1,
                        // both at 2200 µs.
                        foreach (DataEvent<int> dataEvent in BitN(dataChunk.TimeStamp, index, samplePeriod, dataChunk.Data[index - 1], dataChunk.Data[index]))
                            dictionary[dataEvent.EventID].Add(dataEvent);
                    }
                }
                // Kept so the next chunk's first sample can be compared across the boundary.
                lastDigitalData = dataChunk.Data[dataChunk.Data.Length - 1];
            }
            while (!dataChunk.Last);
            // Marks the final edge of each bit as Last by replacing the event, because the events
            // are built with Last set to false. Bits with no edges stay empty.
            foreach (KeyValuePair<int, List<DataEvent<int>>> keyValuePair in dictionary)
            {
                // Example: a bit with 4 edges has its fourth event swapped for a copy with Last
                // set to true.
                int count = keyValuePair.Value.Count;
                if (keyValuePair.Value.Count > 0)
                {
                    DataEvent<int> dataEvent = keyValuePair.Value[count - 1];
                    keyValuePair.Value.RemoveAt(count - 1);
                    keyValuePair.Value.Add(new DataEvent<int>(dataEvent.EventID, dataEvent.TimeStamp, dataEvent.Duration, true, dataEvent.Info));
                }
            }
            return dictionary;
        }

        /// <summary>
        /// For the digital-event stream, eventID is the bit index. The call returns null once that
        /// bit's list is used up. For trigger streams, the shared event cursor is walked forward
        /// with no filter by channel.
        /// </summary>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            // The fixed key is looked up on each call. A missing key gives Guid.Empty, which is
            // then treated as the digital-event GUID.
            Guid digitalEventsGuid;
            McdGuidManager.McdGuids.TryGetValue("dig_evt1", out digitalEventsGuid);
            if (stream == digitalEventsGuid)
            {
                // Once a bit's pointer reaches the list length, null marks the end, and an empty
                // list returns null straight away.
                if (digitalChannelBitEvents[eventID].Count <= digitalChannelBitEventsCurrentPointer[eventID])
                    return null;
                DataEvent<int> dataEvent = digitalChannelBitEvents[eventID][digitalChannelBitEventsCurrentPointer[eventID]];
                digitalChannelBitEventsCurrentPointer[eventID]++;
                // The edges are typed int, so for any other T the as cast gives null, which looks
                // the same as the end of the list.
                return dataEvent as DataEvent<T>;
            }
            if (RecordingHdr[0].EventStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    // An unknown event ID throws here. The hardware ID it maps to does not filter
                    // the events.
                    int channelId = mapEventIdToChannelId[stream][eventID];
                    if (readFirstChunk[stream])
                    {
                        initializeTriggerEvent(stream, channelId);
                        readFirstChunk[stream] = false;
                    }
                    // A null cursor means the stream has no events left.
                    if (evtTriggerNet[stream].IsNull())
                        return null;
                    CMC_TimeStampNet cmcTimeStampNet = evtTriggerNet[stream].GetTimeStamp();
                    int eventTrialNumber = evtTriggerNet[stream].GetTrialNumber();
                    int eventStimNumber = evtTriggerNet[stream].GetStimulusNumber();
                    bool hasEventTimeData = evtTriggerNet[stream].HasEventTimeData();
                    long localDateTimeTicks = cmcTimeStampNet.GetLocalDateTimeTicks();
                    long relativeTicks = localDateTimeTicks - fileStartTimeStampTicks;
                    // This moves the cursor forward as a side effect. Last is true when no further
                    // event follows in the stream.
                    bool last = !hasEventInTrigger(stream, channelId);
                    int[] info = null;
                    if (hasEventTimeData)
                    {
                        // Info is only filled in when the event carries time data: a flag of 1,
                        // then the trial number and the stimulus number.
                        info = new int[3]
                        {
                            1,
                            eventTrialNumber,
                            eventStimNumber
                        };
                    }
                    // The time is in file-relative microseconds with zero duration. Info stays
                    // null for events without time data.
                    return new DataEvent<int>(eventID, relativeTicks / 10L, 0L, last, info) as DataEvent<T>;
                }
                throw new NotSupportedException();
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Rewinds the paired cutout stream and collects every timestamp for that ID, each paired
        /// with sample index 0.
        /// </summary>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            if (this.mapTimestampStreamGuidToCutoutStreamGuid.ContainsKey(stream))
            {
                // The two-argument overload on the cutout GUID takes the segment branch, so the
                // next read places the cursor for timeStampID.
                this.SetReaderPosition(recording, this.mapTimestampStreamGuidToCutoutStreamGuid[stream]);
                List<long> timeStamps = new List<long>();
                DataSegment<int> dataSegment;
                while (true)
                {
                    dataSegment = ReadNextSegment<int>(mapTimestampStreamGuidToCutoutStreamGuid[stream], timeStampID, 0);
                    if (dataSegment != null)
                        timeStamps.Add(dataSegment.TimeStamp);
                    if (dataSegment != null)
                    {
                        if (dataSegment.Last)
                            break;
                    }
                    else
                        break;
                }
                // An ID with no spikes gives an empty array.
                return buildDataTimeStampInformation(timeStamps);
            }
            throw new ArgumentException();
        }

        public TimeStamp[] GetTimeStamps(
            int recording,
            Guid stream,
            int timeStampID,
            long from,
            long to)
        {
            // Time-windowed timestamps are not supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get analog data of a single channel of an analog stream
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="recording"></param>
        /// <param name="stream"></param>
        /// <param name="channelID"></param>
        /// <returns></returns>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            // Returns the whole channel as one array under key 0. It overwrites the chunk cursor
            // and decoded buffer that ReadNextAnalog also uses for this stream.
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    List<int> electrodeHwIDs = getElectrodeHwIDsFromChannelStream(streamNet[stream]);
                    if (!electrodeHwIDs.Contains(channelID))
                        throw new ArgumentException();
                    List<T> values = new List<T>();
                    // Starts at the first chunk whatever readFirstChunk says, and leaves that flag
                    // untouched.
                    chunkNet[stream] = streamNet[stream].GetFirstChunk();
                    do
                    {
                        arrMultiplexedData[stream] = readDataFromChunk(chunkNet[stream], streamNet[stream].GetADZero());
                        int channelIndex = electrodeHwIDs.IndexOf(channelID);
                        // Samples per channel are the decoded length over the channel count. For
                        // example, 12 values across 4 channels give 3 samples.
                        for (int index = 0; index < arrMultiplexedData[stream].Length / streamNet[stream].GetChannelCount(); ++index)
                        {
                            T value = (T)Convert.ChangeType(arrMultiplexedData[stream][channelIndex + index * streamNet[stream].GetChannelCount()], typeof(T));
                            values.Add(value);
                        }
                        chunkNet[stream] = streamNet[stream].GetNextChunk(chunkNet[stream]);
                    }
                    while (!chunkNet[stream].IsNull());
                    return new Dictionary<long, T[]>
                    {
                        {
                            0L,
                            values.ToArray()
                        }
                    };
                }
                throw new NotSupportedException();
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// from and to are in microseconds, and chunk times are worked out in nanoseconds from the
        /// sample rate, counting the chunks from time 0. Only the chunk that contains from starts
        /// output. The returned key is the nanosecond time of the first sample returned, or -1 if
        /// none are.
        /// </summary>
        public Dictionary<long, T[]> GetChannelData<T>(
            int recording,
            Guid stream,
            int channelID,
            long from,
            long to)
            where T : struct
        {
            // An empty or reversed window throws before anything is read.
            if (from >= to)
                throw new ArgumentException();
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    List<int> hardwareIds = this.getElectrodeHwIDsFromChannelStream(this.streamNet[stream]);
                    if (hardwareIds.Contains(channelID))
                    {
                        long firstTimeStamp = -1;
                        List<T> values = new List<T>();
                        // Chunk start times are counted from 0 by adding chunk lengths, not taken
                        // from the chunks' own timestamps.
                        long chunkStartTime = 0;
                        this.chunkNet[stream] = this.streamNet[stream].GetFirstChunk();
                        do
                        {
                            int size = this.chunkNet[stream].GetSize();
                            // GetSize() is treated as bytes, so halving it gives the sample count
                            // across all channels.
                            int length = size / 2;
                            // The chunk length in ns is the per-sample period times the samples
                            // per channel. For example, 1e9/20000 × 500 is 25,000,000 ns.
                            if (from * 1000L >= chunkStartTime && from * 1000L < chunkStartTime + 1000000000 / this.streamNet[stream].GetSampleRate() * (length / this.streamNet[stream].GetChannelCount()))
                            {
                                int[] multiplexedData = this.readDataFromChunk(this.chunkNet[stream], this.streamNet[stream].GetADZero());
                                int index = hardwareIds.IndexOf(channelID);
                                int[] channelData = this.getChunkdataArrayOfChannel(index, this.streamNet[stream].GetChannelCount(), multiplexedData);
                                long sampleTime = chunkStartTime;
                                int iterator;
                                // Skips samples until sampleTime reaches from. The condition
                                // includes a sample that lands exactly on from.
                                for (iterator = 0; iterator < channelData.Length && from * 1000L > sampleTime; ++iterator)
                                    sampleTime += 1000000000 / this.streamNet[stream].GetSampleRate();
                                // Output stops at to, which is exclusive, or at the end of the
                                // data, reading on into later chunks as needed.
                                while (sampleTime < to * 1000L && !this.chunkNet[stream].IsNull())
                                {
                                    if (iterator < channelData.Length)
                                    {
                                        T value = (T)Convert.ChangeType(channelData[iterator], typeof(T));
                                        values.Add(value);
                                        if (firstTimeStamp == -1L)
                                            firstTimeStamp = sampleTime;
                                        sampleTime += 1000000000 / this.streamNet[stream].GetSampleRate();
                                        ++iterator;
                                    }
                                    else
                                    {
                                        // The current chunk is used up, so the next one is
                                        // decoded. If none remains, the loop condition ends
                                        // reading.
                                        this.chunkNet[stream] = this.streamNet[stream].GetNextChunk(this.chunkNet[stream]);
                                        if (!this.chunkNet[stream].IsNull())
                                        {
                                            multiplexedData = this.readDataFromChunk(this.chunkNet[stream], this.streamNet[stream].GetADZero());
                                            channelData = this.getChunkdataArrayOfChannel(index, this.streamNet[stream].GetChannelCount(), multiplexedData);
                                            iterator = 0;
                                        }
                                    }
                                }
                                // Returns after the first matching chunk. An empty result is keyed
                                // -1 when no sample fell before to.
                                return new Dictionary<long, T[]>()
                                {
                                  {
                                    firstTimeStamp,
                                    values.ToArray()
                                  }
                                };
                            }
                            // Moves the running start time past this chunk's span before the next
                            // chunk is checked.
                            chunkStartTime += 1000000000 / this.streamNet[stream].GetSampleRate() * (length / this.streamNet[stream].GetChannelCount());
                            this.chunkNet[stream] = this.streamNet[stream].GetNextChunk(this.chunkNet[stream]);
                        }
                        while (!this.chunkNet[stream].IsNull());
                    }
                    // Reached when the channel is not in the stream, or when from lies beyond the
                    // last chunk.
                    throw new ArgumentException();
                }
                throw new NotSupportedException();
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Frame data, frame channel data and time-windowed timestamp and segment queries are not
        /// supported and throw.
        /// </summary>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct => throw new NotSupportedException();

        public RawDataPacket<T> GetFrameData<T>(
            int recording,
            Guid stream,
            int frameID,
            long from,
            long to)
            where T : struct
        {
            throw new NotSupportedException();
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(
            int recording,
            Guid stream,
            int frameID,
            int frameChannelIndex)
            where T : struct
        {
            throw new NotSupportedException();
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(
            int recording,
            Guid stream,
            int frameID,
            int frameChannelIndex,
            long from,
            long to)
            where T : struct
        {
            throw new NotSupportedException();
        }

        public DataTimeStamp GetDataTimeStamp(
            int recording,
            Guid stream,
            int timeStampID,
            long from,
            long to,
            long dispatchTo,
            bool stopAtDispatchTo)
        {
            throw new NotSupportedException();
        }
        public (bool, List<DataSegment<int>>) GetDataSegment(
            int recording,
            Guid stream,
            int segmentID,
            long from,
            long to,
            long dispatchTo,
            bool stopAtDispatchTo,
            out bool segmentWithTimestampLargerThanToExits)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Dummy for interface implementation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <param name="id"></param>
        /// <param name="typeSize"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct => throw new NotSupportedException();
    }
}
