// Stand-in for Steema TeeChart's LegendStyles, which no registry serves.
namespace Steema.TeeChart
{
    public enum LegendStyles
    {
        Auto,
        Series
    }
}
