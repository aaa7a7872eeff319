/*
 * Sorts one block of raw samples, keyed by hardware channel, into per-kind dictionaries of
 * DataChunk objects and raises one data event per non-empty kind, each covering the block's time
 * window. There are two paths over the same fields. The W2100 path maps hardware channels through
 * w2100ChannelDictionary, holds data events back while the wireless headstages are not awake, and
 * steps the suspend, warm-up and resume cycle. The path for other devices can measure and subtract
 * per-channel offsets, and ends an MEA2100 LP mini recording after a set duration. Both paths
 * advance timeStampRecording by the block duration (the W2100 path only for blocks carrying
 * quality data), raise a segment tick, and then, under syncLock, act on new-recording or stop
 * requests.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Branelor.DataStream;
using Branelor.Tools;
using Branelor.Usb;

namespace JaldeVia
{
    public partial class DataSource : IDisposable
    {
        /// <summary>
        /// Runs once per incoming block; sender is not read. The block must hold at least one
        /// channel, because the first key's array length sets the duration used for every channel.
        /// </summary>
        private void SendRawData(object sender, Dictionary<int, int[]> block)
        {
            // Everything up to the return at the end of this branch is the W2100 path; other
            // devices fall through to the code below it.
            if (DeviceID.IsW2100Device())
            {
                // New dictionaries are made for each block, so packets raised for earlier blocks
                // keep their own contents and are not cleared or overwritten by this one.
                meaDataI = new Dictionary<int, DataChunk<int>>();
                auxiliaryDataI = new Dictionary<int, DataChunk<int>>();
                digitalDataI = new Dictionary<int, DataChunk<int>>();
                stgDataI = new Dictionary<int, DataChunk<int>>();
                qualityDataI = new Dictionary<int, DataChunk<int>>();
                gyroDataI = new Dictionary<int, DataChunk<int>>();
                accDataI = new Dictionary<int, DataChunk<int>>();
                optoStimCurrentDataI = new Dictionary<int, DataChunk<int>>();
                feedbackDataI = new Dictionary<int, DataChunk<int>>();

                // True while the headstages are sleeping or warming up. It gates the data events
                // below, but the quality bookkeeping and the timestamp logic still run. The
                // IsW2100Device test here and on the next lines is always true inside this branch,
                // so cgs is always w2100AdcChannelGroups.
                bool wirelessNotAwake = DeviceID.IsW2100Device() && wirelessWakingState != EnWirelessWakingState.Awake;

                AdcChannelGroups cgs = DeviceID.IsW2100Device() ? w2100AdcChannelGroups : AdcChannelGroups;

                foreach (var kvp in block)
                {
                    // key: HwChannel
                    // value: sampleValues
                    var hwChannel = kvp.Key;
                    // The indexer requires every key of the block to be in w2100ChannelDictionary
                    // and throws otherwise. The mapped number is both the dictionary key and the
                    // chunk ID, so two hardware channels of one group mapping to the same number
                    // would make Add throw.
                    var adcChannel = DeviceID.IsW2100Device() ? w2100ChannelDictionary[kvp.Key] : kvp.Key;
                    // when w2100 does the mapping, we use the same  channel number to have the same one in the same recording
                    var branelorChannel = adcChannel;

                    // The else-if chain puts each channel into the first group that matches, in
                    // this order, and drops a channel that matches none. Electrode and analog
                    // membership is tested with ContainsChannel; the remaining groups are tested
                    // with IsChannelEnabled instead.
                    if (cgs.ElectrodeChannelGroup.ContainsChannel(hwChannel))
                    {
                        // Array.ConvertAll allocates a new array, so this chunk holds a copy and
                        // later changes to the block's array do not reach it. The same holds for
                        // the analog, digital, STG and quality chunks.
                        var values = Array.ConvertAll(kvp.Value, new Converter<int, int>(PassElectrodeSample));
                        meaDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, values));
                    }
                    else if (cgs.AnalogChannelGroup.ContainsChannel(hwChannel))
                    {
                        var values = Array.ConvertAll(kvp.Value, new Converter<int, int>(PassAnalogSample));
                        auxiliaryDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, values));
                    }
                    else if (cgs.DigitalChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        var values = Array.ConvertAll(kvp.Value, v => v);
                        digitalDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, values));
                    }
                    else if (cgs.StgChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        var values = Array.ConvertAll(kvp.Value, v => v);
                        stgDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, values));
                    }
                    else if (cgs.QualityChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        var values = Array.ConvertAll(kvp.Value, v => v);
                        qualityDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, values));
                    }
                    else if (cgs.GyroChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        // Gyro, accelerometer, opto-stim and feedback chunks wrap the block's own
                        // array without copying.
                        gyroDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, kvp.Value));
                    }
                    else if (cgs.AccChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        accDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, kvp.Value));
                    }
                    else if (cgs.OptoStimChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        optoStimCurrentDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, kvp.Value));
                    }
                    else if (cgs.FeedbackChannelGroup.IsChannelEnabled(hwChannel))
                    {
                        feedbackDataI.Add(adcChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, kvp.Value));
                    }
                }

                // Clearing and then re-arming gives a one-block window. A request through
                // measureOffsetOn turns measureOffset on at the end of this call, the next call
                // sees it set, and the end of that call clears it. This path only steps the flags;
                // offsets are measured in the other path.
                if (measureOffset)
                {
                    measureOffset = false;
                }

                if (measureOffsetOn)
                {
                    measureOffset = true;
                    measureOffsetOn = false;
                }

                // This is the block duration in microseconds, taken from the first channel's
                // sample count. For example, 100 samples at a TickInMicroSec of 50 give 5000. An
                // empty block throws here.
                elapsedTime = Property.TickInMicroSec * block[block.Keys.ToList()[0]].Length;

                // dispatch the events
                // Since we are using continuous time clock channels, we perform the
                // .NET event methods here.
                if (!wirelessNotAwake)
                {
                    // Each packet spans timeStampRecording to timeStampRecording plus elapsedTime.
                    // CheckTimeStampInSequence gets the new start and the stored previous start
                    // for this kind; the stored value is replaced only after that call, so it
                    // always sees the prior delivered block. The dataSended slot marks the kind as
                    // delivered in the current segment.
                    if ((EvtElectrodeChannelDataI != null) && (meaDataI.Count > 0))
                    {
                        // Traces each chunk's ID and timestamp only while acquisition is on.
                        // Debug.WriteLine output appears only in builds with DEBUG defined.
                        if (IsDataAcquisitionOn)
                            foreach (var dc in this.meaDataI.Values) { Debug.WriteLine($"{dc.ID} : {dc.TimeStamp}"); }
                        EvtElectrodeChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, meaDataI)));
                        CheckTimeStampInSequence(timeStampRecording, prevTimeStampElectrodes);
                        prevTimeStampElectrodes = timeStampRecording;
                        dataSended[0] = true;
                    }

                    if ((EvtAuxiliaryChannelDataI != null) && (auxiliaryDataI.Count > 0))
                    {
                        if (IsDataAcquisitionOn)
                            foreach (var dc in this.auxiliaryDataI.Values) { Debug.WriteLine($"{dc.ID} : {dc.TimeStamp}"); }
                        EvtAuxiliaryChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, auxiliaryDataI)));
                        dataSended[1] = true;
                    }

                    if ((EvtDigitalChannelDataI != null) && (digitalDataI.Count > 0))
                    {
                        if (IsDataAcquisitionOn)
                            foreach (var dc in this.digitalDataI.Values) { Debug.WriteLine($"{dc.ID} : {dc.TimeStamp}"); }
                        EvtDigitalChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, digitalDataI)));
                        CheckTimeStampInSequence(timeStampRecording, prevTimeStampDigital);
                        prevTimeStampDigital = timeStampRecording;
                        dataSended[2] = true;
                    }

                    // Feedback, gyro, accelerometer and opto-stim events get no sequence check and
                    // no dataSended slot.
                    if ((EvtFeedbackChannelDataI != null) && (feedbackDataI.Count > 0))
                    {
                        EvtFeedbackChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, feedbackDataI)));
                    }

                    if ((EvtStgStatusChannelDataI != null) && (stgDataI.Count > 0))
                    {
                        if (IsDataAcquisitionOn)
                            foreach (var dc in this.stgDataI.Values) { Debug.WriteLine($"{dc.ID} : {dc.TimeStamp}"); }
                        EvtStgStatusChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, stgDataI)));
                        dataSended[3] = true;
                    }

                    if ((EvtGyroChannelDataI != null) && (gyroDataI.Count > 0))
                    {
                        EvtGyroChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, gyroDataI)));
                    }

                    if ((EvtAccChannelDataI != null) && (accDataI.Count > 0))
                    {
                        EvtAccChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, accDataI)));
                    }

                    if ((EvtOptoStimCurrentChannelDataI != null) && (optoStimCurrentDataI.Count > 0))
                    {
                        EvtOptoStimCurrentChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, optoStimCurrentDataI)));
                    }
                }

                // Quality data is handled outside the awake gate. While the headstages are not
                // awake only the event itself is suppressed; the sequence check,
                // prevTimeStampQuality and dataSended[4] are still updated.
                if ((EvtQualityChannelDataI != null) && (qualityDataI.Count > 0))
                {
                    if (IsDataAcquisitionOn)
                        foreach (DataChunk<int> dc in this.qualityDataI.Values) { Debug.WriteLine($"{dc.ID} : {dc.TimeStamp}"); }
                    if (!wirelessNotAwake)
                        EvtQualityChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, qualityDataI)));
                    CheckTimeStampInSequence(timeStampRecording, prevTimeStampQuality);
                    prevTimeStampQuality = timeStampRecording;
                    dataSended[4] = true;
                }

                // Inside this branch the first test is always false, so the clock advance, segment
                // tick and suspend logic run only for blocks that carry quality data. For example,
                // block A with only electrode data and block B with electrode and quality data,
                // both starting at 1000, are both stamped 1000, and the clock moves on only after
                // B.
                if (!DeviceID.IsW2100Device() || qualityDataI.Count > 0)
                {
                    // A flag set on a block without quality data stays set until the next block
                    // that carries quality data clears it here.
                    for (int ii = 0; ii < 5; ii++)
                        dataSended[ii] = false;

                    timeStampRecording += elapsedTime;

                    // oldTimeStampRecording keeps the advanced value; unlike timeStampRecording,
                    // it is not reset to zero by the new-recording request below.
                    oldTimeStampRecording = timeStampRecording;

                    EvtDataSegmentTick?.Invoke(new SegmentTickEventArgs(timeStampRecording));

                    // suspend mode stuff
                    if (DeviceID.IsW2100Device() && W2100Settings.SuspendModeEnabled)
                    {
                        if ((wirelessWakingState == EnWirelessWakingState.Awake) && (timeStampRecording >= timeStampWirelessDoSuspend))
                        {
                            // Only headstages marked W2100Selected are sent to sleep, addressed by
                            // their time slot numbers.
                            List<int> timeslots = new List<int>();
                            foreach (var setting in W2100Settings.Settings.Values)
                            {
                                if (setting.W2100Selected) // need only selected ones 
                                {
                                    timeslots.Add(setting.W2100TimeSlotNumber);
                                }

                            }
                            // With 12,000,000 microseconds left before warm-up, the headstages are
                            // asked to stay inactive for 10,000,000; the cast to long drops any
                            // fraction.
                            long timeAvailable = (long)((timeStampWirelessDoWarmUp - timeStampRecording) / 1.2); // we extend the safety duration because suspending takes some time
                            // Only a successful call moves the state to Sleeping and raises
                            // Suspended. On failure the state stays Awake, and the request is
                            // repeated on the next advancing segment because the time condition
                            // still holds.
                            if (SetW2100HeadstagesForCertainTimeInactiveSamplingState(timeslots.ToArray(), timeAvailable).IsOK()) // put everybody to sleep
                            {
                                wirelessWakingState = EnWirelessWakingState.Sleeping;

                                EvtState?.Invoke(this, new StateEventArgs(EnState.Suspended, timeStampRecording, EnReasonForStop.Unknown));
                            }
                        }
                        else if ((wirelessWakingState == EnWirelessWakingState.Sleeping) && (timeStampRecording % SuspendModeSettlingTimeAfterSleepAt1HzHighPass == 0)
                            && ((timeStampWirelessDoWarmUp - timeStampRecording) > 10000000)) // minimum duration of lowpower mode is at 10 seconds
                        {
                            // the heasdstage can wake up on its own
                            // in this case we want to put it to sleep again
                            GetWpaConnectionState(out var connectionStates);
                            // The connection state array is indexed by time slot, so each slot
                            // found in Standby is sent back to sleep for the recomputed remaining
                            // time. The result of that call is not checked and the state stays
                            // Sleeping. This only runs when the timestamp is an exact multiple of
                            // SuspendModeSettlingTimeAfterSleepAt1HzHighPass.
                            if (connectionStates.Contains(EnWpaConnectionState.Standby))
                            {
                                List<int> timeslots = new List<int>();
                                for (int timeSlot = 0; timeSlot < connectionStates.Length; timeSlot++)
                                    if (connectionStates[timeSlot] == EnWpaConnectionState.Standby)
                                        timeslots.Add(timeSlot);
                                long timeAvailable = (long)((timeStampWirelessDoWarmUp - timeStampRecording) / 1.2); // we extend the safety duration because suspending takes some time
                                SetW2100HeadstagesForCertainTimeInactiveSamplingState(timeslots.ToArray(), timeAvailable);   // put everybody to sleep
                            }
                        }

                        // This is a separate if rather than else-if, so the warm-up check also
                        // runs in the same call that just entered Sleeping.
                        if ((wirelessWakingState == EnWirelessWakingState.Sleeping) && (timeStampRecording >= timeStampWirelessDoWarmUp))
                        {
                            EnterActiveState(); // one last try 

                            EvtState?.Invoke(this, new StateEventArgs(EnState.StartUpAfterSuspend, timeStampRecording, EnReasonForStop.Unknown));

                            try
                            {
                                // Sampling is switched on for slots 0 to
                                // MaxTimeSlotNrForW2100MultiHeadstageMode minus one in
                                // multi-headstage mode, and for slot 0 otherwise. A
                                // CUsbExceptionNet skips the remaining slots and is swallowed, and
                                // the state still moves to WarmingUp.
                                CW2100_FunctionNet W2100_Function = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
                                int maxHeadstages = W2100Settings.MultiHeadstageMode ? MaxTimeSlotNrForW2100MultiHeadstageMode : 1;
                                for (ushort i = 0; i < maxHeadstages; i++)
                                {
                                    W2100_Function.SetHeadstageSamplingActive(true, i);
                                }
                            }
                            catch (CUsbExceptionNet)
                            {
                            }

                            wirelessWakingState = EnWirelessWakingState.WarmingUp;
                        }
                        if ((wirelessWakingState == EnWirelessWakingState.WarmingUp) && (timeStampRecording >= timeStampWirelessDoDacqStart))
                        {
                            EnterActiveState(); // one last try BEFORE datastream starts

                            // Resumed is raised only after the time table is reset and the state
                            // is Awake. Because wirelessNotAwake was fixed at the start of the
                            // call, data events come back from the next block on.
                            ResetTimeTable(timeStampRecording);

                            wirelessWakingState = EnWirelessWakingState.Awake;

                            EvtState?.Invoke(this, new StateEventArgs(EnState.Resumed, timeStampRecording, EnReasonForStop.Unknown));
                        }
                    }
                }

                // Requests are consumed here, after the block has been delivered and the clock
                // advanced. A new-recording request reports the current timestamp, restarts the
                // clock at zero and returns, so a stop requested at the same moment is handled on
                // a later call.
                lock (syncLock)
                {
                    if (syncNextRecording)
                    {
                        EvtState?.Invoke(this, new StateEventArgs(EnState.NewRecording, timeStampRecording, EnReasonForStop.Unknown));
                        timeStampRecording = 0;
                        syncNextRecording = false;
                        return;
                    }

                    if (synchStop)
                    {
                        EvtState?.Invoke(this, new StateEventArgs(EnState.Stopped, timeStampRecording, EnReasonForStop.Unknown));

                        // Clearing run is the stop signal. Stopped carries the timestamp as it
                        // stands after this block.
                        run = false;
                        synchStop = false;
                    }
                }
                return;
            }

            // For an MEA2100 LP with suspend mode, recording time is capped at
            // SuspendModeAcqDuration seconds; a duration of 5 gives a limit of 5,000,000
            // microseconds. Hitting the limit exactly breaks dataQueueI and reports the mini
            // recording as finished, and any block past it is discarded. Both returns come before
            // the clock advance, so the timestamp stays at the value that triggered them.
            if (DeviceID.IsMea2100LpDevice())
            {
                if (Me2100Settings.SuspendModeEnabled)
                {
                    if (timeStampRecording == Me2100Settings.SuspendModeAcqDuration * 1000000L)
                    {
                        dataQueueI.Break();

                        EvtMiniRecordingFinished?.Invoke();

                        return;
                    }
                    if (timeStampRecording > Me2100Settings.SuspendModeAcqDuration * 1000000L)
                    {
                        return;
                    }
                }
            }
            // This path keys every chunk by its unchanged hardware channel and passes the block's
            // arrays without copying. The offset correction below therefore changes the caller's
            // arrays as well as the chunks.
            meaDataI = new Dictionary<int, DataChunk<int>>();
            auxiliaryDataI = new Dictionary<int, DataChunk<int>>();
            digitalDataI = new Dictionary<int, DataChunk<int>>();
            feedbackDataI = new Dictionary<int, DataChunk<int>>();
            stgDataI = new Dictionary<int, DataChunk<int>>();
            scuDataI = new Dictionary<int, DataChunk<int>>();
            peltavikDataI = new Dictionary<int, DataChunk<int>>();

            foreach (var kvp in block)
            {
                var hwChannel = kvp.Key;

                var branelorChannel = hwChannel;

                // While measureOffset is on for this one block, each channel's offset becomes the
                // truncated mean of its samples, summed in a long to avoid int overflow. For
                // example, samples 10, 11 and 13 give 34 / 3 = 11. A channel with no samples
                // throws DivideByZeroException. Offsets are stored for every channel in the block,
                // whatever group it falls into.
                if (measureOffset)
                {
                    long sum = 0;
                    foreach (int sample in kvp.Value)
                    {
                        sum += sample;
                    }

                    offsets[hwChannel] = (int)(sum / kvp.Value.Length);
                }

                // Correction runs after measurement, so the measuring block already gets its fresh
                // offset applied. The offset is cast to ushort before subtracting: an offset of
                // 100 turns a sample of 32868 into 32768, while an offset of -1 becomes 65535.
                if (correctOffset)
                {
                    for (int ii = 0; ii < kvp.Value.Length; ii++)
                    {
                        int sampleOffsetCorrected = kvp.Value[ii] - (ushort)offsets[hwChannel];
                        kvp.Value[ii] = sampleOffsetCorrected;
                    }
                }
                // The same first-match rule applies here, with every group tested by
                // ContainsChannel. The order is electrode, analog, digital, feedback, STG, SCU,
                // and channels in none of them are dropped.
                if (AdcChannelGroups.ElectrodeChannelGroup.ContainsChannel(hwChannel))
                {
                    meaDataI.Add(hwChannel,
                                 new DataChunk<int>(branelorChannel, timeStampRecording,
                                                    false, kvp.Value));
                }
                else if (AdcChannelGroups.AnalogChannelGroup.ContainsChannel(hwChannel))
                {
                    auxiliaryDataI.Add(hwChannel, new DataChunk<int>(branelorChannel, timeStampRecording, false, kvp.Value));
                }
                else if (AdcChannelGroups.DigitalChannelGroup.ContainsChannel(hwChannel))
                {
                    digitalDataI.Add(hwChannel,
                                     new DataChunk<int>(branelorChannel, timeStampRecording,
                                                        false, kvp.Value));
                }
                else if (AdcChannelGroups.FeedbackChannelGroup.ContainsChannel(hwChannel))
                {
                    feedbackDataI.Add(hwChannel,
                                      new DataChunk<int>(branelorChannel, timeStampRecording,
                                                         false, kvp.Value));
                }
                else if (AdcChannelGroups.StgChannelGroup.ContainsChannel(hwChannel))
                {
                    stgDataI.Add(hwChannel,
                                 new DataChunk<int>(branelorChannel, timeStampRecording,
                                                    false, kvp.Value));

                }
                else if (AdcChannelGroups.ScuStgChannelGroup.ContainsChannel(hwChannel))
                {
                    scuDataI.Add(hwChannel,
                                 new DataChunk<int>(branelorChannel, timeStampRecording,
                                                    false, kvp.Value));

                }
            }

            // This is the same one-block offset handshake as in the W2100 path. Because it sits
            // after the loop, the block that saw measureOffset set has already measured its
            // offsets.
            if (measureOffset)
            {
                measureOffset = false;
            }

            if (measureOffsetOn)
            {
                measureOffset = true;
                measureOffsetOn = false;
            }

            // The same duration rule as the W2100 path applies, and an empty block throws here
            // too.
            elapsedTime = Property.TickInMicroSec * block[block.Keys.ToList()[0]].Length;

            // dispatch the events
            // Since we are using continuous time clock channels, we perform the
            // .NET event methods here.
            if ((EvtElectrodeChannelDataI != null) && (meaDataI.Count > 0))
            {
                EvtElectrodeChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, meaDataI)));
            }

            if ((EvtAuxiliaryChannelDataI != null) && (auxiliaryDataI.Count > 0))
            {
                EvtAuxiliaryChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, auxiliaryDataI)));
            }

            if ((EvtDigitalChannelDataI != null) && (digitalDataI.Count > 0))
            {
                EvtDigitalChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, digitalDataI)));
            }

            if ((EvtFeedbackChannelDataI != null) && (feedbackDataI.Count > 0))
            {
                EvtFeedbackChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, feedbackDataI)));
            }

            if ((EvtStgStatusChannelDataI != null) && (stgDataI.Count > 0))
            {
                EvtStgStatusChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, stgDataI)));
            }

            if ((EvtScuStatusChannelDataI != null) && (scuDataI.Count > 0))
            {
                EvtScuStatusChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, scuDataI)));
            }

            if ((EvtPeltavikQualityChannelDataI != null) && (peltavikDataI.Count > 0))
            {
                EvtPeltavikQualityChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(timeStampRecording, timeStampRecording + elapsedTime, peltavikDataI)));
            }

            timeStampRecording += elapsedTime;

            EvtDataSegmentTick?.Invoke(new SegmentTickEventArgs(timeStampRecording));

            // A pending new-recording request only returns here. This path raises no NewRecording
            // event and does not reset the timestamp, and a stop request waits while
            // syncNextRecording stays set.
            lock (syncLock)
            {
                if (syncNextRecording)
                {
                    return;
                }

                if (synchStop)
                {
                    EvtState?.Invoke(this,
                            new StateEventArgs(EnState.Stopped, timeStampRecording, EnReasonForStop.Unknown));

                    run = false;
                    synchStop = false;
                }
            }
        }

        /// <summary>
        /// Electrode and analog samples of the W2100 are passed on as they arrive.
        /// </summary>
        private static int PassElectrodeSample(int sample) => sample;

        /// <summary>
        /// This is an identity converter for Array.ConvertAll, so the chunk receives a new array
        /// rather than the block's own.
        /// </summary>
        private static int PassAnalogSample(int sample) => sample;

        /// <summary>
        /// Returns true when the channel is in the accelerometer, gyro or opto-stim group of the
        /// given set, tested with ContainsChannel. Any other channel, including electrode, analog
        /// and digital ones, gives false.
        /// </summary>
        bool IsChannelGroupEvent(AdcChannelGroups adcChannelGroups, int channelNumber)
        {
            if (adcChannelGroups.AccChannelGroup.ContainsChannel(channelNumber)) return true;
            if (adcChannelGroups.GyroChannelGroup.ContainsChannel(channelNumber)) return true;
            if (adcChannelGroups.OptoStimChannelGroup.ContainsChannel(channelNumber)) return true;

            return false;
        }
    }
}
