namespace SIMULTAN.UI.Filters
{
    /// <summary>
    /// A filter that decides whether an object matches
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Returns true when the object matches the filter. Objects of a type the filter is not made for do not match.
        /// </summary>
        /// <param name="item">The object to test</param>
        bool IsMatch(object item);

        /// <summary>
        /// True when applying the filter to a tree leaves the expansion of the tree items alone. When false, items
        /// whose children match are expanded so that the matches can be seen.
        /// </summary>
        bool IsExpansionPreserving { get; }
    }

    /// <summary>
    /// A filter for objects of type <typeparamref name="T"/>
    /// </summary>
    public interface IFilter<T> : IFilter
    {
        /// <summary>
        /// Returns true when the item matches the filter
        /// </summary>
        /// <param name="item">The item to test</param>
        bool IsMatch(T item);
    }
}
