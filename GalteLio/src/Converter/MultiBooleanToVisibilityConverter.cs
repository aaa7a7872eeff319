using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace GalteLio.Converter
{
    /// <summary>
    /// Concatenates several Boolean values and converts them into visibilty
    /// </summary>
    public partial class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Visible when all values are true, else collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(e => e is bool b && b) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// ConvertBack is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way only; a two-way binding throws here.
            throw new NotSupportedException();
        }
    }
}
