using System;
using System.Globalization;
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
        /// ConvertBack is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way only; a two-way binding throws here.
            throw new NotSupportedException();
        }
    }
}
