/*
 * Holds an axis range whose bounds only SetMinMax changes, both together and stored exactly as
 * given.
 */
namespace BranelorDisplayControls
{
    /// <summary>
    /// The range of an axis.
    /// </summary>
    public class ValueRange
    {
        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public void SetMinMax(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}
