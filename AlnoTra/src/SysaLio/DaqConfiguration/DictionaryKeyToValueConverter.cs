/*
 * WPF converter that uses the binding's converter parameter as a key into a bound IDictionary. A
 * value that is not a dictionary, or a null parameter, gives null. Converting back throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    public class DictionaryKeyToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null && parameter != null)
            {
                return dictionary[parameter];
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
