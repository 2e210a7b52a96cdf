using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SIMULTAN.UI.Controls.Behaviours
{
    /// <summary>
    /// An element that can start a drag operation. Controls such as the <see cref="FastTreeView.FastTreeView"/> execute
    /// <see cref="StartDragCommand"/> of the nearest such element above them when the user starts to drag an item.
    /// </summary>
    public interface IDragCommandSource
    {
        /// <summary>
        /// Starts the drag; the parameter is the dragged item. May be null when the element does not support dragging.
        /// </summary>
        ICommand StartDragCommand { get; }
    }

    /// <summary>
    /// Scrolls a scroll area while something is dragged close to one of its edges
    /// </summary>
    public static class ScrollOnDragBehaviour
    {
        /// <summary>
        /// The distance (in device independent units) scrolled per step at the edge
        /// </summary>
        public static double Speed { get; set; } = 10.0;

        /// <summary>
        /// The thickness of the edge area that scrolls
        /// </summary>
        public static double Range { get; set; } = 20.0;

        /// <summary>
        /// Enables scrolling on drag for an element. The element or one of its children has to contain a <see cref="ScrollViewer"/>.
        /// </summary>
        /// <param name="obj">The element</param>
        /// <param name="value">True to enable</param>
        public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ScrollOnDragBehaviour),
                new PropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                if ((bool)e.NewValue)
                    element.PreviewDragOver += Element_PreviewDragOver;
                else
                    element.PreviewDragOver -= Element_PreviewDragOver;
            }
        }

        private static void Element_PreviewDragOver(object sender, DragEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer ?? FindScrollViewer(sender as DependencyObject);
            if (scrollViewer == null)
                return;

            var position = e.GetPosition(scrollViewer);
            double delta = ScrollDelta(position.Y, scrollViewer.ActualHeight);
            if (delta != 0)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + delta);
            delta = ScrollDelta(position.X, scrollViewer.ActualWidth);
            if (delta != 0)
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + delta);
        }

        /// <summary>
        /// Returns how far to scroll for a position along one axis: -<see cref="Speed"/> inside the start edge area,
        /// +<see cref="Speed"/> inside the end edge area, 0 elsewhere
        /// </summary>
        /// <param name="position">The position along the axis</param>
        /// <param name="length">The length of the scroll area along the axis</param>
        public static double ScrollDelta(double position, double length)
        {
            if (length <= 2 * Range)
                return 0;
            if (position < Range)
                return -Speed;
            if (position > length - Range)
                return Speed;
            return 0;
        }

        private static ScrollViewer FindScrollViewer(DependencyObject element)
        {
            if (element == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is ScrollViewer sv)
                    return sv;
                var result = FindScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
