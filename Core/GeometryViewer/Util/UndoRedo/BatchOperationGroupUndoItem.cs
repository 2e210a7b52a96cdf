using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// A group of undo steps that is carried out inside one batch operation of a model, so the model reports the changes once
    /// </summary>
    public class BatchOperationGroupUndoItem : GroupUndoItem
    {
        public GeometryModelData Model { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="items">The steps</param>
        public BatchOperationGroupUndoItem(GeometryModelData model, IEnumerable<IUndoItem> items) : base(items)
        {
            this.Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        /// <inheritdoc />
        public override UndoExecutionResult Execute()
        {
            Model.StartBatchOperation();
            try
            {
                return base.Execute();
            }
            finally
            {
                Model.EndBatchOperation();
            }
        }

        /// <inheritdoc />
        public override void Undo()
        {
            Model.StartBatchOperation();
            try
            {
                base.Undo();
            }
            finally
            {
                Model.EndBatchOperation();
            }
        }

        /// <inheritdoc />
        public override void Redo()
        {
            Model.StartBatchOperation();
            try
            {
                base.Redo();
            }
            finally
            {
                Model.EndBatchOperation();
            }
        }
    }
}
