/*
 * Code-behind for the project explorer view. It passes folder and resource selection changes from
 * the resource list to the view model in its DataContext, and it turns search box input into a
 * filter on that view model.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    public partial class ProjectExplorerWidget : UserControl
    {
        /// <summary>
        /// This is null when the DataContext is unset or of another type. Only the search handler
        /// guards against that, with ?.
        /// </summary>
        private ProjectExplorerVM VM => this.DataContext as ProjectExplorerVM;

        public ProjectExplorerWidget()
        {
            InitializeComponent();
        }


        private void ResourceListWidget_ProjectSelectionChanged(object sender, EventArgs e)
        {
            VM.OnFolderSelectionChanged();
        }
        private void ResourceListWidget_ResourceSelectionChanged(object sender, EventArgs e)
        {
            VM.OnResourceSelectionChanged();
        }

        private void SearchTextBox_Search(object sender, SearchEventArgs e)
        {
            // A null or empty search string clears the filter by passing null. Any other text
            // builds a filter from the search box's match and highlight regexes.
            if (String.IsNullOrEmpty(e.SearchString))
            {
                this.VM?.ApplyFilter(null);
            }
            else
            {
                this.VM?.ApplyFilter(new DefaultResourceFilter(e.MatchRegex, e.HighlightRegex));
            }
        }
    }
}
