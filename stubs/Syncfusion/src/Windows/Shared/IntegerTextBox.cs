// Stand-in for Syncfusion's IntegerTextBox (Syncfusion.Windows.Shared, WPF editors), which no
// registry serves: a text box for a whole number that tells of a change of its value.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    public class IntegerTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(long), typeof(IntegerTextBox),
                new PropertyMetadata(0L, (d, e) => ((IntegerTextBox)d).ValueChanged?.Invoke(d, e)));

        public event PropertyChangedCallback ValueChanged;

        public long Value
        {
            get => (long)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public CultureInfo Culture { get; set; }
    }
}
