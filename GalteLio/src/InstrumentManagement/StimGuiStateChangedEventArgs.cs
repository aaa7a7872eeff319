/*
 * Snapshot of the stimulator GUI state for one device. It holds the start/stop-all label and
 * enablement, two running counts, the download-and-start mode, whether start and stop are allowed,
 * and which stimulus IDs are defined. The constructor fixes every value, and the properties have
 * no public setters.
 */
using Branelor.DeviceTools;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public class StimGuiStateChangedEventArgs
    {
        public StimGuiStateChangedEventArgs(DeviceID devID, string startStopAllDescription, bool startStopAllEnabled, int numberOfStgsRunning, int numberOfAllStgsRunning,
                                            bool downloadAndStart, bool startStgAllowed, bool stopStgAllowed, Dictionary<int, bool> stimulusDefined)
        {
            this.DeviceID = devID;
            this.StartStopAllDescription = startStopAllDescription;
            this.StartStopAllEnabled = startStopAllEnabled;
            this.NumberOfStgsRunning = numberOfStgsRunning;
            this.NumberOfAllStgsRunning = numberOfAllStgsRunning;
            this.DownloadAndStart = downloadAndStart;
            this.StartStgAllowed = startStgAllowed;
            this.StopStgAllowed = stopStgAllowed;
            // The dictionary is copied, so later changes by the caller don't reach the event. A
            // null argument leaves StimulusDefined null, so readers must check it.
            if (stimulusDefined != null)
                this.StimulusDefined = new Dictionary<int, bool>(stimulusDefined);
        }

        public DeviceID DeviceID { get; }

        public string StartStopAllDescription
        {
            get;
            private set;
        }
        public bool StartStopAllEnabled
        {
            get;
            private set;
        }
        public int NumberOfStgsRunning
        {
            get;
            private set;
        }
        public int NumberOfAllStgsRunning
        {
            get;
            private set;
        }
        public bool DownloadAndStart
        {
            get;
            private set;
        }
        public bool StartStgAllowed
        {
            get;
            private set;
        }
        public bool StopStgAllowed
        {
            get;
            private set;
        }
        public Dictionary<int, bool> StimulusDefined
        {
            get;
            private set;
        }
    }
}
