/*
 * Drives a mouse-following input window for moving objects in the viewport, with three value
 * fields and four modes. Callers push the current drag state through Transform, which turns a new
 * point and a reference point into field values for the active mode. TransformVector goes the
 * other way, reading the fields, possibly edited by the user, back into an offset from a reference
 * point. The last pair given to Transform is kept so that a mode change can replay it. Moving
 * focus to the second field, or pressing a key, can move the window out of, or within, the north
 * and east modes.
 */
using GeometryViewer.View.Viewport;
using HelixToolkit.Wpf.SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SitePlanner.Viewport.DimensionInputWindow
{
    /// <summary>
    /// ViewModel for the DimensionInputWindow in the Viewport.
    /// <br/>
    /// Translation.
    /// </summary>
    public class PositionInputWindowVM : DimensionInputWindowVM<PositionModeEnum>
    {
        /// <summary>
        /// Last arguments given to Transform, kept so PositionInputWindowVM_ModeChanged can
        /// recompute the fields in the new mode; both are zero until the first Transform call.
        /// </summary>
        private Vector3D newPoint;
        private Point3D referencePoint;

        /// <summary>
        /// Creates the position input window
        /// </summary>
        /// <param name="viewport">The viewport</param>
        /// <param name="availableModes">The available modes</param>
        public PositionInputWindowVM(Viewport3DX viewport, List<PositionModeEnum> availableModes) :
            base(viewport: viewport,
                 defaultValues: new List<double> { 0, 0, 0 },
                 availableModes: availableModes,
                 modeNames: new Dictionary<PositionModeEnum, (string, string, string)> {
                { PositionModeEnum.Absolute, (SIMULTAN.Lang.SP_POSITIONWINDOW_ABSOLUTE,
                                              SIMULTAN.Lang.SP_POSITIONWINDOW_ABSOLUTE_TIP, "") },

                { PositionModeEnum.Relative, (SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE,
                                              SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE_TIP, "") },

                { PositionModeEnum.RelativeNorth, (SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE_N ,
                                                   SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE_N_TIP, "") },

                { PositionModeEnum.RelativeEast, (SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE_E,
                                                  SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE_E_TIP, "") },
                 })
        {
            #region Hiding & Coloring the Input fields

            // Only the first available mode decides the initial field visibility; for a list whose
            // first entry is Absolute or Relative, all three fields are shown. An empty list
            // throws here.
            switch (availableModes.First())
            {
                case PositionModeEnum.Absolute:
                case PositionModeEnum.Relative:
                    Dimensions.Items.ElementAt(1).Visibility = Visibility.Visible;
                    Dimensions.Items.ElementAt(2).Visibility = Visibility.Visible;
                    break;
                case PositionModeEnum.RelativeNorth:
                case PositionModeEnum.RelativeEast:
                    Dimensions.Items.ElementAt(1).Visibility = Visibility.Visible;
                    Dimensions.Items.ElementAt(2).Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }

            // The three fields carry X, Y and Z in red, green and light blue; in the north and
            // east modes the first field holds the signed distance and the third the height.
            Dimensions.Items.ElementAt(0).Foreground = Colors.Red;
            Dimensions.Items.ElementAt(1).Foreground = Colors.Green;
            Dimensions.Items.ElementAt(2).Foreground = Colors.LightBlue;

            #endregion

            // Both handlers are attached once here, when the view model is built.
            Dimensions.DimensionChanged += Dimensions_DimensionChanged;
            ModeChanged += PositionInputWindowVM_ModeChanged;
        }

        /// <summary>
        /// Reapplies field visibility for the new Mode, then replays the stored point pair through
        /// Transform, so the fields switch at once, for example from absolute coordinates to the
        /// offset between the two points, without waiting for the next mouse move.
        /// </summary>
        private void PositionInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            #region Hiding & Coloring the Input fields

            switch (Mode)
            {
                case PositionModeEnum.Absolute:
                case PositionModeEnum.Relative:
                    Dimensions.Items.ElementAt(1).Visibility = Visibility.Visible;
                    Dimensions.Items.ElementAt(2).Visibility = Visibility.Visible;
                    break;
                case PositionModeEnum.RelativeNorth:
                case PositionModeEnum.RelativeEast:
                    Dimensions.Items.ElementAt(1).Visibility = Visibility.Visible;
                    Dimensions.Items.ElementAt(2).Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }

            #endregion

            Transform(newPoint, referencePoint);
        }

        private void Dimensions_DimensionChanged(object sender, SIMULTAN.UI.Controls.MouseFollowWindow.DimensionChangedEventArgs e)
        {
            // Index 1 is the second field. The north and east modes always write 0 there, so
            // focusing it leaves those modes for Relative, where all three components carry a
            // value.
            if (e.ActiveDimension == 1)
            {
                if (Mode == PositionModeEnum.RelativeNorth || Mode == PositionModeEnum.RelativeEast)
                {
                    Mode = PositionModeEnum.Relative;
                }
            }
        }

        /// <summary>
        /// When the Key corresponding to the keypoint lock ist pressed.
        /// Disables and enables Changing between Easting and Northing...
        /// </summary>
        /// <param name="args"></param>
        public override void KeyDown(KeyEventArgs args)
        {
            base.KeyDown(args);
            // In RelativeEast mode this key pulls focus back to the first field, which holds the
            // east distance; the height stays in the third field.
            if (args.Key == Key.Oem2 && Mode == PositionModeEnum.RelativeEast)
            {
                if (Dimensions.ActiveDimension > 0)
                {
                    Dimensions.ActiveDimension = 0;
                }
            }
        }

        /// <summary>
        /// The actual Transformtion function of the UI
        /// </summary>
        /// <param name="newPoint">the new point in Georeferncd space</param>
        /// <param name="referencePoint">the old point in Georeferenced space</param>
        public void Transform(Vector3D newPoint, Point3D referencePoint)
        {
            // The window is updated before the new values are stored and written into the fields.
            MouseMove(); // Updates the Window

            // Stored before the north and east branches change their local copies; Vector3D and
            // Point3D are structs, so those edits never reach these fields.
            this.newPoint = newPoint;
            this.referencePoint = referencePoint;

            var vec = new Vector3D(0, 0, 0);
            // Relative example: newPoint (5, 7, 2) and referencePoint (1, 2, 0) give fields (4, 5,
            // 2). Absolute shows newPoint itself, and an unmatched mode leaves (0, 0, 0).
            if (Mode == PositionModeEnum.Relative)
            {
                vec = this.newPoint - (Vector3D)referencePoint;
            }
            else if (Mode == PositionModeEnum.Absolute)
            {
                vec = this.newPoint;
            }
            else if (Mode == PositionModeEnum.RelativeNorth)
            {
                // The start point takes the new height and the target keeps the reference X, so
                // both lie on one north–south line at the same height, and only the Y change
                // enters the geodesic calculation.
                var startPoint = referencePoint;
                startPoint.Z = newPoint.Z;
                newPoint.X = startPoint.X;
                var res = GeometryViewer.Algorithms.Geometric.GeoReferenceAlgorithms.VincentyIndirect(startPoint, (Point3D)newPoint);

                // The first item of the result is given the sign of the Y change, so moving south
                // yields a negative value in the first field, with 0 in the second and the height
                // in the third.
                var sign = newPoint.Y >= startPoint.Y ? 1 : -1;

                res.Item1 *= sign;  // add the direction of travel - so a positive y translation results in an positive x translation `somewhere`
                vec = new Vector3D(res.Item1, 0, newPoint.Z);
            }
            else if (Mode == PositionModeEnum.RelativeEast)
            {
                // Mirror of the north branch: the target keeps the reference Y, so only the X
                // change is measured, and the sign follows the X change.
                var startPoint = referencePoint;
                startPoint.Z = newPoint.Z;
                newPoint.Y = referencePoint.Y;
                var res = GeometryViewer.Algorithms.Geometric.GeoReferenceAlgorithms.VincentyIndirect(startPoint, (Point3D)newPoint);

                var sign = newPoint.X >= startPoint.X  ? 1 : -1;

                res.Item1 *= sign;  // add the direction of travel - so a positive x translation results in an positive x translation `somewhere`
                vec = new Vector3D(res.Item1, 0, newPoint.Z);
            }

            // Fields are written in the order X, Y, Z, matching the colors set in the constructor.
            Dimensions.SetValues(new List<double> { vec.X, vec.Y, vec.Z });
        }

        /// <summary>
        /// Inverse of Transform: turns the field values into an offset from referencePoint.
        /// Relative mode returns the fields unchanged. Absolute example: fields (105, 20, 3) with
        /// reference (100, 10, 0) give (5, 10, 3).
        /// </summary>
        public Vector3D TransformVector(Point3D referencePoint)
        {
            Vector3D vec = new Vector3D(Dimensions.Items.ElementAt(0).Value, Dimensions.Items.ElementAt(1).Value, Dimensions.Items.ElementAt(2).Value);

            if (Mode == PositionModeEnum.Absolute)
            {
                vec = vec - (Vector3D)referencePoint;
            }
            else if (Mode == PositionModeEnum.RelativeNorth)
            {
                Point3D refP = referencePoint;
                refP.Z = vec.Z;

                // The first field's value is passed along with 0 for north or 90 for east,
                // starting from the reference point raised to the third field's height. The first
                // item returned is a point, and subtracting the unmodified reference gives the
                // offset.
                vec = GeometryViewer.Algorithms.Geometric.GeoReferenceAlgorithms.VincentyDirect(refP, 0, vec.X, 1E-17).Item1 - referencePoint;
            }
            else if (Mode == PositionModeEnum.RelativeEast)
            {
                Point3D refP = referencePoint;
                refP.Z = vec.Z;

                vec = GeometryViewer.Algorithms.Geometric.GeoReferenceAlgorithms.VincentyDirect(refP, 90, vec.X, 1E-17).Item1 - referencePoint;
            }

            return vec;
        }
    }

}
