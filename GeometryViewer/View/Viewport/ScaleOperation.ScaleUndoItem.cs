/*
 * Records a scale of vertices and their proxy geometries so that it can be reverted and reapplied.
 * It keeps each vertex's position and each proxy's size from before the scale. Undo writes those
 * values back. Redo recomputes the scaled values from the same stored originals through the
 * ScaleOperation helpers, so repeating undo and redo does not compound the scale. Position writes
 * are wrapped in batch operations on each model geometry involved.
 */
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    public class ScaleUndoItem : IUndoItem
    {
        private Dictionary<Vertex, Point3D> originalPosition;
        /// <summary>
        /// Per vertex, proxy sizes in the same order as that vertex's ProxyGeometries list. Both
        /// loops read this list by that index, so it needs at least as many entries as the vertex
        /// has proxies.
        /// </summary>
        private Dictionary<Vertex, IList<Vector3D>> originalProxySizes;
        private GeometryTransformRange transformRange;
        Vector3D scalingFactor;
        Point3D referencePoint;
        Vector3D localX, localY, localZ;
         

        public ScaleUndoItem(Dictionary<Vertex, Point3D> originalPosition, GeometryTransformRange transformRange, Dictionary<Vertex, IList<Vector3D>> originalProxySizes, Point3D referencePoint, Vector3D scalingFactor,
            Vector3D localX, Vector3D localY, Vector3D localZ)
        {
            this.originalPosition = originalPosition;
            this.transformRange = transformRange;
            this.originalProxySizes = originalProxySizes;
            this.referencePoint = referencePoint;
            this.scalingFactor = scalingFactor;
            this.localX = localX;
            this.localY = localY;
            this.localZ = localZ;
        }


        /// <summary>
        /// Reports success without changing any geometry.
        /// </summary>
        public UndoExecutionResult Execute()
        {
            return UndoExecutionResult.Success;
        }

        public void Redo()
        {
            if (originalPosition.Count > 0)
            {
                // Distinct lets each model geometry start and end its batch once, however many of
                // its vertices are moved.
                var modelGeometries = originalPosition.Keys.Select(x => x.ModelGeometry).Distinct().ToList();
                modelGeometries.ForEach(x => x.StartBatchOperation());


                foreach (var entry in originalPosition)
                {
                    // Scaling starts from the stored original rather than the current position, so
                    // every Redo gives the same result.
                    entry.Key.Position = ScaleOperation.ScaleInCoordSystem(entry.Value, scalingFactor, referencePoint, localX, localY, localZ);
                }
                modelGeometries.ForEach(x => x.EndBatchOperation());
            }

            // With NoProxy, proxy sizes are left untouched even if originalProxySizes holds
            // entries.
            if (transformRange != GeometryTransformRange.NoProxy)
            {
                foreach (var sizeMemento in originalProxySizes)
                {
                    for (int i = 0; i < sizeMemento.Key.ProxyGeometries.Count; i++)
                    {
                        var proxy = sizeMemento.Key.ProxyGeometries[i];
                        var size = sizeMemento.Value[i];

                        proxy.Size = ScaleOperation.ScaledProxySize(size, scalingFactor);
                    }
                }
            }
        }

        public void Undo()
        {
            if (originalPosition.Count > 0)
            {
                var modelGeometries = originalPosition.Keys.Select(x => x.ModelGeometry).Distinct().ToList();
                modelGeometries.ForEach(x => x.StartBatchOperation());

                foreach (var entry in originalPosition)
                {
                    entry.Key.Position = entry.Value;
                }
                modelGeometries.ForEach(x => x.EndBatchOperation());
            }

            if (transformRange != GeometryTransformRange.NoProxy)
            {
                foreach (var sizeMemento in originalProxySizes)
                {
                    for (int i = 0; i < sizeMemento.Key.ProxyGeometries.Count; i++)
                    {
                        var proxy = sizeMemento.Key.ProxyGeometries[i];
                        var size = sizeMemento.Value[i];
                        // Restores the size exactly as stored, without reversing the scaling
                        // factor.
                        proxy.Size = size;
                    }
                }
            }
        }
    }
}
