// Stand-in for the Xceed WPF Toolkit's DecimalUpDown (Xceed.Wpf.Toolkit), a control library that no
// registry serves: a plain control that keeps its value and limits. They can be bound (Value
// two-way), as the views do. Its template is a bare ButtonSpinner named PART_Spinner, the part that
// the views look up.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : Control
    {
        public DecimalUpDown()
        {
            Template = new ControlTemplate(typeof(DecimalUpDown)) { VisualTree = new FrameworkElementFactory(typeof(ButtonSpinner), "PART_Spinner") };
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal?), typeof(DecimalUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(decimal), typeof(DecimalUpDown),
            new PropertyMetadata(decimal.MinValue));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(decimal), typeof(DecimalUpDown),
            new PropertyMetadata(decimal.MaxValue));

        public decimal? Value
        {
            get => (decimal?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public decimal Minimum
        {
            get => (decimal)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public decimal Maximum
        {
            get => (decimal)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
    }
}
