using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;

namespace GeometryViewer.View.Viewport
{
  /// <summary>
  /// View model that handles/stores the 2D overlay of the 3D viewport
  /// </summary>
  public class ViewportOverlayVM : System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Stores the nearst snap type
    /// </summary>
    public SnapModeEnum Mode { get; private set; }

    /// <summary>
    /// Stores the position of the 2D snap cursor
    /// </summary>
    public Point Position { get; private set; }

    /// <summary>
    /// Stores the 3D position of the snap point
    /// </summary>
    public Point3D Position3D { get; private set; }

    /// <summary>
    /// The geometry which should be snapped, null if there is no hit
    /// </summary>
    public BaseGeometry SnapGeometry { get; private set; }

    /// <summary>
    /// The directions which can be used to calculate SnapDirectionPoint
    /// </summary>
    public List<Vector3D> SnapDirection { get; private set; }

    /// <summary>
    /// The reference point which is used together with SnapDirections to calculate SnapDirectionPoint
    /// </summary>
    public Point3D SnapReferencePoint { get; set; }

    /// <summary>
    /// The 2D coordinate of SnapReferencePoint
    /// </summary>
    public Point SnapReferencePoint2D
    {
      get
      {
        // Projected with the current camera on each read. Nothing here raises PropertyChanged for
        // it.
        return this.viewportVM.ViewportControl.Project(SnapReferencePoint);
      }
    }

    /// <summary>
    /// The view model which contains the viewport
    /// </summary>
    private CustomViewportVM viewportVM;

    /// <summary>
    /// Stores if the 2D coordinate system gets displayed
    /// </summary>
    private bool show2DCoordinateSystem;

    /// <summary>
    /// The geometries are exluded for snapping
    /// </summary>
    public HashSet<BaseGeometry> SnapIgnoreGeometry { get; private set; }

    /// <summary>
    /// Stores if the 2D coordinate system gets displayed
    /// </summary>
    public bool Show2DCoordinateSystem
    {
      get { return show2DCoordinateSystem; }
      set 
      { 
        show2DCoordinateSystem = value;
        NotifyPropertyChanged("Show2DCoordinateSystem"); 
      }
    }

    /// <summary>
    /// Whether or not point snap is enabled
    /// </summary>
    public bool IsPointSnapEnabled
    {
      // Stored in the shared UserSettings singleton, so every instance sees the same value.
      get { return UserSettings.Instance.IsPointSnapEnabled; }
      set { UserSettings.Instance.IsPointSnapEnabled = value; }
    }

    /// <summary>
    /// Whether or not middle snap is enabled
    /// </summary>
    public bool IsMiddleSnapEnabled
    {
      get { return UserSettings.Instance.IsMiddleSnapEnabled; }
      set { UserSettings.Instance.IsMiddleSnapEnabled = value; }
    }

    /// <summary>
    /// Whether or not line snap is enabled
    /// </summary>
    public bool IsLineSnapEnabled
    {
      get { return UserSettings.Instance.IsLineSnapEnabled; }
      set { UserSettings.Instance.IsLineSnapEnabled = value; }
    }

    /// <summary>
    /// Whether or not direction snap is enabled
    /// </summary>
    public bool IsDirectionSnapEnabled
    {
      get { return UserSettings.Instance.IsDirectionSnapEnabled; }
      set { UserSettings.Instance.IsDirectionSnapEnabled = value; }
    }

    /// <summary>
    /// Indicates whether the transform reference point gizmo is displayed
    /// </summary>
    private bool isTransformReferencePointGizmoEnabled;
    /// <summary>
    /// Gets or sets whether the transform reference point gizmo is displayed
    /// </summary>
    public bool IsTransformReferencePointGizmoEnabled
    {
      get
      {
        return isTransformReferencePointGizmoEnabled;
      }
      set
      {
        isTransformReferencePointGizmoEnabled = value;

        this.NotifyPropertyChanged("IsTransformReferencePointGizmoEnabled");
      }
    }

    /// <summary>
    /// The transform reference point (3D space)
    /// </summary>
    private Point3D transformReferencePoint = new Point3D();
    /// <summary>
    /// The transform reference point (3D space)
    /// </summary>
    public Point3D TransformReferencePoint
    {
      get
      {
        return transformReferencePoint;
      }
      set
      {
        transformReferencePoint = value;

        // The 2D gizmo properties have no backing fields and are derived from this point, so their
        // bindings must be notified here.
        this.NotifyPropertyChanged("ScaleGizmoAnchorPoint");
        this.NotifyPropertyChanged("TransformReferencePoint2D");
        this.NotifyPropertyChanged("ScaleGizmoAnchorPoint");
        this.NotifyPropertyChanged("RotateGizmoAnchorPoint");
        this.NotifyPropertyChanged("RotationIndicatorLineEndPoint");
      }
    }

    /// <summary>
    /// The transform reference point (2D viewport coordinates)
    /// </summary>
    public Point TransformReferencePoint2D
    {
      // Projected with the current camera on every read. Bindings only see a new value when
      // PropertyChanged is raised, e.g. from UpdateGizmos after the camera moves.
      get { return this.viewportVM.ViewportControl.Project(TransformReferencePoint); }
    }

    /// <summary>
    /// The anchor point of the scale gizmo
    /// </summary>
    public Point ScaleGizmoAnchorPoint
    {
      get {
        // Top-left corner of a square of side ScaleGizmoSize centred on the reference point. E.g.
        // reference (100,50) with radius 10 gives (90,40) and size 20.
        Point res = TransformReferencePoint2D;
        res.X -= ScaleGizmoRadius;
        res.Y -= ScaleGizmoRadius;

        return res; 
      }
    }

    /// <summary>
    /// Indicates whether the scale gizmo is displayed
    /// </summary>
    private bool isScaleGizmoEnabled;
    /// <summary>
    /// Gets or sets whether the scale gizmo is displayed
    /// </summary>
    public bool IsScaleGizmoEnabled
    {
      get { return isScaleGizmoEnabled; }
      set
      {
        isScaleGizmoEnabled = value;

        this.NotifyPropertyChanged("IsScaleGizmoEnabled");
      }
    }

    /// <summary>
    /// The radius of the scale gizmo
    /// </summary>
    private double scaleGizmoRadius = 1.0;
    /// <summary>
    /// The radius of the scale gizmo
    /// </summary>
    public double ScaleGizmoRadius
    {
      get {
        return scaleGizmoRadius;
      }
      set
      {
        scaleGizmoRadius = value;

        // ScaleGizmoSize and ScaleGizmoAnchorPoint are derived from the radius, so they need their
        // own notifications.
        this.NotifyPropertyChanged("ScaleGizmoSize");
        this.NotifyPropertyChanged("ScaleGizmoAnchorPoint");
      }
    }

    /// <summary>
    /// The width of the scale gizmo
    /// </summary>
    public double ScaleGizmoSize
    {
      get { return ScaleGizmoRadius * 2.0; }
    }

    /// <summary>
    /// Indicates whether the rotate gizmo is displayed
    /// </summary>
    private bool isRotateGizmoEnabled;
    /// <summary>
    /// Gets or sets whether the rotate gizmo is displayed
    /// </summary>
    public bool IsRotateGizmoEnabled
    {
      get
      {
        return isRotateGizmoEnabled;
      }
      set
      {
        isRotateGizmoEnabled = value;
        this.NotifyPropertyChanged("IsRotateGizmoEnabled");
      }
    }

    /// <summary>
    /// The mouse position (2D viewport coordinates)
    /// </summary>
    private Point mousePosition;
    /// <summary>
    /// The mouse position (2D viewport coordinates)
    /// </summary>
    public Point MousePosition
    {
      get
      {
        return mousePosition;
      }
      set
      {
        mousePosition = value;

        this.NotifyPropertyChanged("MousePosition");
        // The indicator end is derived from the mouse position, so it is notified together with
        // it.
        this.NotifyPropertyChanged("RotationIndicatorLineEndPoint");
      }
    }

    /// <summary>
    /// The end point of the rotation indactor line (2D viewport coordinates)
    /// </summary>
    public Point RotationIndicatorLineEndPoint
    {
      get
      {
        // Vector from the reference point to the mouse in screen space.
        Vector mouseFromReferenceVec = MousePosition - TransformReferencePoint2D;

        if (mouseFromReferenceVec.LengthSquared > 0.0)
        {
          mouseFromReferenceVec.Normalize();
          // Extends the indicator 2000 px from the reference point towards the mouse, so it runs
          // to or past the viewport edge. E.g. reference (100,100) and mouse (103,104) give
          // direction (0.6,0.8) and end (1300,1700).
          return (TransformReferencePoint2D + 2000 * mouseFromReferenceVec);
        }
        else
          return RotationBaseLineEndPoint;
      }
    }

    /// <summary>
    /// The end point of the rotation base line (2D viewport coordinates)
    /// </summary>
    private Point rotationBaseLineEndPoint;
    /// <summary>
    /// The end point of the rotation base line (2D viewport coordinates)
    /// </summary>
    public Point RotationBaseLineEndPoint
    {
      get
      {
        return rotationBaseLineEndPoint;
      }
      set
      {
        rotationBaseLineEndPoint = value;

        this.NotifyPropertyChanged("RotationBaseLineEndPoint");
      }
    }

    /// <summary>
    /// The size of the rotate gizmo background circle
    /// </summary>
    public double RotateGizmoSize
    {
      get { return 200; }
    }

    /// <summary>
    /// The anchor point of the rotate gizmo
    /// </summary>
    public Point RotateGizmoAnchorPoint
    {
      get {
        // Same centring for the fixed 200 px rotate circle: the anchor is 100 px left of and above
        // the reference point.
        Point res = TransformReferencePoint2D;
        res.X -= 0.5 * RotateGizmoSize;
        res.Y -= 0.5 * RotateGizmoSize;

        return res;
      }
    }

    /// <summary>
    /// The start point of the rotation axis graphic (2d viewport coordinates)
    /// </summary>
    private Point rotationAxisStart;
    /// <summary>
    /// The start point of the rotation axis graphic (2d viewport coordinates)
    /// </summary>
    public Point RotationAxisStart
    {
      get
      {
        return rotationAxisStart;
      }
      set
      {
        rotationAxisStart = value;

        this.NotifyPropertyChanged("RotationAxisStart");
      }
    }

    /// <summary>
    /// The end point of the rotation axis graphic (2d viewport coordinates)
    /// </summary>
    private Point rotationAxisEnd;
    /// <summary>
    /// The end point of the rotation axis graphic (2d viewport coordinates)
    /// </summary>
    public Point RotationAxisEnd
    {
      get
      {
        return rotationAxisEnd;
      }
      set
      {
        rotationAxisEnd = value;

        this.NotifyPropertyChanged("RotationAxisEnd");
      }
    }


    public event EventHandler SnapChanged;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(string prop)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
    }

    /// <summary>
    /// Translation map from UserSettings properties to this class
    /// </summary>
    private Dictionary<string, string> propertyTranslation = new Dictionary<string, string>()
    {
      { "IsPointSnapEnabled", "IsPointSnapEnabled" },
      { "IsLineSnapEnabled", "IsLineSnapEnabled" },
      { "IsMiddleSnapEnabled", "IsMiddleSnapEnabled" },
    };

    /// <summary>
    /// The default constructor of <see cref="ViewportOverlayVM"/>
    /// </summary>
    /// <param name="viewportVM">The view model which contains the viewport</param>
    public ViewportOverlayVM(CustomViewportVM viewportVM)
    {
      this.Mode = SnapModeEnum.None;
      this.Position = new Point(0, 0);
      this.SnapIgnoreGeometry = new HashSet<BaseGeometry>();
      this.Show2DCoordinateSystem = false;

      this.viewportVM = viewportVM;

      this.SnapDirection = new List<Vector3D>();

      // This handler forwards changes to the snap settings as PropertyChanged of this class.
      UserSettings.Instance.PropertyChanged += UserSettings_PropertyChanged;
    }

    /// <summary>
    /// Handles changes in the UserSettings
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">The event arguments</param>
    private void UserSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only settings listed in propertyTranslation are re-raised, under the mapped property name
      // of this class.
      if (propertyTranslation.ContainsKey(e.PropertyName))
      {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyTranslation[e.PropertyName]));
      }
    }

    /// <summary>
    /// Tests for all kind of snaps, and saves the result in this class
    /// </summary>
    /// <param name="ray">The ray of the raycast</param>
    /// <param name="mouseCoord">The 2D position of the mouse</param>
    /// <param name="viewport">The viewport</param>
    public void HandleSnap(Ray ray, Point mouseCoord, Viewport3DX viewport, SnapModeEnum allowedSnapModes = SnapModeEnum.All)
    {
      bool lastSnapSucceed = false;

      // Holding either Alt key skips all snapping, so the result is always Mode None.
      if (!Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt))
      {
        // The order of the checks sets the priority: point, then middle, then direction, then
        // line. Each later check runs only if every earlier one failed.
        if (IsPointSnapEnabled && !lastSnapSucceed && allowedSnapModes.HasFlag(SnapModeEnum.Point))
        {
          lastSnapSucceed = HandlePointSnap(ray, mouseCoord, viewport);
        }

        List<HitTestResult> lineHitResults = new List<HitTestResult>();
        if (!lastSnapSucceed)
        {
          if (IsMiddleSnapEnabled || IsLineSnapEnabled)
          {
            foreach (var lineGeometryModel in this.viewportVM.LineGeometryModels)
            {
              // A fresh list for each model, because Tag indices refer only to that model's own
              // Edge array.
              List<HitTestResult> currentLineHitResults = new List<HitTestResult>();

              (lineGeometryModel.Geometry as LineGeometry3D).HitTestAllIntersections(viewport.RenderContext, lineGeometryModel.TotalModelMatrix, ref ray,
                ref currentLineHitResults, lineGeometryModel.SceneNode.WrapperSource, (float)UserSettings.Instance.SnapLineDistance);

              Edge[] edges = ((System.Windows.FrameworkContentElement)lineGeometryModel).DataContext as Edge[];

              foreach (var hit in currentLineHitResults)
              {
                // Tag holds an index into this model's Edge[] DataContext. That array must line up
                // with the segments of the line geometry.
                var edge = edges[(int)hit.Tag];

                //ignore if the geometry has to be ignored
                if (!SnapIgnoreGeometry.Contains(edge) &&
                    !SnapIgnoreGeometry.Contains(edge.Vertices[0]) &&
                    !SnapIgnoreGeometry.Contains(edge.Vertices[1]))
                {
                  lineHitResults.Add(hit);
                  // Replaces the index in Tag with the Edge itself. HandleMiddleSnap and
                  // HandleLineSnap read Tag as an Edge, so this must happen before they run. The
                  // lookup on the line above has to use the index before it is overwritten.
                  hit.Tag = edges[(int)hit.Tag]; // point at actual edge
                }
              }
            }
          }
        }

        if (IsMiddleSnapEnabled && !lastSnapSucceed && allowedSnapModes.HasFlag(SnapModeEnum.Middle))
        {
          lastSnapSucceed = HandleMiddleSnap(lineHitResults, mouseCoord, viewport);
        }

        if (IsDirectionSnapEnabled && !lastSnapSucceed && allowedSnapModes.HasFlag(SnapModeEnum.Direction))
        {
          lastSnapSucceed = HandleDirectionSnap(mouseCoord, ray, viewport);
        }

        if (IsLineSnapEnabled && !lastSnapSucceed && allowedSnapModes.HasFlag(SnapModeEnum.Line))
        {
          lastSnapSucceed = HandleLineSnap(lineHitResults, ray, viewport);
        }
      }

      // Only Mode and SnapGeometry are cleared. Position and Position3D keep the values of the
      // last successful snap.
      if (!lastSnapSucceed)
      {
        this.Mode = SnapModeEnum.None;
        this.SnapGeometry = null;
      }

      // raise event
      SnapChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Cancels any snapping, as if snap was not enabled
    /// </summary>
    public void CancelSnap()
    {
      // Clears the same state as a failed HandleSnap, without any hit testing.
      this.Mode = SnapModeEnum.None;
      this.SnapGeometry = null;

      SnapChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Handles the point snap
    /// </summary>
    private bool HandlePointSnap(Ray ray, Point mouseCoord, Viewport3DX viewport)
    {
      //mouse hit vertex
      List<Tuple<HitTestResult, BaseGeometry>> pointHitResults = new List<Tuple<HitTestResult, BaseGeometry>>();
      foreach (var pointGeometryModel in this.viewportVM.PointGeometryModels)
      {
        //as, as geometry hit is calculated as screen distance, hit.Distance and ray.Dir are in screen coordinate for pointGeometry
        List<HitTestResult> currentPointHitResults = new List<HitTestResult>();

        (pointGeometryModel.Geometry as PointGeometry3D).HitTestAllIntersections(viewport.RenderContext, pointGeometryModel.TotalModelMatrix, ref ray,
          ref currentPointHitResults, pointGeometryModel.SceneNode.WrapperSource, (float)UserSettings.Instance.SnapPointDistance);

        Vertex[] vertexArray = ((FrameworkContentElement)pointGeometryModel).DataContext as Vertex[];
        foreach (var hit in currentPointHitResults)
        {
          var vertex = vertexArray[(int)hit.Tag];

          //ignore if the geometry has to be ignored
          if (!SnapIgnoreGeometry.Contains(vertex))
          {
            pointHitResults.Add(Tuple.Create(hit, vertex as BaseGeometry));
          }
        }
      }

      // Sorts hits by squared screen distance between the projected hit point and the mouse, so
      // the closest one comes first.
      pointHitResults = pointHitResults.OrderBy((x) => (viewport.Project(x.Item1.PointHit).ToPoint() - mouseCoord).LengthSquared).ToList();

      // Only use the closest point to the line
      if (pointHitResults.Count > 0 && pointHitResults.First().Item2 is Vertex)
      {
        var closestVertex = pointHitResults.First().Item2 as Vertex;

        this.Mode = SnapModeEnum.Point;
        // Position comes from projecting the vertex itself, not the hit point, so the cursor sits
        // exactly on the vertex.
        this.Position = closestVertex.Position.Project(viewport);
        this.Position3D = closestVertex.Position;
        this.SnapGeometry = closestVertex;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Handles the middle snap
    /// </summary>
    private bool HandleMiddleSnap(List<HitTestResult> lineHitResults, Point mouseCoord, Viewport3DX viewport)
    {
      Point3D targetPosition = new Point3D();
      Edge closestEdge = null;
      // Only midpoints closer than 13 screen pixels to the mouse qualify (13² = 169). Each closer
      // midpoint then narrows the radius, so the nearest one wins. A midpoint at exactly 13 px is
      // rejected because the comparison is strict.
      double distSqrToTarget = 13.0 * 13.0;

      foreach (var lineHitResult in lineHitResults)
      {
        Edge edge = lineHitResult.Tag as Edge;
        // Midpoint of the edge, e.g. vertices (0,0,0) and (2,4,6) give (1,2,3).
        Point3D closesPointOnLine = (Point3D)(((Vector3D)edge.Vertices[0].Position + (Vector3D)edge.Vertices[1].Position) / 2.0);

        Point projectedClosestPoint = closesPointOnLine.Project(viewport);
        if ((projectedClosestPoint - mouseCoord).LengthSquared < distSqrToTarget)
        {
          distSqrToTarget = (projectedClosestPoint - mouseCoord).LengthSquared;
          targetPosition = closesPointOnLine;
          closestEdge = edge;
        }
      }

      if (closestEdge != null)
      {
        this.Mode = SnapModeEnum.Middle;
        this.Position = targetPosition.Project(viewport);
        this.Position3D = targetPosition;
        this.SnapGeometry = closestEdge;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Handles the line snap of the 3D vieport (the closes point on line RayStart->RayEnd to the line segments of <paramref name="lineHitResults"/>)
    /// </summary>
    /// <param name="lineHitResults">The hit results of the viewport</param>
    /// <param name="ray">The ray</param>
    /// <param name="viewport">The viewport</param>
    /// <returns><c>true</c>, if the snap succeeded</returns>
    private bool HandleLineSnap(List<HitTestResult> lineHitResults, Ray ray, Viewport3DX viewport)
    {
      Point3D targetPosition = new Point3D();
      Edge closestEdge = null;
      double smallestDistToRay = double.PositiveInfinity;

      foreach (var hitResult in lineHitResults)
      {
        // Hits from a line geometry hit test are expected to be LineHitTestResult. Any other type
        // throws InvalidCastException here.
        LineHitTestResult lineHitResult = (LineHitTestResult)(object)hitResult;
        Edge edge = (Edge)hitResult.Tag;

        // Picks the edge with the smallest RayToLineDistance from the hit test. The snap target is
        // the point on that edge segment closest to the mouse ray.
        if (lineHitResult.RayToLineDistance < smallestDistToRay)
        {
          (Point3D closestPoint1, Point3D closesPoint2) = GeometryAlgorithms.LineSegmentClosesPoint(edge.Vertices[0].Position, edge.Vertices[1].Position, ray.Position.ToPoint3D(), ray.Direction.ToVector3D());

          smallestDistToRay = lineHitResult.RayToLineDistance;
          targetPosition = closestPoint1;
          closestEdge = edge;
        }
      }

      if (closestEdge != null)
      {
        this.Mode = SnapModeEnum.Line;
        this.Position = targetPosition.Project(viewport);
        this.Position3D = targetPosition;
        this.SnapGeometry = closestEdge;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Handles the direction snap
    /// </summary>
    private bool HandleDirectionSnap(Point mouse, Ray ray, Viewport3DX viewport)
    {
      Point3D targetPosition = new Point3D();
      Point targetPosition2D = new Point();
      double minDistToTarget = double.PositiveInfinity;

      foreach (var direction in this.SnapDirection)
      {
        var (pointOnTransformLine, paramOnTransformLine, pointOnMouseRay, paramOnMouseRay) = GeometryAlgorithms.LineLineClosestPoint(this.SnapReferencePoint, direction, ray.Position.ToPoint3D(), ray.Direction.ToVector3D());

        // Only points on the forward side of SnapReferencePoint count, so each direction acts as a
        // half-line. Snapping backwards needs the negated vector as its own entry in
        // SnapDirection.
        if ((paramOnTransformLine >= 0))
        {
          Point projectedPoint = pointOnTransformLine.Project(viewport);
          double projectedDist = (mouse - projectedPoint).Length;

          if (projectedDist < minDistToTarget)
          {
            minDistToTarget = projectedDist;
            targetPosition = pointOnTransformLine;
            targetPosition2D = projectedPoint;
          }
        }
      }

      // Compares an unsquared screen distance in pixels against SnapLineDistance. An empty
      // SnapDirection leaves minDistToTarget at infinity, so the snap fails.
      if (minDistToTarget < UserSettings.Instance.SnapLineDistance)
      {
        this.Mode = SnapModeEnum.Direction;
        this.Position = targetPosition2D;
        this.Position3D = targetPosition;
        // A direction snap lies on no geometry, so SnapGeometry is null even though it succeeded.
        this.SnapGeometry = null;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Updates all gizmos (The gizmo locations are different when the camera rotates etc.)
    /// </summary>
    public void UpdateGizmos()
    {
      // Only the properties of enabled gizmos are re-announced. Bindings of disabled gizmos keep
      // their old screen positions.
      if (IsTransformReferencePointGizmoEnabled)
      {
        this.NotifyPropertyChanged("TransformReferencePoint2D");
      }

      if (isScaleGizmoEnabled)
      {
        this.NotifyPropertyChanged("ScaleGizmoSize");
        this.NotifyPropertyChanged("ScaleGizmoAnchorPoint");
      }

      if (isRotateGizmoEnabled)
      {
        this.NotifyPropertyChanged("RotateGizmoAnchorPoint");
        this.NotifyPropertyChanged("RotationIndicatorLineEndPoint");
      }
    }

    /// <summary>
    /// Hides the snapping element
    /// </summary>
    public void HideSnap()
    {
      // Only Mode is reset. Unlike CancelSnap, SnapGeometry keeps its last value.
      this.Mode = SnapModeEnum.None;
      this.SnapChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
