/*
 * Delete-dialog problem for one component that other components still reference. It wraps each
 * referencing component in a ComponentReferencedProblemComponentVM and sets a group-wide Keep or
 * Remove choice that is pushed down to every child. Each child may turn Remove back into Keep if
 * the user cannot edit it. Solve then lets each child resolve its reference to the problem
 * component according to its own choice.
 */
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    public class ComponentReferencedProblemVM : BaseProblemVM
    {
        private Component problemComponent;
        private List<ComponentReferencedProblemComponentVM> referencingComponents;
        public Component Component => this.problemComponent;


        private ComponentReferencedAction action;
        /// <summary>
        /// Pushes the value to every child after notifying. A child without edit rights stays Keep,
        /// so the group can show Remove while some children keep their reference.
        /// </summary>
        public ComponentReferencedAction Action
        {
            get { return this.action; }
            set
            {
                this.action = value;

                NotifyPropertyChanged(nameof(IsActionDelete));
                NotifyPropertyChanged(nameof(IsActionKeep));

                this.ReferencingComponents.ForEach(x => x.Action = value);
            }
        }
        /// <summary>
        /// As in the child view model, a false value is ignored so that only the option becoming
        /// true changes Action.
        /// </summary>
        public bool IsActionDelete
        {
            get => action == ComponentReferencedAction.Remove;
            set
            {
                if (value) this.Action = ComponentReferencedAction.Remove;
            }
        }
        public bool IsActionKeep
        {
            get => action == ComponentReferencedAction.Keep;
            set
            {
                if (value) this.Action = ComponentReferencedAction.Keep;
            }
        }

        /// <summary>
        /// Built on each read from the component name, passed through ReplaceSpecialCharacters, and
        /// the number of referencing components; it raises no change notification of its own.
        /// </summary>
        public string HeaderText
        { get => string.Format(SIMULTAN.Lang.CM_DELETEDIALOG_REFPROPBLEM_HEADER, this.problemComponent.Name.ReplaceSpecialCharacters(), this.referencingComponents.Count); }

        public List<ComponentReferencedProblemComponentVM> ReferencingComponents => this.referencingComponents;


        public ComponentReferencedProblemVM(Component problemComponent, List<Component> referencingComponents, UsersManager usersManager)
        {
            this.problemComponent = problemComponent;
            // The children must exist before Action is set below, because the Action setter
            // iterates ReferencingComponents.
            this.referencingComponents = referencingComponents.Select(x => new ComponentReferencedProblemComponentVM(x, usersManager)).ToList();
            this.Action = ComponentReferencedAction.Keep;
        }

        /// <summary>
        /// Each child resolves independently against the same problem component, using the Keep or
        /// Remove choice it holds itself.
        /// </summary>
        public override void Solve()
        {
            this.ReferencingComponents.ForEach(x => x.Solve(this.problemComponent));
        }
    }
}
