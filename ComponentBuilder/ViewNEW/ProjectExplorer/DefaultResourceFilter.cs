using ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using SIMULTAN.UI.Filters;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Default resource filter
    /// </summary>
    public class DefaultResourceFilter : IResourceFilter
    {
        /// <summary>
        /// Both regexes must be non-null. filterRegex is called without a null check.
        /// </summary>
        private Regex filterRegex;
        private Regex highlightRegex;

        /// <summary>
        /// Creates a new instance of <see cref="DefaultResourceFilter"/>
        /// </summary>
        /// <param name="filterRegex">The filter regex for directories and files</param>
        /// <param name="highlightRegex">A regex used to mark matching characters</param>
        public DefaultResourceFilter(Regex filterRegex, Regex highlightRegex)
        {
            this.filterRegex = filterRegex;
            this.highlightRegex = highlightRegex;
        }

        /// <summary>
        /// Checks the resource against the filter regex
        /// </summary>
        /// <param name="resource">The resource to check</param>
        /// <returns>True when the resource should be displayed, false otherwise, together with the highlight regex</returns>
        public (bool, Regex) FilterResource(BaseResourceVM resource)
        {
            // Only the resource name is matched, not its path. The highlight regex is returned
            // unchanged for the view to mark matching characters.
            return (filterRegex.IsMatch(resource.Name), this.highlightRegex);
        }

        /// <summary>
        /// Returns a <see cref="IFilter"/> used to filter directories when they are loaded in the project tree
        /// </summary>
        /// <returns>A project tree filter filtering by this regex</returns>
        public (IFilter, Regex) GetTreeFilter()
        { 
            // Each call creates a new tree filter around the same regex.
            return (new ProjectTreeRegexFilter(filterRegex), this.highlightRegex);
        }
    }
}
