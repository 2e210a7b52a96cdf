/*
 * Represents one project resource entry in the explorer tree as a bindable view model, holding its
 * name, existence, access, icon, tooltip and search-filter state. The constructor records the
 * name's extension, builds the commands, loads the icon and tooltip, and subscribes to the entry's
 * PropertyChanged. Resource_PropertyChanged uses propertyTranslation to forward entry changes as
 * view model notifications, and raises ExtensionChanged when the extension of the name changes.
 * Renames are never written to the entry directly: the Name setter asks the project through
 * CanRenameResourceEntry and then calls RenameResourceEntry. Most command checks look at the
 * explorer's whole selection rather than at this entry alone, and Dispose removes the
 * subscription.
 */
using ComponentBuilder.ViewNEW.Components;
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using SIMULTAN.Util.Debugging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    public abstract class BaseResourceVM : ServiceProviderVM
    {
        /// <summary>
        /// Compared with plain string inequality in Resource_PropertyChanged, so a case-only change
        /// such as ".DXF" to ".dxf" raises ExtensionChanged, even though the Name setter skips
        /// confirmation for it.
        /// </summary>
        private string extension;

        /// <summary>
        /// Maps a property name raised by the resource entry to the view model properties that
        /// depend on it, so bindings refresh when the entry changes.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>> {
            { "Name", new List<string>{ "Name" } },
            { "UserWithWritingAccess", new List<string>{ "IsReadOnly" } },
            { "Exists", new List<string>{ "Exists" } },
            { "Visibility", new List<string>{ "IsPublic" } },
        };

        public ProjectExplorerVM ProjectExplorerVM { get; private set; }

        public ResourceEntry Resource { get; private set; }
        public Project.HierarchicalProject Project { get; private set; }

        private bool isLoadedIcon;

        /// <summary>
        /// Set while an error message is shown, so a rename re-entered during that dialog is
        /// ignored.
        /// </summary>
        protected bool prevent_name_setter = false;
        /// <summary>
        /// The setter never assigns Resource.Name; the displayed value changes only when the entry
        /// raises "Name" after the project renames it.
        /// </summary>
        public virtual string Name
        {
            get { return Resource.Name; }
            set
            {
                if (!prevent_name_setter && Resource.Name != value)
                {
                    // Path.GetExtension includes the dot and returns an empty string when there is
                    // none, e.g. "plan.dxf" gives ".dxf" and "plan" gives "".
                    string ext1 = Path.GetExtension(Resource.Name);
                    string ext2 = Path.GetExtension(value);

                    bool rename = true;
                    // Changing the extension of a contained file needs confirmation; a closed
                    // dialog or a missing message service counts as No.
                    if (Resource is ContainedResourceFileEntry && !String.Equals(ext1, ext2, StringComparison.InvariantCultureIgnoreCase))
                    {
                        MessageBoxResult? result = ServiceProvider.GetService<IMessageService>()?.ShowMessage(
                            msg: Lang.CM_PROJECTEXPLORER_EXTENSION_CHANGE_CONFIRM,
                            buttons: MessageBoxButton.YesNo,
                            defaultResult: MessageBoxResult.Yes,
                            title: Lang.CM_WARNING,
                            type: MessageType.Warning);

                        // A null result means the message service was not available, so the rename
                        // is cancelled.
                        rename = result != null && result == MessageBoxResult.Yes;
                    }

                    if (rename)
                    {
                        // The project decides whether the name is allowed and gives the full name
                        // to use, which is what gets passed to the rename.
                        var canRename = this.Project.CanRenameResourceEntry(this.Resource, value);
                        // canRename is a tuple holding the verdict and the full name to rename to.
                        if (!canRename.canRename)
                        {
                            // The flag stays set until the modal message returns, so bindings
                            // pushing the same text again meanwhile are ignored.
                            prevent_name_setter = true;
                            ServiceProvider.GetService<IMessageService>()?.ShowMessage(
                                msg: Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_RENAME_INVALID,
                                buttons: MessageBoxButton.OK,
                                defaultResult: MessageBoxResult.OK,
                                title: Lang.CM_ERROR,
                                type: MessageType.Error);
                            prevent_name_setter = false;
                            return;
                        }

                        // The project-supplied full name is used here, not the raw edited text.
                        this.Project.RenameResourceEntry(this.Resource, canRename.newFullName);
                    }
                }
            }
        }

        public String ToolTip { get; set; }

        private ImageSource icon;
        public ImageSource Icon
        {
            get { return icon; }
            protected set
            {
                // Frozen so the image can be read from any thread.
                value?.Freeze();
                // CurrentDispatcher belongs to the calling thread, so Invoke runs the assignment
                // synchronously on that thread; the notification follows on the same thread.
                Dispatcher.CurrentDispatcher.Invoke(() => icon = value);
                this.NotifyPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// Refreshed through the "Exists" entry in propertyTranslation; IsLinked and
        /// IsContainedFile get no notifications because they depend only on the entry's type.
        /// </summary>
        public bool Exists => Resource.Exists;
        public bool IsLinked => Resource is LinkedResourceFileEntry;
        public bool IsContainedFile => Resource is ContainedResourceFileEntry;


        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                this.isSelected = value;
                this.NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        private bool isEditing;
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                this.isEditing = value;
                this.NotifyPropertyChanged(nameof(IsEditing));
            }
        }

        private bool isMatch = true;
        public bool IsMatch
        {
            get { return isMatch; }
            set
            {
                this.isMatch = value;
                this.NotifyPropertyChanged(nameof(IsMatch));
            }
        }

        /// <summary>
        /// Bindings are refreshed when the entry raises "Visibility".
        /// </summary>
        public bool IsPublic => Resource.Visibility == ComponentVisibility.Public;

        private Regex highlightRegex;
        public Regex HighlightRegex
        {
            get { return highlightRegex; }
            set
            {
                this.highlightRegex = value;
                this.NotifyPropertyChanged(nameof(HighlightRegex));
            }
        }

        /// <summary>
        /// Read-only when there is no user manager or current user, or when the entry's writing
        /// role differs from the current user's role and that user is not a lead.
        /// </summary>
        public bool IsReadOnly => (this.Project.AllProjectDataManagers.UsersManager == null ||
            this.Project.AllProjectDataManagers.UsersManager.CurrentUser == null) || (this.Resource.UserWithWritingAccess != this.Project.AllProjectDataManagers.UsersManager.CurrentUser.Role &&
            this.Project.AllProjectDataManagers.UsersManager.CurrentUser.Role != UserRole.Lead);

        /// <summary>
        /// Subclasses override this for entries that are not files.
        /// </summary>
        public virtual bool IsFile => true;

        public ICommand OpenCommand { get; private set; }
        /// <summary>
        /// Shared from the explorer, so removal acts on the explorer's selection rather than on
        /// this entry alone.
        /// </summary>
        public ICommand RemoveCommand => ProjectExplorerVM.RemoveCommand;
        public ICommand RenameCommand { get; private set; }
        public ICommand CopyToClipboardCommand { get; private set; }
        public ICommand ReplaceCommand { get; private set; }

        public ICommand MakeLinkedCommand { get; private set; }
        public ICommand MakeContainedCommand { get; private set; }

        /// <summary>
        /// Raised only from Resource_PropertyChanged, after the cached extension has been updated.
        /// </summary>
        public event EventHandler ExtensionChanged;
        protected void NotifyExtensionChanged()
        {
            ExtensionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Icons are looked up from the file only when loadIcon is true; subclasses that set their
        /// own icon pass false.
        /// </summary>
        public BaseResourceVM(ResourceEntry resource, ProjectExplorerVM projectexplorerVM, Project.HierarchicalProject project, IServicesProvider serviceProvider, bool loadIcon = true) : base(serviceProvider)
        {
            // Kept so the icon can still be loaded later, when a missing file appears and the
            // entry raises Exists.
            this.isLoadedIcon = loadIcon;

            this.Project = project;
            this.ProjectExplorerVM = projectexplorerVM;
            this.Resource = resource;
            // Kept so a rename that changes the extension can be detected and reported through
            // ExtensionChanged.
            this.extension = System.IO.Path.GetExtension(resource.Name);

            // Each can-execute lambda is evaluated on demand, so results follow the current
            // explorer selection.
            this.RenameCommand = new LCommand((x) => OnRenameCommand(), (x) => OnRenameCommand_CanExecute());
            this.OpenCommand = new LCommand((x) => OnOpenCommandHandler(), (x) => OnOpenCommand_CanExecute());
            this.CopyToClipboardCommand = new LCommand(x => OnCopyToClipboardCommand(), x => OnCopyToClipboardCommand_CanExecute());
            this.ReplaceCommand = new LCommand(x => OnReplaceCommand(), x => OnReplaceCommand_CanExecute());
            this.MakeLinkedCommand = new LCommand(x => OnMakeLinkedCommand(), x => OnMakeLinkedCommand_CanExecute());
            this.MakeContainedCommand = new LCommand(x => OnMakeContainedCommand(), x => OnMakeContainedCommand_CanExecute());

            // A missing file leaves Icon null until Resource_PropertyChanged sees Exists become
            // true.
            if (loadIcon && resource.Exists)
            {
                var assetManager = Project.AllProjectDataManagers.AssetManager;
                // The asset manager supplies the extension by resource key, and it is passed with
                // the path to pick the icon.
                Icon = FileIconProvider.GetFileIcon(resource.CurrentFullPath,
                    assetManager.GetFileExtension(resource.Key), IconSize.Medium);
            }

            if (Resource.Exists)
            {
                ToolTip = Resource.CurrentFullPath;
            }
            else
            {
                // The relative path is shown because a missing file has no usable full path to
                // point at.
                ToolTip = String.Format(Lang.CM_PROJECTEXPLORER_FILE_NOT_FOUND, Resource.CurrentRelativePath);
            }

            // Debug builds of the tooltip append the resource key.
            if (DebuggingManager.Instance.ShowDebugInfo)
            {
                ToolTip += $" [ID={Resource.Key}]";
            }

            // Removed in Dispose; without that, the entry would keep raising events into this view
            // model.
            this.Resource.PropertyChanged += Resource_PropertyChanged;
        }

        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names that are not in the table raise no view model notification here.
            if (propertyTranslation.TryGetValue(e.PropertyName, out var aliases))
            {
                aliases.ForEach(x => this.NotifyPropertyChanged(x));
            }

            if (e.PropertyName == nameof(Resource.Name))
            {
                var ext = Path.GetExtension(Resource.Name);

                if (ext != this.extension)
                {
                    this.extension = ext;
                    NotifyExtensionChanged();
                }
            }
            else if (e.PropertyName == nameof(Resource.Exists) && isLoadedIcon && Resource.Exists)
            {
                // Only for view models created with loadIcon true; subclasses that set their own
                // icon keep it.
                var assetManager = Project.AllProjectDataManagers.AssetManager;
                Icon = FileIconProvider.GetFileIcon(Resource.CurrentFullPath,
                    assetManager.GetFileExtension(Resource.Key), IconSize.Medium);
            }
        }

        /// <summary>
        /// Only switches to edit mode; the actual rename happens when the edited text reaches the
        /// Name setter.
        /// </summary>
        private void OnRenameCommand()
        {
            this.IsEditing = true;
        }
        /// <summary>
        /// E.g. two selected entries, or one linked file, disable rename.
        /// </summary>
        private bool OnRenameCommand_CanExecute()
        {
            // Rename needs exactly one writable selection and is never offered for linked files.
            return this.ProjectExplorerVM.SelectedResourceVMs.Count == 1 && this.ProjectExplorerVM.SelectedResourceVMs.All(x => !x.IsReadOnly) && !this.IsLinked;
        }

        /// <summary>
        /// Acts on every selected entry, not just this one.
        /// </summary>
        private void OnCopyToClipboardCommand()
        {
            // Only contained files and folders go to the clipboard; linked entries in the
            // selection are skipped.
            var files = this.ProjectExplorerVM.SelectedResourceVMs.Select(x => x.Resource)
                .Where(x => x is ContainedResourceFileEntry || x is ResourceDirectoryEntry)
                .Select(x => x.CurrentFullPath);

            StringCollection paths = new StringCollection();
            paths.AddRange(files.ToArray());
            Clipboard.SetFileDropList(paths);
        }
        private bool OnCopyToClipboardCommand_CanExecute()
        {
            // Every selected entry must exist, including linked ones that are then skipped.
            return this.ProjectExplorerVM.SelectedResourceVMs.Count > 0 && this.ProjectExplorerVM.SelectedResourceVMs.All(x => x.Exists);
        }

        private void OnReplaceCommand()
        {
            // The cast cannot yield null here because OnReplaceCommand_CanExecute requires a
            // linked entry.
            Interactions.TryReplaceLinkedResourceAndPath(this.Resource as LinkedResourceFileEntry, this.ServiceProvider, this.Project);
        }
        private bool OnReplaceCommand_CanExecute()
        {
            // Unlike MakeLinked and MakeContained, existence is not required, so a link to a
            // missing file can be replaced.
            return this.ProjectExplorerVM.SelectedResourceVMs.Count == 1 && this.Resource is LinkedResourceFileEntry && !IsReadOnly;
        }

        private void OnMakeLinkedCommand()
        {
            // OnMakeLinkedCommand_CanExecute guarantees a contained entry, so the cast succeeds.
            Interactions.TryMakeLinked(this.ServiceProvider, this.Project, this.Resource as ContainedResourceFileEntry);
        }
        private bool OnMakeLinkedCommand_CanExecute()
        {
            // Needs a single selection and an existing, writable contained file.
            return this.ProjectExplorerVM.SelectedResourceVMs.Count == 1 && this.Resource is ContainedResourceFileEntry && Resource.Exists && !IsReadOnly;
        }

        private void OnMakeContainedCommand()
        {
            // OnMakeContainedCommand_CanExecute guarantees a linked entry, so the cast succeeds.
            Interactions.TryMakeContained(this.ServiceProvider, this.Project, this.Resource as LinkedResourceFileEntry);
        }
        private bool OnMakeContainedCommand_CanExecute()
        {
            // Needs a single selection and an existing, writable linked file.
            return this.ProjectExplorerVM.SelectedResourceVMs.Count == 1 && this.Resource is LinkedResourceFileEntry && Resource.Exists && !IsReadOnly;
        }

        /// <summary>
        /// Base entries cannot be opened: the can-execute returns false, so OnOpenCommandHandler
        /// never calls OnOpenCommand unless a subclass overrides both.
        /// </summary>
        protected virtual void OnOpenCommand() { }
        protected virtual bool OnOpenCommand_CanExecute()
        {
            return false;
        }

        /// <summary>
        /// A null filter resets the entry to matching with no highlight.
        /// </summary>
        public void Filter(IResourceFilter filter)
        {
            // With a filter, the filter computes both the highlight pattern and whether this entry
            // matches.
            if (filter == null)
            {
                this.HighlightRegex = null;
                this.IsMatch = true;
            }
            else
            {
                var match = filter.FilterResource(this);
                this.HighlightRegex = match.highlightRegex;
                this.IsMatch = match.match;
            }

            // Assigns the current value back, raising HighlightRegex's notification again after
            // IsMatch has changed.
            this.HighlightRegex = this.highlightRegex;
        }

        /// <summary>
        /// Accepts no drop by default; subclasses override this together with Drop.
        /// </summary>
        public virtual (DragDropEffects effect, bool handled) AcceptsDrop(IDataObject data)
        {
            return (DragDropEffects.None, false);
        }
        public virtual void Drop(IDataObject data, DragDropEffects effect) { }

        private void OnOpenCommandHandler()
        {
            // The check is repeated here because the command's Execute can be called without its
            // can-execute having been queried.
            if (OnOpenCommand_CanExecute())
            {
                // Sets the field directly, so no IsEditing change notification is raised.
                this.isEditing = false;
                OnOpenCommand();
            }
        }

        #region Dispose

        /// <summary>
        /// Unhooks from the resource so the entry does not keep this view model alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check makes the unsubscribe run only once when Dispose is called
            // repeatedly.
            if (!this.IsDisposed)
            {
                this.Resource.PropertyChanged -= Resource_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
