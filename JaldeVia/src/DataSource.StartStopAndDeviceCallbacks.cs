/*
 * Runs one acquisition session for a device: Start connects, checks the wireless headstages, picks
 * a sample size and data queue from the device's data mode, sets up the channel-block queues and
 * starts acquisition. OnEvtData answers each device data callback by reading one segment from
 * every channel-block queue and putting the merged dictionaries into the queue that matches
 * RawDataType. OnEvtMsg turns device messages into frame-loss counts or stops on a device error.
 * SyncStop stops acquisition, turns off headstage sampling, disconnects, shuts both queues and
 * raises the Stopped state event. The session state is shared through fields: run,
 * rawDataSegmentSize, the two queues, IsDataAcquisitionOn and wirelessWakingState, so Start must
 * finish setting them before callbacks arrive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace JaldeVia
{
    public partial class DataSource : IDisposable
    {
        // Start the data acquisition
        public DeviceResult Start(bool realtimeFeedbackOnOff)
        {
            // Per-session state is reset on every Start: the stored feedback flag, the timestamps
            // and a fresh set of five send flags.
            realtimeFeedbackOn = realtimeFeedbackOnOff;
            oldTimeStampRecording = 0;
            dataSended = new bool[5];

            // OnEvtData ignores every callback while run is false, so this must be set before the
            // device can deliver data.
            run = true;
            timeStampRecording = 0;

            try
            {
                DeviceResult connecttionResult;

                // Connect runs under testConnectLock, so it cannot overlap with other code that
                // holds the same lock.
                lock (testConnectLock)
                {
                    // Connect the device
                    connecttionResult = Connect();
                }

                // A wireless device whose headstage selection check fails counts as not connected:
                // it is disconnected, and the failure message comes back through the "Failed to
                // connect" return at the end.
                if(DeviceID.IsW2100Device())
                {
                    if(IsW2100HeadstageSelected())
                    {
                        wirelessWakingState = EnWirelessWakingState.Awake;
                    }
                    else
                    {
                        connecttionResult = DeviceResult.CreateFailResult("Could not connect to all selected wireless headstages");
                        Disconnect();
                    }
                }

                if (connecttionResult.IsOK())
                {
                    // Set sample rate
                    var samplingValues = SetSampleRateAndChannelBlockSize(false, realtimeFeedbackOn, out var error);

                    // samplingValues holds the helper's tuple (channels per block, analog
                    // channels, digital channels). If the helper fails, its result is returned as
                    // is.
                    if(!error.IsOK())
                        return error;

                    // The mask is indexed by hardware channel ID across all channel groups. It
                    // starts all false and marks only the selected IDs.
                    bool[] selectedChannels = new bool[AdcChannelGroups.TotalNumberOfChannels];

                    for (int i = 0; i < selectedChannels.Length; i++)
                    {
                        // Set all channels to false
                        selectedChannels[i] = false;
                    }

                    // Set all channels, which are in selectedHwChannleList to true
                    for (int i = 0; i < selectedHwChannels.Count; i++)
                    {
                        // Each selected ID must be below the mask length. For example, with a mask
                        // of 64 entries, ID 63 is accepted and ID 64 makes the whole Start fail.
                        if (selectedChannels.Length > selectedHwChannels[i])
                        {
                            selectedChannels[selectedHwChannels[i]] = true;
                        }
                        else
                        {
                            return DeviceResult.CreateFailResult("selected channels must be less than available hardware channels");
                        }
                    }

                    // Defaults to 16 bit. The data mode below may replace it; if none of the three
                    // modes matches, the default stays.
                    SampleSizeNet sampleSizeNet = SampleSizeNet.SampleSize16Bit;

                    Trace.TraceInformation("Ci64: GetDataMode");
                    // The data mode read here decides both the sample size and which queue is
                    // created and which handler is attached.
                    DataModeEnumNet dataGetMode = meaDevice.GetDataMode((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

                    if(dataGetMode == DataModeEnumNet.MCDAQLib_DATAMODE_16BIT)
                    {
                        sampleSizeNet = SampleSizeNet.SampleSize16Bit;

                        // In 16-bit mode the ushort queue is created and feeds ProcessMeaData. Its
                        // name gets the device serial number appended.
                        dataQueueUS = new DataQueue<Dictionary<int, ushort[]>>("Branelor.DataQueue");
                        dataQueueUS.EvtData += ProcessMeaData;
                        dataQueueUS.EvtWatchdog += dataQueueUS_EvtWatchdog;
                        dataQueueUS.Name += DeviceID.SerialNumber;
                    }
                    else if(dataGetMode == DataModeEnumNet.MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_FLOAT_RESOLUTION)
                    {
                        // The integer modes both use the int queue with SendRawData. Only the
                        // device sample size differs: 24-bit signed here, 32-bit signed in the
                        // next branch.
                        sampleSizeNet = SampleSizeNet.SampleSize24Signed;

                        dataQueueI = new DataQueue<Dictionary<int, int[]>>("Branelor.DataQueue");
                        dataQueueI.EvtData += SendRawData;
                        dataQueueI.EvtWatchdog += dataQueueI_EvtWatchdog;
                        dataQueueI.Name += DeviceID.SerialNumber;
                    }
                    else if(dataGetMode == DataModeEnumNet.MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION)
                    {
                        sampleSizeNet = SampleSizeNet.SampleSize32Signed;

                        dataQueueI = new DataQueue<Dictionary<int, int[]>>("Branelor.DataQueue");
                        dataQueueI.EvtData += SendRawData;
                        dataQueueI.EvtWatchdog += dataQueueI_EvtWatchdog;
                        dataQueueI.Name += DeviceID.SerialNumber;
                    }

                    // The queue that is started is chosen by RawDataType, not by the data mode
                    // read above, so the two must agree for the started queue to be the one just
                    // created.
                    if (RawDataType == Branelor.DataStream.enRawDataType.UShort)
                    {
                        dataQueueUS.Start();
                    }
                    else if (RawDataType == Branelor.DataStream.enRawDataType.Int)
                    {
                        dataQueueI.Start();
                    }

                    Trace.TraceInformation("Ci64: SetSampleRate");
                    try
                    {
                        // If the device rejects the rate, it is disconnected and the message
                        // reports the requested rate in Hz.
                        meaDevice.SetSamplerate((int)Property.SampleRateElectrodes, 1, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                    }
                    catch(CUsbExceptionNet ex)
                    {
                        Disconnect();
                        return DeviceResult.CreateFailResult($"Cannot set selected sample rate ({(int)Property.SampleRateElectrodes} Hz): {ex.Message}");
                    }

                    // One segment is a tenth of a second of samples. For example, 20000 Hz gives
                    // 2000 frames. Each channel-block queue below holds 20 segments (40000
                    // frames), and OnEvtData reads one segment per queue.
                    rawDataSegmentSize = (int)(Property.SampleRateElectrodes / 10);

                    // In 16-bit mode only the first digital hardware ID is removed from the analog
                    // mask. The digital data gets its own queue (index 1), and OnEvtData reads
                    // index 0 and then 1.
                    if(sampleSizeNet == SampleSizeNet.SampleSize16Bit)
                    {
                        var DigitalHwIds            = AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs();
                        selectedChannels[DigitalHwIds[0]] = false;

                        // Analog channels to the first queue, 16 Bit samples
                        meaDevice.ChannelBlock.SetSelectedChannelsQueue(selectedChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize16Bit, samplingValues.Item1);

                        // Queue 1 covers Item3 digital channels, starting at index Item2 of the
                        // tuple returned by the sample rate helper.
                        meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, samplingValues.Item2, samplingValues.Item3, rawDataSegmentSize * 20, rawDataSegmentSize, SampleSizeNet.SampleSize16Bit, SampleDstSizeNet.SampleDstSize16Bit);

                    }
                    else
                    {
                        // Wireless devices get one queue per channel kind, in the order they are
                        // added: analog 0, digital 1, stimulator sideband 2, quality 3, gyro 4,
                        // acceleration 5, opto-stim current 6 and, if present, realtime feedback
                        // 7. OnEvtData reads them by these same indexes, so the order of the Add
                        // calls must not change.
                        if(DeviceID.IsW2100Device())
                        {
                            // The channel dictionary and the wireless channel groups are kept in
                            // fields, and the per-kind selections below are taken from those
                            // groups.
                            Tuple<Dictionary<int, int>, AdcChannelGroups>   w2100ChannelConfiguration  = W2100ChannelConfiguration.CreateAdcChannelGroups(AdcChannelGroups, DeviceID.IsRealtimeFeedbackAvailable());

                            w2100ChannelDictionary = w2100ChannelConfiguration.Item1;
                            w2100AdcChannelGroups  = w2100ChannelConfiguration.Item2;

                            bool[] selectedAnalogChannels = W2100ChannelConfiguration.GetAnalogChannelSelection(selectedChannels, DeviceID.IsRealtimeFeedbackAvailable());
                            bool[] selectedStimSbChannels = W2100ChannelConfiguration.GetStimulatorSidebandChannelSelection(w2100AdcChannelGroups.GetAvailableHardwareIds(AdcChannelGroups.EnChannelGroup.StgSideband));
                            bool[] selectedPacChannels    = W2100ChannelConfiguration.GetQualityChannelSelection(w2100AdcChannelGroups.GetAvailableHardwareIds(AdcChannelGroups.EnChannelGroup.Quality));
                            bool[] selectedGyroChannels   = W2100ChannelConfiguration.GetGyroChannelSelection(w2100AdcChannelGroups.GetAvailableHardwareIds(AdcChannelGroups.EnChannelGroup.Gyro));
                            bool[] selectedAccChannels    = W2100ChannelConfiguration.GetAccChannelSelection(w2100AdcChannelGroups.GetAvailableHardwareIds(AdcChannelGroups.EnChannelGroup.Acc));
                            bool[] selectedOptoStimChannel = W2100ChannelConfiguration.GetOptoStimCurrentChannelSelection(w2100AdcChannelGroups.GetAvailableHardwareIds(AdcChannelGroups.EnChannelGroup.OptoStim));

                            // Analog channels, 32 bit samples
                            meaDevice.ChannelBlock.SetSelectedChannelsQueue(selectedAnalogChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit, samplingValues.Item1);

                            // Digital channel
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, samplingValues.Item2, 1, rawDataSegmentSize * 20, rawDataSegmentSize, SampleSizeNet.SampleSize16_SignedFixPoint_3_11, SampleDstSizeNet.SampleDstSize32Bit);

                            // StimulationSideband channels
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, 0, selectedStimSbChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit);

                            // Quality index channels
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, 0, selectedPacChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit);

                            // Gyro channels
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, 0, selectedGyroChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit);

                            // Acceleration channels
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, 0, selectedAccChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit);

                            // OptoStim Current channels
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, 0, selectedOptoStimChannel, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit);

                            // Realtime feedback channel
                            if(DeviceID.IsRealtimeFeedbackAvailable())
                            {
                                // The realtime feedback channel is the single channel right after
                                // the digital one (Item2 + 1). It is only queued when the device
                                // reports realtime feedback, which matches the conditional read of
                                // queue 7 in OnEvtData.
                                meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, samplingValues.Item2 + 1, 1, rawDataSegmentSize * 20, rawDataSegmentSize, SampleSizeNet.SampleSize16_SignedFixPoint_3_11, SampleDstSizeNet.SampleDstSize32Bit);
                            }
                        }
                        else
                        {
                            // For other 32-bit devices, every digital and stimulator hardware ID
                            // is cleared from the analog mask, so those channels appear only in
                            // the digital queue added below.
                            var DigitalHwIds = AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs();
                            var StgHwIds     = AdcChannelGroups.StgChannelGroup.GetAvailableHardwareIDs();

                            foreach(int hwId in DigitalHwIds)
                                selectedChannels[hwId] = false;

                            foreach(int hwId in StgHwIds)
                                selectedChannels[hwId] = false;

                            // Analog channels, 32 Bit samples
                            meaDevice.ChannelBlock.SetSelectedChannelsQueue(selectedChannels, rawDataSegmentSize * 20, rawDataSegmentSize, sampleSizeNet, SampleDstSizeNet.SampleDstSize32Bit, samplingValues.Item1);

                            // Digital channels, 16 Bit samples
                            meaDevice.ChannelBlock.AddSelectedChannelsQueue(0, samplingValues.Item2, samplingValues.Item3, rawDataSegmentSize * 20, rawDataSegmentSize, SampleSizeNet.SampleSize16Bit, SampleDstSizeNet.SampleDstSize32Bit);
                        }
                    }

                    // The common threshold equals one segment, the same count OnEvtData reads from
                    // each queue.
                    meaDevice.ChannelBlock.SetCommonThreshold(rawDataSegmentSize);

                    Trace.TraceInformation("Ci64: ChannelBlock_SetCheckChecksum");

                    try
                    {
                        if(DeviceID.IsW2100Device())
                        {
                            // Sampling is switched on for each headstage slot: all slots below
                            // MaxTimeSlotNrForW2100MultiHeadstageMode in multi-headstage mode,
                            // otherwise only slot 0. SyncStop switches off the same range.
                            CW2100_FunctionNet W2100wlFunction = new CW2100_FunctionNet(meaDevice);

                            int MaxHeadstageIndexPlusOne = W2100Settings.MultiHeadstageMode ? MaxTimeSlotNrForW2100MultiHeadstageMode : 1;

                            for(ushort headstageIndex = 0; headstageIndex < MaxHeadstageIndexPlusOne; headstageIndex++)
                                W2100wlFunction.SetHeadstageSamplingActive(true, headstageIndex);

                            // Waits one second after activating the headstages, before StartDacq.
                            Thread.Sleep(1000);

                            // timeStampRecording is still 0 here because it was reset at the top
                            // of Start, so the suspend schedule counts from zero.
                            if(W2100Settings.SuspendModeEnabled)
                                CalculateSuspendModeTimeStamps(timeStampRecording);
                        }

                        // IsDataAcquisitionOn is set only after StartDacq returns, so SyncStop
                        // calls StopDacq only for a session that really started.
                        meaDevice.StartDacq(-1, -1, -1, -1, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                        IsDataAcquisitionOn = true;

                        return DeviceResult.CreateOkResult();
                    }
                    catch (CUsbExceptionNet ex)
                    {
                        // Acquisition was never marked on, so SyncStop skips StopDacq but still
                        // disconnects, shuts the queues and raises Stopped with the FailedStart
                        // reason.
                        SyncStop(EnReasonForStop.FailedStart);
                        return DeviceResult.CreateFailResult("Failed to start data acquisition: " + ex.Message);
                    }
                }

                return DeviceResult.CreateFailResult("Failed to connect: " + connecttionResult.Message);
            }
            catch (CUsbExceptionNet ex)
            {
                // Catches USB exceptions thrown anywhere else in Start, for example during
                // Connect, the data mode query or the queue setup.
                return DeviceResult.CreateFailResult("Problem with USB device: " + ex.Message);
            }
        }

        /// <summary>
        /// Switches the realtime feedback of the device on or off, where it has one, configures
        /// the channels and reads the block layout and the available sample rates. Returns the
        /// channels per block, the analog channels and the digital channels.
        /// </summary>
        private (int, int, int) SetSampleRateAndChannelBlockSize(bool initalValuesShouldBeTakenFromDevice, bool realtimeFeedbackOnOff, out DeviceResult deviceResult)
        {
            // The feedback is set only on devices that report realtime feedback; on other devices
            // this step is skipped. On a USB failure it returns (0, 0, 0) with a failed result,
            // and the caller checks that result before it uses the tuple.
            if (DeviceID.IsRealtimeFeedbackAvailable())
            {
                try
                {
                    meaDevice.MeaFeedbackFunctionNet.FeedbackSetFeedback((byte)(realtimeFeedbackOnOff ? 1 : 0), 0xFFFF, 0);
                }
                catch (CUsbExceptionNet ex)
                {
                    deviceResult = DeviceResult.CreateFailResult("Could not set the realtime feedback mode: " + ex.Message);
                    return (0, 0, 0);
                }
            }

            // deviceResult comes from TryConnectForNewDevice. GetSampleRates runs whatever that
            // result is.
            var layout = TryConnectForNewDevice(initalValuesShouldBeTakenFromDevice, false, out deviceResult);
            GetSampleRates();
            return layout;
        }

        /// <summary>
        /// Works out three wireless timestamps in microseconds from timeStampStart: when to
        /// suspend, when to start warming up and when to restart acquisition.
        /// </summary>
        private void CalculateSuspendModeTimeStamps(long timeStampStart)
        {
            // The default settling time is replaced by the 100 mHz value if any channel of any
            // configuration has a high-pass filter with a 100 mHz corner (CornerFrequencymHz ==
            // 100).
            var SettlingTimeForRegularHighPasses    = SuspendModeSettlingTimeAfterSleepAt1HzHighPass;

            foreach (var channelConfigurations in GetAllFilterPropertiesW2100())
                foreach (var channelConfiguration in channelConfigurations)
                    if (channelConfiguration.FilterBand == FilterBandEnumNet.FilterBand_High_pass && channelConfiguration.CornerFrequencymHz == 100)
                        SettlingTimeForRegularHighPasses = SuspendModeSettlingTimeAfterSleepAt100MHzHighPass;

            // Adds 1,400,000 µs for each selected headstage except the two excluded headstage
            // types. For example, two such headstages add 2,800,000 µs.
            long settlingTimeInUsForDirectlyConnectedHs = 0;

            foreach (var wpaSetting in W2100Settings.Settings.Values)
            {
                if (wpaSetting.W2100Selected
                    && wpaSetting.W2100HeadstageType != HeadStageIDType.HeadstageTypeEnum.HeadstageType_EA1X32_Poly2_Standard
                    && wpaSetting.W2100HeadstageType != HeadStageIDType.HeadstageTypeEnum.HeadstageType_3BR_StimOhne_Flex)
                {
                    settlingTimeInUsForDirectlyConnectedHs += 1400000;
                }
            }

            // The durations from the settings are scaled by 1,000,000. For example, start 0,
            // acquisition duration 10 and sleep duration 5 give suspend at 10,000,000 and the
            // acquisition restart at 15,000,000.
            timeStampWirelessDoSuspend      = timeStampStart + W2100Settings.SuspendModeAcqDuration * 1000000L;
            // Warm-up begins earlier than the restart by the total settling time. Continuing the
            // example with two counted headstages, warm-up is at 15,000,000 − (settling +
            // 2,800,000).
            timeStampWirelessDoWarmUp       = timeStampWirelessDoSuspend + W2100Settings.SuspendModeSleepDuration * 1000000L - (SettlingTimeForRegularHighPasses + settlingTimeInUsForDirectlyConnectedHs);
            timeStampWirelessDoDacqStart    = timeStampWirelessDoSuspend + W2100Settings.SuspendModeSleepDuration * 1000000L;
        }

        /// <summary>
        /// Can be called after a failed start, from a device error or by a caller. Every call
        /// disconnects, shuts both queues and raises the Stopped event, even when acquisition was
        /// not running.
        /// </summary>
        public void SyncStop(EnReasonForStop reason)
        {
            try
            {
                // The flag is cleared before StopDacq, so a second call skips the device stop and
                // the headstage shutdown.
                if (IsDataAcquisitionOn)
                {
                    IsDataAcquisitionOn = false;
                    meaDevice.StopDacq((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

                    if (DeviceID.IsW2100Device())
                    {
                        CW2100_FunctionNet W2100wlFunction = new CW2100_FunctionNet(meaDevice);

                        int MaxHeadstageIndexPlusOne = W2100Settings.MultiHeadstageMode ? MaxTimeSlotNrForW2100MultiHeadstageMode : 1;
                        for (ushort headstageIndex = 0; headstageIndex < MaxHeadstageIndexPlusOne; headstageIndex++)
                            W2100wlFunction.SetHeadstageSamplingActive(false, headstageIndex);
                    }

                    // Only two waking states change: Sleeping becomes Unknown and WarmingUp
                    // becomes Awake. Any other state is kept.
                    if(wirelessWakingState == EnWirelessWakingState.Sleeping)
                    {
                        wirelessWakingState = EnWirelessWakingState.Unknown;
                    }
                    else if(wirelessWakingState == EnWirelessWakingState.WarmingUp)
                    {
                        wirelessWakingState = EnWirelessWakingState.Awake;
                    }
                }
            }
            catch (CUsbExceptionNet ex)
            {
                // A USB exception is only logged, so the disconnect, queue shutdown and Stopped
                // event below still happen.
                Trace.TraceInformation("SyncStop: Exception caught at StopDacq: {0}", ex.Message);
            }

            Disconnect();

            // Both queues are shut down. Start replaces only the one that matches the data mode;
            // the other is idle, and stopping it does no harm.
            dataQueueI.Break();
            dataQueueI.Finish();

            dataQueueUS.Break();
            dataQueueUS.Finish();

            // Send the state stopped event
            EvtState?.Invoke(this, new StateEventArgs(EnState.Stopped, timeStampRecording, reason));
        }

        /// <summary>
        /// Sorts device messages by their text. The Contains checks are case-sensitive, but the
        /// regex below ignores case.
        /// </summary>
        private void OnEvtMsg(string funcName, int lResult)
        {
            bool isQualityEvent     = funcName.Contains("Data lost");
            bool isOverflowMessage  = funcName.Contains("Channel Buffer Overflow");
            bool isFrameLostMessage = funcName.Contains("Frames lost");

            // Only frame-loss messages that are neither quality nor overflow messages are parsed.
            // For "Frames lost: 100 of 3" the groups are 100 and 3, and the handlers get 100 − 3 =
            // 97. If the pattern does not match or a number cannot be parsed, the handlers get 0.
            if (!isQualityEvent && !isOverflowMessage && isFrameLostMessage)
            {
                string pattern = ".*Frames Lost\\D+(\\d+)\\D+(\\d+).*$";
                Match m        = Regex.Match(funcName, pattern, RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    try
                    {
                        int total    = Int32.Parse(m.Groups[1].Value);
                        int lost     = Int32.Parse(m.Groups[2].Value);
                        dataLossHandlers?.Invoke(total - lost);
                    }
                    catch (Exception)
                    {
                        dataLossHandlers?.Invoke(0);
                    }
                }
                else
                {
                    dataLossHandlers?.Invoke(0);
                }
            }
            else if (!isQualityEvent && !isOverflowMessage)
            {
                // Any other message that is neither a quality nor an overflow message counts as a
                // device error. Acquisition is stopped only while the device is still connected,
                // but the error event is always raised. Quality and overflow messages fall through
                // with no action.
                if (meaDevice.IsConnected())
                {
                    SyncStop(EnReasonForStop.Error);
                }

                deviceErrorHandlers?.Invoke(new DeviceErrorArgs(0, "Data Acquisition stopped because of Device Error: " + funcName));
            }
        }

        /// <summary>
        /// numFrames is not read. Each callback reads exactly rawDataSegmentSize frames from each
        /// queue index set up in Start. Callbacks that arrive while run is false do nothing.
        /// </summary>
        private void OnEvtData(CBranelorUsbDacqNet branelorUsbDataAcq, int handle, int numFrames)
        {
            if (run)
            {
                if (RawDataType == Branelor.DataStream.enRawDataType.UShort)
                {
                    int lChkSum;

                    try
                    {
                        // Reads queue 0 (analog) and queue 1 (digital), then merges only the first
                        // digital key into the analog dictionary. Dictionary.Add throws on a
                        // duplicate key, and that exception is not the USB type caught below.
                        Dictionary<int, ushort[]> DataCh1 = meaDevice.ChannelBlock.ReadFramesDictUI16(0, rawDataSegmentSize, out lChkSum);
                        Dictionary<int, ushort[]> DataCh2 = meaDevice.ChannelBlock.ReadFramesDictUI16(1, rawDataSegmentSize, out lChkSum);

                        int key = DataCh2.Keys.First();
                        DataCh1.Add(key, DataCh2[key]);

                        // We do not use the chunk directly, because we put chunks together into a queue
                        dataQueueUS.Add(DataCh1);
                    }
                    catch (CUsbExceptionNet)
                    {
                        // Ignore USB errors
                    }
                }
                else if (RawDataType == Branelor.DataStream.enRawDataType.Int)
                {
                    int lChkSum;
                    // In the int path, only callbacks with handle −1 are read. Any other handle is
                    // ignored.
                    if (handle == -1)
                    {
                        try
                        {
                            if(DeviceID.IsW2100Device())
                            {
                                // Queue indexes 0 to 7 match the order in which Start added the
                                // wireless queues.
                                Dictionary<int, int[]>  W2100AnalogData             = meaDevice.ChannelBlock.ReadFramesDictI32(0, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>  W2100DigitalValues          = meaDevice.ChannelBlock.ReadFramesDictI32(1, rawDataSegmentSize, out lChkSum);
                                // The digital entry is rebuilt with its hardware ID halved. For
                                // example, key 130 becomes 65.
                                W2100DigitalValues                                  = new Dictionary<int, int[]>
                                {
                                    {W2100DigitalValues.First().Key / 2, W2100DigitalValues.First().Value}
                                };
                                Dictionary<int, int[]>  W2100StimSbValues           = meaDevice.ChannelBlock.ReadFramesDictI32(2, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>  W2100PacValues              = meaDevice.ChannelBlock.ReadFramesDictI32(3, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>  W2100GyroValues             = meaDevice.ChannelBlock.ReadFramesDictI32(4, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>  W2100AccValues              = meaDevice.ChannelBlock.ReadFramesDictI32(5, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>  W2100OptoStimCurrentValues  = meaDevice.ChannelBlock.ReadFramesDictI32(6, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>  W2100RTFBValues             = null;

                                if(DeviceID.IsRealtimeFeedbackAvailable())
                                {
                                    W2100RTFBValues                                 = meaDevice.ChannelBlock.ReadFramesDictI32(7, rawDataSegmentSize, out lChkSum);
                                    // The realtime feedback entry gets the halved key plus one.
                                    // For example, key 130 becomes 66.
                                    W2100RTFBValues                                 = new Dictionary<int, int[]>
                                    {
                                        {W2100RTFBValues.First().Key / 2 + 1, W2100RTFBValues.First().Value}
                                    };
                                }

                                // Only the digital entry is merged into the analog dictionary. The
                                // other kinds are added to the queue as separate chunks, in this
                                // fixed order.
                                int hwId                                            = W2100DigitalValues.First().Key;
                                W2100AnalogData.Add(hwId, W2100DigitalValues[hwId]);

                                // We do not use the chunk directly, because we put chunks together into a queue
                                dataQueueI.Add(W2100AnalogData);
                                if(DeviceID.IsRealtimeFeedbackAvailable())
                                    dataQueueI.Add(W2100RTFBValues);
                                dataQueueI.Add(W2100StimSbValues);
                                dataQueueI.Add(W2100GyroValues);
                                dataQueueI.Add(W2100AccValues);
                                dataQueueI.Add(W2100OptoStimCurrentValues);
                                dataQueueI.Add(W2100PacValues);
                            }
                            else
                            {
                                Dictionary<int, int[]>                      DataCh1     = meaDevice.ChannelBlock.ReadFramesDictI32(0, rawDataSegmentSize, out lChkSum);
                                Dictionary<int, int[]>                      DataCh2     = meaDevice.ChannelBlock.ReadFramesDictI32(1, rawDataSegmentSize, out lChkSum);
                                // The data mode is read again on every callback, and the key
                                // remapping below depends on it.
                                DataModeEnumNet                                         dataGetMode = meaDevice.GetDataMode((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

                                if(dataGetMode == DataModeEnumNet.MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_FLOAT_RESOLUTION)
                                {
                                    for(int i = 0; i < DataCh2.Keys.Count; i++)
                                    {
                                        // Reads DataCh2 at the first key + i, so the digital keys
                                        // must be consecutive. In float-resolution mode a first
                                        // key of 96 maps to 64, so keys 96 and 97 become 64 and
                                        // 65.
                                        DataCh1.Add(DataCh2.Keys.First() * 2 / 3 + i, DataCh2[DataCh2.Keys.First() + i]);
                                    }
                                }
                                else if(dataGetMode == DataModeEnumNet.MCDAQLib_DATAMODE_32BIT_INT_EXTENDED_INT_RESOLUTION)
                                {
                                    for(int i = 0; i < DataCh2.Keys.Count; i++)
                                    {
                                        // In int-resolution mode the first key is halved. For
                                        // example, keys 96 and 97 become 48 and 49.
                                        DataCh1.Add(DataCh2.Keys.First() / 2 + i, DataCh2[DataCh2.Keys.First() + i]);
                                    }
                                }

                                // We do not use the chunk directly, because we put chunks together into a queue
                                dataQueueI.Add(DataCh1);
                            }

                        }
                        catch (CUsbExceptionNet)
                        {
                            // Ignore USB errors
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the prefix and the dictionary's keys, each followed by a space, as one trace
        /// line. For example, prefix "A" with keys 1 and 2 gives "A 1 2 ". A null dictionary writes
        /// nothing.
        /// </summary>
        private static void WriteListOfChannelValsOfHwIDs(string prefix, Dictionary<int, int[]> channelValues)
        {
            if (channelValues == null)
                return;

            string hwIds = string.Empty;

            foreach (var hwId in channelValues.Keys)
                hwIds += hwId + " ";

            Trace.WriteLine(prefix + " " + hwIds);
        }
    }
}
