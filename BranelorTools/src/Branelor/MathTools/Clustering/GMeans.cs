/*
 * Clusters points without a given count, starting from one cluster at the overall mean that is
 * split round after round. In each round Assign labels the points by the current centres, TrySplit
 * decides whether each cluster becomes two, and KMeans refines the new centre list over all
 * points. Rounds stop when no cluster splits or the limit is reached. The centres field keeps the
 * last result for Classify, so Classify before any Cluster call returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// G-means: starting from one cluster, each cluster is split in two by 2-means as long as its
    /// points, projected onto the line through the two new centres, fail the Anderson-Darling test
    /// for normality at the significance level alpha; the centres are refined by k-means after each
    /// round.
    /// </summary>
    public class GMeans : IMultiDimClustering
    {
        /// <summary>
        /// Clusters with fewer members are never split, which also keeps the covariance and the
        /// sample deviation defined.
        /// </summary>
        private const int MinimalPointsToSplit = 8;
        private readonly double alpha;
        private List<double[]> centres = new List<double[]>();

        public GMeans(double alpha)
        {
            this.alpha = alpha;
        }

        public int[] Cluster(double[][] points, int maximalNumberOfClusters)
        {
            // The dimension is read from the first point, so points must not be empty, and each
            // call starts over.
            int dimensions = points[0].Length;
            centres = new List<double[]> { Mean(points, dimensions) };
            bool split = true;
            // With a limit of 1 or less the loop never runs, and every point gets cluster 0.
            while (split && centres.Count < maximalNumberOfClusters)
            {
                split = false;
                int[] labels = Assign(points);
                var next = new List<double[]>();
                for (int c = 0; c < centres.Count; c++)
                {
                    var members = points.Where((p, i) => labels[i] == c).ToArray();
                    // This counts the clusters the round would end with if this one splits:
                    // centres still to visit, those in next, and two new ones. With limit 4 and 3
                    // centres, cluster 0 gives 2 + 0 + 2 = 4 and may split, then cluster 1 gives 1
                    // + 2 + 2 = 5 and is kept.
                    if (centres.Count - c - 1 + next.Count + 2 <= maximalNumberOfClusters
                        && members.Length >= MinimalPointsToSplit
                        && TrySplit(members, dimensions, out var first, out var second))
                    {
                        next.Add(first);
                        next.Add(second);
                        split = true;
                    }
                    else
                    {
                        next.Add(centres[c]);
                    }
                }

                centres = KMeans(points, next);
            }

            return Assign(points);
        }

        public int Classify(double[] point)
        {
            return Nearest(centres, point);
        }

        private bool TrySplit(double[][] members, int dimensions, out double[] first, out double[] second)
        {
            var data = Matrix<double>.Build.DenseOfRowArrays(members);
            var mean = Mean(members, dimensions);
            var centred = data - Matrix<double>.Build.Dense(data.RowCount, dimensions, (r, c) => mean[c]);
            // The main eigenvector is the direction of widest spread, and the start centres sit at
            // mean ± that vector times sqrt(2λ/π), the mean absolute deviation of a normal with
            // variance λ; a negative λ from rounding is clamped to 0.
            var evd = (centred.TransposeThisAndMultiply(centred) / (data.RowCount - 1)).Evd(Symmetricity.Symmetric);
            int main = Enumerable.Range(0, dimensions).OrderByDescending(i => evd.EigenValues[i].Real).First();
            var offset = evd.EigenVectors.Column(main) * Math.Sqrt(2 * Math.Max(0, evd.EigenValues[main].Real) / Math.PI);
            var pair = KMeans(members, new List<double[]> { Add(mean, offset, 1), Add(mean, offset, -1) });
            first = pair[0];
            second = pair[1];

            // Dividing by the squared length only rescales the projections, which the standardised
            // test ignores; identical centres leave no line to project on, so the cluster stays
            // whole.
            var v = Vector<double>.Build.DenseOfArray(first) - Vector<double>.Build.DenseOfArray(second);
            double norm = v.DotProduct(v);
            if (norm == 0)
            {
                return false;
            }

            var projected = members.Select(p => Vector<double>.Build.DenseOfArray(p).DotProduct(v) / norm).ToArray();
            return !IsNormal(projected);
        }

        /// <summary>
        /// The Anderson-Darling test with estimated mean and variance; the p-value follows
        /// D'Agostino and Stephens.
        /// </summary>
        private bool IsNormal(double[] values)
        {
            int n = values.Length;
            double mean = values.Average();
            double sd = Math.Sqrt(values.Sum(x => (x - mean) * (x - mean)) / (n - 1));
            // When all values are equal the test counts them as normal, so no split follows.
            if (sd == 0)
            {
                return true;
            }

            // Clamping keeps the logarithms finite, and sorting the CDF values sorts the data.
            var cdf = values.Select(x => Math.Min(1 - 1e-15, Math.Max(1e-15, Normal.CDF(0, 1, (x - mean) / sd)))).OrderBy(x => x).ToArray();
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                // With 0-based i, 2i + 1 pairs the i-th smallest value with the i-th largest.
                sum += (2 * i + 1) * (Math.Log(cdf[i]) + Math.Log(1 - cdf[n - 1 - i]));
            }

            // For n = 8 the size factor is 1 + 0.5 - 0.39 ≈ 1.11, and the four branches give the
            // p-value by the range of a.
            double a = (-n - sum / n) * (1 + 4.0 / n - 25.0 / ((double)n * n));
            double p;
            if (a >= 0.6)
            {
                p = Math.Exp(1.2937 - 5.709 * a + 0.0186 * a * a);
            }
            else if (a >= 0.34)
            {
                p = Math.Exp(0.9177 - 4.279 * a - 1.38 * a * a);
            }
            else if (a >= 0.2)
            {
                p = 1 - Math.Exp(-8.318 + 42.796 * a - 59.938 * a * a);
            }
            else
            {
                p = 1 - Math.Exp(-13.436 + 101.14 * a - 223.73 * a * a);
            }

            // A smaller alpha makes splits rarer.
            return p >= alpha;
        }

        private static List<double[]> KMeans(double[][] points, List<double[]> start)
        {
            // The starts are cloned so the caller's arrays stay unchanged.
            var result = start.Select(c => (double[])c.Clone()).ToList();
            for (int iteration = 0; iteration < 100; iteration++)
            {
                int[] labels = points.Select(p => Nearest(result, p)).ToArray();
                bool moved = false;
                for (int c = 0; c < result.Count; c++)
                {
                    var members = points.Where((p, i) => labels[i] == c).ToArray();
                    // A centre with no members keeps its position.
                    if (members.Length == 0)
                    {
                        continue;
                    }

                    var mean = Mean(members, result[c].Length);
                    // The comparison is exact, and iteration stops once no centre moves, after at
                    // most 100 iterations.
                    moved |= !mean.SequenceEqual(result[c]);
                    result[c] = mean;
                }

                if (!moved)
                {
                    break;
                }
            }

            return result;
        }

        private int[] Assign(double[][] points)
        {
            return points.Select(p => Nearest(centres, p)).ToArray();
        }

        private static int Nearest(List<double[]> centres, double[] point)
        {
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int c = 0; c < centres.Count; c++)
            {
                double distance = 0;
                // Ties go to the lower index, only the dimensions both arrays share are compared,
                // and an empty list returns 0.
                for (int d = 0; d < point.Length && d < centres[c].Length; d++)
                {
                    distance += (point[d] - centres[c][d]) * (point[d] - centres[c][d]);
                }

                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = c;
                }
            }

            return best;
        }

        private static double[] Mean(double[][] points, int dimensions)
        {
            var mean = new double[dimensions];
            foreach (var p in points)
            {
                for (int d = 0; d < dimensions; d++)
                {
                    // Each term is divided before summing.
                    mean[d] += p[d] / points.Length;
                }
            }

            return mean;
        }

        private static double[] Add(double[] a, Vector<double> b, double factor)
        {
            return a.Select((x, i) => x + factor * b[i]).ToArray();
        }
    }
}
