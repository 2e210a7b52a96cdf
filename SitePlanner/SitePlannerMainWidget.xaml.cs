/*
 * Handles the code-behind of a site planner view hosted in an AvalonDock document: it
 * resynchronizes the view model's entities whenever the hosting window is activated, and it
 * handles dragging resources onto the viewport. On load it finds the window that holds the control
 * and subscribes to its Activated event. If the document floats, that is its floating document
 * window; otherwise it is the top of the visual tree. It keeps that window so Unloaded can
 * unsubscribe. The drag events share one lazily created adorner manager, which draws a border over
 * the viewport during a drag. Accepted drops are handed to the view model.
 */
using SIMULTAN.UI.Controls.Overlays;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using ParameterStructure.Assets;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SitePlanner
{
    /// <summary>
    /// Interaction logic for SitePlannerMainWidget.xaml
    /// </summary>
    public partial class SitePlannerMainWidget : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The handlers below expect the DataContext to be a SitePlannerVM; otherwise this is null.
        /// </summary>
        private SitePlannerVM VM => this.DataContext as SitePlannerVM;

        private AdornerManager adornerManager;

        public SitePlannerMainWidget()
        {
            InitializeComponent();

            this.Loaded += SitePlannerMainWidget_Loaded;
            this.Unloaded += SitePlannerMainWidget_Unloaded;
        }

        /// <summary>
        /// Window whose Activated event was subscribed in Loaded, kept so Unloaded detaches the
        /// same handler; it stays null if no window was found.
        /// </summary>
        private Window activeWindow = null;
        private void SitePlannerMainWidget_Unloaded(object sender, RoutedEventArgs e)
        {
            if (activeWindow != null)
                activeWindow.Activated -= Window_Activated;
        }

        private void SitePlannerMainWidget_Loaded(object sender, RoutedEventArgs e)
        {
            var parentDocument = this.FindParent<LayoutDocumentControl>();
            var floatingWindows = parentDocument.LayoutItem.LayoutElement.Root.Manager.FloatingWindows;

            // A floating document lives in its own window, so the window is found among the
            // manager's floating windows by matching its root layout item to this document's item.
            if (parentDocument.LayoutItem.LayoutElement.IsFloating)
            {
                //Search the floating window that holds this control
                foreach (var fw in floatingWindows)
                {
                    if (fw is LayoutDocumentFloatingWindowControl)
                    {
                        var window = fw as LayoutDocumentFloatingWindowControl;
                        if (window.RootDocumentLayoutItem == parentDocument.LayoutItem)
                        {
                            window.Activated += Window_Activated;
                            activeWindow = window;
                            break;
                        }
                    }
                }
            }
            else
            {
                // For a docked document, walk the visual tree up to its root, which is the host
                // window when the control is shown in one.
                var tmp = (DependencyObject)this;

                while (VisualTreeHelper.GetParent(tmp) != null)
                    tmp = VisualTreeHelper.GetParent(tmp);

                if (tmp is Window recentWindow)
                {
                    recentWindow.Activated += Window_Activated;
                    activeWindow = recentWindow;
                }
            }
        }

        /// <summary>
        /// Runs each time the host window becomes active, including when focus returns from another
        /// window.
        /// </summary>
        private void Window_Activated(object sender, System.EventArgs e)
        {
            VM.SynchronizeEntities();
        }

        #region Drag&Drop
        private void SitePlannerViewportWidget_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = CanDrop(e); ;
            e.Handled = true;

            // The manager is created on the first drag enter and reused afterwards; it builds a
            // ViewportAdorner over the viewport and refreshes it through Update.
            if (adornerManager == null)
                adornerManager = new AdornerManager(AdornerLayer.GetAdornerLayer(Viewport),
                    (item, data) => new ViewportAdorner(Viewport),
                    (adorner, item, data) => ((ViewportAdorner)adorner).Update(),
                    Viewport);
        }

        private void SitePlannerViewportWidget_DragLeave(object sender, DragEventArgs e)
        {
            adornerManager?.Remove(true);

            e.Handled = true;
        }

        private void SitePlannerViewportWidget_DragOver(object sender, DragEventArgs e)
        {
            // Redraws the border and recomputes the effect on every move, so the cursor keeps
            // reflecting whether a drop is allowed.
            adornerManager?.Update(Viewport, null);

            e.Effects = CanDrop(e); ;
            e.Handled = true;
        }

        private void SitePlannerViewportWidget_Drop(object sender, DragEventArgs e)
        {
            adornerManager?.Remove(true);

            // The check is repeated before the data is read, so a refused drop does nothing; the
            // full dragged list is passed, not only the matching files.
            if (CanDrop(e) != DragDropEffects.None)
            {
                VM.OnResourcesDropped((List<ResourceEntry>)e.Data.GetData(typeof(List<ResourceEntry>)));
            }

            e.Handled = true;
        }

        /// <summary>
        /// Accepts only a List&lt;ResourceEntry&gt; dragged from this application. Entries that are
        /// not files are skipped, and Link is allowed if at least one file has the extension
        /// .simgeo or .gmdxf. For example, one non-file entry plus one .gmdxf file gives Link,
        /// while only .txt files give None.
        /// </summary>
        private DragDropEffects CanDrop(DragEventArgs e)
        {
            if (DragDropUtils.IsFromCurrentApplication(e.Data) && e.Data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                var resources = ((List<ResourceEntry>)e.Data.GetData(typeof(List<ResourceEntry>)))
                    .Where(x => x is ResourceFileEntry).Select(x => x as ResourceFileEntry).ToList();

                if (resources.Any(x => x.Extension == ".simgeo" || x.Extension == ".gmdxf"))
                    return DragDropEffects.Link;
            }

            return DragDropEffects.None;
        }

        //Adorner class for Drag&Drop overlay
        class ViewportAdorner : Adorner
        {
            private SitePlannerViewportWidget viewport;

            public ViewportAdorner(SitePlannerViewportWidget adornedElement) : base(adornedElement)
            {
                this.viewport = adornedElement;

                // Not hit-testable or focusable, so the overlay doesn't take the drag events or
                // input aimed at the viewport.
                this.IsHitTestVisible = false;
                this.Focusable = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // The border covers the element's desired size and uses the application resources
                // DT_Brush_Selection and DT_Drop_Border_Thickness; FindResource throws if either
                // is missing.
                Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);

                drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Application.Current.FindResource("DT_Brush_Selection") as Brush, (double)Application.Current.FindResource("DT_Drop_Border_Thickness")), adornedElementRect);
            }

            public void Update() { this.InvalidateVisual(); }
        }

        #endregion
    }
}
