// Stand-in for Syncfusion's UnBoundActions (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum UnBoundActions
    {
        QueryData, CommitData
    }
}
