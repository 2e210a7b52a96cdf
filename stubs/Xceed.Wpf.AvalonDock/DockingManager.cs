// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the docking host, which shows a layout of panels and
// panes made of plain WPF controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// The docking host. It shows its <see cref="Layout"/>: panels as rows or columns separated by splitters, panes as
    /// tabs above the view of the selected content. Documents can be closed and anchorables hidden through their
    /// tabs. The models of <see cref="DocumentsSource"/> and <see cref="AnchorablesSource"/> get a document or
    /// anchorable each (in the first document pane, in the first anchorable pane).
    /// <see cref="ActiveContent"/> is the model of the active content; clicking into a content activates it.
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        private readonly Border rootBorder = new Border();
        private readonly List<Grid> builtGrids = new List<Grid>();
        private readonly Dictionary<LayoutContent, LayoutItem> items = new Dictionary<LayoutContent, LayoutItem>();
        private readonly Dictionary<ILayoutPane, PaneControl> paneControls = new Dictionary<ILayoutPane, PaneControl>();
        private readonly HashSet<LayoutContent> sourceContents = new HashSet<LayoutContent>();
        private bool refreshing, refreshPending, activating;

        /// <summary>
        /// Creates a docking manager with a layout holding one empty document pane
        /// </summary>
        public DockingManager()
        {
            this.rootBorder.SetBinding(Border.BackgroundProperty, new Binding(nameof(Background)) { Source = this });
            this.AddVisualChild(this.rootBorder);
            this.Layout = new LayoutRoot();
        }

        #region Events

        /// <summary>Raised when <see cref="ActiveContent"/> changes</summary>
        public event EventHandler ActiveContentChanged;
        /// <summary>Raised before the user closes a document; setting Cancel keeps it open</summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        /// <summary>Raised after a document has been closed</summary>
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        #endregion

        #region Properties

        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(LayoutRoot), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, OnLayoutPropertyChanged));
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register("DocumentsSource", typeof(IEnumerable), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register("AnchorablesSource", typeof(IEnumerable), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register("ActiveContent", typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveContentPropertyChanged));

        /// <summary>The layout shown</summary>
        public LayoutRoot Layout { get { return (LayoutRoot)GetValue(LayoutProperty); } set { SetValue(LayoutProperty, value); } }
        /// <summary>Models that get a document each</summary>
        public IEnumerable DocumentsSource { get { return (IEnumerable)GetValue(DocumentsSourceProperty); } set { SetValue(DocumentsSourceProperty, value); } }
        /// <summary>Models that get an anchorable each</summary>
        public IEnumerable AnchorablesSource { get { return (IEnumerable)GetValue(AnchorablesSourceProperty); } set { SetValue(AnchorablesSourceProperty, value); } }
        /// <summary>The model of the active content</summary>
        public object ActiveContent { get { return GetValue(ActiveContentProperty); } set { SetValue(ActiveContentProperty, value); } }

        /// <summary>
        /// The floating windows. Every content is docked in this host, so there are none.
        /// </summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            // Always empty in this stub, because it never floats a content, unlike AvalonDock,
            // where this lists the floating windows of contents the user has dragged out.
            get { return Enumerable.Empty<LayoutFloatingWindowControl>(); }
        }

        #endregion

        #region Visual child

        /// <summary>One child: the view of the layout</summary>
        protected override int VisualChildrenCount { get { return 1; } }

        /// <summary>The view of the layout</summary>
        protected override Visual GetVisualChild(int index) { return this.rootBorder; }

        protected override Size MeasureOverride(Size constraint)
        {
            this.rootBorder.Measure(constraint);
            return this.rootBorder.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.rootBorder.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        #endregion

        #region Layout and view

        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockingManager manager = (DockingManager)d;
            if (e.OldValue is LayoutRoot oldLayout && oldLayout.Manager == manager)
                oldLayout.Manager = null;
            if (e.NewValue is LayoutRoot newLayout)
                newLayout.Manager = manager;

            manager.sourceContents.Clear();
            manager.SyncSource(true);
            manager.SyncSource(false);
            manager.OnLayoutChanged();

            // The active model stays active when the new layout shows it
            LayoutContent active = manager.FindContent(manager.ActiveContent);
            if (active == null)
                manager.ActiveContent = null;
            else
                manager.ApplyActiveContent(active);
        }

        /// <summary>
        /// Rebuilds the view after a change of the layout tree. Views of contents are kept.
        /// </summary>
        internal void OnLayoutChanged()
        {
            if (this.refreshing)
            {
                this.refreshPending = true;
                return;
            }

            this.refreshing = true;
            try
            {
                do
                {
                    this.refreshPending = false;
                    this.Rebuild();
                }
                while (this.refreshPending);
            }
            finally
            {
                this.refreshing = false;
            }

            if (this.ActiveContent != null && this.FindContent(this.ActiveContent) == null)
                this.ActiveContent = null;
        }

        private void Rebuild()
        {
            foreach (var grid in this.builtGrids)
                grid.Children.Clear();
            this.builtGrids.Clear();
            this.rootBorder.Child = null;

            LayoutRoot layout = this.Layout;
            List<ILayoutElement> elements = layout == null ? new List<ILayoutElement>() : layout.Descendents().ToList();

            // Let go of contents and panes that have left the layout
            var contents = new HashSet<LayoutContent>(elements.OfType<LayoutContent>());
            foreach (var gone in this.items.Keys.Where(x => !contents.Contains(x)).ToList())
            {
                this.items.Remove(gone);
                this.sourceContents.Remove(gone);
            }
            var panes = new HashSet<ILayoutPane>(elements.OfType<ILayoutPane>());
            foreach (var gone in this.paneControls.Keys.Where(x => !panes.Contains(x)).ToList())
            {
                this.paneControls[gone].Clear();
                this.paneControls.Remove(gone);
            }
            // Hidden panes too, so that they let go of removed contents
            foreach (var pane in panes)
            {
                PaneControl paneControl;
                if (!this.paneControls.TryGetValue(pane, out paneControl))
                {
                    paneControl = new PaneControl(pane, this);
                    this.paneControls.Add(pane, paneControl);
                }
                paneControl.Update();
            }

            if (layout != null && layout.RootPanel != null)
                this.rootBorder.Child = this.Build(layout.RootPanel);
        }

        private UIElement Build(ILayoutElement element)
        {
            if (element is ILayoutPane pane)
            {
                PaneControl paneControl;
                return pane.IsVisible && this.paneControls.TryGetValue(pane, out paneControl) ? paneControl : null;
            }

            if (element is LayoutPanel group)
            {
                var parts = new List<KeyValuePair<ILayoutElement, UIElement>>();
                foreach (var child in group.Children)
                {
                    if (child is ILayoutPanelElement panelElement && !panelElement.IsVisible)
                        continue;
                    UIElement view = this.Build(child);
                    if (view != null)
                        parts.Add(new KeyValuePair<ILayoutElement, UIElement>(child, view));
                }

                if (parts.Count == 0)
                    return null;
                if (parts.Count == 1)
                    return parts[0].Value;

                bool horizontal = group.Orientation == Orientation.Horizontal;
                Grid grid = new Grid();
                this.builtGrids.Add(grid);
                for (int i = 0; i < parts.Count; i++)
                {
                    if (i > 0)
                    {
                        GridSplitter splitter = new GridSplitter
                        {
                            ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                            Background = Brushes.Transparent,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                        };
                        if (horizontal)
                            splitter.Width = 4;
                        else
                            splitter.Height = 4;
                        if (horizontal)
                            splitter.DragCompleted += (s, e) => StoreWidths(grid, parts);
                        this.AddToGrid(grid, splitter, GridLength.Auto, horizontal);
                    }

                    ILayoutPositionableElement positionable = parts[i].Key as ILayoutPositionableElement;
                    // In a vertical panel every row gets an equal star share in this stub, and
                    // dragging its splitter stores nothing back, unlike AvalonDock, which sizes
                    // rows by DockHeight.
                    GridLength size = positionable == null || !horizontal ? new GridLength(1.0, GridUnitType.Star) : positionable.DockWidth;
                    this.AddToGrid(grid, parts[i].Value, size, horizontal);
                }
                return grid;
            }

            return null;
        }

        private void AddToGrid(Grid grid, UIElement child, GridLength size, bool horizontal)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(child, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(child, grid.RowDefinitions.Count - 1);
            }
            grid.Children.Add(child);
        }

        /// <summary>
        /// Writes the widths the user has dragged back into the layout, so that they are saved with it
        /// </summary>
        private static void StoreWidths(Grid grid, List<KeyValuePair<ILayoutElement, UIElement>> parts)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                // Every second column is a splitter
                if (parts[i].Key is ILayoutPositionableElement positionable)
                    positionable.DockWidth = grid.ColumnDefinitions[2 * i].Width;
            }
        }

        /// <summary>
        /// The item (and with it the view) of a content, made on first use
        /// </summary>
        internal LayoutItem GetOrCreateLayoutItem(LayoutContent content)
        {
            LayoutItem item;
            if (this.items.TryGetValue(content, out item))
                return item;

            LayoutContentControl view = content is LayoutAnchorable ? new LayoutContentControl(content) : new LayoutDocumentControl(content);
            view.SetBinding(ContentControl.ContentProperty, new Binding(nameof(LayoutContent.Content)) { Source = content });

            item = new LayoutItem(content, view);
            this.items.Add(content, item);
            return item;
        }

        #endregion

        #region Sources

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockingManager manager = (DockingManager)d;
            bool documents = e.Property == DocumentsSourceProperty;
            NotifyCollectionChangedEventHandler handler = documents ? (NotifyCollectionChangedEventHandler)manager.DocumentsSource_CollectionChanged : manager.AnchorablesSource_CollectionChanged;

            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= handler;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += handler;

            manager.SyncSource(documents);
        }

        private void DocumentsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SyncSource(true);
        }

        private void AnchorablesSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SyncSource(false);
        }

        /// <summary>
        /// Gives every model of the source a document/anchorable and removes those whose model has left the source
        /// </summary>
        private void SyncSource(bool documents)
        {
            LayoutRoot layout = this.Layout;
            if (layout == null)
                return;

            IEnumerable source = documents ? this.DocumentsSource : this.AnchorablesSource;
            List<object> models = source == null ? new List<object>() : source.Cast<object>().ToList();
            List<LayoutContent> contents = layout.Descendents().OfType<LayoutContent>().Where(x => (x is LayoutAnchorable) != documents).ToList();

            foreach (var content in contents.Where(x => this.sourceContents.Contains(x) && !models.Contains(x.Content)).ToList())
            {
                this.sourceContents.Remove(content);
                (content.Parent as LayoutElement)?.RemoveChild(content);
            }

            foreach (var model in models)
            {
                LayoutContent existing = contents.FirstOrDefault(x => Equals(x.Content, model));
                if (existing != null)
                {
                    this.sourceContents.Add(existing);
                    continue;
                }

                if (documents)
                {
                    LayoutDocument document = new LayoutDocument { Content = model };
                    this.sourceContents.Add(document);
                    this.GetTargetDocumentPane(layout).Children.Add(document);
                    document.IsSelected = true;
                }
                else
                {
                    LayoutAnchorable anchorable = new LayoutAnchorable { Content = model };
                    this.sourceContents.Add(anchorable);
                    this.GetTargetAnchorablePane(layout).Children.Add(anchorable);
                }
            }
        }

        private LayoutDocumentPane GetTargetDocumentPane(LayoutRoot layout)
        {
            LayoutDocumentPane pane = layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutDocumentPane();
                this.GetRootPanel(layout).Children.Add(pane);
            }
            return pane;
        }

        private LayoutAnchorablePane GetTargetAnchorablePane(LayoutRoot layout)
        {
            LayoutAnchorablePane pane = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane { DockWidth = new GridLength(250) };
                this.GetRootPanel(layout).Children.Add(pane);
            }
            return pane;
        }

        private LayoutPanel GetRootPanel(LayoutRoot layout)
        {
            if (layout.RootPanel == null)
                layout.RootPanel = new LayoutPanel();
            return layout.RootPanel;
        }

        #endregion

        #region Activation and closing

        private LayoutContent FindContent(object model)
        {
            if (model == null || this.Layout == null)
                return null;
            var contents = this.Layout.Descendents().OfType<LayoutContent>().ToList();
            return contents.FirstOrDefault(x => Equals(x.Content, model)) ?? contents.FirstOrDefault(x => x == model);
        }

        private static void OnActiveContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockingManager manager = (DockingManager)d;
            manager.ApplyActiveContent(manager.FindContent(e.NewValue));
            manager.ActiveContentChanged?.Invoke(manager, EventArgs.Empty);
        }

        /// <summary>
        /// Makes <paramref name="target"/> the only active content and selects it in its pane
        /// </summary>
        private void ApplyActiveContent(LayoutContent target)
        {
            if (this.Layout == null)
                return;

            this.activating = true;
            try
            {
                foreach (var content in this.Layout.Descendents().OfType<LayoutContent>().ToList())
                {
                    bool active = content == target;
                    if (content.IsActive != active)
                        content.IsActive = active;
                }
                if (target != null)
                    target.IsSelected = true;
            }
            finally
            {
                this.activating = false;
            }
        }

        /// <summary>
        /// Follows a change of a content's IsActive
        /// </summary>
        internal void OnContentIsActiveChanged(LayoutContent content)
        {
            if (this.activating)
                return;

            if (content.IsActive)
            {
                if (Equals(this.ActiveContent, content.Content))
                    this.ApplyActiveContent(content);
                else
                    this.ActiveContent = content.Content;
            }
            else if (Equals(this.ActiveContent, content.Content))
            {
                this.ActiveContent = null;
            }
        }

        /// <summary>
        /// The close/hide button of a tab: hides an anchorable, closes a document
        /// </summary>
        internal void OnHeaderCloseClicked(LayoutContent content)
        {
            if (content is LayoutAnchorable anchorable)
                anchorable.IsVisible = false;
            else
                this.CloseContent(content);
        }

        /// <summary>
        /// Closes a content: raises <see cref="DocumentClosing"/> for a document, removes it from the layout and its
        /// model from the source collection, raises <see cref="DocumentClosed"/> and activates the next content of the
        /// pane if the closed one was active.
        /// </summary>
        private void CloseContent(LayoutContent content)
        {
            // Taken before the events: a handler may already remove the content from the layout
            bool wasActive = content.IsActive;
            ILayoutContainer pane = content.Parent;

            LayoutDocument document = content as LayoutDocument;
            if (document != null)
            {
                DocumentClosingEventArgs closingArgs = new DocumentClosingEventArgs(document);
                this.DocumentClosing?.Invoke(this, closingArgs);
                if (closingArgs.Cancel)
                    return;
            }

            (content.Parent as LayoutElement)?.RemoveChild(content);

            IList source = (content is LayoutAnchorable ? this.AnchorablesSource : this.DocumentsSource) as IList;
            if (source != null && content.Content != null && !source.IsReadOnly && !source.IsFixedSize && source.Contains(content.Content))
                source.Remove(content.Content);
            this.sourceContents.Remove(content);

            if (document != null)
                this.DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));

            if (wasActive && pane != null)
            {
                LayoutContent next = pane.Children.OfType<LayoutContent>().FirstOrDefault(x => x.IsSelected);
                if (next != null)
                    next.IsActive = true;
            }
        }

        #endregion
    }
}
