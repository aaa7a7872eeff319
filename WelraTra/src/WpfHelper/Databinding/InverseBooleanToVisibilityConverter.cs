using System.Windows;
using WpfTools.Binding;

namespace WelraTra.WpfHelper.Databinding
{
    /// <summary>
    /// Converts true to Visibility.Collapsed, false to Visibility.Visible.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        /// <summary>
        /// Collapsed is passed for true and Visible for false, matching the class summary.
        /// </summary>
        public InverseBooleanToVisibilityConverter() :
            base(Visibility.Collapsed, Visibility.Visible)
        {
        }
    }
}
