/*
 * Turns the selected vertices, edges or faces into extruded geometry and lets the user place it
 * through the viewport's shared move operation. Start picks the vertex, edge or face path from the
 * editable selection. Each path builds, inside a batch operation on the geometry model, copies of
 * the selected elements plus the edges, faces and volumes that join them to the originals.
 * StartMove hands all new geometry to MoveOperation and subscribes once to its TransformFinished
 * event. When the move ends, MoveOperation_MoveFinished raises ExtrudeFinished and then either
 * removes the new geometry or registers one undo item covering all of it.
 */
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.UndoRedo;
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Handles the Extrusion of Modelgeometry
    /// </summary>
    public class ExtrudeOperation
    {
        /// <summary>
        /// Gives access to the selection model, selection mode, MoveOperation, viewport control
        /// and, through ParentVM, the undo manager.
        /// </summary>
        private CustomViewportVM parentVM;
        /// <summary>
        /// Holds every element created by the latest extrusion; StartMove sets it and
        /// MoveOperation_MoveFinished reads it, so a second StartMove before the first move
        /// finishes replaces the list.
        /// </summary>
        private List<BaseGeometry> extrudedGeometry;

        /// <summary>
        ///  Occurs when the extrude operation is finished
        /// </summary>
        public event ExtrudeFinishedEventHandler ExtrudeFinished;
        /// <summary>
        /// Delegate for the extrudefinished event
        /// </summary>
        /// <param name="sender">The sending extrudeoperation</param>
        /// <param name="args">Additional event-args</param>
        public delegate void ExtrudeFinishedEventHandler(object sender, ExtrudeFinishedEventArgs args);

        /// <summary>
        /// <see cref="LCommand"/> to start the extrude operation
        /// </summary>
        public LCommand ExtrudeCommand { get; private set; }

        /// <summary>
        /// Creates a new <see cref="ExtrudeOperation"/> for a given <see cref="CustomViewportVM"/>
        /// </summary>
        /// <param name="parentVM">The parent <see cref="CustomViewportVM"/></param>
        public ExtrudeOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;
            this.extrudedGeometry = new List<BaseGeometry>();
            // The command parameter is ignored; the viewport is read from parentVM each time the
            // command executes.
            ExtrudeCommand = new LCommand((x) => Start(parentVM.ViewportControl));
        }

        /// <summary>
        /// Starts the extrude operation, depending on the type of geometry which is selected
        /// </summary>
        /// <param name="viewport"></param>
        public void Start(Viewport3DX viewport)
        {
            // Only geometry whose model grants Edit_Geometry counts, both for the emptiness check
            // and for choosing a branch.
            var selectedGeometry = parentVM.SelectionModel.SelectedGeometry.Where(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Edit_Geometry)).ToList();
            var selectionMode = parentVM.SelectOperation.SelectionMode;

            if (selectedGeometry.Count > 0)
            {
                // Branches are tried in the order vertices, edges, faces. For example, a
                // vertex-and-edge selection in Edges mode fails the vertex test and extrudes only
                // the edges; a mixed selection whose mode matches none of its types extrudes
                // nothing.
                if (selectedGeometry.All(x => x is Vertex) || (selectionMode == GeometrySelectionMode.Vertices && selectedGeometry.Any(x => x is Vertex)))
                {
                    // This passes the full selected vertex list, not the filtered one;
                    // StartExtrudeVertices applies the same permission filter itself.
                    StartExtrudeVertices(viewport, parentVM.SelectionModel.SelectedGeometry.Where(x => x is Vertex).Select(x => x as Vertex).ToList());
                }
                else if (selectedGeometry.All(x => x is Edge) || (selectionMode == GeometrySelectionMode.Edges && selectedGeometry.Any(x => x is Edge)))
                {
                    StartExtrudeEdges(viewport, selectedGeometry.Where(x => x is Edge).Select(x => x as Edge).ToList());
                }
                else if (selectedGeometry.All(x => x is Face) || (selectionMode == GeometrySelectionMode.Faces && selectedGeometry.Any(x => x is Face)))
                {
                    StartExtrudeFaces(viewport, selectedGeometry.Where(x => x is Face).Select(x => x as Face).ToList());
                }
            }
        }

        /// <summary>
        /// The reference point is the anchor the move operation transforms from, so each extrude
        /// path passes a point on the element that stays active.
        /// </summary>
        private void StartMove(Viewport3DX viewport, List<BaseGeometry> geometry, System.Windows.Media.Media3D.Point3D referencePoint)
        {
            this.extrudedGeometry = geometry;

            // The handler unsubscribes itself, so each StartMove is paired with exactly one
            // handled TransformFinished.
            parentVM.MoveOperation.TransformFinished += MoveOperation_MoveFinished;
            parentVM.MoveOperation.Start(viewport, extrudedGeometry, referencePoint);
        }

        /// <summary>
        /// Aborts the extrude operation
        /// </summary>
        public void Abort()
        {
            // Aborting is delegated to the move operation; the extruded geometry is removed by
            // MoveOperation_MoveFinished if the move reports it as not committed.
            parentVM.MoveOperation.Abort();
        }

        /// <summary>
        /// Commits the extrude operation
        /// </summary>
        public void Commit()
        {
            parentVM.MoveOperation.Commit();
        }

        private void MoveOperation_MoveFinished(object sender, GeometryTransformFinishedEventArgs args)
        {
            parentVM.MoveOperation.TransformFinished -= MoveOperation_MoveFinished;
            // These flags turn off the move operation's own undo entry, transform undo and
            // finished notification, because the extrude handles undo and notification for the
            // created geometry as a whole below.
            args.RegisterUndo = false;
            args.UndoTransform = false;
            args.InvokeOperationFinished = false;

            // The model is taken from the first created element and is then used for
            // OnOperationFinished, the batch removal and the undo item.
            var geometryModel = extrudedGeometry.First().ModelGeometry;

            // RegisterUndo starts as true; ExtrudeFinished subscribers may change it or
            // InvokeOperationFinished before both are read below.
            ExtrudeFinishedEventArgs extrudeArgs = new ExtrudeFinishedEventArgs(args.IsCommitted, extrudedGeometry, args.SnapGeometry) { RegisterUndo = true };
            ExtrudeFinished?.Invoke(this, extrudeArgs);
            if (extrudeArgs.InvokeOperationFinished)
            {
                geometryModel.OnOperationFinished(extrudedGeometry);
            }

            // On cancel the new geometry is deselected first and then removed inside one batch, so
            // the model sees a single change.
            if (!extrudeArgs.IsCommitted)
            {
                geometryModel.StartBatchOperation();
                parentVM.SelectionModel.Deselect(extrudedGeometry);
                foreach (var geo in extrudedGeometry)
                {
                    geo.RemoveFromModel();
                }
                geometryModel.EndBatchOperation();
            }
            else if (extrudeArgs.RegisterUndo)
            {
                // One undo item covers every element created by this extrusion, so a single undo
                // step reverts the whole extrude.
                GeometryAddUndoItem undoItem = new GeometryAddUndoItem(extrudedGeometry, geometryModel);
                parentVM.ParentVM.UndoManager.Register(undoItem);
            }
        }

        /// <summary>
        /// Starts the extrude operation on a given set of <see cref="Vertex"/>
        /// </summary>
        /// <param name="viewport">The parent <see cref="Viewport3DX"/></param>
        /// <param name="vertices">The vertices to be extruded</param>
        public void StartExtrudeVertices(Viewport3DX viewport, IEnumerable<Vertex> vertices)
        {
            // The filter is a lazy query that is run again by Count, the model projection, the
            // loop and First.
            var permissionFiltered = vertices.Where(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Edit_Geometry));

            if (permissionFiltered.Count() > 0)
            {
                var geometryCache = new List<BaseGeometry>();

                Vertex activeVertex = null;

                var models = permissionFiltered.Select(x => x.ModelGeometry).Distinct().ToList();
                // A batch is started on each distinct model of the filtered vertices and ended on
                // all of them after the loop.
                models.ForEach(x => x.StartBatchOperation());

                foreach (var v in permissionFiltered)
                {
                    var v1 = v;
                    // The original vertex stays where it is and the clone becomes the moved end;
                    // for three vertices the cache gets three clones and three edges.
                    var v2 = v.Clone();

                    // The edge joins the original to its clone and lives on the original's layer,
                    // with a colour derived from the original.
                    var edge = new Edge(v1.Layer, new List<Vertex>() { v1, v2 })
                    {
                        Color = new DerivedColor(v1.Color)
                    };

                    geometryCache.Add(v2);
                    geometryCache.Add(edge);

                    // Remembers the clone of the active vertex so that it can anchor the move.
                    if (parentVM.SelectionModel.ActiveGeometry == v)
                    {
                        activeVertex = v2;
                    }
                }

                models.ForEach(x => x.EndBatchOperation());

                // Only the clones are selected; the new edges are still passed to the move through
                // geometryCache.
                parentVM.SelectionModel.Select(geometryCache.Where(x => x is Vertex), true);

                // Without an active vertex among the filtered ones, the position of the first
                // filtered original vertex is used as the anchor.
                activeVertex = activeVertex ?? permissionFiltered.First();
                StartMove(viewport, geometryCache, activeVertex.Position);
            }
        }

        /// <summary>
        /// Starts the extrude operation on a given set of vertices on a specific <see cref="Layer"/>
        /// </summary>
        /// <param name="viewport">The parent <see cref="Viewport3DX"/></param>
        /// <param name="vertices">The vertices to be extruded</param>
        /// <param name="targetLayer">The target <see cref="Layer"/></param>
        public void StartExtrudeVertices(Viewport3DX viewport, IEnumerable<Vertex> vertices, Layer targetLayer)
        {
            var permissionFiltered = vertices.Where(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Edit_Geometry));

            if (permissionFiltered.Count() > 0)
            {
                var models = permissionFiltered.Select(x => x.ModelGeometry).Distinct().ToList();
                models.ForEach(x => x.StartBatchOperation());

                var geometryCache = new List<BaseGeometry>();

                Vertex activeVertex = null;

                foreach (var v in permissionFiltered)
                {
                    var v1 = v;
                    // Unlike the other overload, the clone and its connecting edge are placed on
                    // targetLayer instead of the original's layer.
                    var v2 = v.Clone(targetLayer);

                    var edge = new Edge(targetLayer, new List<Vertex>() { v1, v2 })
                    {
                        Color = new DerivedColor(v1.Color)
                    };

                    geometryCache.Add(v2);
                    geometryCache.Add(edge);

                    if (parentVM.SelectionModel.ActiveGeometry == v)
                    {
                        activeVertex = v2;
                    }
                }

                models.ForEach(x => x.EndBatchOperation());

                parentVM.SelectionModel.Select(geometryCache.Where(x => x is Vertex), true);

                activeVertex = activeVertex ?? permissionFiltered.First();
                StartMove(viewport, geometryCache, activeVertex.Position);
            }
        }

        /// <summary>
        /// Each selected edge a-b becomes a quad face made of the original edge, a copied edge
        /// a'-b' and the two edges a-a' and b-b'.
        /// </summary>
        private void StartExtrudeEdges(Viewport3DX viewport, IEnumerable<Edge> edges)
        {
            var geometryCache = new List<BaseGeometry>();
            Edge activeEdge = null;

            // Track new vertices and edges, to prevent multiple creation
            var newVertices = new Dictionary<Vertex, Vertex>();
            var newEdges = new Dictionary<Vertex, Edge>();

            var transformed = new List<Edge>();

            // Only the first edge's model is put into a batch; when called from Start the list is
            // non-empty.
            var models = edges.First().ModelGeometry;
            models.StartBatchOperation();

            foreach (var edge in edges)
            {
                var loopList = new List<Edge>();

                foreach (var v in edge.Vertices)
                {
                    // Create new Vertices, if necessary
                    if (!newVertices.ContainsKey(v))
                    {
                        // The copy sits at the same position with the same colour; the move
                        // operation then displaces it.
                        Vertex v2 = new Vertex(v.Layer, v.Position) { Color = v.Color };

                        newVertices.Add(v, v2);
                        geometryCache.Add(v2);
                    }

                    // Create new Edges, if necessary
                    if (!newEdges.ContainsKey(v))
                    {
                        Edge e = new Edge(edge.Layer, new List<Vertex>() { v, newVertices[v] }) { Color = new DerivedColor(edge.Color) };
                        newEdges.Add(v, e);
                        geometryCache.Add(e);
                    }
                    loopList.Add(newEdges[v]);
                }

                // Create the new edge, connecting the new vertices
                Edge transformedEdge = new Edge(edge.Layer, new List<Vertex>() { newVertices[edge.Vertices[0]], newVertices[edge.Vertices[1]] }) { Color = new DerivedColor(edge.Color) };
                // With vertices a and b the list [a-a', b-b'] becomes [a-a', a'-b', b-b'], and
                // inserting the original edge at the front gives the four sides of the quad.
                loopList.Insert(1, transformedEdge);
                geometryCache.Add(transformedEdge);

                transformed.Add(transformedEdge);

                if (parentVM.SelectionModel.ActiveGeometry == edge)
                {
                    activeEdge = transformedEdge;
                }

                // Create the Face
                loopList.Insert(0, edge);
                var transformedEdgeLoop = new EdgeLoop(edge.Layer, loopList) { Color = new DerivedColor(edge.Color) };
                geometryCache.Add(transformedEdgeLoop);

                var transformedFace = new Face(edge.Layer, transformedEdgeLoop) { Color = new DerivedColor(edge.Color) };
                geometryCache.Add(transformedFace);
            }
            models.EndBatchOperation();

            // Select the new edges
            parentVM.SelectionModel.Select(transformed, true);
            if (activeEdge == null)
            {
                activeEdge = transformed.First();
            }
            // Set the new active geometry, so that we can easily move the new geometry
            parentVM.SelectionModel.Select(activeEdge, false);

            // Anchors the move at the midpoint of the active edge; vertices at (0,0,0) and (2,0,0)
            // give (1,0,0).
            StartMove(viewport, geometryCache, (System.Windows.Media.Media3D.Point3D)(((System.Windows.Media.Media3D.Vector3D)activeEdge.Vertices[0].Position + (System.Windows.Media.Media3D.Vector3D)activeEdge.Vertices[1].Position) / 2));
        }

        /// <summary>
        /// Each selected face becomes a volume built from the original face at the bottom, one side
        /// face per boundary edge and a new top face.
        /// </summary>
        private void StartExtrudeFaces(Viewport3DX viewport, IEnumerable<Face> faces)
        {
            var geometryCache = new List<BaseGeometry>();
            Face activeFace = null;

            var newVertices = new Dictionary<Vertex, Vertex>();
            var newEdges = new Dictionary<Vertex, Edge>();

            // Maps an original boundary edge to its side face and top edge, so an edge shared by
            // two selected faces yields one side wall and one top edge used by both volumes.
            var boundaryEdges = new Dictionary<Edge, (Face, Edge)>();

            var transformed = new List<Face>();

            var models = faces.First().ModelGeometry;
            models.StartBatchOperation();


            foreach (var face in faces)
            {
                // The original face is the first face of the new volume.
                var transformedFaces = new List<Face>() { face };
                var transformedFaceBoundary = new List<Edge>();

                // Boundary
                foreach (var edgeTuple in face.Boundary.Edges)
                {
                    // Only edges of the outer Boundary loop are extruded here.
                    if (!boundaryEdges.ContainsKey(edgeTuple.Edge))
                    {
                        var edge = edgeTuple.Edge;
                        var edgeLoopList = new List<Edge>();


                        foreach (var v in edge.Vertices)
                        {
                            // Create new Vertices, if necessary
                            if (!newVertices.ContainsKey(v))
                            {
                                Vertex v2 = new Vertex(v.Layer, v.Position) { Color = v.Color };

                                newVertices.Add(v, v2);
                                geometryCache.Add(v2);
                            }

                            // Create new Edges, if necessary
                            if (!newEdges.ContainsKey(v))
                            {
                                Edge e = new Edge(edge.Layer, new List<Vertex>() { v, newVertices[v] }) { Color = new DerivedColor(edge.Color) };
                                newEdges.Add(v, e);
                                geometryCache.Add(e);
                            }
                            edgeLoopList.Add(newEdges[v]);
                        }

                        // Create the new edge connecting two new vertices
                        Edge transformedEdge = new Edge(edge.Layer, new List<Vertex>() { newVertices[edge.Vertices[0]], newVertices[edge.Vertices[1]] }) { Color = new DerivedColor(edge.Color) };
                        geometryCache.Add(transformedEdge);

                        transformedFaceBoundary.Add(transformedEdge);

                        // Create a vertical boundary
                        edgeLoopList.Insert(1, transformedEdge);
                        edgeLoopList.Insert(0, edge);
                        var transformedEdgeLoop = new EdgeLoop(edge.Layer, edgeLoopList) { Color = edge.Color };
                        geometryCache.Add(transformedEdgeLoop);

                        var transformedFace = new Face(edge.Layer, transformedEdgeLoop) { Color = new DerivedColor(edge.Color) };
                        geometryCache.Add(transformedFace);
                        transformedFaces.Add(transformedFace);

                        boundaryEdges.Add(edge, (transformedFace, transformedEdge));
                    }
                    else
                    {
                        // A boundary edge already handled for an earlier face reuses that face's
                        // side wall and top edge instead of creating new ones.
                        var newBoundary = boundaryEdges[edgeTuple.Edge];

                        transformedFaces.Add(newBoundary.Item1);
                        transformedFaceBoundary.Add(newBoundary.Item2);
                    }
                }

                // Create the new boundary
                var transformedFaceBoundary2 = new EdgeLoop(face.Layer, transformedFaceBoundary) { Color = face.Color };
                geometryCache.Add(transformedFaceBoundary2);

                var transformedFace2 = new Face(face.Layer, transformedFaceBoundary2) { Color = new DerivedColor(face.Color) };
                geometryCache.Add(transformedFace2);
                transformedFaces.Add(transformedFace2);

                transformed.Add(transformedFace2);

                // Set the new active geometry, so that we cean easily move the new geometry
                if (parentVM.SelectionModel.ActiveGeometry == face)
                {
                    activeFace = transformedFace2;
                }

                // Create the new volume
                var transformedVolume = new Volume(face.Layer, transformedFaces) { Color = new DerivedColor(face.Color) };
                geometryCache.Add(transformedVolume);
            }

            // The offset generator uses OnlyBoundaryVertices while the batch ends and the
            // selection changes, and is then set to NoOffset.
            models.OffsetModel.Generator.Algorithm = GeometryViewer.Algorithms.Generation.OffsetAlgorithm.OnlyBoundaryVertices;
            models.EndBatchOperation();


            // All new top faces are selected; the call below then makes one of them active.
            parentVM.SelectionModel.Select(transformed, true);
            if (activeFace == null)
            {
                // If no face was active, the first new top face is used as the reference.
                activeFace = transformed.First();
            }

            parentVM.SelectionModel.Select(activeFace, false);
            models.OffsetModel.Generator.Algorithm = GeometryViewer.Algorithms.Generation.OffsetAlgorithm.NoOffset;

            // Anchors the move at the centre of the active top face.
            StartMove(viewport, geometryCache, GeometryViewer.Algorithms.Geometric.FaceAlgorithms.Center(activeFace));
        }
    }
}
