using System.Windows;

namespace WpfTools.Binding
{
    /// <summary>
    /// Converts true to Visibility.Visible, false to Visibility.Collapsed.
    /// </summary>
    public class BooleanToCollapsedVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToCollapsedVisibilityConverter() :
            base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }
}
