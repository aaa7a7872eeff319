// Stand-in for Syncfusion's GridLengthUnitType (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridLengthUnitType
    {
        None, Auto, AutoWithLastColumnFill, AutoLastColumnFill, Star, SizeToCells, SizeToHeader
    }
}
