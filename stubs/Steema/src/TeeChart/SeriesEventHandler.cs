// Stand-in for Steema TeeChart's handler of a click on a series, which no registry serves.
namespace Steema.TeeChart
{
    using System.Windows.Forms;
    using Steema.TeeChart.Styles;

    public delegate void SeriesEventHandler(object sender, Series s, int valueIndex, MouseEventArgs e);
}
