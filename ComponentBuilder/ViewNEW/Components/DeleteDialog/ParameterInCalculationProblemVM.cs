using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    /// <summary>
    /// Represents the problem that a parameter is still used within a calculation expression while deletion
    /// </summary>
    public class ParameterInCalculationProblemVM : BaseProblemVM
    {
        /// <summary>
        /// Can any (at least one) calculation be deleted or do we always need to replace it with a constant
        /// </summary>
        public bool CanAnyRemove => Calculations.Any(x => x.CanRemove);
        /// <summary>
        /// Can any (at least one) calculation be replaced / has an constant / can we always delete it
        /// </summary>
        public bool CanAnyReplace => Calculations.Any(x => x.CanReplace);

        /// <summary>
        /// The action to perform on the calculations
        /// </summary>
        public ParameterInCalculationDeleteAction Action
        {
            get { return action; }
            set {
                // The field is written before notifying so the flag getters report the new value.
                action = value;
                NotifyPropertyChanged(nameof(IsReplaceAction));
                NotifyPropertyChanged(nameof(IsRemoveAction));
                NotifyPropertyChanged(nameof(IsUnbindAction));

                // Pushed to every calculation, each of which may fall back to a weaker action it
                // supports, so individual calculations can differ from this value.
                Calculations.ForEach(x => x.Action = value);
                }
        }                                                                    /// <summary>
                                                                             /// Sets the action to <see cref="ParameterInCalculationDeleteAction.ReplaceWithValue"/>
                                                                             /// </summary>
        public bool IsReplaceAction
        {
            get { return Action == ParameterInCalculationDeleteAction.ReplaceWithValue; }
            set { if (value) Action = ParameterInCalculationDeleteAction.ReplaceWithValue; }
        }
        /// <summary>
        /// Sets the action to <see cref="ParameterInCalculationDeleteAction.Remove"/>
        /// </summary>
        public bool IsRemoveAction
        {
            get { return Action == ParameterInCalculationDeleteAction.Remove; }
            set { if (value) Action = ParameterInCalculationDeleteAction.Remove;}
        }
        /// <summary>
        /// Sets the action to <see cref="ParameterInCalculationDeleteAction.Unbind"/>
        /// </summary>
        public bool IsUnbindAction
        {
            get { return Action == ParameterInCalculationDeleteAction.Unbind; }
            set { if (value) Action = ParameterInCalculationDeleteAction.Unbind; }
        }
        /// <summary>
        /// Header of this Problem VM
        /// </summary>
        public string HeaderText => string.Format(Lang.CM_DELETEDIALOG_PARAMINEQ_HEADER, XamlUtils.ReplaceSpecialCharacters(parameter.Name), Calculations.Count);

        /// <summary>
        /// The parameter which is references in a calculation
        /// </summary>
        public Parameter Parameter => parameter;
        /// <summary>
        /// The calculations in which the <see cref="Parameter"/> is referenced
        /// </summary>
        public List<ParameterInCalculationProblemCalculationVM> Calculations { get; private set; }

        private Parameter parameter;
        private ParameterInCalculationDeleteAction action;

        /// <summary>
        /// Generates a new <see cref="ParameterInCalculationProblemVM"/>
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="calculations"></param>
        /// <param name="usersManager"></param>
        public ParameterInCalculationProblemVM(Parameter parameter, List<Calculation> calculations, UsersManager usersManager)
        {
            this.parameter = parameter;
            // Each calculation is checked against its own component, so access rights can differ
            // between entries.
            Calculations = calculations.Select(x => new ParameterInCalculationProblemCalculationVM(x, x.Component, parameter, usersManager)).ToList();

            // Only the field is set so each calculation keeps the default it chose in its own
            // constructor.
            if (CanAnyReplace) action = ParameterInCalculationDeleteAction.ReplaceWithValue;
            else action = ParameterInCalculationDeleteAction.Unbind;
        }

        /// <summary>
        /// Solves the problem (which action will we perform)
        /// </summary>
        public override void Solve()
        {
            // Each calculation runs its own current action, which may differ from Action after
            // individual edits or fallbacks.
            Calculations.ForEach(x => x.Solve());
        }
    }
}
