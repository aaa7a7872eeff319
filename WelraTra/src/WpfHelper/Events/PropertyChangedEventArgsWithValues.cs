using System.ComponentModel;

namespace WelraTra.WpfHelper.Events
{
    /// <summary>
    /// Property changed event arguments that also carry the old and the new value of the property.
    /// </summary>
    public class PropertyChangedEventArgsWithValues : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgsWithValues(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// The value of the property before the change.
        /// </summary>
        public object OldValue { get; }

        /// <summary>
        /// The value of the property after the change.
        /// </summary>
        public object NewValue { get; }
    }
}
