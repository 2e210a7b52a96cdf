/*
 * View model for one component that references a component being deleted. The user picks Keep or
 * Remove through two paired boolean properties. Remove is refused, and becomes Keep, when the
 * current user's role lacks Edit access on this component. Solve passes the choice to
 * ComponentManagement.
 */
using ParameterStructure.Algorithms;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI;
using System;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    public class ComponentReferencedProblemComponentVM : ViewModelBase
    {
        private Component component;
        private ComponentReferencedAction action;
        private UsersManager usersManager;

        public Component Component => this.component;

        /// <summary>
        /// Coerces Remove to Keep when CanDelete is false, so a parent setting every child to
        /// Remove cannot select Remove for a component the user may not edit. Only the two boolean
        /// views raise PropertyChanged, not Action itself.
        /// </summary>
        public ComponentReferencedAction Action
        {
            get { return this.action; }
            set
            {
                if (!this.CanDelete && value == ComponentReferencedAction.Remove)
                {
                    this.action = ComponentReferencedAction.Keep;
                }
                else
                {
                    this.action = value;
                }

                NotifyPropertyChanged(nameof(IsActionDelete));
                NotifyPropertyChanged(nameof(IsActionKeep));
            }
        }
        /// <summary>
        /// Setting false is ignored, so that with radio-button style bindings only the option
        /// turning true changes Action.
        /// </summary>
        public bool IsActionDelete { get => action == ComponentReferencedAction.Remove;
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

        public string Name => this.component.Name;
        public string Slot => this.component.CurrentSlot;
        public string Description => this.component.Description;
        /// <summary>
        /// Returns the text before the first Environment.NewLine, skipping empty parts. Example:
        /// "Wall" + NewLine + "Load-bearing" gives "Wall"; an empty description gives null.
        /// </summary>
        public string DescriptionFirstLine => this.component.Description.Split(new string[] { Environment.NewLine }, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

        public bool CanDelete { get; private set; }

        public ComponentReferencedProblemComponentVM(Component component, UsersManager usersManager)
        {
            this.usersManager = usersManager;
            // Computed from the component argument, before the field is set, so the Action setter
            // below can already read CanDelete.
            this.CanDelete = component.AccessLocal[this.usersManager.CurrentUser.Role].HasAccess(ComponentAccessType.Edit);
            this.component = component;
            // Going through the setter starts every entry at Keep and raises the notifications for
            // both boolean views.
            this.Action = ComponentReferencedAction.Keep;
        }

        /// <summary>
        /// Passes IsActionDelete and the current user's role along with the component being
        /// removed; the removal work happens in RemoveReferencedComponent_Level0.
        /// </summary>
        public void Solve(Component removeComponent)
        {
            ComponentManagement.RemoveReferencedComponent_Level0(component, removeComponent, this.IsActionDelete, this.usersManager.CurrentUser.Role);
        }
    }
}
