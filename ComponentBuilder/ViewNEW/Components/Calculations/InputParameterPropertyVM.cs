/*
 * View model for one named input slot of a calculation. CanAssignParameter tries a candidate
 * parameter on a copy of the input mapping, validates it, and turns each rejection into a message
 * for the drop UI. AssignParameter writes the parameter into InputParams. The remove-binding
 * command sets the slot to null but keeps its key.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// The ViewModel for calculation Input parameters
    /// </summary>
    public class InputParameterPropertyVM : BaseCalculationParameterPropertyVM
    {
        /// <summary>
        /// Creates a new ViewModel for calculation Input parameters
        /// </summary>
        /// <param name="calculation">The calculation</param>
        /// <param name="parameterName">The name of the calculation parameter</param>
        /// <param name="componentListVM">The parent component list viewmodel</param>
        public InputParameterPropertyVM(Calculation calculation, string parameterName, ComponentListVM componentListVM, UsersManager usersManager)
            : base(calculation, parameterName, calculation.InputParams[parameterName], componentListVM, usersManager) { }

        /// <inheritdoc/>
        public override void AssignParameter(Parameter parameter)
        {
            // The write is skipped when the slot already holds this parameter.
            if (Calculation.InputParams[ParameterName] != parameter)
                Calculation.InputParams[ParameterName] = parameter;
        }

        /// <inheritdoc/>
        public override bool CanAssignParameter(Parameter parameter, out string message)
        {
            // The candidate goes into a copy, so validation sees the proposed binding while the
            // calculation itself stays unchanged when the candidate is rejected.
            var inputsCopy = new Dictionary<string, Parameter>(this.Calculation.InputParams);
            inputsCopy[this.ParameterName] = parameter;

            // Validation uses the copied inputs together with the calculation's current return
            // parameters.
            var valResult = ComponentCalculations.ValidateCalculationParameters(this.Calculation.Component, this.Calculation, inputsCopy, this.Calculation.ReturnParams);
            // Four validation states are rejected with their own message. Any other state counts
            // as acceptable.
            if (valResult == CalculationValidationState.NotInSubtree)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAMNOTINSUBTREE;
                return false;
            }
            else if (valResult == CalculationValidationState.WrongDirection)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAM_IN_WRONG_INFOFLOW;
                return false;
            }
            else if (valResult == CalculationValidationState.InputSameAsOutput)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAM_IN_SAME_AS_OUTPUT;
                return false;
            }
            else if (valResult == CalculationValidationState.CausesLoop)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAM_IN_CAUSES_LOOP;
                return false;
            }

            // A successful check leaves the message null.
            message = null;
            return true;
        }

        protected override void OnRemoveBindingCommand()
        {
            // The access check is repeated because the command can be invoked without asking
            // CanExecute first.
            if (OnRemoveBindingCommand_CanExecute())
            {
                this.Calculation.InputParams[ParameterName] = null;
            }
        }

        protected override bool OnRemoveBindingCommand_CanExecute()
        {
            // Clearing is only offered when the slot is bound and the current user has write
            // access to the calculation's component.
            return TargetParameter != null && Calculation.Component.HasAccess(UsersManager.CurrentUser, ComponentAccessType.Write);
        }
    }
}
