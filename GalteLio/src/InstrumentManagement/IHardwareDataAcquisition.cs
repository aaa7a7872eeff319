using GalteLio.IPC;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// interface for an data sampling instrument, which can be used in daq
    /// </summary>
    public interface IHardwareDataAcquisition
    {
        /// <summary>
        /// reports the status of the daq instrument
        /// </summary>
        event Action<DaqStatusChangedEventArgs> EvtStatusChanged;

        /// <summary>
        ///  informes about the end of a mini recording
        /// </summary>
        event Action EvtMiniRecordingFinished;

        /// <summary>
        /// informs about the status suspend change.
        /// </summary>
        event Action EvtMiniSuspend;

        /// <summary>
        /// Powers the SCU headstage on or off.
        /// </summary>
        void PowerScuHs(bool power);
        bool IsScuHsAvailable();
        void DisplaySuspendLabel(bool suspended);
        void DisplaySuspendTime(long suspendTime);
        /// <summary>
        /// The following Handle methods react to changes made by other program instances, which are
        /// passed as shared-memory infos.
        /// </summary>
        void HandleSampleRateChangeOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleDataAcquisitionRunningChangeOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleW2100HeadstageSelectedChangedOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleW2100AudioSettingsChangedOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        /// <summary>
        /// The tick is in microseconds.
        /// </summary>
        long GetTickInMicroSec();
        List<BitInfo> GetBitInfos();
        void SetIsStimulatorRunning(bool atLeastOneStimulatorIsRunning);
        /// <summary>
        /// The colors are keyed by an int, and the count of stimulators per headstage comes with
        /// them.
        /// </summary>
        void SetStimulationToolColors(int numberOfStimulatorsPerHeadstage, Dictionary<int, Color> stimulationToolColors);
        void ClearStimulationToolColors();
    }
}
