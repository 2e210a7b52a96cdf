/*
 * Builds the property-grid view of a resource entry and controls which of its properties the
 * current user may edit. ResourcePropertyVM wraps a ResourceEntry and its project and exposes the
 * name, path, owner, visibility and debug values. Renames go through the project and ask for
 * confirmation before an extension change. ResourcePropertyDescriptor makes properties marked
 * OwnerOnly read-only unless the current user's role owns the resource or is the default role.
 * Change notifications from the resource are mapped to this view model's property names so bound
 * views refresh, until Dispose detaches them.
 */
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Marks the specified property as only changeable by the parent object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OwnerOnlyAttribute : Attribute
    { }

    /// <summary>
    /// A <see cref="System.ComponentModel.PropertyDescriptor"/> for an <see cref="OwnerOnlyAttribute"/>
    /// </summary>
    public class ResourcePropertyDescriptor : BaseModifierPropertyDescriptor
    {
        /// <summary>
        /// Starts read-only; the constructor always overwrites this value.
        /// </summary>
        private bool isReadOnly = true;
        public ResourcePropertyDescriptor(PropertyDescriptor descriptor, ResourceEntry resource, UsersManager userManager)
            : base(descriptor)
        {
            // Example: for an OwnerOnly property, a user whose role is neither the resource's
            // writing role nor default(ComponentManagerType) gets a read-only field. Matching
            // either role makes it editable. All other properties keep the wrapped descriptor's
            // own setting.
            if (descriptor.Attributes[typeof(OwnerOnlyAttribute)] is OwnerOnlyAttribute ownerOnly)
               isReadOnly = (userManager.CurrentUser.Role != resource.UserWithWritingAccess) && (userManager.CurrentUser.Role != default(ComponentManagerType));
            else
                isReadOnly = descriptor.IsReadOnly;
        }

        public override bool IsReadOnly => isReadOnly;
    }

    /// <summary>
    /// A <see cref="SIMULTAN.UI.ServiceProviderVM"/> for a <see cref="ResourceEntry"/>
    /// </summary>
    public class ResourcePropertyVM : ServiceProviderVM
    {
        /// <summary>
        /// Maps resource property names to the view model properties to notify. Resource changes
        /// not listed here raise nothing.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { "Name", new List<string> { nameof(Name) } },
            { "UserWithWritingAccess", new List<string> { nameof(Owner)} },
        };

        private ResourceEntry resource;
        private Project.HierarchicalProject project;

        [Category("CM_PROP_RESOURCE_CATEGORY")]
        [DisplayName("CM_PROP_RESOURCE_NAME")]
        [LogicalSortKey("A", "A")]
        [OwnerOnly]
        public string Name
        {
            get
            {
                return resource.Name;
            }
            set
            {
                // Extensions are compared case-insensitively. Renaming a.TXT to b.txt asks
                // nothing, while renaming a.txt to a.csv asks for confirmation.
                var oldExt = System.IO.Path.GetExtension(resource.Name);
                var newExt = System.IO.Path.GetExtension(value);

                bool shouldRename = true;
                if (!string.Equals(oldExt, newExt, StringComparison.InvariantCultureIgnoreCase))
                {
                    var result = this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_PROJECTEXPLORER_EXTENSION_CHANGE_CONFIRM, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.Yes, Lang.CM_WARNING, MessageType.WARNING);
                    // Without a message service the result is null, which counts as No, so the
                    // rename is dropped.
                    shouldRename = result.HasValue && result.Value == System.Windows.MessageBoxResult.Yes;                    
                }

                if (shouldRename)
                {
                    // The rename happens only when the project allows it; a refusal leaves the
                    // name unchanged without any message.
                    if (project.CanRenameResourceEntry(this.resource, value, false).Item1)
                        project.RenameResourceEntry(this.resource, value, false);
                }
            }
        }

        [Category("CM_PROP_RESOURCE_CATEGORY")]
        [DisplayName("CM_PROP_RESOURCE_PATH")]
        [LogicalSortKey("B", "A")]
        [EditorTemplate(nameof(ViewNEW.EditorWiring.EditorTemplate_String_Wrapping))]
        public string Path
        {
            get
            {
                // Shows the full path for a resource that exists, and the relative path otherwise.
                if (resource.Exists)
                    return resource.CurrentFullPath;
                else
                    return resource.CurrentRelativePath;
            }
        }

        [Category("CM_PROP_RESOURCE_CATEGORY")]
        [DisplayName("CM_PROP_RESOURCE_OWNER")]
        [LogicalSortKey("C", "A")]
        [OwnerOnly]
        public ComponentManagerType Owner
        {
            get => resource.UserWithWritingAccess;
            // Writes the owner straight to the resource. Its change notification then refreshes
            // Owner through the translation table.
            set => resource.UserWithWritingAccess = value;
        }

        [Category("CM_PROP_RESOURCE_CATEGORY")]
        [DisplayName("CM_PROP_ISPUBLIC")]
        [LogicalSortKey("D", "A")]
        [DebugInfo]
        public bool IsPublic 
        { 
            get
            {
                // Only Public reads as true. Setting false always stores Protected, so any other
                // visibility reads as false.
                if (resource.Visibility == ComponentVisibility.Public)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    resource.Visibility = ComponentVisibility.Public;
                else
                    resource.Visibility = ComponentVisibility.Protected;
            }
        }

        #region Debug infos

        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_ID")]
        [LogicalSortKey("A", "Z")]
        [DebugInfo]
        public int Id => resource.Key;

        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_RESOURCE_RELPATH")]
        [LogicalSortKey("B", "Z")]
        [EditorTemplate(nameof(ViewNEW.EditorWiring.EditorTemplate_String_Wrapping))]
        [DebugInfo]
        public string RelPath => resource.CurrentRelativePath;

        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_RESOURCE_EXISTS")]
        [LogicalSortKey("C", "Z")]
        [DebugInfo]
        public bool Exists => resource.Exists;

        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_RESOURCE_TYPE")]
        [LogicalSortKey("D", "Z")]
        [DebugInfo]
        public string Type
        {
            get
            {
                // Types are tested in this order, and an entry matching none of them gives an
                // empty string.
                if (resource is LinkedResourceFileEntry)
                    return Lang.CM_RESOURCE_LINKED;
                else if (resource is ResourceDirectoryEntry)
                    return Lang.CM_RESOURCE_FOLDER;
                else if (resource is ContainedResourceFileEntry)
                    return Lang.CM_RESOURCE_CONTAINED;
                else
                    return "";
            }
        }

        #endregion


        public ResourcePropertyVM(ResourceEntry resource, Project.HierarchicalProject project, IServicesProvider serviceProider) : base(serviceProider)
        {
            this.resource = resource;
            this.project = project;
            // Subscribes so that changes made outside the grid reach it; Dispose removes the
            // handler.
            this.resource.PropertyChanged += Resource_PropertyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches only on the first dispose, so repeated calls do not unsubscribe again.
            if (!this.IsDisposed)
                this.resource.PropertyChanged -= Resource_PropertyChanged;

            base.Dispose(disposing);
        }

        // Update properties if the resource is changed from outside
        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: a Name change notifies Name, and a UserWithWritingAccess change notifies
            // Owner.
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> properties))
                properties.ForEach(x => this.NotifyPropertyChanged(x));
        }
    }
}
