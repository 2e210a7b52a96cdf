using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms that work on a whole <see cref="GeometryModelData"/>
    /// </summary>
    public static class GeometryModelAlgorithms
    {
        /// <summary>
        /// All geometry that changes when the given vertices move: the vertices themselves, their edges, the loops and polylines
        /// using those edges, the faces of those loops, the volumes of those faces and the proxies attached to the vertices.
        /// </summary>
        public static IEnumerable<BaseGeometry> GetAllAffectedGeometries(this IEnumerable<Vertex> vertices)
        {
            var result = new List<BaseGeometry>();
            var lookup = new HashSet<BaseGeometry>();
            foreach (var v in vertices)
                AddDependents(v, result, lookup);
            return result;
        }

        /// <summary>
        /// The geometry itself and all geometry built on it (e.g. for an edge: the edge, its loops and polylines, their faces and
        /// the volumes of those faces)
        /// </summary>
        public static List<BaseGeometry> GetDependentGeometry(BaseGeometry geometry)
        {
            var result = new List<BaseGeometry>();
            AddDependents(geometry, result, new HashSet<BaseGeometry>());
            return result;
        }

        private static void AddDependents(BaseGeometry geometry, List<BaseGeometry> result, HashSet<BaseGeometry> lookup)
        {
            if (!lookup.Add(geometry))
                return;
            result.Add(geometry);

            switch (geometry)
            {
                case Vertex v:
                    foreach (var e in v.Edges)
                        AddDependents(e, result, lookup);
                    foreach (var p in v.ProxyGeometries)
                        AddDependents(p, result, lookup);
                    break;
                case Edge e:
                    foreach (var pe in e.PEdges)
                        AddDependents(pe.Parent, result, lookup);
                    break;
                case EdgeLoop l:
                    foreach (var f in l.Faces)
                        AddDependents(f, result, lookup);
                    break;
                case Face f:
                    foreach (var pf in f.PFaces)
                        AddDependents(pf.Volume, result, lookup);
                    break;
            }
        }

        /// <summary>
        /// Sets the visibility of the model, all its layers (all levels) and all its geometry
        /// </summary>
        /// <param name="isVisible">The new visibility</param>
        public static void SetAllVisibility(GeometryModelData model, bool isVisible)
        {
            model.StartBatchOperation();
            foreach (var l in model.AllLayers())
                l.IsVisible = isVisible;
            foreach (var g in model.Geometries.ToList())
                g.IsVisible = isVisible;
            model.IsVisible = isVisible;
            model.EndBatchOperation();
        }

        /// <summary>
        /// Fills <paramref name="result"/> with the content of <paramref name="newGeometry"/>. Layers and geometry that also exist in
        /// <paramref name="original"/> keep the ids they have there, so that everything connected to those ids (e.g. components)
        /// stays connected: layers are matched by their name path, vertices by position, edges by their vertices, loops and
        /// polylines by their edges, faces by their boundary, volumes by their faces and proxies by vertex and name.
        /// All other elements get ids that <paramref name="original"/> does not use.
        /// </summary>
        /// <param name="original">The model whose ids are kept</param>
        /// <param name="newGeometry">The model whose content is taken</param>
        /// <param name="result">An empty model that receives the content</param>
        public static void UpdateGeometryModelWithExistingIds(GeometryModelData original, GeometryModelData newGeometry, GeometryModelData result)
        {
            if (result.Geometries.Any() || result.Layers.Count > 0)
                throw new ArgumentException("The result model has to be empty", nameof(result));

            // Fresh ids must not collide with ids of the original
            ulong maxId = 0;
            foreach (var g in original.Geometries)
                maxId = Math.Max(maxId, g.Id);
            foreach (var l in original.AllLayers())
                maxId = Math.Max(maxId, l.Id);
            result.ReserveId(maxId);

            // Layers by name path
            var originalLayers = new Dictionary<string, Layer>();
            foreach (var l in original.AllLayers())
            {
                var path = LayerPath(l);
                if (!originalLayers.ContainsKey(path))
                    originalLayers.Add(path, l);
            }

            var geometryIds = new Dictionary<BaseGeometry, ulong>();
            var used = new HashSet<BaseGeometry>();

            // Vertices by position
            var freeVertices = original.Vertices.ToList();
            foreach (var v in newGeometry.Vertices)
            {
                var match = freeVertices.FirstOrDefault(x => (x.Position - v.Position).LengthSquared < 1e-12);
                if (match != null)
                {
                    freeVertices.Remove(match);
                    geometryIds[v] = match.Id;
                    used.Add(match);
                }
            }

            ulong? MatchedId(BaseGeometry g)
            {
                if (geometryIds.TryGetValue(g, out var id))
                    return id;
                return null;
            }

            BaseGeometry Original(BaseGeometry g)
            {
                if (geometryIds.TryGetValue(g, out var id))
                    return original.GeometryFromId(id);
                return null;
            }

            void MatchBy<T>(IEnumerable<T> newElements, IEnumerable<T> originalElements, Func<T, HashSet<BaseGeometry>> parts) where T : BaseGeometry
            {
                var candidates = originalElements.Where(x => !used.Contains(x)).ToList();
                foreach (var n in newElements)
                {
                    var mappedParts = new HashSet<BaseGeometry>(parts(n).Select(Original));
                    if (mappedParts.Contains(null))
                        continue;
                    var match = candidates.FirstOrDefault(x => parts(x).SetEquals(mappedParts));
                    if (match != null)
                    {
                        candidates.Remove(match);
                        used.Add(match);
                        geometryIds[n] = match.Id;
                    }
                }
            }

            MatchBy(newGeometry.Edges, original.Edges, e => new HashSet<BaseGeometry>(e.Vertices));
            MatchBy(newGeometry.EdgeLoops, original.EdgeLoops, l => new HashSet<BaseGeometry>(l.Edges.Select(x => x.Edge)));
            MatchBy(newGeometry.Polylines, original.Polylines, l => new HashSet<BaseGeometry>(l.Edges.Select(x => x.Edge)));
            MatchBy(newGeometry.Faces, original.Faces, f => new HashSet<BaseGeometry> { f.Boundary });
            MatchBy(newGeometry.Volumes, original.Volumes, v => new HashSet<BaseGeometry>(v.Faces.Select(x => x.Face)));

            var freeProxies = original.ProxyGeometries.ToList();
            foreach (var p in newGeometry.ProxyGeometries)
            {
                var vertex = Original(p.Vertex);
                var match = freeProxies.FirstOrDefault(x => x.Vertex == vertex && x.Name == p.Name);
                if (vertex != null && match != null)
                {
                    freeProxies.Remove(match);
                    geometryIds[p] = match.Id;
                }
            }

            CopyContent(newGeometry, result,
                g => MatchedId(g),
                l => originalLayers.TryGetValue(LayerPath(l), out var ol) ? ol.Id : (ulong?)null);
        }

        private static string LayerPath(Layer l)
        {
            var names = new List<string>();
            for (var cur = l; cur != null; cur = cur.Parent)
                names.Insert(0, cur.Name);
            return string.Join("\u001f", names);
        }

        /// <summary>
        /// Copies layers, geometry and geo references of <paramref name="source"/> into <paramref name="target"/>.
        /// </summary>
        /// <param name="source">The model to copy</param>
        /// <param name="target">The model that receives the copies</param>
        /// <param name="geometryId">The id of the copy of a geometry; null (or a null function) keeps the source id, a null result
        /// gives a fresh id</param>
        /// <param name="layerId">The same for layers</param>
        /// <returns>Maps each source geometry to its copy</returns>
        internal static Dictionary<BaseGeometry, BaseGeometry> CopyContent(GeometryModelData source, GeometryModelData target,
            Func<BaseGeometry, ulong?> geometryId, Func<Layer, ulong?> layerId = null)
        {
            // Ids given by the mappings are reserved first, so fresh ids never collide with them
            if (geometryId != null)
                foreach (var g in source.Geometries)
                {
                    var id = geometryId(g);
                    if (id.HasValue) target.ReserveId(id.Value);
                }
            else
                foreach (var g in source.Geometries)
                    target.ReserveId(g.Id);

            foreach (var l in source.AllLayers())
            {
                ulong? id = layerId == null ? l.Id : layerId(l);
                if (id.HasValue) target.ReserveId(id.Value);
            }

            ulong NewId(BaseGeometry g)
            {
                if (geometryId == null)
                    return g.Id;
                return geometryId(g) ?? target.GetFreeId();
            }

            // Layers
            var layerMap = new Dictionary<Layer, Layer>();
            void CopyLayer(Layer l, Layer parent)
            {
                ulong? id = layerId == null ? l.Id : layerId(l);
                var copy = new Layer(id ?? target.GetFreeId(), target, l.Name)
                {
                    IsVisible = l.IsVisible,
                };
                copy.Color = new DerivedColor(l.Color);
                layerMap.Add(l, copy);
                if (parent == null)
                    target.Layers.Add(copy);
                else
                    parent.Layers.Add(copy);
                foreach (var sub in l.Layers)
                    CopyLayer(sub, copy);
            }
            foreach (var l in source.Layers)
                CopyLayer(l, null);

            var map = new Dictionary<BaseGeometry, BaseGeometry>();
            T Map<T>(T g) where T : BaseGeometry => (T)map[g];

            target.StartBatchOperation();

            foreach (var v in source.Vertices)
                map.Add(v, new Vertex(NewId(v), layerMap[v.Layer], v.Name, v.Position));
            foreach (var e in source.Edges)
                map.Add(e, new Edge(NewId(e), layerMap[e.Layer], e.Name, e.Vertices.Select(Map)));
            foreach (var l in source.EdgeLoops)
                map.Add(l, new EdgeLoop(NewId(l), layerMap[l.Layer], l.Name, l.Edges.Select(x => Map(x.Edge))));
            foreach (var p in source.Polylines)
                map.Add(p, new Polyline(NewId(p), layerMap[p.Layer], p.Name, p.Edges.Select(x => Map(x.Edge))));
            foreach (var f in source.Faces)
                map.Add(f, new Face(NewId(f), layerMap[f.Layer], f.Name, Map(f.Boundary), f.Orientation, f.Holes.Select(Map)));
            foreach (var vol in source.Volumes)
                map.Add(vol, new Volume(NewId(vol), layerMap[vol.Layer], vol.Name, vol.Faces.Select(x => Map(x.Face))));
            foreach (var pr in source.ProxyGeometries)
                map.Add(pr, new ProxyGeometry(NewId(pr), layerMap[pr.Layer], pr.Name, Map(pr.Vertex),
                    new List<Point3D>(pr.Positions), new List<Vector3D>(pr.Normals), new List<int>(pr.Indices))
                {
                    Size = pr.Size,
                    Rotation = pr.Rotation,
                });

            foreach (var entry in map)
            {
                var src = entry.Key;
                var copy = entry.Value;
                copy.IsVisible = src.IsVisible;
                copy.Parent = src.Parent;
                if (src.Color.Parent == src.Layer)
                    copy.Color = new DerivedColor(src.Color.LocalColor, copy.Layer, nameof(Layer.Color)) { IsFromParent = src.Color.IsFromParent };
                else
                    copy.Color = new DerivedColor(src.Color.LocalColor) { IsFromParent = false };
            }

            foreach (var gr in source.GeoReferences)
                target.GeoReferences.Add(new GeoReference(Map(gr.Vertex), gr.ReferencePoint));

            target.EndBatchOperation();
            return map;
        }
    }
}
