using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using SIMULTAN.Exceptions;
using SIMULTAN.UI.Filters;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Filters resources in the project explorer, either one at a time or for the resource tree.
    /// </summary>
    public interface IResourceFilter
    {
        /// <summary>
        /// Evaluates if a resource matches the filter
        /// </summary>
        /// <param name="resource">The resource to test</param>
        /// <returns>
        /// First: True, if the resource matches the filter, else false
        /// Second: The regular expression that's been matched
        /// </returns>
        (bool match, Regex highlightRegex) FilterResource(BaseResourceVM resource);

        /// <summary>
        /// Gets the filter for the resource tree
        /// </summary>
        /// <returns>The filter for the resource tree</returns>
        (IFilter type, Regex regex) GetTreeFilter();
    }
}
