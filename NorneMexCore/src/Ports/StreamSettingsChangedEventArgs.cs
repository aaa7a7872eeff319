using System;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Tells the in ports connected to an out port that its stream settings changed, and how.
    /// </summary>
    public class StreamSettingsChangedEventArgs : EventArgs
    {
        public StreamSettingsChangedEventArgs(StreamSettings streamSettings, DataOutPort sourcePort, EnStreamSettingsChangedAction changedAction)
        {
            StreamSettings = streamSettings;
            SourcePort = sourcePort;
            ChangedAction = changedAction;
        }

        public StreamSettings StreamSettings { get; private set; }

        /// <summary>
        /// The out port whose settings changed.
        /// </summary>
        public DataOutPort SourcePort { get; private set; }

        public EnStreamSettingsChangedAction ChangedAction { get; private set; }

        /// <summary>
        /// For a ChannelChanged action, the channels that changed; set by the receiving in port.
        /// </summary>
        public ChannelChangedActionInfo ChannelChangedActionInfo { get; set; }
    }
}
