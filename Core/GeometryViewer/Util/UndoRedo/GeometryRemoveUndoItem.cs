using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Undo step for removing geometry from a model: undo puts it back, redo takes it out again
    /// </summary>
    public class GeometryRemoveUndoItem : IUndoItem
    {
        public List<BaseGeometry> RemovedGeometry { get; }

        /// <summary>
        /// The model the geometry belongs to
        /// </summary>
        public GeometryModelData Model { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="removedGeometry">The geometry (usually already removed)</param>
        public GeometryRemoveUndoItem(IEnumerable<BaseGeometry> removedGeometry, GeometryModelData model)
        {
            this.RemovedGeometry = removedGeometry?.ToList() ?? throw new ArgumentNullException(nameof(removedGeometry));
            this.Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        /// <summary>
        /// Removes the geometry that is still part of the model
        /// </summary>
        public UndoExecutionResult Execute()
        {
            if (RemovedGeometry.All(x => !x.IsInModel))
                return UndoExecutionResult.NotExecuted;

            Redo();
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Puts the geometry back into the model
        /// </summary>
        public void Undo()
        {
            Model.StartBatchOperation();
            foreach (var g in RemovedGeometry)
                g.AddToModel();
            Model.EndBatchOperation();
        }

        /// <summary>
        /// Takes the geometry out of the model
        /// </summary>
        public void Redo()
        {
            Model.StartBatchOperation();
            foreach (var g in RemovedGeometry)
                g.RemoveFromModel();
            Model.EndBatchOperation();
        }
    }
}
