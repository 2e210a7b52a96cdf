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
    /// View model of the window that follows the mouse during a move and shows (and takes) the translation.
    /// Modes: <see cref="PositionModeEnum.Relative2D"/> shows the offset in the view plane (x to the right, y up),
    /// <see cref="PositionModeEnum.Relative"/> the offset in world coordinates and
    /// <see cref="PositionModeEnum.Absolute"/> the target position.
    /// </summary>
    public class PositionInputWindowVM : DimensionInputWindowVM<PositionModeEnum>
    {
        /// <summary>
        /// The last offset and view passed to Transform, kept so a mode change can show the same offset in the new mode
        /// </summary>
        private Vector3D moveVector;
        private Point3D referencePoint;
        private Matrix3D viewMatrix = Matrix3D.Identity;

        /// <summary>
        /// Creates the view model of the position input window
        /// </summary>
        /// <param name="availableModes">The available modes, the first one is active</param>
        public PositionInputWindowVM(Viewport3DX viewport, List<PositionModeEnum> availableModes) :
            base(viewport: viewport,
                 defaultValues: new List<double> { 0, 0, 0 },
                 availableModes: availableModes,
                 modeNames: new Dictionary<PositionModeEnum, (string, string, string)> {
                     { PositionModeEnum.Relative2D, (SIMULTAN.Lang.GEO_POSITIONWINDOW_RELATIVE2D, SIMULTAN.Lang.GEO_POSITIONWINDOW_RELATIVE2D_TIP, "") },
                     { PositionModeEnum.Relative, (SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE, SIMULTAN.Lang.SP_POSITIONWINDOW_RELATIVE_TIP, "") },
                     { PositionModeEnum.Absolute, (SIMULTAN.Lang.SP_POSITIONWINDOW_ABSOLUTE, SIMULTAN.Lang.SP_POSITIONWINDOW_ABSOLUTE_TIP, "") },
                 })
        {
            Dimensions.Items.ElementAt(0).Foreground = Colors.Red;
            Dimensions.Items.ElementAt(1).Foreground = Colors.Green;
            Dimensions.Items.ElementAt(2).Foreground = Colors.LightBlue;
            UpdateFieldVisibility();

            ModeChanged += PositionInputWindowVM_ModeChanged;
        }

        private void PositionInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            UpdateFieldVisibility();
            //The hidden depth field can not be edited
            if (Dimensions.ActiveDimension == 2 && Mode == PositionModeEnum.Relative2D)
                Dimensions.ActiveDimension = 0;
            Transform(moveVector, referencePoint, viewMatrix);
        }

        /// <summary>
        /// In the view plane there is no depth, so the third field is hidden in <see cref="PositionModeEnum.Relative2D"/>
        /// </summary>
        private void UpdateFieldVisibility()
        {
            Dimensions.Items.ElementAt(2).Visibility = Mode == PositionModeEnum.Relative2D ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Shows an offset (e.g. from the mouse) in the fields, in the representation of the current mode
        /// </summary>
        /// <param name="moveVector">The offset in world coordinates</param>
        /// <param name="referencePoint">The start point of the move</param>
        /// <param name="viewMatrix">The view matrix of the camera (world to view)</param>
        public void Transform(Vector3D moveVector, Point3D referencePoint, Matrix3D viewMatrix)
        {
            this.moveVector = moveVector;
            this.referencePoint = referencePoint;
            this.viewMatrix = viewMatrix;

            Vector3D values = moveVector;
            if (Mode == PositionModeEnum.Absolute)
                values = (Vector3D)(referencePoint + moveVector);
            else if (Mode == PositionModeEnum.Relative2D)
                values = viewMatrix.Transform(moveVector);

            Dimensions.SetValues(new List<double> { values.X, values.Y, values.Z });
        }

        /// <summary>
        /// Turns the values of the fields back into an offset in world coordinates
        /// </summary>
        /// <param name="referencePoint">The start point of the move</param>
        /// <param name="viewMatrix">The view matrix of the camera (world to view)</param>
        /// <returns>The offset from the reference point</returns>
        public Vector3D TransformVector(Point3D referencePoint, Matrix3D viewMatrix)
        {
            Vector3D vec = new Vector3D(Dimensions.Items.ElementAt(0).Value, Dimensions.Items.ElementAt(1).Value, Dimensions.Items.ElementAt(2).Value);

            if (Mode == PositionModeEnum.Absolute)
            {
                vec = vec - (Vector3D)referencePoint;
            }
            else if (Mode == PositionModeEnum.Relative2D)
            {
                //Offset in view coordinates, back to world coordinates (rotation part of the view matrix only). The hidden
                //depth is 0 for a mouse move in the view plane and keeps a snap target's depth
                var inverse = viewMatrix;
                if (inverse.HasInverse)
                {
                    inverse.Invert();
                    vec = inverse.Transform(vec);
                }
            }

            return vec;
        }
    }
}
