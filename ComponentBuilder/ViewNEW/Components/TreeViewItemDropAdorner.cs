using SIMULTAN.UI.Controls.FastTreeView;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ComponentBuilder.ViewNEW.Components
{
    /// <summary>
    /// Marker for where a tree view item can be dropped
    /// </summary>
    [Obsolete("Only here because the text rendering has to be ported")]
    public class TreeViewItemDropAdorner : Adorner
    {
        /// <summary>
        /// Area covered by the adorned element; it starts at the element's size and is recomputed
        /// on each render for tree items.
        /// </summary>
        private Rect area;
        FastTreeView treeView;
        object adornedElement;

        private string text;

        /// <summary>
        /// Element to clip the drawing with
        /// </summary>
        private FrameworkElement clippingElement;

        /// <summary>
        /// Creates a new <see cref="TreeViewItemDropAdorner"/>
        /// </summary>
        /// <param name="adornedElement"><see cref="FrameworkElement"/> to mark as the target for dropping</param>
        /// <param name="treeView"><see cref="FastTreeView"/> that contains <paramref name="adornedElement"/></param>
        /// <param name="clippingElement"><see cref="FrameworkElement"/> used for determining the start of <paramref name="treeView"/></param>
        /// <param name="text">Text for insert position</param>
        public TreeViewItemDropAdorner(object adornedElement, FastTreeView treeView, FrameworkElement clippingElement, string text) : base(treeView)
        {
            this.text = text;

            // Not hit-test visible and not focusable, so the marker never takes drag events or
            // focus from the tree below it.
            this.IsHitTestVisible = false;
            this.Focusable = false;

            this.clippingElement = clippingElement;
            this.treeView = treeView;
            this.adornedElement = adornedElement;

            if (adornedElement is FrameworkElement fe)
            {
                area = new Rect(0, 0, fe.ActualWidth, fe.ActualHeight);
            }
        }

        /// <summary>
        /// Renders the adorner
        /// </summary>
        /// <param name="drawingContext">the drawing object</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Turns the clipping element's origin into adorner coordinates by going through screen
            // coordinates, so drawing is clipped to the visible part of the tree even when it is
            // scrolled.
            var clippingScreenPos = clippingElement.PointToScreen(new Point(0, 0));
            var clippingPos = this.AdornedElement.PointFromScreen(clippingScreenPos);
            drawingContext.PushClip(new RectangleGeometry(new Rect(clippingPos.X, clippingPos.Y, clippingElement.ActualWidth, clippingElement.ActualHeight)));

            if (adornedElement is FastTreeViewItem tvi)
            {
                // For tree items the marked area is the whole subtree, recomputed on every render
                // so it follows expand and collapse.
                area = treeView.SubtreeArea(tvi);
            }

            // Only X is shifted by the clipping offset; Y is used as given. Both resources must
            // exist or FindResource throws, and the thickness must be a double for the cast.
            drawingContext.DrawRectangle(Brushes.Transparent, new Pen(
                Application.Current.FindResource("DT_Brush_Selection") as Brush, (double)Application.Current.FindResource("DT_Drop_Border_Thickness")),
                new Rect(area.X + clippingPos.X, area.Y, area.Width, area.Height));

            // Pops the clip pushed above; pushes and pops must stay paired.
            drawingContext.Pop();
        }
    }
}
