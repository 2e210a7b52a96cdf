using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Wraps an undo step that has already been carried out: executing it does nothing, undo and redo are passed on
    /// </summary>
    internal class ExecutedUndoItem : IUndoItem
    {
        private readonly IUndoItem item;

        public ExecutedUndoItem(IUndoItem item)
        {
            this.item = item;
        }

        public UndoExecutionResult Execute() => UndoExecutionResult.NotExecuted;

        public void Undo() => item.Undo();

        public void Redo() => item.Redo();
    }
}
