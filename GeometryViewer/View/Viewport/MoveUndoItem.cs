/*
 * Records a translation of a set of vertices so it can be reapplied or reverted: the dictionary
 * holds each vertex's position before the move, and Redo and Undo compute every new position from
 * it. Both methods wrap the writes in batch operations on every distinct model touched.
 */
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    public class MoveUndoItem : IUndoItem
    {
        private Dictionary<Vertex, Point3D> originalPosition;
        private Vector3D moveVector;

        public MoveUndoItem(Dictionary<Vertex, Point3D> originalPosition, Vector3D moveVector)
        {
            this.originalPosition = originalPosition;
            this.moveVector = moveVector;
        }

        public UndoExecutionResult Execute()
        {
            return UndoExecutionResult.NotExecuted;
        }

        public void Redo()
        {
            if (originalPosition.Count > 0)
            {
                // Each model is collected once so its batch is opened and closed exactly once,
                // however many of its vertices move.
                var modelsInvolved = originalPosition.Select(x => x.Key.ModelGeometry).Distinct().ToList();
                modelsInvolved.ForEach(x => x.StartBatchOperation());

                foreach (var kvp in originalPosition)
                {
                    // Computed from the stored original rather than the current position, so
                    // repeated Redo calls do not accumulate; e.g. original (1,0,0) with move
                    // (0,2,0) always gives (1,2,0).
                    kvp.Key.Position = kvp.Value + moveVector;
                }
                modelsInvolved.ForEach(x => x.EndBatchOperation());
            }
        }

        public void Undo()
        {
            if (originalPosition.Count > 0)
            {
                var modelsInvolved = originalPosition.Select(x => x.Key.ModelGeometry).Distinct().ToList();
                modelsInvolved.ForEach(x => x.StartBatchOperation());

                foreach (var kvp in originalPosition)
                {
                    kvp.Key.Position = kvp.Value;
                }
                modelsInvolved.ForEach(x => x.EndBatchOperation());
            }
        }
    }
}
