using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using ParameterStructure.Assets;
using static SIMULTAN.Lang;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.Dialogs
{
    /// <summary>
    /// The ViewModel for the dialog which allows saving resources
    /// </summary>
    public class SaveResourceDialogVM : ProjectExplorerVM
    {
        /// <summary>
        /// Static, so the folder chosen last is shared by every instance of this dialog and
        /// restored when the next one opens.
        /// </summary>
        private static ResourceDirectoryEntry lastSelectedFolder = null;
        /// <summary>
        /// Stays false during construction so restoring the previous folder does not overwrite the
        /// remembered folder; set true at the end of the constructor.
        /// </summary>
        private bool enableLastFolderChanges = false;

        /// <summary>
        /// The window that is shown as the dialog. Details about the window are decided upon in the view. (It is set by the view)
        /// </summary>
        public Window DialogWindow { get; set; }

        /// <summary>
        /// The filter entries that are possible to select
        /// </summary>
        public List<ResourceDialogFilterEntry> FilterEntries { get => filterEntries; set { filterEntries = value; NotifyPropertyChanged(nameof(FilterEntries)); } }
        private List<ResourceDialogFilterEntry> filterEntries = new List<ResourceDialogFilterEntry>();

        /// <summary>
        /// Changing this reapplies the tree filter, so the setter only acts when the value really
        /// changes.
        /// </summary>
        private ResourceDialogFilterEntry selectedFilter;
        /// <summary>
        /// The filter entry that is currently selected
        /// </summary>
        public ResourceDialogFilterEntry SelectedFilter
        {
            get => selectedFilter;
            set
            {
                if (selectedFilter != value)
                {
                    selectedFilter = value;
                    NotifyPropertyChanged(nameof(SelectedFilter));

                    SelectedFilterChanged();
                }
            }
        }

        private string selectedResourceName = "";
        /// <summary>
        /// The name of the selected resource
        /// </summary>
        public string SelectedResourceName
        {
            get => selectedResourceName;
            set
            {
                // Typing a name deselects every listed resource, so ValidateFilename treats the
                // name as new and may append AppendExtension.
                this.SelectedResourceVMs.ToList().ForEach(x => x.IsSelected = false);
                selectedResourceName = value;
                NotifyPropertyChanged(nameof(SelectedResourceName));
            }
        }

        /// <summary>
        /// Filter strings alternate display text and pattern separated by '|', e.g. "Text
        /// files|*.txt|All|*.*" gives two entries.
        /// </summary>
        private string filter = SIMULTAN.Lang.SIM_FILTER_ALL_FILES;
        /// <summary>
        /// The filter string of this dialog that can be used to create a <see cref="SelectedFilter"/>
        /// </summary>
        public string Filter
        {
            get => filter;
            set
            {
                filter = value;
                UpdateFilter();
            }
        }

        /// <summary>
        /// The file path of the selected file. (<see cref="SelectedResourceName"/> and <see cref="SelectedFolder"/> combined)
        /// </summary>
        public FileInfo SelectedFile { get; private set; }

        /// <summary>
        /// The extension that will be appended when saving the file
        /// </summary>
        public string AppendExtension { get; set; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="mainWindowVM">The main window that is used to get list of loaded projects</param>
        /// <param name="serviceProvider">The service provider</param>
        public SaveResourceDialogVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider) : base(mainWindowVM, serviceProvider)
        {
            Title = CM_SELECT_RESOURCE_TITLE;
            // Builds FilterEntries from the default filter and applies the first entry before the
            // tree is shown.
            UpdateFilter();

            //Expand all parents so that the BringIntoView works correctly
            if (lastSelectedFolder != null)
            {
                ProjectTreeFolderVM lastSelectedFolderVM = FindFolderVM(lastSelectedFolder, Folders);

                if (lastSelectedFolderVM != null)
                {
                    // Walks from the folder up to the root so every ancestor is expanded;
                    // BringIntoView needs the item to be realized.
                    for (BaseProjectTreeVM parentVM = lastSelectedFolderVM; parentVM != null; parentVM = parentVM.ParentVM)
                    {
                        parentVM.IsExpanded = true;
                    }
                    lastSelectedFolderVM.IsSelected = true;
                    lastSelectedFolderVM.BringIntoView();
                }
            }

            // From here on, folder selections by the user are remembered for the next dialog.
            enableLastFolderChanges = true;
        }

        /// <inheritdoc />
        public override void OnResourceSelectionChanged()
        {
            OnResourceSelectionChanged(false);

            BaseResourceVM selectedResource = this.SelectedResourceVMs.FirstOrDefault();
            if (selectedResource != null)
            {
                if (selectedResource.Resource is ResourceFileEntry)
                {
                    // Only a selected file copies its name; selecting a folder clears the name,
                    // and the backing field is set directly so the selection is not cleared again
                    // by the property setter.
                    this.selectedResourceName = selectedResource.Name;
                }
                else
                {
                    this.selectedResourceName = "";
                }

                NotifyPropertyChanged(nameof(SelectedResourceName));
            }
        }

        /// <inheritdoc />
        protected override void OnFolderSelectionChanged(BaseProjectTreeVM selectedFolder)
        {
            base.OnFolderSelectionChanged(selectedFolder);

            // Ignores the selection made while the constructor restores the last folder.
            if (enableLastFolderChanges)
            {
                if (selectedFolder is ProjectTreeFolderVM projectTreeFolderVM)
                {
                    lastSelectedFolder = projectTreeFolderVM.Resource;
                }
                else
                {
                    // A selected node that is not a folder, such as a project root, forgets the
                    // remembered folder.
                    lastSelectedFolder = null;
                }
            }
        }

        private void UpdateFilter()
        {
            string[] sections = filter.Split(new char[] { '|' });
            List<ResourceDialogFilterEntry> parsedFilters = new List<ResourceDialogFilterEntry>();
            // Takes sections in pairs; an odd number of sections makes sections[i + 1] run past
            // the end of the array.
            for (int i = 0; i < sections.Length; i += 2)
            {
                parsedFilters.Add(new ResourceDialogFilterEntry(sections[i], sections[i + 1]));
            }

            FilterEntries = parsedFilters;
            // An empty entry list gives null, which removes the filter.
            SelectedFilter = filterEntries.FirstOrDefault();
        }

        private void SelectedFilterChanged()
        {
            if (SelectedFilter != null)
            {
                ApplyFilter(new ExtensionResourceFilter(SelectedFilter.Filter));
            }
            else
            {
                ApplyFilter(null);
            }
        }

        /// <summary>
        /// Validates that the name of the file is set and possibly replaces the file
        /// </summary>
        /// <returns>True if the filename is valid and can be used</returns>
        public bool ValidateFilename()
        {
            // Returns false when no name is set, or when the file exists and the user declines to overwrite it.
            if (string.IsNullOrEmpty(SelectedResourceName))
                return false;
            bool valid = true;

            // The extension is only appended when no existing resource is selected, i.e. the name
            // was typed; a name already ending in it is left unchanged, e.g. "a" with ".txt"
            // becomes "a.txt".
            if (SelectedResourceVMs.Count == 0)
            {
                if (AppendExtension != null && !SelectedResourceName.EndsWith(AppendExtension))
                    SelectedResourceName += AppendExtension;
            }

            // Requires a selected folder; SelectedFolder.Directory is used without a null check.
            string selectedPath = Path.Combine(SelectedFolder.Directory.FullName, SelectedResourceName);
            if (File.Exists(selectedPath))
            {
                if (ServiceProvider.GetService<IMessageService>().ShowMessage(
                    string.Format(CM_SAVE_RESOURCE_EXITS, SelectedResourceName),
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.No,
                    CM_SAVE_RESOURCE_EXITS_TITLE, SIMULTAN.UI.Services.MessageType.Warning, DialogWindow) == MessageBoxResult.No)
                    valid = false;
            }

            // SelectedFile is only updated on success, so a declined overwrite keeps the previous
            // value.
            if (valid)
                this.SelectedFile = new FileInfo(selectedPath);

            return valid;
        }
    }
}
