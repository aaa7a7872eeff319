namespace GalteLio
{
    /// <summary>
    /// The calibrated operating point of a graphene headstage.
    /// </summary>
    public class GrapheneHeadstageData
    {
        public GrapheneHeadstageData(int vgs, int vds, double fgOffset, int resistance)
        {
            Vgs = vgs;
            Vds = vds;
            FgOffset = fgOffset;
            Resistance = resistance;
        }

        public int Vgs { get; }

        public int Vds { get; }

        public double FgOffset { get; }

        public int Resistance { get; }
    }
}
