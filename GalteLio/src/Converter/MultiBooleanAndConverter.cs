/*
 * Combines the values of a multi-binding with logical AND. Binding back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace GalteLio.Converter
{
    /// <summary>
    /// Multi Boolean And Converter
    /// </summary>
    public class MultiBooleanAndConverter : IMultiValueConverter
    {
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty array yields false, while Enumerable.All alone would return true.
            if (values.Length == 0)
                return (false);

            // Each entry is unboxed to bool, so a non-bool entry throws InvalidCastException and a
            // null entry throws NullReferenceException.
            return values.All(e => (bool)e);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
