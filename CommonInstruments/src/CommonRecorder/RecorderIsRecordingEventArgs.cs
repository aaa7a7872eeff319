using System;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Whether the recorder records and whether it is enabled; the file's GUID when a recording
    /// starts.
    /// </summary>
    public class RecorderIsRecordingEventArgs : EventArgs
    {
        public RecorderIsRecordingEventArgs(bool isRecording, bool isEnabled, Guid? fileGuid = null)
        {
            IsRecording = isRecording;
            IsEnabled = isEnabled;
            FileGuid = fileGuid;
        }

        public bool IsRecording { get; }

        public bool IsEnabled { get; }

        public Guid? FileGuid { get; }
    }
}
