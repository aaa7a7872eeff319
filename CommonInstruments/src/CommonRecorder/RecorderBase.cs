#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

#endregion

namespace CommonInstruments.CommonRecorder
{
    #region Public Types

    /// <summary>
    ///   Base class of the recorders. Writes the incoming streams to raw data files.
    /// </summary>
    public abstract class RecorderBase : DataProcessingInstrument, IRecorder
    {
        #region Constructors

        /// <summary>
        /// Builds a recorder with one required, single, writable continuous input port for raw
        /// electrode data and a single trigger setup. All time fields start at -1, which every
        /// later method reads as "not yet set".
        /// </summary>
        protected RecorderBase()
        {
            // RecorderSettings is only a cast view of Settings, so Settings must be assigned
            // before any RecorderSettings access below.
            Settings = new RecorderSettings();

            var streamSettings = new List<StreamSettings>
                                     {
                                         new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Raw Data", true)
                                     };
            AddContinuousDataInPort(streamSettings, EnPortMultiplicity.RequiredWritableSingle);

            // Every use in this class reads only the first entry of triggerSetups;
            // SetTriggerIntervalHandlers builds the handler lists from that setup's two trigger
            // configurations.
            triggerSetups = new List<TriggerSetup> { new TriggerSetup() };
            SetTriggerIntervalHandlers();
            RecorderSettings.TriggerSetup = triggerSetups.First();

            // There is one queue per trigger configuration; HandleInPortStreamSettingsChanged adds
            // streams to both queues and removes them from both together.
            triggeredDataQueues1 = new List<TriggeredDataQueue> { new TriggeredDataQueue() };
            triggeredDataQueues2 = new List<TriggeredDataQueue> { new TriggeredDataQueue() };

            // -1 marks an unset value: DoContinuousWork drops all data while firstTimeStamp is -1,
            // and the Write methods create the recording headers while timeOffsetFirstRecordedData
            // is still -1.
            firstTimeStamp = -1;
            timeOffsetFirstRecordedData = -1;
            timeOffsetLastRecordedData = -1;
            explorerTimeWindowStart = -1;
            explorerTimeWindowStop = -1;
            triggerStart = -1;
            triggerStop = -1;

            // Serializes the writing in DoContinuousWork against the flush, finish and close in
            // StopRecorder.
            writerLock = new object();

            // Starts at 1 and becomes numberOfSegmentsToAccumulateForContinuousData when
            // DoContinuousWork sees the first continuous data packet; Initialize may replace the
            // default of 10.
            numberOfSegmentsToAccumulate = 1;
            numberOfSegmentsToAccumulateForContinuousData = 10;

            recorderViewModel = new RecorderViewModel(this);

            // With false, NormalizeRecordedTimeStamp only subtracts firstTimeStamp, and
            // StartRecorder sets explorerTimeWindowStart to 0.
            RecorderSettings.SubtractFirstTimeStamp = false;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Rebuilds both handler lists from the current first trigger setup, so it has to be called
        /// again after that setup's trigger configurations change.
        /// </summary>
        public void SetTriggerIntervalHandlers()
        {
            SetTriggerIntervalHandler(1);
            SetTriggerIntervalHandler(2);
        }

        /// <summary>
        /// Index 1 selects TriggerConfig1 and index 2 selects TriggerConfig2. Any other index reads
        /// TriggerConfig1, but its handler goes into TriggerIntervalHandlers2 because the branches
        /// below only test for 1.
        /// </summary>
        private void SetTriggerIntervalHandler(int setupIndex)
        {
            TriggerConfiguration triggerConfiguration;

            switch (setupIndex)
            {
                case 1:
                    triggerConfiguration = triggerSetups.First().TriggerConfig1;
                    break;
                case 2:
                    triggerConfiguration = triggerSetups.First().TriggerConfig2;
                    break;
                default:
                    triggerConfiguration = triggerSetups.First().TriggerConfig1;
                    break;
            }

            // Each case replaces the whole list with a single handler. START_STOP and TOGGLE
            // handlers take no arguments, while SWEEP and SEGMENT pass the post- and pre-trigger
            // times of the chosen configuration. An unknown trigger type returns and leaves the
            // previous list in place.
            switch (triggerConfiguration.TriggerType)
            {
                case EnTriggerType.START_STOP:
                {
                    if (setupIndex == 1)
                    {
                        TriggerIntervalHandlers1 = new List<TriggerIntervalHandler>
                                                  {
                                                      new StartTriggerIntervalHandler()
                                                  };
                    }
                    else
                    {
                        TriggerIntervalHandlers2 = new List<TriggerIntervalHandler>
                                                  {
                                                      new StartTriggerIntervalHandler()
                                                  };
                    }
                    break;
                }
                case EnTriggerType.SWEEP:
                case EnTriggerType.SEGMENT:
                {
                    if (setupIndex == 1)
                    {
                        TriggerIntervalHandlers1 = new List<TriggerIntervalHandler>
                                                  {
                                                      new SweepTriggerIntervalHandler(
                                                          triggerSetups.First().TriggerConfig1.PostTriggerTimeMilliSec,
                                                          triggerSetups.First().TriggerConfig1.PreTriggerTimeMilliSec),
                                                  };
                    }
                    else
                    {
                        TriggerIntervalHandlers2 = new List<TriggerIntervalHandler>
                                                  {
                                                      new SweepTriggerIntervalHandler(
                                                          triggerSetups.First().TriggerConfig2.PostTriggerTimeMilliSec,
                                                          triggerSetups.First().TriggerConfig2.PreTriggerTimeMilliSec)
                                                  };
                    }
                    break;
                }
                case EnTriggerType.TOGGLE:
                {
                    if (setupIndex == 1)
                    {
                        TriggerIntervalHandlers1 = new List<TriggerIntervalHandler>
                                                  {
                                                      new ToggleTriggerIntervalHandler()
                                                  };
                    }
                    else
                    {
                        TriggerIntervalHandlers2 = new List<TriggerIntervalHandler>
                                                  {
                                                      new ToggleTriggerIntervalHandler()
                                                  };
                    }
                    break;
                }
                default:
                    return;
            }
        }

        /// <summary>
        /// Loads the recorder settings, copies the user-defined name and replaces the trigger setup
        /// list with the single setup read from the XML. The load result is returned after these
        /// steps have run in any case.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            var serResult = RecorderSettings.LoadFromXmlString(xmlSettingsNodeString);

            UserDefinedInstrumentName = RecorderSettings.UserDefinedName;

            triggerConfigLoaded = false;
            triggerSetups = new List<TriggerSetup> { RecorderSettings.TriggerSetup };
            // A setup whose Version is below 2 gets its trigger configuration info stream event
            // initialised here.
            if (triggerSetups.First().Version < 2)
            {
                triggerSetups.First().InitTriggerConfigurationInfoStreamEvent();
            }

            return serResult;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Prepares state when data processing starts. The explorer time window is taken only from
        /// runs started from the explorer; otherwise a start of 0 and a stop of -1 mean no window.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            videoSyncConnectionHasSetFileName = false;

            if (args != null && args.FromExplorer)
            {
                explorerTimeWindowStart = args.ExplorerStartTime;
                explorerTimeWindowStop = args.ExplorerStopTime;
                isExplorerTimeWindowUsed = args.IsExplorerTimeWindowUsed;
            }
            else
            {
                explorerTimeWindowStart = 0;
                explorerTimeWindowStop = -1;
                isExplorerTimeWindowUsed = false;
            }

            // dataAcquisitionRunning feeds SetIsRecordingProperty, so it is set before the
            // recording flag is recomputed.
            dataAcquisitionRunning = true;
            recorderViewModel.IsDataAcquisitionRunning = true;

            SetIsRecordingProperty(true);

            // Fresh per-stream buffers for HandleParallelStreams; StopRecorder clears them but
            // keeps the same dictionary.
            tmpDataPacketEventArgs = new Dictionary<Guid, List<DataPacketEventArgs>>();

            ResultTuple result = ResultTuple.CreateOkTuple();
            if (recorderEnabled)
            {
                IsAddToDataQueueAllowed = true;
                Trace.WriteLine("Recorder: DoStartDataProcessing");
                // Without a start trigger, recording begins at once through DoResumeDataProcessing
                // and HandleStart; otherwise the recorder waits for HandleStartTrigger.
                if (recorderViewModel.TriggerSetupViewModel.StartTriggerMode == EnTriggerMode.NONE)
                {
                    result = DoResumeDataProcessing(0);
                }
            }

            return result;
        }

        /// <summary>
        /// With fromRecordingFinished set, dataAcquisitionRunning stays true, so a recording that
        /// ended on its own does not mark the acquisition as stopped. HandleStop does nothing
        /// unless a recording is running.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            if (!fromRecordingFinished)
            {
                dataAcquisitionRunning = false;
                recorderViewModel.IsDataAcquisitionRunning = false;
            }

            // The flag is recomputed here and again inside StopRecorder. With fromTrigger true it
            // stays set as long as dataAcquisitionRunning is true.
            SetIsRecordingProperty(true);

            ResultTuple result = ResultTuple.CreateOkTuple();

            if (recorderEnabled)
            {
                Trace.WriteLine("Recorder: DoStopDataProcessing");
                result = HandleStop(true);
            }

            return result;
        }

        /// <summary>
        /// Suspend ends the current file in the same way as stop; a later resume opens a new file
        /// through HandleStart and StartRecorder.
        /// </summary>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            ResultTuple result = ResultTuple.CreateOkTuple();
            if (recorderEnabled)
            {
                Trace.WriteLine("Recorder: DoSuspendDataProcessing");
                result = HandleStop(true);
            }

            return result;
        }

        /// <summary>
        /// The timestamp argument is not used; HandleStart takes the start time from
        /// minimalProgressGlobal instead.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            ResultTuple result = ResultTuple.CreateOkTuple();
            if (recorderEnabled)
            {
                Trace.WriteLine("Recorder: DoResumeDataProcessing");
                result = HandleStart(true);
            }

            return result;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Only stores the target folder; CreateActualFileNameWithPath creates the folder on the
        /// next start if it is missing.
        /// </summary>
        public void SetDataPath(string pathToRecorderDataFiles)
        {
            RecorderSettings.PathToDataFiles = pathToRecorderDataFiles;
            recorderViewModel.PathToDataFilesChanged();
        }

        /// <summary>
        /// Opens a new recording and fails early when no input stream has channels. The file GUID
        /// is new unless the caller passes a non-empty one, as HandleStartTrigger does with the
        /// trigger event's GUID. Exceptions while creating files are returned as fail results
        /// instead of being thrown.
        /// </summary>
        public ResultTuple StartRecorder(bool fromTrigger, Guid? defineFileGuid = null)
        {
            // A null header makes WriteSettingsFile build a new one. recordingHeaderWritten
            // decides whether StopRecorder calls FinishRecording.
            settingsXmlHeader = null;
            recordingHeaderWritten = false;
            inputStreamAndChannelExisting = IsInputStreamAndChannelExisting();

            // Without subtraction the explorer offset is dropped, so the data file info also
            // records a window start of 0.
            if (!RecorderSettings.SubtractFirstTimeStamp)
            {
                explorerTimeWindowStart = 0;
            }

            if (!inputStreamAndChannelExisting)
            {
                return ResultTuple.CreateFailTuple("Error: Recorder has no input streams");
            }

            // With video sync on but no file name supplied through OverrideFileNameCreation, the
            // recorder uses its own naming and raises the connection error event with a null
            // argument.
            if (videoSyncEnabled && !videoSyncConnectionHasSetFileName)
            {
                RecorderSettings.SkipFileNameCreation = false;
                EvtVideoSyncConnectionError?.Invoke(null);
            }

            allInOneFileSelectedInViewModel = recorderViewModel.AllInOneFile;

            MeaLayout layout = GetOneMeaLayout();

            MultiLinearLayoutInfo multiLinearLayoutInfo = null;
            if (layout != null)
            {
                multiLinearLayoutInfo = layout.GetMultiLinearLayoutInfo();
            }

            // One file is used when the view model chooses it, when a plain layout has a single
            // array, or when a multi-linear layout has exactly one entry. With no layout at all
            // the array count falls back to 1, so that case also gives one file. Example: a
            // multi-linear layout with three entries and no user choice gives three files.
            this.allInOneFile = allInOneFileSelectedInViewModel || (multiLinearLayoutInfo == null && GetNumberOfMultiwellArrays() == 1) ||
                                (multiLinearLayoutInfo != null && multiLinearLayoutInfo.MultiLinear.Count == 1);

            try
            {
                // Creates the folder if needed and picks a name that does not clash with earlier
                // recordings in it.
                string fullFilePath = CreateActualFileNameWithPath();

                if (EvtFileName != null)
                {
                    EvtFileName.Invoke(fullFilePath);
                }

                if (writeHtmlFile)
                {
                    CreateHtmlFile(fullFilePath);
                }

                // Example: HandleStart passes no GUID, so each manual start gets a fresh one.
                Guid fileGuid = Guid.NewGuid();

                if (defineFileGuid != null && !defineFileGuid.Equals(Guid.Empty))
                {
                    fileGuid = defineFileGuid.Value;
                }

                // create data file info and create settings file (before settings from streams and channels are known)
                WriteSettingsFile(fullFilePath, false, fileGuid);

                // The writers must exist before any data arrives; their number follows
                // allInOneFile.
                CreateWriters(fullFilePath, fileGuid);

                // Only the file name, without the folder, goes into the settings and the view
                // model.
                this.RecorderSettings.ActualFileName = Path.GetFileName(fullFilePath);
                recorderViewModel.UpdateActualFileName();

                // firstData is shown in the trace of SetTimeOffsetFirstRecordedDataToBegin and
                // cleared once the headers exist.
                firstData = true;

                // From here on DoContinuousWork accepts data, but nothing is written until
                // firstTimeStamp is set. recorderStarted is only reached after the writers were
                // created.
                recorderStarted = true;
                IsAddToDataQueueAllowed = true;

                SetIsRecordingProperty(fromTrigger);

                OnEvtRecorderIsRecording(new RecorderIsRecordingEventArgs(recorderStarted, recorderEnabled, fileGuid));

                return ResultTuple.CreateOkTuple();
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access and IO errors get an "opening" message, every other exception a
                // "creating" message.
                return ResultTuple.CreateFailTuple("Error opening recording file: " + ex.Message);
            }
            catch (IOException ex)
            {
                return ResultTuple.CreateFailTuple("Error opening recording file: " + ex.Message);
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple("Error creating recording file: " + ex.Message);
            }
        }

        /// <summary>
        /// Shifts a device timestamp so the recording starts near zero. Example: firstTimeStamp
        /// 5,000,000, explorerTimeWindowStart 1,000,000 and a sample at 7,000,000 give 1,000,000
        /// with subtraction on and 2,000,000 with it off.
        /// </summary>
        private long NormalizeRecordedTimeStamp(long timeStamp)
        {
            if (RecorderSettings.SubtractFirstTimeStamp)
            {
                // explorerTimeWindowStart can be greater than 0 here if recorder is used in explorer mode! In that case we need to correct for the explorer offset as well!
                return timeStamp - firstTimeStamp - explorerTimeWindowStart;
            }
            else
            {
                return timeStamp - firstTimeStamp;
            }
        }

        /// <summary>
        /// Ends a running recording and resets the per-recording time fields in every case, even
        /// when no recording was running. isIoError skips waiting, flushing, finishing and the
        /// final settings file.
        /// </summary>
        public ResultTuple StopRecorder(bool isIoError, bool fromTrigger)
        {
            if (recorderStarted)
            {
                // Blocking new queue entries and turning off the delay let the pending queue
                // drain; both settings are restored at the end.
                IsAddToDataQueueAllowed = false;
                delayQueue = false;

                //workaround: wait for last data packet to be written to file
                if (!isIoError)
                {
                    const int delay = 200;
                    // Polls every 200 ms with no time limit, so the loop only ends once the queue
                    // is empty.
                    while (!IsDataQueueEmpty())
                    {
                        Thread.Sleep(delay);
                    }
                }

                // Cleared before writerLock is taken, so DoContinuousWork, which checks this flag
                // first, drops any further data.
                recorderStarted = false;

                if (!isIoError)
                {
                    lock (writerLock)
                    {
                        try
                        {
                            // Writes the packets HandleParallelStreams buffered that had not yet
                            // filled a block. Example: with 10 packets per block and 23 packets
                            // received, the last 3 are written here.
                            foreach (var streamInArrays in tmpDataPacketEventArgs)
                            {
                                if (streamInArrays.Value.Count > 0)
                                {
                                    var dpea = CreateDataPacketEvent(streamInArrays.Key);
                                    WriteAnalogDataPacket(dpea);
                                }
                            }

                            for (int i = 0; i < rdwriter.Length; i++)
                            {
                                if (rdwriter[i] != null)
                                {
                                    // A file whose first data never arrived has no recording
                                    // header, so it is only closed.
                                    if (recordingHeaderWritten)
                                    {
                                        // timeStampStop holds the latest raw timestamp written to
                                        // that file and is normalized like the data. The largest
                                        // of these over all files becomes
                                        // timeOffsetLastRecordedData for the settings file.
                                        rdwriter[i].FinishRecording(NormalizeRecordedTimeStamp(timeStampStop[i]));
                                        if (timeStampStop[i] > timeOffsetLastRecordedData)
                                        {
                                            timeOffsetLastRecordedData = timeStampStop[i];
                                        }
                                    }

                                    rdwriter[i].Close();
                                }
                            }
                        }
                        catch (IOException)
                        {
                        }

                        // IO errors while finishing are ignored above, so the stop time and the
                        // final settings file are still written.
                        dateTimeStop = DateTime.Now;
                        // Removing the extension from the settings file path gives back the base
                        // path, so WriteSettingsFile overwrites the same settings file.
                        string settingsFileNetExtensions = Path.ChangeExtension(
                            settingsFile,
                            null);

                        // hasFinished true keeps the header from the start and only refreshes its
                        // date; Guid.Empty is not used in that case.
                        WriteSettingsFile(settingsFileNetExtensions, true, Guid.Empty);
                    }
                }
            }

            // Back to -1, so DoContinuousWork ignores data until the next start sets new values.
            firstTimeStamp = -1;
            timeOffsetFirstRecordedData = -1;
            timeOffsetLastRecordedData = -1;
            explorerTimeWindowStart = -1;
            explorerTimeWindowStop = -1;
            triggerStart = -1;
            triggerStop = -1;
            if (tmpDataPacketEventArgs != null)
            {
                tmpDataPacketEventArgs.Clear();
            }

            videoSyncConnectionHasSetFileName = false;

            SetIsRecordingProperty(fromTrigger);

            OnEvtRecorderIsRecording(new RecorderIsRecordingEventArgs(recorderStarted, recorderEnabled));

            // Pending events in the start and stop interval handlers are dropped before queue adds
            // are allowed again.
            TriggerIntervalHandlerStart.ClearEvents();
            TriggerIntervalHandlerStop.ClearEvents();
            delayQueue = true;

            IsAddToDataQueueAllowed = true;

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Disabling also sets both trigger modes to NONE, so the next processing start records at
        /// once (see DoStartDataProcessing).
        /// </summary>
        public void EnableStartStopTrigger(bool enable)
        {
            if (recorderViewModel != null)
            {
                recorderViewModel.IsStartStopTriggerEnabled = enable;
                if (!enable)
                {
                    recorderViewModel.TriggerSetupViewModel.StartTriggerMode = EnTriggerMode.NONE;
                    recorderViewModel.TriggerSetupViewModel.StopTriggerMode = EnTriggerMode.NONE;
                }
            }
        }
        #endregion

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            recorderViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Reports the enable flag, not whether a recording is running.
        /// </summary>
        protected override bool IsRecorderEnabled()
        {
            return recorderEnabled;
        }

        #region Private Methods

        /// <summary>
        /// Builds the base path from the settings and adds "_N" for program instances after the
        /// first (InstanceIndex 1 gives "_2"). A four-digit counter is added when earlier
        /// recordings with that name exist. Example: with Rec_0003.msrs in the folder, the result
        /// ends in _0004.
        /// </summary>
        private string CreateActualFileNameWithPath()
        {
            bool folderExistant = Directory.Exists(RecorderSettings.PathToDataFiles);

            // Create the subdirectory if it does not exists
            if (!folderExistant)
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(RecorderSettings.PathToDataFiles);
            }

            // dateTimeStart goes into every file header. The MinValue stop marks the first
            // settings file as belonging to an unfinished recording.
            dateTimeStart = DateTime.Now;                       // set recording start time
            dateTimeStop = DateTime.MinValue;                   // invalid
            string fullFilePath = RecorderSettings.CreateActualFileNameWithPath();
            if (GlobalEnvironment.InstanceIndex > 0)
            {
                fullFilePath += "_";
                fullFilePath += (GlobalEnvironment.InstanceIndex + 1).ToString();
            }

            string settingsFileNameCompare = fullFilePath + "." + RecorderSettings.SettingsFileExtension;
            string fileNameCompare = Path.GetFileName(fullFilePath);


            int maxIndex = GetIndexForNewRecordingFile(settingsFileNameCompare, fileNameCompare);

            // -1 means no clash and no forced suffix, so the name stays without a counter.
            if (maxIndex != -1)
            {
                maxIndex++;
                fullFilePath = fullFilePath + "_" + maxIndex.ToString("0000");
            }

            return fullFilePath;
        }

        /// <summary>
        /// Returns -1 when neither a settings file with the bare name nor any numbered .msrs file
        /// exists. Returns 0 when only the bare settings file exists or
        /// AppendNumberSuffixOnFirstFile is set, and otherwise the highest number found; the caller
        /// adds one.
        /// </summary>
        private int GetIndexForNewRecordingFile(string settingsFileNameCompare, string fileNameCompare)
        {
            int maxIndex = -1;
            if (File.Exists(settingsFileNameCompare))
            {
                maxIndex = 0;
            }

            foreach (string fileFromFileSystem in Directory.GetFiles(RecorderSettings.PathToDataFiles))
            {
                string f = Path.GetFileName(fileFromFileSystem);
                // Matches the name followed by "_", exactly four digits and ".msrs" at the end;
                // the digits are then cut out and parsed. Example: "Rec_0012.msrs" yields 12.
                var regex = new System.Text.RegularExpressions.Regex(
                    System.Text.RegularExpressions.Regex.Escape(fileNameCompare) + "_\\d\\d\\d\\d\\.msrs$");
                var match = regex.Match(f);

                if (match.Success)
                {
                    int v = int.Parse((match.Value.Substring(fileNameCompare.Length, match.Value.Length - fileNameCompare.Length)).Trim(new[] { '_' }).Replace(".msrs", string.Empty));
                    if (v > maxIndex)
                    {
                        maxIndex = v;
                    }
                }
            }

            if (maxIndex == -1 && RecorderSettings.AppendNumberSuffixOnFirstFile)
            {
                maxIndex = 0;
            }

            return maxIndex;
        }

        /// <summary>
        /// Create a writer and recording for each MEA (switch).
        /// Use the same fileGuid for all writers which creates only one file for a multi-mea/multiwell recording if each MEA has the same fileGuid.
        /// </summary>
        private void CreateWriters(string fullFilePath, Guid fileGuid)
        {
            // Both maps are rebuilt for each recording because the header code fills them with
            // Dictionary.Add, which throws on a key already present.
            mapSegmentIDsToArray = new Dictionary<Tuple<Guid, int>, int>();
            mapTimestampIDsToArray = new Dictionary<Tuple<Guid, int>, int>();

            if (allInOneFile)
            {
                rdwriter = new IWriter[1];
                timeStampStop = new long[1];

                // create
                string name = fullFilePath + "." + StreamSettingsPersistent.SampledDataFileExtension;
                // An existing data file is not overwritten; a date-time string is appended after
                // the extension instead.
                if (File.Exists(name))
                {
                    name = name + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                }

                rdwriter[0] = CreateWriter(name, fileGuid);
            }
            else
            {
                // Per-array mode: W2100 multiwell layouts always count arrays; other layouts use
                // the multi-linear entry count when there is one.
                MeaLayout layout = GetOneMeaLayout();
                var multiLinearLayoutInfo = layout.GetMultiLinearLayoutInfo();
                int numberOfArrays;
                if (layout.IsW2100Multiwell)
                {
                    numberOfArrays = GetNumberOfMultiwellArrays();
                }
                else
                {
                    numberOfArrays = multiLinearLayoutInfo == null ? GetNumberOfMultiwellArrays() : multiLinearLayoutInfo.MultiLinear.Count;
                }

                rdwriter = new IWriter[numberOfArrays];
                timeStampStop = new long[numberOfArrays];

                for (int i = 0; i < rdwriter.Length; i++)
                {
                    // Slots whose name is not a valid headstage serial number keep a null writer;
                    // later loops skip null writers, and SetTimeOffsetFirstRecordedDataToBegin
                    // skips the same indices.
                    string serialNumber = multiLinearLayoutInfo == null ? layout.GetArrayNameFromArrayIndex(i) : multiLinearLayoutInfo.GetSerialNumbers()[i];

                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                    {
                        var name = fullFilePath + "_" + serialNumber + "." + StreamSettingsPersistent.SampledDataFileExtension;

                        if (File.Exists(name))
                        {
                            name = name + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                        }

                        rdwriter[i] = CreateWriter(name, fileGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a writer and writes its file header at once. The header holds the start time, the
        /// GUID shared by all files of the recording, the MEA name and layout ID (or "N/A"), and
        /// the entry assembly's product name and version.
        /// </summary>
        private IWriter CreateWriter(string filename, Guid fileGuid)
        {
            var newWriter = new Writer();
            newWriter.Magic = "MULTI_CHANNEL_SUITE";
            newWriter.Open(filename);
            var fileHeader = new FileHeader
                                 {
                                     Date = dateTimeStart,
                                     DateTicks = dateTimeStart.Ticks,
                                     Guid = fileGuid
                                 };
            if (GetOneMeaLayout() != null)
            {
                fileHeader.MeaName = GetOneMeaLayout().MeaName;
                fileHeader.MeaLayout = GetOneMeaLayout().MeaID;
            }
            else
            {
                fileHeader.MeaName = "N/A";
                fileHeader.MeaLayout = "N/A";
            }

            var assembly = Assembly.GetEntryAssembly();
            AssemblyProductAttribute attr = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            fileHeader.ProgramName = attr.Product;
            fileHeader.ProgramVersion = assembly.GetName().Version.ToString();

            // Write data file header
            newWriter.WriteFileHdr(fileHeader);
            return newWriter;
        }

        /// <summary>
        /// Writes the settings XML next to the data. Its RecorderSettings root holds the header,
        /// the persistent stream settings with the data file info, and the experiment
        /// configuration. It is called at start before any data exists and again at stop with the
        /// final times. serializedInstrumentsAndConnections must hold XML set through
        /// SetExperimentXmlString because it is parsed here.
        /// </summary>
        private void WriteSettingsFile(string sFilePath, bool hasFinished, Guid fileGuid)
        {
            // Remembered so StopRecorder can rewrite the same file.
            settingsFile = sFilePath + "." + RecorderSettings.SettingsFileExtension;

            SetSettingsXmlHeader(hasFinished, fileGuid);

            var xroot = new XElement("RecorderSettings");
            var xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), xroot);

            //add data file and file header settings
            var xheader = XElement.Parse(settingsXmlHeader.GetXmlString());
            xroot.AddFirst(xheader);

            //add stream and channel settings
            var xsettings = XElement.Parse(CreateStreamSettingsPersistent());
            xroot.Add(xsettings);

            // add instrument settings
            XElement xconfigs = XElement.Parse(serializedInstrumentsAndConnections);
            // Subclasses get the configuration element to add the original file name before it is
            // written.
            SetOriginalFileNameInExperimentElement(xconfigs);
            xroot.Add(xconfigs);

            // write file
            var settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(settingsFile, settings))
            {
                xdoc.WriteTo(writer);
                writer.Flush();
            }
        }

        /// <summary>
        /// Builds the header only at start; at stop the existing header is reused and only FileDate
        /// changes. Here the version comes from the executing assembly, whereas CreateWriter takes
        /// it from the entry assembly.
        /// </summary>
        private void SetSettingsXmlHeader(bool hasFinished, Guid fileGuid)
        {
            if (!hasFinished)
            {
                // write header
                var assembly = Assembly.GetEntryAssembly();
                var attr = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));

                settingsXmlHeader = new RecorderSettingsXmlHeader
                {
                    Guid = fileGuid,
                    CultureName = CultureInfo.CurrentCulture.Name,
                    Description = recorderViewModel.Description,
                    ProgramName = attr.Product,
                    ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                };
            }

            settingsXmlHeader.FileDate = DateTime.Now;      // this date and time is modified if the recording has finished
        }

        /// <summary>
        /// Writes an HTML summary from Settings_Template.html in the user config folder, adding one
        /// list item per instrument to the first ul in the body. Any failure is only traced as a
        /// warning, so the recording goes on without the HTML file.
        /// </summary>
        private void CreateHtmlFile(string setFileName)
        {
            string fileBaseName = Path.GetFileName(setFileName);
            string templateFilename = Path.Combine(RecorderSettings.UserConfigFilePath, "Settings_Template.html");

            try
            {
                XDocument templateHtml;
                // DTDs are ignored and no resolver is set, so the template's DOCTYPE is not
                // processed and no external resources are loaded.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(templateFilename, readerSettings)) // throws FileNotFoundException, DirectoryNotFoundException if not found
                {
                    templateHtml = XDocument.Load(reader);
                }

                XElement ulStreams = templateHtml.Root.Element("body").Element("ul");
                // instrumentSettingsHtml and instrumentXmlElements are read with the same index,
                // so both lists must be in the same order.
                for (int i = 0; i < instrumentSettingsHtml.Count; i++)
                {
                    bool exception = false;
                    // An instrument with empty HTML, or HTML that does not parse, gets a link to a
                    // separate XML file holding its settings. Example: base "Rec", instrument name
                    // "Filter" and index 2 give "RecFilter2." plus the XML extension.
                    if (instrumentSettingsHtml[i] == string.Empty)
                    {
                        exception = true;
                    }
                    else
                    {
                        try
                        {
                            HtmlHelper.AddListElementValue(ulStreams, instrumentSettingsHtml[i]);
                        }
                        catch (XmlException)
                        {
                            exception = true;
                        }
                    }
                    if (exception)
                    {
                        // The link text and file name use the first UserDefinedName descendant;
                        // First throws if there is none, and the outer catch turns that into a
                        // warning.
                        string type = instrumentXmlElements[i].Descendants().Where(e => e.Name.LocalName == "UserDefinedName").First().Value;
                        string subSettingsFile = fileBaseName + type + i + "." + RecorderSettings.XmlFileExtension;
                        HtmlHelper.AddListElementLink(ulStreams, subSettingsFile, type);
                        var doc = new XDocument(
                        new XDeclaration("1.0", "utf-8", "yes"),
                        instrumentXmlElements[i]);

                        var settings = new XmlWriterSettings();
                        settings.Indent = true;
                        using (XmlWriter writer = XmlWriter.Create(setFileName + type + i + "." + RecorderSettings.XmlFileExtension, settings))
                        {
                            doc.WriteTo(writer);
                            writer.Flush();
                        }
                    }
                }

                string HtmlFileName = setFileName + "." + RecorderSettings.HtmlFileExtension;
                HtmlHelper.WriteHtmlDocument(templateHtml, HtmlFileName);
            }
            catch (FileNotFoundException e)
            {
                Trace.TraceWarning("Could not write HTML file: File not found: " + e.Message);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Could not write HTML file: " + e.Message);
            }
        }

        /// <summary>
        /// Collects the recording-wide values stored with the stream settings: layout and multiwell
        /// shape, device and software identity, start and stop times, and the time offsets, which
        /// are -1 when unset. Example: a layout with 24 arrays gives MultiwellType 24, a single
        /// array gives 0.
        /// </summary>
        private DataFileInfo CreateDataFileInfo()
        {
            // setup data file info  (store all settings from instruments and channels)
            DataFileInfo dataFileInfo = new DataFileInfo();

            dataFileInfo.ReRecordingInfos = reRecordingInfos;
            dataFileInfo.AllInOneFile = allInOneFileSelectedInViewModel;
            if (GetNumberOfMultiwellArrays() > 1)
            {
                dataFileInfo.MultiwellType = GetNumberOfMultiwellArrays();
            }
            else
            {
                dataFileInfo.MultiwellType= 0;
            }
                
            // Non-zero only for a multi-linear layout with more than one entry when the user did
            // not choose one file.
            dataFileInfo.MultiLinearType =
                    (!allInOneFileSelectedInViewModel &&
                     GetOneMeaLayout() != null &&
                     GetOneMeaLayout().GetMultiLinearLayoutInfo() != null &&
                     GetOneMeaLayout().GetMultiLinearLayoutInfo().MultiLinear.Count > 1)
                        ? GetOneMeaLayout().GetMultiLinearLayoutInfo().MultiLinear.Count
                        : 0;
            dataFileInfo.W2100MultiWell = GetOneMeaLayout() != null && GetOneMeaLayout().IsW2100Multiwell;
            dataFileInfo.SwVersion = softwareVersion;
            dataFileInfo.DataSource = dataAcquisitionName;
            dataFileInfo.DeviceID = dataAcquisitionDeviceID;
            dataFileInfo.MeaLayoutQuality = GetHardwareModuleQuality(EnStreamType.stInfo, EnStreamSpecificType.siMeaEnhanced);
            dataFileInfo.MeaLayoutPeltavikQuality = GetHardwareModuleQuality(EnStreamType.stInfo, EnStreamSpecificType.siMeaEnhancedPELTAVIK);
            var oneMeaLayout = GetOneMeaLayout();
            dataFileInfo.MultiLinearLayoutInfo = oneMeaLayout?.GetMultiLinearLayoutInfo();
            dataFileInfo.DateTimeRecorderStart = dateTimeStart;
            dataFileInfo.DateTimeRecorderStop = dateTimeStop;
            dataFileInfo.FirstTimeStamp = firstTimeStamp;
            dataFileInfo.TimeOffsetFirstRecordedData = timeOffsetFirstRecordedData;
            dataFileInfo.TimeOffsetLastRecordedData = timeOffsetLastRecordedData;
            dataFileInfo.ExplorerTimeWindowStart = explorerTimeWindowStart;
            dataFileInfo.ExplorerTimeWindowStop = explorerTimeWindowStop;
            dataFileInfo.IsExplorerTimeWindowUsed = isExplorerTimeWindowUsed;
            dataFileInfo.TriggerStart = triggerStart;
            dataFileInfo.TriggerStop = triggerStop;

            return dataFileInfo;
        }

        /// <summary>
        /// Only streams with at least one channel in their channel map are stored.
        /// </summary>
        private string CreateStreamSettingsPersistent()
        {
            var streamSettingsPersistent = new StreamSettingsPersistent(CreateDataFileInfo());

            var dataIn = Ports.GetDataInPorts();
            foreach (var dataInPort in dataIn)
            {
                foreach (var streamSettings in dataInPort.InPortStreamSettings)
                {
                    var channelStateMap = streamSettings.ChannelStateMap;
                    if ((channelStateMap != null) && (channelStateMap.ChannelIDs.Count > 0))
                    {
                        streamSettingsPersistent.AllSettings.Add(streamSettings);
                    }
                }
            }

            return streamSettingsPersistent.ToXmlString();
        }

        /// <summary>
        /// Returns the MEA layout of the first input stream with the given type and specific type
        /// that has one, or null if none does.
        /// </summary>
        private MeaLayout GetHardwareModuleQuality(EnStreamType streamType, EnStreamSpecificType specificType)
        {
            var dataIn = Ports.GetDataInPorts();
            foreach (var dataInPort in dataIn)
            {
                foreach (var streamSettings in dataInPort.InPortStreamSettings)
                {
                    if ((streamSettings.StreamID.StreamType == streamType)
                        && (streamSettings.StreamID.SpecificType == specificType))
                    {
                        if (streamSettings.MeaLayout != null)
                        {
                            return streamSettings.MeaLayout;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the layout of the first input stream with that GUID, or null when no stream
        /// matches.
        /// </summary>
        private MeaLayout GetMeaLayoutFromId(Guid streamGuid)
        {
            var dataIn = Ports.GetDataInPorts();
            foreach (var dataInPort in dataIn)
            {
                foreach (var streamSettings in dataInPort.InPortStreamSettings)
                {
                    if (streamSettings.StreamID.Guid.Equals(streamGuid))
                    {
                        return streamSettings.MeaLayout;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the recording header for one file, fills its streams and entities through
        /// writeMultiStreams, then writes it. Duration starts at 0 and the label is empty; a null
        /// comment becomes an empty string.
        /// </summary>
        private void CreateRecording(int recID, string recType, int nFile, long timeStamp, string comment)
        {
            currentRecordingHdr[nFile] = new RecordingHeader
                                             {
                                                 RecordingID = recID,
                                                 RecordingType = recType,
                                                 TimeStamp = timeStamp,
                                                 Duration = 0,
                                                 Label = string.Empty
                                             };

            currentRecordingHdr[nFile].Comment = comment ?? string.Empty;

            writeMultiStreams(nFile);

            rdwriter[nFile].WriteRecordingHdr(currentRecordingHdr[nFile]);

            // Set after the first header is written; StopRecorder only calls FinishRecording when
            // it is true.
            recordingHeaderWritten = true;
        }

        /// <summary>
        /// Adds each input stream that has a channel map to the header of file nFile, chosen by
        /// stream type. Electrode, calculated and info streams go to WriteMultiAnalogInfo, and
        /// timestamps go to WriteMultiTimeStampInfo. Segment, stimulus-status and frame-status
        /// streams go to WriteMultiSegment, event data to WriteMultiEventInfo, and any other stream
        /// is left out.
        /// </summary>
        private void writeMultiStreams(int nFile)
        {
            var dataIn = Ports.GetDataInPort(EnStreamType.stAll);
            foreach (var port in dataIn.InPortStreamSettings)
            {
                // Streams without a channel map are not recorded.
                if (port.ChannelStateMap == null)
                {
                    continue;
                }

                if (port.StreamID.StreamType == EnStreamType.stCalculated && port.StreamID.SpecificType == EnStreamSpecificType.saSpikeRateAverages)
                {
                    WriteMultiAnalogInfo(port, nFile);
                    continue;
                }

                if (port.StreamID.StreamType == EnStreamType.stCalculated && port.StreamID.SpecificType == EnStreamSpecificType.saEventRateAverages)
                {
                    WriteMultiAnalogInfo(port, nFile);
                    continue;
                }

                if ((port.StreamID.StreamType == EnStreamType.Electrode) || (port.StreamID.StreamType == EnStreamType.stCalculated) || (port.StreamID.StreamType == EnStreamType.stInfo))
                {
                    WriteMultiAnalogInfo(port, nFile);
                    continue;
                }

                if ((port.StreamID.StreamType == EnStreamType.TimeStamp) && (port.StreamID.SpecificType == EnStreamSpecificType.TimeStamp))
                {
                    WriteMultiTimeStampInfo(port, nFile);
                    continue;
                }

                if ((port.StreamID.StreamType == EnStreamType.Segment) && (port.StreamID.SpecificType == EnStreamSpecificType.Segment))
                {
                    WriteMultiSegment(port, nFile, enSegmentSubType.Spike);
                    continue;
                }

                if ((port.StreamID.StreamType == EnStreamType.stElectrodeStimulusStatus) && (port.StreamID.SpecificType == EnStreamSpecificType.ssElectrodeStimulusStatus))
                {
                    WriteMultiSegment(port, nFile, enSegmentSubType.ssElectrodeStimulusStatus);
                    continue;
                }

                if ((port.StreamID.StreamType == EnStreamType.stFrameStatus) && (port.StreamID.SpecificType == EnStreamSpecificType.ssFrameStatus))
                {
                    WriteMultiSegment(port, nFile, enSegmentSubType.ssFrameStatus);
                    continue;
                }

                if ((port.StreamID.StreamType == EnStreamType.Event) && (port.StreamID.SpecificType == EnStreamSpecificType.seEventData))
                {
                    WriteMultiEventInfo(port, nFile);
                }
            }
        }

        /// <summary>
        /// Adds the analog stream and its selected channels to the recording header of the given file.
        /// </summary>
        private void WriteMultiAnalogInfo(StreamSettings port, int nFile)
        {
            // Only rate-average streams can be rejected here; every other stream type passes
            // HasValidSelection.
            bool hasValidSelection = HasValidSelection(port, nFile);

            if (!hasValidSelection)
            {
                return;
            }

            enAnalogSubType subType = GetAnalogSubTypeFromStreamType(port.StreamID.StreamType, port.StreamID.SpecificType);
            currentRecordingHdr[nFile].AddAnalogStream(port.StreamID.Guid, port.InfoStream.SourceStream, subType, port.InfoStream.Label);

            // In one file, the channels of every array go into header 0; in per-array mode only
            // the file's own array is added.
            if (allInOneFile)
            {
                var multiLinearLayoutInfo = port.MeaLayout.GetMultiLinearLayoutInfo();
                if (multiLinearLayoutInfo != null)
                {
                    for (int i = 0; i < multiLinearLayoutInfo.MultiLinear.Count; i++)
                    {
                        WriteMultiAnalogInfoFor(port, i, 0);
                    }
                }
                else
                {
                    for (int i = 0; i < port.MeaLayout.GetNumberOfArrays(); i++)
                    {
                        WriteMultiAnalogInfoFor(port, i, 0);
                    }
                }
            }
            else
            {
                WriteMultiAnalogInfoFor(port, nFile, nFile);
            }
        }

        /// <summary>
        /// For spike, event and burst rate averages the result is true only if some selected
        /// channel lies in the hardware IDs of the arrays concerned; every other stream type counts
        /// as valid. Example: in per-array file 1 with no channel of that array selected, the
        /// rate-average stream is left out.
        /// </summary>
        private bool HasValidSelection(StreamSettings port, int nFile)
        {
            bool hasValidSelection = false;

            switch (port.StreamID.SpecificType)
            {
                case EnStreamSpecificType.saBurstRateAverages:
                case EnStreamSpecificType.saEventRateAverages:
                case EnStreamSpecificType.saSpikeRateAverages:
                {
                    if (allInOneFile)
                    {
                        var multiLinearLayoutInfo = port.MeaLayout.GetMultiLinearLayoutInfo();
                        for (int i = 0; i < multiLinearLayoutInfo.MultiLinear.Count; i++)
                        {
                            var hwIDs = multiLinearLayoutInfo.GetHardwareIDsWithOffsetFromIndex(i);
                            var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                            hasValidSelection |= hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                        }
                    }
                    else
                    {
                        var hwIDs = port.MeaLayout.GetMultiLinearLayoutInfo().GetHardwareIDsWithOffsetFromIndex(nFile);
                        var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                        hasValidSelection = hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                    }

                    break;
                }

                default:
                    {
                        hasValidSelection = true;
                        break;
                    }
            }

            return hasValidSelection;
        }

        /// <summary>
        /// Adds every selected channel of one array to the header's analog stream. Calibrated
        /// analog and MEA info streams always use array 0's hardware IDs, and rate averages use the
        /// multi-linear IDs with offset. All other streams use the multi-linear IDs when present
        /// and the array's own IDs otherwise.
        /// </summary>
        private void WriteMultiAnalogInfoFor(StreamSettings port, int arrayIndex, int nFile)
        {
            EnStreamSpecificType specificType = port.StreamID.SpecificType;
            List<int> hwIDs;

            switch (specificType)
            {
                case EnStreamSpecificType.saRawCalAnalog:
                case EnStreamSpecificType.siMeaInfo:
                    {
                        hwIDs = port.MeaLayout.GetHardwareIDsForArray(0);
                        break;
                    }

                case EnStreamSpecificType.saSpikeRateAverages:
                    {
                        hwIDs = port.MeaLayout.GetMultiLinearLayoutInfo().GetHardwareIDsWithOffsetFromIndex(arrayIndex);
                        break;
                    }

                case EnStreamSpecificType.saEventRateAverages:
                {
                        hwIDs = port.MeaLayout.GetMultiLinearLayoutInfo().GetHardwareIDsWithOffsetFromIndex(arrayIndex);
                        break;
                    }

                default:
                    {
                        MultiLinearLayoutInfo multiLinearLayoutInfo = port.MeaLayout.GetMultiLinearLayoutInfo();

                        hwIDs = multiLinearLayoutInfo != null ? multiLinearLayoutInfo.GetHardwareIDsWithOffsetFromIndex(arrayIndex) : port.MeaLayout.GetHardwareIDsForArray(arrayIndex);
                        break;
                    }
            }

            foreach (var hID in hwIDs)
            {
                bool isInChannelMap = true;

                // For the two enhanced MEA stream types a hardware ID may be missing from the
                // channel map and is then skipped; for other streams every ID is looked up in the
                // map directly.
                if (port.StreamID.SpecificType == EnStreamSpecificType.siMeaEnhanced)
                {
                    isInChannelMap = port.ChannelStateMap.ChannelIDs.ContainsKey(hID);
                }

                if (port.StreamID.SpecificType == EnStreamSpecificType.siMeaEnhancedPELTAVIK)
                {
                    isInChannelMap = port.ChannelStateMap.ChannelIDs.ContainsKey(hID);
                }

                if (isInChannelMap && (port.ChannelStateMap.ChannelIDs[hID] == ChannelStateMap.EnChannelState.csSelected))
                {
                    // The info channel comes from the stream's analog entities by hardware ID, so
                    // InfoStream must be an InfoStreamAnalog here.
                    InfoChannel infoChannel = ((InfoStreamAnalog)(port.InfoStream)).Entities.GetItem(hID);
                    currentRecordingHdr[nFile].AddAnalogStreamChannel(port.StreamID.Guid, infoChannel);
                }
            }
        }

        /// <summary>
        /// Adds the segment stream and its entities to the recording header for all arrays (all in one file) or for the array of the given file.
        /// </summary>
        private void WriteMultiSegment(StreamSettings port, int nFile, enSegmentSubType subType)
        {
            // The stream itself is added once; its entity lists follow per array.
            currentRecordingHdr[nFile].AddSegmentStream(port.StreamID.Guid, port.InfoStream.SourceStream, subType, port.InfoStream.Label);

            if (allInOneFile)
            {
                MultiLinearLayoutInfo multiLayout = port.MeaLayout.GetMultiLinearLayoutInfo();

                if (multiLayout != null)
                {
                    for (int i = 0; i < multiLayout.MultiLinear.Count; i++)
                    {
                        WriteMultiSegmentsFor(port, i, 0);
                    }
                }
                else
                {
                    for (int i = 0; i < port.MeaLayout.GetNumberOfArrays(); i++)
                    {
                        WriteMultiSegmentsFor(port, i, 0);
                    }
                }
            }
            else
            {
                WriteMultiSegmentsFor(port, nFile, nFile);
            }
        }

        /// <summary>
        /// Adds the infos of all segments to the segment streams.
        /// </summary>
        private void WriteMultiSegmentsFor(StreamSettings port, int arrayIndex, int nFile)
        {
            // Each (stream GUID, segment ID) pair is mapped to its array; WriteSegmentData and
            // WriteAverageData use this map in per-array mode to pick the writer.
            foreach (InfoSegment item in ((InfoStreamSegment)port.InfoStream).Entities.GetItems(arrayIndex))
            {
                currentRecordingHdr[nFile].AddSegmentStreamEntity(port.StreamID.Guid, item);

                Tuple<Guid, int> tupel = new Tuple<Guid, int>(port.StreamID.Guid, item.ID);
                mapSegmentIDsToArray.Add(tupel, arrayIndex);
            }
        }

        /// <summary>
        /// Adds the timestamp stream and its entities to the recording header for all arrays (all in one file) or for the array of the given file.
        /// </summary>
        private void WriteMultiTimeStampInfo(StreamSettings port, int nFile)
        {
            Guid streamGuid = port.StreamID.Guid;
            Guid sourceStreamGuid = port.InfoStream.SourceStream;
            // Timestamp streams are always recorded with the spike subtype.
            enTimeStampSubType timestampSubType = enTimeStampSubType.tsSpikes;
            string label = port.InfoStream.Label;

            currentRecordingHdr[nFile].AddTimeStampStream(streamGuid, sourceStreamGuid, timestampSubType, label);

            if (allInOneFile)
            {
                MultiLinearLayoutInfo multiLayout = port.MeaLayout.GetMultiLinearLayoutInfo();

                if (multiLayout != null)
                {

                    for (int i = 0; i < multiLayout.MultiLinear.Count; i++)
                    {
                        WriteMultiTimeStampsFor(port, i, 0);
                    }
                }
                else
                {
                    for (int i = 0; i < port.MeaLayout.GetNumberOfArrays(); i++)
                    {
                        WriteMultiTimeStampsFor(port, i, 0);
                    }
                }
            }
            else
            {
                WriteMultiTimeStampsFor(port, nFile, nFile);
            }
        }

        /// <summary>
        /// Adds the infos of all timestamps to the timestamp streams.
        /// </summary>
        private void WriteMultiTimeStampsFor(StreamSettings port, int arrayIndex, int nFile)
        {
            // Fills mapTimestampIDsToArray, which WriteSpikeTimestampDataVcr reads in per-array
            // mode to pick the file.
            foreach (var item in ((InfoStreamTimeStamp)port.InfoStream).Entities.GetItems(arrayIndex))
            {
                currentRecordingHdr[nFile].AddTimeStampStreamEntity(port.StreamID.Guid, item);

                Tuple<Guid, int> tupel = new Tuple<Guid, int>(port.StreamID.Guid, item.ID);
                mapTimestampIDsToArray.Add(tupel, arrayIndex);
            }
        }

        /// <summary>
        /// Adds an event stream and its entities unless HasValidSelectionEvent rejects it; the
        /// subtype comes from the event info stream.
        /// </summary>
        private void WriteMultiEventInfo(StreamSettings port, int nFile)
        {
            bool hasValidSelection = HasValidSelectionEvent(port, nFile);

            if (!hasValidSelection)
            {
                return;
            }

            var infoStreamEvent = (InfoStreamEvent)port.InfoStream;

            Guid streamGuid = port.StreamID.Guid;
            Guid sourceStreamGuid = port.InfoStream.SourceStream;
            enEventSubType subType = infoStreamEvent.DataSubType;
            string label = port.InfoStream.Label;

            currentRecordingHdr[nFile].AddEventStream(streamGuid, sourceStreamGuid, subType, label);

            if (allInOneFile)
            {
                var multiLayout = port.MeaLayout.GetMultiLinearLayoutInfo();

                if (multiLayout != null)
                {
                    for (int i = 0; i < multiLayout.MultiLinear.Count; i++)
                    {
                        WriteMultiEventsFor(port, i, 0);
                    }
                }
                else
                {
                    for (int i = 0; i < port.MeaLayout.GetNumberOfArrays(); i++)
                    {
                        WriteMultiEventsFor(port, i, 0);
                    }
                }
            }
            else
            {
                WriteMultiEventsFor(port, nFile, nFile);
            }
        }

        /// <summary>
        /// afActionPotential, afScalars, afSpikes and afWaveformData streams always count. Spike
        /// raster streams count when a selected channel lies in the multi-linear entries or
        /// multiwell arrays concerned, using array 0 in per-array files when there is only one
        /// array. Cell quality streams check all available electrodes, and any other subtype, or a
        /// spike raster layout with neither kind of info, is left out.
        /// </summary>
        private bool HasValidSelectionEvent(StreamSettings port, int nFile)
        {
            bool hasValidSelection = false;

            switch (((InfoStreamEvent)port.InfoStream).DataSubType)
            {
                case enEventSubType.afActionPotential:
                case enEventSubType.afScalars:
                case enEventSubType.afSpikes:
                case enEventSubType.afWaveformData:
                {
                    hasValidSelection = true;
                    break;
                }
                case enEventSubType.esSpikeRaster:
                {
                    MultiLinearLayoutInfo multiLinearLayoutInfo = port.MeaLayout.GetMultiLinearLayoutInfo();
                    if (multiLinearLayoutInfo != null)
                    {
                        if (allInOneFile)
                        {
                            for (int i = 0; i < multiLinearLayoutInfo.MultiLinear.Count; i++)
                            {
                                var hwIDs = multiLinearLayoutInfo.GetHardwareIDsWithOffsetFromIndex(i);
                                var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                                hasValidSelection |= hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                            }
                        }
                        else
                        {
                            var hwIDs = multiLinearLayoutInfo.GetHardwareIDsWithOffsetFromIndex(nFile);
                            var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                            hasValidSelection |= hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                        }
                    }
                    else if (port.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
                    {
                        if (allInOneFile)
                        {
                            for (int i = 0; i < port.MeaLayout.MultiWellInfo.NumberOfArrays; i++)
                            {
                                var hwIDs = port.MeaLayout.GetHardwareIDsForArray(i);
                                var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                                hasValidSelection |= hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                            }
                        }
                        else
                        {
                            int index = port.MeaLayout.MultiWellInfo.NumberOfArrays == 1 ? 0 : nFile;
                            var hwIDs = port.MeaLayout.GetHardwareIDsForArray(index);
                            var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                            hasValidSelection |= hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                        }
                    }
                    break;
                }
                case enEventSubType.siCellIndividualQualityInfo:
                    {
                        var hwIDs = port.MeaLayout.GetAvailableElectrodeHardwareIDs();
                        var selectedHwIDs = port.ChannelStateMap.GetSelectedChannelIDs();
                        hasValidSelection |= hwIDs.Any(x => selectedHwIDs.Any(e => e == x));
                        break;
                    }
            }

            return hasValidSelection;
        }

        /// <summary>
        /// Selects which event entities a file header receives. Scalars and spikes are split by
        /// array only when the entities hold more than one group. Spike raster streams are split by
        /// multi-linear entry or multiwell array (array 0 if there is only one). The other listed
        /// subtypes add all entities, and unlisted subtypes add none.
        /// </summary>
        private void WriteMultiEventsFor(StreamSettings port, int arrayIndex, int nFile)
        {
            var infoStreamEvent = (InfoStreamEvent)port.InfoStream;
            var src = new List<InfoEvent>();

            switch (infoStreamEvent.DataSubType)
            {
                case enEventSubType.afScalars:
                case enEventSubType.afSpikes:
                {
                    if (infoStreamEvent.Entities.GetGroupIDs().Count > 1)
                    {
                        src = infoStreamEvent.Entities.GetItems(arrayIndex);
                    }
                    else
                    {
                        src = infoStreamEvent.Entities.GetItems().Values.ToList();
                    }

                    break;
                }
                case enEventSubType.afActionPotential:
                    {
                        src = infoStreamEvent.Entities.GetItems().Values.ToList();
                        break;
                    }
                case enEventSubType.afWaveformData:
                    {
                        src = infoStreamEvent.Entities.GetItems().Values.ToList();
                        break;
                    }
                case enEventSubType.siCellIndividualQualityInfo:
                    {
                        src = infoStreamEvent.Entities.GetItems().Values.ToList();
                        break;
                    }
                case enEventSubType.esSpikeRaster:
                    {
                        MultiLinearLayoutInfo layoutInfo = port.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo;

                        if (layoutInfo != null)
                        {
                            src = infoStreamEvent.Entities.GetItems(arrayIndex);
                        }
                        else if (port.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
                        {
                            int index = port.MeaLayout.MultiWellInfo.NumberOfArrays == 1 ? 0 : arrayIndex;

                            src = infoStreamEvent.Entities.GetItems(index);
                        }
                        else
                        {
                            src = infoStreamEvent.Entities.GetItems().Values.ToList();
                        }
                        break;
                    }
                }

            foreach (InfoEvent item in src)
            {
                currentRecordingHdr[nFile].AddEventStreamEntity(port.StreamID.Guid, item);
            }
        }

        /// <summary>
        /// Maps a stream's specific type to the analog subtype stored in the file. Filtered analog
        /// follows the stream type: electrode gives raw data and calculated gives calibrated data.
        /// Anything unlisted defaults to raw data.
        /// </summary>
        private enAnalogSubType GetAnalogSubTypeFromStreamType(EnStreamType type, EnStreamSpecificType specificType)
        {
            enAnalogSubType result = enAnalogSubType.sgRawDataAnalog;

            switch (specificType)
            {
                case EnStreamSpecificType.ElectrodeRaw:
                case EnStreamSpecificType.saDownsampledAnalog:
                    result = enAnalogSubType.sgRawDataAnalog;
                    break;
                case EnStreamSpecificType.saRawCalAnalog:
                case EnStreamSpecificType.saEventRateAverages:
                case EnStreamSpecificType.saSpikeRateAverages:
                case EnStreamSpecificType.saBurstRateAverages:
                    result = enAnalogSubType.sgRawCalAnalog;
                    break;
                case EnStreamSpecificType.siMeaInfo:
                    result = enAnalogSubType.sgMeaEnhanced;
                    break;
                case EnStreamSpecificType.siMeaEnhanced:
                case EnStreamSpecificType.siMeaEnhancedPELTAVIK:
                    result = enAnalogSubType.sgMeaEnhanced;
                    break;
                case EnStreamSpecificType.eFilteredAnalog:
                {
                    if (type == EnStreamType.Electrode)
                    {
                        result = enAnalogSubType.sgRawDataAnalog;
                    }
                    else if (type == EnStreamType.stCalculated)
                    {
                        result = enAnalogSubType.sgRawCalAnalog;
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Trims and buffers continuous packets. A packet ending at or before firstTimeStamp is
        /// dropped, and one that spans it is cut to start there. The listed analog and info streams
        /// are collected per stream until numberOfSegmentsToAccumulate packets are present, then
        /// merged and written. Multiwell and multi-linear config streams are dropped, and any other
        /// packet is written as it is.
        /// </summary>
        private void HandleParallelStreams(DataEventArgs dataArgs)
        {
            var dataPacket = (DataPacketEventArgs)dataArgs;

            if (dataPacket.DataPacket.To <= firstTimeStamp)
            {
                return;
            }

            if (dataPacket.DataPacket.From <= firstTimeStamp)
            {
                // The trim passes the value from GetSamplingRateFromStream to GetCopyFromTo along
                // with the new start.
                int samplingRate = GetSamplingRateFromStream(dataPacket.StreamID.Guid);
                RawDataPacket<int> packet = dataPacket.DataPacket.GetCopyFromTo(firstTimeStamp, dataPacket.DataPacket.To, samplingRate);
                dataPacket = new DataPacketEventArgs(dataPacket.StreamID, packet);
            }

            var stream = dataPacket.StreamID;

            if ((stream.StreamType == EnStreamType.Electrode && stream.SpecificType == EnStreamSpecificType.ElectrodeRaw) ||
                (stream.StreamType == EnStreamType.stCalculated && stream.SpecificType == EnStreamSpecificType.saRawCalAnalog) ||
                (stream.StreamType == EnStreamType.Electrode && stream.SpecificType == EnStreamSpecificType.eFilteredAnalog) ||
                (stream.StreamType == EnStreamType.Electrode && stream.SpecificType == EnStreamSpecificType.saDownsampledAnalog) ||
                (stream.StreamType == EnStreamType.stCalculated && stream.SpecificType == EnStreamSpecificType.saSpikeRateAverages) ||
                (stream.StreamType == EnStreamType.stCalculated && stream.SpecificType == EnStreamSpecificType.saEventRateAverages) ||
                (stream.StreamType == EnStreamType.stCalculated && stream.SpecificType == EnStreamSpecificType.saBurstRateAverages) ||
                (stream.StreamType == EnStreamType.stInfo && stream.SpecificType == EnStreamSpecificType.siMeaInfo) ||
                (stream.StreamType == EnStreamType.stInfo && stream.SpecificType == EnStreamSpecificType.siMeaEnhanced) ||
                (stream.StreamType == EnStreamType.stInfo && stream.SpecificType == EnStreamSpecificType.siMeaEnhancedPELTAVIK))
            {
                if (!tmpDataPacketEventArgs.ContainsKey(stream.Guid))
                {
                    tmpDataPacketEventArgs[stream.Guid] = new List<DataPacketEventArgs>();
                }

                tmpDataPacketEventArgs[stream.Guid].Add(dataPacket);

                // The list is cleared after each write, so the equality check fires on every full
                // block. Example: with a limit of 10 it writes on the 10th, 20th and 30th packet.
                if (tmpDataPacketEventArgs[stream.Guid].Count == numberOfSegmentsToAccumulate)
                {
                    // write data to file and reset list
                    var dataEventArgs = CreateDataPacketEvent(stream.Guid);
                    WriteAnalogDataPacket(dataEventArgs);
                    tmpDataPacketEventArgs[stream.Guid].Clear();
                }

                return;
            }

            if (stream.StreamType == EnStreamType.stInfo &&
                (stream.SpecificType == EnStreamSpecificType.siCfgMultiWellInfo ||
                 stream.SpecificType == EnStreamSpecificType.siConfigMultiWell ||
                 stream.SpecificType == EnStreamSpecificType.siConfigMultiLinearInfo))
            {
                return;
            }

            WriteAnalogDataPacket(dataPacket);
        }

        #region Analogue

        /// <summary>
        /// Returns 1,000,000 divided by the stream's sample rate, cut to an integer. Example: a
        /// rate of 20,000 gives 50, a rate of 3,000 gives 333.
        /// </summary>
        private int GetSamplingRateFromStream(Guid id)
        {
            decimal sr = -1;
            var dataIn = Ports.GetDataInPorts();
            foreach (var dataInPort in dataIn)
            {
                foreach (var streamSettings in dataInPort.InPortStreamSettings)
                {
                    if (streamSettings.StreamID.Guid == id)
                    {
                        sr = ((SampledDataStreamSettings)streamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                        break;
                    }
                }
            }

            int samplingRate = (int)((1000000) / sr);

            return samplingRate;
        }

        /// <summary>
        /// Writes one analog packet channel by channel and advances the stop timestamp of each file
        /// it touches. The first packet of a recording creates the recording headers, which the
        /// lookups below need.
        /// </summary>
        private void WriteAnalogDataPacket(DataPacketEventArgs e)
        {
            if (timeOffsetFirstRecordedData == -1)
            {
                timeOffsetFirstRecordedData = e.GetTimestamp();
                SetTimeOffsetFirstRecordedDataToBegin();
            }

            if (allInOneFile)
            {
                foreach (var hid in e.DataPacket.Data.Keys)
                {
                    var dic = e.DataPacket.Data[hid];
                    var stream = currentRecordingHdr[0].GetStreamType(e.StreamID.Guid);
                    int rawDataBytes = -1;
                    bool validStream = true;

                    // Streams of these types are written only if header 0 holds the stream and
                    // this channel, because their headers may leave channels out; other analog
                    // streams read RawDataBytes straight from the header.
                    if (stream == Branelor.DataStream.enStreamType.Analog)
                    {
                        if (e.StreamID.SpecificType == EnStreamSpecificType.siMeaEnhanced ||
                            e.StreamID.SpecificType == EnStreamSpecificType.siMeaEnhancedPELTAVIK ||
                            e.StreamID.SpecificType == EnStreamSpecificType.saBurstRateAverages ||
                            e.StreamID.SpecificType == EnStreamSpecificType.saSpikeRateAverages ||
                            e.StreamID.SpecificType == EnStreamSpecificType.saEventRateAverages ||
                            e.StreamID.SpecificType == EnStreamSpecificType.siConfigMultiWell)
                        {
                            validStream = currentRecordingHdr[0].AnalogStreams.ContainsKey(e.StreamID.Guid);
                            if (validStream)
                            {
                                validStream = currentRecordingHdr[0].AnalogStreams[e.StreamID.Guid].Entities.Contains(hid);
                            }
                        }

                        if (validStream)
                        {
                            // For IsMea21_256Device devices, a channel missing from the header is
                            // skipped instead of being looked up.
                            if (dataAcquisitionDeviceID.IsMea21_256Device())
                            {
                                if (!currentRecordingHdr[0].AnalogStreams[e.StreamID.Guid].Entities.Contains(hid))
                                {
                                    validStream = false;
                                }
                                else
                                {
                                    rawDataBytes = currentRecordingHdr[0].AnalogStreams[e.StreamID.Guid].Entities.GetItem(hid).RawDataBytes;
                                }
                            }
                            else
                            {
                                rawDataBytes = currentRecordingHdr[0].AnalogStreams[e.StreamID.Guid].Entities.GetItem(hid).RawDataBytes;
                            }
                        }
                    }
                    else if (stream == Branelor.DataStream.enStreamType.Undefined)
                    {
                        // An undefined stream type abandons the rest of this packet, not just this
                        // channel.
                        Trace.WriteLine("Could not WriteAnalogDataPacket: streamType is undefined");
                        return;
                    }

                    if (!validStream)
                    {
                        continue;
                    }

                    // Non-analog stream types are written with rawDataBytes -1.
                    rdwriter[0].WriteAnalog<int>(e.StreamID.Guid, hid, NormalizeRecordedTimeStamp(dic.TimeStamp), dic.Data, rawDataBytes);

                    if (e.DataPacket.To <= timeStampStop[0])
                    {
                        continue;
                    }

                    timeStampStop[0] = e.DataPacket.To;
                }
            }
            else
            {
                foreach (var hid in e.DataPacket.Data.Keys)
                {
                    // Calibrated analog and MEA info data go to every open file; other streams go
                    // only to the file of the array that owns the hardware ID.
                    if (e.StreamID.SpecificType == EnStreamSpecificType.saRawCalAnalog ||
                        e.StreamID.SpecificType == EnStreamSpecificType.siMeaInfo)
                    {
                        for (int i = 0; i < rdwriter.Length; i++)
                        {
                            if (rdwriter[i] != null)
                            {
                                var dic = e.DataPacket.Data[hid];
                                var stream = currentRecordingHdr[i].GetStreamType(e.StreamID.Guid);
                                int rawDataBytes = -1;

                                if (stream == Branelor.DataStream.enStreamType.Analog)
                                {
                                    rawDataBytes = currentRecordingHdr[i].AnalogStreams[e.StreamID.Guid].Entities.GetItem(hid).RawDataBytes;
                                }

                                rdwriter[i].WriteAnalog<int>(e.StreamID.Guid, hid, NormalizeRecordedTimeStamp(dic.TimeStamp), dic.Data, rawDataBytes);

                                if (e.DataPacket.To > timeStampStop[i])
                                {
                                    timeStampStop[i] = e.DataPacket.To;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The array index comes from the serial number of the multi-linear entry
                        // holding the ID, or from the layout; -1 means no array, and the channel
                        // is skipped.
                        var layout = GetMeaLayoutFromId(e.StreamID.Guid);
                        var multiLayout = layout.GetMultiLinearLayoutInfo();
                        int s;
                        if (multiLayout != null)
                        {
                            string serialNumber = multiLayout.GetSerialNumberForHwID(hid);
                            s = multiLayout.GetIndexFromSerialNumber(serialNumber);
                        }
                        else
                        {
                            s = layout.GetArrayFromHardwareID(hid);
                        }

                        if (s != -1)
                        {
                            var dic = e.DataPacket.Data[hid];
                            var stream = currentRecordingHdr[s].GetStreamType(e.StreamID.Guid);
                            int rawDataBytes = -1;

                            if (stream == Branelor.DataStream.enStreamType.Analog)
                            {
                                rawDataBytes = currentRecordingHdr[s].AnalogStreams[e.StreamID.Guid].Entities.GetItem(hid).RawDataBytes;
                            }

                            rdwriter[s].WriteAnalog<int>(e.StreamID.Guid, hid, NormalizeRecordedTimeStamp(dic.TimeStamp), dic.Data, rawDataBytes);

                            if (e.DataPacket.To > timeStampStop[s])
                            {
                                timeStampStop[s] = e.DataPacket.To;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the buffered packets of one stream into one packet. For each channel key of the
        /// first packet, the sample arrays are joined in arrival order; From comes from the first
        /// packet and To from the last. Example: three packets of 100 samples give one 300-sample
        /// chunk per channel. Every buffered packet must contain each key of the first one.
        /// </summary>
        private DataPacketEventArgs CreateDataPacketEvent(Guid id)
        {
            var dict = new Dictionary<int, Branelor.DataStream.DataChunk<int>>();

            foreach (var dataInPortKey in tmpDataPacketEventArgs[id][0].DataPacket.Data.Keys)
            {
                int lenAll = 0;

                foreach (var data in tmpDataPacketEventArgs[id])
                {
                    lenAll = lenAll + data.DataPacket.Data[dataInPortKey].Data.Length;
                }

                var res = new int[lenAll];

                int counter = 0;
                foreach (var data in tmpDataPacketEventArgs[id])
                {
                    foreach (var d in data.DataPacket.Data[dataInPortKey].Data)
                    {
                        res[counter] = d;
                        counter++;
                    }
                }

                var chunk = new Branelor.DataStream.DataChunk<int>(dataInPortKey, tmpDataPacketEventArgs[id][0].DataPacket.From, false, res);

                dict.Add(dataInPortKey, chunk);
            }

            var r = new DataPacketEventArgs(tmpDataPacketEventArgs[id][0].StreamID, new Branelor.DataStream.RawDataPacket<int>(tmpDataPacketEventArgs[id].First().DataPacket.From, tmpDataPacketEventArgs[id].Last().DataPacket.To, dict));

            return r;
        }

        #endregion

        /// <summary>
        /// Writes one event. Events before firstTimeStamp are dropped, and the first kept event may
        /// create the recording headers. An event without info values is written with an empty info
        /// array.
        /// </summary>
        private void WriteEventDataVcr(DataEventArgs e)
        {
            var data = (EventTimestampsEventArgs)e;
            if (data.GetTimestamp() < firstTimeStamp)
            {
                return;
            }

            if (timeOffsetFirstRecordedData == -1)
            {
                timeOffsetFirstRecordedData = data.GetTimestamp();
                SetTimeOffsetFirstRecordedDataToBegin();
            }

            var arrayOfInfo = new int[0];
            if ((data.Event != null) && (data.Event.Info != null)
                && (data.Event.Info.Length > 0))
            {
                arrayOfInfo = data.Event.Info;
            }

            if (allInOneFile)
            {
                // As in per-array files, an event goes to the file only where its header holds its
                // event entity.
                if ((currentRecordingHdr[0] == null) ||
                    !currentRecordingHdr[0].EventStreams.TryGetValue(data.StreamID.Guid, out InfoStreamEvent item) ||
                    !item.Entities.Contains(data.Event.EventID))
                {
                    return;
                }

                rdwriter[0].WriteEvent<int>(data.StreamID.Guid, data.Event.EventID, NormalizeRecordedTimeStamp(data.Event.TimeStamp), data.Event.Duration, arrayOfInfo, 4);

                if (data.Event.TimeStamp > timeStampStop[0])
                {
                    timeStampStop[0] = data.Event.TimeStamp;
                }
            }
            else
            {
                // In per-array mode the event goes to every file whose header lists the event
                // entity, so one event can be written to more than one file.
                for (int i = 0; i < rdwriter.Length; i++)
                {
                    if ((currentRecordingHdr[i] != null) &&
                        (currentRecordingHdr[i].EventStreams.TryGetValue(data.StreamID.Guid, out InfoStreamEvent item)) &&
                        (item.Entities.Contains(data.Event.EventID)))
                    {
                        rdwriter[i].WriteEvent<int>(data.StreamID.Guid, data.Event.EventID, NormalizeRecordedTimeStamp(data.Event.TimeStamp), data.Event.Duration, arrayOfInfo, 4);

                        if (data.Event.TimeStamp <= timeStampStop[i])
                        {
                            continue;
                        }

                        timeStampStop[i] = data.Event.TimeStamp;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one block of spike timestamps. Only timestamps at or after firstTimeStamp are
        /// kept, each normalized together with its tag. Offline instruments skip empty blocks.
        /// </summary>
        private void WriteSpikeTimestampDataVcr(DataEventArgs e)
        {
            var data = (SpikeTimestampsEventArgs)e;
            if (isOfflineInstrument && data.Timestamp.TimeStamps.Length == 0)
            {
                return;
            }

            // A block whose last timestamp lies before firstTimeStamp is dropped entirely.
            if (data.Timestamp.TimeStamps.Last().Timestamp < firstTimeStamp)
            {
                return;
            }
            var res = data.Timestamp.TimeStamps.Where(IsInRecordingRange).ToList();
            if (timeOffsetFirstRecordedData == -1)
            {
                timeOffsetFirstRecordedData = res.First().Timestamp;
                SetTimeOffsetFirstRecordedDataToBegin();
            }

            var tim = new TimeStamp[res.Count];
            for (int i = 0; i < res.Count; i++)
            {
                tim[i] = new TimeStamp(NormalizeRecordedTimeStamp(res[i].Timestamp), res[i].Tag);
            }

            if (allInOneFile)
            {
                // The block's From is clamped to 0 because a block that began before
                // firstTimeStamp normalizes to a negative value. Example: From 4,900,000 with
                // firstTimeStamp 5,000,000 and subtraction off gives 0.
                rdwriter[0].WriteTimeStamp(data.StreamID.Guid, data.Timestamp.TimeStampID, Math.Max(0, NormalizeRecordedTimeStamp(data.Timestamp.From)), NormalizeRecordedTimeStamp(data.Timestamp.To), tim);

                if (data.Timestamp.TimeStamps.Length != 0)
                {
                    if (data.Timestamp.TimeStamps.Last().Timestamp > timeStampStop[0])
                    {
                        timeStampStop[0] = data.Timestamp.TimeStamps.Last().Timestamp;
                    }
                }
            }
            else
            {
                Tuple<Guid, int> tupel = new Tuple<Guid, int>(data.StreamID.Guid, data.Timestamp.TimeStampID);
                // WriteMultiTimeStampsFor fills this map when the headers are built; a timestamp
                // ID missing from it makes the indexer throw.
                int arrayIndex = mapTimestampIDsToArray[tupel];
                rdwriter[arrayIndex].WriteTimeStamp(data.StreamID.Guid, data.Timestamp.TimeStampID, Math.Max(0, NormalizeRecordedTimeStamp(data.Timestamp.From)), NormalizeRecordedTimeStamp(data.Timestamp.To), tim);

                if (data.Timestamp.TimeStamps.Length != 0 && data.Timestamp.TimeStamps.Last().Timestamp > timeStampStop[arrayIndex])
                {
                    timeStampStop[arrayIndex] = data.Timestamp.TimeStamps.Last().Timestamp;
                }
            }
        }

        /// <summary>
        /// Turns each sweep into a segment event and writes it through WriteSegmentData, so sweeps
        /// get the same filtering and file choice as segments.
        /// </summary>
        private void WriteSweepData(DataEventArgs e)
        {
            var dsite = e as DataSweepsEventArgs;
            foreach (var kvp in dsite.Sweeps)
            {
                foreach (var sweep in kvp.Value)
                {
                    DataSegmentEventArgs dsea = new DataSegmentEventArgs(dsite.StreamID, sweep);
                    WriteSegmentData(dsea);
                }
            }
        }

        /// <summary>
        /// Writes one segment. Its pre-interval, taken from the segment port's entity info, decides
        /// whether the segment begins before firstTimeStamp; such segments are dropped. The bytes
        /// per sample come from the first source channel of the segment entity in the header.
        /// </summary>
        private void WriteSegmentData(DataEventArgs e)
        {
            var dsea = (DataSegmentEventArgs)e;

            long preInterval = ((InfoStreamSegment)Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings.Find(data => data.StreamID.Guid == e.StreamID.Guid).InfoStream).Entities.GetItem(dsea.Segment.SegmentID).PreInterval;
            // Example: a segment at 5,000,500 with pre-interval 1,000 begins at 4,999,500, which
            // is before a firstTimeStamp of 5,000,000, so it is dropped.
            if (dsea.GetTimestamp() - preInterval < firstTimeStamp)
            {
                return;
            }

            if (timeOffsetFirstRecordedData == -1)
            {
                // The header's start time is the beginning of the pre-interval, not the segment's
                // own timestamp.
                timeOffsetFirstRecordedData = (dsea.GetTimestamp() - preInterval);
                SetTimeOffsetFirstRecordedDataToBegin();
            }

            if (allInOneFile)
            {
                var s = currentRecordingHdr[0].GetStreamType(e.StreamID.Guid);
                var list = new List<int>(currentRecordingHdr[0].SegmentStreams[e.StreamID.Guid].Entities.GetItem(dsea.Segment.SegmentID).SourceChannels.Keys);
                int BitResSegment = currentRecordingHdr[0].SegmentStreams[e.StreamID.Guid].Entities.GetItem(dsea.Segment.SegmentID).SourceChannels[list[0]].RawDataBytes;

                rdwriter[0].WriteSegment<int>(dsea.StreamID.Guid, dsea.Segment.SegmentID, NormalizeRecordedTimeStamp(dsea.Segment.TimeStamp), dsea.Segment.Segments, BitResSegment, dsea.Segment.Tag);
                if (dsea.Segment.TimeStamp > timeStampStop[0])
                {
                    timeStampStop[0] = dsea.Segment.TimeStamp;
                }
            }
            else
            {
                Tuple<Guid, int> tupel = new Tuple<Guid, int>(e.StreamID.Guid, dsea.Segment.SegmentID);
                int arrayIndex = mapSegmentIDsToArray[tupel];
                var stream = currentRecordingHdr[arrayIndex].GetStreamType(e.StreamID.Guid);
                var listOfAllSegmentsSourceChannels = new List<int>(currentRecordingHdr[arrayIndex].SegmentStreams[e.StreamID.Guid].Entities.GetItem(dsea.Segment.SegmentID).SourceChannels.Keys);
                int BitResSegment = currentRecordingHdr[arrayIndex].SegmentStreams[e.StreamID.Guid].Entities.GetItem(dsea.Segment.SegmentID).SourceChannels[listOfAllSegmentsSourceChannels[0]].RawDataBytes;

                rdwriter[arrayIndex].WriteSegment<int>(dsea.StreamID.Guid, dsea.Segment.SegmentID, NormalizeRecordedTimeStamp(dsea.Segment.TimeStamp), dsea.Segment.Segments, BitResSegment, dsea.Segment.Tag);
                if (dsea.Segment.TimeStamp > timeStampStop[arrayIndex])
                {
                    timeStampStop[arrayIndex] = dsea.Segment.TimeStamp;
                }
            }
        }

        /// <summary>
        /// Writes one average block in the same way as WriteSegmentData, normalizing both From and
        /// To.
        /// </summary>
        private void WriteAverageData(DataEventArgs e)
        {
            var da = (DataAverageEventArgs)e;

            long preInterval = ((InfoStreamSegment)Ports.GetDataInPort(EnStreamType.Segment).InPortStreamSettings.Find(data => data.StreamID.Guid == e.StreamID.Guid).InfoStream).Entities.GetItem(da.Average.SegmentID).PreInterval;
            if (e.GetTimestamp() - preInterval < firstTimeStamp)
            {
                return;
            }

            if (timeOffsetFirstRecordedData == -1)
            {
                timeOffsetFirstRecordedData = (e.GetTimestamp() - preInterval);
                SetTimeOffsetFirstRecordedDataToBegin();
            }

            if (allInOneFile)
            {
                var s = currentRecordingHdr[0].GetStreamType(e.StreamID.Guid);
                var list = new List<int>(currentRecordingHdr[0].SegmentStreams[e.StreamID.Guid].Entities.GetItem(da.Average.SegmentID).SourceChannels.Keys);
                int BitResSegment = currentRecordingHdr[0].SegmentStreams[e.StreamID.Guid].Entities.GetItem(da.Average.SegmentID).SourceChannels[list[0]].RawDataBytes;

                rdwriter[0].WriteAverage<int>(da.StreamID.Guid, da.Average.SegmentID, NormalizeRecordedTimeStamp(da.Average.From),
                    NormalizeRecordedTimeStamp(da.Average.To), da.Average.Mean, da.Average.StdDev, da.Average.Samples, BitResSegment);
                // The stop timestamp is From plus the pre-interval times 1,000. Example: From
                // 8,000,000 and pre-interval 500 give 8,500,000.
                if ((da.Average.From + (preInterval * 1000)) > timeStampStop[0])
                {
                    timeStampStop[0] = da.Average.From + (preInterval * 1000);
                }
            }
            else
            {
                Tuple<Guid, int> tupel = new Tuple<Guid, int>(e.StreamID.Guid, da.Average.SegmentID);
                int arrayIndex = mapSegmentIDsToArray[tupel];
                var stream = currentRecordingHdr[arrayIndex].GetStreamType(e.StreamID.Guid);
                var listOfAllSegmentsSourceChannels = new List<int>(currentRecordingHdr[arrayIndex].SegmentStreams[e.StreamID.Guid].Entities.GetItem(da.Average.SegmentID).SourceChannels.Keys);
                int BitResSegment = currentRecordingHdr[arrayIndex].SegmentStreams[e.StreamID.Guid].Entities.GetItem(da.Average.SegmentID).SourceChannels[listOfAllSegmentsSourceChannels[0]].RawDataBytes;

                rdwriter[arrayIndex].WriteAverage<int>(da.StreamID.Guid, da.Average.SegmentID, NormalizeRecordedTimeStamp(da.Average.From),
                    NormalizeRecordedTimeStamp(da.Average.To), da.Average.Mean, da.Average.StdDev, da.Average.Samples, BitResSegment);
                if ((da.Average.From + (preInterval * 1000)) > timeStampStop[arrayIndex])
                {
                    timeStampStop[arrayIndex] = da.Average.From + (preInterval * 1000);
                }
            }
        }

        /// <summary>
        /// Creates and writes the recording headers once the first data is known. The trace is
        /// informational when this is the first data and the offset is at or after firstTimeStamp,
        /// and a warning otherwise. Per-array slots without a valid headstage serial get no header,
        /// matching the null writers from CreateWriters.
        /// </summary>
        private void SetTimeOffsetFirstRecordedDataToBegin()
        {
            string debug = string.Format("Recorder first data {0}: first ts {1}, offset {2}", firstData, firstTimeStamp, timeOffsetFirstRecordedData);

            if (firstData == true && firstTimeStamp != -1 && timeOffsetFirstRecordedData != -1 && timeOffsetFirstRecordedData >= firstTimeStamp)
            {
                Trace.TraceInformation(debug);
            }
            else
            {
                Trace.TraceWarning(debug);
            }

            if (timeOffsetFirstRecordedData != -1)
            {
                // The header array has the same size as rdwriter, so header indices equal file
                // indices.
                currentRecordingHdr = new RecordingHeader[rdwriter.Length];

                var layout = GetOneMeaLayout();
                for (int a = 0; a < rdwriter.Length; a++)
                {
                    if (!allInOneFile)
                    {
                        var multiLayoutInfo = layout.GetMultiLinearLayoutInfo();
                        if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(multiLayoutInfo == null ? layout.GetArrayNameFromArrayIndex(a) : multiLayoutInfo.GetSerialNumbers()[a]))
                        {
                            CreateRecording(0, string.Empty, a, NormalizeRecordedTimeStamp(timeOffsetFirstRecordedData), recorderViewModel.Description);
                        }
                    }
                    else
                    {
                        CreateRecording(0, string.Empty, a, NormalizeRecordedTimeStamp(timeOffsetFirstRecordedData), recorderViewModel.Description);
                    }
                }

                firstData = false;
            }
        }

        /// <summary>
        /// Builds entity infos from every available trigger stream of the settings' trigger setup.
        /// </summary>
        private TriggerStreamEntityInfos CreateTriggerStreamEntityInfos()
        {
            var triggerStreamEntityInfos = new TriggerStreamEntityInfos();

            foreach (TriggerStreamInfo triggerStreamInfo in RecorderSettings.TriggerSetup.AvailableTriggerStreams.AvailableTriggerStreams)
            {
                triggerStreamEntityInfos.AddInfo(triggerStreamInfo, triggerStreamInfo.InfoTriggerStream);
            }

            return triggerStreamEntityInfos;
        }

        /// <summary>
        /// Finds the entity infos for the configured start and stop triggers. With a configured
        /// stream, the first available stream with that ID is used if exactly one entity matches
        /// the configured entity ID and source instrument. That match runs over all entity infos,
        /// not only those of that stream. Without a configured stream, the first entity info is
        /// taken, or null; if nothing fits, null is returned.
        /// </summary>
        private Tuple<TriggerStreamEntityInfo, TriggerStreamEntityInfo> GetSelectedStartStopTriggerEntityInfos(TriggerStreamEntityInfos triggerStreamEntityInfos)
        {
            TriggerStreamEntityInfo startTriggerInfo = null;
            TriggerStreamEntityInfo stopTriggerInfo = null;

            foreach (TriggerStreamInfo triggerStreamInfo in triggerSetups.First().AvailableTriggerStreams.AvailableTriggerStreams)
            {
                if (triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart != null)
                {
                    if (!triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart.Equals(triggerStreamInfo.TriggerStreamID))
                    {
                        continue;
                    }

                    var matchingInfos = triggerStreamEntityInfos.Infos.Where(IsSelectedStartTriggerEntity).ToList();
                    if (matchingInfos.Count != 1)
                    {
                        continue;
                    }

                    startTriggerInfo = matchingInfos.First();
                    break;
                }

                if (triggerSetups.First().AvailableTriggerStreams.AvailableTriggerStreams.Count == 0)
                {
                    startTriggerInfo = null;
                    break;
                }

                startTriggerInfo = triggerStreamEntityInfos.Infos.Count > 0 ? triggerStreamEntityInfos.Infos[0] : null;
                break;
            }

            foreach (TriggerStreamInfo triggerStreamInfo in triggerSetups.First().AvailableTriggerStreams.AvailableTriggerStreams)
            {
                if (triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop != null)
                {
                    if (!triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop.Equals(triggerStreamInfo.TriggerStreamID))
                    {
                        continue;
                    }

                    var matchingInfos = triggerStreamEntityInfos.Infos.Where(IsSelectedStopTriggerEntity).ToList();
                    if (matchingInfos.Count != 1)
                    {
                        continue;
                    }

                    stopTriggerInfo = matchingInfos.First();
                    break;
                }

                if (triggerSetups.First().AvailableTriggerStreams.AvailableTriggerStreams.Count == 0)
                {
                    stopTriggerInfo = null;
                    break;
                }

                stopTriggerInfo = triggerStreamEntityInfos.Infos.Count > 0 ? triggerStreamEntityInfos.Infos[0] : null;
                break;
            }

            return Tuple.Create(startTriggerInfo, stopTriggerInfo);
        }

        /// <summary>
        /// Filter for WriteSpikeTimestampDataVcr; a timestamp equal to firstTimeStamp is kept.
        /// </summary>
        private bool IsInRecordingRange(TimeStamp timeStamp)
        {
            return timeStamp.Timestamp >= firstTimeStamp;
        }

        private bool IsSelectedStartTriggerEntity(TriggerStreamEntityInfo info)
        {
            return info.InfoEvent.ID == triggerSetups.First().StartTriggerConfiguration.EventEntityIDStart &&
                   info.StreamInfo.SourceInstrumentID.Equals(triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart.SourceInstrumentID);
        }

        private bool IsSelectedStopTriggerEntity(TriggerStreamEntityInfo info)
        {
            return info.InfoEvent.ID == triggerSetups.First().StopTriggerConfiguration.EventEntityIDStop &&
                   info.StreamInfo.SourceInstrumentID.Equals(triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop.SourceInstrumentID);
        }

        /// <summary>
        /// Compares source instrument GUID and instance, stream type, specific type and name, but
        /// not the stream's own GUID. It matches stored trigger stream configurations to a stream
        /// linked during deserialization.
        /// </summary>
        private static bool IsSameStream(StreamID streamID, StreamID otherStreamID)
        {
            return streamID.SourceInstrumentID.Guid == otherStreamID.SourceInstrumentID.Guid &&
                   streamID.SourceInstrumentID.Instance == otherStreamID.SourceInstrumentID.Instance &&
                   streamID.StreamType == otherStreamID.StreamType &&
                   streamID.SpecificType == otherStreamID.SpecificType &&
                   streamID.Name == otherStreamID.Name;
        }

        /// <summary>
        /// Sets the view model's IsRecorderEnabled. It is true when the recorder is enabled and one
        /// of three holds: a recording is running, acquisition runs with a start trigger set, or
        /// acquisition runs and the call comes from a trigger.
        /// </summary>
        private void SetIsRecordingProperty(bool fromTrigger)
        {
            bool isRecording = false;

            if (recorderEnabled)
            {
                if (recorderStarted)
                {
                    isRecording = true;
                }
                else if (dataAcquisitionRunning && recorderViewModel.TriggerSetupViewModel.StartTriggerMode != EnTriggerMode.NONE)
                {
                    isRecording = true;
                }
                else if (dataAcquisitionRunning && fromTrigger)
                {
                    isRecording = true;
                }
            }

            recorderViewModel.IsRecorderEnabled = isRecording;
        }

        /// <summary>
        /// Rebuilds the stream info list from every stream configuration of the first trigger
        /// setup.
        /// </summary>
        private void UpdateStreamInfoControl()
        {
            recorderViewModel.StreamInfoCtrlViewModel.Clear();

            foreach (TriggerStreamConfiguration triggerStreamConfiguration in triggerSetups.First().GetAllStreamIDs())
            {
                recorderViewModel.StreamInfoCtrlViewModel.AddStreamInfo(
                    triggerStreamConfiguration.StreamID.SourceInstrumentID,
                    triggerStreamConfiguration,
                    triggerSetups.First().GetTriggerConfigurations(),
                    triggerSetups.First().AvailableTriggerStreams);
            }
        }

        /// <summary>
        /// True when any input stream has a channel map with at least one channel, or has no map
        /// and is a timestamp stream of event data or a stimulus-status stream.
        /// </summary>
        private bool IsInputStreamAndChannelExisting()
        {
            foreach (var dataInPort in Ports.GetDataInPorts())
            {
                foreach (var streamSettings in dataInPort.InPortStreamSettings)
                {
                    if (streamSettings.ChannelStateMap != null)
                    {
                        if (streamSettings.ChannelStateMap.ChannelIDs.Count > 0)
                        {
                            return true;
                        }
                    }
                    else if ((streamSettings.StreamID.StreamType == EnStreamType.TimeStamp && streamSettings.StreamID.SpecificType == EnStreamSpecificType.seEventData) ||
                             (streamSettings.StreamID.StreamType == EnStreamType.stElectrodeStimulusStatus && streamSettings.StreamID.SpecificType == EnStreamSpecificType.ssElectrodeStimulusStatus))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the wait flags and the start and stop progress times. With no start trigger,
        /// recording counts from now and waits for the stop; otherwise it waits for the start
        /// trigger at now plus StartTime/1000. The stop is the start plus StopTime/1000, using
        /// integer division. Example: progress 10,000,000, StartTime 2,000,000 and StopTime
        /// 5,000,000 give start 10,002,000 and stop 10,007,000.
        /// </summary>
        private void SetRecorderStartAndStopTime()
        {
            if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.NONE)
            {
                waitForStartTrigger = false;
                waitForStopTrigger = true;
            }
            else
            {
                waitForStartTrigger = true;
                waitForStopTrigger = false;
            }

            long currentProgress = Interlocked.Read(ref minimalProgressGlobal);

            if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.NONE)
            {
                recorderStartTime = currentProgress;
            }
            else
            {
                recorderStartTime = currentProgress + triggerSetups.First().StartTriggerConfiguration.StartTime / 1000;
            }

            recorderStopTime = recorderStartTime + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
        }

        /// <summary>
        /// Collects every input stream's settings and lets StreamSettings.GetMeaLayout choose the
        /// layout; returns null when no stream is connected.
        /// </summary>
        private MeaLayout GetOneMeaLayout()
        {
            var allStreamSettings = new List<StreamSettings>();

            foreach (var dataInPort in Ports.GetDataInPorts())
            {
                allStreamSettings.AddRange(dataInPort.InPortStreamSettings);
            }

            if (allStreamSettings.Count == 0)
            {
                return null;
            }

            return StreamSettings.GetMeaLayout(allStreamSettings);
        }
        #endregion

        #region Triggerhandler

        /// <summary>
        /// Sets firstTimeStamp from minimalProgressGlobal when first data arrives. Nothing happens
        /// while the recorder is disabled, already recording or cancelled, or when the start
        /// trigger mode is INSTANT.
        /// </summary>
        protected override void HandleEvtFirstData(ProgressEventArgs progressEventArgs)
        {
            if (!recorderEnabled)
            {
                return;
            }

            if (recorderStarted)
            {
                return;
            }

            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            TriggerSetup tSetup = triggerSetups.First();
            if ((tSetup != null) && (tSetup.StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.INSTANT))
            {
                return;
            }

            // The lock and the -1 check keep a value already set by HandleStart or
            // HandleStartTrigger.
            lock (lockAdvanceMinimalProgress)
            {
                if (firstTimeStamp == -1)
                {
                    firstTimeStamp = Interlocked.Read(ref minimalProgressGlobal);
                    Trace.WriteLineIf(true, string.Format("Recorder HandleEvtFirstData set firstTimeStamp={0}", firstTimeStamp));
                }
            }
        }

        /// <summary>
        /// Starts recording at the trigger time: triggerStart and firstTimeStamp both take the
        /// trigger's start, and the trigger's GUID becomes the file GUID. Ignored when disabled or
        /// already recording.
        /// </summary>
        protected override void HandleStartTrigger(WorkingInterval wi)
        {
            lock (lockAdvanceMinimalProgress)
            {
                if (recorderEnabled && !recorderStarted)
                {
                    triggerStart = wi.TriggerStart;
                    firstTimeStamp = wi.TriggerStart;
                    Trace.WriteLineIf(true, string.Format("Recorder HandleStartTrigger set firstTimeStamp={0}", firstTimeStamp));

                    StartRecorder(true, wi.GuidFromEventInfo);
                }
            }
        }

        /// <summary>
        /// Stores the trigger time as triggerStop and stops normally; ignored unless the recorder
        /// is enabled and recording.
        /// </summary>
        protected override void HandleStopTrigger(WorkingInterval wi)
        {
            lock (lockAdvanceMinimalProgress)
            {
                if (recorderEnabled && recorderStarted)
                {
                    triggerStop = wi.TriggerStart;
                    StopRecorder(false, true);
                }
            }
        }

        /// <summary>
        /// Triggered data is not handled here; all writing happens in DoContinuousWork.
        /// </summary>
        protected override void DoTriggeredWork(int id, DataEventArgs data)
        {
        }

        /// <summary>
        /// Entry point for every data packet while recording. Under writerLock it first handles
        /// end-of-stream markers, then drops data until firstTimeStamp is set, then routes the
        /// packet by type to the Write methods. An IOException stops the recorder without flushing
        /// and raises EvtRecorderError after the lock is released.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs data)
        {
            if (!recorderEnabled)
            {
                return;
            }

            if (!recorderStarted)
            {
                return;
            }

            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            bool isIoError = false;
            string errorMessage = string.Empty;

            lock (writerLock)
            {
                var dataEventArgs = data as StopPacketEventsArgs;

                // A stop packet for a stream of the first in-port marks that stream finished in
                // the progress handler and ends processing of this packet.
                if (dataEventArgs != null)
                {
                    foreach (var item in Ports.GetDataInPorts().First().InPortStreamSettings)
                    {
                        if (dataEventArgs.StreamID.Equals(item.StreamID))
                        {
                            progressHandler.SetStreamFinished(item.StreamID);
                            return;
                        }
                    }
                }

                try
                {
                    if (firstTimeStamp == -1)
                    {
                        return;
                    }

                    if (data is DataPacketEventArgs)
                    {
                        // Continuous packets switch the block size to the configured value; until
                        // the first one arrives the size is 1.
                        numberOfSegmentsToAccumulate = numberOfSegmentsToAccumulateForContinuousData;
                        HandleParallelStreams(data);
                    }
                    else if (data is EventTimestampsEventArgs)
                    {
                        WriteEventDataVcr(data);
                    }
                    else if (data is SpikeTimestampsEventArgs)
                    {
                        WriteSpikeTimestampDataVcr(data);
                    }
                    else if (data is DataSegmentEventArgs)
                    {
                        WriteSegmentData(data);
                    }
                    else if (data is DataSweepsEventArgs)
                    {
                        WriteSweepData(data);
                    }
                    else if (data is DataAverageEventArgs)
                    {
                        WriteAverageData(data);
                    }
                }
                catch (IOException e)
                {
                    isIoError = true;
                    errorMessage = e.Message;
                }
            }

            if (isIoError)
            {
                StopRecorder(true, false);
                OnEvtRecorderError(new RecorderErrorEventArgs(errorMessage));
            }
        }
        #endregion

        #region Stream Settings

        /// <summary>
        /// Hook for subclasses, called after event stream settings change; it does nothing here.
        /// </summary>
        protected virtual void SetStartStopTriggerAndStandByOnConnectionChanged(InfoStreamEvent infoStreamEvent)
        {
        }

        /// <summary>
        /// Mirrors a change in an upstream stream's settings into the recorder's own input stream
        /// entry, found by stream GUID (first match). It also updates the trigger setup, triggered
        /// data queues, progress handler and view model. Channel maps are stored as copies, and
        /// out-ports are never notified.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            StreamSettings changedSettings = args.StreamSettings;
            StreamID streamID = changedSettings.StreamID;

            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.Add:
                {
                    // The entry must already exist in the port for this stream type, since [0]
                    // throws on an empty result.
                    var existingSettings = Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid));
                    existingSettings[0].ChannelStateMap = changedSettings.ChannelStateMap?.Copy();

                    // Spike rate average streams do not change the multiwell flag; other streams
                    // set it from their layout's array count.
                    if (streamID.SpecificType != EnStreamSpecificType.saSpikeRateAverages)
                    {
                        if (existingSettings[0].MeaLayout != null)
                        {
                            recorderViewModel.IsMultiwell = existingSettings[0].MeaLayout.GetNumberOfArrays() > 1;
                        }
                        else
                        {
                            recorderViewModel.IsMultiwell = false;
                        }
                    }

                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));

                    // Sampled streams are registered again in both queues with their sample rate,
                    // after any old entry is removed. Without a physical unit handler they are
                    // added with rate 0 and without a prior removal.
                    var sampledDataStreamSettings = changedSettings as SampledDataStreamSettings;
                    if (sampledDataStreamSettings != null)
                    {
                        if (sampledDataStreamSettings.PhysicalUnitInfoHandler != null)
                        {
                            if (triggeredDataQueues1.First().GetStreamIDs().Contains(streamID))
                            {
                                triggeredDataQueues1.First().RemoveStream(streamID);
                            }

                            triggeredDataQueues1.First().AddStream(streamID, sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate());

                            if (triggeredDataQueues2.First().GetStreamIDs().Contains(streamID))
                            {
                                triggeredDataQueues2.First().RemoveStream(streamID);
                            }

                            triggeredDataQueues2.First().AddStream(streamID, sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate());
                        }
                        else
                        {
                            triggeredDataQueues1.First().AddStream(streamID, 0m);
                            triggeredDataQueues2.First().AddStream(streamID, 0m);
                        }
                    }

                    if (isFromDeserialize)
                    {
                        // When loading saved settings, duplicate configurations for the same
                        // stream are reduced to the first one, which takes the stream as it is
                        // linked now. A stream with no configuration gets a new continuous entry.
                        var configurations = triggerSetups.First().TriggerStreamConfigurationCollection.TriggerStreamConfigurations.FindAll(c => IsSameStream(c.StreamID, streamID));
                        // Example: if three stored configurations match, the first gets the new
                        // StreamID and the other two are removed.
                        if (configurations.Count > 0)
                            configurations[0].StreamID = streamID;
                        for (int i = 1; i < configurations.Count; i++)
                        {
                            triggerSetups.First().TriggerStreamConfigurationCollection.TriggerStreamConfigurations.Remove(configurations[i]);
                        }

                        if (!configurations.Any())
                        {
                            triggerSetups.First().AddContinuousStream(streamID);
                        }
                    }
                    else
                    {
                        // Outside deserialization every added stream gets a new continuous
                        // configuration.
                        triggerSetups.First().AddContinuousStream(streamID);
                    }

                    // Event streams become available trigger streams, and the trigger view model
                    // is refreshed. If the selected start or stop trigger comes from the same
                    // source instrument, that selection is updated too.
                    if (streamID.StreamType == EnStreamType.Event)
                    {
                        if (triggerSetups.First().AvailableTriggerStreams == null)
                        {
                            triggerSetups.First().AvailableTriggerStreams = new TriggerStreamInfoList();
                        }

                        var infoStreamEvent = changedSettings.InfoStream as InfoStreamEvent;
                        if (infoStreamEvent != null)
                        {
                            triggerSetups.First().AddAvailableTriggerStream(streamID, streamID.SourceInstrumentID, infoStreamEvent);
                        }
                        else
                        {
                            // A settings object without event info still registers the stream,
                            // with an empty InfoStreamEvent.
                            triggerSetups.First().AddAvailableTriggerStream(streamID, streamID.SourceInstrumentID, new InfoStreamEvent());
                        }

                        var entityInfos = CreateTriggerStreamEntityInfos();
                        var selectedInfos = GetSelectedStartStopTriggerEntityInfos(entityInfos);
                        recorderViewModel.TriggerSetupViewModel.AddStreamInfo(triggerSetups.First().AvailableTriggerStreams, entityInfos, !isFromDeserialize);
                        recorderViewModel.TriggerSetupViewModel.SetTriggerSetup(triggerSetups.First(), selectedInfos, entityInfos);

                        if (triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart != null &&
                            triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart.SourceInstrumentID.Equals(streamID.SourceInstrumentID))
                        {
                            recorderViewModel.TriggerSetupViewModel.UpdateTriggerSetupForSelectedStartTrigger();
                        }

                        if (triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop != null &&
                            triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop.SourceInstrumentID.Equals(streamID.SourceInstrumentID))
                        {
                            recorderViewModel.TriggerSetupViewModel.UpdateTriggerSetupForSelectedStopTrigger();
                        }
                    }

                    progressHandler.AddStream(changedSettings);
                    UpdateStreamInfoControl();

                    if (streamID.StreamType == EnStreamType.Event)
                    {
                        SetStartStopTriggerAndStandByOnConnectionChanged((InfoStreamEvent)changedSettings.InfoStream);
                    }
                    break;
                }

                // For event streams, the available trigger stream with this ID gets a fresh copy
                // of the event info and the trigger view model is rebuilt; then channel map and
                // layout are copied for every stream type.
                case EnStreamSettingsChangedAction.Update:
                {
                    var infoStreamEvent = changedSettings.InfoStream as InfoStreamEvent;
                    if (infoStreamEvent != null)
                    {
                        // First throws if no available trigger stream has this ID.
                        var triggerStreams = triggerSetups.First().AvailableTriggerStreams.AvailableTriggerStreams.Where(t => t.TriggerStreamID.Equals(streamID)).ToList();
                        triggerStreams.First().InfoTriggerStream = new InfoStreamEvent();
                        triggerStreams.First().InfoTriggerStream.Copy(infoStreamEvent);

                        var entityInfos = CreateTriggerStreamEntityInfos();
                        var selectedInfos = GetSelectedStartStopTriggerEntityInfos(entityInfos);
                        recorderViewModel.TriggerSetupViewModel.UpdateTriggerStreamEntityInfos(entityInfos);
                        recorderViewModel.TriggerSetupViewModel.SetTriggerSetup(triggerSetups.First(), selectedInfos, entityInfos);

                        if (triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart != null &&
                            triggerSetups.First().StartTriggerConfiguration.EventStreamIDStart.SourceInstrumentID.Equals(streamID.SourceInstrumentID))
                        {
                            recorderViewModel.TriggerSetupViewModel.UpdateTriggerSetupForSelectedStartTrigger();
                        }

                        if (triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop != null &&
                            triggerSetups.First().StopTriggerConfiguration.EventStreamIDStop.SourceInstrumentID.Equals(streamID.SourceInstrumentID))
                        {
                            recorderViewModel.TriggerSetupViewModel.UpdateTriggerSetupForSelectedStopTrigger();
                        }
                    }

                    var existingSettings = Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid));
                    existingSettings[0].ChannelStateMap = changedSettings.ChannelStateMap?.Copy();
                    existingSettings[0].MeaLayout = changedSettings.MeaLayout;

                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));
                    progressHandler.UpdateDoesNotSendProgress(streamID, changedSettings.DoesNotSendProgress);

                    if (streamID.StreamType == EnStreamType.Event)
                    {
                        SetStartStopTriggerAndStandByOnConnectionChanged((InfoStreamEvent)changedSettings.InfoStream);
                    }
                    break;
                }

                // Removal takes the stream out of the trigger setup, both queues and the progress
                // handler; event streams also leave the available trigger streams before the view
                // model is rebuilt.
                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.Remove:
                {
                    triggerSetups.First().RemoveStream(streamID);
                    triggeredDataQueues1.First().RemoveStream(streamID);
                    triggeredDataQueues2.First().RemoveStream(streamID);
                    progressHandler.RemoveStream(streamID);

                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));

                    if (streamID.StreamType == EnStreamType.Event)
                    {
                        triggerSetups.First().RemoveAvailableTriggerStream(streamID, streamID.SourceInstrumentID);
                    }

                    UpdateStreamInfoControl();

                    if (streamID.StreamType == EnStreamType.Event)
                    {
                        var entityInfos = CreateTriggerStreamEntityInfos();
                        recorderViewModel.TriggerSetupViewModel.AddStreamInfo(triggerSetups.First().AvailableTriggerStreams, entityInfos, true);

                        SetStartStopTriggerAndStandByOnConnectionChanged((InfoStreamEvent)changedSettings.InfoStream);
                    }
                    break;
                }

                case EnStreamSettingsChangedAction.ChannelStateMapChanged:
                {
                    Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid))[0].ChannelStateMap = changedSettings.ChannelStateMap?.Copy();
                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));
                    break;
                }

                // Replaces the info stream in the input entry and in each matching available
                // trigger stream. The same object is assigned here, whereas Update stores a copy.
                case EnStreamSettingsChangedAction.EventInfoChanged:
                {
                    if (streamID.StreamType == EnStreamType.Event)
                    {
                        SetStartStopTriggerAndStandByOnConnectionChanged((InfoStreamEvent)changedSettings.InfoStream);
                    }

                    var existingSettings = Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid));
                    existingSettings[0].ChannelStateMap = changedSettings.ChannelStateMap?.Copy();
                    existingSettings[0].InfoStream = changedSettings.InfoStream;

                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));

                    var infoStreamEvent = (InfoStreamEvent)changedSettings.InfoStream;
                    foreach (TriggerStreamInfo triggerStreamInfo in triggerSetups.First().AvailableTriggerStreams.AvailableTriggerStreams)
                    {
                        if (triggerStreamInfo.TriggerStreamID.Equals(streamID))
                        {
                            triggerStreamInfo.InfoTriggerStream = infoStreamEvent;
                        }
                    }

                    var entityInfos = CreateTriggerStreamEntityInfos();
                    recorderViewModel.TriggerSetupViewModel.UpdateTriggerStreamEntityInfos(entityInfos);
                    break;
                }

                case EnStreamSettingsChangedAction.InfoStreamChanged:
                {
                    var existingSettings = Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid));
                    existingSettings[0].ChannelStateMap = changedSettings.ChannelStateMap?.Copy();
                    existingSettings[0].InfoStream = changedSettings.InfoStream;

                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));
                    break;
                }

                // Sample rate, unit, gain and resolution changes replace the physical unit handler
                // and info stream of the input entry.
                case EnStreamSettingsChangedAction.SampleRateChanged:
                case EnStreamSettingsChangedAction.PhysicalUnitChanged:
                case EnStreamSettingsChangedAction.GainChanged:
                case EnStreamSettingsChangedAction.ResolutionChanged:
                {
                    var existingSettings = Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid));
                    var sampledDataStreamSettings = changedSettings as SampledDataStreamSettings;
                    if (sampledDataStreamSettings != null)
                    {
                        ((SampledDataStreamSettings)existingSettings[0]).PhysicalUnitInfoHandler = sampledDataStreamSettings.PhysicalUnitInfoHandler;
                    }

                    existingSettings[0].InfoStream = changedSettings.InfoStream;
                    progressHandler.UpdateDoesNotSendProgress(streamID, changedSettings.DoesNotSendProgress);
                    break;
                }

                // Copies channel map and layout and recomputes the multiwell flag in the same way
                // as Add.
                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                {
                    var existingSettings = Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid));
                    existingSettings[0].ChannelStateMap = changedSettings.ChannelStateMap?.Copy();
                    existingSettings[0].MeaLayout = changedSettings.MeaLayout;

                    if (streamID.SpecificType != EnStreamSpecificType.saSpikeRateAverages)
                    {
                        if (existingSettings[0].MeaLayout != null)
                        {
                            recorderViewModel.IsMultiwell = existingSettings[0].MeaLayout.GetNumberOfArrays() > 1;
                        }
                        else
                        {
                            recorderViewModel.IsMultiwell = false;
                        }
                    }

                    OnEvtRecorderInputChanged(new RecorderInputChangedEventArgs(IsInputStreamAndChannelExisting()));
                    break;
                }

                // Label changes replace only the info stream.
                case EnStreamSettingsChangedAction.LabelChanged:
                {
                    Ports.GetDataInPort(streamID.StreamType).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(streamID.Guid))[0].InfoStream = changedSettings.InfoStream;
                    break;
                }
            }

            notifyOutPort = false;
        }

        /// <summary>
        /// Changes on the trigger in-port are ignored, and out-ports are never notified.
        /// </summary>
        public override void HandleTriggerInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize, DeviceID deviceID)
        {
            notifyOutPorts = false;
        }
        #endregion

        #region Public Recorder Control

        /// <summary>
        /// Stores the flag, recomputes the view model's recording state and reports it through
        /// EvtRecorderIsRecording.
        /// </summary>
        public void EnableRecorder(bool enabled)
        {
            recorderEnabled = enabled;
            SetIsRecordingProperty(false);
            OnEvtRecorderIsRecording(new RecorderIsRecordingEventArgs(recorderStarted, recorderEnabled));
        }

        /// <summary>
        /// Must be valid XML before a recording starts, since WriteSettingsFile parses it.
        /// </summary>
        public void SetExperimentXmlString(string serInstrumentsAndConnections)
        {
            serializedInstrumentsAndConnections = serInstrumentsAndConnections;
        }

        /// <summary>
        /// Name and device ID go into the data file info; the re-recording list may be null.
        /// </summary>
        public void SetDataAcquisitionInfo(string name, DeviceID deviceID, List<ReRecordingInfo> reRecInfos = null)
        {
            dataAcquisitionName = name;
            dataAcquisitionDeviceID = deviceID;
            reRecordingInfos = reRecInfos;
        }

        /// <summary>
        /// Read by index in CreateHtmlFile together with the HTML list, so both must line up.
        /// </summary>
        public void SetInstrumentXmlElements(List<XElement> xmlElements)
        {
            instrumentXmlElements = xmlElements;
        }

        public void SetInstrumentSettingsHtml(List<string> instrSettingsHtml)
        {
            instrumentSettingsHtml = instrSettingsHtml;
        }

        /// <summary>
        /// Fills in default names when the base or actual file name is empty, and sets the paths,
        /// the view model's trigger setup and test mode, the start/stop trigger enable, the
        /// software version and the block size for continuous data. It always returns an OK result.
        /// </summary>
        public ResultTuple Initialize(string filePath, string swVersion, string userConfigFilePath, int numSegmentsToAccumulate, bool initialStartStopTriggerEnable)
        {
            if (RecorderSettings.BaseFileName == string.Empty)
            {
                RecorderSettings.BaseFileName = "Recording";
            }

            if (RecorderSettings.ActualFileName == string.Empty)
            {
                RecorderSettings.ActualFileName = RecorderSettings.BaseFileName;
            }

            RecorderSettings.PathToDataFiles = filePath;
            RecorderSettings.UserConfigFilePath = userConfigFilePath;

            recorderViewModel.InitializeTriggerSetup(GlobalEnvironment.DebugMode, triggerSetups.First());
            recorderViewModel.UserDefinedInstrumentName = RecorderSettings.UserDefinedName;
            recorderViewModel.IsTestMode = GlobalEnvironment.TestMode;

            EnableStartStopTrigger(initialStartStopTriggerEnable);

            softwareVersion = swVersion;
            numberOfSegmentsToAccumulateForContinuousData = numSegmentsToAccumulate;

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Applies one stream's trigger choice from the stream info control to the first trigger
        /// setup.
        /// </summary>
        public void HandleTriggerConfigChange(StreamInfoControl.RecorderStreamInfo rsi)
        {
            triggerSetups.First().SetTriggerConfiguration(
                rsi.SelectedTriggerConfig.EventStreamIDStart,
                rsi.SelectedTriggerConfig.EventStreamIDStop,
                rsi.DataStreamID,
                rsi.IsContinuous,
                rsi.IsTriggered,
                rsi.SelectedTriggerConfigIndex);
        }

        /// <summary>
        /// Reports whether the start trigger is manual, which is the case when its mode is NONE.
        /// </summary>
        public void HandleStartStopTriggerConfigChanged()
        {
            var args = new RecorderTriggerConfigChangedEventArgs
                           {
                               IsManualStartTrigger = recorderViewModel.TriggerSetupViewModel.StartTriggerMode == EnTriggerMode.NONE
                           };
            OnEvtRecorderTriggerConfigChanged(args);
        }

        /// <summary>
        /// Starts a recording at the current progress under lockAdvanceMinimalProgress, the same
        /// lock the trigger handlers take; triggerStart and firstTimeStamp take that progress.
        /// Start and stop times are also recomputed when the recorder was already running or
        /// disabled, because the result then stays OK.
        /// </summary>
        public ResultTuple HandleStart(bool fromTrigger)
        {
            ResultTuple result = ResultTuple.CreateOkTuple();

            lock (lockAdvanceMinimalProgress)
            {
                if (recorderEnabled && !recorderStarted)
                {
                    long currentProgress = Interlocked.Read(ref minimalProgressGlobal);
                    triggerStart = currentProgress;
                    firstTimeStamp = currentProgress;
                    Trace.WriteLineIf(true, string.Format("Recorder HandleStart set firstTimeStamp={0}", firstTimeStamp));
                    result = StartRecorder(fromTrigger);
                }

                if (result.IsOK())
                {
                    SetRecorderStartAndStopTime();
                }
            }

            return result;
        }

        /// <summary>
        /// Stops at the current progress, which is stored as triggerStop; does nothing unless the
        /// recorder is enabled and recording.
        /// </summary>
        public ResultTuple HandleStop(bool fromTrigger)
        {
            ResultTuple result = ResultTuple.CreateOkTuple();

            lock (lockAdvanceMinimalProgress)
            {
                if (recorderEnabled && recorderStarted)
                {
                    long currentProgress = Interlocked.Read(ref minimalProgressGlobal);
                    triggerStop = currentProgress;
                    result = StopRecorder(false, fromTrigger);
                }
            }

            return result;
        }

        /// <summary>
        /// Recomputes the start and stop times from the current progress and drops pending trigger
        /// events.
        /// </summary>
        public void SetRecorderTimeFromStandyMode()
        {
            lock (lockAdvanceMinimalProgress)
            {
                SetRecorderStartAndStopTime();
                TriggerIntervalHandlerStart.ClearEvents();
                TriggerIntervalHandlerStop.ClearEvents();
            }
        }

        /// <summary>
        /// Falls back to 1 when no input stream provides a layout.
        /// </summary>
        protected int GetNumberOfMultiwellArrays()
        {
            MeaLayout layout = GetOneMeaLayout();

            if (layout == null)
            {
                return 1;
            }

            return layout.GetNumberOfArrays();
        }

        /// <summary>
        /// When enabled, the given name becomes ActualFileName and counts as the video sync file
        /// name that StartRecorder checks.
        /// </summary>
        public void OverrideFileNameCreation(bool enableOverride, string fileNameOverride)
        {
            RecorderSettings.SkipFileNameCreation = enableOverride;

            if (enableOverride)
            {
                RecorderSettings.ActualFileName = fileNameOverride;
                videoSyncConnectionHasSetFileName = true;
            }
        }

        public void SetVideoSyncEnabled(bool enabled)
        {
            videoSyncEnabled = enabled;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Per-stream lists of continuous packets waiting to fill a block of
        /// numberOfSegmentsToAccumulate; StopRecorder writes out what is left.
        /// </summary>
        private Dictionary<Guid, List<DataPacketEventArgs>> tmpDataPacketEventArgs;

        /// <summary>
        /// One writer per file; in per-array mode, entries for invalid headstage serials stay null.
        /// </summary>
        private IWriter[] rdwriter;
        /// <summary>
        /// Recording headers indexed like rdwriter, built on first data by
        /// SetTimeOffsetFirstRecordedDataToBegin.
        /// </summary>
        private RecordingHeader[] currentRecordingHdr;

        /// <summary>
        /// Map (stream GUID, entity ID) to array index so segments, averages and timestamps reach
        /// the right file in per-array mode.
        /// </summary>
        private Dictionary<Tuple<Guid, int>, int> mapSegmentIDsToArray;
        private Dictionary<Tuple<Guid, int>, int> mapTimestampIDsToArray;
        /// <summary>
        /// Latest raw, not yet normalized, timestamp written to each file; it is normalized when
        /// passed to FinishRecording.
        /// </summary>
        private long[] timeStampStop;

        // header for settings file (application and file creation date)
        private RecorderSettingsXmlHeader settingsXmlHeader;
        /// <summary>
        /// The user's choice, which goes into the data file info; allInOneFile is also true for
        /// single-array layouts.
        /// </summary>
        private bool allInOneFileSelectedInViewModel;
        private bool allInOneFile;

        //true, if the recorder has one input stream and one channel at least
        private bool inputStreamAndChannelExisting;

        //recorder view model
        protected RecorderViewModel recorderViewModel;

        //serialized configuration string
        private string serializedInstrumentsAndConnections;

        private List<XElement> instrumentXmlElements;
        private List<string> instrumentSettingsHtml;

        #endregion //Variables

        #region Protected Fields
        protected string settingsFile;

        /// <summary>
        /// Wall-clock start and stop; the stop stays MinValue until StopRecorder sets it.
        /// </summary>
        private DateTime dateTimeStart;
        private DateTime dateTimeStop;
        private long timeOffsetFirstRecordedData;
        private long timeOffsetLastRecordedData;
        private long explorerTimeWindowStart;
        private long explorerTimeWindowStop;
        private bool isExplorerTimeWindowUsed;
        private string softwareVersion;
        /// <summary>
        /// True from StartRecorder until the headers exist; only shown in the trace.
        /// </summary>
        private bool firstData;
        protected bool writeHtmlFile = true;
        #endregion

        #region Private Fields

        /// <summary>
        /// Progress value at which the recording begins; -1 when unset, and DoContinuousWork then
        /// ignores data.
        /// </summary>
        private long firstTimeStamp;
        private long triggerStart;
        private long triggerStop;

        /// <summary>
        /// recorderEnabled gates every start, stop and data path; dataAcquisitionRunning only feeds
        /// SetIsRecordingProperty.
        /// </summary>
        private bool recorderEnabled;
        private bool dataAcquisitionRunning;

        /// <summary>
        /// Set true with Handle started; set false with StopRecorder
        /// </summary>
        private volatile bool recorderStarted;
        private object writerLock;
        /// <summary>
        /// Packets per merged block in HandleParallelStreams; 1 until continuous data sets it.
        /// </summary>
        private int numberOfSegmentsToAccumulate;
        private string dataAcquisitionName;
        private DeviceID dataAcquisitionDeviceID;
        private bool recordingHeaderWritten;
        private int numberOfSegmentsToAccumulateForContinuousData;
        private bool triggerConfigLoaded;
        private List<ReRecordingInfo> reRecordingInfos;
        private bool videoSyncEnabled;
        /// <summary>
        /// Set by OverrideFileNameCreation and cleared at each processing start and at each stop.
        /// </summary>
        private bool videoSyncConnectionHasSetFileName;
        #endregion

        #region Events

        public event Action<RecorderIsRecordingEventArgs> EvtRecorderIsRecording;

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call cannot lead to a null call.
        /// </summary>
        protected virtual void OnEvtRecorderIsRecording(RecorderIsRecordingEventArgs obj)
        {
            var handler = EvtRecorderIsRecording;
            if (handler != null)
            {
                handler(obj);
            }
        }

        public event Action<RecorderInputChangedEventArgs> EvtRecorderInputChanged;

        protected virtual void OnEvtRecorderInputChanged(RecorderInputChangedEventArgs obj)
        {
            if (EvtRecorderInputChanged != null)
                EvtRecorderInputChanged(obj);
        }

        public event Action<RecorderTriggerConfigChangedEventArgs> EvtRecorderTriggerConfigChanged;

        protected virtual void OnEvtRecorderTriggerConfigChanged(RecorderTriggerConfigChangedEventArgs obj)
        {
            if (EvtRecorderTriggerConfigChanged != null)
                EvtRecorderTriggerConfigChanged(obj);
        }

        public event Action<RecorderErrorEventArgs> EvtRecorderError;

        protected virtual void OnEvtRecorderError(RecorderErrorEventArgs obj)
        {
            var handler = EvtRecorderError;
            if (handler != null)
            {
                handler(obj);
            }
        }
        public event Action<string> EvtFileName;

        public event Action<EventArgs> EvtVideoSyncConnectionError;

        /// <summary>
        /// Typed view of the base Settings; assigning it replaces Settings itself.
        /// </summary>
        public RecorderSettings RecorderSettings
        {
            get { return (RecorderSettings)Settings; }
            set { Settings = value; }
        }

        /// <summary>
        /// Subclasses decide how the original file name is stored.
        /// </summary>
        public abstract void SetOriginalFileName(string originalFileName);

        /// <summary>
        /// Called from WriteSettingsFile with the experiment configuration element before that
        /// element is added to the settings XML.
        /// </summary>
        protected abstract void SetOriginalFileNameInExperimentElement(XElement experimentElement);

        #endregion
    }

    #endregion
}
