/*
 * Lets the user draw a polyline in the 3D viewport as a chain of vertex placements and extrusions.
 * Start picks a draw plane, creates a reference vertex and hands it to the move operation. Once
 * that first placement is committed, each committed extrusion appends geometry and restarts
 * extrusion from the new end, and an aborted extrusion ends the drawing. Each step is registered
 * as a DrawPolylineUndoItem whose Undone and Redone events move the reference vertex back or
 * forward and restart extrusion. The mode field and the vertices, undoItems and addedGeometry
 * lists are shared by all these handlers; when drawing finishes, the step items are swapped for a
 * single GeometryAddUndoItem.
 */
using SIMULTAN.Util;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util;
using GeometryViewer.Util.UndoRedo;
using GeometryViewer.Algorithms.Geometric;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using GeometryViewer.Util.Communication;
using Ray = SharpDX.Ray;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Command class for drawing polylines.
    /// </summary>
    public class DrawPolylineOperation
    {
        /// <summary>
        /// None is idle; FirstPoint while the move operation places the first vertex; SecondPoint
        /// after that placement but before any segment; NextPoint once a segment has been
        /// committed. The abort branch reads it to decide whether to discard everything.
        /// </summary>
        enum DrawPolygonMode { None, FirstPoint, SecondPoint, NextPoint }

        DrawPolygonMode mode = DrawPolygonMode.None;
        /// <summary>
        /// Holds only the starting vertex: either the newly created one or the existing vertex it
        /// snapped to.
        /// </summary>
        List<Vertex> vertices;
        List<IUndoItem> undoItems = null;
        /// <summary>
        /// Every piece of geometry created during the current drawing, so an abort can remove it
        /// and a finish can put it into one undo item.
        /// </summary>
        List<BaseGeometry> addedGeometry = null;
        /// <summary>
        /// The vertex the next extrusion starts from; it advances with each committed segment and
        /// moves back or forward on undo and redo.
        /// </summary>
        Vertex referenceVertex;
        CustomViewportVM parentVM;


        public ICommand DrawPolylineCommand { get; private set; }
        public DrawPolylineOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;

            DrawPolylineCommand = new LCommand(x => Start());
        }


        public void Start()
        {
            // A second Start while drawing is ignored, so one drawing cannot overlap another.
            if (mode != DrawPolygonMode.None) { return; }
            // Drawing only begins when the last active layer's model allows EditGeometry;
            // otherwise nothing happens.
            if (parentVM.ParentVM.LastActiveLayer.Model.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.EditGeometry))
            {
                Layer layer = parentVM.ParentVM.LastActiveLayer;
                // The layer and all its ancestors are made visible so the new geometry is not
                // drawn into a hidden layer.
                while (layer != null)
                {
                    layer.IsVisible = true;
                    layer = layer.Parent;
                }

                mode = DrawPolygonMode.FirstPoint;

                // The plane from the previous drawing is reused; without one, the plane faces the
                // camera and passes through the centroid of the selected vertices, or through the
                // point one LookDirection ahead of the camera when nothing is selected.
                SharpDX.Plane? drawPlane = parentVM.LastDrawPlane;
                if (!drawPlane.HasValue)
                {
                    Point3D planePoint = parentVM.Camera.Position + parentVM.Camera.LookDirection;
                    List<Vertex> selectedVertices = parentVM.SelectionModel.SelectedGeometry.SelectMany(x => BaseGeometryAlgorithms.GetVertices(x)).Distinct().ToList();
                    if (selectedVertices.Count > 0)
                        planePoint = selectedVertices.Average(x => x.Position);

                    drawPlane = new SharpDX.Plane(planePoint.ToVector3(), parentVM.Camera.LookDirection.ToVector3());
                }
                // The start point is where the camera's view ray meets the draw plane.
                Ray drawRay = new Ray(parentVM.Camera.Position.ToVector3(), parentVM.Camera.LookDirection.ToVector3());
                drawPlane.Value.Intersects(ref drawRay, out Vector3 referencePoint);

                this.referenceVertex = new Vertex(parentVM.ParentVM.LastActiveLayer, referencePoint.ToPoint3D());
                vertices = new List<Vertex>() { this.referenceVertex };
                undoItems = new List<IUndoItem>();
                addedGeometry = new List<BaseGeometry>() { this.referenceVertex };

                // The handler is attached before Start so that completing or cancelling the first
                // placement is routed to MoveOperation_FirstMoveFinished.
                parentVM.MoveOperation.TransformFinished += MoveOperation_FirstMoveFinished;
                parentVM.MoveOperation.Start(parentVM.ViewportControl, vertices, vertices[0].Position, new List<PositionModeEnum>() { PositionModeEnum.Absolute });
            }
        }



        public void KeyDown(KeyEventArgs args)
        {
            // While drawing, the accept gesture commits the running extrusion if the move
            // operation has keyboard input, otherwise it aborts it, and that abort ends the
            // drawing in ExtrudeOperation_ExtrudeFinished.
            if (UserSettings.AcceptGesture.Matches(parentVM.ViewportControl, args))
            {
                if (mode != DrawPolygonMode.None)
                {
                    if (parentVM.MoveOperation.HasKeyboardInput)
                        parentVM.ExtrudeOperation.Commit();
                    else
                        parentVM.ExtrudeOperation.Abort();
                    args.Handled = true;
                }
            }
        }


        #region First Place Point

        private void MoveOperation_FirstMoveFinished(object sender, GeometryTransformFinishedEventArgs args)
        {
            // This handler registers its own undo items and handles cleanup itself, so the move
            // operation's undo handling and finish notification are switched off.
            args.UndoTransform = false;
            args.RegisterUndo = false;
            args.InvokeOperationFinished = false;
            // Detaching here keeps later move operations from being routed to this handler.
            parentVM.MoveOperation.TransformFinished -= MoveOperation_FirstMoveFinished;

            // Cancelling the first placement removes the new vertex and returns to idle.
            if (!args.IsCommitted)
            {
                vertices.First().RemoveFromModel();
                mode = DrawPolygonMode.None;
                return;
            }


            //Check if point has snapped to an existing vertex
            bool hasSnapped = args.SnapGeometry is Vertex v && v.ModelGeometry == referenceVertex.ModelGeometry;
            // On a snap to an existing vertex of the same model, the new vertex is discarded and
            // the existing one becomes the start; the overlay then offers both directions of each
            // of its edges as snap directions.
            if (hasSnapped)
            {
                Vertex snappedVertex = args.SnapGeometry as Vertex;
                vertices.First().RemoveFromModel();
                addedGeometry.Remove(vertices.First());
                vertices.Clear();
                vertices.Add(snappedVertex);

                parentVM.OverlayVM.SnapReferencePoint = snappedVertex.Position;
                parentVM.OverlayVM.SnapDirection.Clear();
                parentVM.OverlayVM.SnapDirection.AddRange(snappedVertex.Edges.Select(x => EdgeAlgorithms.Direction(x)));
                parentVM.OverlayVM.SnapDirection.AddRange(snappedVertex.Edges.Select(x => -EdgeAlgorithms.Direction(x)));
            }



            referenceVertex = vertices[0];

            //If we have snapped to an existing vertex, don't create a new one 
            if (!hasSnapped)
            {
                // This first item has a null PrevVertex, which UndoItem_Undone treats as the
                // signal to end the drawing.
                DrawPolylineUndoItem undoItem = new DrawPolylineUndoItem(null, referenceVertex, new List<BaseGeometry> { referenceVertex });
                undoItem.Undone += UndoItem_Undone;
                undoItem.Redone += UndoItem_Redone;
                undoItems.Add(undoItem);
                parentVM.ParentVM.UndoManager.Register(undoItem);
            }
            else
            {
                // The snapped start adds no geometry, but an empty item is still registered so
                // that undoing back to it ends the drawing the same way.
                DrawPolylineUndoItem undoItem = new DrawPolylineUndoItem(null, null, new List<BaseGeometry> { });
                undoItem.Undone += UndoItem_Undone;
                undoItem.Redone += UndoItem_Redone;
                undoItems.Add(undoItem);
                parentVM.ParentVM.UndoManager.Register(undoItem);
            }

            mode = DrawPolygonMode.SecondPoint;


            parentVM.ExtrudeOperation.ExtrudeFinished += ExtrudeOperation_ExtrudeFinished;
            parentVM.ExtrudeOperation.StartExtrudeVertices(parentVM.ViewportControl, new List<Vertex>() { referenceVertex }, parentVM.ParentVM.ActiveLayer);
        }


        #endregion




        #region Extrude

        private void ExtrudeOperation_ExtrudeFinished(object sender, ExtrudeFinishedEventArgs args)
        {
            // Undo registration and the finish notification are handled here and in the final
            // GeometryAddUndoItem.
            args.RegisterUndo = false;
            args.InvokeOperationFinished = false;
            if (args.IsCommitted)
            {
                var newGeo = args.ExtrudedGeometry.ToList();

                Vertex newVertex = newGeo.FirstOrDefault(x => x is Vertex) as Vertex;

                //Check if extrusion snapped to an existing vertex
                bool extrusionSnapped = args.SnapGeometry is Vertex && args.SnapGeometry.ModelGeometry == referenceVertex.ModelGeometry;
                // When the extrusion snapped to an existing vertex, the extruded vertex within
                // squared distance 0.001 of it (about 0.0316 units) is replaced by the existing
                // vertex in every new edge.
                if (extrusionSnapped)
                {
                    Vertex v = args.SnapGeometry as Vertex;
                    int idx = newGeo.FindIndex(x => x is Vertex y && (y.Position - v.Position).LengthSquared < 0.001);   // double.Epsilon --> der Vertex, mit dem gesnapped wird ist bereits einen Schritt weiter bewegt worden.

                    if (idx != -1)
                    {
                        newVertex = v;
                        BaseGeometry removeVertex = newGeo[idx];
                        newGeo.RemoveAt(idx);

                        //Replace all occurences of the removed vertex in the edges
                        var removeEdges = newGeo.Where(x => x is Edge && (x as Edge).Vertices.Contains(removeVertex)).Select(x => x as Edge).ToList();
                        foreach (var edge in removeEdges)
                        {
                            for (int i = 0; i < edge.Vertices.Count; i++)
                            {
                                if (edge.Vertices[i] == removeVertex)
                                    edge.Vertices[i] = v;
                            }

                            // Replacing can leave an edge with both ends on one vertex, for
                            // example when the snap target is the start of that edge; such a
                            // zero-length edge is dropped.
                            if (edge.Vertices[0] == edge.Vertices[1])
                            {
                                edge.RemoveFromModel();
                                newGeo.Remove(edge);
                            }
                        }

                        removeVertex.RemoveFromModel();
                    }
                }




                // A step is recorded only if geometry remains. Example: extruding from v0 gives
                // vertex v1 and edge v0-v1, so the item is (v0, v1, [v1, edge]) and v1 becomes the
                // reference vertex.
                if (newGeo.Count > 0)
                {
                    addedGeometry.AddRange(newGeo);
                    DrawPolylineUndoItem undoItem = new DrawPolylineUndoItem(referenceVertex, newVertex, newGeo);
                    undoItems.Add(undoItem);
                    undoItem.Undone += UndoItem_Undone;
                    undoItem.Redone += UndoItem_Redone;
                    parentVM.ParentVM.UndoManager.Register(undoItem);

                    referenceVertex = newVertex;

                    mode = DrawPolygonMode.NextPoint;
                }


                // Snap hints are rebuilt from the edges of the current reference vertex, and
                // extrusion restarts from it, so drawing continues until an extrusion is aborted.
                parentVM.OverlayVM.SnapDirection.Clear();
                parentVM.OverlayVM.SnapReferencePoint = newVertex.Position;
                foreach (var edge in referenceVertex.Edges)
                {
                    Vector3D dir = EdgeAlgorithms.Direction(edge);
                    parentVM.OverlayVM.SnapDirection.Add(dir);
                    parentVM.OverlayVM.SnapDirection.Add(-dir);
                }
                parentVM.ExtrudeOperation.StartExtrudeVertices(parentVM.ViewportControl, new List<Vertex>() { referenceVertex });
            }
            else
            {
                // An aborted extrusion ends the drawing, so the handler is detached.
                parentVM.ExtrudeOperation.ExtrudeFinished -= ExtrudeOperation_ExtrudeFinished;

                // With no committed segment, every created piece of geometry is removed from the
                // model and every step item is unregistered.
                if (mode == DrawPolygonMode.SecondPoint || addedGeometry.Count == 0)
                {
                    //Undo last moveoperation
                    foreach (BaseGeometry geo in addedGeometry)
                        geo.RemoveFromModel();
                    undoItems.ForEach(x => parentVM.ParentVM.UndoManager.UnRegister(x));
                }
                else
                {
                    // Otherwise faces are detected from the drawn edges, and the best-fitting
                    // plane through all distinct drawn vertices is stored for the next Start.
                    List<BaseGeometry> faceDetectionGeometry = DetectionAlgorithms.DetectFacesFromEdges(
                        addedGeometry.Where(x => x is Edge).Select(x => x as Edge).ToList(), parentVM.ParentVM.LastActiveLayer.Model);

                    addedGeometry.AddRange(faceDetectionGeometry);
                    var (planePoint, planeNormal) = DetectionAlgorithms.BestFittingPlane(addedGeometry.SelectMany(x => BaseGeometryAlgorithms.GetVertices(x)).Distinct().Select(x => x.Position));
                    parentVM.LastDrawPlane = new SharpDX.Plane(planePoint.ToVector3(), planeNormal.ToVector3());

                    // The step items are replaced by one undo item covering the whole polyline and
                    // any detected faces.
                    undoItems.ForEach(x => parentVM.ParentVM.UndoManager.UnRegister(x));
                    GeometryAddUndoItem undoItem = new GeometryAddUndoItem(addedGeometry, addedGeometry.First().ModelGeometry);

                    parentVM.ParentVM.UndoManager.Register(undoItem);

                    // If faces were found, the user chooses whether to keep them; HandleDetectFace
                    // also updates the CreatedGeometry of the combined undo item so undo matches
                    // the choice.
                    if (faceDetectionGeometry.Count > 0)
                    {
                        CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_KEEP_DRAWFACE, MessageType.Information,
                            new List<CommunicationAction>() { new CommunicationAction(SIMULTAN.Lang.GEO_ADD, () => HandleDetectFace(faceDetectionGeometry, undoItem, true), true),
                                new CommunicationAction(SIMULTAN.Lang.GEO_REMOVE, () => HandleDetectFace(faceDetectionGeometry, undoItem, false)) });
                    }

                    //Trigger geometry operation finished
                    addedGeometry.First().ModelGeometry.OnOperationFinished(addedGeometry);
                }

                mode = DrawPolygonMode.None;
            }
        }

        #endregion


        #region PseudoStateHandling

        /// <summary>
        /// The handler is detached before Abort so the aborted extrusion does not end the drawing;
        /// extrusion then resumes from the redone step's end vertex.
        /// </summary>
        private void UndoItem_Redone(object sender, EventArgs e)
        {
            DrawPolylineUndoItem polylineItem = (DrawPolylineUndoItem)sender;

            parentVM.ExtrudeOperation.ExtrudeFinished -= ExtrudeOperation_ExtrudeFinished;

            parentVM.ExtrudeOperation.Abort();

            polylineItem.AddedGeometry.ForEach(x => addedGeometry.Add(x));

            referenceVertex = polylineItem.NextVertex;

            parentVM.ExtrudeOperation.ExtrudeFinished += ExtrudeOperation_ExtrudeFinished;
            parentVM.ExtrudeOperation.StartExtrudeVertices(parentVM.ViewportControl, new List<Vertex>() { polylineItem.NextVertex });
        }
        private void UndoItem_Undone(object sender, EventArgs e)
        {
            DrawPolylineUndoItem polylineItem = (DrawPolylineUndoItem)sender;

            parentVM.ExtrudeOperation.ExtrudeFinished -= ExtrudeOperation_ExtrudeFinished;

            parentVM.ExtrudeOperation.Abort();

            // The step's geometry leaves addedGeometry so a later abort or finish does not touch
            // it.
            polylineItem.AddedGeometry.ForEach(x => addedGeometry.Remove(x));

            // An item with a PrevVertex returns the reference vertex to it and resumes extrusion
            // there; the first item has none, so the drawing ends.
            if (polylineItem.PrevVertex != null)
            {
                referenceVertex = polylineItem.PrevVertex;

                parentVM.ExtrudeOperation.ExtrudeFinished += ExtrudeOperation_ExtrudeFinished;
                parentVM.ExtrudeOperation.StartExtrudeVertices(parentVM.ViewportControl, new List<Vertex>() { polylineItem.PrevVertex });
            }
            else
            {
                //Excape achtieren, dasss sonst bestehende vertices doppelt werden
                parentVM.ParentVM.UndoManager.ClearRedo();

                mode = DrawPolygonMode.None;
            }
        }

        /// <summary>
        /// Adding or removing the detected faces runs inside one batch operation on their model.
        /// The list must not be empty, because the first element supplies the model; it is only
        /// called when faces were detected.
        /// </summary>
        private void HandleDetectFace(List<BaseGeometry> affectedGeometry, GeometryAddUndoItem undoItem, bool detect)
        {
            affectedGeometry[0].ModelGeometry.StartBatchOperation();
            if (detect)
            {
                affectedGeometry.ForEach(x => { x.AddToModel(); undoItem.CreatedGeometry.Add(x); });
            }
            else
            {
                affectedGeometry.ForEach(x => { x.RemoveFromModel(); undoItem.CreatedGeometry.Remove(x); });
            }
            affectedGeometry[0].ModelGeometry.EndBatchOperation();
        }

        #endregion
    }



    /// <summary>
    /// Custom undo / redo for draw polyline actions
    /// </summary>
    public class DrawPolylineUndoItem : IUndoItem
    {
        public Vertex PrevVertex { get; private set; }
        public Vertex NextVertex { get; private set; }
        /// <summary>
        /// Geometry this step put into the model; Undo removes it and Redo adds it back.
        /// </summary>
        public List<BaseGeometry> AddedGeometry;

        public event EventHandler Undone;
        public event EventHandler Redone;

        public DrawPolylineUndoItem(Vertex prevVertex, Vertex nextVertex, List<BaseGeometry> addedGeometry)
        {
            this.PrevVertex = prevVertex;
            this.NextVertex = nextVertex;
            this.AddedGeometry = addedGeometry;
        }

        #region Interface
        /// <summary>
        /// Nothing is done here because the step's geometry is already in the model when the item
        /// is registered.
        /// </summary>
        public UndoExecutionResult Execute()
        {
            return UndoExecutionResult.Default;
        }

        public void Redo()
        {
            // The geometry is restored before Redone fires so the drawing operation resumes with
            // the geometry already in place.
            AddedGeometry.ForEach(x => x.AddToModel());

            Redone?.Invoke(this, EventArgs.Empty);
        }

        public void Undo()
        {
            AddedGeometry.ForEach(x => x.RemoveFromModel());

            Undone?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
