/*
 * Builds and refreshes the viewport buffers that draw a geometry model. ConvertEmpty creates four
 * render models with empty buffers: points, lines, a transparent face mesh and an opaque face
 * mesh. The UpdateModel overloads then refill those buffers from the model's vertices, edges,
 * faces or proxy geometry. Each refill clears and reuses the existing collections, writes base
 * colors, then overwrites colors for selected items and the active item. It sets DataContext to
 * the source objects in primitive order and finally reassigns every collection through null so the
 * geometry picks up the new contents. Face refills use a triangulation cache that is recomputed
 * either for all faces or only for the invalidated ones.
 */
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.Rendering;
using GeometryViewer.View.Viewport;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Color = System.Windows.Media.Color;
using MeshGeometry3D = HelixToolkit.Wpf.SharpDX.MeshGeometry3D;

namespace GeometryViewer.Algorithms.Converter
{
    /// <summary>
    /// Stateless helper: every method works only on the render models, collections and cache passed
    /// in, so callers own all buffers and the triangulation cache.
    /// </summary>
    public static class GeometryToMeshConverter
    {
        /// <summary>
        /// Every created model gets Tag = model so a render object can be traced back to its
        /// GeometryModel; DataContext stays null until an UpdateModel call fills it with source
        /// objects.
        /// </summary>
        public static RenderingGeometry ConvertEmpty(Model.GeometryModel model)
        {
            var pointGeom = new PointGeometry3D
            {
                Positions = new Vector3Collection(),
                Colors = new Color4Collection(),
                IsDynamic = true
            };
            // The depth bias lets vertex points draw in front of edges and faces lying at the same
            // depth.
            var pointModel = new PointGeometryModel3D()
            {
                Geometry = pointGeom,
                Size = new Size(9, 9),
                Color = Color.FromArgb(255, 255, 255, 255),
                DepthBias = 5,
                DataContext = null,
                Tag = model,
            };

            var edgeGeom = new LineGeometry3D()
            {
                Positions = new Vector3Collection(),
                Colors = new Color4Collection(),
                Indices = new IntCollection(),
                IsDynamic = true
            };
            var lineModel = new LineGeometryModel3D()
            {
                Geometry = edgeGeom,
                Transform = new TranslateTransform3D(0, 0, 0),
                Color = Color.FromArgb(255, 255, 255, 255),
                DataContext = null,
                Tag = model
            };


            // Back-face mesh: unlike the front face mesh below, it is marked transparent and its
            // geometry is dynamic; both start with white diffuse and no specular so the per-vertex
            // colors decide the shade.
            var faceBackGeom = new MeshGeometry3D()
            {
                Positions = new Vector3Collection(),
                Colors = new Color4Collection(),
                Indices = new IntCollection(),
                Normals = new Vector3Collection(),
                IsDynamic = true
            };
            var faceBackModel = new CustomMeshModel3D()
            {
                Geometry = faceBackGeom,
                Transform = new TranslateTransform3D(0, 0, 0),
                Material = new PhongMaterial()
                {
                    SpecularColor = new SharpDX.Color4(0, 0, 0, 0),
                    DiffuseColor = new SharpDX.Color4(1, 1, 1, 1),
                },
                DataContext = null,
                IsTransparent = true,
                Tag = model
            };


            var faceGeom = new MeshGeometry3D()
            {
                Positions = new Vector3Collection(),
                Colors = new Color4Collection(),
                Indices = new IntCollection(),
                Normals = new Vector3Collection()
            };
            var faceModel = new CustomMeshModel3D()
            {
                Geometry = faceGeom,
                Transform = new TranslateTransform3D(0, 0, 0),
                Material = new PhongMaterial()
                {
                    SpecularColor = new SharpDX.Color4(0, 0, 0, 0),
                    DiffuseColor = new SharpDX.Color4(1, 1, 1, 1),

                },
                DataContext = null,
                IsTransparent = false,
                Tag = model
            };

            // The argument order (points, lines, back faces, faces) is what the RenderingGeometry
            // constructor receives.
            return new RenderingGeometry(model, pointModel, lineModel, faceBackModel, faceModel);
        }


        /// <summary>
        /// Refills the point buffer with one point per visible vertex, then recolors selected and
        /// active vertices; positions and colors stay index-aligned throughout.
        /// </summary>
        public static void UpdateModel(PointGeometryModel3D mesh, IEnumerable<Vertex> vertices, GeometrySelectionModel selectionModel)
        {
            var visibleVertices = new List<Vertex>();
            var positions = mesh.Geometry.Positions;
            var colors = mesh.Geometry.Colors;
            positions.Clear();
            colors.Clear();

            // Maps each drawn vertex to its slot in positions/colors, so selection lookups can
            // find the color to replace.
            var dict = new Dictionary<Vertex, int>();

            // Slot counter for visible vertices only: for A visible, B hidden, C visible, A gets 0
            // and C gets 1.
            int i = 0;

            foreach (var v in vertices)
            {
                if (v.IsActuallyVisible)
                {
                    positions.Add(v.Position.ToVector3NoInfOrNan());
                    colors.Add(v.Color.Color.ToColor4());
                    // Dictionary.Add throws if the same vertex appears twice in the input.
                    dict.Add(v, i);
                    visibleVertices.Add(v);
                    i += 1;
                }
            }

            // Selected vertices that are hidden were never added to dict and are skipped.
            foreach (var s in selectionModel.SelectedGeometry.Where(x => x is Vertex))
            {
                if (dict.ContainsKey((Vertex)s))
                {
                    colors[dict[(Vertex)s]] = SelectionColor();
                }
            }

            if (selectionModel.ActiveGeometry is Vertex && dict.ContainsKey((Vertex)selectionModel.ActiveGeometry))
            {
                colors[dict[(Vertex)selectionModel.ActiveGeometry]] = SelectionColor();
            }

            //HACK Update mesh.DataContext
            mesh.DataContext = visibleVertices.ToArray();

            // Assigning null before the same collection makes the property actually change, so the
            // geometry sees the refilled buffers.
            mesh.Geometry.Colors = null;
            mesh.Geometry.Colors = colors;

            mesh.Geometry.Positions = null;
            mesh.Geometry.Positions = positions;
        }


        /// <summary>
        /// Refills the line buffer with two positions, two colors and two indices per visible edge,
        /// then recolors selected edges and the active edge.
        /// </summary>
        public static void UpdateModel(LineGeometryModel3D mesh, IEnumerable<Edge> edges, GeometrySelectionModel selectionModel)
        {
            var visibleEdges = new List<Edge>();
            var lineGeom = (LineGeometry3D)mesh.Geometry;
            var positions = lineGeom.Positions;
            var colors = lineGeom.Colors;
            var indices = lineGeom.Indices;
            positions.Clear();
            colors.Clear();
            indices.Clear();

            var dict = new Dictionary<Edge, int>();

            // Position index of the current edge's first endpoint; the third visible edge uses
            // positions 4 and 5 and indices 4, 5.
            int litTriInd = 0;

            foreach (var e in edges)
            {
                if (e.IsActuallyVisible)
                {
                    visibleEdges.Add(e);
                    positions.Add(e.Vertices[0].Position.ToVector3NoInfOrNan());
                    positions.Add(e.Vertices[1].Position.ToVector3NoInfOrNan());

                    Color4 color = SharpDX.Color.Transparent;
                    if (e.IsActuallyVisible)
                    {
                        color = EdgeColor(e);
                    }
                    colors.Add(color);
                    colors.Add(color);

                    // Indices refer to positions, so each edge is a segment from its own endpoint
                    // pair.
                    indices.Add(litTriInd); //indices are vertice indexes ! 
                    indices.Add(litTriInd + 1);

                    // Only the first endpoint's index is stored; the second endpoint's color is at
                    // that index plus one.
                    dict.Add(e, litTriInd);
                    litTriInd += 2;
                }
            }

            foreach (var s in selectionModel.SelectedGeometry.Where(x => x is Edge && x.IsActuallyVisible))
            {
                var edge = (Edge)s;
                if (dict.ContainsKey(edge))
                {
                    colors[dict[edge]] = SelectionColor();
                    colors[dict[edge] + 1] = SelectionColor();
                }
            }

            // Runs after the selection loop, so the active edge's color wins over the selection
            // color.
            if (selectionModel.ActiveGeometry is Edge && dict.ContainsKey((Edge)selectionModel.ActiveGeometry))
            {
                colors[dict[(Edge)selectionModel.ActiveGeometry]] = ActiveColor();
                colors[dict[(Edge)selectionModel.ActiveGeometry] + 1] = ActiveColor();
            }

            //HACK Update mesh.DataContext
            mesh.DataContext = visibleEdges.ToArray();

            // Indices, positions and colors are all reassigned after filling, so the geometry
            // never receives a half-built set.
            lineGeom.Indices = null;
            lineGeom.Indices = indices;

            lineGeom.Positions = null;
            lineGeom.Positions = positions;

            lineGeom.Colors = null;
            lineGeom.Colors = colors;
        }

        /// <summary>
        /// Picks an edge's display color by precedence. An edge with no pedges uses its own color.
        /// Otherwise it takes the color of the volume of the first pface on a face reached through
        /// the edge's loop, or that face's own color if it has no pfaces. It falls back to the edge
        /// color when no loop or face exists.
        /// </summary>
        private static Color4 EdgeColor(Edge edge)
        {
            //Color for boundaries
            if (edge.PEdges.Count == 0)
            {
                return edge.Color.Color.ToColor4();
            }

            // Get the first outer pedge
            var outerPE = edge.PEdges.FirstOrDefault(pe =>
                pe.Parent is EdgeLoop && ((EdgeLoop)pe.Parent).Faces.Any(f => f.Boundary == pe.Parent));
            // No pedge lies on a face's outer boundary, so any pedge whose parent is an edge loop
            // is accepted.
            if (outerPE == null)
            {
                outerPE = edge.PEdges.FirstOrDefault(pe => pe.Parent is EdgeLoop);
            }

            //Color for edges without pedges in edge loops
            if (outerPE == null)
            {
                return edge.Color.Color.ToColor4();
            }

            //Find a face that is also on the outer boundary
            var face = ((EdgeLoop)outerPE.Parent).Faces.FirstOrDefault(f => f.Boundary == outerPE.Parent);

            //If this is not possible we take the first face
            if (face == null)
            {
                // The loop is a hole of some face rather than its boundary, so the first face
                // using the loop is taken.
                face = ((EdgeLoop)outerPE.Parent).Faces.FirstOrDefault();
            }

            if (face == null)
            {
                return edge.Color.Color.ToColor4();
            }

            //Color for faces without pfaces
            if (face.PFaces.Count == 0)
            {
                return face.Color.Color.ToColor4();
            }

            //Take the volume of the first pface
            return face.PFaces[0].Volume.Color.Color.ToColor4();
        }

        /// <summary>
        /// Two phases: first refresh cached triangulations, then rebuild the mesh buffers from the
        /// cache for visible faces and apply selection colors.
        /// </summary>
        public static void UpdateModel(MeshGeometryModel3D mesh, IEnumerable<Face> faces, GeometrySelectionModel selectionModel, GeometryConversionCache<Face> cache, IEnumerable<BaseGeometry> invalidatedGeomtry = null)
        {
            // Materialized once because the faces are walked again when building the buffers.
            var facesArray = faces.ToArray();

            //create missing triangulations
            if (invalidatedGeomtry == null)
            {
                // With no invalidation list, every given face is triangulated again; cache entries
                // for faces outside this list are left in place.
                foreach (var f in facesArray)
                {
                    (var pos, _, var indices) = Algorithms.Geometric.FaceAlgorithms.Triangulate(f, GeometricOrientation.Forward);
                    // The cache stores positions (with infinity and NaN handled by
                    // ToVector3NoInfOrNan), the triangle indices and one normal shared by all of
                    // the face's vertices.
                    cache.TriangulationCache[f] = (pos.Select(x => x.ToVector3NoInfOrNan()).ToList(), indices, f.Normal.ToVector3());
                }
            }
            else
            {
                // Only Face entries of the invalidation list are retriangulated; other geometry
                // types are ignored.
                foreach (var geom in invalidatedGeomtry)
                {
                    if (geom is Face)
                    {
                        var f = (Model.Geometry.Face)geom;
                        (var pos, _, var indices) = Algorithms.Geometric.FaceAlgorithms.Triangulate(f, GeometricOrientation.Forward);
                        cache.TriangulationCache[f] = (pos.Select(x => x.ToVector3NoInfOrNan()).ToList(), indices, f.Normal.ToVector3());
                    }
                }
            }



            //copy vertex/index data to mesh
            var faceGeom = (MeshGeometry3D)mesh.Geometry;
            var positions = faceGeom.Positions;
            var inds = faceGeom.Indices;
            var colors = faceGeom.Colors;
            var normals = faceGeom.Normals;

            positions.Clear();
            inds.Clear();
            colors.Clear();
            normals.Clear();

            List<Face> displayedFaces = new List<Face>();

            //HACK Update mesh.DataContext
            mesh.DataContext = displayedFaces;

            // Face to (first vertex index in positions, vertex count), used later to recolor a
            // face's vertices in place.
            var indexMap = new Dictionary<Face, (int indexStart, int count)>();

            foreach (var f in facesArray)
            {
                // A visible face with no cache entry is not drawn at all.
                if (f.IsActuallyVisible && cache.TriangulationCache.ContainsKey(f))
                {
                    var cacheData = cache.TriangulationCache[f];
                    // The face's local indices are shifted by the vertices already present: if the
                    // first face added 4 vertices, the second face's indices 0,1,2 become 4,5,6.
                    int indOffset = positions.Count;

                    positions.AddRange(cacheData.vertices);
                    inds.AddRange(cacheData.indices.Select(x => x + indOffset));

                    for (int i = 0; i < cacheData.vertices.Count; i++)
                    {
                        var c = FaceColor(f);
                        // Base face color at alpha 0.4, so unselected faces are drawn translucent.
                        colors.Add(new Color4(c.Red, c.Green, c.Blue, 0.4f));
                        normals.Add(cacheData.normal);
                    }

                    // One DataContext entry per triangle, so a hit triangle's index gives its
                    // Face; 6 indices add 2 entries.
                    for (int i = 0; i < cacheData.indices.Count; i += 3) //we create one model face entry per triangle
                    {
                        displayedFaces.Add(f);
                    }

                    // Dictionary.Add throws if the same face is listed twice.
                    indexMap.Add(f, (indOffset, cacheData.vertices.Count));
                }
            }

            // A selected face is recolored alone. A selected volume recolors each of its faces
            // together with the faces filling their holes.
            foreach (var s in selectionModel.SelectedGeometry.Where(x => (x is Face || x is Volume) && x.IsActuallyVisible))
            {
                var face = s as Face;
                if (face != null)
                {
                    SetFaceColor(face, false, SelectionColor(), indexMap, colors, normals);
                }
                else if (s is Volume)
                {
                    foreach (var f in ((Volume)s).Faces)
                    {
                        SetFaceColor(f.Face, true, SelectionColor(), indexMap, colors, normals);
                    }
                }
            }
            // Applied after the selection pass so the active color overrides the selection color
            // on shared faces.
            if (selectionModel.ActiveGeometry != null && selectionModel.ActiveGeometry.IsActuallyVisible)
            {
                var face = selectionModel.ActiveGeometry as Face;
                if (face != null)
                {
                    SetFaceColor(face, false, ActiveColor(), indexMap, colors, normals);
                }
                else if (selectionModel.ActiveGeometry is Volume)
                {
                    foreach (var f in ((Volume)selectionModel.ActiveGeometry).Faces)
                    {
                        SetFaceColor(f.Face, true, ActiveColor(), indexMap, colors, normals);
                    }
                }
            }

            faceGeom.Positions = null;
            faceGeom.Positions = positions;

            faceGeom.Colors = null; //HACK
            faceGeom.Colors = colors;

            faceGeom.Normals = null;
            faceGeom.Normals = normals;

            faceGeom.Indices = null;
            faceGeom.Indices = inds;
        }

        /// <summary>
        /// Overwrites the colors of a face's vertices with an opaque highlight and sets their
        /// normals to zero. When setHoleColor is true, it recurses into each face whose boundary is
        /// one of this face's hole loops. Holes are followed even when the face itself is not in
        /// indexMap, and recursion keeps setHoleColor true so nested holes are included.
        /// </summary>
        private static void SetFaceColor(Face face, bool setHoleColor, Color4 color, Dictionary<Face, (int indexStart, int count)> indexMap, Color4Collection colors, Vector3Collection normals)
        {
            if (indexMap.ContainsKey(face))
            {
                var item = indexMap[face];

                for (int i = 0; i < item.count; i++)
                {
                    colors[item.indexStart + i] = color;
                    normals[item.indexStart + i] = SharpDX.Vector3.Zero;
                }
            }

            if (setHoleColor)
            {
                foreach (var hole in face.Holes)
                {
                    var f = hole.Faces.FirstOrDefault(x => x.Boundary == hole);
                    if (f != null)
                    {
                        SetFaceColor(f, true, color, indexMap, colors, normals);
                    }
                }
            }
        }

        /// <summary>
        /// A face without pfaces uses its own color; otherwise it uses the color of the first
        /// pface's volume.
        /// </summary>
        private static Color4 FaceColor(Face face)
        {
            if (face.PFaces.Count == 0)
            {
                return face.Color.Color.ToColor4();
            }
            return face.PFaces[0].Volume.Color.Color.ToColor4();
        }

        /// <summary>
        /// Rebuilds one mesh from all proxy geometries, with no visibility filter: positions are
        /// transformed by each proxy's transformation, and indices are shifted by the vertex count
        /// already written.
        /// </summary>
        public static void UpdateModel(MeshGeometryModel3D mesh, IEnumerable<ProxyGeometry> proxies, GeometrySelectionModel selectionModel)
        {
            //copy vertex/index data to mesh
            var faceGeom = (MeshGeometry3D)mesh.Geometry;
            var positions = faceGeom.Positions;
            var inds = faceGeom.Indices;
            var colors = faceGeom.Colors;
            var normals = faceGeom.Normals;

            positions.Clear();
            inds.Clear();
            colors.Clear();
            normals.Clear();

            //HACK Update mesh.DataContext
            var proxyList = new List<ProxyGeometry>();

            foreach (var proxy in proxies)
            {
                int offset = positions.Count;
                positions.AddRange(proxy.Positions.Select(x => proxy.Transformation.Transform(x).ToVector3NoInfOrNan()));
                normals.AddRange(proxy.Normals.Select(x => x.ToVector3()));

                var color = proxy.Color.Color.ToColor4();
                // A proxy is highlighted when either the proxy or its vertex is selected.
                if (selectionModel.IsSelected(proxy) || selectionModel.IsSelected(proxy.Vertex))
                {
                    color = SelectionColor();
                }
                // Unlike faces, proxies are always opaque: alpha is forced to 1 for every vertex.
                colors.AddRange(Enumerable.Repeat(new Color4(color.Red, color.Green, color.Blue, 1), proxy.Positions.Count));

                inds.AddRange(proxy.Indices.Select(x => x + offset));

                // One DataContext entry per triangle, mirroring the face mesh, so a hit triangle
                // index maps back to its proxy.
                proxyList.AddRange(Enumerable.Repeat(proxy, proxy.Indices.Count / 3));
            }

            mesh.DataContext = proxyList;

            faceGeom.Positions = null;
            faceGeom.Positions = positions;

            faceGeom.Colors = null;
            faceGeom.Colors = colors;

            faceGeom.Normals = null;
            faceGeom.Normals = normals;

            faceGeom.Indices = null;
            faceGeom.Indices = inds;
        }

        /// <summary>
        /// Amber highlight for selected items; alpha defaults to 1 and no caller here passes
        /// another value.
        /// </summary>
        [Obsolete("Use respective colors from resources")]
        private static Color4 SelectionColor(float alpha = 1.0f)
        {
            return new Color4(1.0f, 0.75f, 0.0f, alpha);
        }

        /// <summary>
        /// Deeper orange for the active item, so it stands apart from plain selection.
        /// </summary>
        [Obsolete("Use respective colors from resources")]
        private static Color4 ActiveColor(float alpha = 1.0f)
        {
            return new Color4(1.0f, 0.35f, 0.0f, alpha);
        }
    }
}
