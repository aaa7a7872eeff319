// Stand-in for Steema TeeChart's FastLine series, which no registry serves.
namespace Steema.TeeChart.Styles
{
    public class FastLine : Series
    {
    }
}
