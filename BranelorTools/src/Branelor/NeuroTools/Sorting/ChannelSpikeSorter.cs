using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.FeatureSpace;

namespace Branelor.NeuroTools.Sorting
{
    /// <summary>
    /// Sorts the spikes of one channel into units: the template spikes span a feature space, whose
    /// most discriminant dimensions are clustered; each cluster is a unit (numbered from 0), and
    /// later spikes go to the unit of their cluster.
    /// </summary>
    public class ChannelSpikeSorter
    {
        private readonly IFeatureSpace featureSpace;
        private readonly IMultiDimClustering clustering;
        private readonly List<Spike> templates = new List<Spike>();
        private int cutoutLength;

        public ChannelSpikeSorter(IFeatureSpace featureSpace, IMultiDimClustering clustering)
        {
            this.featureSpace = featureSpace;
            this.clustering = clustering;
        }

        /// <summary>
        /// The number of feature dimensions the clustering works in.
        /// </summary>
        public int MostDiscriminantSubspaceDimension { get; set; }

        /// <summary>
        /// The number of template spikes added since the last reset.
        /// </summary>
        public int NumberOfSpikes => templates.Count;

        public void AddSpike(Spike spike)
        {
            templates.Add(spike);
        }

        public void Reset()
        {
            templates.Clear();
        }

        /// <summary>
        /// Clusters the template spikes into at most <paramref name="maximalNumberOfUnits"/> units and
        /// returns them with their units set.
        /// </summary>
        public List<Spike> Sort(int maximalNumberOfUnits)
        {
            cutoutLength = templates.Max(s => s.Cutout.Length);
            featureSpace.Train(templates.Select(ToVector).ToArray());
            var points = templates.Select(s => featureSpace.Transform(ToVector(s), MostDiscriminantSubspaceDimension)).ToArray();
            int[] units = clustering.Cluster(points, maximalNumberOfUnits);
            for (int i = 0; i < templates.Count; i++)
            {
                templates[i].UnitID = units[i];
            }

            return templates.ToList();
        }

        /// <summary>
        /// The unit of the cluster nearest to the spike.
        /// </summary>
        public int GetUnit(Spike spike)
        {
            return clustering.Classify(featureSpace.Transform(ToVector(spike), MostDiscriminantSubspaceDimension));
        }

        /// <summary>
        /// The first <paramref name="dimensions"/> feature coordinates of the spike.
        /// </summary>
        public double[] GetFeatureCoordinates(Spike spike, int dimensions)
        {
            var coordinates = featureSpace.Transform(ToVector(spike), dimensions);
            Array.Resize(ref coordinates, dimensions);
            return coordinates;
        }

        /// <summary>
        /// The cutout as a vector of the template length, cut or padded with its last value.
        /// </summary>
        private double[] ToVector(Spike spike)
        {
            int length = cutoutLength > 0 ? cutoutLength : spike.Cutout.Length;
            var vector = new double[length];
            for (int i = 0; i < length; i++)
            {
                vector[i] = spike.Cutout.Length == 0 ? 0 : spike.Cutout[Math.Min(i, spike.Cutout.Length - 1)];
            }

            return vector;
        }
    }
}
