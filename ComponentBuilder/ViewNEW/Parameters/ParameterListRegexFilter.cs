using SIMULTAN.UI.Filters;
using System;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// Matches a parameter item when the regex hits either its name or its description.
    /// </summary>
    public class ParameterListRegexFilter : BaseRegexFilter<BaseParameterListVM>
    {
        /// <summary>
        /// Creates a new instance of <see cref="ParameterListRegexFilter"/>
        /// </summary>
        /// <param name="filter">The regex matching either the name or the description</param>
        public ParameterListRegexFilter(Regex filter) : base(filter, null)
        {
        }

        /// <inheritdoc/>
        protected override bool IsMatchInternal(BaseParameterListVM componentListItem)
        {
            // Only parameter items can be matched. Any other item type throws, so this filter must
            // not be applied to a list that holds other items.
            if (componentListItem is ParameterListParameterVM ptem)
            {
                return Filter.IsMatch(ptem.Name) || Filter.IsMatch(ptem.Description);
            }
            else
                throw new NotSupportedException("Type not supported");
        }
    }
}
