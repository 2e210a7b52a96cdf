using ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using ParameterStructure.Assets;
using SIMULTAN.UI.Filters;
using System;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.Dialogs
{
    /// <summary>
    /// A implementation of a <see cref="IResourceFilter"/> based on an extension filter (e.g. "*.pdf")
    /// </summary>
    public class ExtensionResourceFilter : IResourceFilter
    {
        private Regex filterRegex;

        /// <summary>
        /// Creates a new instance of <see cref="ExtensionResourceFilter"/>
        /// </summary>
        /// <param name="extensionFilter">The extension filter. Can contain ';' as a separator. Allows '*' and '?' placeholders</param>
        public ExtensionResourceFilter(string extensionFilter)
        {
            // Each ';'-separated pattern becomes an alternative, e.g. "*.pdf;*.txt" gives
            // ^(.*\.pdf|.*\.txt)$, case-insensitive.
            string exstr = "";
            string[] filters = extensionFilter.Split(';');
            foreach (var x in filters)
            {
                //Take the filter, escape it and replace the escaped ? and * characters with the regex syntax. Then add the 'or' operator
                exstr += Regex.Escape(x).Replace("\\?", ".?").Replace("\\*", ".*") + "|";
            }
            // The trailing '|' is removed; the anchors make the whole name match, not just a part
            // of it.
            this.filterRegex = new Regex("^(" + exstr.Substring(0, exstr.Length - 1) + ")$", RegexOptions.IgnoreCase);
        }

        /// <inheritdoc />
        public (bool, Regex) FilterResource(BaseResourceVM resource)
        {
            // Folders always pass so the user can still navigate into them.
            if (resource.Resource is ResourceDirectoryEntry)
                return (true, null);

            if (resource.Resource is ResourceFileEntry fileEntry)
            {
                return (filterRegex.IsMatch(fileEntry.Name), null);
            }

            // Anything that is neither a file nor a folder is hidden.
            return (false, null);
        }

        /// <inheritdoc />
        public (IFilter, Regex) GetTreeFilter()
        {
            // No tree filter: the project tree stays unfiltered and only the resource list is
            // filtered.
            return (null, null);
        }
    }

    /// <summary>
    /// A simple <see cref="ResourceDialogFilterEntry"/> class which can be used as the input to the dialogs provided in <see cref="ProjectExplorerVM"/>
    /// <see cref="ProjectExplorerVM.SelectSingleResource"/>, <see cref="ProjectExplorerVM.SelectSingleResourceAsync"/>,
    /// <see cref="ProjectExplorerVM.SelectMultipleResource"/>, <see cref="ProjectExplorerVM.SelectMultipleResourceAsync"/>, <see cref="ProjectExplorerVM.SaveResourceAs"/>, 
    /// <see cref="ProjectExplorerVM.SaveResourceAsAsync"/>
    /// </summary>
    public class ResourceDialogFilterEntry
    {
        /// <summary>
        /// The filter string
        /// </summary>
        public string Filter { get; }

        /// <summary>
        /// The text that is shown to the user
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Creates a new instance of <see cref="ResourceDialogFilterEntry"/>
        /// </summary>
        /// <param name="text">The text that is shown</param>
        /// <param name="filter">The filter string</param>
        public ResourceDialogFilterEntry(string text, string filter)
        {
            this.Filter = filter;
            this.Text = text;
        }
    }
}
