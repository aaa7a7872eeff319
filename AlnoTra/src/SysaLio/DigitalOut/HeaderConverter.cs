using System;
using System.Globalization;
using System.Windows.Data;

namespace AlnoTra.SysaLio.DigitalOut
{
    /// <summary>
    /// Turns a StimulusElementSequence value into the header text of its column in the digital out
    /// generator's grid.
    /// </summary>
    public class HeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EnOutputMode.Ifb.GetEnumDescription((Enum)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
