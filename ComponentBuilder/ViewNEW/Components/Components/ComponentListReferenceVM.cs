/*
 * A list row for a component reference that points to an existing component, showing that
 * component's name, description and slot. It follows two objects at once: the ComponentReference
 * and the component it targets. Property changes from each are translated into this row's
 * properties through static tables. When the reference loses its target, the row asks the parent
 * row to swap it for a placeholder via ChangeReference. Commands jump to the target, remove the
 * reference and then select the row that now holds the slot. A drop replaces the target by
 * removing the old reference and adding the new one.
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
    public class ComponentListReferenceVM : BaseComponentListVM
    {
        #region References

        /// <summary>
        /// Maps a component property name to the row properties that depend on it. Name also raises
        /// SortKey because SortKey returns Name. Description also raises DescriptionFirstLine.
        /// </summary>
        private static readonly Dictionary<string, List<string>> componentPropertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(Component.Name), new List<string>() { nameof(Name), nameof(SortKey)  } },
            { nameof(Component.CurrentSlot), new List<string>() { nameof(Slot) } },
            { nameof(Component.Description), new List<string>() {
                nameof(Description), nameof(DescriptionFirstLine) } },
        };
        private static readonly Dictionary<string, List<string>> referencePropertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Referencing.ComponentReference.ReferenceFunction), new List<string>() { nameof(Slot) } },
        };

        #endregion

        #region Fields

        private UsersManager usersManager;
        private ComponentListComponentVM parentComponentVM;

        #endregion

        #region Properties

        private ComponentReference reference;
        /// <summary>
        /// The <see cref="ParameterStructure.Referencing.ComponentReference"/> represented by this ViewModel
        /// </summary>
        public ComponentReference Reference
        {
            get { return reference; }
            // Order matters: detach from the old reference, store the new one, attach, then sync
            // ReferencedComponent. A null value clears ReferencedComponent, which also drops the
            // component handler.
            set
            {
                if (reference != null)
                    reference.PropertyChanged -= Reference_PropertyChanged;

                reference = value;

                if (reference != null)
                {
                    reference.PropertyChanged += Reference_PropertyChanged;
                    ReferencedComponent = reference.Reference;
                }
                else
                {
                    ReferencedComponent = null;
                }
            }
        }

        private Component referencedComponent;
        private Component ReferencedComponent
        {
            get => referencedComponent;
            set
            {
                // Skips work when the target is unchanged, so the same handler is never attached
                // twice.
                if (referencedComponent != value)
                {
                    if (referencedComponent != null)
                        referencedComponent.PropertyChanged -= Component_PropertyChanged;

                    referencedComponent = value;

                    if (referencedComponent != null)
                    {
                        referencedComponent.PropertyChanged += Component_PropertyChanged;

                        // Notifications are raised only for a non-null target, because the getters
                        // read Reference.Reference directly.
                        NotifyPropertyChanged(nameof(Name));
                        NotifyPropertyChanged(nameof(Description));
                        NotifyPropertyChanged(nameof(DescriptionFirstLine));
                        NotifyPropertyChanged(nameof(Slot));
                    }
                }
            }
        }

        /// <summary>
        /// Events for listening to changes in the referenced components
        /// </summary>
        private void Component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Component properties missing from the table are ignored.
            if (componentPropertyTranslation.ContainsKey(e.PropertyName))
                componentPropertyTranslation[e.PropertyName].ForEach(x => NotifyPropertyChanged(x));
        }

        private void Reference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ParameterStructure.Referencing.ComponentReference.Reference))
            {
                // A reference that now points to null can no longer be shown by this row, so the
                // parent row replaces it.
                if (Reference.Reference == null)
                {
                    //The reference is no longer valid => convert it to a placeholder VM
                    parentComponentVM.ChangeReference(this, Reference);
                }
                else
                {
                    // The reference was retargeted: this moves the component subscription and
                    // refreshes the displayed values.
                    ReferencedComponent = Reference.Reference;
                }
            }

            //Forward the event
            if (referencePropertyTranslation.TryGetValue(e.PropertyName, out List<string> additional))
                additional.ForEach(x => NotifyPropertyChanged(x));
        }

        /// <summary>
        /// Gets the Parent Component of the reference
        /// </summary>
        public Component ParentComponent { get => parentComponentVM.Component; } //Same reference as the BaseReference     

        /// <summary>
        /// Gets the referenced component's name
        /// </summary>
        public string Name
        {
            // Relies on Reference.Reference being non-null. The constructor checks this, and a
            // null target leads to the swap to a placeholder.
            get => Reference.Reference.Name;
        }

        /// <summary>
        /// Gets the referenced component's description
        /// </summary>
        public string Description
        {
            get => Reference.Reference.Description;
        }

        /// <summary>
        /// Gets the first line of the referenced component's description
        /// </summary>
        public string DescriptionFirstLine
        {
            // Null or empty gives an empty string. Otherwise the text is split at most once on
            // Environment.NewLine, dropping empty entries. On Windows, "Wall\r\nLayer A" gives
            // "Wall".
            get => string.IsNullOrEmpty(Reference.Reference.Description) ?
                      string.Empty : Reference.Reference.Description.Split(new string[] { System.Environment.NewLine }, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Gets the reference's slot
        /// </summary>
        public Slot Slot => Reference.ReferenceFunction;

        #endregion   

        #region Commands

        public ICommand GoToCommand { get; private set; }
        public ICommand DeleteCommand => ComponentListVM.DeleteCommand;
        public ICommand RemoveReferenceCommand { get; private set; }

        #endregion

        #region Constructor

        public override BaseComponentListVM Parent => parentComponentVM;

        /// <summary>
        /// Creates a new ViewModel
        /// </summary>
        /// <param name="reference">The reference represented by this VM</param>
        /// <param name="componentListVM">The top level ComponentListVM</param>
        /// <param name="serviceProvider">The services provider instance</param>
        public ComponentListReferenceVM(ComponentReference reference, ComponentListComponentVM parentComponent, ComponentListVM componentListVM, UsersManager usersManager, IServicesProvider serviceProvider)
            : base(componentListVM, serviceProvider)
        {
            if (reference == null)
                throw new ArgumentNullException($"{nameof(reference)} may not be null");
            // A reference without a target belongs to ComponentListReferencePlaceholderVM instead.
            if (reference.Reference == null)
                throw new ArgumentException($"{nameof(reference)} must point to an existing reference");

            this.usersManager = usersManager;
            this.Reference = reference;
            // Must be set before the next line, which reads parentComponentVM.Component.
            this.parentComponentVM = parentComponent;

            this.parentComponentVM.Component.AccessChanged += ParentComponent_AccessChanged;

            this.GoToCommand = new LCommand((x) => OnGoToCommand());
            // The remove command is enabled only when the list is editable and the user can write
            // to the parent component.
            this.RemoveReferenceCommand = new LCommand((x) => OnRemoveReferenceCommand(), (x) => OnRemoveReferenceCommand_CanExecute());
        }

        private void ParentComponent_AccessChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(IsReadOnly));
        }

        #endregion

        #region BaseComponentListVM

        /// <summary>
        /// Rows are sorted by the referenced component's name. Name changes re-raise SortKey
        /// through the translation table.
        /// </summary>
        public override string SortKey
        {
            get => Name;
        }

        public bool IsReadOnly
        {
            get => !ParentComponent.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write);
        }
        #endregion


        #region BaseComponentListVM

        /// <summary>
        /// Uses the same rule as the placeholder row, checked against the slot's base. If the
        /// helper does not claim the drop, the parent row decides.
        /// </summary>
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            if (!this.ComponentListVM.IsReadOnlyList)
            {
                (DragDropEffects effect, string reason, bool preventOtherDrop) = ComponentListReferencePlaceholderVM.AcceptsDrop(data, ParentComponent, Slot.SlotBase, usersManager.CurrentUser);
                if (preventOtherDrop)
                    return (this, effect, reason);
            }

            return parentComponentVM.AcceptsDrop(data);
        }

        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Replaces the current target: the old reference on this Slot is removed, then the
            // dragged component is added on the same Slot.
            if (AcceptsDrop(data).Item2 != DragDropEffects.None && effect == DragDropEffects.Link)
            {
                List<Component> components = (List<Component>)data.GetData(typeof(List<Component>));
                Component component = components[0];

                ComponentManagement.RemoveReferencedComponent_Level0(ParentComponent, Slot, false, usersManager.CurrentUser.Role);
                ComponentManagement.AddReferencedComponent(ParentComponent, Slot, component, usersManager.CurrentUser.Role);
            }
        }

        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            if (IsSelected)
                resultList.Add(this);
        }

        public override bool CanDelete(User user) => ParentComponent.HasAccess(user, ComponentAccessType.Write);
        public override void Delete(User user)
        {
            // A row replaced while the same selection deleted its target has no reference left
            if (CanDelete(user) && Reference != null)
                ComponentManagement.RemoveReferencedComponent_Level0(ParentComponent, Slot, true, user.Role);
        }

        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            return Enumerable.Empty<BaseProblemVM>();
        }

        #endregion

        /// <summary>
        /// Jumps to the component this row currently references, not to the parent.
        /// </summary>
        private void OnGoToCommand()
        {
            this.ServiceProvider.GetService<IJumpToService>().JumpTo(ReferencedComponent);
        }

        /// <summary>
        /// Slot is read once before the removal. The removal can make the reference point to null,
        /// which triggers the swap to a placeholder row. The saved slot is then used to find the
        /// row that now represents it.
        /// </summary>
        private void OnRemoveReferenceCommand()
        {
            if (OnRemoveReferenceCommand_CanExecute())
            {
                Slot slot = this.Slot;
                ComponentManagement.RemoveReferencedComponent_Level0(this.ParentComponent, slot, false, usersManager.CurrentUser.Role);

                // Looks up the row for this parent and slot among both reference row types, then
                // selects it and scrolls to it if one is found.
                var newVM = ComponentListVM.GetVM(ParentComponent, slot, new List<Type>() { typeof(ComponentListReferenceVM), typeof(ComponentListReferencePlaceholderVM) });
                if (newVM != null)
                {
                    newVM.IsSelected = true;
                    newVM.BringIntoView();
                }
            }
        }

        private bool OnRemoveReferenceCommand_CanExecute()
        {
            return !ComponentListVM.IsReadOnlyList && ParentComponent.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write);
        }

        #region Overrides

        protected override void OnErrorsChanged(bool notifyParent)
        {            
        }

        /// <summary>
        /// Setting Reference to null also clears ReferencedComponent, so both PropertyChanged
        /// handlers are removed before the AccessChanged handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.Reference = null;
                this.parentComponentVM.Component.AccessChanged -= ParentComponent_AccessChanged;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
