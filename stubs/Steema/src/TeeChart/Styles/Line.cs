// Stand-in for Steema TeeChart's Line series, which no registry serves.
namespace Steema.TeeChart.Styles
{
    public class Line : Series
    {
    }
}
