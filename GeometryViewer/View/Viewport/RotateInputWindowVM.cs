using HelixToolkit.Wpf.SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// View model of the window that follows the mouse during a rotation. The first field holds the angle in degrees,
    /// the other three the rotation axis. The axis can be typed only in <see cref="RotateModeEnum.Absolute"/>; in the
    /// other modes it is given by the rotate operation (view direction or from-to points).
    /// </summary>
    public class RotateInputWindowVM : DimensionInputWindowVM<RotateModeEnum>
    {
        /// <summary>
        /// Kept so a mode change can refill the fields
        /// </summary>
        private double angleInDeg;
        private Vector3D rotationAxis = new Vector3D(0, 1, 0);
        private Point3D referencePoint;

        /// <summary>
        /// Creates the view model of the rotate input window
        /// </summary>
        /// <param name="availableModes">The available modes, the first one is active</param>
        public RotateInputWindowVM(Viewport3DX viewport, List<RotateModeEnum> availableModes) :
            base(viewport: viewport,
                defaultValues: new List<double> { 0, 0, 0, 0 },
                availableModes: availableModes,
                modeNames: new Dictionary<RotateModeEnum, (string, string, string)> {
                    { RotateModeEnum.ViewRotation, (SIMULTAN.Lang.SP_ROTATEWINDOW_RELATIVE, SIMULTAN.Lang.SP_ROTATEWINDOW_RELATIVE_TIP, "") },
                    { RotateModeEnum.Absolute, (SIMULTAN.Lang.GEO_ROTATEWINDOW_ABSOLUTE, SIMULTAN.Lang.GEO_ROTATEWINDOW_ABSOLUTE_TIP, "") },
                    { RotateModeEnum.FromTo, (SIMULTAN.Lang.GEO_ROTATEWINDOW_FROMTO, SIMULTAN.Lang.GEO_ROTATEWINDOW_FROMTO_TIP, "") },
                })
        {
            Dimensions.Items.ElementAt(0).Foreground = Colors.White;
            Dimensions.Items.ElementAt(1).Foreground = Colors.Red;
            Dimensions.Items.ElementAt(2).Foreground = Colors.Green;
            Dimensions.Items.ElementAt(3).Foreground = Colors.LightBlue;
            UpdateFieldVisibility();

            ModeChanged += RotateInputWindowVM_ModeChanged;
        }

        private void RotateInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            UpdateFieldVisibility();
            //Hidden axis fields can not be edited
            if (Dimensions.ActiveDimension > 0 && Mode != RotateModeEnum.Absolute)
                Dimensions.ActiveDimension = 0;
            Transform(angleInDeg, rotationAxis, referencePoint);
        }

        /// <summary>
        /// The axis fields are only shown where the axis can be typed
        /// </summary>
        private void UpdateFieldVisibility()
        {
            var axisVisibility = Mode == RotateModeEnum.Absolute ? Visibility.Visible : Visibility.Collapsed;
            Dimensions.Items.ElementAt(1).Visibility = axisVisibility;
            Dimensions.Items.ElementAt(2).Visibility = axisVisibility;
            Dimensions.Items.ElementAt(3).Visibility = axisVisibility;
        }

        /// <summary>
        /// Shows a rotation in the fields
        /// </summary>
        /// <param name="angleInDeg">The angle in degrees</param>
        /// <param name="referencePoint">The center of the rotation</param>
        public void Transform(double angleInDeg, Vector3D rotationAxis, Point3D referencePoint)
        {
            this.angleInDeg = angleInDeg;
            this.rotationAxis = rotationAxis;
            this.referencePoint = referencePoint;
            Dimensions.SetValues(new List<double> { angleInDeg, rotationAxis.X, rotationAxis.Y, rotationAxis.Z });
        }

        /// <summary>
        /// Returns the rotation given by the fields: the typed angle, and in <see cref="RotateModeEnum.Absolute"/> the
        /// typed (normalized) axis. In the other modes the axis is the one last passed to <see cref="Transform"/>
        /// </summary>
        /// <returns>The angle in degrees and the rotation axis</returns>
        public (double, Vector3D) GetRotation()
        {
            angleInDeg = Dimensions.Items.ElementAt(0).Value;

            if (Mode == RotateModeEnum.Absolute)
            {
                var axis = new Vector3D(Dimensions.Items.ElementAt(1).Value, Dimensions.Items.ElementAt(2).Value, Dimensions.Items.ElementAt(3).Value);
                if (axis.LengthSquared > 0)
                {
                    axis.Normalize();
                    rotationAxis = axis;
                }
            }

            return (angleInDeg, rotationAxis);
        }
    }
}
