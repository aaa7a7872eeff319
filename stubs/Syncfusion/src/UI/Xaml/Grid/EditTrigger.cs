// Stand-in for Syncfusion's EditTrigger (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum EditTrigger
    {
        OnTap, OnDoubleTap
    }
}
