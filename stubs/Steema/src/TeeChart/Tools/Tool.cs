// Stand-in for Steema TeeChart's chart tool, which no registry serves.
namespace Steema.TeeChart.Tools
{
    public class Tool
    {
        public bool Active { get; set; } = true;
    }
}
