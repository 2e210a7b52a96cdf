/*
 * A WPF canvas overlay that shows where the cursor has snapped, driven by a view model's
 * SnapChanged event. When the DataContext changes, the handler moves from the old view model to
 * the new one. Each event reads the current mode and position and redraws the markers. All four
 * markers are hidden first, then only the one for the current mode is shown and placed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Interaction logic for ViewportOverlay.xaml
    /// </summary>
    public partial class ViewportOverlay : Canvas
    {
        public ViewportOverlay()
        {
            InitializeComponent();
            // Subscribes on each DataContext change after unsubscribing from the previous view
            // model.
            DataContextChanged += ViewportOverlay_DataContextChanged;
        }

        /// <summary>
        /// Gets the view model for this control
        /// </summary>
        public ViewportOverlayVM VM { get { return DataContext as ViewportOverlayVM; } }

        private void ViewportOverlay_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewportOverlayVM oldVm = e.OldValue as ViewportOverlayVM;
            // Detaching from the old view model stops it redrawing this overlay and keeps handlers
            // from stacking up if the same view model is set again.
            if (oldVm != null)
            {
                oldVm.SnapChanged -= Vm_SnapChanged;
            }

            ViewportOverlayVM vm = DataContext as ViewportOverlayVM;
            if (vm != null)
            {
                /* Subscribe to SnapChanged -> Update UI */
                vm.SnapChanged += Vm_SnapChanged;
            }
        }

        /// <summary>
        /// Reads mode and position from the current DataContext rather than from the sender.
        /// </summary>
        private void Vm_SnapChanged(object sender, EventArgs e)
        {
            /* Update the snap UI with the new snap data */
            OnSnapModeChanged(VM.Mode, VM.Position, VM);
        }

        /// <summary>
        /// Called when the viewport snap mode changes
        /// </summary>
        /// <param name="mode">The new mode</param>
        /// <param name="point">The select 2D point</param>
        /// <param name="vm">The overlay viewmodel</param>
        private void OnSnapModeChanged(SnapModeEnum mode, Point point, ViewportOverlayVM vm)
        {
            /* Hide all */
            PART_PointSnapMarker.Visibility = Visibility.Hidden;
            // Hiding every marker first means a mode switch never leaves the previous marker
            // visible.
            PART_MiddleSnapMarker.Visibility = Visibility.Hidden;
            PART_OnLineSnapMarker.Visibility = Visibility.Hidden;
            PART_DirectionSnapMarker.Visibility = Visibility.Hidden;

            switch (mode)
            {
                case SnapModeEnum.Point:
                    PART_PointSnapMarker.Visibility = Visibility.Visible;
                    // Centers the marker on the point: with point (100,50) and a 10×10 marker,
                    // left is 95 and top is 45.
                    Canvas.SetLeft(PART_PointSnapMarker, point.X - (PART_PointSnapMarker.Width / 2.0));
                    Canvas.SetTop(PART_PointSnapMarker, point.Y - (PART_PointSnapMarker.Height / 2.0));
                    break;
                case SnapModeEnum.Middle:
                    PART_MiddleSnapMarker.Visibility = Visibility.Visible;
                    // Unlike the point marker, this one's top-left corner sits at the point, with
                    // no centering offset.
                    Canvas.SetLeft(PART_MiddleSnapMarker, point.X);
                    Canvas.SetTop(PART_MiddleSnapMarker, point.Y);
                    break;
                case SnapModeEnum.Line:
                    PART_OnLineSnapMarker.Visibility = Visibility.Visible;
                    Canvas.SetLeft(PART_OnLineSnapMarker, point.X);
                    Canvas.SetTop(PART_OnLineSnapMarker, point.Y);
                    break;
                case SnapModeEnum.Direction:
                    PART_DirectionSnapMarker.Visibility = Visibility.Visible;

                    Point base2DPoint = vm.SnapReferencePoint2D;
                    // Direction runs from the snap reference point to the snapped point.
                    Vector dirVector = point - base2DPoint;

                    // A near-zero vector has no usable direction, so the line keeps its previous
                    // endpoints.
                    if (dirVector.Length > 0.001)
                    {
                        dirVector.Normalize();
                        // The line extends 10000 units each way so it crosses the whole viewport:
                        // base (0,0) and point (3,4) give unit (0.6,0.8) and endpoints
                        // (-6000,-8000) to (6000,8000).
                        PART_DirectionSnapMarker.X1 = base2DPoint.X - (dirVector.X * 10000.0);
                        PART_DirectionSnapMarker.Y1 = base2DPoint.Y - (dirVector.Y * 10000.0);
                        PART_DirectionSnapMarker.X2 = base2DPoint.X + (dirVector.X * 10000.0);
                        PART_DirectionSnapMarker.Y2 = base2DPoint.Y + (dirVector.Y * 10000.0);
                    }

                    break;
                // Any other mode leaves every marker hidden.
                default:
                    break;
            }
        }
    }
}
