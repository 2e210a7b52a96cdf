using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.Util;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Base class for the ViewModels of the input and return parameters of a <see cref="Calculation"/>.
    /// Represents one symbol of the calculation and the parameter it is bound to
    /// </summary>
    public abstract class BaseCalculationParameterPropertyVM : ViewModelBase
    {
        public Calculation Calculation { get; }

        /// <summary>
        /// The name (symbol) of the calculation parameter
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// The text shown for the calculation parameter
        /// </summary>
        public virtual string ParameterDisplayName => this.ParameterName;

        private Parameter targetParameter;
        /// <summary>
        /// The parameter bound to the symbol, or null when the symbol is unbound
        /// </summary>
        public Parameter TargetParameter
        {
            get => this.targetParameter;
            set
            {
                if (this.targetParameter != value)
                {
                    this.targetParameter = value;
                    this.NotifyPropertyChanged();
                    this.RemoveBindingCommand.RaiseExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The users manager (supplies the current user for access checks)
        /// </summary>
        public UsersManager UsersManager { get; }

        /// <summary>
        /// Removes the parameter binding of the symbol
        /// </summary>
        public LCommand RemoveBindingCommand { get; }

        /// <summary>
        /// True when the current user may not write the component of the calculation: then no parameter can be bound to
        /// the symbol and its binding cannot be removed
        /// </summary>
        public bool IsReadOnly => !this.Calculation.Component.HasAccess(this.UsersManager.CurrentUser, ComponentAccessType.Write);

        /// <summary>
        /// Initializes the ViewModel
        /// </summary>
        /// <param name="parameterName">The name of the calculation parameter</param>
        /// <param name="targetParameter">The parameter currently bound to the calculation parameter (may be null)</param>
        /// <param name="componentListVM">The parent component list viewmodel (not needed here)</param>
        protected BaseCalculationParameterPropertyVM(Calculation calculation, string parameterName, Parameter targetParameter,
            ComponentListVM componentListVM, UsersManager usersManager)
        {
            this.Calculation = calculation;
            this.ParameterName = parameterName;
            this.UsersManager = usersManager;

            this.RemoveBindingCommand = new LCommand(x => OnRemoveBindingCommand(), x => OnRemoveBindingCommand_CanExecute());

            this.targetParameter = targetParameter;
        }

        /// <summary>
        /// Binds the calculation parameter to <paramref name="parameter"/>
        /// </summary>
        /// <param name="parameter">The new parameter</param>
        public abstract void AssignParameter(Parameter parameter);

        /// <summary>
        /// Checks whether <paramref name="parameter"/> may be bound to the calculation parameter
        /// </summary>
        /// <param name="parameter">The parameter to check</param>
        /// <param name="message">The reason when the parameter may not be bound, otherwise null</param>
        /// <returns>True when the parameter may be bound</returns>
        public abstract bool CanAssignParameter(Parameter parameter, out string message);

        protected abstract void OnRemoveBindingCommand();

        /// <summary>
        /// Returns whether the <see cref="RemoveBindingCommand"/> may be executed
        /// </summary>
        protected abstract bool OnRemoveBindingCommand_CanExecute();
    }
}
