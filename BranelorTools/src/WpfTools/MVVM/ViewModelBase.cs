using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WpfTools.MVVM
{
    /// <summary>
    /// Base class of the view models: tells bound views that a property has changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property, by default for the calling property.
        /// </summary>
        protected void OnChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
