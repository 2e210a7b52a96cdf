using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Errors;
using SIMULTAN.UI.Controls;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// Base class for the items of the parameter list
    /// </summary>
    public abstract class BaseParameterListVM : BaseTreeViewItemVM, IDisposable
    {
        #region Error State

        /// <summary>
        /// Setting this also raises HasError and HasWarning, because both are derived from it.
        /// </summary>
        private ListItemErrorState errorState;
        /// <summary>
        /// Gets/sets if the component has an error
        /// </summary>
        public ListItemErrorState ErrorState
        {
            get { return errorState; }
            set
            {
                errorState = value;
                NotifyPropertyChanged(nameof(ErrorState));
                NotifyPropertyChanged(nameof(HasError));
                NotifyPropertyChanged(nameof(HasWarning));
            }
        }

        /// <summary>
        /// Gets if the Component has an error
        /// </summary>
        public bool HasError
        {
            get { return ErrorState == ListItemErrorState.Error; }
        }

        /// <summary>
        /// Gets if the Component has an warning
        /// </summary>
        public bool HasWarning
        {
            get { return ErrorState == ListItemErrorState.Warning; }
        }

        /// <summary>
        /// Sorts errors first, then warnings, then plain entries. Entries of equal state are
        /// ordered by their message text.
        /// </summary>
        private class ErrorsListSorter : System.Collections.IComparer
        {
            /// <summary>
            /// A lower number sorts earlier. The values are subtracted in Compare, so their order
            /// matters, not their size.
            /// </summary>
            private static readonly Dictionary<ComponentListItemState, int> statePriority = new Dictionary<ComponentListItemState, int>()
            {
                { ComponentListItemState.None, 2 },
                { ComponentListItemState.Warning, 1 },
                { ComponentListItemState.Error, 0 },
            };

            public int Compare(object x, object y)
            {
                var error1 = x as ParameterListErrorVM;
                var error2 = y as ParameterListErrorVM;
                // Both arguments are expected to be error VMs. If only one of them is,
                // dereferencing the other throws a NullReferenceException.
                if (error1 != null || error2 != null)
                {
                    if (error1.State == error2.State)
                        return string.CompareOrdinal(error1.Message, error2.Message);
                    else
                        return statePriority[error1.State] - statePriority[error2.State];
                }

                return 0;
            }
        }

        private ObservableCollection<ParameterListErrorVM> errors;
        /// <summary>
        /// All errors associated with this component
        /// </summary>
        public ObservableCollection<ParameterListErrorVM> Errors
        {
            get { return errors; }
            protected set
            {
                errors = value;
                NotifyPropertyChanged(nameof(Errors));
            }
        }

        /// <summary>
        /// All errors of the component as sorted list
        /// </summary>
        public ICollectionView ErrorsView { get; private set; }
        #endregion

        /// <summary>
        /// The parameterListVM using this parameter
        /// </summary>
        public ParameterListVM ParameterListVM { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseParameterListVM(ParameterListVM parameterListVM)
        {
            this.ParameterListVM = parameterListVM;

            // The default view is created over this collection instance. If Errors is later
            // replaced, ErrorsView still sorts the old collection.
            Errors = new ObservableCollection<ParameterListErrorVM>();
            ListCollectionView view = CollectionViewSource.GetDefaultView(Errors) as ListCollectionView;

            view.CustomSort = new ErrorsListSorter();
            ErrorsView = view;
        }

        /// <summary>
        /// Collects all child <see cref="ParameterListParameterVM"/> that are selected in the components of this instance
        /// </summary>
        /// <param name="resultList">The result list where to store the results</param>
        /// <returns>The result list</returns>
        public abstract List<BaseParameterListVM> GetSelectedItems(List<BaseParameterListVM> resultList);

        /// <summary>
        /// Updates all errors
        /// </summary>
        public abstract void UpdateErrors();

        #region Dispose
        /// <summary>
        /// Is this instance disposed?
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Disposes this instance
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only sets the flag. Subclasses check it so that repeated Dispose calls do not
            // unsubscribe twice.
            IsDisposed = true;
        }
        #endregion
    }
}
