namespace ComponentBuilder.ViewNEW.Components.ComponentSelection
{
    /// <summary>
    /// Defines the event to open an editor of a <see cref="SelectionControl"/>
    /// </summary>
    public enum SelectionControlEditMode
    {
        /// <summary>
        /// Selects which mouse action opens the editor; None disables opening it.
        /// </summary>
        LeftClick,
        LeftDoubleClick,
        None
    }
}
