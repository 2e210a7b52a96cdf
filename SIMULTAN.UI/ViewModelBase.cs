using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SIMULTAN.UI
{
    /// <summary>
    /// Base class for view models: raises <see cref="PropertyChanged"/> and supports the dispose pattern
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event
        /// </summary>
        /// <param name="property">Name of the property that has changed. Defaults to the calling member</param>
        protected void NotifyPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #region Dispose

        /// <summary>
        /// Returns true when <see cref="Dispose(bool)"/> has run on this instance
        /// </summary>
        protected bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// Releases the resources of the view model. Overrides detach their event handlers while
        /// <see cref="IsDisposed"/> is still false and call the base method last.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool disposing)
        {
            this.IsDisposed = true;
        }

        /// <summary>
        /// Disposes the view model
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
