/*
 * Sorts each raw device packet into per-group integer chunks, raises the matching data events, and
 * moves the shared recording time stamp forward. That time stamp also drives a suspend and wake
 * cycle for W2100 headstages and the new-recording and stop requests, which are read under
 * syncLock. It also builds the list of sample rates and reads the hardware filter settings a
 * device offers. Filter queries wrap each device access in ConnectIfNecessary and
 * DisconnectIfNecessary, which hold testConnectLock between them, so the two must be called as a
 * pair on the same thread. GetSampleRates refreshes the offered rates, clamps the electrode rate,
 * and passes it to every physical unit factor set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using System.Timers;
using System.Diagnostics.CodeAnalysis;
using Usb = Branelor.Usb;

namespace JaldeVia
{
    /// <summary>
    /// Represents a measurement device.
    /// </summary>
    public partial class DataSource : IDisposable
    {
        /// <summary>
        /// The data argument maps channel numbers to raw 16-bit samples for one packet. The method
        /// sorts the channels into groups, raises one event per non-empty, subscribed group, and
        /// then advances the recording clock by the packet's duration.
        /// </summary>
        private void ProcessMeaData(object sender, Dictionary<int, ushort[]> data)
        {
            // Electrode, analog and digital dictionaries are replaced with new instances on every
            // call, so a subscriber that kept the previous packet's dictionary does not see it
            // refilled.
            this.meaDataI = new Dictionary<int, DataChunk<int>>();
            this.auxiliaryDataI = new Dictionary<int, DataChunk<int>>();
            this.digitalDataI = new Dictionary<int, DataChunk<int>>();

            // The property is read once, so every channel of this packet is classified against the
            // same group object.
            Branelor.DeviceTools.AdcChannelGroups adcChannelGroups = this.AdcChannelGroups;
            {
                foreach (KeyValuePair<int, ushort[]> channelData in data)
                {
                    // The channel number is used unchanged both as the dictionary key and as the
                    // chunk's channel number, so channels keep their device numbering inside each
                    // group.
                    int channel = channelData.Key;
                    int index = channel;
                    int localChannelNumber = index;

                    // Groups are tested in a fixed order and the first match wins, so a channel
                    // that appears in several groups lands only in the earliest. Electrode and
                    // analog membership uses ContainsChannel, the other groups use
                    // IsChannelEnabled, and a channel that matches none is dropped.
                    if (adcChannelGroups.ElectrodeChannelGroup.ContainsChannel(channel))
                    {
                        // Widening ushort to int keeps the range 0..65535 unchanged, so 65535
                        // stays 65535 rather than becoming -1. Every chunk is stamped with the
                        // packet's start time.
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.meaDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.AnalogChannelGroup.ContainsChannel(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.auxiliaryDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.DigitalChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.digitalDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.StgChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.stgDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.QualityChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.qualityDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.GyroChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.gyroDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.AccChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.accDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.OptoStimChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.optoStimCurrentDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                    else if (adcChannelGroups.FeedbackChannelGroup.IsChannelEnabled(channel))
                    {
                        int[] signedData = Array.ConvertAll(channelData.Value, element => (int)element);
                        this.feedbackDataI.Add(index, new DataChunk<int>(localChannelNumber, this.timeStampRecording, false, signedData));
                    }
                }
            }
            // Clearing before setting makes measureOffset true for exactly one packet. A request
            // in measureOffsetOn turns into measureOffset during this call, and the next call
            // clears it again unless a new request has arrived.
            if (this.measureOffset)
            {
                this.measureOffset = false;
            }
            if (this.measureOffsetOn)
            {
                this.measureOffset = true;
                this.measureOffsetOn = false;
            }

            // Gets the elapsed time of one data packet.
            this.elapsedTime = this.Property.TickInMicroSec * data[data.Keys.ToList()[0]].Length;
            // elapsedTime, computed just above from the first channel's sample count, sets each
            // packet's end stamp. For example, a TickInMicroSec of 50 and 2000 samples give
            // 100000, so a packet starting at 300000 spans 300000 to 400000. An empty data
            // dictionary makes that index lookup throw before any event fires.
            if (this.EvtElectrodeChannelDataI != null && this.meaDataI.Count > 0)
            {
                if (this.IsDataAcquisitionOn)
                {
                    foreach (DataChunk<int> channelData in this.meaDataI.Values)
                    {
                    }
                }
                // The start stamp is compared with the previous electrode stamp and saved only
                // after the event handlers return, so a handler that throws leaves the previous
                // stamp unchanged.
                this.EvtElectrodeChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording, this.timeStampRecording + this.elapsedTime, this.meaDataI)));

                CheckTimeStampInSequence(this.timeStampRecording, this.prevTimeStampElectrodes);
                this.prevTimeStampElectrodes = this.timeStampRecording;
                // dataSended records which groups were delivered for the current stamp. The flags
                // are cleared only when the clock advances below.
                this.dataSended[(int)EnDacqStreamChannelsFlags.IS_ELECTRODE] = true;
            }

            if (this.EvtAuxiliaryChannelDataI != null && this.auxiliaryDataI.Count > 0)
            {
                if (this.IsDataAcquisitionOn)
                {
                    foreach (DataChunk<int> channelData in this.auxiliaryDataI.Values)
                    {
                    }
                }
                // Analog packets get a delivery flag but no sequence check and no saved previous
                // stamp.
                this.EvtAuxiliaryChannelDataI(this,
                    new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording, this.timeStampRecording + this.elapsedTime, this.auxiliaryDataI)));
                this.dataSended[(int)EnDacqStreamChannelsFlags.IS_ANALOG] = true;
            }

            if (this.EvtDigitalChannelDataI != null && this.digitalDataI.Count > 0)
            {
                if (this.IsDataAcquisitionOn)
                {
                    foreach (DataChunk<int> channelData in this.digitalDataI.Values)
                    {
                    }
                }

                // Digital packets are checked against their own previous stamp, kept apart from
                // the electrode stamp.
                this.EvtDigitalChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                                                                        this.timeStampRecording + this.elapsedTime, this.digitalDataI)));
                CheckTimeStampInSequence(this.timeStampRecording, this.prevTimeStampDigital);
                this.prevTimeStampDigital = this.timeStampRecording;
                this.dataSended[(int)EnDacqStreamChannelsFlags.IS_DIGITAL] = true;
            }

            if (this.EvtFeedbackChannelDataI != null && this.feedbackDataI.Count > 0)
            {
                // Feedback, gyro, acceleration and opto-stim packets are only raised. They set no
                // dataSended flag and get no sequence check.
                this.EvtFeedbackChannelDataI(this,
                    new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                        this.timeStampRecording + this.elapsedTime, this.feedbackDataI)));
            }

            // The STG status group sets its delivery flag but gets no sequence check.
            if (this.EvtStgStatusChannelDataI != null && this.stgDataI.Count > 0)
            {
                if (this.IsDataAcquisitionOn)
                {
                    foreach (DataChunk<int> channelData in this.stgDataI.Values)
                    {
                    }
                }

                this.EvtStgStatusChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                                                                        this.timeStampRecording + this.elapsedTime, this.stgDataI)));
                this.dataSended[(int)EnDacqStreamChannelsFlags.IS_STG] = true;
            }

            if (this.EvtGyroChannelDataI != null && this.gyroDataI.Count > 0)
            {
                this.EvtGyroChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                                                                        this.timeStampRecording + this.elapsedTime, this.gyroDataI)));
            }

            if (this.EvtAccChannelDataI != null && this.accDataI.Count > 0)
            {
                this.EvtAccChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                                                                        this.timeStampRecording + this.elapsedTime, this.accDataI)));
            }

            if (this.EvtOptoStimCurrentChannelDataI != null && this.optoStimCurrentDataI.Count > 0)
            {
                this.EvtOptoStimCurrentChannelDataI(this, new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                                                                        this.timeStampRecording + this.elapsedTime, this.optoStimCurrentDataI)));
            }

            // For W2100 devices, a non-empty quality group is what allows the clock to advance in
            // the block below.
            if (this.EvtQualityChannelDataI != null && this.qualityDataI.Count > 0)
            {
                if (this.IsDataAcquisitionOn)
                {
                    foreach (DataChunk<int> channelData in this.qualityDataI.Values)
                    {
                    }
                }

                this.EvtQualityChannelDataI(this,
                    new DataIEventArgs(new RawDataPacket<int>(this.timeStampRecording,
                        this.timeStampRecording + this.elapsedTime, this.qualityDataI)));
                CheckTimeStampInSequence(this.timeStampRecording, this.prevTimeStampQuality);
                this.prevTimeStampQuality = this.timeStampRecording;
                this.dataSended[(int)EnDacqStreamChannelsFlags.IS_QUALITY] = true;
            }

            // Helping the GUI to control the display speed for non electrode based devices
            // or for wireless devices without quality channel:
            // As soon as one data streamed buffer was distributed to all customers, we have to increase
            // local record time, to get a smooth frame rate within the GUI.
            if (!this.DeviceID.IsW2100Device() || this.qualityDataI.Count > 0)
            {
                // The flags are reset only here, so on a W2100 packet without quality data they
                // stay set from earlier packets.
                for (int i = 0; i < (int)EnDacqStreamChannelsFlags.NB_FLAGS; ++i)
                    this.dataSended[i] = false;

                // The clock advances after all events, so every event of this packet carried the
                // same start stamp and the next packet begins where this one ended, for example 0,
                // 100000, 200000.
                this.timeStampRecording += this.elapsedTime;

                this.oldTimeStampRecording = this.timeStampRecording;

                // The tick carries the advanced stamp, which is the end time of the packet just
                // delivered.
                this.EvtDataSegmentTick?.Invoke(new SegmentTickEventArgs(this.timeStampRecording));

                #region W2100 Suspend Handling
                // Works as a state machine driven by the clock: Awake goes to Sleeping at
                // timeStampWirelessDoSuspend, Sleeping goes to WarmingUp at
                // timeStampWirelessDoWarmUp, and WarmingUp goes back to Awake at
                // timeStampWirelessDoDacqStart.
                if (this.DeviceID.IsW2100Device() && this.W2100Settings.SuspendModeEnabled)
                {
                    // Only selected headstages are put to sleep, identified by their timeslot
                    // numbers.
                    if (wirelessWakingState == EnWirelessWakingState.Awake && this.timeStampRecording >= timeStampWirelessDoSuspend)
                    {
                        // Generate List of timeslots to send to sleep
                        var selectedTimeslots = new List<int>();
                        foreach (var setting in this.W2100Settings.Settings.Values)
                        {
                            if (setting.W2100Selected)
                                selectedTimeslots.Add(setting.W2100TimeSlotNumber);
                        }
                        // The remaining span until warm-up is divided by the fixed 1.2 divisor and
                        // truncated to long. If the warm-up stamp has already passed, the value is
                        // negative.
                        long sleepFramesWithoutDacqStart = (long)((timeStampWirelessDoWarmUp - this.timeStampRecording) / 1.2);

                        var resultSuspend = SetW2100HeadstagesForCertainTimeInactiveSamplingState(selectedTimeslots.ToArray(), sleepFramesWithoutDacqStart);
                        // The state changes only on success. On failure it stays Awake, and
                        // because the stamp condition still holds, the suspend is tried again on
                        // the next packet.
                        if (resultSuspend.IsOK())
                        {
                            wirelessWakingState = EnWirelessWakingState.Sleeping;
                            this.EvtState?.Invoke(this, new StateEventArgs(EnState.Suspended, this.timeStampRecording, EnReasonForStop.Unknown));
                        }
                    }
                    else if (wirelessWakingState == EnWirelessWakingState.Sleeping
                        && (this.timeStampRecording % SuspendModeSettlingTimeAfterSleepAt1HzHighPass == 0)
                        && (timeStampWirelessDoWarmUp - this.timeStampRecording) > 10000000)
                    {
                        // While sleeping, this check runs only on stamps that are exact multiples
                        // of the settling constant and more than 10000000 before warm-up. It polls
                        // connection states and sends any headstage still in standby back to
                        // sleep.
                        EnWpaConnectionState[] states;
                        GetWpaConnectionState(out states);
                        if (states.Contains(EnWpaConnectionState.Standby))
                        {
                            // Generate List of Standby timeslots to send to sleep
                            var standbyTimeslots = new List<int>();
                            // The position in the state array is used as the timeslot number. The
                            // result of the repeated suspend call is not checked.
                            for (int i = 0; i < states.Length; i++)
                            {
                                if (states[i] == EnWpaConnectionState.Standby)
                                    standbyTimeslots.Add(i);
                            }
                            var sleepFramesWithoutDacqStart = (long)((timeStampWirelessDoWarmUp - this.timeStampRecording) / 1.2);
                            SetW2100HeadstagesForCertainTimeInactiveSamplingState(standbyTimeslots.ToArray(), sleepFramesWithoutDacqStart);

                        }
                    }

                    // This is a separate if rather than an else, so a packet that has just entered
                    // Sleeping can also start warm-up at once if the warm-up stamp has already
                    // passed.
                    if (wirelessWakingState == EnWirelessWakingState.Sleeping && this.timeStampRecording >= timeStampWirelessDoWarmUp)
                    {
                        EnterActiveState();
                        this.EvtState?.Invoke(this, new StateEventArgs(EnState.StartUpAfterSuspend, this.timeStampRecording, EnReasonForStop.Unknown));
                        try
                        {
                            // USB exceptions during activation are swallowed, so the state still
                            // moves to WarmingUp even if some headstages were not switched on.
                            var headstageBranelor = new Branelor.Usb.CW2100_FunctionNet((Branelor.Usb.CBranelorUsbNet)this.meaDevice);
                            // Multi-headstage mode activates every headstage index up to the
                            // configured maximum timeslot count; otherwise only headstage 0 is
                            // activated.
                            int maxHsInUse = this.W2100Settings.MultiHeadstageMode ? MaxTimeSlotNrForW2100MultiHeadstageMode : 1;
                            for (ushort headstage = 0; headstage < maxHsInUse; ++headstage)
                            {
                                headstageBranelor.SetHeadstageSamplingActive(true, headstage);
                            }
                        }
                        catch (Branelor.Usb.CUsbExceptionNet)
                        {
                        }
                        wirelessWakingState = EnWirelessWakingState.WarmingUp;
                    }
                    if (wirelessWakingState == EnWirelessWakingState.WarmingUp && this.timeStampRecording >= this.timeStampWirelessDoDacqStart)
                    {
                        // The headstages are woken once more and the time table restarts at the
                        // current stamp, so acquisition resumes from there.
                        EnterActiveState();
                        // Once Awake again, the cycle repeats only when the clock reaches
                        // timeStampWirelessDoSuspend again.
                        this.ResetTimeTable(this.timeStampRecording);
                        wirelessWakingState = EnWirelessWakingState.Awake;
                        this.EvtState?.Invoke(this, new StateEventArgs(EnState.Resumed, this.timeStampRecording, EnReasonForStop.Unknown));
                    }
                }
                #endregion W2100 Suspend Handling
            }

            // A new-recording request takes precedence over stop. If both are set, only the new
            // recording is handled here and the stop waits for the next packet.
            lock (this.syncLock)
            {
                if (this.syncNextRecording)
                {
                    // The event receives the last stamp of the ending recording, and the next
                    // packet's chunks start again at 0.
                    this.EvtState?.Invoke(this, new StateEventArgs(EnState.NewRecording, this.timeStampRecording, EnReasonForStop.Unknown));
                    this.timeStampRecording = 0;
                    this.syncNextRecording = false;
                }
                else
                {
                    if (this.synchStop)
                    {
                        this.EvtState?.Invoke(this, new StateEventArgs(EnState.Stopped, this.timeStampRecording, EnReasonForStop.Unknown));
                        // Clearing run is the only effect here besides the Stopped event, and the
                        // request flag is reset so the event fires once.
                        this.run = false;
                        this.synchStop = false;
                    }
                }
            }
        }

        // Checks the time stamp consistency of two successive data frames.
        // Gives a debug message only if the check failed.
        //
        // Parameters:
        // [in] timeStamp: The new time stamp
        // [in] previousTimeStamp: The previous time stamp
        private void CheckTimeStampInSequence(long timeStamp, long previousTimeStamp)
        {
            // The loop body runs at most once. It starts with dt = previousTimeStamp, which is not
            // -1 in normal use, and the step sets dt to -1. A gap of exactly 100000 between the two
            // stamps breaks out silently; any other gap writes a trace line.
            for (long dt = previousTimeStamp; dt != -1; dt = -1)
            {
                // For example, a previous stamp of 100000 with a new stamp of 200000 passes
                // silently, while a new stamp of 150000 traces "GD: timestamp difference: 150000
                // 100000".
                if (timeStamp - previousTimeStamp == 100000L)
                {
                    break;
                }
                Trace.WriteLineIf(true, $"GD: timestamp difference: {timeStamp} {previousTimeStamp}");
            }
        }

        /// <summary>
        /// Ping Device Connection
        /// </summary>
        /// <returns></returns>
        public bool ConnectIfNecessary()
        {
            // The lock is taken here but not released on any return path. Only
            // DisconnectIfNecessary on the same thread releases it, and because Monitor is
            // reentrant, nested pairs on one thread still work.
            Monitor.Enter(testConnectLock);
            bool retval = false;
            // Returns true only when this call made the connection itself. It returns false with
            // no device, with an existing connection, when Connect is not OK, or on a USB
            // exception, so callers can pass the result to DisconnectIfNecessary to undo only
            // their own connection.
            if (this.meaDevice != null)
            {
                try
                {
                    if (!this.meaDevice.IsConnected())
                    {
                        if (this.Connect().IsOK())
                        {
                            retval = true;
                        }
                    }
                }
                catch (Branelor.Usb.CUsbExceptionNet)
                {
                    // just return false
                }
            }
            return retval;
        }

        /// <summary>
        /// Disconnects when the flag is true, then releases testConnectLock. Calling this without a
        /// matching ConnectIfNecessary on the same thread makes Monitor.Exit throw
        /// SynchronizationLockException.
        /// </summary>
        public void DisconnectIfNecessary(bool disconnect)
        {
            if (disconnect)
                Disconnect();
            Monitor.Exit(testConnectLock);
        }

        /// <summary>
        /// The highest sample rate offered with the MEA1kM2Connector21_2 adapter (two 21 channel ADCs).
        /// </summary>
        private const int MaximumEEGSampleRateWhenUsingTwice21ChannelADCAdapter = 10000;

        /// <summary>
        /// Builds the offered sample rate list in three stages: the hardware list or a fixed list,
        /// device-family adjustments, and a final copy into Property.SampleRates. It then brings
        /// the electrode rate within the maximum.
        /// </summary>
        private void GetSampleRates()
        {
            PropertyDataSource propertyDataSource = this.Property;
            // The maximum is read per connector index, so headstages on different connectors can
            // report different limits.
            uint actualMaxSampleRate = this.meaDevice.GetMaxSamplingFrequency(this.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            propertyDataSource.MaximumSampleRate = (int)actualMaxSampleRate;
            if (this.DeviceID.IsScuDevice())
            {
                // An SCU device reporting 0 is given a maximum of 50000 instead.
                if (this.Property.MaximumSampleRate == 0)
                {
                    this.Property.MaximumSampleRate = 50000;
                }
            }
            List<int> possibleSampleRates = new List<int>();
            // CI4600VDI and USB-ME devices skip the hardware query, so their list starts empty for
            // the branches below.
            if (!this.DeviceID.IsCi4600VDIDevice() && !this.DeviceID.IsUsbMeDevice())
            {
                // A return of 1U takes six fixed rates that are not trimmed by the maximum. Any
                // other return keeps the device's list and trims it to the maximum.
                if (this.meaDevice.HWInfo.GetAvailableSampleRates(ref possibleSampleRates) == 1U)
                {
                    possibleSampleRates.Add(1000);
                    possibleSampleRates.Add(2000);
                    possibleSampleRates.Add(5000);
                    possibleSampleRates.Add(10000);
                    possibleSampleRates.Add(20000);
                    possibleSampleRates.Add(25000);
                }
                else
                {
                    int actualMaximumSampleRate = this.Property.MaximumSampleRate;
                    if (this.DeviceID.IsW2100Device())
                    {
                        // For HS version 2 with TSNr = 4 in multi-headstage mode the MaximumSampleRate needs to be reduced from 10kHz to 5kHz
                        bool HS2withTSNr4activated = false;
                        // The first connected, selected four-channel TSNr-4 setting decides,
                        // because both outcomes break out of the loop and later settings are not
                        // examined.
                        foreach (var setting in this.W2100Settings.Settings)
                        {
                            // Connected and selected?
                            if (setting.Value.W2100Selected
                                && setting.Value.W2100HeadstageType == Usb.HeadStageIDType.HeadstageTypeEnum.HS_TSNrOf4TypeID
                                && setting.Value.ChannelSelection.Count == 4)
                            {
                                // For example, a selection of true, true, false, true counts 3, so
                                // the loop stops without the cap. Four true entries set the flag.
                                if (setting.Value.ChannelSelection.Count(e => e) != 4)
                                {
                                    // For pipette usage smaple rates greater than or equal to 10kHz are allowed up to 4 channel per channel group.
                                    break;
                                }
                                HS2withTSNr4activated = true;
                                break;
                            }
                        }
                        // The cap applies only in multi-headstage mode and only above 5000. For
                        // example, 10000 becomes 5000, and the next line removes every rate above
                        // 5000.
                        if (HS2withTSNr4activated && this.DeviceID.W2100MultiHeadstageMode && actualMaximumSampleRate > 5000)
                        {
                            actualMaximumSampleRate = 5000;
                            this.Property.MaximumSampleRate = 5000;
                        }
                    }
                    possibleSampleRates.RemoveAll((supportedSample) => supportedSample > actualMaximumSampleRate);
                }
            }

            // This adapter cap applies after the hardware list regardless of device family,
            // removing every rate above 10000.
            if (this.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA1kM2Connector21_2)
            {
                possibleSampleRates.RemoveAll((supportedSample) => supportedSample > MaximumEEGSampleRateWhenUsingTwice21ChannelADCAdapter);
            }

            // This chain is exclusive, so a device matching IsWirelessDevice never reaches the
            // W2100 or later branches.
            if (this.DeviceID.IsWirelessDevice())
            {
                if (possibleSampleRates.Count == 0)
                {
                    // default rates - they have not yet been set former
                    int[] samRateSteps = new int[] { 5, 4, 2, 1 };
                    // Produces step times 100 times a power of ten, from the largest down. With a
                    // maximum of 25000 the list is 20000, 10000, 5000, 4000, 2000, 1000, 500, 400,
                    // 200, 100.
                    for (int exponent = 2; exponent >= 0; --exponent)
                    {
                        foreach (int step in samRateSteps)
                        {
                            int rate = step * 100 * (int)Math.Pow(10, exponent);
                            if (rate <= this.Property.MaximumSampleRate)
                            {
                                possibleSampleRates.Add(rate);
                            }
                        }
                    }
                }
                else
                {
                    // A non-empty list keeps only the rates that IsWirelessSampleRate defines.
                    possibleSampleRates.RemoveAll((supportedSample) => !IsWirelessSampleRate.HasValue(supportedSample));
                }
            }
            else if (this.DeviceID.IsW2100Device())
            {
                if (possibleSampleRates.Count == 0)
                {
                    // default rates - they have not yet been set former
                    int[] samRateSteps = new int[] { 5, 4, 2, 1 };
                    for (int exponent = 2; exponent >= 0; --exponent)
                    {
                        foreach (int step in samRateSteps)
                        {
                            int rate = step * 100 * (int)Math.Pow(10, exponent);
                            if (rate <= this.Property.MaximumSampleRate)
                            {
                                possibleSampleRates.Add(rate);
                            }
                        }
                    }
                }
                else
                {
                    // Copying and then refilling has the same effect as removing every rate above
                    // MaximumSampleRate, including the 5000 cap set above.
                    var helper = new List<int>(possibleSampleRates);  // Copy list
                    possibleSampleRates.Clear();                // Now we can clear the list without loosing info
                    foreach (var rate in helper)
                    {
                        if (rate <= this.Property.MaximumSampleRate)
                            possibleSampleRates.Add(rate);
                    }
                }
                // Removes the first occurrence of 32000, whichever way the list was built.
                possibleSampleRates.Remove(32000);  // Remove W2100 unused sample rates, 32kHz
            }
            else if (possibleSampleRates.Count == 0 && this.DeviceID.IsUsbMeDevice())
            {
                // Runs only when the list is empty. The exponent stops at 1, so the smallest rate
                // is 1000; with a maximum of 50000 the list is 50000, 40000, 20000, 10000, 5000,
                // 4000, 2000, 1000.
                int[] rateModificators = new int[] { 5, 4, 2, 1 };
                for (int exponent = 2; exponent >= 1; exponent--)
                {
                    foreach (int rateModificator in rateModificators)
                    {
                        int rate = rateModificator * 100 * (int)Math.Pow(10, exponent);
                        if (rate <= this.Property.MaximumSampleRate)
                        {
                            possibleSampleRates.Add(rate);
                        }
                    }
                }
            }
            else if (this.DeviceID.IsCi4600VDIDevice())
            {
                // These eight rates are added without checking them against MaximumSampleRate.
                possibleSampleRates.Add(1000);
                possibleSampleRates.Add(2000);
                possibleSampleRates.Add(5000);
                possibleSampleRates.Add(10000);
                possibleSampleRates.Add(20000);
                possibleSampleRates.Add(25000);
                possibleSampleRates.Add(31250);
                possibleSampleRates.Add(32000);
            }
            else if (this.DeviceID.IsMea21Device() || this.DeviceID.IsMea21_256Device() || this.DeviceID.IsScuDevice())
            {
                // no changes needed because firmware stopps at 25kHz
            }
            else if (this.DeviceID.IsMea21LiteDevice())
            {
                // The maximum and the list are both capped at 25000, whatever the device reported.
                this.Property.MaximumSampleRate = 25000;
                possibleSampleRates.RemoveAll(supportedSample => supportedSample > 25000);
            }
            else if (this.DeviceID.IsPeltavikDevice() || this.DeviceID.IsMcCardDevice())
            {
                // if peltavik -> use firmware values
                // if mcc -> all sample rates are supported
            }
            else if (this.DeviceID.IsMea256Device())
            {
                // These three rates are appended to whatever the earlier steps left in the list.
                possibleSampleRates.Add(10000);
                possibleSampleRates.Add(20000);
                possibleSampleRates.Add(25000);
            }

            // A new list replaces the previous one on every call, keeping the order built above.
            this.Property.SampleRates = new List<decimal>();
            foreach (int sampleRate in possibleSampleRates)
            {
                this.Property.SampleRates.Add(sampleRate);
            }

            // For example, an electrode rate of 40000 with a maximum of 25000 becomes 25000. The
            // clamped value is not checked against SampleRates.
            if (this.Property.SampleRateElectrodes > this.Property.MaximumSampleRate)
            {
                this.Property.SampleRateElectrodes = this.Property.MaximumSampleRate;
            }

            // update sample rate dependent physical unit factors
            this.PhysicalUnitFactorsElectrodes.SetSampleRate(this.Property.SampleRateElectrodes);
            // Every factor set, including auxiliary, digital and the upsampled ones, receives the
            // electrode rate.
            this.PhysicalUnitFactorsAuxiliary.SetSampleRate(this.Property.SampleRateElectrodes);
            this.PhysicalUnitFactorsDigital.SetSampleRate(this.Property.SampleRateElectrodes);
            this.PhysicalUnitFactorsOptoStim.SetSampleRate(this.Property.SampleRateElectrodes);
            this.UpsampledPhysicalUnitFactorsAcc.SetSampleRate(this.Property.SampleRateElectrodes);
            this.UpsampledPhysicalUnitFactorsGyro.SetSampleRate(this.Property.SampleRateElectrodes);
        }

        /// <summary>
        /// Gets the maximum possible lowpass frequency. The result is decided by
        /// current sample rate and the filter specs of the selected device.
        /// </summary>
        /// <returns> The maximum possible lowpass frequency in Hz </returns>
        public decimal GetMaxLowPassFrequencyBound()
        {
            List<Branelor.Usb.CFilterPropertyNet[]> filterProperties;

            // Without a device, or for device families not listed, 5000 is returned without
            // querying any filters.
            if (this.meaDevice is null)
            {
                return 5000m;
            }
            else if (this.DeviceID.IsW2100Device())
            {
                filterProperties = GetAllFilterPropertiesW2100();
            }
            else if (this.DeviceID.IsMea21Device() || this.DeviceID.IsMea21LiteDevice() || this.DeviceID.IsScuDevice() || this.DeviceID.IsMea21_256Device()
                      || this.DeviceID.IsPeltavikDevice())
            {
                filterProperties = GetAllFilterPropertiesDefaultDevices();
            }
            else
            {
                // Fallback to previous behaviour, i.e., ISDS like filter
                return 5000m;
            }

            // The result is the largest of the per-headstage limits, each being that headstage's
            // lowest active low-pass corner. A W2100 whose serial ends in neither suffix gives an
            // empty list.
            return (decimal)GetMaxSampleRateFrom(filterProperties);
        }

        public List<HardwareFilterInfo> GetFilterConfigurations()
        {
            // null means no device or an unsupported family. A supported device with no filters
            // gives an empty list instead.
            List<HardwareFilterInfo> retval = null;
            List<Branelor.Usb.CFilterPropertyNet[]> filterProperties = null;

            if (this.meaDevice != null)
            {
                if (this.DeviceID.IsW2100Device())
                {
                    filterProperties = GetAllFilterPropertiesW2100();
                }
                else if (this.DeviceID.IsMea21Device() || this.DeviceID.IsMea21LiteDevice() || this.DeviceID.IsScuDevice() || this.DeviceID.IsMea21_256Device()
                          || this.DeviceID.IsPeltavikDevice())
                {
                    filterProperties = GetAllFilterPropertiesDefaultDevices();
                }
            }
            if (filterProperties != null)
            {
                // Unpack data
                retval = new List<HardwareFilterInfo>();
                // The position in the filter list serves as the headstage index, so the query
                // order in the helper methods decides the numbering.
                foreach (var headstage in filterProperties.WithIndex())
                {
                    foreach (Branelor.Usb.CFilterPropertyNet p in headstage.Value)
                    {
                        string filterType;
                        // Firmware-configurable filters are labelled "Firmware"; every other type
                        // uses its enum name.
                        if(p.FilterType == Usb.FilterTypeEnumNet.FirmwareConfigurable)
                        {
                            filterType = "Firmware";
                        }
                        else
                        {
                            filterType = p.FilterType.ToString();
                        }
                        var filterData = new HardwareFilterInfo(headstage.Index, filterType, p.FilterFamily.ToString(), p.CornerFrequency, p.FilterBand.ToString(), (int)p.Order, p.FilterActive);
                        retval.Add(filterData);
                    }
                }
            }
            return retval;
        }

        private List<Branelor.Usb.CFilterPropertyNet[]> GetAllFilterPropertiesW2100()
        {

            // The device is cast to CBranelorUsbNet before the serial check, so the cast runs even
            // when no group is queried.
            Branelor.Usb.CW2100_FunctionNet headstageBranelorFunction = new Branelor.Usb.CW2100_FunctionNet((Branelor.Usb.CBranelorUsbNet)this.meaDevice);
            List<Branelor.Usb.CFilterPropertyNet[]> filterProperties = new List<Branelor.Usb.CFilterPropertyNet[]>();
            // The serial suffix selects which four groups are queried. A serial with neither
            // suffix returns an empty list without connecting.
            if (this.DeviceID.SerialNumber.EndsWith("-A"))
            {
                bool isConnected = this.ConnectIfNecessary();
                // The first entry uses the group value cast from totalNumElectrodeChannels. The
                // order of the four entries becomes the headstage index in
                // GetFilterConfigurations.
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties((Usb.W2100DacqGroupChannelEnumNet)totalNumElectrodeChannels));
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_AN));
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_AC));
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_BI));
                // Disconnects only if ConnectIfNecessary made the connection, and releases the
                // connect lock in every case.
                this.DisconnectIfNecessary(isConnected);
            }
            else if (this.DeviceID.SerialNumber.EndsWith("-B"))
            {
                bool isConnected = this.ConnectIfNecessary();
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_PI));
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_ST));
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_OI));
                filterProperties.Add(headstageBranelorFunction.GetFilterProperties(Usb.W2100DacqGroupChannelEnumNet.W2100_ELECTRODE_FT));
                this.DisconnectIfNecessary(isConnected);
            }
            return filterProperties;
        }

        private List<Branelor.Usb.CFilterPropertyNet[]> GetAllFilterPropertiesDefaultDevices()
        {

            List<Branelor.Usb.CFilterPropertyNet[]> filterProperties = new List<Branelor.Usb.CFilterPropertyNet[]>();
            // Connecting before the branch keeps the connect and disconnect calls paired on every
            // path. An SCU whose serial has neither suffix returns an empty list.
            bool isConnected = this.ConnectIfNecessary();
            if (this.DeviceID.IsScuDevice())
            {
                Branelor.Usb.CSCUFunctionNet scu = new Branelor.Usb.CSCUFunctionNet((Branelor.Usb.CBranelorUsbNet)this.meaDevice);
                if (this.DeviceID.SerialNumber.EndsWith("-A"))
                {
                    // Every SCU group is queried with the same second argument of 10.
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_AI, 10));
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_PrsAnalog, 10));
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_OiImpedanceAnalog, 10));
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_PiAnalog, 10));
                }
                else if (this.DeviceID.SerialNumber.EndsWith("-B"))
                {
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_AIS, 10));
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_PrsStim, 10));
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_OiOptOiStim, 10));
                    filterProperties.Add(scu.GetFilterProperties(Usb.SCUDacqGroupChannelEnumNet.SCU_DACQ_GROUP_CHANNEL_Feedback, 10));
                }
            }
            else
            {
                // Devices other than SCU yield a single entry for the electrode group, which is
                // treated as one headstage.
                filterProperties.Add(this.meaDevice.GetFilterProperties(Usb.DacqGroupChannelEnumNet.DACQ_GROUP_CHANNEL_ELECTRODE));
            }
            this.DisconnectIfNecessary(isConnected);
            return filterProperties;
        }

        /// <summary>
        /// Finds largest corner frequency equal to the filter band as the maximum frequency
        /// </summary>
        /// <returns>The maximum sample rate.</returns>
        /// <param name="list">
        /// Specified filter properties
        /// Length of list is the number of headstages
        /// Length of filterProperties[index] is equal to the number of filter
        /// each headstage uses.
        /// </param>
        private double GetMaxSampleRateFrom(List<Branelor.Usb.CFilterPropertyNet[]> list)
        {
            // Starting at Double.MinValue lets the first headstage always replace it. An empty
            // list returns Double.MinValue.
            double maxCF = Double.MinValue;
            foreach (Branelor.Usb.CFilterPropertyNet[] filterProperties in list)
            {
                // 50000 is the limit for a headstage with no active low-pass filter.
                double maxPossibleFrequency = 50000.0;
                foreach (Branelor.Usb.CFilterPropertyNet p in filterProperties)
                {
                    // Only active low-pass filters lower the limit; high-pass or inactive filters
                    // are ignored.
                    if (p.FilterActive && p.FilterBand == Branelor.Usb.FilterBandEnumNet.LOWPASS)
                    {
                        if (p.CornerFrequency < maxPossibleFrequency)
                        {
                            maxPossibleFrequency = p.CornerFrequency;
                        }
                    }
                }
                // For example, headstage A with active low-pass corners 3000 and 8000 gives 3000,
                // and headstage B with none gives 50000, so the result is 50000.
                if (maxPossibleFrequency > maxCF)
                {
                    maxCF = maxPossibleFrequency;
                }
            }
            return maxCF;
        }
    }
}
