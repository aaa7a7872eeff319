using System;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Whether the recorder has a connected input with channels to record.
    /// </summary>
    public class RecorderInputChangedEventArgs : EventArgs
    {
        public RecorderInputChangedEventArgs(bool hasValidInput)
        {
            HasValidInput = hasValidInput;
        }

        public bool HasValidInput { get; }
    }
}
