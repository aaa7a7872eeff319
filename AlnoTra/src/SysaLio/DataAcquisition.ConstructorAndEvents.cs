/*
 * Sets up the acquisition instrument: the constructor creates two digital event detectors,
 * registers the output stream ports, prepares a polling timer and resets layout and statistics
 * state. The protected and public On… methods raise the matching events for subscribers.
 * Detections from the STG sideband detector go to OnStgSidebandEvtDetectHandler. That handler
 * picks an array index from the stimulus sideband stream's group IDs and passes a converted event
 * to the display view model. The DataAcquisitionSettings property is a typed view of
 * base.Settings, so the constructor must assign a DataAcquisitionSettings instance before anything
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using System.Timers;

using Branelor.DataStream;
using Branelor.DeviceTools;

using GalteLio.InstrumentManagement;



using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;

using NorneMex.Utilities;





using GalteLio.Numerics;


using YAXLib;

using JaldeVia;
using WelraTra;

using GalteLio.IPC.DigitalOut;




namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument
        , IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        /// <summary>
        /// Each index map has its own lock object, so the primary and secondary maps can be guarded
        /// independently and holding one lock does not block users of the other.
        /// </summary>
        private readonly Dictionary<int, int> primaryIndexMap = new Dictionary<int, int>();
        private readonly object primaryIndexMapLock = new object();
        private readonly Dictionary<int, int> secondaryIndexMap = new Dictionary<int, int>();
        private readonly object secondaryIndexMapLock = new object();

        public DataAcquisition()
        {
            // Detects events on 8 digital bits of the STG sideband data; each detection is
            // forwarded to OnStgSidebandEvtDetectHandler.
            stgSidebandEventDetector = new Branelor.DigitalEventTool.DigitalEventTool(0, "STG Sideband Event Detector", false);
            stgSidebandEventDetector.SetDataQueueLimit(false, long.MaxValue);
            stgSidebandEventDetector.SetDigitalBits(8);
            stgSidebandEventDetector.EvtDetect += OnStgSidebandEvtDetectHandler;

            // The feedback detector reads 16 digital bits, twice the width of the STG sideband
            // detector, and hands its detections to SendEventTimestamps.
            feedbackEventDetector = new Branelor.DigitalEventTool.DigitalEventTool(0, "Feedback Event Detector", false);
            feedbackEventDetector.SetDataQueueLimit(false, long.MaxValue);
            feedbackEventDetector.SetDigitalBits(16);
            feedbackEventDetector.EvtDetect += SendEventTimestamps;


            // This must be a DataAcquisitionSettings instance, because the DataAcquisitionSettings
            // property casts base.Settings to that type on every read.
            Settings = new DataAcquisitionSettings();

            // Of the sampled streams, only raw electrode, gyroscope and accelerometer pass true as
            // the last constructor argument; the feedback event stream does too.
            rawElectrodeStreamSettings = new SampledDataStreamSettings(EnStreamType.Electrode,
                EnStreamSpecificType.ElectrodeRaw,
                "Electrode Raw Data", true)
            {InfoStream = new InfoStreamAnalog()};
            AddDataOutPort(rawElectrodeStreamSettings);

            analogStreamSettings = new SampledDataStreamSettings(EnStreamType.AnalogAux4Mc,
                EnStreamSpecificType.AnalogAux4Mc,
                "Analog Data", false)
            { InfoStream = new InfoStreamAnalog() };
            AddDataOutPort(analogStreamSettings);

            digitalStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.DigitalAux4Mc,
                "Digital Data", false)
            { InfoStream = new InfoStreamAnalog() };
            AddDataOutPort(digitalStreamSettings);

            // Feedback data shares the DigitalAux4Mc stream type with the digital, quality,
            // stimulus, SCU and PELTAVIK streams. Only the specific type tells them apart.
            feedbackStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.DigitalAux4McMe2100Feedback,
                "Feedback Data", false)
            {InfoStream = new InfoStreamAnalog { DataSubType = enAnalogSubType.Digital }};
            AddDataOutPort(feedbackStreamSettings);

            // Unlike the other ports, this one is a plain StreamSettings carrying event info
            // rather than sampled analog info.
            feedbackEventStreamSettings = new StreamSettings(EnStreamType.Event,
                EnStreamSpecificType.DigitalEventMe2100Feedback,
                "Feedback Events", true)
                { InfoStream = new InfoStreamEvent() {DataSubType = enEventSubType.Event} };
            AddDataOutPort(feedbackEventStreamSettings);

            gyroDataStreamSettings = new SampledDataStreamSettings(EnStreamType.AnalogAux4Mc,
                EnStreamSpecificType.AnalogGyroAux4Mc,
                "Gyroscope Data", true)
            { InfoStream = new InfoStreamAnalog() };
            AddDataOutPort(gyroDataStreamSettings);

            acceleroDataStreamSettings = new SampledDataStreamSettings(EnStreamType.AnalogAux4Mc,
                EnStreamSpecificType.AnalogAcceleroAux4Mc,
                "Accelerometer Data", true)
            { InfoStream = new InfoStreamAnalog() };
            AddDataOutPort(acceleroDataStreamSettings);

            opticalCurrentDataStreamSettings = new SampledDataStreamSettings(EnStreamType.AnalogAux4Mc,
                EnStreamSpecificType.AnalogOpticalCurrent,
                "Optical Stimulation Current", false)
            {InfoStream = new InfoStreamAnalog()};
            AddDataOutPort(opticalCurrentDataStreamSettings);

            qualitySidebandDataStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.SidebandQuality,
                "Quality Sideband Data", false)
            { InfoStream = new InfoStreamAnalog() };
            AddDataOutPort(qualitySidebandDataStreamSettings);

            // OnStgSidebandEvtDetectHandler reads the group IDs of this stream's entities to work
            // out which array a stimulator event belongs to.
            stimulusSidebandDataStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.SidebandStimulus,
                "Stimulator Sideband Data", false)
            {InfoStream = new InfoStreamAnalog { DataSubType = enAnalogSubType.Digital }};
            AddDataOutPort(stimulusSidebandDataStreamSettings);

            scuSidebandDataStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.SidebandStimulusScu,
                "Scu Sideband Data", false)
            { InfoStream = new InfoStreamAnalog() };
            AddDataOutPort(scuSidebandDataStreamSettings);

            peltavikQualityDataStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.PeltavikQuality,
                "PELTAVIK Quality Data", false)
            {InfoStream = new InfoStreamAnalog()};
            AddDataOutPort(peltavikQualityDataStreamSettings);

            isConfigured = false;

            // The timer starts disabled and fires CheckRfTimer every 2000 ms once enabled;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler does not
            // run on the UI thread.
            timer = new System.Timers.Timer();
            timer.Enabled = false;
            timer.Interval = 2000d;
            timer.Elapsed += CheckRfTimer;

            // No layout has been remembered yet, so the flag starts false and the stored layout
            // starts null.
            recentForNotResetDisplayElectrodeArrayLayoutSet = false;
            recentForNotResetDisplayElectrodeArrayLayout = null;

            lockElectrodeStatisticsChanged = false;

            // Per-electrode statistics keyed by an int ID; starts empty.
            electrodeStatistics = new Dictionary<int, DescriptiveStatistics>();
            
            // The switch level for "DaqTraceSwitch" comes from the application configuration, not
            // from this code.
            _traceSwitch = new TraceSwitch("DaqTraceSwitch", "Trace information for data acquisition");

            // Multi-well mode starts on and is exposed read-only through IsW2100MultiWellMode.
            isW2100MultiWellMode = true;
        }

        public event Action<ConnectedHeadstageChangedEventArgs> EvtConnectedWpaHeadstagesChanged;

        /// <summary>
        /// The null-conditional invoke reads the delegate once, so no subscribers means nothing
        /// happens, and an unsubscribe between check and call cannot cause a null reference.
        /// </summary>
        protected virtual void OnEvtConnectedWpaHeadstagesChanged(ConnectedHeadstageChangedEventArgs args)
        {
            EvtConnectedWpaHeadstagesChanged?.Invoke(args);
        }

        public event Action<ConnectedHeadstageChangedEventArgs> EvtConnectedMe2100HeadstagesChanged;

        protected void OnEvtConnectedMe2100HeadstagesChanged(ConnectedHeadstageChangedEventArgs obj)
        {
            EvtConnectedMe2100HeadstagesChanged?.Invoke(obj);
        }

        public event Action<W2100AudioSettingsChangedEventArgs> EvtW2100AudioSettingsChanged;

        protected virtual void OnEvtW2100AudioSettingsChanged(W2100AudioSettingsChangedEventArgs obj)
        {
            EvtW2100AudioSettingsChanged?.Invoke(obj);
        }

        public event Action<MeaLayoutChangedEventArgs> EvtMeaLayoutChanged;

        protected virtual void OnEvtMeaLayoutChanged(MeaLayoutChangedEventArgs obj)
        {
            EvtMeaLayoutChanged?.Invoke(obj);
        }

        public event Action<MeaArrayChangedEventArgs> EvtMeaArrayChanged;

        protected virtual void OnEvtMeaArrayIndexChanged(MeaArrayChangedEventArgs obj)
        {
            EvtMeaArrayChanged?.Invoke(obj);
        }

        public event Action<W2100HeadstageChangedEventArgs> EvtW2100HeadstageChanged;
        /// <summary>
        /// Unlike the other raisers, this one is public, so code outside the class can raise the
        /// headstage-changed event.
        /// </summary>
        public virtual void OnEvtW2100HeadstageChanged(W2100HeadstageChangedEventArgs obj)
        {
            EvtW2100HeadstageChanged?.Invoke(obj);
        }

        public event Action<ExperimentTimerChangedEventArgs> EvtTimerActivated;

        /// <summary>
        /// Settings of the instrument.
        /// Must always equal to Settings property of base, but more specific.
        /// </summary>
        public DataAcquisitionSettings DataAcquisitionSettings
        {
            // Throws InvalidCastException if base.Settings holds another settings type, and
            // returns null if it is null.
            get { return (DataAcquisitionSettings) base.Settings; }
            set { base.Settings = value; }
        }

        public bool IsW2100MultiWellMode => isW2100MultiWellMode;

        /// <summary>
        /// Virtual virtual UI device id needed to configure the physical digital out device
        /// </summary>
        public int VirtualVirtualDeviceOfDigitalOutMaster => m_dacqDigitalOutControl.GetSharedMemoryInfo().VirtualVirtualDeviceOfDigitalOutMaster;

        /// <summary>
        /// Returns true if Graphene Offset Correction is activated
        /// and data is from MEA 2100 LP
        /// </summary>
        public bool IsGrapheneTest => GlobalEnvironment is {GrapheneOffsetCorrection: true} && m_DataSource is {DeviceID: {Me2100Settings: not null}};

        private void OnStgSidebandEvtDetectHandler(Branelor.DigitalEventTool.DigitalEventTool.DetectEventArgs obj)
        {
            int arrayIndex;
            // A single array index is only derived for ME2100 or MEA2100 LP devices outside
            // multi-instance mode; every other case uses array 0.
            if (m_DataSource.DeviceID.IsMe2100OrMea2100LpDevice() && !m_DataSource.Me2100Settings.IsMe2100MultiInstanceMode)
            {
                List<int> groupIds = ((InfoStreamAnalog) stimulusSidebandDataStreamSettings.InfoStream).Entities.GetGroupIDs();
                // Sorting makes the index positional. Example: group IDs {3, 1, 2} sort to {1, 2,
                // 3}, so a selected array index of 2 gives arrayIndex 1; a selected value not
                // among the IDs gives -1.
                groupIds.Sort();
                arrayIndex = groupIds.IndexOf(rawElectrodeStreamSettings.SelectedArrayIndex);
            }
            else
            {
                arrayIndex = 0;
            }

            // Copies ID, timestamp, duration and the Last flag unchanged, and casts each Info
            // entry to int into a new array, building a DataEvent<int> for the display.
            var stimulatorEvent = new DataEvent<int>(obj.DataEvent.EventID, obj.DataEvent.TimeStamp, obj.DataEvent.Duration,
                obj.DataEvent.Last, Array.ConvertAll(obj.DataEvent.Info, info => (int) info));
            // The display view model files the stimulator event under the array index derived
            // above.
            m_DataAcquisitionViewModel.DaqDisplayViewModel.AddStimulatorEvent(arrayIndex, stimulatorEvent);
        }
    }
}
