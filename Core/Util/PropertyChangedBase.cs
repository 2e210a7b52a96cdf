using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Base of the classes that report changes of their properties through <see cref="INotifyPropertyChanged"/>
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>
        /// </summary>
        /// <param name="propertyName">The name of the changed property; the calling member when not given</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises <see cref="PropertyChanged"/> when the value differs from it
        /// </summary>
        /// <param name="field">The field behind the property</param>
        /// <param name="value">The new value</param>
        /// <param name="propertyName">The name of the property; the calling member when not given</param>
        /// <returns>True when the value has changed</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            this.NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
