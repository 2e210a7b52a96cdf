// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: panels and pane groups, which lay out their children
// side by side or one above the other.
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Base of the groups that lay out their children in a row or a column, sized by their DockWidth/DockHeight and
    /// separated by splitters.
    /// </summary>
    public abstract class LayoutOrientableGroup : LayoutGroup<ILayoutPanelElement>, ILayoutOrientableGroup
    {
        private Orientation orientation = Orientation.Horizontal;

        /// <summary>Direction of the layout</summary>
        public Orientation Orientation
        {
            get { return this.orientation; }
            set
            {
                if (this.orientation != value)
                {
                    this.orientation = value;
                    this.RaisePropertyChanged(nameof(Orientation));
                    this.NotifyLayoutChanged();
                }
            }
        }
    }

    /// <summary>
    /// A panel holding panes, pane groups and other panels
    /// </summary>
    public class LayoutPanel : LayoutOrientableGroup
    {
        /// <summary>Creates an empty panel</summary>
        public LayoutPanel()
        {
        }

        /// <summary>Creates a panel holding one element</summary>
        public LayoutPanel(ILayoutPanelElement firstChild)
        {
            this.Children.Add(firstChild);
        }
    }

    /// <summary>
    /// A group of document panes
    /// </summary>
    public class LayoutDocumentPaneGroup : LayoutOrientableGroup
    {
    }

    /// <summary>
    /// A group of anchorable panes
    /// </summary>
    public class LayoutAnchorablePaneGroup : LayoutOrientableGroup
    {
    }
}
