using System;
using System.Collections.Generic;

namespace SIMULTAN.Util.UndoRedo
{
    /// <summary>
    /// Creates steps that add, insert or remove an element of a list
    /// </summary>
    public static class CollectionUndoItem
    {
        /// <summary>
        /// A step that appends an element to a list
        /// </summary>
        /// <param name="collection">The list</param>
        /// <param name="item">The element</param>
        /// <returns>The step. The element is added when the step is executed</returns>
        public static CollectionUndoItem<T> Add<T>(IList<T> collection, T item)
        {
            return new CollectionUndoItem<T>(collection, item, CollectionUndoItem<T>.Operation.Add, -1);
        }

        /// <summary>
        /// A step that inserts an element into a list
        /// </summary>
        /// <param name="collection">The list</param>
        /// <param name="item">The element</param>
        /// <param name="index">The position of the element after the insert</param>
        /// <returns>The step. The element is inserted when the step is executed</returns>
        public static CollectionUndoItem<T> Insert<T>(IList<T> collection, T item, int index)
        {
            return new CollectionUndoItem<T>(collection, item, CollectionUndoItem<T>.Operation.Insert, index);
        }

        /// <summary>
        /// A step that removes an element from a list. Undo puts it back at the position it had when the step was executed.
        /// </summary>
        /// <param name="collection">The list</param>
        /// <param name="item">The element</param>
        /// <returns>The step. The element is removed when the step is executed</returns>
        public static CollectionUndoItem<T> Remove<T>(IList<T> collection, T item)
        {
            return new CollectionUndoItem<T>(collection, item, CollectionUndoItem<T>.Operation.Remove, -1);
        }
    }

    /// <summary>
    /// A step that adds, inserts or removes one element of a list. Created by the methods of <see cref="CollectionUndoItem"/>.
    /// </summary>
    public class CollectionUndoItem<T> : IUndoItem
    {
        /// <summary>
        /// The kind of change
        /// </summary>
        public enum Operation
        {
            /// <summary>
            /// Append the element
            /// </summary>
            Add,
            /// <summary>
            /// Insert the element at a position
            /// </summary>
            Insert,
            /// <summary>
            /// Remove the element
            /// </summary>
            Remove,
        }

        private readonly IList<T> collection;
        private readonly T item;
        private readonly Operation operation;
        // For Insert the requested position, otherwise the position the element had/got when the step was executed
        private int index;

        internal CollectionUndoItem(IList<T> collection, T item, Operation operation, int index)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            this.collection = collection;
            this.item = item;
            this.operation = operation;
            this.index = index;
        }

        /// <inheritdoc/>
        public UndoExecutionResult Execute()
        {
            Apply();
            return UndoExecutionResult.Success;
        }

        /// <inheritdoc/>
        public void Redo()
        {
            Apply();
        }

        /// <inheritdoc/>
        public void Undo()
        {
            switch (this.operation)
            {
                case Operation.Add:
                case Operation.Insert:
                    this.collection.Remove(this.item);
                    break;
                case Operation.Remove:
                    if (this.index >= 0 && this.index <= this.collection.Count)
                        this.collection.Insert(this.index, this.item);
                    else
                        this.collection.Add(this.item);
                    break;
            }
        }

        private void Apply()
        {
            switch (this.operation)
            {
                case Operation.Add:
                    this.collection.Add(this.item);
                    break;
                case Operation.Insert:
                    this.collection.Insert(Math.Min(this.index, this.collection.Count), this.item);
                    break;
                case Operation.Remove:
                    this.index = this.collection.IndexOf(this.item);
                    if (this.index >= 0)
                        this.collection.RemoveAt(this.index);
                    break;
            }
        }
    }
}
