using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Undo entry for a rotation: every vertex is stored with its position before the rotation, every proxy geometry
    /// of these vertices with its rotation before the rotation, plus the rotation itself (reference point, axis and
    /// angle).
    /// </summary>
    public class RotateUndoItem : IUndoItem
    {
        private Dictionary<Vertex, Point3D> originalPosition;
        private GeometryTransformRange transformRange;
        private Dictionary<Vertex, IList<Quaternion>> originalProxyRotations;
        private Point3D referencePoint;
        private double angleInDeg;
        private Vector3D rotationAxis;

        /// <summary>
        /// Creates a new undo entry for a rotation that has already been applied
        /// </summary>
        /// <param name="originalPosition">The positions of the vertices before the rotation</param>
        /// <param name="transformRange">Whether proxy geometries have been rotated as well</param>
        /// <param name="originalProxyRotations">The rotations of the proxies (in the order of the vertex' proxy list)
        /// before the rotation. Vertices without proxies have no entry</param>
        /// <param name="referencePoint">The center of the rotation</param>
        /// <param name="angleInDeg">The angle in degrees</param>
        public RotateUndoItem(Dictionary<Vertex, Point3D> originalPosition, GeometryTransformRange transformRange,
            Dictionary<Vertex, IList<Quaternion>> originalProxyRotations, Point3D referencePoint, double angleInDeg, Vector3D rotationAxis)
        {
            this.originalPosition = originalPosition;
            this.transformRange = transformRange;
            this.originalProxyRotations = originalProxyRotations;
            this.referencePoint = referencePoint;
            this.angleInDeg = angleInDeg;
            this.rotationAxis = rotationAxis;
        }

        /// <summary>
        /// The rotation has already been applied when the item is registered
        /// </summary>
        public UndoExecutionResult Execute()
        {
            return UndoExecutionResult.NotExecuted;
        }

        /// <summary>
        /// Rotates the stored start positions (and proxy rotations) again
        /// </summary>
        public void Redo()
        {
            if (originalPosition.Count > 0)
            {
                var modelsInvolved = originalPosition.Select(x => x.Key.ModelGeometry).Distinct().ToList();
                modelsInvolved.ForEach(x => x.StartBatchOperation());

                foreach (var kvp in originalPosition)
                    kvp.Key.Position = RotateOperation.RotateAround(kvp.Value, referencePoint, rotationAxis, angleInDeg);

                modelsInvolved.ForEach(x => x.EndBatchOperation());
            }

            if (transformRange != GeometryTransformRange.NoProxy)
            {
                foreach (var entry in originalProxyRotations)
                {
                    for (int i = 0; i < entry.Key.ProxyGeometries.Count && i < entry.Value.Count; i++)
                        entry.Key.ProxyGeometries[i].Rotation = RotateOperation.ComputeProxyRotation(entry.Value[i], rotationAxis, angleInDeg);
                }
            }
        }

        /// <summary>
        /// Writes back the stored start positions and proxy rotations
        /// </summary>
        public void Undo()
        {
            if (originalPosition.Count > 0)
            {
                var modelsInvolved = originalPosition.Select(x => x.Key.ModelGeometry).Distinct().ToList();
                modelsInvolved.ForEach(x => x.StartBatchOperation());

                foreach (var kvp in originalPosition)
                    kvp.Key.Position = kvp.Value;

                modelsInvolved.ForEach(x => x.EndBatchOperation());
            }

            if (transformRange != GeometryTransformRange.NoProxy)
            {
                foreach (var entry in originalProxyRotations)
                {
                    for (int i = 0; i < entry.Key.ProxyGeometries.Count && i < entry.Value.Count; i++)
                        entry.Key.ProxyGeometries[i].Rotation = entry.Value[i];
                }
            }
        }
    }
}
