using System.Collections.Generic;
using System.Linq;

namespace SIMULTAN.Util.UndoRedo
{
    /// <summary>
    /// Several steps that are undone and redone as one. The items are executed and redone in their order
    /// and undone in reverse order.
    /// </summary>
    public class GroupUndoItem : IUndoItem
    {
        /// <summary>
        /// The steps of the group. Items can be added until the group is registered.
        /// </summary>
        public List<IUndoItem> Items { get; }

        /// <summary>
        /// Creates an empty group
        /// </summary>
        public GroupUndoItem()
        {
            this.Items = new List<IUndoItem>();
        }

        /// <summary>
        /// Creates a group of the given steps
        /// </summary>
        /// <param name="items">The steps in the order they are executed</param>
        public GroupUndoItem(IEnumerable<IUndoItem> items)
        {
            this.Items = new List<IUndoItem>(items);
        }

        /// <summary>
        /// Executes all items in order
        /// </summary>
        /// <returns><see cref="UndoExecutionResult.Success"/> when any item reports success, otherwise the result of the
        /// first item (or <see cref="UndoExecutionResult.Default"/> for an empty group)</returns>
        public virtual UndoExecutionResult Execute()
        {
            var results = this.Items.Select(x => x.Execute()).ToList();
            if (results.Contains(UndoExecutionResult.Success))
                return UndoExecutionResult.Success;
            return results.Count > 0 ? results[0] : UndoExecutionResult.Default;
        }

        /// <summary>
        /// Undoes all items in reverse order
        /// </summary>
        public virtual void Undo()
        {
            for (int i = this.Items.Count - 1; i >= 0; i--)
                this.Items[i].Undo();
        }

        /// <summary>
        /// Redoes all items in order
        /// </summary>
        public virtual void Redo()
        {
            foreach (var item in this.Items)
                item.Redo();
        }
    }
}
