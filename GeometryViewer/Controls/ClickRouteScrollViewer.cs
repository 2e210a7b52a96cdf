using System.Windows.Controls;
using System.Windows.Input;

namespace GeometryViewer.Controls
{
    /// <summary>
    /// A ScrollViewer that does not consume mouse clicks. A plain ScrollViewer takes the focus and marks
    /// button presses as handled; this one lets them route on to the elements below (e.g. the viewport
    /// underneath an overlay).
    /// </summary>
    public class ClickRouteScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Leaves the event unhandled and the focus where it is
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Leaves the event unhandled and the focus where it is
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }
    }
}
