using SIMULTAN.UI.Controls;
using System;

namespace GeometryViewer.View.Controls
{
    /// <summary>
    /// Base class for the entries of the tree shaped drop downs in the ribbon of the GeometryViewer
    /// </summary>
    public abstract class BaseDropDownVM : BaseTreeViewItemVM, IDisposable
    {
        /// <summary>
        /// The view model of the window the drop down belongs to
        /// </summary>
        public MainWindowVM ParentVM { get; }

        /// <summary>
        /// Creates a new entry
        /// </summary>
        public BaseDropDownVM(MainWindowVM parentVM)
        {
            this.ParentVM = parentVM;
        }

        #region Dispose

        /// <summary>
        /// True when the entry has been disposed
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposes the entry
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the entry. Derived classes release their event handlers here
        /// </summary>
        /// <param name="isDisposing">True when the entry is actively disposed</param>
        protected virtual void Dispose(bool isDisposing)
        {
            this.IsDisposed = true;
        }

        #endregion
    }
}
