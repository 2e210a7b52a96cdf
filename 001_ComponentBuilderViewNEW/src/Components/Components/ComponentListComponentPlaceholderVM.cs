using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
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

        /// <summary>
        /// True when the current user may not change the parent component
        /// </summary>
        public bool IsReadOnly => !ParentComponent.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write);

        #endregion

        #region Commands

        /// <summary>
        /// Deletes the selected items of the list
        /// </summary>
        public ICommand DeleteCommand => ComponentListVM.DeleteCommand;

        #endregion

        #region Constructor

        /// <inheritdoc/>
        public override BaseComponentListVM Parent => parentComponent;

        private ComponentListComponentVM parentComponent;
        private UsersManager usersManager;

        /// <summary>
        /// Creates a new ViewModel
        /// </summary>
        /// <param name="slot">The full slot of the empty entry</param>
        /// <param name="parentComponent">The ViewModel of the component containing the slot</param>
        /// <param name="componentListVM">The component list</param>
        /// <param name="usersManager">The users manager</param>
        /// <param name="serviceProvider">The service provider</param>
        public ComponentListComponentPlaceholderVM(string slot, ComponentListComponentVM parentComponent, ComponentListVM componentListVM,
            UsersManager usersManager, IServicesProvider serviceProvider) : base(componentListVM, serviceProvider)
        {
            if (slot == null)
                throw new ArgumentNullException(nameof(slot));
            if (parentComponent == null)
                throw new ArgumentNullException(nameof(parentComponent));

            this.Slot = slot;
            this.parentComponent = parentComponent;
            this.usersManager = usersManager;

            this.ParentComponent.AccessChanged += ParentComponent_AccessChanged;
        }

        private void ParentComponent_AccessChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(IsReadOnly));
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

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.ParentComponent.AccessChanged -= ParentComponent_AccessChanged;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
