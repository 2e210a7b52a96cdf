using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.ObjectModel;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Moves a layer to a position in the layer list of a parent (which may be another parent than the current one)
    /// </summary>
    public class LayerReorderUndoItem : IUndoItem
    {
        private readonly Layer layer;
        private readonly Layer oldParent;
        private readonly Layer newParent;
        private readonly int newPos;

        /// <summary>
        /// The position of the layer in the list of its old parent (top-level list when the parent is null)
        /// </summary>
        public int OldPos { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="oldParent">The current parent (null: top level)</param>
        /// <param name="oldPos">The current position</param>
        /// <param name="newParent">The new parent (null: top level)</param>
        /// <param name="newPos">The target position, counted in the new parent's list before the layer is taken out</param>
        public LayerReorderUndoItem(Layer layer, Layer oldParent, int oldPos, Layer newParent, int newPos)
        {
            this.layer = layer ?? throw new ArgumentNullException(nameof(layer));
            this.oldParent = oldParent;
            this.OldPos = oldPos;
            this.newParent = newParent;
            this.newPos = newPos;
        }

        private ObservableCollection<Layer> Collection(Layer parent) => parent != null ? parent.Layers : layer.Model.Layers;

        /// <summary>
        /// Moves the layer
        /// </summary>
        public UndoExecutionResult Execute()
        {
            Redo();
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Moves the layer back to its old position
        /// </summary>
        public void Undo()
        {
            var source = Collection(oldParent);
            var target = Collection(newParent);
            if (source == target)
            {
                var current = target.IndexOf(layer);
                if (current >= 0 && current != OldPos)
                    target.Move(current, Math.Min(OldPos, target.Count - 1));
            }
            else
            {
                target.Remove(layer);
                source.Insert(Math.Min(OldPos, source.Count), layer);
            }
        }

        /// <summary>
        /// Moves the layer to its new position again
        /// </summary>
        public void Redo()
        {
            var source = Collection(oldParent);
            var target = Collection(newParent);
            if (source == target)
            {
                var current = source.IndexOf(layer);
                // Positions behind the layer shift by one once it is taken out
                var index = newPos > current ? newPos - 1 : newPos;
                index = Math.Max(0, Math.Min(index, source.Count - 1));
                if (current >= 0 && current != index)
                    source.Move(current, index);
            }
            else
            {
                source.Remove(layer);
                target.Insert(Math.Max(0, Math.Min(newPos, target.Count)), layer);
            }
        }
    }
}
