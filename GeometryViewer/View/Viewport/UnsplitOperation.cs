/*
 * Merges the two edges meeting at a chosen vertex into one edge and deletes that vertex. Start
 * arms the operation, Move snaps to points, MouseDown calls Commit, MouseUp handles the matching
 * release, and the cancel gesture aborts. Commit picks the vertex from the snap or the nearest
 * visible point hit, checks permissions and that exactly two edges meet there. Inside one batch it
 * then builds the new edge, swaps it into each edge container that held either old edge, removes
 * the old edges and the vertex, and registers all steps as a single undo group.
 */
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.Communication;
using GeometryViewer.Util.UndoRedo;
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Implements the unsplit operation
    /// The Unsplit operation merges two edges into one at a selected vertex
    /// </summary>
    public class UnsplitOperation
    {
        /// <summary>
        /// isInProgress spans Start to Commit or Abort; isEnding marks that the release of the
        /// committing mouse-down is still to come.
        /// </summary>
        private bool isInProgress;
        private bool isEnding;

        private CustomViewportVM parentVM;

        public ICommand UnsplitCommand { get; private set; }

        public UnsplitOperation(CustomViewportVM parentVM)
        {
            this.isInProgress = false;
            this.parentVM = parentVM;            
            this.UnsplitCommand = new SIMULTAN.Util.LCommand((x) =>
            {
                this.Start();
                Keyboard.Focus(parentVM.ViewportControl);
            });
        }

        /// <summary>
        /// Last position passed to Move; Commit unprojects it again when no snap mode is set.
        /// </summary>
        private System.Windows.Point mousePosition;

        public void Start()
        {
            parentVM.OverlayVM.SnapIgnoreGeometry.Clear();
            isInProgress = true;
            isEnding = false;
        }

        public void Commit()
        {
            if (isInProgress)
            {
                Vertex splitVertex = null;
                if (parentVM.OverlayVM.Mode == SnapModeEnum.None)
                {
                    SharpDX.Ray r = parentVM.ViewportControl.UnProject(new SharpDX.Vector2((float)mousePosition.X, (float)mousePosition.Y));

                    double minDistance = double.PositiveInfinity;
                    foreach (var model in parentVM.PointGeometryModels)
                    {
                        var hitTestList = new System.Collections.Generic.List<HitTestResult>();
                        PointGeometry3D geo = model.Geometry as PointGeometry3D;
                        // All intersections along the ray are collected, so a hidden vertex in
                        // front does not hide a visible one behind it.
                        geo.HitTestAllIntersections(parentVM.ViewportControl.RenderContext, model.TotalModelMatrix, ref r, ref hitTestList, model.SceneNode.WrapperSource, 3);

                        Vertex[] dataContextVertexArray = (Vertex[])model.DataContext;
                        foreach (var hit in hitTestList)
                        {
                            // hit.Tag indexes the model's Vertex array; a hit counts only if that
                            // vertex IsActuallyVisible and is closer than every earlier one.
                            Vertex hitVertex = dataContextVertexArray[(int)hit.Tag];
                            if (hitVertex.IsActuallyVisible && hit.Distance < minDistance)
                            {
                                minDistance = hit.Distance;
                                splitVertex = hitVertex;
                            }
                        }
                    }
                }
                else
                {
                    // The as-cast yields null for any snapped geometry that is not a Vertex, and
                    // then nothing is changed.
                    splitVertex = parentVM.OverlayVM.SnapGeometry as Vertex;
                }

                if (splitVertex != null)
                {
                    // Both GeometryCreate and GeometryRemove must be set, since one edge is added
                    // while two edges and a vertex are removed.
                    if (splitVertex.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.GeometryCreate | GeometryOperationPermissions.GeometryRemove))
                    {
                        // Exactly two edges give one pair to merge; a vertex with one, three or
                        // more edges shows an error instead.
                        if (splitVertex.Edges.Count == 2)
                        {
                            List<IUndoItem> undoRedoItems = new List<IUndoItem>();
                            // The batch opens before any change and closes only after the undo
                            // group is registered, so every edit below falls inside it.
                            splitVertex.ModelGeometry.StartBatchOperation();

                            var removeEdges = splitVertex.Edges.ToList();

                            // For each old edge, its endpoint other than splitVertex: edges A–V
                            // and V–B give [A, B], the vertices of the new edge.
                            var otherVertices = removeEdges.Select(e =>
                                e.Vertices.First(x => x != splitVertex)).ToList();

                            // Layer, local color, color source and name come from the first old
                            // edge; the second edge's attributes are not carried over.
                            Edge newEdge = new Edge(removeEdges.First().Layer, otherVertices);
                            newEdge.Color.Color = removeEdges.First().Color.LocalColor;
                            newEdge.Color.IsFromParent = removeEdges.First().Color.IsFromParent;
                            newEdge.Name = removeEdges.First().Name;
                            // Undo items are appended in the order the changes are made: the added
                            // edge, then per container the removals and insert, then the geometry
                            // removal.
                            undoRedoItems.Add(new GeometryAddUndoItem(new List<BaseGeometry>() { newEdge }, newEdge.ModelGeometry));

                            // Distinct visits each container once, even when both old edges sit in
                            // the same container.
                            foreach (var edgeContainer in removeEdges.SelectMany(e =>
                                        e.PEdges.Select(pe => pe.Parent)).Distinct().ToList())
                            {
                                // index is the lower of the two old edges' positions in this
                                // container; positions 2 and 3 give 2.
                                int index = removeEdges.Select(e =>
                                            e.PEdges.First(pe => pe.Parent == edgeContainer))
                                        .Min(pe => edgeContainer.Edges.IndexOf(pe));

                                // ToArray iterates over a snapshot, because the removal items act
                                // on this same Edges collection.
                                foreach (var pe in edgeContainer.Edges.ToArray().Where(pe => removeEdges.Contains(pe.Edge)))
                                {
                                    undoRedoItems.Add(CollectionUndoItem.Remove(edgeContainer.Edges, pe));
                                }
                                // The insert uses the index computed before the removals: with
                                // five entries and the old edges at 2 and 3, three remain and the
                                // new edge goes in at 2, where the pair stood.
                                undoRedoItems.Add(CollectionUndoItem.Insert(edgeContainer.Edges,
                                        new PEdge(newEdge, GeometricOrientation.Forward, edgeContainer), index));
                            }

                            // Remove edges and splitVertex
                            List<BaseGeometry> toRemove = new List<BaseGeometry>();
                            toRemove.AddRange(removeEdges);
                            toRemove.Add(splitVertex);
                            // The old edges and then the vertex leave the model only after every
                            // container has been updated.
                            toRemove.ForEach(x => x.RemoveFromModel());
                            undoRedoItems.Add(new GeometryRemoveUndoItem(toRemove, splitVertex.ModelGeometry));

                            // All items go into one BatchOperationGroupUndoItem bound to the
                            // vertex's model and registered as a single entry.
                            parentVM.ParentVM.UndoManager.Register(
                            new BatchOperationGroupUndoItem(splitVertex.ModelGeometry, undoRedoItems));
                            splitVertex.ModelGeometry.EndBatchOperation();
                        }
                        else
                        {
                            CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_UNSPLIT_INVALID_VERTEX, MessageType.Error);
                        }
                    }
                    else
                    {
                        CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_LANG_OPERATION_NOT_ALLOWED, MessageType.Warning);
                    }
                }

                parentVM.OverlayVM.HideSnap();
                // Commit disarms in every case, including failed checks, so a further merge needs
                // another Start.
                isInProgress = false;
            }
        }

        public void Abort()
        {
            if (isInProgress)
            {
                isInProgress = false;
                parentVM.OverlayVM.HideSnap();
            }
        }

        public void Move(System.Windows.Point p, HelixToolkit.Wpf.SharpDX.Viewport3DX viewport)
        {
            if (isInProgress)
            {
                mousePosition = p;
                SharpDX.Ray r = viewport.UnProject(new SharpDX.Vector2((float)p.X, (float)p.Y));

                parentVM.OverlayVM.HandleSnap(r, p, viewport, SnapModeEnum.Point);
            }
        }

        public void MouseDown(System.Windows.Point p, HelixToolkit.Wpf.SharpDX.Viewport3DX viewport, MouseEventArgs args)
        {
            if (isInProgress)
            {
                // Commit runs on the press; isEnding lets MouseUp mark the matching release as
                // handled.
                Commit();
                isEnding = true;
                args.Handled = true;
            }
        }

        public void MouseUp(System.Windows.Input.MouseEventArgs args)
        {
            if (isEnding)
            {
                // Only isEnding is cleared here, because Commit has already reset isInProgress.
                isEnding = false;
                args.Handled = true;
            }
        }

        public void KeyDown(System.Windows.Input.KeyEventArgs args)
        {
            // The cancel gesture is checked only while armed; other keys are left unhandled.
            if (isInProgress && GeometryViewer.Model.UserSettings.CancelGesture.Matches(this, args))
            {
                Abort();
                args.Handled = true;
            }
        }
    }
}
