using SIMULTAN.UI.Filters;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM
{
    /// <summary>
    /// Regex filter for project tree items
    /// </summary>
    public class ProjectTreeRegexFilter : BaseRegexFilter<BaseProjectTreeVM>
    {
        /// <summary>
        /// Constructs a new filter
        /// </summary>
        /// <param name="filter">The regex filter</param>
        public ProjectTreeRegexFilter(Regex filter) : base(filter)
        {
        }

        /// <inheritdoc/>
        protected override bool IsMatchInternal(BaseProjectTreeVM componentListItem)
        {
            // Matches on the display name only. Other fields of the tree item are not searched.
            return this.Filter.IsMatch(componentListItem.Name);
        }
    }
}
