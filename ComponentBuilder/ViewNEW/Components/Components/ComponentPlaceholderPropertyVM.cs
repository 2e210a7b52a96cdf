/*
 * A property-editor entry for one subcomponent slot of a parent component, shown as two editable
 * parts: the base slot and its extension. Both values are derived on each read by splitting the
 * stored slot string. Editing either part renames the subcomponent's slot through
 * RenameSubComponentSlot_Level0, keeping the new key distinct from the keys in the parent's
 * ContainedComponents. Any change to that collection refreshes both properties. Permissions come
 * from the parent's access tracker for the user's role, since this entry has no component of its
 * own.
 */
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using System.ComponentModel;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    /// <summary>
    /// Placeholder property for the slot of sub components. Changing these properties renames the slot of the subcomponent.
    /// </summary>
    public class ComponentPlaceholderPropertyVM : ViewModelBase, IComponentAccessProvider
    {
        /// <summary>
        /// Creates a new placeholder property VM
        /// </summary>
        /// <param name="parent">The parent component</param>
        /// <param name="isReadOnly">True, if the placeholder should be read-only, False otherwise</param>
        /// <param name="usersManager">The user instance</param>
        public ComponentPlaceholderPropertyVM(string slot, ParameterStructure.Component.Component parent, bool isReadOnly, ParameterStructure.Users.UsersManager usersManager)
        {
            this.slot = slot;

            this.parent = parent;
            this.usersManager = usersManager;

            this.IsReadOnly = isReadOnly;

            // Keeps Slot and Extension current when subcomponents are added, removed or renamed
            // elsewhere. Dispose removes this handler.
            this.parent.ContainedComponents.CollectionChanged += ContainedComponents_CollectionChanged;
        }

        private void ContainedComponents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(Slot));
            NotifyPropertyChanged(nameof(Extension));
        }

        #region Properties

        /// <summary>
        /// The base slot
        /// </summary>
        [EditorTemplate("EditorTemplate_Slots", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_SLOT")]
        [LogicalSortKey("B", "A")]
        [IgnorePermission(ComponentAccessType.Read)]
        [RequiresParentPermission(ComponentAccessType.Write, ComponentAccessType.Write)]
        [RequiresParentPermission(ComponentAccessType.Share, ComponentAccessType.None)]
        public string Slot
        {
            // Item1 of the split is the base slot. Item2 is the extension. Item3 decides whether
            // the extension is re-appended when the base changes.
            get => ComponentUtils.SplitExtensionSlot(slot).Item1;
            set
            {
                var splitted = ComponentUtils.SplitExtensionSlot(slot);

                // With base "Wall", extension "A" and Item3 true, entering "Floor" targets
                // "Floor_0A". If that key is taken, the loop below tries "Floor_0A1", "Floor_0A2"
                // and so on, with the counter after the extension.
                string target_slot = value;
                if (splitted.Item3) target_slot = target_slot + "_0" + splitted.Item2;

                //Find an alternative
                if (IsSlotValid(target_slot))
                {
                    ParameterStructure.Algorithms.Component.ComponentManagement.RenameSubComponentSlot_Level0(parent, slot, target_slot, usersManager.CurrentUser.Role);
                    // The stored slot is updated only after the rename, so later splits and
                    // validity checks use the new key.
                    slot = target_slot;
                }
                else
                {
                    int count = 1;
                    string target = target_slot + count.ToString();
                    // Ends at the first free key. The parent holds finitely many keys, so some
                    // counter is always free.
                    while (!IsSlotValid(target))
                    {
                        count++;
                        target = target_slot + count.ToString();
                    }

                    ParameterStructure.Algorithms.Component.ComponentManagement.RenameSubComponentSlot_Level0(parent, slot, target, usersManager.CurrentUser.Role);
                    slot = target;
                }

                NotifyPropertyChanged(nameof(Slot));
                NotifyPropertyChanged(nameof(Extension));
            }
        }

        /// <summary>
        /// The extension
        /// </summary>
        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_EXTENSION")]
        [LogicalSortKey("C", "A")]
        [IgnorePermission(ComponentAccessType.Read)]
        [RequiresParentPermission(ComponentAccessType.Write, ComponentAccessType.Write)]
        [RequiresParentPermission(ComponentAccessType.Share, ComponentAccessType.None)]
        public string Extension
        {
            get => ComponentUtils.SplitExtensionSlot(slot).Item2;
            set
            {
                string target = ComponentUtils.SplitExtensionSlot(slot).Item1;
                // An empty extension leaves only the base. Otherwise the target is base + "_0" +
                // value. Unlike Slot, a taken key is not altered with a counter.
                if (value != "") target = target + "_0" + value;
                    
                if (IsSlotValid(target))
                {
                    ParameterStructure.Algorithms.Component.ComponentManagement.RenameSubComponentSlot_Level0(parent, slot, target, usersManager.CurrentUser.Role);
                    slot = target;
                }

                //Otherwise do nothing

                NotifyPropertyChanged(nameof(Slot));
                // Raised even when nothing was renamed, so the editor shows the stored values
                // again.
                NotifyPropertyChanged(nameof(Extension));
            }
        }

        #endregion
        private ParameterStructure.Component.Component parent;
        private string slot;
        private ParameterStructure.Users.UsersManager usersManager;

        [Browsable(false)]
        public bool IsAutoGenerated => false;

        [Browsable(false)]
        public bool IsReadOnly { get; }

        /// <summary>
        /// This entry has no component of its own, so only the parent's tracker, indexed by the
        /// user's role, supplies permissions.
        /// </summary>
        public ComponentAccessTracker GetComponentTracker(User user)
        {
            return null;
        }

        public ComponentAccessTracker GetParentComponentTracker(User user)
        {
            return parent.AccessLocal[user.Role];
        }

        [Browsable(false)]
        public ParameterStructure.Component.Component Component => null;

        [Browsable(false)]
        public ParameterStructure.Component.Component ParentComponent => parent;

        /// <summary>
        /// A slot counts as free when no key in the parent's ContainedComponents equals it.
        /// </summary>
        private bool IsSlotValid(string slot)
        {
            return parent.ContainedComponents.All(x => x.Key != slot);
        }

        #region ViewModelBase

        /// <summary>
        /// The collection handler is detached only on the first Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
                this.parent.ContainedComponents.CollectionChanged -= ContainedComponents_CollectionChanged;

            base.Dispose(disposing);
        }
        #endregion
    }
}
