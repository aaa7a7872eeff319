using Branelor.DeviceTools;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Reports stimulator status per stimulus number, optionally limited to the stimuli that are
    /// active.
    /// </summary>
    public class StgStatusChangedEventArgs
    {
        /// <summary>
        /// stat of activity for each stimulus id
        /// </summary>
        private readonly List<int> activeStimulusIDs;

        /// <summary>
        /// gets the status
        /// </summary>
        public Dictionary<int, EnStgStatus> Status { get; }

        /// <summary>
        /// used for debugging and for decision making
        /// </summary>
        public DeviceID StgDeviceID { get; }

        /// <summary>
        /// creates a new instance
        /// </summary>
        /// <param name="status">dictionary, stimulus number as key and actual status as value</param>
        /// <param name="activeStimulusIDs">stimulus ids where stimulation is active</param>
        /// <param name="stgDeviceID">DeviceID of STG</param>
        public StgStatusChangedEventArgs(Dictionary<int, EnStgStatus> status, List<int> activeStimulusIDs, DeviceID stgDeviceID)
        {
            // The list and the dictionary are kept by reference, so later changes by the caller
            // show through these properties.
            this.activeStimulusIDs = activeStimulusIDs;
            this.Status = status;
            this.StgDeviceID = stgDeviceID;
        }

        /// <summary>
        /// at least one is connected
        /// </summary>
        public bool AtLeastOneStimulatorIsConnected
        {
            get
            {
                bool rtn = false;

                foreach (EnStgStatus value in this.Status.Values)
                {
                    if (value != EnStgStatus.Disconnected)
                    {
                        rtn = true;
                        break;
                    }
                }

                return rtn;
            }
        }

        /// <summary>
        /// at least one is running
        /// </summary>
        public bool AtLeastOneStimulatorIsRunning
        {
            get
            {
                // Unlike the connected check, this uses the activeStimulusIDs filter when one was
                // given.
                return this.GetAtLeastOne(EnStgStatus.Running);
            }
        }

        /// <summary>
        /// private helper
        /// </summary>
        private bool GetAtLeastOne(EnStgStatus enStatus)
        {
            bool rtn = false;

            foreach (KeyValuePair<int, EnStgStatus> keyValue in this.Status)
            {
                if (keyValue.Value == enStatus)
                {
                    if (this.activeStimulusIDs == null)
                    {
                        rtn = true;
                        break;
                    }
                    else
                    {
                        if (this.activeStimulusIDs.Contains(keyValue.Key))
                        {
                            rtn = true;
                            break;
                        }
                    }
                }
            }

            return rtn;
        }

        /// <summary>
        /// at least one is disconnected
        /// </summary>
        public bool AtLeastOneStimulatorIsDisconnected
        {
            get
            {
                // Filtered by activeStimulusIDs, so a disconnected stimulus outside a non-null
                // list does not count.
                return this.GetAtLeastOne(EnStgStatus.Disconnected);
            }
        }

        /// <summary>
        /// Disconnected is 0 and is the default value of this enum.
        /// </summary>
        public enum EnStgStatus
        {
            Disconnected,
            Idle,
            Running
        }
    }
}
