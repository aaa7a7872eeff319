// Stand-in for Steema TeeChart's tool list of a chart, which no registry serves. Keeps the tools.
namespace Steema.TeeChart
{
    using System.Collections.Generic;
    using Steema.TeeChart.Tools;

    public class ToolsCollection : List<Tool>
    {
    }
}
