using System;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Whether the recorder is started by hand after its start trigger configuration changed.
    /// </summary>
    public class RecorderTriggerConfigChangedEventArgs : EventArgs
    {
        public bool IsManualStartTrigger { get; set; }
    }
}
