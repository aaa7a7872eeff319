using System;
using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Identifies a data stream: its Guid, its name and its kind. Two stream IDs are equal when
    /// their Guids are equal.
    /// </summary>
    public class StreamID
    {
        private StreamID()
        {
        }

        public StreamID(EnStreamType streamType, EnStreamSpecificType specificType, string name, Guid guid)
        {
            StreamType = streamType;
            SpecificType = specificType;
            Name = name;
            Guid = guid;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public EnStreamType StreamType { get; set; }

        public EnStreamSpecificType SpecificType { get; set; }

        /// <summary>
        /// The instrument that produces the stream, null if unknown.
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; set; }

        public void SetSourceInstrument(InstrumentIdentifier sourceInstrument)
        {
            SourceInstrumentID = sourceInstrument;
        }

        public StreamID Copy()
        {
            var copy = new StreamID(StreamType, SpecificType, Name, Guid);
            copy.SourceInstrumentID = SourceInstrumentID;
            return copy;
        }

        public override bool Equals(object obj)
        {
            return obj is StreamID other && Guid.Equals(other.Guid);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return Name + " (" + StreamType + "/" + SpecificType + ", " + Guid + ")";
        }
    }
}
