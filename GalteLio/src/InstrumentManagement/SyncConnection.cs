/*
 * Describes a directed sync link from one instrument's output port to another's input port, plus a
 * hidden flag. It is built either by the full constructor or empty and then filled by
 * InitializeFromSerialization. It compares by its four endpoints, prints a debug form, and
 * serializes itself to XML with YaxSerialization.
 */
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Utilities;
using System;

namespace GalteLio.InstrumentManagement
{
    public class SyncConnection : IEquatable<SyncConnection>
    {
        public SyncPortID InSyncPortID { get; private set; }

        public InstrumentIdentifier InInstrument { get; private set; }

        public SyncPortID OutSyncPortID { get; private set; }

        public InstrumentIdentifier OutInstrument { get; private set; }

        public bool IsHidden { get; private set; }

        /// <summary>
        /// Leaves every property at its default until InitializeFromSerialization fills in the
        /// endpoints.
        /// </summary>
        public SyncConnection() { }
        public SyncConnection(InstrumentIdentifier outInstr, SyncPortID outSyncPortID, InstrumentIdentifier inInstr, SyncPortID inPort, bool isHidden)
        {
            this.InSyncPortID = inPort;
            this.InInstrument = inInstr;
            this.OutSyncPortID = outSyncPortID;
            this.OutInstrument = outInstr;
            this.IsHidden = isHidden;
        }

        public void InitializeFromSerialization(InstrumentIdentifier outInstrID, SyncPortID outSyncPortID, InstrumentIdentifier inInstrID, SyncPortID inSyncPortID)
        {
            this.InSyncPortID = inSyncPortID;
            this.InInstrument = inInstrID;
            this.OutSyncPortID = outSyncPortID;
            this.OutInstrument = outInstrID;
            this.IsHidden = this.IsHidden;
        }

        /// <summary>
        /// Only the two instruments and two ports are compared, so connections that differ only in
        /// IsHidden are equal. A null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(SyncConnection other)
        {
            if (this.InSyncPortID.Equals(other.InSyncPortID) && this.InInstrument.Equals(other.InInstrument)
                && this.OutSyncPortID.Equals(other.OutSyncPortID) && this.OutInstrument.Equals(other.OutInstrument))
                return true;
            return false;
        }

        public override string ToString()
        {
            return DebugPrint();
        }

        /// <summary>
        /// for debug encoding
        /// </summary>
        /// <returns>the debug ID of the connection</returns>
        public string DebugPrint()
        {
            // Produces the form "outName (outInstance) | outPortType ---> inName (inInstance) |
            // inPortType".
            return string.Format("{0} ({4}) | {1} ---> {2} ({5}) | {3}", this.OutInstrument.UniqueName, this.OutSyncPortID.SyncPortType, this.InInstrument.UniqueName, this.InSyncPortID.SyncPortType,
                this.OutInstrument.Instance, this.InInstrument.Instance);
        }

        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
