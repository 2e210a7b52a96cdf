using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ComponentBuilder.ViewNEW.Components.Errors;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.Components
{
    public static class ComponentListUtils
    {
        /// <summary>
        /// Returns the root component from any item
        /// </summary>
        /// <param name="vm">The component to get the root for</param>
        /// <returns></returns>
        public static BaseComponentListVM GetRootComponent(BaseComponentListVM vm)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            var root = vm;
            while (root.Parent is ComponentListComponentVM)
                root = root.Parent;
            return root;
        }
    }

    public abstract class BaseComponentListVM : BaseTreeViewItemVM, IDisposable
    {
        public IServicesProvider ServiceProvider { get; }

        #region Errors

        private ComponentListItemState errorState;

        public ComponentListItemState ErrorState
        {
            get { return this.errorState; }
            set
            {
                this.errorState = value;
                this.NotifyPropertyChanged(nameof(ErrorState));
                this.NotifyPropertyChanged(nameof(HasError));
                this.NotifyPropertyChanged(nameof(HasWarning));
            }
        }

        public bool HasError => this.ErrorState == ComponentListItemState.Error;
        public bool HasWarning => this.ErrorState == ComponentListItemState.Warning;

        private ObservableCollection<ComponentListErrorVM> errors;

        public ObservableCollection<ComponentListErrorVM> Errors
        {
            get { return errors; }
            protected set
            {
                this.errors = value;
                this.NotifyPropertyChanged(nameof(Errors));
            }
        }

        private class ErrorsListSorter : IComparer
        {
            /// <summary>
            /// Lower numbers sort first, so errors come before warnings and warnings before items
            /// with no state.
            /// </summary>
            private static readonly Dictionary<ComponentListItemState, int> statePriority = new Dictionary<ComponentListItemState, int>()
            {
                { ComponentListItemState.None, 2 },
                { ComponentListItemState.Warning, 1 },
                { ComponentListItemState.Error, 0 }
            };

            public int Compare(object x, object y)
            {
                ComponentListErrorVM errX = x as ComponentListErrorVM;
                ComponentListErrorVM errY = y as ComponentListErrorVM;

                if(errX != null || errY != null) //Both shoudl be != null
                {
                    if (errX.State == errY.State)
                        return String.CompareOrdinal(errX.Message, errY.Message);

                    // Items of different states are ordered only by priority, and messages are
                    // compared ordinally only within the same state.
                    return statePriority[errX.State] - statePriority[errY.State];
                }
                return 0; //wont happen
            }
        }

        private ICollectionView errorsView;

        public ICollectionView ErrorsView
        {
            get
            {
                // The view is built lazily from the default view of the current Errors collection,
                // so assigning a new Errors collection later does not rebuild it.
                if (this.errorsView == null)
                {
                    var cs = CollectionViewSource.GetDefaultView(this.Errors) as ListCollectionView;
                    cs.CustomSort = new ErrorsListSorter();
                    this.errorsView = cs;
                }

                return this.errorsView;
            }
        }

        /// <summary>
        /// Notifies the parent component that the error list changed
        /// </summary>
        public void NotifyErrorsChanged()
        {
            // Errors only propagate while the owning list has UpdateErrors switched on; otherwise
            // the call does nothing.
            if (this.ComponentListVM.UpdateErrors)
            {
                this.OnErrorsChanged(true);
            }
        }
        #endregion

        public BaseComponentListVM(ComponentListVM componentListVM, IServicesProvider serviceProvider)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));

            this.ServiceProvider = serviceProvider;
            this.ComponentListVM = componentListVM;
            this.Errors = new ObservableCollection<ComponentListErrorVM>();
        }

        #region Abstract

        /// <summary>
        /// Gets or sets the ComponentListVM the instance belongs to
        /// </summary>
        public ComponentListVM ComponentListVM { get; private set; }

        /// <summary>
        /// Gets a collection view for the children of the item
        /// </summary>
        public virtual ICollectionView ChildrenView => null;

        /// <summary>
        /// Gets the parent of the instance
        /// </summary>
        public abstract BaseComponentListVM Parent { get; }

        //Used for default sorting of the listview
        public abstract string SortKey { get; }

        /// <summary>
        /// Gets all item and all their children, that are sleected recuresively 
        /// </summary>
        /// <param name="resultList">The list to add items to</param>
        public abstract void GetSelectedChildren(IList<BaseComponentListVM> resultList);

        #endregion

        #region Selection

        /// <summary>
        /// An item that the current selection filter rejects always reports itself as not selected,
        /// even when the base flag is set.
        /// </summary>
        public override bool IsSelected
        {
            get { return base.IsSelected && IsSelectable; }
            set { base.IsSelected = value; }
        }

        /// <summary>
        /// Checks if an item can ge selected by the current selection filter
        /// </summary>
        public bool IsSelectable => this.ComponentListVM.SelectionFilter == null || this.ComponentListVM.SelectionFilter.IsMatch(this);

        /// <summary>
        /// Called when the selection status changes
        /// </summary>
        public virtual void OnSelectionChanged()
        {

        }

        #endregion

        #region Drag & Drop

        /// <summary>
        /// Checks that the component list can handle the data provided in the IDataObject and returns the effect and caption used for drag-drop
        /// </summary>
        /// <param name="data">The data object that is dragged</param>
        /// <returns>The result item contains:
        /// 1. The target of the dragdrop as an object. The object type is then checked in the GetDragDropTemplate method of the view to get the correct drophandler.
        /// 2. The DragDropEffect that should be applied
        /// 3. The actual caption that is used as the Dropping caption text
        /// </returns>
        public abstract (object, DragDropEffects, string) AcceptsDrop(IDataObject data);

        public abstract void Drop(IDataObject data, DragDropEffects effect);
        
        #endregion

        #region Deletion

        public abstract bool CanDelete(User user);
        public abstract void Delete(User user);

        public abstract IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects);

        #endregion

        #region Update Errors

        /// <summary>
        /// Called on updates of the <see cref="Errors"/> collection
        /// </summary>
        /// <param name="notifyParent">True if a the parents should be notified</param>
        protected abstract void OnErrorsChanged(bool notifyParent);

        /// <summary>
        /// Refreshes the Errors of the entire Component
        /// </summary>
        public virtual void UpdateErrors()
        {
            // A full refresh recomputes this item without notifying its parents, unlike
            // NotifyErrorsChanged.
            this.OnErrorsChanged(false);
        }


        #endregion

        #region Disposable

        /// <summary>
        /// Gets a value that specifies if the instance has been disposed
        /// </summary>
        protected bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// Called when the instance gets disposed
        /// </summary>
        /// <param name="disposing">True if the instance gets fully disposed, false if only the gui gets recreated and the instance will be notified</param>
        protected virtual void Dispose(bool disposing)
        {
            // This only records the disposed state; derived classes do their own cleanup and call
            // this base.
            this.IsDisposed = true;
        }


        /// <summary>
        /// Disposes the instance
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion

    }


    /// <summary>
    /// A top-level grouping of components: it has no parent, sorts no further upward, and it cannot
    /// be deleted.
    /// </summary>
    public class ComponentListSlotVM : BaseComponentListVM, IFastTreeViewVM
    {
        public string Name { get; private set; }
        public ObservableCollection<Components.ComponentListComponentVM> Components { get; private set; }

        public override ICollectionView ChildrenView { get { return this.childrenView; } }
        private ICollectionView childrenView;

        public int ComponentCount
        {
            get { return this.Components.Count; }
        }

        public override BaseComponentListVM Parent { get => null; }

        public override string SortKey => null;

        public override IEnumerable Children => ChildrenView;
        public override IEnumerable UnfilteredChildren => Components;

        public ComponentListSlotVM(string name, ObservableCollection<Components.ComponentListComponentVM> components,
            ComponentListVM componentListVM, IServicesProvider serviceProvider)
            : base(componentListVM, serviceProvider)
        {
            this.Name = name;
            this.Components = components;
            // Every component passed in is re-parented to this slot, so later parent walks stop
            // here.
            this.Components.ForEach(x => x.ParentVM = this);

            // The default view is shared by every binding to the same collection, so the sort and
            // filter added below also apply to other views of these components.
            this.childrenView = CollectionViewSource.GetDefaultView(components);
            // Live sorting on SortKey moves a component as soon as its key changes, with no manual
            // refresh.
            this.ChildrenView.SortDescriptions.Add(new SortDescription(nameof(ComponentListComponentVM.SortKey), ListSortDirection.Ascending));
            (this.ChildrenView as ListCollectionView).IsLiveSorting = true;
            (this.ChildrenView as ListCollectionView).LiveSortingProperties.Add(nameof(ComponentListComponentVM.SortKey));
            this.ChildrenView.Filter = new Predicate<object>(this.ViewFilter);

            // Runs after Components and the view are set up, because the error aggregation reads
            // Components.
            this.NotifyErrorsChanged();
        }

        #region Selection

        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            // The slot itself is added before its components so that parents come first in the
            // result.
            if (this.IsSelected) resultList.Add(this);

            this.Components.ForEach(x => x.GetSelectedChildren(resultList));
        }
        

        #endregion

        #region Drag & Drop

        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            // Drops onto a slot are judged by the owning list, and the list itself is returned as
            // the target so its drop handler is used.
            var outer = this.ComponentListVM.AcceptsDrop(data);
            return (this.ComponentListVM, outer.Item1, outer.Item2);
        }

        /// <summary>
        /// Nothing is done here because AcceptsDrop hands the list rather than the slot to the view
        /// as the drop target.
        /// </summary>
        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            //Just here to make sure nothing screwes up
        }
        

        #endregion

        #region Deletion

        public override bool CanDelete(User user)
        {
            return false;
        }

        public override void Delete(User user)
        {
        }

        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            return Enumerable.Empty<BaseProblemVM>();
        }

        #endregion


        #region Update Errors
        /// <summary>
        /// The slot's state is rebuilt from scratch each time: Errors is cleared, then refilled
        /// with every component's errors in component order.
        /// </summary>
        protected override void OnErrorsChanged(bool notifyParent)
        {
            this.Errors.Clear();

            var hasError = false;
            var hasWarning = false;

            foreach(var c in this.Components)
            {
                //Update Errors
                
                hasError |= c.HasError;
                hasWarning |= c.HasWarning;

                this.Errors.AddRange(c.Errors);
            }

            // Error takes precedence over warning; with no components at all the state becomes
            // None.
            if (hasError)
            {
                this.ErrorState = ComponentListItemState.Error;
            }
            else if (hasWarning)
            {
                this.ErrorState = ComponentListItemState.Warning;
            }
            else
            {
                this.ErrorState = ComponentListItemState.None;
            }
        }

        #endregion
        /// <summary>
        /// Items that are not list view models are always hidden.
        /// </summary>
        private bool ViewFilter(object obj)
        {
            BaseComponentListVM vm = obj as BaseComponentListVM;
            if (vm != null)
            {
                return vm.IsMatch;
            }
            return false;
        }

        public override bool Filter(IFilter filter, Regex highlightRegex)
        {
            var result = base.Filter(filter, highlightRegex);
            // The children view has to be refreshed here because a filter change alters IsMatch,
            // which the view filter reads but is not notified about.
            this.ChildrenView.Refresh();


            return result;
        }
    }
}
