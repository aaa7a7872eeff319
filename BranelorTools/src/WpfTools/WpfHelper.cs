using System.Windows;
using System.Windows.Media;

namespace WpfTools
{
    /// <summary>
    /// Searches the visual tree of WPF elements.
    /// </summary>
    public static class WpfHelper
    {
        /// <summary>
        /// The first element of type T below <paramref name="parent"/>, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
