/*
 * Identifies a sync port by the instrument that owns it and its direction, in or out. Equality
 * compares the instrument by reference and the direction by value, and YAXLib skips the instrument
 * when serializing.
 */
using NorneMex.Core.Instruments.Contracts;
using YAXLib;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Identifies a sync port: its instrument and whether it is a sync in or out port.
    /// </summary>
    public class SyncPortID
    {
        private SyncPortID()
        {
        }

        public SyncPortID(IMultichannelSuiteInstrument parentInstrument, SyncPort.EnSyncPortType syncPortType)
        {
            ParentInstrument = parentInstrument;
            SyncPortType = syncPortType;
        }

        [YAXDontSerialize]
        public IMultichannelSuiteInstrument ParentInstrument { get; private set; }

        public SyncPort.EnSyncPortType SyncPortType { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is SyncPortID other && ReferenceEquals(ParentInstrument, other.ParentInstrument) && SyncPortType == other.SyncPortType;
        }

        public override int GetHashCode()
        {
            // Only the direction goes into the hash, so equal IDs share a hash; IDs of different
            // instruments with the same direction collide, and Equals tells them apart.
            return (int)SyncPortType;
        }

        public override string ToString()
        {
            return SyncPortType.ToString();
        }
    }
}
