namespace ComponentBuilder.ViewNEW.Errors
{
    /// <summary>
    /// Error state indicator for <see cref="ErrorListItemVM"/>.
    /// </summary>
    public enum ListItemErrorState
    {
        /// <summary>
        /// The item has no error.
        /// </summary>
        None,

        /// <summary>
        /// The item has a warning.
        /// </summary>
        Warning,

        /// <summary>
        /// The item has an error.
        /// </summary>
        Error
    }
}
