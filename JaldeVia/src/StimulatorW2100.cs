/*
 * Wraps a USB stimulator behind a small API that reports USB failures either as result objects or
 * by dropping them. The constructor creates the USB connection object, builds the stimulator
 * function object on it and subscribes StgPollStatus to its poll event. Initialize must then run
 * to connect, start polling and send a stop. While polling runs, each status word is split into
 * per-channel trigger states for four headstages and raised as EvtHeadstageState. Trigger setup
 * reads the selected time slot on every call, so a headstage should be selected first, and
 * Download sends the two-channel StimulusData, which the caller must set beforehand.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DeviceTools;
using Branelor.Tools;
using Branelor.DeviceList;
using Branelor.Usb;

namespace JaldeVia
{
    /// <summary>
    /// One instance serves one device, whose DeviceID is fixed at construction and used by Connect
    /// to find the USB list entry.
    /// </summary>
    public class StimulatorW2100
    {
        private readonly CBranelorUsbNet branelorUsbNet;
        /// <summary>
        /// Every device command in this class goes through this object, which shares the USB
        /// connection created in the constructor.
        /// </summary>
        private CW2100_StimulatorFunctionNet stg;
        private DeviceID DeviceID
        {
            get;
            set;
        }
        /// <summary>
        /// Index 0 and 1 are the two stimulator channels; Item1 holds timestamps and Item2 the
        /// matching analog values, both read by Download.
        /// </summary>
        public Tuple<List<long>, List<int>>[] StimulusData
        {
            get;
            set;
        }
        /// <summary>
        /// Raised from the poll callback, with one HeadstageState per headstage in time slots 0 to
        /// 3.
        /// </summary>
        public event Action<HeadstageStateEventArgs> EvtHeadstageState;

        public StimulatorW2100(DeviceID deviceID)
        {
            DeviceID = deviceID;
            branelorUsbNet = new CBranelorUsbNet();
            // The stimulator object must be built on the same connection instance that Connect
            // later opens, and the poll handler is attached here so it is in place before polling
            // starts.
            stg = new CW2100_StimulatorFunctionNet(branelorUsbNet);
            stg.PollStatusEvent += StgPollStatus;
        }

        /// <summary>
        /// Decodes one poll status word: the low 16 bits hold a 2-bit trigger state per channel,
        /// two channels per headstage, and the top byte holds error bits. For example 0x41 gives a
        /// = 1 and d = 1, with all other fields 0.
        /// </summary>
        private void StgPollStatus(uint pollStatus, StgStatusNet stgState, int[] noise)
        {
            uint hsErrorMask = (pollStatus & 0xFF000000) >> 24; // 0xFF000000 errors of all HS mask: 4 * 2 (2 bits per HS)
            bool hs1Err0 = ((hsErrorMask & 0x1) > 0);
            bool hs2Err0 = ((hsErrorMask & 0x2) > 0);
            bool hs3Err0 = ((hsErrorMask & 0x4) > 0);
            bool hs4Err0 = ((hsErrorMask & 0x8) > 0);
            bool hs1Err1 = ((hsErrorMask & 0x10) > 0);
            bool hs2Err1 = ((hsErrorMask & 0x20) > 0);
            bool hs3Err1 = ((hsErrorMask & 0x40) > 0);
            bool hs4Err1 = ((hsErrorMask & 0x80) > 0);
            bool hsError = (hs1Err0 || hs2Err0 || hs3Err0 || hs4Err0 ||
                            hs1Err1 || hs2Err1 || hs3Err1 || hs4Err1);

            // trigger status: 2 bits per channel, 2 channels per HS (HS1 bits 0-3, HS2 bits 4-7, ...)
            int a = (int)(pollStatus & 0x3);         // 0x00000003
            // Casting to int can make the value negative when the top error bit is set, but every
            // shift here is at most 14 and the & 0x3 keeps only the two wanted bits.
            int b = ((int)pollStatus >> 2) & 0x3;    // 0x0000000C
            int c = ((int)pollStatus >> 4) & 0x3;    // 0x00000030
            int d = ((int)pollStatus >> 6) & 0x3;    // 0x000000C0
            int e = ((int)pollStatus >> 8) & 0x3;    // 0x00000300
            int f = ((int)pollStatus >> 10) & 0x3;   // 0x00000C00
            int g = ((int)pollStatus >> 12) & 0x3;   // 0x00003000
            int h = ((int)pollStatus >> 14) & 0x3;   // 0x0000C000

            Stg200xTriggerStatusEnumNet hs1Ch1TriggerState = (Stg200xTriggerStatusEnumNet)a;
            Stg200xTriggerStatusEnumNet hs1Ch2TriggerState = (Stg200xTriggerStatusEnumNet)b;
            Stg200xTriggerStatusEnumNet hs2Ch1TriggerState = (Stg200xTriggerStatusEnumNet)c;
            Stg200xTriggerStatusEnumNet hs2Ch2TriggerState = (Stg200xTriggerStatusEnumNet)d;
            Stg200xTriggerStatusEnumNet hs3Ch1TriggerState = (Stg200xTriggerStatusEnumNet)e;
            Stg200xTriggerStatusEnumNet hs3Ch2TriggerState = (Stg200xTriggerStatusEnumNet)f;
            Stg200xTriggerStatusEnumNet hs4Ch1TriggerState = (Stg200xTriggerStatusEnumNet)g;
            Stg200xTriggerStatusEnumNet hs4Ch2TriggerState = (Stg200xTriggerStatusEnumNet)h;

            // Each state starts with both channels not running; only an exact RUNNING trigger
            // state sets a flag, so any other value counts as stopped.
            HeadstageState hs1 = new HeadstageState(0);
            if (hs1Ch1TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs1.Channel1Running = true;
            }
            if (hs1Ch2TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs1.Channel2Running = true;
            }
            HeadstageState hs2 = new HeadstageState(1);
            if (hs2Ch1TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs2.Channel1Running = true;
            }
            if (hs2Ch2TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs2.Channel2Running = true;
            }
            HeadstageState hs3 = new HeadstageState(2);
            if (hs3Ch1TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs3.Channel1Running = true;
            }
            if (hs3Ch2TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs3.Channel2Running = true;
            }
            HeadstageState hs4 = new HeadstageState(3);
            if (hs4Ch1TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs4.Channel1Running = true;
            }
            if (hs4Ch2TriggerState == Stg200xTriggerStatusEnumNet.TRG_STATUS_RUNNING)
            {
                hs4.Channel2Running = true;
            }

            // The delegate is copied to a local first so an unsubscribe on another thread between
            // the null check and the call cannot leave a null to invoke.
            Action<HeadstageStateEventArgs> handler = EvtHeadstageState;
            if (handler != null)
            {
                handler(new HeadstageStateEventArgs(hs1, hs2, hs3, hs4));
            }
        }

        /// <summary>
        /// Returns a fail result if the connection cannot be made or a USB exception escapes; on
        /// success the device is left with its channels stopped.
        /// </summary>
        public DeviceResult Initialize()
        {
            DeviceResult result = DeviceResult.CreateOkResult();
            try
            {
                if (Connect())
                {
                    // Trigger map 3 has bits 0 and 1 set, so both trigger lines get a stop right
                    // after connecting.
                    Stop(3);
                }
                else
                {
                    result = DeviceResult.CreateFailResult("Failed to connect to STG device.");
                }
            }
            catch (CUsbExceptionNet ex)
            {
                result = DeviceResult.CreateFailResult(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the USB connect call returns 0; any USB exception is turned into
        /// false.
        /// </summary>
        private bool Connect()
        {
            bool result;
            try
            {
                CBranelorUsbListEntryNet listEntry = Branelor.DeviceList.DeviceList.GetListEntryForDeviceID(DeviceID, DeviceEnumNet.UNKNOWN);
                // The lock mask comes from the device's configuration; a nonzero return code means
                // the connect failed.
                result = (branelorUsbNet.Connect(listEntry, DeviceID.PropDeviceConfig.LockMaskStg) == 0U);
                // Polling starts here and is what drives StgPollStatus; Disconnect stops it again.
                stg.StartPoll();
            }
            catch (CUsbExceptionNet)
            {
                result = false;
            }
            return result;
        }

        public bool IsConnected()
        {
            return branelorUsbNet.IsConnected();
        }

        /// <summary>
        /// Polling is stopped before the USB link is closed, and USB errors while tearing down are
        /// dropped.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                stg.StopPoll();
                branelorUsbNet.Disconnect();
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// Any USB error is dropped, so the caller cannot tell whether the slot changed;
        /// SetSelectedTimeslotNr does the same call but reports failure.
        /// </summary>
        public void SelectHeadstage(int timeSlotNumber)
        {
            try
            {
                stg.SelectTimeSlot(timeSlotNumber);
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// Returns -1 when reading the slot throws a USB exception.
        /// </summary>
        public int GetSelectedHeadstageTimeSlot()
        {
            int result;
            try
            {
                result = stg.GetTimeSlot();
            }
            catch (CUsbExceptionNet)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Where a stimulator trigger comes from; only DigIn uses a bit offset.
        /// </summary>
        public enum enTrigger { Manual, Feedback, DigIn }
        public enum enEdge { Rising, Falling }

        /// <summary>
        /// Manual maps to TRG_SOURCE_NONE with data 0, Feedback to the feedback source with data 0,
        /// and DigIn to the DIO source with data set to bitOffset. USB errors are dropped.
        /// </summary>
        public void SetStartTrigger(int stgChannel, enTrigger trigger, int bitOffset, enEdge edge)
        {
            try
            {
                W2100DigitalSourceEnumNet triggerChannel = W2100DigitalSourceEnumNet.TRG_SOURCE_NONE;
                int data = 0;
                switch (trigger)
                {
                    case enTrigger.Manual: 
                        break;
                    case enTrigger.Feedback:
                        triggerChannel = W2100DigitalSourceEnumNet.TRG_SOURCE_FEEDBACK;
                        break;
                    case enTrigger.DigIn:
                        triggerChannel = W2100DigitalSourceEnumNet.TRG_SOURCE_DIO;
                        data = bitOffset;
                        break;
                }
                DigitalStimulatorTriggerSlopeEnumNet slope = DigitalStimulatorTriggerSlopeEnumNet.RISING_EDGE;
                if (edge == enEdge.Falling)
                {
                    slope = DigitalStimulatorTriggerSlopeEnumNet.FALLING_EDGE;
                }
                // The slot is read again for each of the two calls, and a failed read passes -1 on
                // to the device call.
                stg.SetDigitalStimulatorTrigger(GetSelectedHeadstageTimeSlot(), DigitalStimulatorTriggerEventEnumNet.START, stgChannel, triggerChannel, data);
                stg.SetDigitalStimulatorTriggerSlope(GetSelectedHeadstageTimeSlot(), DigitalStimulatorTriggerEventEnumNet.START, stgChannel, slope);
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// Same mapping as SetStartTrigger, but the source and slope are written for the STOP
        /// event.
        /// </summary>
        public void SetStopTrigger(int stgChannel, enTrigger trigger, int bitOffset, enEdge edge)
        {
            try
            {
                W2100DigitalSourceEnumNet triggerChannel = W2100DigitalSourceEnumNet.TRG_SOURCE_NONE;
                int data = 0;
                switch (trigger)
                {
                    case enTrigger.Manual:
                        break;
                    case enTrigger.Feedback:
                        triggerChannel = W2100DigitalSourceEnumNet.TRG_SOURCE_FEEDBACK;
                        break;
                    case enTrigger.DigIn:
                        triggerChannel = W2100DigitalSourceEnumNet.TRG_SOURCE_DIO;
                        data = bitOffset;
                        break;
                }
                DigitalStimulatorTriggerSlopeEnumNet slope = DigitalStimulatorTriggerSlopeEnumNet.RISING_EDGE;
                if (edge == enEdge.Falling)
                {
                    slope = DigitalStimulatorTriggerSlopeEnumNet.FALLING_EDGE;
                }
                stg.SetDigitalStimulatorTrigger(GetSelectedHeadstageTimeSlot(), DigitalStimulatorTriggerEventEnumNet.STOP, stgChannel, triggerChannel, data);
                stg.SetDigitalStimulatorTriggerSlope(GetSelectedHeadstageTimeSlot(), DigitalStimulatorTriggerEventEnumNet.STOP, stgChannel, slope);
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// The bit map is passed on as an unsigned value; USB errors are dropped.
        /// </summary>
        public void Start(int triggerMap)
        {
            try
            {
                stg.SendStart((uint)triggerMap);
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        public void Stop(int triggerMap)
        {
            try
            {
                stg.SendStop((uint)triggerMap);
            }
            catch(CUsbExceptionNet)
            {
            }
        }

        public enum EnStgDestination { Neuro, Opto }

        /// <summary>
        /// Sends StimulusData for channels 0 and 1 to the chip or the opto output, in continuous
        /// mode when contMode is true. Returns the first failure as a fail result; channel 0 may
        /// already be on the device when channel 1 fails.
        /// </summary>
        public DeviceResult Download(bool contMode, EnStgDestination stgDestination)
        {
            DeviceResult stgDownloadResult = DeviceResult.CreateOkResult();
            try
            {
                // A null or too-short StimulusData array throws here and is reported through the
                // general catch below.
                for (int i=0; i<2; i++)
                {
                    // A null entry clears that channel on the device instead of leaving old data
                    // there.
                    if (StimulusData[i] != null)
                    {
                        ulong[] timestamps = new ulong[StimulusData[i].Item1.Count];
                        for (int j=0; j<StimulusData[i].Item1.Count; j++)
                        {
                            // Integer division truncates, so a timestamp of 2500 becomes 2; a
                            // negative value makes the conversion throw, which lands in the
                            // general catch.
                            timestamps[j] = System.Convert.ToUInt64(StimulusData[i].Item1[j] / 1000);
                        }
                        int[] analogValues = StimulusData[i].Item2.ToArray();
                        // contMode becomes 1 or 0 through the uint conversion, and the destination
                        // enum is mapped to the chip or opto target.
                        var stgData = stg.PrepareData(
                            i, 
                            analogValues, 
                            timestamps, 
                            stgDestination == EnStgDestination.Neuro ? STG_DestinationEnumNet.TO_CHIP : STG_DestinationEnumNet.TO_OPTO, 
                            System.Convert.ToUInt32(contMode));
                        // The prepared size is checked against the device's pattern memory before
                        // sending, so an oversized signal is never written.
                        if (stgData.DeviceDataLength <= stg.GetStimulationPatternMemory())
                        {
                            stg.SendPreparedData(i, stgData, stgDestination == EnStgDestination.Neuro ? STG_DestinationEnumNet.TO_CHIP : STG_DestinationEnumNet.TO_OPTO);
                        }
                        else
                        {
                            // The channel number in the message is one-based, so index 1 is
                            // reported as channel 2; the loop stops and later channels are left
                            // untouched.
                            stgDownloadResult = DeviceResult.CreateFailResult(String.Format("Not enough memory to download signal in channel {0}. Download failed.", i + 1));
                            break;
                        }
                    }
                    else
                    {
                        stg.ClearChannelData(i);
                    }
                }
            }
            catch (CUsbExceptionNet ex)
            {
                string errorString = "Failed to download stimulus: " + ex.Message;
                // These two status codes get a message that points at an invalid stimulus
                // parameter on the headstage; all other USB errors keep the generic text.
                if ((ex.Status == 0xA0230009) || (ex.Status == 0xA0230008))
                {
                    errorString = "Failed to download stimulus: Invalid stimulus parameter value on headstage\nError: " + ex.Message;
                }
                stgDownloadResult = DeviceResult.CreateFailResult(errorString);
            }
            catch (Exception ex)
            {
                stgDownloadResult = DeviceResult.CreateFailResult("Error downloading stimulus: " + ex.Message);
            }
            return stgDownloadResult;
        }

        /// <summary>
        /// Same selection as SelectHeadstage, but a USB failure comes back as a fail tuple with the
        /// exception message.
        /// </summary>
        public ResultTuple SetSelectedTimeslotNr(int timeslotNumber)
        {
            ResultTuple result = ResultTuple.CreateOkTuple();
            try
            {
                stg.SelectTimeSlot(timeslotNumber);
            }
            catch (CUsbExceptionNet ex)
            {
                result = ResultTuple.CreateFailTuple("Failed to select headstage for stimulation: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Per-headstage snapshot built from one poll status word; only TimeSlotNumber is fixed
        /// after construction.
        /// </summary>
        public class HeadstageState
        {
            public int TimeSlotNumber
            {
                get;
                private set;
            }
            public bool Channel1Running
            {
                get;
                set;
            }
            public bool Channel2Running
            {
                get;
                set;
            }
            public HeadstageState(int timeSlotNumber)
            {
                TimeSlotNumber = timeSlotNumber;
                Channel1Running = false;
                Channel2Running = false;
            }
        }

        /// <summary>
        /// Holds the four headstage snapshots of one poll, in time slot order 0 to 3.
        /// </summary>
        public class HeadstageStateEventArgs
        {
            public HeadstageState HS1
            {
                get;
                private set;
            }

            public HeadstageState HS2
            {
                get;
                private set;
            }
            
            public HeadstageState HS3
            {
                get;
                private set;
            }
            
            public HeadstageState HS4
            {
                get;
                private set;
            }

            public HeadstageStateEventArgs(HeadstageState hs1, HeadstageState hs2, HeadstageState hs3, HeadstageState hs4)
            {
                HS1 = hs1;
                HS2 = hs2;
                HS3 = hs3;
                HS4 = hs4;
            }
        }
    }
}
