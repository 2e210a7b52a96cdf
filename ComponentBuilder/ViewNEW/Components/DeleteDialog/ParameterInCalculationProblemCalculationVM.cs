/*
 * Models one calculation that is affected by a parameter being deleted or moved, and applies the
 * chosen fix to it. The constructor works out which actions are allowed from the user's access
 * rights and from whether the parameter is bound as an input or a return value. The Action setter
 * clamps any requested action to those, and Solve then edits the calculation's parameter bindings
 * according to the stored action.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    /// <summary>
    /// Problem part for an individual calculation within a <see cref="ParameterInCalculationProblemVM"/>
    /// </summary>
    public class ParameterInCalculationProblemCalculationVM : ViewModelBase
    {
        /// <summary>
        /// The corresponding calculation
        /// </summary>
        public Calculation Calculation { get; private set; }

        /// <summary>
        /// Used both for the CanRemove access check and as the component passed to the calculation
        /// helper in Solve.
        /// </summary>
        private Component containingComponent;
        private UsersManager usersManager;
        private Parameter parameter;
        private ParameterInCalculationDeleteAction action;

        /// <summary>
        /// Can the <see cref="Calculation"/> be deleted or does it empty require the Replace functionality
        /// </summary>
        public bool CanRemove { get; private set; }
        /// <summary>
        /// Can the parameter in the <see cref="Calculation"/> be replaced with its value, or is it only unbindable
        /// </summary>
        public bool CanReplace { get; private set; }
        /// <summary>
        /// The name of this problampart
        /// </summary>
        public string Name => Calculation.Name;
        /// <summary>
        /// The containing component of this problampart
        /// </summary>
        public Component ContainingComponent => containingComponent;
        /// <summary>
        /// Expression of the <see cref="Calculation"/>
        /// </summary>
        public string Expression => Calculation.Expression;
        /// <summary>
        /// The text for this problampart
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// The action to perform for this problampart
        /// </summary>
        public ParameterInCalculationDeleteAction Action
        {
            get { return action; }
            set
            {
                // Requests fall back step by step: Remove becomes ReplaceWithValue when CanRemove
                // is false, and that becomes Unbind when CanReplace is false. So asking for Remove
                // on a return parameter of a component without access ends as Unbind.
                ParameterInCalculationDeleteAction toSet = value;
                if (toSet == ParameterInCalculationDeleteAction.Remove && !CanRemove)
                {
                    toSet = ParameterInCalculationDeleteAction.ReplaceWithValue;
                }
                if (toSet == ParameterInCalculationDeleteAction.ReplaceWithValue && !CanReplace)
                {
                    toSet = ParameterInCalculationDeleteAction.Unbind;
                }

                action = toSet;
                // Only the three boolean wrappers are notified, so bindings to them refresh;
                // Action itself raises no change notification.
                NotifyPropertyChanged(nameof(IsReplaceAction));
                NotifyPropertyChanged(nameof(IsRemoveAction));
                NotifyPropertyChanged(nameof(IsUnbindAction));
            }
        }
        /// <summary>
        /// Sets the <see cref="ParameterInCalculationDeleteAction"/> to replace
        /// </summary>
        public bool IsReplaceAction
        {
            get { return Action == ParameterInCalculationDeleteAction.ReplaceWithValue; }
            // Setting false does nothing, so a choice is cleared only by selecting another action
            // through its wrapper.
            set { if (value) Action = ParameterInCalculationDeleteAction.ReplaceWithValue; }
        }
        /// <summary>
        /// Sets the <see cref="ParameterInCalculationDeleteAction"/> to remove
        /// </summary>
        public bool IsRemoveAction
        {
            get { return Action == ParameterInCalculationDeleteAction.Remove; }
            set { if (value) Action = ParameterInCalculationDeleteAction.Remove; }
        }
        /// <summary>
        /// Sets the <see cref="ParameterInCalculationDeleteAction"/> to unbind
        /// </summary>
        public bool IsUnbindAction
        {
            get { return Action == ParameterInCalculationDeleteAction.Unbind; }
            set { if (value) Action = ParameterInCalculationDeleteAction.Unbind; }
        }

        public ParameterInCalculationProblemCalculationVM(Calculation calculation, Component containingComponent, Parameter parameter, UsersManager usersManager) : base()
        {
            this.Calculation = calculation;
            this.usersManager = usersManager;
            this.containingComponent = containingComponent;
            this.parameter = parameter;

            // Removal is allowed only when the current user's role has CanContainParameters access
            // on the containing component.
            CanRemove = containingComponent.AccessLocal[usersManager.CurrentUser.Role].HasAccess(ComponentAccessType.CanContainParameters);

            // Inputs are checked first, so a parameter bound both as input and as return is
            // treated as an input. If it is bound as neither, Text stays null and CanReplace stays
            // false.
            if (calculation.InputParams.Values.Contains(parameter))
            {
                // First cannot throw here because Contains succeeded; if several captions hold the
                // same parameter, the first one found is shown.
                string caption = calculation.InputParams.First(x => x.Value == parameter).Key;
                Text = string.Format(Lang.CM_DELETEDIALOG_CALCPROBLEM_TEXT_FORMAT, Lang.CM_DELETEDIALOG_CALCPROBLEM_TYPE_INPUT, caption);
                CanReplace = true;
            }
            else if (calculation.ReturnParams.Values.Contains(parameter))
            {
                string caption = calculation.ReturnParams.First(x => x.Value == parameter).Key;
                Text = string.Format(Lang.CM_DELETEDIALOG_CALCPROBLEM_TEXT_FORMAT, Lang.CM_DELETEDIALOG_CALCPROBLEM_TYPE_RETURN, caption);
                // Return parameters cannot be replaced with a value, so for them the setter limits
                // the choice to Remove or Unbind.
                CanReplace = false;
            }

            // The replace default goes through the setter and raises the notifications; the Unbind
            // fallback writes the field directly and skips them.
            if (CanReplace) Action = ParameterInCalculationDeleteAction.ReplaceWithValue;
            else action = ParameterInCalculationDeleteAction.Unbind;
        }

        /// <summary>
        /// Solves this problampart
        /// </summary>
        public void Solve()
        {
            // Reads the backing field, so the value is the already clamped action.
            switch (action)
            {
                case ParameterInCalculationDeleteAction.Remove:
                    // For a return binding, every entry whose value is the parameter is removed,
                    // keys included.
                    if (Calculation.ReturnParams.Values.Contains(parameter))
                    {
                        //Comment: we need to do the ToList here, else we delete while enumerating
                        foreach (var item in Calculation.ReturnParams.ToList())
                        {
                            if (item.Value == parameter) Calculation.ReturnParams.Remove(item.Key);
                        }
                    }
                    else if (Calculation.InputParams.Values.Contains(parameter))
                    {
                        // Input bindings are handed to the shared calculation helper with the
                        // final flag false; ReplaceWithValue calls the same helper with true.
                        ComponentCalculations.RemoveParameterFromSingleCalculation(containingComponent, usersManager.CurrentUser.Role, Calculation, parameter, false);
                    }
                    break;
                case ParameterInCalculationDeleteAction.ReplaceWithValue:
                    ComponentCalculations.RemoveParameterFromSingleCalculation(containingComponent, usersManager.CurrentUser.Role, Calculation, parameter, true);
                    break;
                case ParameterInCalculationDeleteAction.Unbind:
                    if (Calculation.ReturnParams.Values.Contains(parameter))
                    {
                        // Unbind keeps the caption key and only nulls its value. It clears just
                        // the first matching entry, unlike Remove, which drops every matching
                        // return entry.
                        var item = Calculation.ReturnParams.FirstOrDefault(x => x.Value == parameter);
                        Calculation.ReturnParams[item.Key] = null;
                    }
                    else if (Calculation.InputParams.Values.Contains(parameter))
                    {
                        var item = Calculation.InputParams.FirstOrDefault(x => x.Value == parameter);
                        Calculation.InputParams[item.Key] = null;
                    }
                    break;
                // Any enum value without its own case ends here with an exception.
                default:
                    throw new NotImplementedException("Unknown action");
            }
        }
    }
}
