using System;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Identifies an instrument in an experiment: the plug-in it comes from (unique name and Guid)
    /// and its instance number among the instruments of that plug-in. Two identifiers are equal
    /// when Guid and instance are equal.
    /// </summary>
    public class InstrumentIdentifier
    {
        public InstrumentIdentifier()
        {
            UniqueName = string.Empty;
        }

        public InstrumentIdentifier(int instance)
            : this()
        {
            Instance = instance;
        }

        public InstrumentIdentifier(string uniqueName, Guid guid, int instance)
        {
            UniqueName = uniqueName;
            Guid = guid;
            Instance = instance;
        }

        public string UniqueName { get; set; }

        public Guid Guid { get; set; }

        public int Instance { get; set; }

        /// <summary>
        /// The instrument's label in stream labels: its unique name followed by its instance number.
        /// </summary>
        public string GetLabel()
        {
            return UniqueName + Instance;
        }

        public override bool Equals(object obj)
        {
            return obj is InstrumentIdentifier other && Guid.Equals(other.Guid) && Instance == other.Instance;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode() ^ Instance;
        }

        public override string ToString()
        {
            return UniqueName + " " + Instance;
        }
    }
}
