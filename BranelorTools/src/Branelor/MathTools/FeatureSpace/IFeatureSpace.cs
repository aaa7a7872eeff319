namespace Branelor.MathTools.FeatureSpace
{
    /// <summary>
    /// A linear feature space learnt from samples; a sample's features are its coordinates along the
    /// most describing directions, the most describing first.
    /// </summary>
    public interface IFeatureSpace
    {
        void Train(double[][] samples);

        double[] Transform(double[] sample, int dimensions);
    }
}
