/*
 * Lets the user insert a vertex into an edge by pointing at it in the 3D viewport. The command
 * calls Start, which arms the operation. Move then turns each mouse position into a ray and asks
 * the snap overlay for middle or line snaps. MouseDown calls Commit, which picks the edge from the
 * snap or, without one, from the nearest line hit, splits it if the model's permissions allow,
 * registers the undo item and selects the new vertex. MouseUp handles the release of that click,
 * and the cancel gesture in KeyDown aborts.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.Communication;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using SIMULTAN.Util.UndoRedo;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Implements the Split Operation
    /// </summary>
    public class SplitOperation
    {
        private CustomViewportVM parentVM;

        public ICommand SplitCommand { get; private set; }

        public SplitOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;
            this.SplitCommand = new SIMULTAN.Util.LCommand((x) =>
            {
                this.Start();
                Keyboard.Focus(parentVM.ViewportControl);
            });
        }

        /// <summary>
        /// isSplitting is true from Start until Commit or Abort; isSplitEnding marks that the
        /// mouse-down which committed still awaits its release.
        /// </summary>
        bool isSplitting = false;
        bool isSplitEnding = false;
        /// <summary>
        /// Last position passed to Move, possibly left over from an earlier run; Commit unprojects
        /// it again when no snap mode is set.
        /// </summary>
        private System.Windows.Point mousePosition;        

        public void Start()
        {
            parentVM.OverlayVM.SnapIgnoreGeometry.Clear();
            isSplitting = true;
        }

        public void Move(System.Windows.Point p, HelixToolkit.Wpf.SharpDX.Viewport3DX viewport)
        {
            if (isSplitting)
            {
                mousePosition = p;
                Ray r = viewport.UnProject(new Vector2((float)p.X, (float)p.Y));

                // Only middle and line snapping are requested; Commit reads the snapped geometry
                // with an as-cast, so a snap onto anything that is not an Edge gives no split.
                parentVM.OverlayVM.HandleSnap(r, p, viewport, SnapModeEnum.Middle | SnapModeEnum.Line);
            }
        }

        public void Commit()
        {
            if (isSplitting)
            {
                Edge edge = null;
                Point3D p = new Point3D();

                // With no snap mode reported, the edge is found by hit testing the ray through the
                // stored mouse position instead.
                if (parentVM.OverlayVM.Mode == SnapModeEnum.None)
                {
                    Ray r = parentVM.ViewportControl.UnProject(new Vector2((float)mousePosition.X, (float)mousePosition.Y));

                    // Without a snap the nearest line hit along the ray across all line models is
                    // taken.
                    double minDistance = double.PositiveInfinity;
                    Edge closestEdge = null;
                    HitTestResult closestResult = null;
                    foreach (var linemodel in parentVM.LineGeometryModels)
                    {
                        var hitTestList = new System.Collections.Generic.List<HitTestResult>();

                        var lineGeometry = linemodel.Geometry as LineGeometry3D;
                        // Each line model is tested with its own TotalModelMatrix, and the closest
                        // hit over all models wins; the strict comparison keeps the first of two
                        // equally distant hits.
                        lineGeometry.HitTest(parentVM.ViewportControl.RenderContext, linemodel.TotalModelMatrix, ref r, ref hitTestList, linemodel.SceneNode.WrapperSource, 3);

                        // The cast requires each line model's DataContext to be an Edge array; any
                        // other value throws InvalidCastException.
                        Edge[] edges = (Edge[])linemodel.DataContext;
                        foreach (var hit in hitTestList)
                        {
                            if (hit.Distance< minDistance)
                            {
                                closestResult = hit;
                                // The hit Tag is an index into the drawn (visible) edges of this
                                // line model.
                                closestEdge = edges[(int)hit.Tag];
                                minDistance = hit.Distance;
                            }
                        }
                    }

                    // With no hit at all, edge stays null, and Commit only hides the snap and
                    // disarms.
                    if (closestEdge!=null)
                    {
                        edge = closestEdge;
                        p = closestResult.PointHit.ToPoint3D();
                    }
                }
                else
                {
                    // With a snap, the split takes whatever edge the snap overlay currently points at, at
                    // its snapped position.
                    edge = parentVM.OverlayVM.SnapGeometry as Edge;
                    p = parentVM.OverlayVM.Position3D;
                }

                if (edge != null)
                {
                    // HasFlag with the combined value requires both GeometryCreate and
                    // GeometryEdit; a model with only one of them gets the warning.
                    if (edge.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.GeometryCreate | GeometryOperationPermissions.GeometryEdit))
                    {
                        // The tuple's first item is taken as the inserted vertex and its third as
                        // the undo item to register.
                        var res = EdgeAlgorithms.SplitEdge(edge, p);
                        var insertedVertex = res.Item1;
                        IUndoItem undoItem = res.Item3;
                        parentVM.ParentVM.UndoManager.Register(undoItem);

                        parentVM.SelectionModel.Select(insertedVertex, true);
                    }
                    else
                    {
                        CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_LANG_OPERATION_NOT_ALLOWED, MessageType.Warning);
                    }
                }

                // Update SnapOverlay :)
                parentVM.OverlayVM.HideSnap();
                // Commit disarms in every armed case, so each Start allows at most one split.
                isSplitting = false;
            }
        }

        public void Abort()
        {
            if (isSplitting)
            {
                isSplitting = false;
                parentVM.OverlayVM.HideSnap();
            }
        }

        public void MouseDown(System.Windows.Point p, HelixToolkit.Wpf.SharpDX.Viewport3DX viewport, System.Windows.Input.MouseEventArgs args)
        {
            if (isSplitting)
            {
                // Commit runs on the press; isSplitEnding then lets MouseUp mark the matching
                // release as handled too.
                Commit();
                isSplitEnding = true;
                args.Handled = true;
            }
        }

        public void MouseUp(System.Windows.Input.MouseEventArgs args)
        {
            if (isSplitEnding)
            {
                // Both flags are reset here, returning the operation to idle after the click
                // completes.
                isSplitting = false;
                isSplitEnding = false;
                args.Handled = true;
            }
        }

        public void KeyDown(System.Windows.Input.KeyEventArgs args)
        {
            // The cancel gesture is checked only while armed; other keys are left unhandled.
            if (isSplitting && GeometryViewer.Model.UserSettings.CancelGesture.Matches(this, args))
            {
                Abort();
                args.Handled = true;
            }
        }
    }
}
