using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataOutPort = NorneMex.Core.Ports.DataOutPort;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// Abstract base class for all data processing instruments, i.e. all non-data-source instruments that get their data
    /// at one or more ports and may send data from one port.
    /// </summary>
    public abstract class DataProcessingInstrument : InstrumentBase, IDataProcessingInstrument
    {
        /// <summary>
        /// Indicates if the data acquisition has been canceled.
        /// </summary>
        protected bool IsDataAcquisitionCanceled { get; private set; }

        
        /// <summary>
        /// Sleep time in ms before an item is taken from the blocking collection/queue.
        /// This is needed to check the consumeWorkRunning flag to be able to terminate the consumerTask.
        /// </summary>
        private const int ConsumerSleepTime = 50;

        private CancellationToken cancelToken;
        
        

        /// <summary>
        /// A queue of data pakets the consumerTask works on. See a detailed description in the documentation.
        /// </summary>
        protected BlockingCollection<DataEventArgs> ContinuousWorkItems { get; private set; }

        private volatile bool consumeWorkRunning;
        private Task consumerTask;
        private Task startStopTriggerTask;


        private readonly object syncLockEvents;
        private bool isDataProcessingRunning;
        private bool isDataProcessingSuspended;
        private bool wasTaskQueueStarted;
        protected long minimalProgressGlobal;

        protected DataProcessingInstrument()
        {
            TriggerIntervalHandlerStart = new StartTriggerIntervalHandler();
            TriggerIntervalHandlerStop = new StartTriggerIntervalHandler();
            progressHandler = new ProgressHandler();
            syncLockEvents = new object();
            delayQueue = false;
            lockAdvanceMinimalProgress = new object();
            isOfflineInstrument = false;
        }

        /// <summary>
        /// Derived classes must implement this method.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected abstract ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args);

        /// <summary>
        /// Derived classes must implement this method.
        /// </summary>
        /// <param name="miniRecordingFinished">
        /// Indicates if a mini recording is finished.
        /// </param>
        /// <returns></returns>
        protected abstract ResultTuple DoStopDataProcessing(bool miniRecordingFinished);

        /// <summary>
        /// Suspends the data processing of the instrument. 
        /// SuspendDataProcessing then completes the queue, so data packets arriving while suspended are
        /// dropped, not collected for the resume. Derived classes should overwrite this method in case they
        /// have also other actions to process during the suspension (see the simulation discussion below). 
        /// <para/>
        /// "Suspend" is needed when the simulation starts. During the simulation analyzers must process
        /// all received data. Due to device specific optimizations in building a cascade of instruments
        /// this may mean, that some queues are NOT ready after preparation time for the simulation
        /// and "suspend" these instruments. If all instruments are ready running a simple "resume" is
        /// executed.
        /// </summary>
        /// 
        /// <returns>
        /// <term>Ok</term> in case of success else an error code.
        /// </returns>
        protected abstract ResultTuple DoSuspendDataProcessing();

        /// <summary>
        /// Resumes the data processing of the instrument. 
        /// This method starts the collection of data in the consumer queue. This means that data packets
        /// then are taken from the queue and passed to the method "DoContinuousWork". The given timestamp has
        /// to be the starting time of instrument's next duty cycle in which the instrument becomes active.
        /// huorecorders start recording then, inverse clamp heartstims send the first pulse afterwards.
        /// </summary>
        /// <param name="currentTimeStampInNanoSeconds">current system timestamp that is used as a start time</param>
        /// <returns>
        /// <term>Ok</term> in case of success else an error code.
        /// </returns>
        protected abstract ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds);

        /// <summary>
        /// The consumerTask continuesly calls DoContinuousWork until either ContinuousWorkItems.CompleteAdding() is called or
        /// ContinuousWorkItems.IsCompleted is true. For each data packet this asynchronous method is called by the consumerTask,
        /// it must be implemented by a derived class. There are no common data processing algorithms that
        /// could be implemented in the base class.
        /// <para/>
        /// Example:
        /// A data path is outlined in this image:
        /// [FilterInstrument]--->[AnalysisInstrument]
        /// <para/>
        /// Both instrument are derived from DataProcessingInstrument and both are working reasonable parallel
        /// but the FilterInstrument's performance is better than AnalysisInstrument's.
        /// So dataArgs are queued in the blocking queue 'ContinuousWorkItems'.
        /// The consumerTask then begins to empty the queue and signals AnalysisInstrument to accept
        /// data processing. Now both instrument again work asynchronously.
        /// </summary>
        /// <param name="dataArgs">Samples as a parameter</param>
        protected abstract void DoContinuousWork(DataEventArgs dataArgs);

        public abstract void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs streamSettingsChangedEventArgs, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID);

        protected virtual void DoTriggeredWork(int id, DataEventArgs dataArgs)
        {
        }

        /// <summary>
        /// For each InPort exactly one instance of ProgressHandler is used to make sure
        /// that data packets with a timestamp smaller then the timestamp sent by a progress event by
        /// construction are arriving at the ports. A check should be done by an assertion that data
        /// packets before the progress timestamp don't arrive anymore.
        /// </summary>
        protected ProgressHandler progressHandler;

        /// <summary>
        /// After everyDataProducerDidStart is set to true, there may be some data packets arriving at the
        /// queues that have a timestamp stamp smaller than the timestamp of the start trigger event.
        /// These packets need to get withdrawn for triggered instruments like MCHeartbeat and MCRack.
        /// This is managed by an instance of TriggerIntervalHandler.
        /// </summary>
        protected List<TriggerIntervalHandler> TriggerIntervalHandlers1;

        /// <summary>
        /// Same logic as TriggerIntervalHandlers1.
        /// </summary>
        protected List<TriggerIntervalHandler> TriggerIntervalHandlers2;

        /// <summary>
        /// Same logic as TriggerIntervalHandlers1, but used for triggered instruments in which the trigger comes from
        /// event stream, that e.g. is send by a StimulusController. Thus, TriggerIntervalHandlerStart is only needed
        /// if TriggerStartConfiguration has trigger mode Event.
        /// </summary>
        protected TriggerIntervalHandler TriggerIntervalHandlerStart;

        /// <summary>
        /// Same logic as TriggerIntervalHandlers1, but used for triggered instruments in which the trigger comes from
        /// event stream, that e.g. is send by a StimulusController. Thus, TriggerIntervalHandlerStop is only needed
        /// if TriggerStopConfiguration has trigger mode Event.
        /// </summary>
        protected TriggerIntervalHandler TriggerIntervalHandlerStop;

        

        /// <summary>
        /// Indicates if a start trigger has not been encountered yet. Used in case a triggered instrument
        /// needs to wait for a start trigger.
        /// </summary>
        protected bool waitForStartTrigger;

        /// <summary>
        /// Indicates if a stop trigger has not been encountered yet. Used in case a triggered instrument
        /// needs to wait for a stop trigger.
        /// </summary>
        protected bool waitForStopTrigger;

        protected List<TriggerSetup> triggerSetups;

        /// <summary>
        /// Archeck needs to know if instruments participating in a preview simulation are online or offline instruments.
        /// The reason is that for offline instruments the behaviour of the blocking queue must be different from
        /// online instruments behaviour.<para/>
        /// Default is online (false)
        /// </summary>
        protected bool isOfflineInstrument;

        #region DoTriggeredWork, TriggerIntervalIsStarted, TriggerIntervalIsStopped, HandleXTriggerInStreamSettingsChanged, HandleProgressForTriggeredInstrument

        /// <summary>
        /// For triggered instruments this method is called at the begin of a trigger pair. This is the place where
        /// to adjust certain parameters like sampling rate in the ChannelSettings in a data source instrument (data source instruments
        /// can be triggered too!)
        /// </summary>
        /// <param name="id">
        /// Identifies the instance of xxxTriggerFactory, please see the read the instrument specific documentation to clarify the semantics
        /// of this identifier.
        /// </param>
        /// <param name="triggerTimeStamp">
        /// Timestamp (especially for start triggers) can be different from output timestamp of adjusted data samples.
        /// </param>
        /// <param name="intervalCurrentStart">
        /// Timestamp of the start of the trigger pair.
        /// </param>
        protected virtual void TriggerIntervalIsStarted(int id, long triggerTimeStamp, long intervalCurrentStart)
        {
        }

        /// <summary>
        /// For triggered instruments this method is called at the end of a trigger pair. This is the place where
        /// to adjust certain parameters that must be reset at the end of a trigger pair.
        /// </summary>
        /// <param name="id">
        /// Identifies the instance of xxxTriggerFactory, please see the read the instrument specific documentation to clarify the semantics
        /// of this identifier.
        /// </param>
        /// <param name="timeStamp">
        /// Timestamp (especially for stop triggers) can be different from output timestamp of adjusted data samples.
        /// </param>
        protected virtual void TriggerIntervalIsStopped(int id, long timeStamp)
        {
        }

        protected virtual void HandleStartTrigger(WorkingInterval wi)
        {
        }

        protected virtual void HandleStopTrigger(WorkingInterval wi)
        {
        }
        #endregion

        protected object lockAdvanceMinimalProgress;
        protected List<TriggeredDataQueue> triggeredDataQueues1;
        protected List<TriggeredDataQueue> triggeredDataQueues2;
        protected long recorderStartTime;
        protected long recorderStopTime;
        protected bool delayQueue;
        protected volatile bool IsAddToDataQueueAllowed;

        #region Add, Remove inout in and out ports
        protected void AddDataOutPort(StreamSettings streamSettings)
        {
            Ports.AddDataOutPort(this, EnPortMultiplicity.Multi, streamSettings);
            streamSettings.SetOwnPort(
                Ports.GetDataOutPort(streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
            streamSettings.SetOriginPort(Ports.GetDataOutPort(streamSettings.StreamID.StreamType,
                streamSettings.StreamID.SpecificType));
        }

        protected void RemoveDataOutPort(Port outPort)
        {
            Ports.RemoveDataOutPort(outPort);
        }

        protected void AddDataInPort(StreamSettings streamSettings)
        {
            AddDataInPort(streamSettings, EnPortMultiplicity.Single);
        }

        protected void AddDataInPort(StreamSettings streamSettings, EnPortMultiplicity multiplicity)
        {
            Ports.AddDataInPort(this, multiplicity, streamSettings);
            streamSettings.SetOwnPort(
                Ports.GetDataInPort(streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
        }

        protected void AddContinuousDataInPort(List<StreamSettings> streamSettings, EnPortMultiplicity multiplicity)
        {
            Ports.AddContinuousDataInPort(this, multiplicity, streamSettings);
            foreach (StreamSettings ss in streamSettings)
            {
                ss.SetOwnPort(Ports.GetDataInPort(ss.StreamID.StreamType, ss.StreamID.SpecificType));
            }
        }

        protected void AddTriggeredDataInPort(List<StreamSettings> streamSettings, EnPortMultiplicity multiplicity)
        {
            Ports.AddTriggeredDataInPort(this, multiplicity, streamSettings);
            foreach (StreamSettings ss in streamSettings)
            {
                ss.SetOwnPort(Ports.GetTriggeredDataInPort());
            }
        }

        protected void AddTriggerInPort(StreamSettings streamSettings, EnPortMultiplicity multiplicity)
        {
            Ports.AddTriggerInPort(this, streamSettings, multiplicity);
            streamSettings.SetOwnPort(Ports.GetTriggerInPort());
        }
        #endregion

        /// <summary>
        /// Used in StartDataProcessing and ResumeDataProcessing methods. Initializes a lot of variables
        /// and the consumerTask that is responsible for taking items from the ContinuousWorkItems queue and
        /// passing them to the DoContinuousWork() method.
        /// </summary>
        /// <param name="startQueue">Keeps the consumerTask in a blocked state</param>
        /// <param name="currentTimeStampInNanoSeconds">Needed for resuming, is taken as the minimalProgressGlobal
        /// to be sure that all queued items are taken out of the time interval phase </param>
        private void StartTaskQueueMethod(bool startQueue, long currentTimeStampInNanoSeconds)
        {
            // Creating the token source, the queue and the task handles under
            // lockAdvanceMinimalProgress keeps StartStopTriggerTask from reading half-initialized
            // trigger state while a resume re-runs this method.
            lock (lockAdvanceMinimalProgress)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                cancelToken = cts.Token;
            
                // Offline instruments get a bounded queue of 10 items, so producers block in Add
                // until the consumer takes packets. Online instruments get an unbounded queue and
                // never block on Add.
                ContinuousWorkItems = isOfflineInstrument
                    ? new BlockingCollection<DataEventArgs>(10)
                    : new BlockingCollection<DataEventArgs>();

                // Both background loops run only while this flag is true. It has to be set before
                // the tasks start, or they would end on their first check.
                consumeWorkRunning = true;

                // With startQueue false every OnEvtXxx method except OnEvtStopPacket drops its
                // packet, so nothing is queued until a later start sets the flag.
                IsAddToDataQueueAllowed = startQueue;


                // Triggered queues and interval handlers are emptied again on every start and
                // resume, so packets or triggers from an earlier run are never matched against the
                // new timestamps.
                if (triggeredDataQueues1 != null)
                {
                    foreach (TriggeredDataQueue tdq in triggeredDataQueues1)
                        tdq.ClearAllData();
                }
                if (triggeredDataQueues2 != null)
                {
                    foreach (TriggeredDataQueue tdq in triggeredDataQueues2)
                        tdq.ClearAllData();
                }

                TriggerIntervalHandlers1?.ForEach(TriggerIntervalHandler => TriggerIntervalHandler.Init());
                TriggerIntervalHandlers2?.ForEach(TriggerIntervalHandler => TriggerIntervalHandler.Init());
                TriggerIntervalHandlerStart?.Init();
                TriggerIntervalHandlerStop?.Init();

                // The MCRacks are not triggered ATM, so the Def Ex option does not work with the MCRacks.
                // Start and StopTime are set, because they are used at the end of data acquisition to set TimeboxDataTime.
                progressHandler.ResetProgressTimestamps(currentTimeStampInNanoSeconds / 1000);

                // Only the first TriggerSetup decides the wait flags, the recorder times and
                // delayQueue. Later entries in triggerSetups take part only in the per-index queue
                // and event routing.
                if (triggerSetups != null)
                {
                    // Stim-Stim
                    if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event)
                    {
                        waitForStartTrigger = false;
                        waitForStopTrigger = true;
                    }
                    else
                    {
                        waitForStartTrigger = true;
                        waitForStopTrigger = false;
                    }

                    if (IsRecorderEnabled())
                    {
                        if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event)
                        {
                            // recorderStartTime keeps the nanosecond timestamp without dividing,
                            // while StopTime is divided by 1000. StartStopTriggerTask compares
                            // these times against the minimal progress.
                            recorderStartTime = currentTimeStampInNanoSeconds;
                            recorderStopTime = recorderStartTime + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
                        }
                        else
                        {
                            // currentTimeStampInNanoSeconds is assigned by the recorder as the latest minimalProgress,
                            // eg. the VSync timestamp (at the beginning of data acquisition the recorders recordingTuples fire the VSync asap) 
                            recorderStartTime = currentTimeStampInNanoSeconds + triggerSetups.First().StartTriggerConfiguration.StartTime / 1000;
                            recorderStopTime = recorderStartTime + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
                        }
                    }
                    else
                    {
                        // A value of -1 means no timed start or stop. StartStopTriggerTask checks
                        // for -1 and never fires timer triggers in that case.
                        recorderStartTime = -1;
                        recorderStopTime = -1;
                    }

                    // The recorder is recognized only by the suffix of its unique name, so an
                    // instrument whose name ends in "Recorder" gets this queue delay.
                    if (ID.UniqueName.EndsWith("Recorder"))
                    {
                        // in triggered mode with external start trigger the queue has to be delayed until it is decided
                        // if the queue should start with or without preTrigger values
                        delayQueue = triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() != EnTriggerMode.Event ||
                                     triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() != EnTriggerMode.Event;
                    }
                }

                // in externally triggered mode the recorder doesn't deliver any progress events, so the minimalProgress
                // does not exist. If the recorder receives an external start trigger it will write the timestamp of the
                // trigger in this property, which will trigger the release of the queued data
                Interlocked.Exchange(ref minimalProgressGlobal, currentTimeStampInNanoSeconds / 1000);

                // The return comes after all state is reset but before any task starts. For an
                // offline instrument with no progress stream, consumerTask and
                // startStopTriggerTask are then left as they were.
                if (isOfflineInstrument && !progressHandler.DoesAnyStreamSendProgress())
                {
                    // If the instrument is an offline instrument, it is not sending any progress and should not take one if
                    // no data is there. However, recorders need to diferentiate between preTrigger, trigger and postTrigger data
                    // so they need to wait until start and stop times are known
                    return;
                }

                // For all types of instruments start the consumers task
                // Note:
                // http://blogs.msdn.com/b/pfxteam/archive/2010/10/20/9979014.aspx
                // "You should keep using Task.Factory.StartNew as the de facto task creation 
                // mechanism when you don't know what scheduler passed into StartNew should be."
                consumerTask = Task.Factory.StartNew(() => StartTaskQueueAwaiter(cancelToken));

                // TimerTask checks if it's possible to advance simulation time
                startStopTriggerTask = Task.Factory.StartNew(StartStopTriggerTask);
            }
        }

        /// <summary>
        /// This polling loop converts timer triggers and event start/stop triggers into
        /// HandleStartTrigger and HandleStopTrigger calls, judged against the minimal progress of
        /// all streams. It also publishes that progress in minimalProgressGlobal.
        /// </summary>
        private void StartStopTriggerTask()
        {
            // The loop ends when StopTaskQueueMethod clears consumeWorkRunning or completes the
            // queue. StopTaskQueueMethod waits on this task, so the loop must notice either
            // change.
            while (consumeWorkRunning && !ContinuousWorkItems.IsCompleted)
            {
                if (triggerSetups != null)
                {
                    // The same lock guards the resets in StartTaskQueueMethod and
                    // StopDataProcessing, so a stop cannot zero the progress while this pass is
                    // publishing a newer value.
                    lock (lockAdvanceMinimalProgress)
                    {
                        TriggerSetup start = triggerSetups.First();
                        long newMinimalProgress = progressHandler.GetMinimalProgress();
                        // A timer start fires once: waitForStartTrigger is cleared after the call.
                        // It fires only after the slowest stream's progress has reached
                        // recorderStartTime.
                        if (start.StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer && recorderStartTime != -1 && newMinimalProgress >= recorderStartTime &&
                            waitForStartTrigger)
                        {
                            WorkingInterval wi = new WorkingInterval
                            {
                                CurrentStart = recorderStartTime,
                                TriggerStart = recorderStartTime
                            };
                            // waitForStopTrigger is set before HandleStartTrigger and
                            // waitForStartTrigger is cleared after it, so during the override both
                            // flags are true.
                            waitForStopTrigger = true;
                            HandleStartTrigger(wi);
                            waitForStartTrigger = false;
                        }

                        // The stop check comes after the start check, so when progress jumps past
                        // both times in one pass, both triggers fire in start-then-stop order.
                        if (start.StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer && recorderStopTime != -1 && newMinimalProgress >= recorderStopTime &&
                            waitForStopTrigger)
                        {
                            WorkingInterval wi = new WorkingInterval
                            {
                                CurrentStart = recorderStopTime,
                                TriggerStart = recorderStopTime
                            };
                            waitForStopTrigger = false;
                            HandleStopTrigger(wi);
                        }

                        if (start.StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event)
                        {
                            FindDataPacketsForWorkingInterval(TriggerIntervalHandlerStart, newMinimalProgress);
                        }

                        if (start.StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event)
                        {
                            HandleTriggerStop(TriggerIntervalHandlerStop, newMinimalProgress);
                        }

                        // Publishing happens only when trigger setups exist. Without them
                        // minimalProgressGlobal keeps the value from StartTaskQueueMethod, and the
                        // consumer compares against that fixed value.
                        Interlocked.Exchange(ref minimalProgressGlobal, newMinimalProgress);
                    }
                }

                // The sleep is 50 ms when the queue is empty and 100 ms otherwise. The work done
                // in a pass is the same either way.
                if (ContinuousWorkItems.Count == 0)
                {
                    Thread.Sleep(ConsumerSleepTime);
                    continue;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Consumer loop. Each pass first drains the triggered queues up to the published progress,
        /// then takes at most one item from ContinuousWorkItems.
        /// </summary>
        private void StartTaskQueueAwaiter(CancellationToken cancelToken)
        {
            while (consumeWorkRunning && !ContinuousWorkItems.IsCompleted)
            {
                bool localDelayQueue = delayQueue;
                long minimalProgress;
                if (localDelayQueue)
                    minimalProgress = Interlocked.Read(ref minimalProgressGlobal) - 200000;
                else
                    minimalProgress = Interlocked.Read(ref minimalProgressGlobal);
                if (triggeredDataQueues1 != null)
                {
                    for (int i = 0; i < triggeredDataQueues1.Count; i++)
                    {
                        DoTriggeredWork(i, triggeredDataQueues1[i], TriggerIntervalHandlers1 != null && i < TriggerIntervalHandlers1.Count? TriggerIntervalHandlers1[i] : null, minimalProgress);
                        // triggeredDataQueues2 is indexed with the same i as triggeredDataQueues1,
                        // so both lists must be the same length whenever the first is non-null.
                        DoTriggeredWork(i, triggeredDataQueues2[i], TriggerIntervalHandlers2 != null && i < TriggerIntervalHandlers2.Count ? TriggerIntervalHandlers2[i] : null, minimalProgress);
                    }
                }
                if (ContinuousWorkItems.Count == 0)
                {
                    Thread.Sleep(ConsumerSleepTime);
                    continue;
                }
                DataEventArgs dargs = null;
                try
                {
                    if (delayQueue)
                    {
                        // In delay mode only the head packet is checked. While its timestamp is
                        // not below the threshold, dargs stays null and the loop sleeps, so every
                        // later packet waits behind it.
                        if (ContinuousWorkItems.First().GetTimestamp() < minimalProgress)
                            dargs = ContinuousWorkItems.Take(cancelToken);
                    }
                    else
                    {
                        dargs = ContinuousWorkItems.Take(cancelToken);
                    }
                }
                catch (InvalidOperationException e)
                {
                    Trace.TraceError("TaskQueue error: " + e.Message);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }

                // A stop packet whose stream is the first setup's EventStreamIDStart goes to
                // DoTriggeredWork with id 0. All other stop packets go to DoContinuousWork.
                if (dargs is StopPacketEventsArgs) //additional handling for triggered instruments
                {
                    if (triggerSetups != null)
                    {
                        if (dargs.StreamID.Equals(triggerSetups.First().TriggerConfig1.EventStreamIDStart))
                        {
                            DoTriggeredWork(0, dargs);
                        }
                        else
                        {
                            DoContinuousWork(dargs);
                        }
                    }
                    else
                    {
                        DoContinuousWork(dargs);
                    }
                }
                else if (dargs != null)
                {
                    DoContinuousWork(dargs);
                }
                else
                {
                    Thread.Sleep(ConsumerSleepTime);
                }
            }
        }

        /// <summary>
        /// Hands the packets of each completed working interval to DoTriggeredWork, framed by the
        /// interval start and stop callbacks. When no interval is complete, it drops data older
        /// than the largest pre-trigger window and reports progress.
        /// </summary>
        private void DoTriggeredWork(int id, TriggeredDataQueue triggeredDataQueue, TriggerIntervalHandler TriggerIntervalHandler, long minimalProgress)
        {
            if (!triggeredDataQueue.IsEmpty())
            {
                if (triggeredDataQueue.HasData())
                {
                    // highestTimeStamp is the largest PreTrigger over all handlers in both lists,
                    // not just this queue's handler. It sets how much history is kept. Example:
                    // progress 10,000 and PreTrigger 3,000 keep data from 7,000 on.
                    long highestTimeStamp = long.MinValue;
                    if (TriggerIntervalHandlers1 != null)
                        highestTimeStamp = TriggerIntervalHandlers1.Max(o => o.PreTrigger);
                    // A configuration whose trigger type gives no handler leaves its list empty.
                    if (TriggerIntervalHandlers2?.Count > 0)
                        highestTimeStamp = Math.Max(highestTimeStamp, TriggerIntervalHandlers2.Max(o => o.PreTrigger));

                    List<WorkingInterval> workingIntervals =
                        TriggerIntervalHandler?.GetIntervalsUpTo(minimalProgress);

                    if (workingIntervals != null && workingIntervals.Count > 0)
                    {
                        foreach (WorkingInterval wi in workingIntervals)
                        {
                            // Packets are fetched before TriggerIntervalIsStarted, so settings
                            // changed in that callback do not change which packets belong to the
                            // interval.
                            var dataPacketsInsideWI = triggeredDataQueue.GetDataPacketsFromTo(wi.CurrentStart, wi.CurrentStop);

                            // A value of -1 in TriggerStart or TriggerStop means the interval has
                            // no real trigger at that end, and the matching callback is skipped.
                            if (wi.TriggerStart != -1)
                            {
                                TriggerIntervalIsStarted(id, wi.TriggerStart, wi.CurrentStart);
                            }

                            foreach (var dataPacket in dataPacketsInsideWI.WithIndex())
                            {
                                DoTriggeredWork(id, dataPacket.Value);
                            }

                            if (wi.TriggerStop != -1)
                            {
                                TriggerIntervalIsStopped(id, wi.TriggerStop);
                            }
                        }

                        WorkingInterval lastWi = workingIntervals.Last();
                        // After intervals are processed the queue catches up only to the last
                        // interval's start, not its stop. Data from that start onward stays for
                        // the next pass.
                        triggeredDataQueue.CatchUp(lastWi.CurrentStart);
                        return;
                    }
                    // If highestTimeStamp stayed long.MinValue because both handler lists are
                    // null, this subtraction overflows in unchecked arithmetic.
                    triggeredDataQueue.CatchUp(minimalProgress - highestTimeStamp);
                    HandleProgressForTriggeredInstrument(minimalProgress - highestTimeStamp);
                }
            }
        }

        /// <summary>
        /// This method is used in a triggered instrument like heartstim, heartbeat, stimulation controller or in recorders
        /// to adjust the output of progress events (which is the only output of event streams from these instruments).
        /// Due to internally shifting of data Analysis and even more Visualization should always get notified about the new progress timestamps.
        /// </summary>
        /// <param name="progress">
        /// The local progress value stored in the instrument. The base method calculates this itself according to the rules above
        /// which need be considered in an implementation. So use the progress value to see what happens in a method empty modus.
        /// </param>
        protected virtual void HandleProgressForTriggeredInstrument(long progress)
        {

        }

        /// <summary>
        /// An event-triggered start sets waitForStopTrigger before HandleStartTrigger and clears
        /// waitForStartTrigger after it, the same order as the timer path.
        /// </summary>
        private void FindDataPacketsForWorkingInterval(TriggerIntervalHandler TriggerIntervalHandler, long minimalProgress)
        {
            WorkingInterval wi = TriggerIntervalHandler.FindTrigger(minimalProgress);
            if (wi != null)
            {
                // With a timer stop, the stop time is derived from the event's own timestamp plus
                // StopTime/1000. Other stop modes instead reset the stop handler so older stop
                // events do not end the new interval.
                if (triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer)
                {
                    recorderStartTime = wi.TriggerStart;
                    recorderStopTime =
                        wi.TriggerStart + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
                }
                else
                {
                    TriggerIntervalHandlerStop?.Reset();
                }

                waitForStopTrigger = true;
                HandleStartTrigger(wi);
                waitForStartTrigger = false;
            }
        }

        private void HandleTriggerStop(TriggerIntervalHandler TriggerIntervalHandler, long minimalProgress)
        {
            WorkingInterval wi = TriggerIntervalHandler.FindTrigger(minimalProgress);
            if (wi != null)
            {
                waitForStopTrigger = false;
                HandleStopTrigger(wi);
                // After an event stop the stage waits for a new start unless the start is
                // timer-driven. A timer start fires only once per start or resume.
                if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() != EnTriggerMode.Timer)
                {
                    waitForStartTrigger = true;
                }
            }
        }
        #region Start-, Stop-, Suspend- and Resume- DataProcessing
        /// <summary>
        /// Start data processing in an instrument
        /// 
        /// This is a generic implementation for the start data processing of an instrument.
        /// It will call the DoStartDataProcessing method to process the instrument specific start data processing method.
        /// </summary>
        /// <param name="args">wait time, optional start trigger or external trigger signal</param>
        /// <returns>Ok in case of success</returns>
        public ResultTuple StartDataProcessing(bool startQueue, StartDataProcessingEventArgs args)
        {
            // DebugPrint runs before DoStartDataProcessing, so the setups are printed even when
            // the start fails.
            triggerSetups?.ForEach(x => x?.DebugPrint());
            IsDataAcquisitionCanceled = false;
            ResultTuple tuple = DoStartDataProcessing(args);
            if (tuple.IsOK())
            {
                // Recorders always start with the queue open, overriding the caller's startQueue.
                // The resulting value is stored for ResumeDataProcessing.
                if (ID.UniqueName.EndsWith("Recorder"))
                    startQueue = true;
                // Start passes timestamp 0, so progress and minimalProgressGlobal begin at 0 until
                // progress events arrive.
                StartTaskQueueMethod(startQueue, 0);

                wasTaskQueueStarted = startQueue;
            }
            // On failure, isDataProcessingRunning becomes false and SuspendDataProcessing will do
            // nothing. wasTaskQueueStarted keeps its earlier value.
            isDataProcessingRunning = tuple.IsOK();
            isDataProcessingSuspended = false;

            return tuple;
        }

        /// <summary>
        /// Stops data processing in an instrument. 
        /// 
        /// This is a generic implementation for the stop of data processing in an instrument.
        /// It will call the DoStopDataProcessing method to process the instrument specific stop data processing method.
        /// </summary>
        /// <returns>Ok in case of success</returns>
        public ResultTuple StopDataProcessing(bool miniRecordingFinished)
        {
            ResultTuple tuple = DoStopDataProcessing(miniRecordingFinished);
            // The subclass stop runs before the consumer is stopped, so packets already in the
            // queue can still reach DoContinuousWork after DoStopDataProcessing has returned.
            StopTaskQueueMethod();
            lock (lockAdvanceMinimalProgress)
            {
                progressHandler.ResetProgressTimestamps();
                // Progress is zeroed only after both tasks have ended, so StartStopTriggerTask
                // cannot write a newer value afterwards.
                Interlocked.Exchange(ref minimalProgressGlobal, 0);
            }
            progressHandler.ResetStreamsFinished();
            return tuple;
        }


        /// <summary>
        /// This method is used in Analysermode to identify that instrument did finish it's work
        /// </summary>
        /// <returns></returns>
        public bool InstrumentFinishedInAnalyzerMode()
        {
            // Analyzer mode needs to know if an instrument did stop working
            // This is determined in the following:
            if (progressHandler.DoesAnyStreamSendProgress()) // As we have a progress on this instrument
            {
                // It's probable, but not reliable enough to rely on this feature
                if (progressHandler.StreamsFinished()) // Either check exactly the finished streams (by streams, not progresses,
                                                       // lead into problems if a progress is sent before last data packets have been send over ports)
                    return ContinuousWorkItems.Count == 0;
                // Or have to check if this instrument is finished
                return false;
            }
            return true; // Or its not.
        }

        /// <summary>
        /// Suspends data processing of the instrument at its next duty cycle. 
        /// The queue is completed, so data packets arriving while suspended are dropped, not
        /// collected for the resume. 
        /// <para/>
        /// "Suspend" is needed when the simulation starts. After preparation time for the simulation has past the consumerTask of the
        /// last listed instrument by
        /// unknown reasons may not be ready to accept items. During the simulation all queues must be empty at a certain time.
        /// Therefore the instrument sleeps until the last suspends as well (because all consumerTasks are blocked).
        /// After adjustment of simulation by the analyzer process all instruments are resumed by a ResumeDataProcessing command.
        /// </summary>
        /// <returns>
        /// <term>Ok</term> in case of success else an error code.
        /// </returns>
        public ResultTuple SuspendDataProcessing()
        {
            ResultTuple tuple = ResultTuple.CreateOkTuple();

            if (isDataProcessingRunning)
            {
                tuple = DoSuspendDataProcessing();
                // Suspend completes the current queue. ResumeDataProcessing builds a new empty
                // one, so anything still queued when the consumer exits is lost.
                StopTaskQueueMethod();
                isDataProcessingSuspended = true;
            }

            return tuple;
        }

        /// <summary>
        /// Stop the consumer task
        /// </summary>
        private void StopTaskQueueMethod()
        {
            // The flag is cleared before CompleteAdding, so both loops leave on their next check
            // even when the queue still holds items.
            consumeWorkRunning = false;
            ContinuousWorkItems?.CompleteAdding();

            try
            {
                if (consumerTask != null && !consumerTask.IsCompleted)
                {
                    // Wait blocks until the current DoContinuousWork call returns, so calling this
                    // from the consumer thread itself would deadlock.
                    consumerTask.Wait();
                }

                startStopTriggerTask?.Wait();
            }
            catch (AggregateException e) // Task will end (with exception) when no one is available to process queue, may be by device errors
            {
                Trace.TraceError("Task was probably ended because an exception was thrown, possibly in an instrument's DoContinuousWork(): " + e.Message);
            }
        }

        /// <summary>
        /// Continues with the execution of currently or last halted data processing. If instrument was not started
        /// or is currently not in halted state an error will be generated.
        /// </summary>
        /// <param name="currentTimeStampInNanoSeconds">current system timestamp that is used as a start time an especially
        /// current duty cycle starting time for huorecorders, which begin to record data.
        /// </param>
        /// <returns>
        /// <term>Ok</term> in case of success else an error code.
        /// </returns>
        public ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            ResultTuple tuple = ResultTuple.CreateOkTuple();

            if (isDataProcessingSuspended)
            {
                // The queue and tasks are rebuilt before DoResumeDataProcessing. If the subclass
                // resume fails, the tasks keep running while the stage still counts as suspended.
                StartTaskQueueMethod(wasTaskQueueStarted, currentTimeStampInNanoSeconds);

                tuple = DoResumeDataProcessing(currentTimeStampInNanoSeconds);

                if (tuple.IsOK())
                {
                    isDataProcessingSuspended = false;
                }
            }
            return tuple;
        }


        #endregion



        #region Data and timestamp events


        public void OnEvtData(DataEventArgs dataEventArgs)
        {
            // Packets arriving before start, while startQueue is false or after cancellation are
            // dropped, not buffered.
            if (!IsAddToDataQueueAllowed)
                return;

            if (triggerSetups == null)
            {
                if (ContinuousWorkItems.IsAddingCompleted == false)
                    ContinuousWorkItems.Add(dataEventArgs);
                return;
            }

            // One packet can go to several places, once per matching setup: a triggered queue 1
            // (timer mode), a triggered queue 2 (event mode) and the continuous queue. It may be
            // added to ContinuousWorkItems more than once.
            for (int i = 0; i < triggerSetups.Count; i++)
            {
                bool isTrigger1, isTrigger2;
                if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Timer)
                {
                    if (triggerSetups[i].IsTriggeredStreamID(dataEventArgs.StreamID, out isTrigger1, out isTrigger2))
                    {
                        if (isTrigger1)
                            triggeredDataQueues1?[i].AddData(dataEventArgs.StreamID, dataEventArgs);
                    }
                }
                if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event &&
                    triggerSetups[i].IsTriggeredStreamID(dataEventArgs.StreamID, out isTrigger1, out isTrigger2))
                {
                    if (isTrigger2)
                        triggeredDataQueues2?[i].AddData(dataEventArgs.StreamID, dataEventArgs);
                }

                // IsAddingCompleted is checked here as in the no-setup path above. Add after
                // CompleteAdding throws InvalidOperationException in the caller.
                if (triggerSetups[i].IsContinuousStream(dataEventArgs.StreamID) &&
                    ContinuousWorkItems.IsAddingCompleted == false)
                {
                    ContinuousWorkItems.Add(dataEventArgs);
                }
            }
        }

        public void OnEvtStopPacket(StopPacketEventsArgs stopPacketEventsArgs)
        {
            // Stop packets bypass IsAddToDataQueueAllowed, so they are queued even after
            // cancellation or when the queue was never opened.
            ContinuousWorkItems.Add(stopPacketEventsArgs);
        }

        public void OnEvtSpikeTimestamps(SpikeTimestampsEventArgs spikeTimestampsEventArgs)
        {
            if (!IsAddToDataQueueAllowed)
                return;


            if (triggerSetups == null)
            {
                if (ContinuousWorkItems.IsAddingCompleted == false)
                    ContinuousWorkItems.Add(spikeTimestampsEventArgs);
                return;
            }

            for (int i = 0; i < triggerSetups.Count; i++)
            {
                bool isTrigger1, isTrigger2;
                if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Timer)
                {
                    if (triggerSetups[i].IsTriggeredStreamID(spikeTimestampsEventArgs.StreamID, out isTrigger1, out isTrigger2))
                    {
                        if (isTrigger1)
                            triggeredDataQueues1?[i].AddData(spikeTimestampsEventArgs.StreamID, spikeTimestampsEventArgs);
                    }
                }
                if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event &&
                    triggerSetups[i].IsTriggeredStreamID(spikeTimestampsEventArgs.StreamID, out isTrigger1, out isTrigger2))
                {
                    if (isTrigger2)
                        triggeredDataQueues2?[i].AddData(spikeTimestampsEventArgs.StreamID, spikeTimestampsEventArgs);
                }

                if (triggerSetups[i].IsContinuousStream(spikeTimestampsEventArgs.StreamID) &&
                    ContinuousWorkItems.IsAddingCompleted == false)
                {
                    ContinuousWorkItems.Add(spikeTimestampsEventArgs);
                }
            }
        }

        public void OnEvtHeartbeatTimestamps(HeartbeatTimestampsEventArgs heartbeatTimestampsEventArgs)
        {
            if (!IsAddToDataQueueAllowed)
                return;
            if (triggerSetups == null)
            {
                if (ContinuousWorkItems.IsAddingCompleted == false)
                    ContinuousWorkItems.Add(heartbeatTimestampsEventArgs);
                return;
            }

            for (int i = 0; i < triggerSetups.Count; i++)
            {
                bool isTrigger1, isTrigger2;
                if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Timer)
                {
                    if (triggerSetups[i].IsTriggeredStreamID(heartbeatTimestampsEventArgs.StreamID, out isTrigger1, out isTrigger2))
                    {
                        if (isTrigger1)
                            triggeredDataQueues1?[i].AddData(heartbeatTimestampsEventArgs.StreamID, heartbeatTimestampsEventArgs);
                    }
                }
                if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event &&
                    triggerSetups[i].IsTriggeredStreamID(heartbeatTimestampsEventArgs.StreamID, out isTrigger1, out isTrigger2))
                {
                    if (isTrigger2)
                        triggeredDataQueues2?[i].AddData(heartbeatTimestampsEventArgs.StreamID, heartbeatTimestampsEventArgs);
                }

                if (triggerSetups[i].IsContinuousStream(heartbeatTimestampsEventArgs.StreamID) &&
                    ContinuousWorkItems.IsAddingCompleted == false)
                {
                    ContinuousWorkItems.Add(heartbeatTimestampsEventArgs);
                }
            }
        }

        public void OnEvtTimestamps(EventTimestampsEventArgs eventTimestampsEventArgs)
        {
            if (!IsAddToDataQueueAllowed)
                return;

            if (ContinuousWorkItems.IsAddingCompleted == false)
                ContinuousWorkItems.Add(eventTimestampsEventArgs);
        }

        /// <summary>
        /// This event is used to transmit a DataSegment with it's Timestamp and id.
        /// The timestamp in the eventargs correspondes to the timestamp of the first sample of the data segment.
        /// The id transmitted correspondes to the element serial number withhin the schema.
        /// We can use the id (which is zero based) to identify the element in the schema.
        /// </summary>
        /// <param name="dataSegmentEventArgs"></param>
        public void OnEvtDataSegment(DataSegmentEventArgs dataSegmentEventArgs)
        {
            if (!IsAddToDataQueueAllowed)
                return;

            if (ContinuousWorkItems.IsAddingCompleted == false)
                ContinuousWorkItems.Add(dataSegmentEventArgs);
        }

        /// <summary>
        /// This event is used to transmit Sweeps out of inputstream data at idle mode.
        /// The timestamp correspondes to the timestamp of the first sample of the last complete data sweep 
        /// The id transmitted is the element serial number that causes the sweeps to be calculated.
        /// </summary>
        /// <param name="dataSweepsEventArgs"></param>
        public void OnEvtDataSweeps(DataSweepsEventArgs dataSweepsEventArgs)
        {
            if (!IsAddToDataQueueAllowed)
                return;

            if (ContinuousWorkItems.IsAddingCompleted == false)
                ContinuousWorkItems.Add(dataSweepsEventArgs);
        }

        public void OnEvtDataAverage(DataAverageEventArgs dataAverageEventArgs)
        {
            if (!IsAddToDataQueueAllowed)
                return;

            if (ContinuousWorkItems.IsAddingCompleted == false)
                ContinuousWorkItems.Add(dataAverageEventArgs);
        }

        /// <summary>
        /// triggered instruments evaluate this event.
        /// </summary>
        /// <param name="args"></param>
        public void OnEvtTriggerEvent(TriggerEventArgs args)
        {
            if (triggerSetups == null)
            {
                return;
            }
            // syncLockEvents serializes trigger arrivals from different producers into the
            // interval handlers. The consumer and trigger tasks read the handlers without this
            // lock.
            lock (syncLockEvents)
            {
                for (int i = 0; i < triggerSetups.Count; i++)
                {
                    bool isTrigger1, isTrigger2;
                    if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Timer)
                    {
                        if (triggerSetups[i]
                            .IsTrigger(args.StreamID, args.EventID, out isTrigger1, out isTrigger2))
                        {
                            if (isTrigger1)
                            {
                                // TriggerIntervalHandlers1 and 2 are indexed per setup without a
                                // null check, so in timer or event mode they must hold an entry
                                // for every setup.
                                TriggerIntervalHandlers1[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                            }

                            if (isTrigger2)
                            {
                                TriggerIntervalHandlers2[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                            }
                        }
                    }

                    if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event &&
                        triggerSetups[i].IsTrigger(args.StreamID, args.EventID, out isTrigger1, out isTrigger2))
                    {
                        if (isTrigger1)
                        {
                            TriggerIntervalHandlers1[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                        }

                        if (isTrigger2)
                        {
                            TriggerIntervalHandlers2[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                        }
                    }

                    if (triggerSetups[i].StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event &&
                        triggerSetups[i].IsStartTriggerStreamID(args.StreamID, args.EventID))
                    {
                        TriggerIntervalHandlerStart.AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                    }

                    if (triggerSetups[i].StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event &&
                        triggerSetups[i].IsStopTriggerStreamID(args.StreamID, args.EventID))
                    {
                        TriggerIntervalHandlerStop.AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                    }
                }
            }
        }


        public void OnEvtFirstData(ProgressEventArgs progressEventArgs)
        {
            HandleEvtFirstData(progressEventArgs);
        }

        /// <summary>
        /// Default empty virtual method
        /// </summary>
        protected virtual void HandleEvtFirstData(ProgressEventArgs progressEventArgs)
        { }


        public void OnEvtProgress(ProgressEventArgs progressEventArgs)
        {
            // Progress is recorded before the subclass hook, so HandleEvtProgress already sees the
            // new minimum.
            progressHandler.SetProgress(progressEventArgs);

            HandleEvtProgress(progressEventArgs);
        }

        /// <summary>
        /// This method is called after the progress handler has been updated with the new progress.
        /// </summary>
        /// <param name="progressEventArgs"></param>
        protected virtual void HandleEvtProgress(ProgressEventArgs progressEventArgs)
        {
        }


        

        public void OnEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            HandleEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }

        protected virtual void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        { }
        #endregion

        

       

        public virtual void HandleTriggerInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize, DeviceID deviceID)
        {
            notifyOutPorts = false;
        }





        #region Acquisition

        public virtual void HandleDataAcquisitionCanceled(DataOutPort.EnCancelReason cancelReason)
        {
            IsDataAcquisitionCanceled = true;
            IsAddToDataQueueAllowed = false;
            // Draining through the count rather than replacing the queue leaves the consumer task
            // running on an empty queue. It is not stopped here.
            while (ContinuousWorkItems.Count > 0)
            { 
                ContinuousWorkItems.TryTake(out DataEventArgs _);
            }
        }


        public bool IsDataQueueEmpty()
        {
            return ContinuousWorkItems.Count == 0;
        }



        #endregion

        #region Explorer

        public void HandleAddedDataInPortConnection(StreamSettings inPortStreamSettings)
        {
            return;
        }

        public void HandleRemovedDataInPortConnection(StreamSettings streamSettings)
        {
            return;
        }


        public void OnEvtExplorerData(DataEventArgs dataEventArgs)
        {
            HandleExplorerDataPacket(dataEventArgs);
        }

        public void OnEvtExplorerStarted(long startTime)
        {
            HandleExplorerStarted(startTime);
        }

        public void OnEvtExplorerFinished()
        {
            HandleExplorerFinished();
        }

        protected virtual void HandleExplorerStarted(long startTime)
        {
            return;
        }

        protected virtual void HandleExplorerFinished()
        {
            return;
        }

        protected virtual void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        { }
        #endregion

        /// <summary>
        /// To make running recorders get their timestamps, Archon needs to know which instruments are running.
        /// This check is made via Port.Dependson Instrument.
        /// But usually the base class will simply return false, because most instruments are not recorders.
        /// </summary>
        /// <returns>true if the instrument is a recorder in the first place.</returns>
        protected virtual bool IsRecorderEnabled()
        {
            return false;
        }
    }
}
