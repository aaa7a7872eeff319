// Stand-in for Steema TeeChart's BevelStyles, which no registry serves.
namespace Steema.TeeChart.Drawing
{
    public enum BevelStyles
    {
        None,
        Lowered,
        Raised
    }
}
