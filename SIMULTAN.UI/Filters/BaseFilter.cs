namespace SIMULTAN.UI.Filters
{
    /// <summary>
    /// Base class for filters. Derived classes implement <see cref="IsMatchInternal(T)"/>.
    /// </summary>
    public abstract class BaseFilter<T> : IFilter<T>
    {
        /// <inheritdoc />
        public virtual bool IsExpansionPreserving => true;

        /// <inheritdoc />
        public virtual bool IsMatch(T item)
        {
            return IsMatchInternal(item);
        }

        /// <summary>
        /// Tests a null reference (as <typeparamref name="T"/>) or an object of type <typeparamref name="T"/>.
        /// Objects of any other type do not match.
        /// </summary>
        /// <param name="item">The object to test</param>
        public bool IsMatch(object item)
        {
            if (item == null)
                return IsMatch(default(T));
            if (item is T typedItem)
                return IsMatch(typedItem);
            return false;
        }

        /// <summary>
        /// Tests a single item against the rule of this filter
        /// </summary>
        /// <param name="item">The item to test</param>
        protected abstract bool IsMatchInternal(T item);
    }
}
