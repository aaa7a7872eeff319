// Stand-in for Syncfusion's ConnectorType (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: the shape of connector lines. The program takes it from its settings as a
// number, so no value is named here.
namespace Syncfusion.Windows.Diagram
{
    public enum ConnectorType
    {
    }
}
