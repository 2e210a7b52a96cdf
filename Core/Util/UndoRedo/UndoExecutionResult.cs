namespace SIMULTAN.Util.UndoRedo
{
    /// <summary>
    /// What <see cref="IUndoItem.Execute"/> did. Items with any of these results are recorded by the
    /// <see cref="UndoRedoManager"/> and can be undone.
    /// </summary>
    public enum UndoExecutionResult
    {
        /// <summary>
        /// The item makes no statement about its first execution
        /// </summary>
        Default,
        /// <summary>
        /// The change was carried out (or is in the state the item describes)
        /// </summary>
        Success,
        /// <summary>
        /// Execute did not change anything because the change had already been made before the item was registered
        /// </summary>
        NotExecuted,
    }
}
