/*
 * View model for one named return slot of a calculation. It keeps a display index that feeds the
 * formatted name. It offers two commands: one removes the slot from ReturnParams entirely, the
 * other only clears its binding to null. Candidate parameters are validated on a copy of the
 * return mapping, which is swapped in together with the real inputs. The checks include two
 * return-only rejections, for a value field as output and for a duplicate return parameter.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// The ViewModel for calculation return parameters
    /// </summary>
    public class ReturnParameterPropertyVM : BaseCalculationParameterPropertyVM
    {
        /// <summary>
        /// Gets an icommand to remove this return parameter
        /// </summary>
        public ICommand RemoveCommand { get; private set; }

        /// <summary>
        /// Backing field for Index. The constructor sets it directly, so building the view model
        /// raises no change notification.
        /// </summary>
        private int index;
        /// <summary>
        /// Gets or sets the index of the return parameter in the component. Should only be set by the implementing calculation viewmodel
        /// </summary>
        public int Index
        {
            get => this.index;
            set
            {
                // The display name is only refreshed when the index actually changes.
                if (this.index != value)
                {
                    this.index = value;
                    // ParameterDisplayName formats this index into a localized pattern, so it must
                    // be re-announced whenever the index changes. For example, index 2 is
                    // formatted with the value 2.
                    NotifyPropertyChanged(nameof(ParameterDisplayName));
                }
            }
        }

        /// <inheritdoc/>
        public override string ParameterDisplayName => string.Format(SIMULTAN.Lang.CM_PROP_CALCULATION_RETURN_NAME_FORMAT, this.index);


        /// <summary>
        /// Creates a new ViewModel for calculation return parameters
        /// </summary>
        /// <param name="calculation">The calculation</param>
        /// <param name="parameterName">The name of the calculation parameter</param>
        /// <param name="index">The index of the return parameter in the component</param>
        /// <param name="componentListVM">The parent component list viewmodel</param>
        /// <param name="usersManager">The users manager</param>
        public ReturnParameterPropertyVM(Calculation calculation, string parameterName, int index, ComponentListVM componentListVM, UsersManager usersManager) :
            base(calculation, parameterName, calculation.ReturnParams[parameterName], componentListVM, usersManager)
        {
            // RemoveCommand deletes the whole slot, while the inherited remove-binding command
            // keeps the key with a null value.
            RemoveCommand = new LCommand((x) => { OnRemoveCommand(); }, (x) => { return OnRemoveCommand_CanExecute(); });
            this.index = index;
        }

        private void OnRemoveCommand()
        {
            // Removing the key drops the return slot from the calculation, not just its binding.
            this.Calculation.ReturnParams.Remove(ParameterName);
        }

        private bool OnRemoveCommand_CanExecute()
        {
            // Removing the slot needs only write access on the component; unlike clearing the
            // binding, it does not require the slot to be bound.
            return Calculation.Component.HasAccess(UsersManager.CurrentUser, ComponentAccessType.Write);
        }

        protected override void OnRemoveBindingCommand()
        {
            if (OnRemoveBindingCommand_CanExecute())
            {
                // The key stays in ReturnParams with a null value, so the slot remains and is
                // simply unbound.
                this.Calculation.ReturnParams[ParameterName] = null;
            }
        }

        protected override bool OnRemoveBindingCommand_CanExecute()
        {
            // Clearing is offered only when a parameter is bound and the user has write access.
            return TargetParameter != null && Calculation.Component.HasAccess(UsersManager.CurrentUser, ComponentAccessType.Write);
        }


        /// <inheritdoc/>
        public override bool CanAssignParameter(Parameter parameter, out string message)
        {
            //Local copy
            var returnsCopy = new Dictionary<string, Parameter>(this.Calculation.ReturnParams);

            // The candidate is placed into a copy, so the real return mapping stays untouched if
            // validation rejects it.
            returnsCopy[this.ParameterName] = parameter;

            // The calculation's actual inputs are paired with the copied returns, the mirror image
            // of the input editor's check.
            var valResult = ComponentCalculations.ValidateCalculationParameters(this.Calculation.Component, this.Calculation, this.Calculation.InputParams, returnsCopy);
            // Each rejecting state maps to a message shown in the drop UI. Any state not listed
            // here is treated as valid.
            if (valResult == CalculationValidationState.NotInSubtree)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAMNOTINSUBTREE;
                return false;
            }
            else if (valResult == CalculationValidationState.WrongDirection)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAM_OUT_WRONG_INFOFLOW;
                return false;
            }
            else if (valResult == CalculationValidationState.InputSameAsOutput)
            {
                message = SIMULTAN.Lang.CM_CALC_PARAM_OUT_SAME_AS_INPUT;
                return false;
            }
            else if (valResult == CalculationValidationState.CausesLoop)
            {
                // A loop uses the same message text as the input editor.
                message = SIMULTAN.Lang.CM_CALC_PARAM_IN_CAUSES_LOOP;
                return false;
            }
            else if (valResult == CalculationValidationState.ValueFieldAsOutput)
            {
                // A return-only rejection for a parameter used as an output together with a value
                // field.
                message = SIMULTAN.Lang.CM_CALC_PARAM_OUT_WITH_VALUEFIELD;
                return false;
            }
            else if (valResult == CalculationValidationState.DublicateReturnParam)
            {
                // A return-only rejection for a parameter that would appear twice among the return
                // parameters.
                message = SIMULTAN.Lang.CM_CALC_PARAM_OUT_DUPLICATE;
                return false;
            }

            // A successful check leaves the message null.
            message = null;
            return true;
        }

        /// <inheritdoc/>
        public override void AssignParameter(Parameter parameter)
        {
            // The write is skipped when the slot already holds this parameter.
            if (Calculation.ReturnParams[ParameterName] != parameter)
                Calculation.ReturnParams[ParameterName] = parameter;
        }
    }
}
