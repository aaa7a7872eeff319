using SciChart.Charting.Visuals.Axes;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ExampleUserControls.WpfHelper
{
    /// <summary>
    /// Binding a boolean to an axis AutoRange: true means the axis is held (Never), false lets it
    /// range to the data (Always).
    /// </summary>
    [ValueConversion(typeof(bool), typeof(AutoRange))]
    public class BooleanToAutoRangeConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only AutoRange targets are allowed; binding this converter to any other property
            // type fails at once with this exception.
            if (targetType != typeof(AutoRange))
            {
                throw new InvalidOperationException("The target must be of type SciChart.Visuals.Axes.AutoRange");
            }
            // The cast throws if the bound value is null or not a bool.
            if ((bool)value)
            {
                return AutoRange.Never;
            }
            else
            {
                return AutoRange.Always;
            }
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; two-way bindings that write back through this converter throw.
            throw new NotSupportedException();
        }
        #endregion
    }
}
