/*
 * Duplicates selected geometry in the viewport, either at its original place or aligned to a
 * target plane, and then hands the copies to the move operation so the user can place them. Copy
 * only stores the current selection; the duplicates are created at paste time, so a paste reflects
 * the originals' state at that moment. Both paste paths share one source-to-copy dictionary across
 * the recursive copy methods, so sub-geometry shared between elements is duplicated once and the
 * copies keep the same connections. Every paste registers an undo item and subscribes to the end
 * of the following move, which removes the paste again if that move is cancelled.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.Communication;
using GeometryViewer.Util.UndoRedo;
using SIMULTAN;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Copy Paste operation for the geometries in the viewport
    /// </summary>
    public class CopyPasteOperation
    {
        /// <summary>
        /// Viewport that owns the selection, the move and select operations and the keyboard focus
        /// target; its ParentVM supplies the undo manager and the global selection model.
        /// </summary>
        private CustomViewportVM parentVM;

        /// <summary>
        /// Orders the viewport to copy the selected geometries
        /// </summary>
        public ICommand CopyCommand { get; private set; }
        /// <summary>
        /// Orders the viewport to paste the copied geometries
        /// </summary>
        public ICommand PasteCommand { get; private set; }
        /// <summary>
        /// Orders the viewport to paste the copied geometries aligned to the selected or last drawn plane
        /// </summary>
        public ICommand PasteAlignedCommand { get; private set; }

        /// <summary>
        /// Originals captured by the last copy, not clones; null until the first copy, and reused
        /// by every later paste.
        /// </summary>
        private List<BaseGeometry> copyList;
        /// <summary>
        /// Undo entry of the most recent paste, kept so a cancelled placement can undo and
        /// unregister it.
        /// </summary>
        private GeometryAddUndoItem undoItem;

        /// <summary>
        /// Creates a new Copy Paste Operation
        /// </summary>
        /// <param name="parentVM">The parent viewport</param>
        public CopyPasteOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;

            copyList = null;

            // The command parameter is ignored by all three commands.
            this.CopyCommand = new LCommand(x => { this.OnCopy(); });
            this.PasteCommand = new LCommand(x => { this.OnPaste(); });
            this.PasteAlignedCommand = new LCommand(x => { this.OnPasteAligned(); });

            // Subscribed once here; each paste removes and re-adds the handler, so at most one
            // subscription exists at a time.
            parentVM.MoveOperation.TransformFinished += OnMoveFinished;
        }

        /// <summary>
        /// This is subscribed in the constructor and again by every paste, and removed after the
        /// next finished transform, so each placement can remove its paste on cancel.
        /// </summary>
        private void OnMoveFinished(object sender, GeometryTransformFinishedEventArgs args)
        {
            //Unsubscribe when we received the transform finished event
            this.parentVM.MoveOperation.TransformFinished -= OnMoveFinished;

            //Undo the paste if an undo item exists and the user rejected the transform
            if (!args.IsCommitted && this.undoItem != null)
            {
                this.undoItem.Undo();

                //Unregister the action from the undo manager
                this.parentVM.ParentVM.UndoManager.UnRegister(this.undoItem);
                this.undoItem = null;
            }
        }

        /// <summary>
        /// Moves keyboard focus to the viewport, then snapshots the selection into a new list so
        /// later selection changes do not alter what gets pasted.
        /// </summary>
        private void OnCopy()
        {
            System.Windows.Input.Keyboard.Focus(this.parentVM.ViewportControl);
            this.copyList = new List<BaseGeometry>(this.parentVM.ParentVM.SelectionModel.SelectedGeometry);
        }

        private void OnPaste()
        {
            System.Windows.Input.Keyboard.Focus(this.parentVM.ViewportControl);

            Dictionary<BaseGeometry, BaseGeometry> copiedGeometries = new Dictionary<BaseGeometry, BaseGeometry>();

            // An empty or never-filled copy list makes paste do nothing at all.
            if (this.copyList != null && this.copyList.Count > 0)
            {
                // All-or-nothing check: if any original's model forbids adding sub-geometry, a
                // warning is shown and nothing is created.
                if (!copyList.All(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.AddRemoveSubGeometry)))
                {
                    CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_OPERATION_PERMITTED_PARTIAL, MessageType.Warning);
                    return;
                }

                // Each distinct model touched by the originals gets one batch, started before and
                // ended after all copies are created.
                List<GeometryModelData> geoModelDatas = copyList.Select(x => x.ModelGeometry).Distinct().ToList();
                geoModelDatas.ForEach(x => x.StartBatchOperation());

                foreach (var element in copyList)
                {
                    // The copy methods record results in the shared dictionary, so an element
                    // already copied as part of an earlier element is skipped. For example,
                    // copying two edges that share a vertex yields two new edges sharing one new
                    // vertex (three vertices, not four).
                    if (element is Vertex) this.CopyVertex(element as Vertex, copiedGeometries);
                    else if (element is Edge) this.CopyEdge(element as Edge, copiedGeometries);
                    else if (element is EdgeLoop) this.CopyEdgeLoop(element as EdgeLoop, copiedGeometries);
                    else if (element is Face) this.CopyFace(element as Face, copiedGeometries);
                    else if (element is Volume) this.CopyVolume(element as Volume, copiedGeometries);
                }

                geoModelDatas.ForEach(x => x.EndBatchOperation());

                //Generate Undo Item
                this.undoItem = new GeometryAddUndoItem(copiedGeometries.Values.ToList(), copiedGeometries.First().Value.ModelGeometry);

                //Register Undo
                this.parentVM.ParentVM.UndoManager.Register(this.undoItem);

                // Only copies the select operation accepts become selected, which leaves the new
                // geometry ready for the move that follows.
                this.parentVM.SelectionModel.Select(copiedGeometries.Values.Where(x => this.parentVM.SelectOperation.CanSelect(x)), true);

                // Removing before adding keeps a single subscription even if the previous
                // placement never finished.
                this.parentVM.MoveOperation.TransformFinished -= OnMoveFinished;
                this.parentVM.MoveOperation.TransformFinished += OnMoveFinished;

                // The move pivot is the position of the first copied vertex found in the
                // dictionary's values.
                if(copiedGeometries.Count > 0)
                    this.parentVM.MoveOperation.Start(this.parentVM.ViewportControl, copiedGeometries.Values, (copiedGeometries.Values.First(x => x is Vertex) as Vertex).Position);
            }
        }

        private void OnPasteAligned()
        {
            System.Windows.Input.Keyboard.Focus(this.parentVM.ViewportControl);
            Dictionary<BaseGeometry, BaseGeometry> copiedGeometries = new Dictionary<BaseGeometry, BaseGeometry>();

            if (this.copyList != null && this.copyList.Count > 0)
            {
                if (!copyList.All(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.AddRemoveSubGeometry)))
                {
                    CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_OPERATION_PERMITTED_PARTIAL, MessageType.Warning);
                    return;
                }

                List<GeometryModelData> geoModelDatas = copyList.Select(x => x.ModelGeometry).Distinct().ToList();
                geoModelDatas.ForEach(x => x.StartBatchOperation());

                foreach (var element in copyList)
                {
                    if (element is Vertex) this.CopyVertex(element as Vertex, copiedGeometries);
                    else if (element is Edge) this.CopyEdge(element as Edge, copiedGeometries);
                    else if (element is EdgeLoop) this.CopyEdgeLoop(element as EdgeLoop, copiedGeometries);
                    else if (element is Face) this.CopyFace(element as Face, copiedGeometries);
                    else if (element is Volume) this.CopyVolume(element as Volume, copiedGeometries);
                }

                // The source plane is taken from the originals; the copies still sit at the same
                // positions, so it describes them as well.
                var best_fit = this.ExtractAlignmentPlane(copyList);

                Point3D copied_pl_point = best_fit.Point;
                Vector3D copied_pl_normal = best_fit.Normal;

                Point3D target_point = new Point3D(0, 0, 0);
                Vector3D target_normal = new Vector3D(0, 0, 0);

                bool alignment = true;

                // Target priority: the current selection at paste time, then the last drawn plane,
                // otherwise no alignment, and the copies stay on top of the originals.
                if (parentVM.SelectionModel.SelectedGeometry.Count > 0)
                {
                    var target_best_fit = ExtractAlignmentPlane(parentVM.SelectionModel.SelectedGeometry.ToList());

                    target_point = target_best_fit.Point;
                    target_normal = target_best_fit.Normal;
                }
                else if (parentVM.LastDrawPlane != null)
                {
                    // For a plane n*x + D = 0 with unit normal n, the point -n*D lies on the
                    // plane. For example, n=(0,0,1) and D=-3 gives (0,0,3).
                    target_point = HelixToolkit.Wpf.SharpDX.Media3DExtension.ToPoint3D(-parentVM.LastDrawPlane.Value.Normal * parentVM.LastDrawPlane.Value.D);
                    target_normal = HelixToolkit.Wpf.SharpDX.Media3DExtension.ToVector3D(parentVM.LastDrawPlane.Value.Normal);
                }
                else
                    alignment = false;

                if(alignment)
                {
                    // Despite its name, this is the Y axis; it serves as the reference direction
                    // for both branches.
                    var z_axis = new Vector3D(0, 1, 0);
                    // The frame construction in the other branch crosses each normal with Y, which
                    // gives a zero vector when a normal is parallel to Y (within 0.001), so that
                    // case uses a plain rotation instead.
                    bool parallel = copied_pl_normal.IsCollinear(z_axis, 0.001) || target_normal.IsCollinear(z_axis, 0.001);

                    if (parallel)
                    {
                        // Alignment rotates the copy's plane normal onto the target normal about
                        // their common perpendicular, assuming both normals are unit length so the
                        // dot product is the cosine. If the two normals are parallel, the cross
                        // product is zero, so an axis perpendicular to Y is used instead.
                        double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3D.DotProduct(copied_pl_normal, target_normal))));
                        // Clamping keeps rounding from pushing the dot product just past ±1, where
                        // Acos would return NaN. Example: copied normal (0,1,0), target (1,0,0)
                        // gives a dot product of 0, an angle of 90° and the axis (0,0,-1).
                        var axis = Vector3D.CrossProduct(copied_pl_normal, target_normal);
                        if (axis.LengthSquared < 1e-12)
                            axis = new Vector3D(1, 0, 0);
                        axis.Normalize();

                        RotateTransform3D rotate = new RotateTransform3D(new AxisAngleRotation3D(axis, angle * 180 / Math.PI));

                        // Vertices are gathered from every copy and deduplicated, so a vertex
                        // shared by several copies is transformed once rather than once per owner.
                        var vertices = copiedGeometries.SelectMany(x => BaseGeometryAlgorithms.GetVertices(x.Value)).Distinct().ToList();
                        for (int i = 0; i < vertices.Count; i++)
                        {
                            var p = vertices[i].Position;
                            // Each vertex is shifted so the source plane point becomes the origin,
                            // rotated about it, then placed relative to the target point.
                            p -= (Vector3D)copied_pl_point; //move to the point on the plane
                            p = rotate.Transform(p);
                            p += (Vector3D)target_point;

                            vertices[i].Position = p;
                        }
                    }
                    else
                    {
                        //generate change of basis matrix for the source: from simple basis -> source basis
                        var src_x = copied_pl_normal;
                        // Each frame is made of the normal, normal × Y and a second cross product,
                        // so the in-plane directions of both planes are fixed relative to Y.
                        var src_y = Vector3D.CrossProduct(src_x, z_axis);
                        var src_z = Vector3D.CrossProduct(src_y, src_x);

                        //generate change of basis matrix for the sink: sink basis -> from simple basis
                        var sink_z = target_normal;
                        var sink_y = Vector3D.CrossProduct(sink_z, z_axis);
                        var sink_x = Vector3D.CrossProduct(sink_y, sink_z);

                        //src matrix
                        var M_src = CommonExtensions.MatrixFromAxes(src_z, src_x, src_y, copied_pl_point);
                        // Inverted, the source matrix maps world coordinates into the source
                        // frame; the axes built the same way sit in the same argument slot in both
                        // MatrixFromAxes calls, so the source normal lands on the target normal.
                        M_src.Invert();

                        //sink matrix
                        var M_sink = CommonExtensions.MatrixFromAxes(sink_x, sink_z, sink_y, target_point);

                        //Transform all points
                        var vertices = copiedGeometries.SelectMany(x => BaseGeometryAlgorithms.GetVertices(x.Value)).Distinct().ToList();
                        for (int i = 0; i < vertices.Count; i++)
                        {
                            Point3D old_pos = vertices[i].Position;
                            // Source frame to sink frame: positions are first expressed in the
                            // source plane's frame, then re-emitted from the target plane's frame.
                            vertices[i].Position = M_sink.Transform(M_src.Transform(old_pos));
                        }
                    }
                }

                //End Batch operation
                geoModelDatas.ForEach(x => x.EndBatchOperation());

                //Generate Undo Item
                this.undoItem = new GeometryAddUndoItem(copiedGeometries.Values.ToList(), copiedGeometries.First().Value.ModelGeometry);

                //Register Undo
                this.parentVM.ParentVM.UndoManager.Register(this.undoItem);

                this.parentVM.SelectionModel.Select(copiedGeometries.Values.Where(x => parentVM.SelectOperation.CanSelect(x)), true);

                this.parentVM.MoveOperation.TransformFinished -= OnMoveFinished;
                this.parentVM.MoveOperation.TransformFinished += OnMoveFinished;

                if (copiedGeometries.Count > 0)
                    this.parentVM.MoveOperation.Start(this.parentVM.ViewportControl, copiedGeometries.Values, (copiedGeometries.Values.First(x => x is Vertex) as Vertex).Position);
            }
        }

        /// <summary>
        /// Returns the existing copy if this vertex was already reached. A new copy keeps the
        /// layer, position and visibility, gets a name formatted from the source name, and gets a
        /// fresh color bound to the same layer with the same inherit flag.
        /// </summary>
        private Vertex CopyVertex(Vertex source, Dictionary<BaseGeometry, BaseGeometry> copiedGeometries)
        {
            //Check if the vertex was already copied (can happen from an edge, edgeloop, face or volume)
            if (copiedGeometries.ContainsKey(source))
            {
                return copiedGeometries[source] as Vertex;
            }

            Vertex new_vertex = new Vertex(source.Layer, source.Position)
            {
                Name = string.Format(SIMULTAN.Lang.GEO_COPY_NAME_FORMAT, source.Name),
                IsVisible = source.IsVisible,
                Color = new DerivedColor(source.Color.Color, source.Layer, "Color") { IsFromParent = source.Color.IsFromParent }
            };

            copiedGeometries.Add(source, new_vertex);
            return new_vertex;
        }

        private Edge CopyEdge(Edge source, Dictionary<BaseGeometry, BaseGeometry> copiedGeometries)
        {
            //Check if the edge was already copied (can happen from an edgeloop, face or volume)
            if (copiedGeometries.ContainsKey(source))
            {
                return copiedGeometries[source] as Edge;
            }

            // Endpoints go through CopyVertex, so an endpoint shared with another copied edge
            // resolves to the same new vertex.
            Vertex a = this.CopyVertex(source.Vertices[0], copiedGeometries);
            Vertex b = this.CopyVertex(source.Vertices[1], copiedGeometries);
            Edge newEdge = new Edge(source.Layer, new Vertex[] { a, b })
            {
                Name = string.Format(SIMULTAN.Lang.GEO_COPY_NAME_FORMAT, source.Name),
                IsVisible = source.IsVisible,
                Color = new DerivedColor(source.Color.Color, source.Layer, "Color") { IsFromParent = source.Color.IsFromParent }
            };

            copiedGeometries.Add(source, newEdge);
            return newEdge;
        }

        private EdgeLoop CopyEdgeLoop(EdgeLoop source, Dictionary<BaseGeometry, BaseGeometry> copiedGeometries)
        {
            //Check if the edgeloop was already copied (can happen from a face or volume)
            if (copiedGeometries.ContainsKey(source))
            {
                return copiedGeometries[source] as EdgeLoop;
            }

            // Edges are copied in loop order, so the new loop follows the same sequence as the
            // source.
            List<Edge> newEdges = new List<Edge>();
            foreach (var edge in source.Edges)
            {
                Edge newEdge = this.CopyEdge(edge.Edge, copiedGeometries);
                newEdges.Add(newEdge);
            }

            EdgeLoop newEdgeLoop = new EdgeLoop(source.Layer, newEdges)
            {
                Name = string.Format(SIMULTAN.Lang.GEO_COPY_NAME_FORMAT, source.Name),
                IsVisible = source.IsVisible,
                Color = new DerivedColor(source.Color.Color, source.Layer, "Color") { IsFromParent = source.Color.IsFromParent }
            };

            copiedGeometries.Add(source, newEdgeLoop);
            return newEdgeLoop;
        }

        private Face CopyFace(Face source, Dictionary<BaseGeometry, BaseGeometry> copiedGeometries)
        {
            //Check if the face was already copied (can happen from a volume)
            if (copiedGeometries.ContainsKey(source))
            {
                return copiedGeometries[source] as Face;
            }

            // The boundary is copied first, and each hole loop after it, all through the shared
            // dictionary.
            EdgeLoop newFaceLoop = this.CopyEdgeLoop(source.Boundary, copiedGeometries);

            List<EdgeLoop> newHoles = new List<EdgeLoop>();
            foreach (var hole in source.Holes)
            {
                EdgeLoop newHole = this.CopyEdgeLoop(hole, copiedGeometries);
                newHoles.Add(newHole);

                // A face whose boundary is this hole loop fills the hole; it is copied too and
                // lands in the dictionary, so it becomes part of the paste even though the return
                // value is not used here.
                var containingFace = hole.Faces.FirstOrDefault(x => x.Boundary == hole);
                if (containingFace != null)
                    CopyFace(containingFace, copiedGeometries);
            }

            // Orientation is copied unchanged, so the new face points the same way as the source
            // face.
            Face newFace = new Face(source.Layer, newFaceLoop, source.Orientation, newHoles)
            {
                Name = string.Format(SIMULTAN.Lang.GEO_COPY_NAME_FORMAT, source.Name),
                IsVisible = source.IsVisible,
                Color = new DerivedColor(source.Color.Color, source.Layer, "Color") { IsFromParent = source.Color.IsFromParent }
            };

            copiedGeometries.Add(source, newFace);
            return newFace;
        }

        private Volume CopyVolume(Volume source, Dictionary<BaseGeometry, BaseGeometry> copiedGeometries)
        {
            //Check if the volume was already copied
            if (copiedGeometries.ContainsKey(source))
            {
                return copiedGeometries[source] as Volume;
            }

            List<Face> newFaces = new List<Face>();
            foreach (var face in source.Faces)
            {
                // Faces are unwrapped from the volume's face entries; faces shared with other
                // copied volumes resolve to one copy.
                Face newFace = this.CopyFace(face.Face, copiedGeometries);
                newFaces.Add(newFace);
            }

            Volume newVolume = new Volume(source.Layer, newFaces)
            {
                Name = string.Format(SIMULTAN.Lang.GEO_COPY_NAME_FORMAT, source.Name),
                IsVisible = source.IsVisible,
                Color = new DerivedColor(source.Color.Color, source.Layer, "Color") { IsFromParent = source.Color.IsFromParent }
            };

            copiedGeometries.Add(source, newVolume);
            return newVolume;
        }

        /// <summary>
        /// Returns a point on the plane and its normal, used for both the pasted set and the target
        /// selection.
        /// </summary>
        private (Point3D Point, Vector3D Normal) ExtractAlignmentPlane(List<BaseGeometry> geometries)
        {
            int face_counter = 0;
            Face face = null;
            Point3D point = new Point3D(0, 0, 0);
            Vector3D normal = new Vector3D(0, 0, 0);

            foreach (var geo in geometries)
            {
                if (geo is Face)
                {
                    face_counter++;
                    face = geo as Face;
                }
            }

            // With exactly one face in the list, only that face counts: the point is its vertex
            // centroid, e.g. (0,0,0),(2,0,0),(2,2,0),(0,2,0) gives (1,1,0), and the normal is the
            // face normal. Other geometry in the list is then ignored.
            if (face_counter == 1)
            {
                var vertices = BaseGeometryAlgorithms.GetVertices(face);
                foreach (var v in vertices)
                    point += (Vector3D)v.Position;
                point = (Point3D)((Vector3D)point / vertices.Count);

                normal = face.Normal;
            }
            else
            {
                // With zero or several faces, a best-fit plane is computed through the distinct
                // vertex positions of all geometries, so shared vertices are not weighted twice.
                var best_fit = DetectionAlgorithms.BestFittingPlane(geometries.SelectMany(x => BaseGeometryAlgorithms.GetVertices(x)).Distinct().Select(x => x.Position));
                (point, normal) = (best_fit.Item1, best_fit.Item2);
            }

            return (point, normal);
        }
    }
}
