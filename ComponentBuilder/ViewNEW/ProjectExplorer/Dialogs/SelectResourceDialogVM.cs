/*
 * View model for the project-explorer dialog that picks one or more file resources. A
 * '|'-separated filter string is parsed into text and pattern entries, and choosing an entry
 * installs an ExtensionResourceFilter on the inherited explorer. The displayed name is computed
 * from the inherited selection list and announced again whenever that selection changes. The last
 * chosen folder is kept in a static field, so the next dialog of this type opens with that folder
 * expanded, selected and scrolled into view.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM;
using ParameterStructure.Assets;
using static SIMULTAN.Lang;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.Dialogs
{
    /// <summary>
    /// The ViewModel for selecting one or multiple resources
    /// </summary>
    public class SelectResourceDialogVM : ProjectExplorerVM
    {
        /// <summary>
        /// Shared by all instances of this dialog type, so it outlives a single dialog and lets the
        /// next one restore the folder.
        /// </summary>
        private static ResourceDirectoryEntry lastSelectedFolder = null;
        /// <summary>
        /// While false, folder selection changes leave the remembered folder untouched. It becomes
        /// true only at the end of the constructor, after the restore.
        /// </summary>
        private bool enableLastFolderChanges = false;

        /// <summary>
        /// The filter entries that are possible to select
        /// </summary>
        public List<ResourceDialogFilterEntry> FilterEntries { get => filterEntries; set { filterEntries = value; NotifyPropertyChanged(nameof(FilterEntries)); } }
        private List<ResourceDialogFilterEntry> filterEntries = new List<ResourceDialogFilterEntry>();

        private ResourceDialogFilterEntry selectedFilter;
        /// <summary>
        /// The filter entry that is currently selected
        /// </summary>
        public ResourceDialogFilterEntry SelectedFilter
        {
            get => selectedFilter;
            set
            {
                // Assigning the current entry again neither notifies nor reapplies the filter.
                if (selectedFilter != value)
                {
                    selectedFilter = value;
                    NotifyPropertyChanged(nameof(SelectedFilter));

                    SelectedFilterChanged();
                }
            }
        }

        /// <summary>
        /// The name of the selected resources
        /// </summary>
        public string SelectedResourceName
        {
            get
            {
                // Only file entries count; selected folders never appear in the name.
                var selectedFiles = this.SelectedResourceVMs.Where(x => x.Resource is ResourceFileEntry).ToList();

                if (selectedFiles.Count > 0)
                {
                    if (this.SelectionMode == System.Windows.Controls.SelectionMode.Single)
                    {
                        return selectedFiles[0].Name;
                    }
                    else
                    {
                        // At least one file is selected here, so Aggregate always has an element.
                        // For example, seven files give the first five names in quotes, separated
                        // by spaces, followed by CM_PROJECTEXPLORER_PLUSADDITIONAL formatted with
                        // 2.
                        string fileNames = selectedFiles.Take(5).Select(x => $"\"{x.Name}\"")
                            .Aggregate((i, j) => i + " " + j);

                        if (selectedFiles.Count > 5)
                            fileNames += string.Format(CM_PROJECTEXPLORER_PLUSADDITIONAL, selectedFiles.Count - 5);

                        return fileNames;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Defaults to the localized all-files filter, which the constructor parses through
        /// UpdateFilter.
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
                // A new string rebuilds the entries and selects the first one, which applies its
                // filter.
                UpdateFilter();
            }
        }

        /// <summary>
        /// The <see cref="ResourceFileEntry"/> of the selected resources
        /// </summary>
        public List<ResourceFileEntry> SelectedResources => SelectedResourceVMs.Where(x => x.Resource is ResourceFileEntry).Select(x => x.Resource as ResourceFileEntry).ToList();

        /// <summary>
        /// The <see cref="ResourceFileEntry"/> of the first selected resource
        /// </summary>
        public ResourceFileEntry SelectedResource => SelectedResources.FirstOrDefault();

        private System.Windows.Controls.SelectionMode selectionMode;
        /// <summary>
        /// The selection mode that is especially used by the view
        /// </summary>
        public System.Windows.Controls.SelectionMode SelectionMode
        {
            get => selectionMode;
            set
            {
                this.selectionMode = value;
                this.NotifyPropertyChanged(nameof(SelectionMode));
            }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="mainWindowVM">The main window ViewModel to get the loaded projects</param>
        public SelectResourceDialogVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider) : base(mainWindowVM, serviceProvider)
        {
            Title = CM_SELECT_RESOURCE_TITLE;
            // Runs before the folder restore so that a filter entry is selected and applied from
            // the start.
            UpdateFilter();

            //Expand all parents so that the BringIntoView works correctly
            if (lastSelectedFolder != null)
            {
                // The remembered entry is searched among the current folders; if it is not found,
                // nothing is restored.
                ProjectTreeFolderVM lastSelectedFolderVM = FindFolderVM(lastSelectedFolder, Folders);

                if (lastSelectedFolderVM != null)
                {
                    // Walks up through each ParentVM from the folder and expands every ancestor.
                    for (BaseProjectTreeVM parentVM = lastSelectedFolderVM; parentVM != null; parentVM = parentVM.ParentVM)
                    {
                        parentVM.IsExpanded = true;
                    }
                    lastSelectedFolderVM.IsSelected = true;
                    lastSelectedFolderVM.BringIntoView();
                }
            }

            enableLastFolderChanges = true;
        }

        /// <inheritdoc />
        public override void OnResourceSelectionChanged()
        {
            OnResourceSelectionChanged(false);

            // SelectedResourceName is computed, so its change must be announced after the base
            // selection handling.
            this.NotifyPropertyChanged(nameof(this.SelectedResourceName));
        }

        /// <inheritdoc />
        protected override void OnFolderSelectionChanged(BaseProjectTreeVM selectedFolder)
        {
            base.OnFolderSelectionChanged(selectedFolder);

            if (enableLastFolderChanges)
            {
                if (selectedFolder is ProjectTreeFolderVM projectTreeFolderVM)
                {
                    lastSelectedFolder = projectTreeFolderVM.Resource;
                }
                else
                {
                    // Selecting anything other than a folder clears the remembered folder.
                    lastSelectedFolder = null;
                }
            }
        }

        private void UpdateFilter()
        {
            // The string alternates display text and pattern, so the number of sections must be
            // even. For example, "PDF|*.pdf|All|*.*" yields the entries PDF and All.
            string[] sections = filter.Split(new char[] { '|' });
            List<ResourceDialogFilterEntry> parsedFilters = new List<ResourceDialogFilterEntry>();
            for (int i = 0; i < sections.Length; i += 2)
            {
                parsedFilters.Add(new ResourceDialogFilterEntry(sections[i], sections[i + 1]));
            }

            FilterEntries = parsedFilters;
            // Assigning through the setter applies the first entry's filter immediately.
            SelectedFilter = filterEntries.FirstOrDefault();
        }

        private void SelectedFilterChanged()
        {
            if (SelectedFilter != null)
            {
                // A pattern may hold several ';'-separated masks. '*' becomes any run of
                // characters and '?' at most one character, names match case-insensitively, and
                // directory entries always pass.
                ApplyFilter(new ExtensionResourceFilter(SelectedFilter.Filter));
            }
            else
            {
                ApplyFilter(null);
            }
        }
    }
}
