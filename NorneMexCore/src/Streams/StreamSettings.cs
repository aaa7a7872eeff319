using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using YAXLib;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Describes a stream at a port: its ID, its channels and their states, the MEA layout and the
    /// device it comes from. An out port holds the settings of the stream it sends; an in port holds
    /// a copy for each stream it receives.
    /// </summary>
    public class StreamSettings
    {
        protected StreamSettings()
        {
        }

        /// <param name="enStreamType">The kind of stream.</param>
        /// <param name="enStreamSpecificType">The variant of the kind.</param>
        /// <param name="userDefinedName">The stream's name, shown as the port's description.</param>
        /// <param name="isDataSource">True for the streams that carry an instrument's main data.</param>
        public StreamSettings(EnStreamType enStreamType, EnStreamSpecificType enStreamSpecificType, string userDefinedName, bool isDataSource = true)
        {
            StreamID = new StreamID(enStreamType, enStreamSpecificType, userDefinedName, Guid.NewGuid());
            IsDataSource = isDataSource;
            ChannelStateMap = new ChannelStateMap();
        }

        public StreamID StreamID { get; set; }

        public bool IsDataSource { get; set; }

        public InfoStreamBase InfoStream { get; set; }

        public ChannelStateMap ChannelStateMap { get; set; }

        public MeaLayout MeaLayout { get; set; }

        /// <summary>
        /// The layout the channels of the stream are shown in, where it differs from the layout
        /// that maps all its channels (e.g. only the selected auxiliary channels).
        /// </summary>
        public MeaLayout DisplayMeaLayout { get; set; }

        public int SelectedArrayIndex { get; set; }

        /// <summary>
        /// The device the stream comes from, null if none.
        /// </summary>
        public DeviceID DeviceID { get; set; }

        /// <summary>
        /// True if the stream sends no progress events, so that waiting for its progress would block.
        /// </summary>
        public bool DoesNotSendProgress { get; set; }

        /// <summary>
        /// The port that holds these settings.
        /// </summary>
        [YAXDontSerialize]
        public Port OwnPort { get; private set; }

        /// <summary>
        /// The out port these settings came from: the own port for an out port, the connected out
        /// port for a copy held by an in port.
        /// </summary>
        [YAXDontSerialize]
        public Port OriginPort { get; private set; }

        public PortID OriginPortID => OriginPort?.ID;

        /// <summary>
        /// The instrument whose in port holds this copy, null for out port settings.
        /// </summary>
        [YAXDontSerialize]
        public IMultichannelSuiteInstrument OwnInstrument { get; private set; }

        public void SetOwnPort(Port port)
        {
            OwnPort = port;
        }

        public void SetOriginPort(Port port)
        {
            OriginPort = port;
        }

        /// <summary>
        /// A copy of these settings for the in port <paramref name="inPort"/> of
        /// <paramref name="instrument"/>, which receives the stream from <paramref name="sourcePort"/>;
        /// <paramref name="sourceSettings"/> are the settings that port sends.
        /// </summary>
        public virtual StreamSettings CopyForNewPort(Port inPort, DataOutPort sourcePort, IMultichannelSuiteInstrument instrument, StreamSettings sourceSettings)
        {
            StreamSettings copy = Copy();
            copy.OwnPort = inPort;
            copy.OriginPort = sourcePort;
            copy.OwnInstrument = instrument;
            return copy;
        }

        /// <summary>
        /// A copy with its own stream ID, channel state map and info stream; the MEA layout and the
        /// device ID are shared.
        /// </summary>
        public virtual StreamSettings Copy()
        {
            var copy = (StreamSettings)MemberwiseClone();
            CopyMembersTo(copy);
            return copy;
        }

        protected void CopyMembersTo(StreamSettings copy)
        {
            copy.StreamID = StreamID?.Copy();
            copy.ChannelStateMap = ChannelStateMap?.Copy();
            copy.InfoStream = InfoStream?.Copy();
        }

        /// <summary>
        /// The MEA layout of the first settings that hold one, null if none does.
        /// </summary>
        public static MeaLayout GetMeaLayout(IEnumerable<StreamSettings> streamSettings)
        {
            return streamSettings?.FirstOrDefault(s => s?.MeaLayout != null)?.MeaLayout;
        }
    }
}
