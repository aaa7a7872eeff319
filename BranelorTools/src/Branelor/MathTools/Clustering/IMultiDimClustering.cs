namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Clusters points of a feature space; the clusters are numbered from 0.
    /// </summary>
    public interface IMultiDimClustering
    {
        /// <summary>
        /// The cluster of each point, with at most <paramref name="maximalNumberOfClusters"/> clusters.
        /// </summary>
        int[] Cluster(double[][] points, int maximalNumberOfClusters);

        /// <summary>
        /// The cluster whose centre is nearest to <paramref name="point"/>.
        /// </summary>
        int Classify(double[] point);
    }
}
