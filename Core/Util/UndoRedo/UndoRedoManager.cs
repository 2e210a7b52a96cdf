using System;
using System.Collections.Generic;
using System.Linq;

namespace SIMULTAN.Util.UndoRedo
{
    /// <summary>
    /// Records the steps the user made so that they can be undone and redone in reverse order.
    /// Registering a step runs it and forgets all steps that were undone before (they can no longer be redone).
    /// </summary>
    public class UndoRedoManager
    {
        // The top of each stack is the last element of the list
        private readonly List<IUndoItem> undoStack = new List<IUndoItem>();
        private readonly List<IUndoItem> redoStack = new List<IUndoItem>();

        /// <summary>
        /// True when there is a step to undo
        /// </summary>
        public bool CanUndo { get { return this.undoStack.Count > 0; } }

        /// <summary>
        /// True when there is an undone step to redo
        /// </summary>
        public bool CanRedo { get { return this.redoStack.Count > 0; } }

        /// <summary>
        /// Runs <see cref="IUndoItem.Execute"/> of the item and records it as the latest step. All steps that could be
        /// redone are discarded.
        /// </summary>
        /// <param name="item">The step</param>
        /// <returns>The result of <see cref="IUndoItem.Execute"/></returns>
        public UndoExecutionResult Register(IUndoItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var result = item.Execute();
            this.undoStack.Add(item);
            this.redoStack.Clear();
            return result;
        }

        /// <summary>
        /// Forgets a recorded step without undoing it (e.g. after the caller has undone it by itself)
        /// </summary>
        /// <param name="item">The step</param>
        /// <returns>True when the step was recorded</returns>
        public bool UnRegister(IUndoItem item)
        {
            bool removed = this.undoStack.Remove(item);
            removed |= this.redoStack.Remove(item);
            return removed;
        }

        /// <summary>
        /// Discards all steps that could be redone
        /// </summary>
        public void ClearRedo()
        {
            this.redoStack.Clear();
        }

        /// <summary>
        /// Undoes the latest step. Does nothing when there is no step.
        /// </summary>
        public void Undo()
        {
            if (!CanUndo)
                return;

            var item = this.undoStack.Last();
            this.undoStack.RemoveAt(this.undoStack.Count - 1);
            item.Undo();
            this.redoStack.Add(item);
        }

        /// <summary>
        /// Redoes the step that was undone last. Does nothing when there is no such step.
        /// </summary>
        public void Redo()
        {
            if (!CanRedo)
                return;

            var item = this.redoStack.Last();
            this.redoStack.RemoveAt(this.redoStack.Count - 1);
            item.Redo();
            this.undoStack.Add(item);
        }
    }
}
