namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// Indicates the current state of a list item. Influences element color and can be used by commands
    /// </summary>
    public enum ListItemErrorState
    {
        /// <summary>
        /// The state sets the item's colour and can be checked by commands.
        /// </summary>
        None,
        Warning,
        Error
    }
}
