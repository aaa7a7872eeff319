using Branelor.DataStream;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// An event stream that can trigger an instrument: its ID, the instrument it comes from and
    /// the description of its events.
    /// </summary>
    public class TriggerStreamInfo
    {
        public TriggerStreamInfo()
        {
        }

        public TriggerStreamInfo(StreamID triggerStreamID, InstrumentIdentifier sourceInstrumentID, InfoStreamEvent infoTriggerStream)
        {
            TriggerStreamID = triggerStreamID;
            SourceInstrumentID = sourceInstrumentID;
            InfoTriggerStream = infoTriggerStream;
        }

        public StreamID TriggerStreamID { get; set; }

        public InstrumentIdentifier SourceInstrumentID { get; set; }

        public InfoStreamEvent InfoTriggerStream { get; set; }
    }
}
