using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Undo step for geometry that has already been added to a model: undo takes it out again, redo puts it back
    /// </summary>
    public class GeometryAddUndoItem : IUndoItem
    {
        /// <summary>
        /// The added geometry. May be changed as long as the step is recorded (e.g. when the user keeps or drops parts of it).
        /// </summary>
        public List<BaseGeometry> CreatedGeometry { get; }

        /// <summary>
        /// The model the geometry was added to
        /// </summary>
        public GeometryModelData Model { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="createdGeometry">The geometry that has been added</param>
        /// <param name="model">The model it was added to</param>
        public GeometryAddUndoItem(IEnumerable<BaseGeometry> createdGeometry, GeometryModelData model)
        {
            this.CreatedGeometry = createdGeometry?.ToList() ?? throw new ArgumentNullException(nameof(createdGeometry));
            this.Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        /// <summary>
        /// The geometry is already part of the model, nothing is done
        /// </summary>
        public UndoExecutionResult Execute()
        {
            return UndoExecutionResult.NotExecuted;
        }

        /// <summary>
        /// Takes the geometry out of the model
        /// </summary>
        public void Undo()
        {
            Model.StartBatchOperation();
            foreach (var g in Enumerable.Reverse(CreatedGeometry))
                g.RemoveFromModel();
            Model.EndBatchOperation();
        }

        /// <summary>
        /// Puts the geometry back into the model
        /// </summary>
        public void Redo()
        {
            Model.StartBatchOperation();
            foreach (var g in CreatedGeometry)
                g.AddToModel();
            Model.EndBatchOperation();
        }
    }
}
