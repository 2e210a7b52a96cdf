using System;

namespace SIMULTAN.UI.Filters
{
    /// <summary>
    /// A filter whose rule is a predicate
    /// </summary>
    public class PredicateFilter<T> : BaseFilter<T>
    {
        private Predicate<T> predicate;

        /// <param name="predicate">Returns true for the items that match</param>
        public PredicateFilter(Predicate<T> predicate)
        {
            this.predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
        }

        /// <inheritdoc />
        protected override bool IsMatchInternal(T item)
        {
            return this.predicate(item);
        }
    }
}
