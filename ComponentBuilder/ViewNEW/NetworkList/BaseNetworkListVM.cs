/*
 * Base view model for network list tree entries: each links to its owning NetworkListVM, whose
 * selection filter can veto selection, and subclasses must gather selected items into a
 * caller-supplied list.
 */
using SIMULTAN.UI.Controls;
using System;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    public abstract class BaseNetworkListVM : BaseTreeViewItemVM, IDisposable
    {
        public bool IsSelectable => this.NetworkListVM.SelectionFilter == null || this.NetworkListVM.SelectionFilter.IsMatch(this);

        public override bool IsSelected
        {
            // A filtered-out item reads as unselected even though the setter still stores the raw
            // flag.
            get => base.IsSelected && IsSelectable;
            set => base.IsSelected = value;
        }

        public NetworkListVM NetworkListVM { get; }


        public BaseNetworkListVM(NetworkListVM networkListVM)
        {
            this.NetworkListVM = networkListVM;
        }


        public abstract List<BaseNetworkListVM> GetSelectedItems(List<BaseNetworkListVM> resultList);


        protected bool IsDisposed { get; private set; }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { this.IsDisposed = true; }
    }
}
