using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Selects geometry in the viewport. What is picked depends on the <see cref="SelectionMode"/>
    /// (vertices, edges, faces or volumes).
    /// </summary>
    public class SelectOperation
    {
        private CustomViewportVM parentVM;

        /// <summary>
        /// The kind of geometry that is selected by clicks. Stored in the user settings
        /// </summary>
        public GeometrySelectionMode SelectionMode
        {
            get { return UserSettings.Instance.SelectionMode; }
            set { UserSettings.Instance.SelectionMode = value; }
        }

        /// <summary>
        /// Creates a new select operation
        /// </summary>
        /// <param name="parentVM">The viewport view model</param>
        public SelectOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;
        }

        /// <summary>
        /// Returns whether a geometry can be selected in the current <see cref="SelectionMode"/>:
        /// it has to be visible and of the kind the mode selects
        /// </summary>
        public bool CanSelect(BaseGeometry geometry)
        {
            if (geometry == null || !geometry.IsActuallyVisible)
                return false;
            return this.SelectionMode.FilterElementsBySelectionMode(new BaseGeometry[] { geometry }).Any();
        }

        /// <summary>
        /// Selects the geometry under a point of the viewport
        /// </summary>
        /// <param name="point">The point in viewport coordinates</param>
        /// <param name="add">When true, the hit geometry is added to (or, when already selected, removed from)
        /// the selection. When false, the selection is replaced, and a click into empty space clears it</param>
        public void Select(Point point, Viewport3DX viewport, bool add)
        {
            var hit = this.FindGeometry(point, viewport);

            if (hit == null)
            {
                if (!add)
                    this.parentVM.SelectionModel.Clear();
                return;
            }

            if (add)
            {
                if (this.parentVM.SelectionModel.IsSelected(hit))
                    this.parentVM.SelectionModel.Deselect(new BaseGeometry[] { hit });
                else
                    this.parentVM.SelectionModel.Select(hit, false);
            }
            else
                this.parentVM.SelectionModel.Select(hit, true);
        }

        /// <summary>
        /// Selects all visible geometry of the loaded models
        /// </summary>
        /// <param name="filterByMode">When true, only geometry of the kind the <see cref="SelectionMode"/> selects
        /// is selected</param>
        public void SelectAll(bool filterByMode)
        {
            var all = this.parentVM.Models.SelectMany(x => x.Geometry.Geometries).Where(x => x.IsActuallyVisible);
            if (filterByMode)
                all = this.SelectionMode.FilterElementsBySelectionMode(all);
            this.parentVM.SelectionModel.Select(all.ToList(), true);
        }

        /// <summary>
        /// Finds the nearest selectable geometry under a point of the viewport
        /// </summary>
        private BaseGeometry FindGeometry(Point point, Viewport3DX viewport)
        {
            var ray = viewport.UnProject(new SharpDX.Vector2((float)point.X, (float)point.Y));
            BaseGeometry nearest = null;
            double nearestDistance = double.PositiveInfinity;

            switch (this.SelectionMode)
            {
                case GeometrySelectionMode.Vertices:
                    foreach (var model in this.parentVM.PointGeometryModels)
                    {
                        var hits = new List<HitTestResult>();
                        (model.Geometry as PointGeometry3D)?.HitTestAllIntersections(viewport.RenderContext, model.TotalModelMatrix, ref ray, ref hits,
                            model.SceneNode.WrapperSource, (float)UserSettings.Instance.SnapPointDistance);
                        var vertices = model.DataContext as Vertex[];
                        foreach (var hit in hits)
                        {
                            if (vertices != null && hit.Distance < nearestDistance)
                            {
                                nearest = vertices[(int)hit.Tag];
                                nearestDistance = hit.Distance;
                            }
                        }
                    }
                    break;
                case GeometrySelectionMode.Edges:
                    foreach (var model in this.parentVM.LineGeometryModels)
                    {
                        var hits = new List<HitTestResult>();
                        (model.Geometry as LineGeometry3D)?.HitTestAllIntersections(viewport.RenderContext, model.TotalModelMatrix, ref ray, ref hits,
                            model.SceneNode.WrapperSource, (float)UserSettings.Instance.SnapLineDistance);
                        var edges = model.DataContext as Edge[];
                        foreach (var hit in hits)
                        {
                            if (edges != null && hit.Distance < nearestDistance)
                            {
                                nearest = edges[(int)hit.Tag];
                                nearestDistance = hit.Distance;
                            }
                        }
                    }
                    break;
                case GeometrySelectionMode.Faces:
                case GeometrySelectionMode.Volumes:
                    foreach (var model in this.parentVM.FaceGeometryModels)
                    {
                        var hits = new List<HitTestResult>();
                        (model.Geometry as MeshGeometry3D)?.HitTestAllIntersections(viewport.RenderContext, model.TotalModelMatrix, ref ray, ref hits,
                            model.SceneNode.WrapperSource);
                        var faces = model.DataContext as List<Face>;
                        foreach (var hit in hits)
                        {
                            if (faces != null && hit.Distance < nearestDistance)
                            {
                                var face = faces[(int)hit.Tag];
                                BaseGeometry candidate = face;
                                if (this.SelectionMode == GeometrySelectionMode.Volumes)
                                    candidate = face.PFaces.Select(x => x.Volume).FirstOrDefault(x => x.IsActuallyVisible);

                                if (candidate != null)
                                {
                                    nearest = candidate;
                                    nearestDistance = hit.Distance;
                                }
                            }
                        }
                    }
                    break;
            }

            return nearest;
        }
    }
}
