using SIMULTAN.Project;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SIMULTAN.UI;
using SIMULTAN.Util;
using ParameterStructure.Assets;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM
{
    /// <summary>
    /// Controls the view of the project structure (for different entry types)
    /// </summary>
    public abstract class BaseProjectTreeVM : BaseTreeViewItemVM, IDisposable
    {
        /// <summary>
        /// The project this ProjectTreeItem belongs to
        /// </summary>
        public abstract Project.HierarchicalProject Project { get; }

        /// <summary>
        /// The physical directory represented by this ProjectTreeItem
        /// </summary>
        public abstract DirectoryInfo Directory { get; }

        /// <summary>
        /// The name of this ProjectTreeItem
        /// Can include or consist of a relative path
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Resources contained in this ProjectTreeItem
        /// </summary>
        public abstract IEnumerable<ResourceEntry> Resources { get; }

        /// <summary>
        /// If true, this item is read-only
        /// </summary>
        public abstract bool IsReadOnly { get; }

        /// <summary>
        /// If true, resources can be added to this item
        /// </summary>
        public abstract bool IsResourceContainer { get; }

        /// <summary>
        /// Control logic of this ViewModel
        /// </summary>
        public ProjectExplorerVM ControlVM { get; private set; }

        /// <summary>
        /// The SerivceProvider of the application
        /// </summary>
        public IServicesProvider ServiceProvider { get; private set; }

        #region Folders

        /// <summary>
        /// Sub-Directories of this ProjectTreeItem
        /// </summary>
        /// <remarks>To add items, use the <see cref="Folders"/> collection</remarks>
        public ObservableCollection<BaseProjectTreeVM> Folders { get; private set; }
        /// <summary>
        /// Sorted view for <see cref="Folders"/>
        /// </summary>
        public ICollectionView FoldersView { get; private set; }

        /// <summary>
        /// Custom item sorting
        /// </summary>
        private class ChildrenSorter : IComparer
        {
            /// <summary>
            /// Type rank decides first: the component list comes before folders, and folders before
            /// projects. Within one type, items are ordered by the name selector.
            /// </summary>
            readonly static Dictionary<Type, (int, Func<object, string>)> typeSortings = new Dictionary<Type, (int, Func<object, string>)>
            {
                { typeof(ProjectTreeComponentListVM), (1, (x) => "")},
                { typeof(ProjectTreeFolderVM), (2, (x) => ((ProjectTreeFolderVM)x).Name)},
                { typeof(ProjectTreeProjectVM), (3, (x) => ((ProjectTreeProjectVM)x).Name)},
            };

            /// <summary>
            /// A child whose runtime type is not in the table throws KeyNotFoundException here.
            /// </summary>
            public int Compare(object x, object y)
            {
                // The lookup uses the exact runtime type, so derived types need their own entries.
                var (xType, xComp) = typeSortings[x.GetType()];
                var (yType, yComp) = typeSortings[y.GetType()];

                // Selectors are compared by reference; the cached delegate for one type is the
                // same instance, so equal ranks always compare by name.
                if (xType == yType && xComp == yComp)
                    return xComp(x).CompareTo(yComp(y));
                else
                    return xType.CompareTo(yType);
            }
        }

        /// <inheritdoc/>
        public override IEnumerable Children { get { return FoldersView; } }

        /// <inheritdoc/>
        public override IEnumerable UnfilteredChildren { get { return Folders; } }

        #endregion

        #region Warnings

        private bool hasWarnings;
        /// <summary>
        /// If true, this item has warnings
        /// </summary>
        public bool HasWarnings
        {
            get { return hasWarnings; }
            set { hasWarnings = value; NotifyPropertyChanged(nameof(HasWarnings)); }
        }

        private string warningText;
        /// <summary>
        /// If there are any warnings, this contains a string representation of the warning
        /// </summary>
        public string WarningText
        {
            get { return warningText; }
            set { warningText = value; NotifyPropertyChanged(nameof(WarningText)); }
        }

        #endregion

        /// <summary>
        /// The parent of this ProjectTreeItem
        /// </summary>
        public BaseProjectTreeVM ParentVM { get; }

        /// <summary>
        /// If true, the directory is located under the public project directory tree.
        /// </summary>
        public virtual bool IsPublic { get { return false; } }

        /// <summary>
        /// Command to add resource directories
        /// </summary>
        public ICommand AddResourceDirectoryCommand { get { return ControlVM.AddResourceDirectoryCommand; } }

        #region New Resource Commands

        /// <summary>
        /// Command to add a new geometry resource
        /// </summary>
        public ICommand NewGeometryResourceCommand { get { return ControlVM.NewGeometryResourceCommand; } }
        /// <summary>
        /// Command to add a new siteplanner resource
        /// </summary>
        public ICommand NewSiteplannerResourceCommand { get { return ControlVM.NewSiteplannerResourceCommand; } }
        /// <summary>
        /// Command to add a new map resource
        /// </summary>
        public ICommand NewMapResourceCommand { get { return ControlVM.NewMapResourceCommand; } }

        #endregion

        /// <summary>
        /// Creates a new isntance of BaseProjectTreeVM
        /// </summary>
        /// <param name="controlVM">The ProjectExplorerVM</param>
        /// <param name="parent">The parent of this ProjectTreeItem</param>
        /// <param name="serviceProvider">An instance of <see cref="IServicesProvider"/></param>
        public BaseProjectTreeVM(ProjectExplorerVM controlVM, BaseProjectTreeVM parent, IServicesProvider serviceProvider)
        {
            // The service provider is set first so that overrides called later can rely on it.
            this.ServiceProvider = serviceProvider;

            ParentVM = parent;
            ControlVM = controlVM;

            Folders = new ObservableCollection<BaseProjectTreeVM>();
            // CustomSort replaces the SortDescription added below; it is the custom comparer that
            // decides the order.
            FoldersView = CollectionViewSource.GetDefaultView(Folders);
            FoldersView.SortDescriptions.Add(new SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            ((ListCollectionView)FoldersView).Filter = ViewFilter;
            ((ListCollectionView)FoldersView).CustomSort = new ChildrenSorter();
        }

        /// <summary>
        /// Returns this item, if selected, and all selected items below it
        /// </summary>
        public IEnumerable<BaseProjectTreeVM> GetSelected()
        {
            // Depth-first order: this item comes before its descendants, and unfiltered Folders
            // are searched, so hidden items are included too.
            if (IsSelected) yield return this;

            foreach (var folder in Folders)
                foreach (var folder_selected in folder.GetSelected())
                    yield return folder_selected;
        }

        /// <inheritdoc/>
        public override bool Filter(IFilter filter, Regex highlightRegex)
        {
            // The base computes IsMatch for this item; refreshing afterwards lets ViewFilter hide
            // children that no longer match.
            bool filter_result = base.Filter(filter, highlightRegex);
            FoldersView.Refresh();
            return filter_result;
        }

        /// <summary>
        /// Filters entries of <see cref="Folders"/>
        /// </summary>
        private bool ViewFilter(object obj)
        {
            // Non-tree objects in the collection are always hidden.
            if (obj is BaseProjectTreeVM tree_vm) return tree_vm.IsMatch;
            return false;
        }

        /// <summary>
        /// Determines which drop effects are accepted for the given data
        /// </summary>
        public virtual DragDropEffects AcceptsDrop(IDataObject data)
        {
            // By default nothing can be dropped; derived items opt in.
            return DragDropEffects.None;
        }

        /// <summary>
        /// Handles data dropped onto this item
        /// </summary>
        public virtual void Drop(IDataObject data, DragDropEffects effect)
        {
            return; //default
        }

        #region IDisposable Support

        /// <summary>Detect if this objects has been disposed</summary>
        protected bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// Called to release all resources used by this object.
        /// Derived classes should override this method and dispose any resource used.
        /// </summary>
        /// <param name="isDisposing">True if managed resources should be released</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Only the flag is set; derived classes release their own resources before or after
            // calling the base.
            IsDisposed = true;
        }

        /// <summary>
        /// Called when the object is disposed
        /// </summary>
        public void Dispose() { Dispose(true); }

        #endregion

        /// <summary>
        /// SortingChanged event
        /// </summary>
        public void SortingChanged()
        {
            // Custom sort and filter results are not live, so the view must be refreshed after
            // names or ranks change.
            FoldersView.Refresh();
        }
    }
}
