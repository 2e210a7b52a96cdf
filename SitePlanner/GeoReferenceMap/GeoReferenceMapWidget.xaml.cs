/*
 * Handles a map image in a scroll viewer and view box. Users can zoom with the wheel, pan by
 * dragging, and place or select geo-reference markers while the view model allows editing. Zoom is
 * a factor applied to the image's natural size, which InitializeMapViewBox captures. ZoomFactor,
 * HorizontalScroll and VerticalScroll are dependency properties kept in step with the scroll
 * viewer. Marker placement starts with the view model's event, which focuses the viewer and
 * captures the mouse. Mouse moves update the marker's normalized position, mouse up commits it and
 * Escape cancels. Handlers subscribe on Loaded and unsubscribe on Unloaded.
 */
using ParameterStructure.SitePlanner;
using SharpDX.Direct3D11;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SitePlanner.GeoReferenceMap
{
    /// <summary>
    /// Interaction logic for GeoReferenceMapWidget.xaml
    /// </summary>
    public partial class GeoReferenceMapWidget : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// A value of 0 means the image is not fitted yet. InitializeMapViewBox replaces 0 with the
        /// fit-to-viewport factor.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor",
                                        typeof(double),
                                        typeof(GeoReferenceMapWidget),
                                        new PropertyMetadata(0d));

        public static readonly DependencyProperty HorizontalScrollProperty =
            DependencyProperty.Register("HorizontalScroll",
                                        typeof(double),
                                        typeof(GeoReferenceMapWidget),
                                        new PropertyMetadata(0d));

        public static readonly DependencyProperty VerticalScrollProperty =
            DependencyProperty.Register("VerticalScroll",
                                        typeof(double),
                                        typeof(GeoReferenceMapWidget),
                                        new PropertyMetadata(0d));

        #endregion
        #region CLR Properties

        /// <summary>
        /// DataContext must be a GeoReferenceMapVM before any handler runs.
        /// </summary>
        private GeoReferenceMapVM VM => (GeoReferenceMapVM)this.DataContext;

        public double ZoomFactor { get => (double)GetValue(ZoomFactorProperty); set => SetValue(ZoomFactorProperty, value); }

        public double HorizontalScroll { get => (double)GetValue(HorizontalScrollProperty); set => SetValue(HorizontalScrollProperty, value); }

        public double VerticalScroll { get => (double)GetValue(VerticalScrollProperty); set => SetValue(VerticalScrollProperty, value); }

        #endregion

        /// <summary>
        /// This is the image's unscaled size, measured in InitializeMapViewBox. Both zooming and
        /// normalized marker positions are based on it.
        /// </summary>
        private double initialViewBoxWidth;
        private double initialViewBoxHeight;

        private bool isPanning;
        private Point panningStartPoint;

        public GeoReferenceMapWidget()
        {
            InitializeComponent();
        }

        #region Event-Handler

        /// <summary>
        /// Zooms so that the image point under the mouse stays under it. The mouse position is
        /// divided by the old zoom and multiplied by the new one, and the difference is scrolled.
        /// At zoom 1, mouse x = 200 and a delta of 120, the zoom becomes about 1.0667. The point
        /// moves to about 213.3, so the view scrolls 13.3 to the right.
        /// </summary>
        private void PART_ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(VM.IsEditingEnabled)
            {
                // Marking the event handled stops the scroll viewer from also scrolling on the
                // wheel.
                e.Handled = true;

                var mousePosBeforeImg = e.GetPosition(this.PART_MapViewBox);
                var mousePos = mousePosBeforeImg;

                mousePosBeforeImg.X /= ZoomFactor;
                mousePosBeforeImg.Y /= ZoomFactor;

                // The lower bound keeps the larger image side at least 100 units wide. For a 1000
                // by 500 image, the zoom cannot drop below 0.1.
                ZoomFactor = Math.Max(100 / Math.Max(initialViewBoxWidth, initialViewBoxHeight), ZoomFactor + e.Delta * 0.2 / 360);
                PART_MapViewBox.Width = initialViewBoxWidth * ZoomFactor;
                PART_MapViewBox.Height = initialViewBoxHeight * ZoomFactor;

                var mousePosAfterImg = new Point(mousePosBeforeImg.X * ZoomFactor, mousePosBeforeImg.Y * ZoomFactor);
                var delta = mousePosAfterImg - mousePos;

                PanDelta(delta);
            }
        }

        /// <summary>
        /// Panning only starts when no marker is being placed. Capturing the mouse keeps move and
        /// up events coming even when the pointer leaves the view box.
        /// </summary>
        private void PART_MapViewBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (VM.IsEditingEnabled && !VM.IsAddingGeoReference)
            {
                this.isPanning = true;
                this.panningStartPoint = e.GetPosition(PART_MapViewBox);
                PART_MapViewBox.CaptureMouse();
            }
        }

        private void PART_MapViewBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (VM.IsEditingEnabled)
            {
                if (VM.IsAddingGeoReference)
                {
                    // In placing mode, mouse up fixes the final position and commits it. It also
                    // releases the capture taken when placing started.
                    var clickPos = e.GetPosition(PART_MapImage);

                    VM.SelectedGeoReference.ImagePosition = GetNormalizedImageClickPosition(clickPos);

                    VM.CommitAddingGeoReference();
                    PART_MapViewBox.ReleaseMouseCapture();
                }
                else
                {
                    if (isPanning)
                    {
                        this.isPanning = false;
                        PART_MapViewBox.ReleaseMouseCapture();
                    }
                }
            }
        }

        private void PART_MapViewBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (VM.IsEditingEnabled)
            {
                if (this.isPanning)
                {
                    var viewBox = PART_MapViewBox;
                    Point p = e.GetPosition(viewBox);

                    // The delta is taken from the fixed start point: scrolling by it brings the
                    // pressed point of the image back under the mouse.
                    Vector delta = this.panningStartPoint - p;
                    PanDelta(delta);
                }
                // While a marker is being placed, it follows the mouse on every move.
                if (VM.IsAddingGeoReference)
                {
                    var clickPos = e.GetPosition(PART_MapImage);
                    VM.SelectedGeoReference.ImagePosition = this.GetNormalizedImageClickPosition(clickPos);
                }
            }
        }

        /// <summary>
        /// Clamps the point to 0 through size - 1 and then divides by size - 1, so both coordinates
        /// end up between 0 and 1. For a width of 501, x = 250 gives 0.5 and x = -10 gives 0.
        /// </summary>
        private Point GetNormalizedImageClickPosition(Point click)
        {
            var maxX = this.initialViewBoxWidth - 1;
            var maxY = this.initialViewBoxHeight - 1;
            click = ClipCursorPos(click, new Point(0, 0), new Point(maxX, maxY));

            return new Point(click.X / (this.initialViewBoxWidth - 1), click.Y / (this.initialViewBoxHeight - 1));
        }

        /// <summary>
        /// The view box is only sized in editing mode, but the event subscriptions are made in
        /// either mode.
        /// </summary>
        private void PART_MapViewBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (VM.IsEditingEnabled)
            {
                InitializeMapViewBox();
            }
            VM.OnAddingGeoReferenceStarted += VM_OnAddingGeoReferenceStarted;
            PART_MapImage.SizeChanged  += PART_MapImage_SizeChanged;
        }
        
        private void PART_MapViewBox_Unloaded(object sender, RoutedEventArgs e)
        {
            VM.OnAddingGeoReferenceStarted -= VM_OnAddingGeoReferenceStarted;
            PART_MapImage.SizeChanged -= PART_MapImage_SizeChanged;
        }

        private void PART_MapImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resetting the zoom to 0 makes InitializeMapViewBox fit the resized image again.
            this.ZoomFactor = 0;
            InitializeMapViewBox();
        }

        private void InitializeMapViewBox()
        {
            this.initialViewBoxWidth = PART_MapImage.ActualWidth;
            this.initialViewBoxHeight = PART_MapImage.ActualHeight;

            if (ZoomFactor == 0)
            {
                // Taking the smaller ratio fits the whole image into the viewport. An 800 by 600
                // viewport and a 1600 by 600 image give a zoom of 0.5.
                ZoomFactor = Math.Min(PART_ScrollViewer.ActualWidth / initialViewBoxWidth, PART_ScrollViewer.ActualHeight / initialViewBoxHeight);
                HorizontalScroll = this.PART_ScrollViewer.HorizontalOffset;
                VerticalScroll = this.PART_ScrollViewer.VerticalOffset;
            }

            PART_MapViewBox.Width = initialViewBoxWidth * ZoomFactor;
            PART_MapViewBox.Height = initialViewBoxHeight * ZoomFactor;
        }

        private void VM_OnAddingGeoReferenceStarted(object sender, EventArgs e)
        {
            this.PART_ScrollViewer.Focus();
            // Captures the mouse so marker placement receives move and up events wherever the
            // pointer is.
            PART_MapViewBox.CaptureMouse();
        }

        private void PART_ScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (VM.IsEditingEnabled)
            {
                if (e.Key == Key.Escape)
                {
                    VM.CancelAddingGeoReference();
                    PART_MapViewBox.ReleaseMouseCapture();
                }
            }
        }
        #endregion

      

        private void Viewbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (VM.IsEditingEnabled)
            {
                var canvas = sender as FrameworkElement;
                // The sender's DataContext is used as the marker to select. If it is not an
                // ImageGeoReferenceVM, the selection becomes null.
                VM.SelectedGeoReference = canvas.DataContext as ImageGeoReferenceVM;
            }
        }
        

        /// <summary>
        /// Positive values scroll right and down. The offset is applied both to the mirrored
        /// properties and to the scroll viewer.
        /// </summary>
        private void PanDelta(Vector delta)
        {
            this.HorizontalScroll += delta.X;
            this.VerticalScroll += delta.Y;
            this.PART_ScrollViewer.ScrollToHorizontalOffset(this.PART_ScrollViewer.HorizontalOffset + delta.X);
            this.PART_ScrollViewer.ScrollToVerticalOffset(this.PART_ScrollViewer.VerticalOffset + delta.Y);
        }

        private Point ClipCursorPos(Point cursorPos, Point min, Point max)
        {
            // The minimum is applied after the maximum, so when min is greater than max, min wins.
            return new Point(Math.Max(Math.Min(cursorPos.X, max.X), min.X), Math.Max(Math.Min(cursorPos.Y, max.Y), min.Y));
        }

       
    }
}
