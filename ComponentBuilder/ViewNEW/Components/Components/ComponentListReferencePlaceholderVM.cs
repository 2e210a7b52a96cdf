/*
 * A list row for a component reference slot that points to no component, so it shows only the
 * slot. It listens to the reference and, once the reference gets a target, asks the parent row to
 * replace it via ChangeReference. It also re-raises ReferenceFunction changes as Slot. Drag and
 * drop accepts a single component that fits the slot's base, and Drop adds it as the reference
 * through ComponentManagement. Dispose detaches both the reference handler and the parent
 * component's AccessChanged handler.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Referencing;
using ParameterStructure.Users;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    /// <summary>
    /// ViewModel for a null <see cref="ComponentReference"/>
    /// </summary>
    public class ComponentListReferencePlaceholderVM : BaseComponentListVM
    {
        #region References

        /// <summary>
        /// Maps a ComponentReference property name to the properties of this row that depend on it.
        /// For example, a ReferenceFunction change raises Slot.
        /// </summary>
        private static readonly Dictionary<string, List<string>> referencePropertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Referencing.ComponentReference.ReferenceFunction), new List<string>() { nameof(Slot) } },
        };

        #endregion

        #region Properties

        private ComponentReference reference;
        /// <summary>
        /// The <see cref="ParameterStructure.Referencing.ComponentReference"/> represented by this ViewModel
        /// </summary>
        public ComponentReference Reference
        {
            get { return reference; }
            // Moves the PropertyChanged handler from the old reference to the new one, so only the
            // current reference notifies this row. Setting null, as Dispose does, just detaches.
            set
            {
                if (reference != null)
                    reference.PropertyChanged -= Reference_PropertyChanged;

                reference = value;

                if (reference != null)
                    reference.PropertyChanged += Reference_PropertyChanged;
            }
        }

        /// <summary>
        /// Uses parentComponent, so a target that appears turns this row into a regular reference
        /// row owned by the parent row.
        /// </summary>
        private void Reference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ParameterStructure.Referencing.ComponentReference.Reference))
            {
                //The reference is no longer invalid => convert it to a valid reference VM
                if (Reference.Reference != null)
                    parentComponent.ChangeReference(this, Reference);
            }

            //Forward the event
            if (referencePropertyTranslation.TryGetValue(e.PropertyName, out List<string> additional))
                additional.ForEach(x => NotifyPropertyChanged(x));
        }

        /// <summary>
        /// Gets the reference's slot
        /// </summary>
        public Slot Slot => Reference.ReferenceFunction;

        /// <summary>
        /// Gets the Parent Component of the reference
        /// </summary>
        public Component ParentComponent { get => parentComponent.Component; } //Same reference as the BaseReference    

        /// <summary>
        /// There is no component name to sort by, so the full slot text including its extension is
        /// used.
        /// </summary>
        public override string SortKey
        {
            get => Slot.SlotFull;
        }

        public bool IsReadOnly
        {
            // Computed on every read from the current user's write access. The AccessChanged
            // subscription in the constructor raises the notification that refreshes it.
            get => !ParentComponent.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write);
        }

        #endregion

        #region Commands

        public ICommand DeleteCommand => ComponentListVM.DeleteCommand;

        #endregion

        #region Constructor

        public override BaseComponentListVM Parent => parentComponent;

        private ComponentListComponentVM parentComponent;
        private ParameterStructure.Users.UsersManager usersManager;

        /// <summary>
        /// Creates a new ViewModel
        /// </summary>
        /// <param name="reference">The placeholder reference</param>
        /// <param name="usersManager">The users manager instance</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="reference"/> is null</exception>        
        /// <exception cref="ArgumentException">Thrown if the Reference of <paramref name="reference"/> is not null</exception>
        public ComponentListReferencePlaceholderVM(ComponentReference reference, ComponentListComponentVM parentComponent, ComponentListVM componentListVM, UsersManager usersManager, IServicesProvider serviceProvider) : base(componentListVM, serviceProvider)
        {
            // Preconditions: the reference must exist and must not yet point to a component,
            // because that case belongs to ComponentListReferenceVM.
            if (reference == null)
                throw new ArgumentNullException($"{nameof(reference)} may not be null");
            if (reference.Reference != null)
                throw new ArgumentException($"{nameof(reference)} has to point to null");

            this.Reference = reference;
            // parentComponent must be assigned before the subscription below, because
            // ParentComponent reads parentComponent.Component.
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

        /// <summary>
        /// Returns the drop target, the effect and a reason. The static check runs only when the
        /// list is editable. If that check claims the drop, this row is the target, even when the
        /// effect is None. Otherwise the decision goes to the parent row.
        /// </summary>
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            if (!this.ComponentListVM.IsReadOnlyList)
            {
                (DragDropEffects effect, string reason, bool preventOtherDrop) = AcceptsDrop(data, ParentComponent, Slot.SlotBase, usersManager.CurrentUser);
                if (preventOtherDrop)
                    return (this, effect, reason);
            }

            return parentComponent.AcceptsDrop(data);
        }

        /// <summary>
        ///  Checks if a component list can accept a drag n drop of the specified type
        /// </summary>
        /// <param name="data">The data that is dragged</param>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="slotWithoutExtension">The slot where the components is dropped (without extension)</param>
        /// <param name="user">The current user</param>
        /// <returns></returns>
        public static (DragDropEffects effect, string reason, bool preventOtherDrop) AcceptsDrop(IDataObject data, Component parentComponent, string slotWithoutExtension, User user)
        {
            // Claims the drop only when the user can write to the parent and exactly one component
            // is dragged. If that component's FitsInSlots contains the base slot, the result is
            // Link. If not, the result is None with a wrong-slot message, and the drop is still
            // claimed so no other row handles it. Every other case returns (None, null, false),
            // letting the caller fall back.
            if (parentComponent.HasAccess(user, ComponentAccessType.Write))
            {
                if (data.GetDataPresent(typeof(List<Component>)))
                {
                    List<Component> components = (List<Component>)data.GetData(typeof(List<Component>));

                    if (components.Count == 1)
                    {
                        if (components[0].FitsInSlots.Contains(slotWithoutExtension))
                            return (DragDropEffects.Link, null, true);
                        else
                            return (DragDropEffects.None, SIMULTAN.Lang.CM_DROP_WRONG_SLOT, true);
                    }
                }
            }
            return (DragDropEffects.None, null, false);
        }

        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Item2 is the effect from AcceptsDrop. The drop is carried out only when that effect
            // is not None and the drag ended as a Link.
            if (AcceptsDrop(data).Item2 != DragDropEffects.None && effect == DragDropEffects.Link)
            {
                List<Component> components = (List<Component>)data.GetData(typeof(List<Component>));
                Component component = components[0];

                // Passes the full Slot, extension included, so the reference fills exactly this
                // placeholder's slot.
                ComponentManagement.AddReferencedComponent(ParentComponent, Slot, component, usersManager.CurrentUser.Role);
            }
        }

        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            if (IsSelected)
                resultList.Add(this);
        }

        /// <summary>
        /// Deleting needs write access to the parent component, the same rule as IsReadOnly.
        /// </summary>
        public override bool CanDelete(User user) => ParentComponent.HasAccess(user, ComponentAccessType.Write);
        public override void Delete(User user)
        {
            if (CanDelete(user))
                ComponentManagement.RemoveReferencedComponent_Level0(ParentComponent, Slot, true, user.Role);
        }

        /// <summary>
        /// An empty placeholder has nothing that could block its deletion, so it reports no
        /// problems.
        /// </summary>
        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            return Enumerable.Empty<BaseProblemVM>();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Left empty, so this row never raises or forwards error changes.
        /// </summary>
        protected override void OnErrorsChanged(bool notifyParent)
        {            
        }

        /// <summary>
        /// Both detaches run only on the first Dispose; later calls go straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.Reference = null;
                this.ParentComponent.AccessChanged -= ParentComponent_AccessChanged;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
