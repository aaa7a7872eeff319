/*
 * Enumerates the data acquisition states. Transitional steps such as starting or pausing sit next
 * to settled, fault, overheat, sleep and suspend states.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// internal states in data acquisition process
    /// </summary>
    [Serializable]
    public enum EnDaqStatus
    {
        /// <summary>
        /// Members take implicit values from 0, so inserting one shifts every later value.
        /// </summary>
        StartingProcess,
        RunningState,
        ResumingProcess,
        ResumedState,
        PausingProcess,
        PausedState,
        StoppingProcess,
        StoppedStateNormal,
        StoppedStateError,
        PreparingProcess,
        Initializing,
        Deinitialized,
        ServiceListening,
        Measuring,
        DataAvailable,
        Finalizing,
        Stopped,
        Failed,
        Overheated,
        Sleeping,
        SuspendStarted,
        SuspendStopped,
        ConnectionInterruption
    }
}
