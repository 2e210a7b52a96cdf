namespace ComponentBuilder.ViewNEW.Components
{
    /// <summary>
    /// Defines the state of a <see cref="ComponentListItem"/>
    /// </summary>
    public enum ComponentListItemState
    {
        /// <summary>
        /// No problem shown for the item.
        /// </summary>
        None,
        Warning,
        Error
    }
}
