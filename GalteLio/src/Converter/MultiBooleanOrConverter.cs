using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace GalteLio.Converter
{
    public partial class MultiBooleanOrConverter : IMultiValueConverter
    {
        /// <summary>
        /// True when at least one of the values is true.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Any(e => e is bool b && b);
        }

        /// <summary>
        /// The binding is one-way only; a two-way binding throws here.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
