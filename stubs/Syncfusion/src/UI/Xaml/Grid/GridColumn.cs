// Stand-in for Syncfusion's GridColumn (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry
// serves: a column of a grid with the settings it is given.
using System.Windows;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(GridColumn));

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public string MappingName { get; set; }

        public bool AllowEditing { get; set; }

        public GridLengthUnitType ColumnSizer { get; set; }
    }
}
