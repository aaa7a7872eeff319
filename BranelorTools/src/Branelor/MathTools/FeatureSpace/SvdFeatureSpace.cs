using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.FeatureSpace
{
    /// <summary>
    /// Singular value decomposition of the samples as they are: the directions are the right
    /// singular vectors, by falling singular value.
    /// </summary>
    public class SvdFeatureSpace : IFeatureSpace
    {
        private Matrix<double> directions;

        public void Train(double[][] samples)
        {
            var svd = Matrix<double>.Build.DenseOfRowArrays(samples).Svd(true);
            directions = svd.VT.Transpose();
        }

        public double[] Transform(double[] sample, int dimensions)
        {
            var vector = Vector<double>.Build.DenseOfArray(sample);
            int n = System.Math.Min(dimensions, directions.ColumnCount);
            return Enumerable.Range(0, n).Select(i => directions.Column(i).DotProduct(vector)).ToArray();
        }
    }
}
