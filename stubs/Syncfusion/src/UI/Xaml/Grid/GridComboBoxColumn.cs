// Stand-in for Syncfusion's GridComboBoxColumn (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: a column of combo box cells with the settings it is given.
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridComboBoxColumn : GridColumn
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridComboBoxColumn));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool EnableDefaultItems { get; set; }

        public bool EnableAutoComplete { get; set; }

        public string DisplayMemberPath { get; set; }

        public bool IsEditable { get; set; }

        public string SelectedValueMember { get; set; }

        public string SelectedValuePath { get; set; }

        public bool StaysOpenOnEdit { get; set; }

        public bool UseBindingValue { get; set; }

        public double DropDownRowHeight { get; set; }

        public BindingBase ValueBinding { get; set; }
    }
}
