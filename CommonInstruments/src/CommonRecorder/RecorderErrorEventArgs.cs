using System;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// An error that stopped the recorder.
    /// </summary>
    public class RecorderErrorEventArgs : EventArgs
    {
        public RecorderErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
