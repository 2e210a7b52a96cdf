using SIMULTAN.UI.Controls.FastTreeView;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SIMULTAN.UI.Controls.Overlays
{
    /// <summary>
    /// How a tree item is marked
    /// </summary>
    public enum FastTreeViewItemAdornerMode
    {
        /// <summary>A frame around the item</summary>
        Highlight,
        /// <summary>A line at the left side of the item</summary>
        LeftLine,
        /// <summary>A frame around the item, but only when the item is not selected</summary>
        HighlighIfNotSelected,
    }

    /// <summary>
    /// Which part of a tree item is marked
    /// </summary>
    public enum FastTreeViewItemAdornerHighlightMode
    {
        /// <summary>The item itself</summary>
        None,
        /// <summary>The item together with all its shown descendants</summary>
        Full,
        /// <summary>A line at the top edge of the item (insert before)</summary>
        InsertTop,
        /// <summary>A line at the bottom edge of the item (insert after)</summary>
        InsertBottom,
    }

    /// <summary>
    /// Marks an item of a <see cref="FastTreeView.FastTreeView"/> during drag and drop. <see cref="AdornerManager.Update"/> takes
    /// the item (its container or its view model) and a tuple (string text, <see cref="FastTreeViewItemAdornerHighlightMode"/>).
    /// </summary>
    public class FastTreeViewAdornerManager : AdornerManager
    {
        /// <param name="mode">How items are marked</param>
        public FastTreeViewAdornerManager(FastTreeView.FastTreeView tree, FastTreeViewItemAdornerMode mode)
            : base(AdornerLayer.GetAdornerLayer(tree),
                  (item, data) => CreateAdorner(tree, mode, item, data),
                  (adorner, item, data) => ((FastTreeViewItemAdorner)adorner).SetData(data),
                  tree)
        { }

        private static Adorner CreateAdorner(FastTreeView.FastTreeView tree, FastTreeViewItemAdornerMode mode, object item, object data)
        {
            var container = item as FastTreeViewListBoxItem ?? tree.ContainerFromItem(item);
            if (container == null)
                return null;
            var adorner = new FastTreeViewItemAdorner(tree, container, mode);
            adorner.SetData(data);
            return adorner;
        }
    }

    /// <summary>
    /// The adorner that marks an item of a <see cref="FastTreeView.FastTreeView"/>
    /// </summary>
    public class FastTreeViewItemAdorner : Adorner
    {
        private FastTreeView.FastTreeView tree;
        private FastTreeViewListBoxItem container;
        private FastTreeViewItemAdornerMode mode;
        private string text = null;
        private FastTreeViewItemAdornerHighlightMode highlightMode = FastTreeViewItemAdornerHighlightMode.None;

        /// <param name="tree">The tree (the adorned element)</param>
        /// <param name="container">The container of the marked item</param>
        /// <param name="mode">How the item is marked</param>
        public FastTreeViewItemAdorner(FastTreeView.FastTreeView tree, FastTreeViewListBoxItem container, FastTreeViewItemAdornerMode mode) : base(tree)
        {
            this.tree = tree;
            this.container = container;
            this.mode = mode;
            this.IsHitTestVisible = false;
            this.Focusable = false;
        }

        /// <summary>
        /// Sets the text and the highlight mode
        /// </summary>
        /// <param name="data">A tuple (string, <see cref="FastTreeViewItemAdornerHighlightMode"/>), or null</param>
        public void SetData(object data)
        {
            if (data is ValueTuple<string, FastTreeViewItemAdornerHighlightMode> tuple)
            {
                this.text = tuple.Item1;
                this.highlightMode = tuple.Item2;
            }
            else
            {
                this.text = null;
                this.highlightMode = FastTreeViewItemAdornerHighlightMode.None;
            }
            this.InvalidateVisual();
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!this.container.IsVisible)
                return;

            var brush = (TryFindResource("DT_Brush_Selection") as Brush) ?? Brushes.DodgerBlue;
            var thickness = TryFindResource("DT_Drop_Border_Thickness") is double d ? d : 2.0;
            var pen = new Pen(brush, thickness);

            var topLeft = this.container.TranslatePoint(new Point(0, 0), this.tree);
            Rect itemArea = new Rect(topLeft, new Size(this.container.ActualWidth, this.container.ActualHeight));
            Rect area = itemArea;
            if (this.highlightMode == FastTreeViewItemAdornerHighlightMode.Full && this.container.Content != null)
            {
                var subtree = this.tree.SubtreeArea(this.tree.NodeFromItem(this.container.Content));
                if (!subtree.IsEmpty)
                    area = subtree;
            }

            switch (this.highlightMode)
            {
                case FastTreeViewItemAdornerHighlightMode.InsertTop:
                    drawingContext.DrawLine(pen, itemArea.TopLeft, itemArea.TopRight);
                    break;
                case FastTreeViewItemAdornerHighlightMode.InsertBottom:
                    drawingContext.DrawLine(pen, itemArea.BottomLeft, itemArea.BottomRight);
                    break;
                default:
                    if (this.mode == FastTreeViewItemAdornerMode.LeftLine)
                        drawingContext.DrawLine(pen, area.TopLeft, area.BottomLeft);
                    else if (this.mode == FastTreeViewItemAdornerMode.Highlight || !this.container.IsSelected)
                        drawingContext.DrawRectangle(Brushes.Transparent, pen, area);
                    break;
            }

            if (!string.IsNullOrEmpty(this.text))
            {
                var formatted = new FormattedText(this.text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface(this.tree.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    this.tree.FontSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(formatted, new Point(itemArea.Right - formatted.Width - 4, itemArea.Top + (itemArea.Height - formatted.Height) / 2));
            }
        }
    }

    /// <summary>
    /// Marks an item of a list view (or the whole list view when the item is null) during drag and drop
    /// </summary>
    public class ListViewAdornerManager : AdornerManager
    {
        private ListView listView;

        public ListViewAdornerManager(ListView listView)
            : base(AdornerLayer.GetAdornerLayer(listView), (item, data) => new FrameAdorner((UIElement)item), null, listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// Marks an item; a null item marks the whole list view
        /// </summary>
        /// <param name="item">The item container, or null</param>
        /// <param name="data">Not used</param>
        public override void Update(object item, object data)
        {
            base.Update(item as UIElement ?? this.listView, data);
        }
    }

    /// <summary>
    /// Draws a frame around the adorned element
    /// </summary>
    public class FrameAdorner : Adorner
    {
        /// <param name="adornedElement">The element to frame</param>
        public FrameAdorner(UIElement adornedElement) : base(adornedElement)
        {
            this.IsHitTestVisible = false;
            this.Focusable = false;
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            var brush = (TryFindResource("DT_Brush_Selection") as Brush) ?? Brushes.DodgerBlue;
            var thickness = TryFindResource("DT_Drop_Border_Thickness") is double d ? d : 2.0;
            drawingContext.DrawRectangle(Brushes.Transparent, new Pen(brush, thickness), new Rect(this.AdornedElement.RenderSize));
        }
    }
}
