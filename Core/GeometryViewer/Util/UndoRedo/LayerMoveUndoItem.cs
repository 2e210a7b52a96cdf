using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.ObjectModel;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Moves a layer to another parent layer (or to the top level of its model)
    /// </summary>
    public class LayerMoveUndoItem : IUndoItem
    {
        private readonly Layer layer;
        private readonly Layer oldParent;
        private readonly Layer newParent;
        private int oldIndex = -1;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="layer">The layer to move</param>
        /// <param name="oldParent">The current parent (null: top level)</param>
        /// <param name="newParent">The new parent (null: top level)</param>
        public LayerMoveUndoItem(Layer layer, Layer oldParent, Layer newParent)
        {
            this.layer = layer ?? throw new ArgumentNullException(nameof(layer));
            this.oldParent = oldParent;
            this.newParent = newParent;
        }

        private ObservableCollection<Layer> Collection(Layer parent) => parent != null ? parent.Layers : layer.Model.Layers;

        /// <summary>
        /// Moves the layer to the end of the new parent's layers
        /// </summary>
        public UndoExecutionResult Execute()
        {
            if (oldParent == newParent)
                return UndoExecutionResult.NotExecuted;
            Redo();
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Moves the layer back to its old parent and position
        /// </summary>
        public void Undo()
        {
            if (oldParent == newParent)
                return;
            Collection(newParent).Remove(layer);
            var target = Collection(oldParent);
            if (oldIndex >= 0 && oldIndex <= target.Count)
                target.Insert(oldIndex, layer);
            else
                target.Add(layer);
        }

        /// <summary>
        /// Moves the layer to the new parent again
        /// </summary>
        public void Redo()
        {
            if (oldParent == newParent)
                return;
            var source = Collection(oldParent);
            oldIndex = source.IndexOf(layer);
            source.Remove(layer);
            Collection(newParent).Add(layer);
        }
    }
}
