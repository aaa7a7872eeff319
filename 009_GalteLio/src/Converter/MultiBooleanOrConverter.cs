using System;
using System.Globalization;
using System.Windows.Data;

namespace GalteLio.Converter
{
    public partial class MultiBooleanOrConverter : IMultiValueConverter
    {
        /// <summary>
        /// The binding is one-way only; a two-way binding throws here.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
