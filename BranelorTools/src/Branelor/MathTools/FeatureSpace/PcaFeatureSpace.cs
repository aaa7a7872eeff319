using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.FeatureSpace
{
    /// <summary>
    /// Principal component analysis: the directions are the eigenvectors of the covariance of the
    /// samples, by falling eigenvalue, and a sample is centred on the samples' mean.
    /// </summary>
    public class PcaFeatureSpace : IFeatureSpace
    {
        private Vector<double> mean;
        private Matrix<double> directions;

        public void Train(double[][] samples)
        {
            var data = Matrix<double>.Build.DenseOfRowArrays(samples);
            mean = data.ColumnSums() / data.RowCount;
            var centred = data - Matrix<double>.Build.Dense(data.RowCount, data.ColumnCount, (r, c) => mean[c]);
            var covariance = centred.TransposeThisAndMultiply(centred) / System.Math.Max(1, data.RowCount - 1);
            var evd = covariance.Evd(Symmetricity.Symmetric);
            var order = Enumerable.Range(0, evd.EigenValues.Count).OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            directions = Matrix<double>.Build.DenseOfColumnVectors(order.Select(i => evd.EigenVectors.Column(i)));
        }

        public double[] Transform(double[] sample, int dimensions)
        {
            var centred = Vector<double>.Build.DenseOfArray(sample) - mean;
            int n = System.Math.Min(dimensions, directions.ColumnCount);
            return Enumerable.Range(0, n).Select(i => directions.Column(i).DotProduct(centred)).ToArray();
        }
    }
}
