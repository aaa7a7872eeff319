/*
 * Reports the running state of up to four W2100 headstages. Each headstage is identified by a time
 * slot number and has run flags for two channels.
 */
using Branelor.DeviceTools;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{

    public class StgW2100StatusChangedEventArgs
    {
        public class HeadstageState
        {
            public int TimeSlotNumber { get; private set; }
            public bool Channel1Running { get; set; }
            public bool Channel2Running { get; set; }

            /// <summary>
            /// A new headstage state starts with both channels stopped. Callers set the flags
            /// afterwards.
            /// </summary>
            public HeadstageState(int timeSlotNumber)
            {
                this.TimeSlotNumber = timeSlotNumber;
                this.Channel1Running = false;
                this.Channel2Running = false;
            }
        }

        public List<HeadstageState> HeadstageStates
        {
            get;
            private set;
        }

        /// <summary>
        /// Only non-null arguments are added, in hs1 to hs4 order, so the list holds zero to four
        /// entries. List indices need not match parameter positions: passing only hs2 and hs4 gives
        /// two entries, at indices 0 and 1.
        /// </summary>
        public StgW2100StatusChangedEventArgs(HeadstageState hs1 = null, HeadstageState hs2 = null, HeadstageState hs3 = null, HeadstageState hs4 = null)
        {
            HeadstageStates = new List<HeadstageState>();
            if (hs1 != null)
                HeadstageStates.Add(hs1);
            if (hs2 != null)
                HeadstageStates.Add(hs2);
            if (hs3 != null)
                HeadstageStates.Add(hs3);
            if (hs4 != null)
                HeadstageStates.Add(hs4);
        }
    }
}
