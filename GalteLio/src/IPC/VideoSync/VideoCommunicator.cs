/*
 * Turns each text line from the video recording program into one of this class's events, and sends
 * answers back as lines of the same "command;argument" form. HandleMessage splits an incoming
 * line, parses its argument and raises the matching event. SyncPossible, RecordingStarted and
 * ExecuteTest build outgoing lines and hand them to Send. ExecuteTest and HandleMessage share
 * testAnswered: the test waits on it, and a "TestReply" line sets it.
 */
using System;
using System.Globalization;
using System.Threading;
using Branelor.ProcessCommunication;
using Branelor.Tools;

namespace GalteLio.IPC.VideoSync
{
    /// <summary>
    /// The messages exchanged with the video recording program, one line each: a command,
    /// optionally followed by ";" and its argument. The video side sets the frame rate, the number
    /// of cameras, the recording file name and whether sync is on, and asks whether sync is
    /// possible; this side answers, reports started recordings and runs a test.
    /// </summary>
    public class VideoCommunicator : MessageHandlerBase
    {
        /// <summary>
        /// Milliseconds, as WaitOne takes them.
        /// </summary>
        private const int TestTimeout = 5000;

        /// <summary>
        /// Auto-reset, so a successful WaitOne in ExecuteTest consumes the signal and the next test
        /// needs a new reply.
        /// </summary>
        private readonly AutoResetEvent testAnswered = new AutoResetEvent(false);

        public class FrameRateEventArgs : EventArgs
        {
            public FrameRateEventArgs(int frameRate)
            {
                FrameRate = frameRate;
            }

            public int FrameRate { get; }
        }

        public class NumCameraEventArgs : EventArgs
        {
            public NumCameraEventArgs(int numCameras)
            {
                NumCameras = numCameras;
            }

            public int NumCameras { get; }
        }

        public class SyncEnabledEventArgs : EventArgs
        {
            public SyncEnabledEventArgs(bool enabled)
            {
                Enabled = enabled;
            }

            public bool Enabled { get; }
        }

        public class FileNameEventArgs : EventArgs
        {
            public FileNameEventArgs(string baseFileName)
            {
                BaseFileName = baseFileName;
            }

            public string BaseFileName { get; }
        }

        public event EventHandler<FrameRateEventArgs> EvtSetFrameRate;

        public event EventHandler<NumCameraEventArgs> EvtSetNumCameras;

        public event EventHandler<SyncEnabledEventArgs> EvtSetSyncEnabled;

        public event EventHandler<FileNameEventArgs> EvtSetFileName;

        public event EventHandler<EventArgs> EvtRequestIsSyncPossible;

        public override void HandleMessage(string message)
        {
            // Only the first ";" splits, so "SetFileName;a;b" yields the file name "a;b". A line
            // without ";" is a command with an empty argument.
            int separator = message.IndexOf(';');
            string command = separator < 0 ? message : message.Substring(0, separator);
            string argument = separator < 0 ? string.Empty : message.Substring(separator + 1);
            // Unknown commands fall through and are ignored, and no event is raised when nothing
            // subscribed.
            switch (command)
            {
                case "SetFrameRate":
                    // An empty or non-numeric argument makes int.Parse throw, for example
                    // "SetFrameRate" alone or "SetFrameRate;25.0".
                    EvtSetFrameRate?.Invoke(this, new FrameRateEventArgs(int.Parse(argument, CultureInfo.InvariantCulture)));
                    break;
                case "SetNumCameras":
                    EvtSetNumCameras?.Invoke(this, new NumCameraEventArgs(int.Parse(argument, CultureInfo.InvariantCulture)));
                    break;
                case "SetSyncEnabled":
                    // bool.Parse accepts "true" or "false" in any letter case and throws on other
                    // text.
                    EvtSetSyncEnabled?.Invoke(this, new SyncEnabledEventArgs(bool.Parse(argument)));
                    break;
                case "SetFileName":
                    EvtSetFileName?.Invoke(this, new FileNameEventArgs(argument));
                    break;
                case "RequestIsSyncPossible":
                    EvtRequestIsSyncPossible?.Invoke(this, EventArgs.Empty);
                    break;
                case "TestReply":
                    // Wakes ExecuteTest if it is waiting; a reply with no test waiting leaves the
                    // event set until the next Reset.
                    testAnswered.Set();
                    break;
            }
        }

        public void SyncPossible(bool possible)
        {
            // Concatenating a bool writes "True" or "False".
            Send("SyncPossible;" + possible);
        }

        public void RecordingStarted(Guid fileGuid, int instanceIndex)
        {
            // The D format writes the Guid as 32 hex digits in hyphen-separated groups, followed
            // by the instance number as a second field, e.g. "RecordingStarted;<guid>;2".
            Send(string.Format(CultureInfo.InvariantCulture, "RecordingStarted;{0:D};{1}", fileGuid, instanceIndex));
        }

        /// <summary>
        /// Asks the video side to answer and waits up to five seconds for it.
        /// </summary>
        public ResultTuple ExecuteTest()
        {
            // Clears a signal left by an earlier reply, so only an answer to this test ends the
            // wait.
            testAnswered.Reset();
            if (!Send("Test"))
            {
                // A false result from Send is reported as no connection, without waiting.
                return ResultTuple.CreateFailTuple("Not connected");
            }

            return testAnswered.WaitOne(TestTimeout) ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple("No answer from the video program");
        }
    }
}
