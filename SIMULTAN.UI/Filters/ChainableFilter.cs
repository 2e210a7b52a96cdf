namespace SIMULTAN.UI.Filters
{
    /// <summary>
    /// A filter that can be chained to a further filter. An item matches when it matches this filter and the
    /// chained filter, so a chain of filters lets through only the items that match all of them.
    /// </summary>
    public abstract class ChainableFilter<T> : BaseFilter<T>
    {
        /// <summary>
        /// The next filter of the chain, or null when this filter is the last one
        /// </summary>
        public IFilter<T> ChainedFilter { get; }

        /// <param name="chainedFilter">The next filter of the chain, or null</param>
        protected ChainableFilter(IFilter<T> chainedFilter)
        {
            this.ChainedFilter = chainedFilter;
        }

        /// <inheritdoc />
        public override bool IsMatch(T item)
        {
            if (!IsMatchInternal(item))
                return false;
            return this.ChainedFilter == null || this.ChainedFilter.IsMatch(item);
        }
    }
}
