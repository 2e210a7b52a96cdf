using SIMULTAN.Util;
using System;

namespace SIMULTAN.UI
{
    /// <summary>
    /// Base class for view models: raises <see cref="PropertyChangedBase.PropertyChanged"/> and supports the dispose pattern
    /// </summary>
    public abstract class ViewModelBase : PropertyChangedBase, IDisposable
    {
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
