/*
 * Identifies one electrode by array index and electrode ID, plus the array ID it originally had.
 * Equality, hashing and ordering use only ArrayID and ElectrodeID. Two IDs that differ only in
 * OriginalArrayID therefore compare equal and sort together.
 */
using System;

namespace Branelor.MeaConfigurations
{
    public class MultiWellID : IEquatable<MultiWellID>, IComparable<MultiWellID>
    {
        public int ArrayID { get; private set; }

        /// <summary>
        /// Needed for multiwell swapping.
        /// </summary>
        public int OriginalArrayID { get; private set; }

        public int ElectrodeID { get; private set; }

        /// <summary>
        /// Empty constructor for XML deserialization.
        /// </summary>
        public MultiWellID()
        {
        }

        public MultiWellID Copy()
        {
            var id = new MultiWellID();
            id.ArrayID = this.ArrayID;
            id.OriginalArrayID = this.OriginalArrayID;
            id.ElectrodeID = this.ElectrodeID;
            return id;
        }

        /// <param name="arrayIndex"></param>
        /// <param name="electrodeID"></param>
        /// <param name="originalArrayID"></param>
        public MultiWellID(int arrayIndex, int electrodeID, int originalArrayID)
        {
            this.ArrayID = arrayIndex;
            this.ElectrodeID = electrodeID;
            this.OriginalArrayID = originalArrayID;
        }

        /// <summary>
        /// Without an explicit original, OriginalArrayID starts equal to ArrayID.
        /// </summary>
        public MultiWellID(int arrayIndex, int electrodeID)
        {
            this.ArrayID = arrayIndex;
            this.ElectrodeID = electrodeID;
            this.OriginalArrayID = arrayIndex;
        }

        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(MultiWellID other)
        {
            return this.ArrayID == other.ArrayID && this.ElectrodeID == other.ElectrodeID;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets ArrayID * 397 wrap on overflow even in a checked build. For
                // example, ArrayID 1 and ElectrodeID 5 give 397 ^ 5 = 392.
                return (this.ArrayID * 397) ^ this.ElectrodeID;
            }
        }

        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(MultiWellID other)
        {
            // Orders by ArrayID first, then by ElectrodeID, so (1, 9) sorts before (2, 0).
            if (this.ArrayID < other.ArrayID)
            {
                return -1;
            }
            if (this.ArrayID > other.ArrayID)
            {
                return 1;
            }
            return this.ElectrodeID.CompareTo(other.ElectrodeID);
        }
    }
}
