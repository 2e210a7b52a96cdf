namespace SIMULTAN.Util.UndoRedo
{
    /// <summary>
    /// One step that can be undone and redone. <see cref="UndoRedoManager.Register(IUndoItem)"/> calls
    /// <see cref="Execute"/> once; afterwards the manager calls <see cref="Undo"/> and <see cref="Redo"/> in turn.
    /// </summary>
    public interface IUndoItem
    {
        /// <summary>
        /// Carries out the step for the first time. Items describing a change that has already been made return
        /// without changing anything.
        /// </summary>
        /// <returns>What the first execution did</returns>
        UndoExecutionResult Execute();

        /// <summary>
        /// Reverts the step
        /// </summary>
        void Undo();

        /// <summary>
        /// Carries out the step again after it has been undone
        /// </summary>
        void Redo();
    }
}
