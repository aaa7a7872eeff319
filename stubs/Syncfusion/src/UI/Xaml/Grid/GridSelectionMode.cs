// Stand-in for Syncfusion's GridSelectionMode (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionMode
    {
        None, Single, Multiple, Extended
    }
}
