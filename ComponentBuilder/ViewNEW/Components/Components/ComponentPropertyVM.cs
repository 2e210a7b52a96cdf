/*
 * Exposes one Component to a property-grid editor: each public property reads or writes the
 * component, and its attributes give the category, label key, sort key, editor template and
 * permission handling, while Browsable(false) hides helper members. The constructor subscribes to
 * the component's PropertyChanged and AccessChanged events. A static table maps component property
 * names to the view-model properties that must be re-raised, and access changes re-query the three
 * access commands. Slot and Extension edits are checked with IsSlotValid and, when there is a
 * parent, rename the entry in the parent before CurrentSlot is set. Dispose removes both handlers
 * and disposes the mappings list.
 */
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Controls.TypeEditors;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    public class ComponentPropertyVM : ViewModelBase, IComponentAccessProvider
    {
        #region Attributes

        private Component component;
        private UsersManager usersManager;
        private IServicesProvider serviceProvider;

        #endregion

        #region ctor

        /// <summary>
        /// componentListVM must not be null, because ServiceProvider, SelectedComponents and
        /// Project are read from it. The mappings list gets two flags: whether exactly one
        /// component is selected, and whether no selected component has calculator mappings (All
        /// returns true on an empty selection).
        /// </summary>
        public ComponentPropertyVM(Component component, bool isReadOnly, ComponentListVM componentListVM, UsersManager usersManager)
        {
            this.component = component;
            this.serviceProvider = componentListVM.ServiceProvider;

            this.component.PropertyChanged += Component_PropertyChanged;
            this.component.AccessChanged += Component_AccessChanged;
            this.usersManager = usersManager;

            this.IsReadOnly = isReadOnly;

            // ReferencedBy is built once from the component's current references, and nothing in
            // this class rebuilds it later.
            this.ReferencedBy = new System.Collections.ObjectModel.ObservableCollection<ReferencedByComponentVM>(component.ReferencedBy.Select(x => new ReferencedByComponentVM(x, componentListVM)));
            this.Mappings = new Mappings.CalculatorMappingListVM(this.component, componentListVM.SelectedComponents.Count == 1, componentListVM.SelectedComponents.All(x => x.Component.CalculatorMappings.Count == 0), componentListVM, componentListVM.Project, this.serviceProvider);

            // Each CanExecute depends on write access or structure, so Component_AccessChanged
            // calls RaiseExecuteChanged on all three commands.
            this.AccessFromSlotCommand = new LCommand((x) => OnAccessFromSlotCommand(), (x) => OnAccessFromSlotCommand_CanExecute());
			this.AccessFromParent = new LCommand((x) => OnAccessFromParent(), (x) => OnAccessFromParent_CanExecute());
            this.CopyToChildren = new LCommand((x) => OnCopyToChildren(), (x) => OnCopyToChildren_CanExecute());
        }

        #endregion

        #region Properties

        [DisplayName("CM_PROP_COMPONENT_NAME")]
        [LogicalSortKey("A", "A")]
        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [IgnorePermission(ComponentAccessType.Read)]
        public string Name
        {
            get { return component.Name; }
            set { component.Name = value; }
        }

        [EditorTemplate("EditorTemplate_Slots", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_SLOT")]
        [LogicalSortKey("B", "A")]
        [IgnorePermission(ComponentAccessType.Read)]
        public string Slot
        {
            // A component that fits into no slot shows placeholder text instead of a split
            // CurrentSlot.
            get
            {
                if (this.component.FitsInSlots.Count > 0)
                {
                    return ComponentUtils.SplitExtensionSlot(this.component.CurrentSlot).Item1;
                }
                else
                {
                    return "Undefined Slot";
                }
            }
            set
            {
                // When Item3 of the split is true, the old extension (Item2) is re-appended with
                // the "_0" separator, so editing the slot keeps it. For example, value "Heating"
                // with old extension "2" becomes "Heating_02".
                var oldSlot = ComponentUtils.SplitExtensionSlot(this.component.CurrentSlot);
                string slot = value;
                if (oldSlot.Item3) slot = slot + "_0" + oldSlot.Item2;

                // The parent is renamed first, while CurrentSlot still holds the old key that
                // RenameSubComponentSlot_Level0 is given. Setting CurrentSlot first would pass the
                // new name as the old one.
                if (this.IsSlotValid(slot))
                {
                    if (this.component.Parent != null)
                        ParameterStructure.Algorithms.Component.ComponentManagement.RenameSubComponentSlot_Level0(
                            this.component.Parent, this.component.CurrentSlot, 
                            slot, this.usersManager.CurrentUser.Role);
                    this.component.CurrentSlot = slot;
                }
                else
                {
                    // If the name is taken, a counter starting at 1 is appended until a free name
                    // is found. For example, "Heating_02" becomes "Heating_021", then
                    // "Heating_022". The counter goes after the extension.
                    int i = 1;
                    var newSlotName = slot + $"{i}";

                    while (!IsSlotValid(newSlotName))
                    {
                        i++;
                        newSlotName = slot + $"{i}";
                    }

                    if (this.component.Parent != null) ParameterStructure.Algorithms.Component.ComponentManagement.RenameSubComponentSlot_Level0(this.component.Parent, this.component.CurrentSlot, newSlotName, this.usersManager.CurrentUser.Role);

                    this.component.CurrentSlot = newSlotName;
                }
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_EXTENSION")]
        [LogicalSortKey("C", "A")]
        [IgnorePermission(ComponentAccessType.Read | ComponentAccessType.Write)]
        [RequiresParentPermission(ComponentAccessType.Write, ComponentAccessType.Write)]
        [RequiresParentPermission(ComponentAccessType.Read, default(ComponentAccessType))]
        public string Extension
        {
            get 
            {
                // The extension is empty when the component fits into no slot, matching the Slot
                // getter's placeholder case.
                if (this.component.FitsInSlots.Count > 0)
                {
                    return ComponentUtils.SplitExtensionSlot(this.component.CurrentSlot).Item2;
                }
                else
                {
                    return "";
                }
            }
            set 
            {
                // Without a parent, the new value is dropped and no notification is raised.
                if (this.component.Parent != null)
                {
                    if (this.component.FitsInSlots.Count > 0)
                    {
                        string newSlot = ComponentUtils.SplitExtensionSlot(this.component.CurrentSlot).Item1;
                        // An empty value drops the extension together with its "_0" separator,
                        // leaving only the base slot.
                        if(value != "")
                        {
                            newSlot += "_0" + value;
                        }
                        // Unlike Slot, a colliding name is not numbered: the edit is dropped and
                        // CurrentSlot stays unchanged.
                        if (this.IsSlotValid(newSlot))
                        {
                            ParameterStructure.Algorithms.Component.ComponentManagement.RenameSubComponentSlot_Level0(this.component.Parent, this.component.CurrentSlot, newSlot, this.usersManager.CurrentUser.Role);
                            this.component.CurrentSlot = newSlot;
                        }
                    }
                    else
                    {
                        // Raising the notification makes the editor re-read the getter, which
                        // returns "" here, so the typed text is discarded from the view.
                        NotifyPropertyChanged(nameof(Extension));
                        // Ignore
                    }
                }
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_GEOMRELATION")]
        [LogicalSortKey("D", "A")]
        [IgnorePermission(ComponentAccessType.Read)]
        public GeometryRelationAndNetworkState GeometryRelation
        {
            // The getter builds a new state object on each read, combining the geometry state with
            // the network binding. The setter writes only GeometryState, into the first geometry
            // instance, so at least one instance must exist.
            get { return new GeometryRelationAndNetworkState(component.GeometryRelationState, component.IsBoundInNW); }
            set { component.GeometryInstances[0].State = value.GeometryState; }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_DESCRIPTION")]
        [LogicalSortKey("E", "A")]
        [EditorTemplate("EditorTemplate_String_Multiline")]
        public string Description
        {
            get { return component.Description; }
            set { component.Description = value; }
        }

        [DisplayName("CM_PROP_COMPONENT_COLOR")]
        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [LogicalSortKey("F", "A")]
        public Color ComponentColor
        {
            get
            {
                return component.ComponentColor;
            }
            set
            {
                component.ComponentColor = value;
                // ComponentColor is not in the translation table, so the setter raises its own
                // notification.
                this.NotifyPropertyChanged(nameof(this.ComponentColor));
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_ID")]
        [LogicalSortKey("G", "A")]
        public int Id
        {
            get
            {
                // Only the local part of the component ID is shown, cast to int.
                return (int)component.ID.LocalId;
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_GENERAL")]
        [DisplayName("CM_PROP_COMPONENT_SORTMODE")]
        [LogicalSortKey("D", "B")]
        [IgnorePermission(ComponentAccessType.Read)]
        public ComponentContentSorting SortMode
        {
            get { return this.Component.SortingType; }
            set { this.component.SortingType = value; }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_ACCESS")]
        [LogicalSortKey("D", "C")]
        [EditorTemplate("AccessProfileEditor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        [IgnorePermission(ComponentAccessType.Read)]
        [Writeable(true)]
        [DisplayName("CM_PROP_COMPONENT_ACCESSPROFILE")]
        public AccessProfileWidgetVM AccessProfile
        {
            get
            {
                // A new widget is built on every read for the current user's role. An AccessLocal
                // change re-raises this property through the translation table.
                return new AccessProfileWidgetVM(component.AccessLocal, this.usersManager.CurrentUser.Role, this.serviceProvider);
            }
        }      

        [Category("CM_PROP_COMPONENT_CATEGORY_ACCESS")]
        [LogicalSortKey("A", "C")]
        [DisplayName("CM_PROP_ISPUBLIC")]
        public bool IsPublic
        {
            get
            {
                // Only Public reads as true. Writing false sets Hidden, so any other visibility
                // value is replaced by Hidden.
                return this.component.Visibility == ComponentVisibility.Public;
            }
            set
            {
                if (value)
                {
                    this.component.Visibility = ComponentVisibility.Public;
                }
                else if (!value)
                {
                    this.component.Visibility = ComponentVisibility.Hidden;
                }
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_ACCESS")]
        [LogicalSortKey("B", "C")]
        [DisplayName("CM_PROP_LASTWRITEACCESS")]
        [EditorTemplate("LastAccessVM_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public LastAccessVM LastWriteAccess
        {
            get
            {
                // ArgMax picks the AccessLocal entry with the latest write date, and its Item1
                // supplies the role key and tracker. A date of DateTime.MinValue makes the result
                // report IsNever.
                var max = this.component.AccessLocal.ArgMax(x => x.Value.LastAccess_Write).Item1;

                return new LastAccessVM(max.Key, max.Value.LastAccess_Write);
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_ACCESS")]
        [LogicalSortKey("C", "C")]
        [DisplayName("CM_PROP_LASTSUPERVISEACCESS")]
        [EditorTemplate("LastAccessVM_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public LastAccessVM LastSuperviseAccess
        {
            get
            {
                // This getter follows the same pattern as LastWriteAccess, using the supervise
                // date instead.
                var max = this.component.AccessLocal.ArgMax(x => x.Value.LastAccess_Supervize).Item1;

                return new LastAccessVM(max.Key, max.Value.LastAccess_Supervize);
            }
        }

        [Category("CM_PROP_COMPONENT_CATEGORY_ACCESS")]
        [LogicalSortKey("D", "C")]
        [DisplayName("CM_PROP_LASTRELEASEACCESS")]
        [EditorTemplate("LastAccessVM_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public LastAccessVM LastReleaseAccess
        {
            get
            {
                // This getter follows the same pattern as LastWriteAccess, using the release date
                // instead.
                var max = this.component.AccessLocal.ArgMax(x => x.Value.LastAccess_Release).Item1;

                return new LastAccessVM(max.Key, max.Value.LastAccess_Release);
            }
        }

        [Category("CM_PROP_COMPONENT_REFERENCED_BY")]
        [DisplayName("CM_PROP_COMPONENT_REFERENCED_BY_COMPONENT")]
        [LogicalSortKey("A", "E")]
        [IsExpanded(true, false)]
        [EditorTemplate("ReferencedBy_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public System.Collections.ObjectModel.ObservableCollection<ReferencedByComponentVM> ReferencedBy { get; }

        [Category("CM_PROP_COMPONENT_CATEGORY_MAPPINGS")]
        [DisplayName("CM_PROP_COMPONENT_CALCULATOR_MAPPINGS")]
        [LogicalSortKey("A", "D")]
        [IsExpanded(true, false)]
        [EditorTemplate("CalculatorMappings_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public Mappings.CalculatorMappingListVM Mappings { get; }

        #endregion

        #region Helpers

        /// <summary>
        /// A name is free when no entry in the parent has that key, or when the entry with that key
        /// is this component, so re-entering its current slot passes. An empty entry (null value)
        /// with that key counts as taken. Without a parent every name is valid.
        /// </summary>
        private bool IsSlotValid(string slot)
        {
            if(this.Component.Parent != null)
            {
                return this.Component.Parent.ContainedComponents.All(x => x.Key != slot || x.Value == this.Component);
            }
            return true;
        }

        [Browsable(false)]
        public bool IsAutoGenerated => this.component.IsAutomaticallyGenerated;

        [Browsable(false)]
        public Component Component => this.component;

        [Browsable(false)]
        public Component ParentComponent => this.component.Parent;

        [Browsable(false)]
        public bool IsReadOnly { get; }

        #region Mapping Translation Table

        /// <summary>
        /// Keys are component property names, and values are the view-model properties to re-raise;
        /// any other component change is ignored. CurrentSlot feeds both Slot and Extension, and
        /// both GeometryRelationState and IsBoundInNW feed GeometryRelation. A new derived property
        /// needs an entry here to refresh.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>() {
            { nameof(ParameterStructure.Component.Component.Name), new List<string>() { nameof(Name)}},
            { nameof(ParameterStructure.Component.Component.CurrentSlot), new List<string>() { nameof(Slot), nameof(Extension)}},
            { nameof(ParameterStructure.Component.Component.AccessLocal), new List<string>() { nameof(AccessProfile),
                                                                  nameof(LastWriteAccess), nameof(LastSuperviseAccess), nameof(LastReleaseAccess) } },
            { nameof(ParameterStructure.Component.Component.GeometryRelationState), new List<string>() { nameof(GeometryRelation) } },
            { nameof(ParameterStructure.Component.Component.IsBoundInNW), new List<string>() { nameof(GeometryRelation) } },
        };

        private void Component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyTranslation.ContainsKey(e.PropertyName))
                foreach (var prop in propertyTranslation[e.PropertyName])
                    this.NotifyPropertyChanged(prop);
        }

        #endregion

        #region IComponentAccessProvider

        public ComponentAccessTracker GetComponentTracker(User user)
        {
            // The tracker is looked up by the user's role, not by the user.
            return this.component.AccessLocal[user.Role];
        }

        public ComponentAccessTracker GetParentComponentTracker(User user)
        {
            var parent = this.component.Parent;
            // It returns null for a top-level component.
            if (parent != null) return parent.AccessLocal[user.Role];
            return null;
        }

        private void Component_AccessChanged(object sender, EventArgs e)
        {
            this.AccessFromSlotCommand.RaiseExecuteChanged();
            this.AccessFromParent.RaiseExecuteChanged();
            this.CopyToChildren.RaiseExecuteChanged();
        }

        #endregion

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Unsubscribing stops the component's events from calling into and holding this view
        /// model. The IsDisposed check keeps a second call from unsubscribing again, and the base
        /// class is still called each time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                this.component.PropertyChanged -= Component_PropertyChanged;
                this.component.AccessChanged -= Component_AccessChanged;

                this.Mappings.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Access Command: Try to set fixed profile based on component slot
        /// </summary>
        [Browsable(false)]
        public LCommand AccessFromSlotCommand { get; }

        [Browsable(false)]
        public LCommand AccessFromParent { get; }

        [Browsable(false)]
        public LCommand CopyToChildren { get; }

        private void OnAccessFromSlotCommand()
        {
            // CanExecute is checked again because the command can be executed without the UI
            // having checked it first.
            if (this.OnAccessFromSlotCommand_CanExecute())
            {
                // The standard profile for the first slot the component fits into is taken. Write
                // is added for the current role so the user keeps write access after the change.
                var type_profile = ParameterStructure.Component.ComponentUtils.GetStandardProfile(this.Component.FitsInSlots[0]);
                type_profile[this.usersManager.CurrentUser.Role].AccessTypeFlags |= ComponentAccessType.Write;

                this.component.AccessLocal = new ComponentAccessProfile(type_profile, this.usersManager.CurrentUser.Role);
            }
        }

        private bool OnAccessFromSlotCommand_CanExecute()
        {
            // FitsInSlots must be non-empty, because execution reads FitsInSlots[0].
            return Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write) && this.component.FitsInSlots.Count > 0;
        }

        private void OnAccessFromParent()
        {
            if (this.OnAccessFromParent_CanExecute())
            {
                // A new profile is built from the parent's profile, the current role is given
                // Write on the new object, and the result replaces this component's profile.
                var profile = this.component.Parent.AccessLocal;

                var updated = new ComponentAccessProfile(profile);
                updated[usersManager.CurrentUser.Role].AccessTypeFlags |= ComponentAccessType.Write;

                this.component.AccessLocal = updated;
            }
        }

        private bool OnAccessFromParent_CanExecute()
        {
            return Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write) && this.component.Parent != null;
        }

        private void OnCopyToChildren()
        {
            if (this.OnCopyToChildren_CanExecute())
            {
                // One profile with Write for the current role is prepared, then each non-null
                // direct child is handled recursively.
                var profile = this.Component.AccessLocal;

                var updated = new ComponentAccessProfile(profile);
                updated[usersManager.CurrentUser.Role].AccessTypeFlags |= ComponentAccessType.Write;

                foreach (var child in this.Component.ContainedComponents.Values.Where(x => x != null))
                {
                    OnCopyToChildren(child, updated);
                }
            }
        }

        /// <summary>
        /// The walk is depth-first, and each component gets its own new ComponentAccessProfile
        /// built from the shared one. A component the current user cannot write is skipped along
        /// with its whole subtree, even if deeper descendants are writable.
        /// </summary>
        private void OnCopyToChildren(Component component, ComponentAccessProfile profile)
        {
            if (component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write))
            {
                component.AccessLocal = new ComponentAccessProfile(profile);

                foreach (var child in component.ContainedComponents.Values.Where(x => x != null))
                {
                    OnCopyToChildren(child, profile);
                }
            }
        }

        /// <summary>
        /// The command is enabled only when at least one non-null direct child is writable by the
        /// current user; grandchildren are not checked.
        /// </summary>
        private bool OnCopyToChildren_CanExecute() => this.Component.ContainedComponents.Count > 0 &&
                                                      this.Component.ContainedComponents.Values.Any(x => x != null && x.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write));
    }

    /// <summary>
    /// The attribute stores access flags for one property, and flags can be combined as on
    /// Extension.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnorePermissionAttribute : Attribute
    {
        public ComponentAccessType Permission { get; private set; }

        public IgnorePermissionAttribute(ComponentAccessType permission)
        {
            this.Permission = permission;
        }
    }

    /// <summary>
    /// With no AttributeUsage, the language default applies: any target, at most once per target.
    /// </summary>
    public class RequiresRoleAttribute : Attribute
    {
        public ComponentManagerType Role { get; private set; }

        public RequiresRoleAttribute(ComponentManagerType role)
        {
            this.Role = role;
        }
    }

    public class LastAccessVM
    {
        /// <summary>
        /// IsNever is true exactly when Date equals DateTime.MinValue.
        /// </summary>
        public bool IsNever => this.Date == DateTime.MinValue;

        public ComponentManagerType Role { get; private set; }

        public DateTime Date { get; private set; }

        public LastAccessVM(ComponentManagerType role, DateTime date)
        {
            this.Role = role;
            this.Date = date;
        }
    }
}
