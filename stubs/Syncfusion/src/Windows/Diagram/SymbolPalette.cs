// Stand-in for Syncfusion's SymbolPalette (Syncfusion.Windows.Diagram, WPF diagram), a renderer that
// no registry serves: a plain items control that keeps its symbol groups and filters.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    public class SymbolPalette : ItemsControl
    {
        public static readonly DependencyProperty FilterIndexesProperty = DependencyProperty.RegisterAttached("FilterIndexes", typeof(Int32Collection), typeof(SymbolPalette));

        public SymbolPalette()
        {
            ItemsSource = SymbolGroups;
        }

        public ObservableCollection<SymbolPaletteGroup> SymbolGroups { get; } = new ObservableCollection<SymbolPaletteGroup>();

        public ObservableCollection<SymbolPaletteFilter> SymbolFilters { get; } = new ObservableCollection<SymbolPaletteFilter>();

        public static void SetFilterIndexes(DependencyObject element, Int32Collection value) => element.SetValue(FilterIndexesProperty, value);

        public static Int32Collection GetFilterIndexes(DependencyObject element) => (Int32Collection)element.GetValue(FilterIndexesProperty);
    }
}
