using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Utilities;
using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// A data or trigger link from an out-port of one instrument to an in-port of another.
    /// </summary>
    public class Connection : IEquatable<Connection>
    {
        public PortID InPortID { get; private set; }

        public InstrumentIdentifier InInstrument { get; private set; }

        public PortID OutPortID { get; private set; }

        public InstrumentIdentifier OutInstrument { get; private set; }

        public bool IsHidden { get; private set; }

        /// <summary>
        /// Parameterless constructor used by serialization.
        /// </summary>
        public Connection() { }

        public Connection(InstrumentIdentifier outInstr, PortID outPortID, InstrumentIdentifier inInstr, PortID inPortID, bool isHidden)
        {
            InitializeFromSerialization(outInstr, outPortID, inInstr, inPortID, isHidden);
        }

        public void InitializeFromSerialization(InstrumentIdentifier outInstrID, PortID outPortID, InstrumentIdentifier inInstrID, PortID inPortID, bool isHidden)
        {
            this.OutInstrument = outInstrID;
            this.OutPortID = outPortID;
            this.InInstrument = inInstrID;
            this.InPortID = inPortID;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// Instruments and ports are compared, IsHidden is not.
        /// </summary>
        public bool Equals(Connection other)
        {
            return other != null && Equals(this.OutInstrument, other.OutInstrument) && Equals(this.InInstrument, other.InInstrument)
                && SamePort(this.OutPortID, other.OutPortID) && SamePort(this.InPortID, other.InPortID);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Connection);
        }

        public override int GetHashCode()
        {
            return (OutInstrument?.GetHashCode() ?? 0) ^ (InInstrument?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return string.Format("{0} ({4}) | {1} ---> {2} ({5}) | {3}", this.OutInstrument?.UniqueName, this.OutPortID, this.InInstrument?.UniqueName, this.InPortID,
                this.OutInstrument?.Instance, this.InInstrument?.Instance);
        }

        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// Ports are the same when type and stream match; the owning instrument is compared through
        /// the connection's instrument identifiers.
        /// </summary>
        private static bool SamePort(PortID a, PortID b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.PortType == b.PortType && a.StreamType == b.StreamType && a.StreamSpecificType == b.StreamSpecificType;
        }
    }
}
