using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ComponentBuilder.ViewNEW.Components.Errors;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// A calculation as it appears in the Parameter Browser
    /// </summary>
    public class ComponentListCalculationVM : BaseComponentListVM
    {
        /// <summary>
        /// Maps calculation property names to the view-model properties that must be re-raised. A
        /// Name change also raises SortKey, because SortKey returns Name. Property names missing
        /// from this table are not forwarded.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(Name), new List<string> { nameof(Name), nameof(SortKey) } },
        };

        private UsersManager usersManager;
        private ComponentListComponentVM parentComponentVM;

        /// <summary>
        /// The wrapped calculation
        /// </summary>
        public Calculation Calculation { get; private set; }

        /// <inheritdoc/>
        public string Name
        {
            get => Calculation.Name;
            set => Calculation.Name = value;
        }

        /// <summary>
        /// Re-raised whenever the parent component reports an access change.
        /// </summary>
        public bool IsReadOnly => !Calculation.Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write);

        public ICommand DeleteCommand => ComponentListVM.DeleteCommand;

        #region Commands

        /// <summary> Triggers edit mode in the rename text box </summary>
        public ICommand StartEditCommand { get; private set; }

        #endregion

        public override BaseComponentListVM Parent => parentComponentVM;
        public override string SortKey => Name;

        /// <summary>
        /// Creates a new ViewModel for calculationss
        /// </summary>
        /// <param name="calculation">The calculation</param>
        /// <param name="parentComponentVM">The viewmodel of the component the calculation belongs to</param>
        /// <param name="componentListVM">The parent ComponentListVM</param>
        /// <param name="usersManager">The users manager - used for editability</param>
        /// <param name="serviceProvider">The service provider</param>
        public ComponentListCalculationVM(Calculation calculation, ComponentListComponentVM parentComponentVM,
            ComponentListVM componentListVM, UsersManager usersManager, IServicesProvider serviceProvider) : base(componentListVM, serviceProvider)
        {
            this.usersManager = usersManager;

            this.Calculation = calculation;
            this.parentComponentVM = parentComponentVM;

            // Both handlers are removed in Dispose. Without that, the component and the
            // calculation would keep this view model reachable.
            this.parentComponentVM.Component.AccessChanged += Component_AccessChanged;
            this.StartEditCommand = new LCommand((x) => { OnStartEditCommand(); }, (x) => { return OnStartEditCommand_CanExecute(); });
            this.Calculation.PropertyChanged += Calculation_PropertyChanged;

            // Computes the initial error state once the handlers are attached.
            NotifyErrorsChanged();
        }

        private void Component_AccessChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(IsReadOnly));
        }

        private void Calculation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out var properties))
            {
                properties.ForEach((prop) => NotifyPropertyChanged(prop));
            }
            if (e.PropertyName == nameof(Calculation.State))
            {
                NotifyErrorsChanged();
            }
        }

        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            // A calculation has no children, so at most it adds itself.
            if (this.IsSelected) { resultList.Add(this); }
        }

        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            // Whether a drop is accepted on a calculation is decided by its parent component.
            return parentComponentVM.AcceptsDrop(data);
        }

        public override void Drop(IDataObject data, DragDropEffects effect)
        {

        }

        public override bool CanDelete(User user)
        {
            return Calculation.Component.HasAccess(user, ComponentAccessType.Write);
        }

        public override void Delete(User user)
        {
            // Write access is checked again for the given user, who need not be the current user.
            if (CanDelete(user))
            {
                ComponentCalculations.RemoveCalculation(Calculation.Component, Calculation, user.Role);
            }
        }

        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            // Deleting a calculation never reports problems.
            return Enumerable.Empty<BaseProblemVM>();
        }

        protected override void Dispose(bool disposing)
        {
            // Guards the unsubscription so that repeated Dispose calls do not detach the handlers
            // twice.
            if (!this.IsDisposed)
            {
                this.Calculation.PropertyChanged -= Calculation_PropertyChanged;
                this.parentComponentVM.Component.AccessChanged -= Component_AccessChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called if the start edit command is executed. Starts renaming of this calculation
        /// </summary>
        private void OnStartEditCommand()
        {
            if (OnStartEditCommand_CanExecute())
            {
                this.IsEditing = true;
                this.BringIntoView();
            }
        }

        /// <summary>
        /// Called to determine whether the start edit command can currently execute
        /// </summary>
        /// <returns>True, if the start edit command can execute</returns>
        private bool OnStartEditCommand_CanExecute()
        {
            // Renaming needs both an editable list and write access to the calculation's
            // component.
            return !this.ComponentListVM.IsReadOnlyList && Calculation.Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write);
        }

        #region Error checking

        /// <summary>
        /// Called to check whether the internal object has errors and manages the user notification.
        /// In this case the check is whether the expression is invalid or a parameter is not bound
        /// </summary>
        protected override void OnErrorsChanged(bool notifyParent)
        {
            // The error list is rebuilt from scratch on every call.
            Errors.Clear();
            var hasError = false;
            var hasWarning = false;

            //Invalid expression
            if (Calculation.State.HasFlag(CalculationValidity.InvalidExpression))
            {
                // InvalidExpression takes precedence. Because of the else-if, an unbound parameter
                // is not reported while the expression is invalid, so there is at most one entry.
                Errors.Add(new ComponentListErrorVM(ComponentListItemState.Error, SIMULTAN.Lang.CM_STATE_CALC_INVALIDEXPRESSION,
                    this, ComponentListVM));
                hasError = true;
            }
            //Linked Parameters are not defined
            else if (Calculation.State.HasFlag(CalculationValidity.UnboundParameterError))
            {
                Errors.Add(new ComponentListErrorVM(ComponentListItemState.Error, SIMULTAN.Lang.CM_STATE_CALC_PARAMNOTBOUND,
                    this, ComponentListVM));
                hasError = true;
            }

            if (hasError)
            {
                ErrorState = ComponentListItemState.Error;
            }
            else if (hasWarning)
            {
                ErrorState = ComponentListItemState.Warning;
            }
            else
            {
                ErrorState = ComponentListItemState.None;
            }

            if (notifyParent)
            {
                // Lets the parent component fold this calculation's state into its own error
                // display.
                parentComponentVM.NotifyErrorsChanged();
            }
        }

        #endregion
    }
}
