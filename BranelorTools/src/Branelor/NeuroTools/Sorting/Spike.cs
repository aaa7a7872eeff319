namespace Branelor.NeuroTools.Sorting
{
    /// <summary>
    /// A spike to sort: its cutout, its time and the unit it is sorted into (0 until sorted).
    /// </summary>
    public class Spike
    {
        public int[] Cutout { get; set; }

        public long Timestamp { get; set; }

        public int UnitID { get; set; }
    }
}
