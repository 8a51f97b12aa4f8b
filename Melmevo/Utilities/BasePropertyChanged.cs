using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melmevo.Utilities
{
    /// <summary>
    /// A base for classes that tell bindings when a property changes.
    /// </summary>
    public abstract class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property, on the calling thread.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Removes every PropertyChanged handler.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            this.PropertyChanged = null;
        }
    }
}
