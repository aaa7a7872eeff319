using System;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// One line of the log of a video sync connection.
    /// </summary>
    public class LogEntry
    {
        public enum enType
        {
            Info,
            Ok,
            Error,
        }

        public LogEntry(DateTime time, string message, enType type)
        {
            Time = time;
            Message = message;
            Type = type;
        }

        public DateTime Time { get; }

        public string Message { get; }

        public enType Type { get; }

        public override string ToString()
        {
            return Time.ToString("HH:mm:ss") + " " + Type + ": " + Message;
        }
    }
}
