using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI.Services;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    /// <summary>
    /// ViewModel for an empty sub-component slot (a slot of <see cref="Component.ContainedComponents"/> that holds null)
    /// </summary>
    public class ComponentListComponentPlaceholderVM : BaseComponentListVM
    {
        #region Properties

        /// <summary>
        /// The full slot (with extension) of the placeholder
        /// </summary>
        public string Slot { get; }

        /// <summary>
        /// Gets the component that contains the empty slot
        /// </summary>
        public Component ParentComponent => parentComponent.Component;

        /// <summary>
        /// Placeholders sort by their slot because they have no name
        /// </summary>
        public override string SortKey => Slot;

        #endregion

        #region Constructor

        /// <inheritdoc/>
        public override BaseComponentListVM Parent => parentComponent;

        private ComponentListComponentVM parentComponent;

        /// <summary>
        /// Creates a new ViewModel
        /// </summary>
        /// <param name="slot">The full slot of the empty entry</param>
        /// <param name="parentComponent">The ViewModel of the component containing the slot</param>
        /// <param name="usersManager">The users manager (not needed: delete checks the access of the deleting user)</param>
        public ComponentListComponentPlaceholderVM(string slot, ComponentListComponentVM parentComponent, ComponentListVM componentListVM,
            UsersManager usersManager, IServicesProvider serviceProvider) : base(componentListVM, serviceProvider)
        {
            this.Slot = slot;
            this.parentComponent = parentComponent;
        }

        #endregion

        #region BaseComponentListVM

        /// <inheritdoc/>
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            // An empty slot takes no drops of its own; they go to the component that owns it
            return parentComponent.AcceptsDrop(data);
        }

        /// <inheritdoc/>
        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            parentComponent.Drop(data, effect);
        }

        /// <inheritdoc/>
        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            if (IsSelected)
                resultList.Add(this);
        }

        /// <inheritdoc/>
        public override bool CanDelete(User user) => ParentComponent.HasAccess(user, ComponentAccessType.Write);

        /// <summary>
        /// Removes the empty slot from the parent component
        /// </summary>
        /// <param name="user">The user who deletes</param>
        public override void Delete(User user)
        {
            if (CanDelete(user) && ParentComponent.ContainedComponents.TryGetValue(Slot, out var occupant) && occupant == null)
            {
                ParentComponent.ContainedComponents.Remove(Slot);
                ParentComponent.AccessLocal.RecordWriteAccess(user.Role);
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            return Enumerable.Empty<BaseProblemVM>();
        }

        #endregion

        #region Overrides

        /// <inheritdoc/>
        protected override void OnErrorsChanged(bool notifyParent)
        {
        }

        #endregion
    }
}
