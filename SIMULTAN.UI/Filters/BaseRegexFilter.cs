using System.Text.RegularExpressions;

namespace SIMULTAN.UI.Filters
{
    /// <summary>
    /// Base class for filters that test texts of the items against a regular expression (e.g. the search box).
    /// Applying such a filter expands the items whose children match.
    /// </summary>
    public abstract class BaseRegexFilter<T> : ChainableFilter<T>
    {
        /// <summary>
        /// The regular expression the texts are tested with
        /// </summary>
        public Regex Filter { get; }

        /// <inheritdoc />
        public override bool IsExpansionPreserving => false;

        /// <param name="filter">The regular expression</param>
        /// <param name="chainedFilter">A further filter the items have to match, or null</param>
        protected BaseRegexFilter(Regex filter, IFilter<T> chainedFilter = null) : base(chainedFilter)
        {
            this.Filter = filter;
        }
    }
}
