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
    /// View model of the window that follows the mouse during a scale operation. The three fields hold the scaling factors
    /// along the axes; in the uniform modes only the first one is shown and used for all axes.
    /// </summary>
    public class ScaleInputWindowVM : DimensionInputWindowVM<ScaleModeEnum>
    {
        /// <summary>
        /// Kept so a mode change can refill the fields
        /// </summary>
        private double factor = 1.0;

        /// <summary>
        /// Creates the view model of the scale input window
        /// </summary>
        /// <param name="availableModes">The available modes, the first one is active</param>
        public ScaleInputWindowVM(Viewport3DX viewport, List<ScaleModeEnum> availableModes) :
            base(viewport: viewport,
                defaultValues: new List<double> { 1, 1, 1 },
                availableModes: availableModes,
                modeNames: null)
        {
            Dimensions.Items.ElementAt(0).Foreground = Colors.Red;
            Dimensions.Items.ElementAt(1).Foreground = Colors.Green;
            Dimensions.Items.ElementAt(2).Foreground = Colors.LightBlue;
            UpdateFieldVisibility();

            ModeChanged += ScaleInputWindowVM_ModeChanged;
        }

        private void ScaleInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            UpdateFieldVisibility();
            //Hidden fields can not be edited
            if (Dimensions.ActiveDimension > 0 && Mode != ScaleModeEnum.NonUniform)
                Dimensions.ActiveDimension = 0;
            Transform(factor);
        }

        /// <summary>
        /// The factors of the second and third axis are only shown where they can differ from the first one
        /// </summary>
        private void UpdateFieldVisibility()
        {
            var visibility = Mode == ScaleModeEnum.NonUniform ? Visibility.Visible : Visibility.Collapsed;
            Dimensions.Items.ElementAt(1).Visibility = visibility;
            Dimensions.Items.ElementAt(2).Visibility = visibility;
        }

        /// <summary>
        /// Shows a scaling factor (e.g. from the mouse) in all fields
        /// </summary>
        public void Transform(double factor)
        {
            this.factor = factor;
            Dimensions.SetValues(new List<double> { factor, factor, factor });
        }

        /// <summary>
        /// Returns the scaling factors given by the fields, along the axes of the coordinate system of the mode: the world axes,
        /// or in <see cref="ScaleModeEnum.Uniform2D"/> the two axes of the view plane (the view direction is not scaled)
        /// </summary>
        /// <returns>The factors along the first, second and third axis</returns>
        public Vector3D GetScalingFactor()
        {
            double x = Dimensions.Items.ElementAt(0).Value;

            if (Mode == ScaleModeEnum.NonUniform)
                return new Vector3D(x, Dimensions.Items.ElementAt(1).Value, Dimensions.Items.ElementAt(2).Value);
            if (Mode == ScaleModeEnum.Uniform2D)
                return new Vector3D(x, x, 1);
            return new Vector3D(x, x, x);
        }
    }
}
