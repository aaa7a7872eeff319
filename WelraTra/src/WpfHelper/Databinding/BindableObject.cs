using System.ComponentModel;
using WelraTra.WpfHelper.Events;

namespace WelraTra.WpfHelper.Databinding
{
    /// <summary>
    /// Abstract baseclass for supporting databindings.
    /// Databindings are intended to be used in WPF applications to provide a convenient way of accessing certain properties of the GUI elements.
    /// The BindableObject class implements the basic functionalities needed for databinding to work properly.
    /// Important: Each data-accessible property of a class needs to raise the "OnPropertyChanged" event after its value has been updated.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// An event which is used to tell the listening parties that the value of one or several properties of this class instance has or have been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler oldValue = propertyChanged;
                PropertyChangedEventHandler newValue = (PropertyChangedEventHandler)System.Delegate.Combine(oldValue, value);
                // Lock-free add: if another thread swapped the delegate between the read and the
                // exchange, the loop retries on the fresh value so neither subscription is lost.
                while (System.Threading.Interlocked.CompareExchange(ref propertyChanged, newValue, oldValue) != oldValue)
                {
                    oldValue = propertyChanged;
                    newValue = (PropertyChangedEventHandler)System.Delegate.Combine(oldValue, value);
                }
            }
            remove
            {
                PropertyChangedEventHandler oldValue = propertyChanged;
                PropertyChangedEventHandler newValue = (PropertyChangedEventHandler)System.Delegate.Remove(oldValue, value);
                // Same retry loop as add, so a concurrent add or remove is never overwritten.
                while (System.Threading.Interlocked.CompareExchange(ref propertyChanged, newValue, oldValue) != oldValue)
                {
                    oldValue = propertyChanged;
                    newValue = (PropertyChangedEventHandler)System.Delegate.Remove(oldValue, value);
                }
            }
        }

        /// <summary>
        /// Raise this event if some properties have changed. The evenhandler has to take care of updating the GUI accordingly.
        /// </summary>
        /// <param name="propertyName">The name of the property that has been changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            HandlePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raise this event if some properties have changed. The evenhandler has to take care of updating the GUI accordingly.
        /// </summary>
        /// <param name="propertyName">The name of the property that the event has been raised for.</param>
        /// <param name="oldValue">The orignal, i.e. the old value.</param>
        /// <param name="newValue">The new value of the property that has changed.</param>
        protected void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            // Listeners receive PropertyChangedEventArgsWithValues as plain
            // PropertyChangedEventArgs and must cast to read the old and new values.
            HandlePropertyChanged(new PropertyChangedEventArgsWithValues(propertyName, oldValue, newValue));
        }

        /// <summary>
        /// Handler for raising the corresponding event.
        /// </summary>
        private void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            // The handler is read once into a local, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = propertyChanged;
            if (null != handler)
                handler(this, e);
        }
    }
}
