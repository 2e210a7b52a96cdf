/*
 * Drives a mouse-following input window for rotation with four fields: an angle, followed by the
 * X, Y and Z parts of a rotation axis. Transform writes the given angle and axis into the fields
 * and stores them. GetRotation reads the angle back from the first field but returns the stored
 * axis. Only the angle field is shown, and both the field-change and mode-change handlers keep the
 * axis fields collapsed and the focus on the angle.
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
    /// ViewModel Class of the DimensionInputWindow in Viewport.
    /// This Window creates an Input for rotation.
    /// </summary>
    public class RotateInputWindowVM : DimensionInputWindowVM<RotateModeEnum>
    {
        /// <summary>
        /// Last values given to Transform, replayed when the mode changes; GetRotation also
        /// overwrites angleInDeg with the current angle field.
        /// </summary>
        private double angleInDeg;
        private Vector3D rotationAxis;
        private Point3D referencePoint;

        /// <summary>
        /// Creates the Rotate Input Window
        /// </summary>
        /// <param name="viewport">The Viewport</param>
        /// <param name="availableModes">The available modes</param>
        public RotateInputWindowVM(Viewport3DX viewport, List<RotateModeEnum> availableModes) :
            base(viewport: viewport,
                defaultValues: new List<double> { 0, 0, 0, 0 },
                availableModes: availableModes,
                modeNames: new Dictionary<RotateModeEnum, (string, string, string)> {
                { RotateModeEnum.Relative, (  SIMULTAN.Lang.SP_ROTATEWINDOW_RELATIVE,
                                              SIMULTAN.Lang.SP_ROTATEWINDOW_RELATIVE_TIP, "") },
                })
        {
            #region Hiding & Coloring input Fields

            // The axis fields start hidden, so only the angle is offered for editing; their colors
            // follow the X, Y and Z colors of the position window.
            Dimensions.Items.ElementAt(1).Visibility = Visibility.Collapsed;
            Dimensions.Items.ElementAt(2).Visibility = Visibility.Collapsed;
            Dimensions.Items.ElementAt(3).Visibility = Visibility.Collapsed;

            Dimensions.Items.ElementAt(0).Foreground = Colors.White;
            Dimensions.Items.ElementAt(1).Foreground = Colors.Red;
            Dimensions.Items.ElementAt(2).Foreground = Colors.Green;
            Dimensions.Items.ElementAt(3).Foreground = Colors.LightBlue;

            #endregion

            Dimensions.DimensionChanged += Dimensions_DimensionChanged;
            ModeChanged += RotateInputWindowVM_ModeChanged;
        }

        private void RotateInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            // Relative is the only mode given a name in the constructor; for it the field layout
            // is reset before the stored rotation is written back.
            if (Mode == RotateModeEnum.Relative)
            {
                #region Hiding & Coloring input Fields

                Dimensions.Items.ElementAt(0).Visibility = Visibility.Visible;
                Dimensions.Items.ElementAt(1).Visibility = Visibility.Collapsed;
                Dimensions.Items.ElementAt(2).Visibility = Visibility.Collapsed;
                Dimensions.Items.ElementAt(3).Visibility = Visibility.Collapsed;

                #endregion
            }
            Transform(angleInDeg, rotationAxis, referencePoint);
        }

        private void Dimensions_DimensionChanged(object sender, SIMULTAN.UI.Controls.MouseFollowWindow.DimensionChangedEventArgs e)
        {
            // Any move to an axis field sends focus back to the angle and collapses the axis
            // fields again, so focus stays on the angle.
            if (e.ActiveDimension > 0)
            {
                #region Hiding & Coloring input Fields

                Dimensions.ActiveDimension = 0;
                Dimensions.Items.ElementAt(0).Visibility = Visibility.Visible;
                Dimensions.Items.ElementAt(1).Visibility = Visibility.Collapsed;
                Dimensions.Items.ElementAt(2).Visibility = Visibility.Collapsed;
                Dimensions.Items.ElementAt(3).Visibility = Visibility.Collapsed;

                #endregion
            }
        }

        /// <summary>
        /// Called when the Window recieves a KeyDown.
        /// </summary>
        /// <param name="args"></param>
        public override void KeyDown(KeyEventArgs args)
        {
            base.KeyDown(args);
        }

        /// <summary>
        /// Transforms the UI.
        /// </summary>
        /// <param name="angleInDeg">The preferred angle</param>
        /// <param name="rotationAxis">The Preferred rotation Axis</param>
        /// <param name="referencePoint">the reference point</param>
        public void Transform(double angleInDeg, Vector3D rotationAxis, Point3D referencePoint)
        {
            // Example: Transform(45, (0, 0, 1), p) writes the fields (45, 0, 0, 1).
            MouseMove();

            this.angleInDeg = angleInDeg;
            this.rotationAxis = rotationAxis;
            this.referencePoint = referencePoint;
            Dimensions.SetValues(new List<double> { angleInDeg, rotationAxis.X, rotationAxis.Y, rotationAxis.Z });
        }

        /// <summary>
        /// Returns the angle as currently typed in the first field and stores it, so a later mode
        /// change replays it; the axis is the one from the last Transform call, not read from the
        /// fields.
        /// </summary>
        public (double, Vector3D) GetRotation()
        {
            angleInDeg  = Dimensions.Items.ElementAt(0).Value;
            var axis = rotationAxis;

            return (angleInDeg, axis);
        }
    }
}
