/*
 * Presents one component reference as property-editor entries: its slot base and extension are
 * editable, while the target's name and id are read-only. Attributes on each property set the
 * editor's category, sort order and permission rules. Both setters build a new Slot and check it
 * against the other references of the parent component, so that no two of them share a slot.
 * Access checks go through the IComponentAccessProvider members, which report no tracker of their
 * own and hand over the parent component's tracker for the user's role.
 */
using ParameterStructure.Component;
using ParameterStructure.Referencing;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using System;
using System.Linq;
using System.ComponentModel;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    public class ComponentReferencePropertyVM : ViewModelBase, IComponentAccessProvider
    {
        /// <summary>
        /// Stored for callers. No member shown here reads it.
        /// </summary>
        private UsersManager usersManager;
        private ComponentReference reference;
        private Component parentComponent;

        /// <summary>
        /// Creates a new <see cref="ComponentReferencePropertyVM"/>
        /// </summary>
        /// <param name="reference">The reference that manages the value that will be modified with this property</param>
        /// <param name="parentComponent">The owning component. This will be used to determine if the value can be changed</param>
        /// <param name="isReadOnly">True, if the value may not be modified</param>
        public ComponentReferencePropertyVM(ComponentReference reference, Component parentComponent, bool isReadOnly, UsersManager usersManager)
        {
            // TargetName and Id dereference reference.Reference without further checks, so a
            // reference without a target is rejected here rather than failing later in the editor.
            if (reference == null) { throw new ArgumentNullException(string.Format("{0} may not be null", nameof(reference))); }
            if (reference.Reference == null) { throw new ArgumentException(string.Format("{0} has to point to a valid target", nameof(reference))); }

            this.reference = reference;
            this.usersManager = usersManager;
            this.parentComponent = parentComponent;
            this.IsReadOnly = isReadOnly;
        }

        [EditorTemplate("EditorTemplate_Slots", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_SLOT")]
        [LogicalSortKey("B", "A")]
        [IgnorePermission(ComponentAccessType.Read | ComponentAccessType.Write)]
        [RequiresParentPermission(ComponentAccessType.Read, ComponentAccessType.NoAccess)]
        [RequiresParentPermission(ComponentAccessType.Write, ComponentAccessType.Write)]
        public string Slot
        {
            get { return reference.ReferenceFunction.SlotBase; }
            set
            {
                if (reference.ReferenceFunction.SlotBase != value)
                {
                    // A clashing slot base is resolved by appending a counter to the current
                    // extension. For extension "x", it tries "x", then "x1", "x2" and so on, and
                    // stops at the first free one.
                    Slot slot = new Slot(value, reference.ReferenceFunction.SlotExtension);
                    int c = 1;
                    while (!IsSlotValid(slot))
                    {
                        slot = new Slot(value, reference.ReferenceFunction.SlotExtension + c.ToString());
                        ++c;
                    }
                    this.reference.ReferenceFunction = slot;
                    NotifyPropertyChanged(nameof(Slot));
                    // Extension is raised too, because the loop may have appended a counter to it.
                    NotifyPropertyChanged(nameof(Extension));
                }
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_EXTENSION")]
        [LogicalSortKey("C", "A")]
        [IgnorePermission(ComponentAccessType.Read | ComponentAccessType.Write)]
        [RequiresParentPermission(ComponentAccessType.Read, ComponentAccessType.NoAccess)]
        [RequiresParentPermission(ComponentAccessType.Write, ComponentAccessType.Write)]
        public string Extension
        {
            get { return reference.ReferenceFunction.SlotExtension; }
            set
            {
                if (reference.ReferenceFunction.SlotExtension != value)
                {
                    Slot slot = new Slot(reference.ReferenceFunction.SlotBase, value);
                    // Unlike the Slot setter, a clashing extension is not adjusted. The old slot
                    // stays in place.
                    if (IsSlotValid(slot))
                    {
                        this.reference.ReferenceFunction = slot;
                    }
                    // Notifications fire even when the value was rejected, so a bound editor
                    // re-reads the unchanged slot and drops the entered text.
                    NotifyPropertyChanged(nameof(Slot));
                    NotifyPropertyChanged(nameof(Extension));
                }
            }
        }


        [Category("CM_PROP_COMPONENT_CATEGORY_REFERENCE")]
        [DisplayName("CM_PROP_REFERENCE_TARGETNAME")]
        [LogicalSortKey("A", "B")]
        [IgnorePermission(ComponentAccessType.Read | ComponentAccessType.Write)]
        [ReadOnly(true)]
        public string TargetName
        {
            get { return reference.Reference.Name; }
        }

        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_ID")]
        [LogicalSortKey("A", "Z")]
        [IsExpanded(false, true)]
        [DebugInfo]
        public int Id
        {
            // The value is cast to int before it is shown in the debug category.
            get { return (int)reference.Reference.ID.LocalId; }
        }

        private bool IsSlotValid(Slot slot)
        {
            // A slot is valid when no other entry in the parent's ReferencedComponents uses it.
            // The reference itself is excluded so that it doesn't clash with its own current slot.
            // An empty collection yields true.
            return parentComponent.ReferencedComponents.All(x => (x.ReferenceFunction != slot) || (x == reference));
        }




        #region IComponentAccessProvider Implementation
        [Browsable(false)]
        public bool IsAutoGenerated { get { return false; } }
        [Browsable(false)]
        public bool IsReadOnly { get; }

        /// <summary>
        /// Returns null because these properties belong to a reference, not a component. Permission
        /// checks therefore rely on the parent tracker below.
        /// </summary>
        public ComponentAccessTracker GetComponentTracker(User user) { return null; }
        /// <summary>
        /// Indexes the parent's local access by the user's role, not by the user.
        /// </summary>
        public ComponentAccessTracker GetParentComponentTracker(User user) { return parentComponent.AccessLocal[user.Role]; }

        [Browsable(false)]
        public Component Component => null;
        [Browsable(false)]
        public Component ParentComponent => parentComponent; 
        #endregion
    }
}
