using Branelor.NeuroTools.Sorting;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// A sorted spike as a point of the cluster display: its first three feature coordinates.
    /// </summary>
    public class ClusterData
    {
        public ClusterData(double x, double y, double z, Spike spike)
        {
            X = x;
            Y = y;
            Z = z;
            Spike = spike;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Spike Spike { get; }
    }
}
