using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.UndoRedo;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms for layers
    /// </summary>
    public static class LayerAlgorithms
    {
        /// <summary>
        /// Deletes a layer with its child layers and all their geometry. Geometry on other layers that is built on the deleted
        /// geometry is deleted as well, except faces that only lose a hole. Geo references of deleted vertices are removed.
        /// The deletion is carried out at once.
        /// </summary>
        /// <param name="layer">The layer to delete</param>
        /// <returns>Undo steps for the deletion (executing them does nothing, undoing them restores the layer)</returns>
        public static List<IUndoItem> DeleteLayerAndContent(Layer layer)
        {
            var model = layer.Model;
            var undoItems = new List<IUndoItem>();

            model.StartBatchOperation();

            var toDelete = new List<BaseGeometry>();
            var lookup = new HashSet<BaseGeometry>();
            foreach (var g in layer.AllElements().ToList())
                if (lookup.Add(g))
                    toDelete.Add(g);

            // Add everything built on the deleted geometry
            for (int i = 0; i < toDelete.Count; i++)
            {
                var g = toDelete[i];
                IEnumerable<BaseGeometry> dependents;
                switch (g)
                {
                    case Vertex v:
                        dependents = v.Edges.Cast<BaseGeometry>().Concat(v.ProxyGeometries);
                        break;
                    case Edge e:
                        dependents = e.PEdges.Select(x => x.Parent);
                        break;
                    case EdgeLoop l:
                        // Faces that only use the loop as a hole keep existing
                        dependents = l.Faces.Where(f => f.Boundary == l);
                        break;
                    case Face f:
                        dependents = f.PFaces.Select(x => x.Volume);
                        break;
                    default:
                        dependents = Enumerable.Empty<BaseGeometry>();
                        break;
                }
                foreach (var d in dependents)
                    if (lookup.Add(d))
                        toDelete.Add(d);
            }

            // Surviving faces lose deleted holes
            foreach (var loop in toDelete.OfType<EdgeLoop>())
            {
                foreach (var face in loop.Faces.Where(f => f.Holes.Contains(loop) && !lookup.Contains(f)).ToList())
                {
                    var item = new HoleRemoveUndoItem(face, loop);
                    item.Execute();
                    undoItems.Add(item);
                }
            }

            foreach (var g in toDelete)
                g.RemoveFromModel();
            undoItems.Add(new GeometryRemoveUndoItem(toDelete, model));

            foreach (var geoRef in model.GeoReferences.Where(x => lookup.Contains(x.Vertex)).ToList())
            {
                var item = CollectionUndoItem.Remove(model.GeoReferences, geoRef);
                item.Execute();
                undoItems.Add(new ExecutedUndoItem(item));
            }

            var collection = layer.Parent != null ? layer.Parent.Layers : model.Layers;
            var removeLayer = CollectionUndoItem.Remove(collection, layer);
            removeLayer.Execute();
            undoItems.Add(new ExecutedUndoItem(removeLayer));

            model.EndBatchOperation();
            return undoItems;
        }
    }
}
