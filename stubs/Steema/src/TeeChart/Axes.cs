// Stand-in for Steema TeeChart's axes of a chart, which no registry serves.
namespace Steema.TeeChart
{
    /// <summary>
    /// Holds just six fixed axes, indexed as Left, Top, Right, Bottom, Depth, DepthTop.
    /// </summary>
    public class Axes
    {
        private readonly Axis[] all;

        public Axes()
        {
            all = new[] { Left, Top, Right, Bottom, Depth, DepthTop };
        }

        public Axis Left { get; } = new Axis();

        public Axis Top { get; } = new Axis();

        public Axis Right { get; } = new Axis();

        public Axis Bottom { get; } = new Axis();

        public Axis Depth { get; } = new Axis();

        public Axis DepthTop { get; } = new Axis();

        public int Count => all.Length;

        public Axis this[int index] => all[index];
    }
}
