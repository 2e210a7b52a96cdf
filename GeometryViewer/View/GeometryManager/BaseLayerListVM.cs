using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SIMULTAN.UI.Controls;
using SIMULTAN.Util;

namespace GeometryViewer.View.GeometryManager
{
    /// <summary>
    /// View model for a Layer in the list of available layers
    /// </summary>
    public abstract class BaseLayerListVM : BaseTreeViewItemVM, IDisposable
    {
        /// <summary>
        /// Output the list of selected children recursively
        /// </summary>
        /// <param name="resultList">List that will hold all the selected children recursively</param>
        public abstract void GetSelectedChildren(IList<BaseLayerListVM> resultList);

        /// <summary>
        /// Gets the parent of this object
        /// </summary>
        public GeometryManagerVM ParentVM { get; private set; }

        /// <summary>
        /// Checks, whether the data can be dropped inside the current view model
        /// </summary>
        /// <param name="data">Data to drop</param>
        /// <returns>A value tuple with the dragged object, the supported DragDropEffects and a object specific description of the dragged object</returns>
        public abstract (object Data, DragDropEffects Effect, string Descriptor) AcceptsDrop(IDataObject data);

        /// <summary>
        /// Drops the data on the current object
        /// </summary>
        /// <param name="data">The data to drop</param>
        /// <param name="effect">Desired drag effect, controls copying or moving</param>
        /// <param name="dropMode">Drop mode, indicates where the object should be inserted (e.g. before, after or below)</param>
        public abstract void Drop(IDataObject data, DragDropEffects effect, DropMode dropMode = DropMode.Reparent);

        /// <summary>
        /// Enum defining the drop mode
        /// </summary>
        public enum DropMode
        {
            /// <summary>
            /// Child of the current object.
            /// </summary>
            Reparent,
            /// <summary>
            /// Add before the current object
            /// </summary>
            Before,
            /// <summary>
            /// Add after the current object
            /// </summary>
            After
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="parentVM">The parent view model</param>
        public BaseLayerListVM(GeometryManagerVM parentVM)
        {
            // Set once here. The command properties read through ParentVM on every access, so it
            // must be non-null before they are bound.
            this.ParentVM = parentVM;
        }

        // Commands

        /// <summary>
        /// Add a layer
        /// </summary>
        public ICommand AddLayerCommand => ParentVM.AddLayerCommand;
        /// <summary>
        /// Remove the selected layer
        /// </summary>
        public ICommand DeleteCommand => ParentVM.DeleteCommand;
        /// <summary>
        /// Link the selected layers to the selected geometry models
        /// </summary>
        public ICommand LinkGeometryModelCommand => ParentVM.LinkGeometryModelCommand;
        /// <summary>
        /// Link the selected layers to the selected networks
        /// </summary>
        public ICommand LinkNetworkCommand => ParentVM.LinkNetworkCommand;

        /// <summary>
        /// Predicate used to filter geometries based on layers
        /// </summary>
        /// <param name="x">Object to check, whether it is filtered</param>
        /// <returns>True, if the object is a layer list entry that matches the current filter</returns>
        public bool FilterView(object x)
        {
            // Anything that is not a layer list entry is always filtered out. Entries pass only
            // when their IsMatch is true.
            return (x is BaseLayerListVM blVM) && blVM.IsMatch;
        }

        #region Dispose

        /// <summary>
        /// Indicates wheter the current object was disposed
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Dispose the current object
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) is the only call made here.
            Dispose(true);
        }

        /// <summary>
        /// Dispose the current object
        /// </summary>
        /// <param name="isDisposing">Indicates wheter the object is actively disposed</param>
        protected virtual void Dispose(bool isDisposing)
        {


            // The base holds no resources and only records the disposed state. Overrides release
            // their own resources.
            this.IsDisposed = true;
        }

        #endregion
    }
}
