using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Replaces the whole geometry of a model by another state; undo puts the previous geometry back
    /// </summary>
    public class ModelCompleteStateUndoItem : IUndoItem
    {
        private readonly GeometryModel model;
        private readonly GeometryModelData newState;
        private GeometryModelData oldState;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="newState">The geometry that replaces the model's current geometry</param>
        public ModelCompleteStateUndoItem(GeometryModelData newState, GeometryModel model)
        {
            this.newState = newState ?? throw new ArgumentNullException(nameof(newState));
            this.model = model ?? throw new ArgumentNullException(nameof(model));
        }

        /// <summary>
        /// Replaces the model's geometry by the new state
        /// </summary>
        public UndoExecutionResult Execute()
        {
            oldState = model.Geometry;
            model.Geometry = newState;
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Puts the previous geometry back
        /// </summary>
        public void Undo()
        {
            model.Geometry = oldState;
        }

        /// <summary>
        /// Applies the new state again
        /// </summary>
        public void Redo()
        {
            model.Geometry = newState;
        }
    }
}
