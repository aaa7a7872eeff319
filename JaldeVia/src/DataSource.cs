using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Branelor.DataStream;
using Branelor.Usb;
using Branelor.DeviceTools;
#if PublicJaldeVia
using RhSubHoldStageSize = Branelor.Usb.StructConstants.RhSubHoldStageSize; //original name [JaldeViaList.RhSubHoldStageSize]
#else
using Branelor.DeviceList;
#endif

namespace JaldeVia
{
    /// <summary>
    /// All information which are required for the interpretation of a data block have been stored in this structure.
    /// </summary>
    public partial class DataSource : IDisposable
    {
        // This event delegate and class is used to send the converted data back to the subscribers.
        #region DataIEventHandler
        public event Action<object, DataIEventArgs> EvtElectrodeChannelDataI;
        public event Action<object, DataIEventArgs> EvtAuxiliaryChannelDataI;
        public event Action<object, DataIEventArgs> EvtDigitalChannelDataI;
        public event Action<object, DataIEventArgs> EvtFeedbackChannelDataI;
        public event Action<object, DataIEventArgs> EvtStgStatusChannelDataI;
        public event Action<object, DataIEventArgs> EvtScuStatusChannelDataI;
        public event Action<object, DataIEventArgs> EvtPeltavikQualityChannelDataI;
        public event Action<object, DataIEventArgs> EvtQualityChannelDataI;
        public event Action<object, DataIEventArgs> EvtAccChannelDataI;
        public event Action<object, DataIEventArgs> EvtGyroChannelDataI;
        public event Action<object, DataIEventArgs> EvtOptoStimCurrentChannelDataI;

        // This event delegate and class is used for the processing side of the API to inform itself about incomming data for example to set buffers to empty.
        public event Action<SegmentTickEventArgs> EvtDataSegmentTick;
        volatile bool correctOffset, measureOffset, measureOffsetOn;
        volatile bool syncNextRecording; // Sync next recording start time.
        volatile bool synchStop; // Only for hardware sync --> Sync stop time for all devices in the same sync group.
        private int rawDataSegmentSize; //variable denoting the number of frames +1 in each one raw data block
        private AdcChannelGroups w2100AdcChannelGroups;//variables required for W2100
        private Dictionary<int, int> w2100ChannelDictionary;



        #region Event
        public event StateEventHandler EvtState;
        #endregion
        #region Elapsed time
        private long elapsedTime;
        #endregion

        #region BranelorChComponents
        //Only used for calculating the Gain of the electrode channels
        const int totalNumElectrodeChannels = 64;
        #endregion


        #endregion
        #region variables
        int numAnalogChannels;

        private bool realtimeFeedbackOn;
        /// <summary>
        /// Selected hardware channels to listen for data.
        /// </summary>
        internal CMeaDeviceNet meaDevice;
        private List<int> selectedHwChannels;
        private long timeStampRecording; // Absolute time stamp when recording or streaming was started.
        #endregion



        public event Action EvtMiniRecordingFinished;
        private long oldTimeStampRecording; // Old recording time stamp for buffer handling when streaming.
        private bool[] dataSended;
        private long prevTimeStampDigital;
        private long prevTimeStampQuality;
        private long prevTimeStampElectrodes;

        public event DataQueueWatchdogEventHandler EvtDataQueueWatchdogTriggered;

        private readonly DataSourceDigitalOut dataSourceDigitalOut;
        private readonly DataSourceWireless dataSourceWireless;
        private readonly DataSourceFeedbackFunctions dataSourceFeedbackFunctions;

        #region Wireless
        private EnWirelessWakingState wirelessWakingState;
        private const double WirelessSleepTimerTolerance = 0.2; // 20 percent
        #endregion

        #region TimeConstant
        /// <summary>
        /// This constant describes a time frame from the time, when the data are received from the USB device, until the data is provided at the event delegate in 100ns "units". If one uses 300000, that means 30ms.
        /// </summary>
        private const long UsbLatency = 300000;
        #endregion

        private const long StimulusDownloadDurationPerChannel = 700000; // 700000 = 70ms

        private const long SuspendModeSettlingTimeAfterSleepAt1HzHighPass = 5000000;

        private const long SuspendModeSettlingTimeAfterSleepAt100MHzHighPass = 17000000;
    }
}
