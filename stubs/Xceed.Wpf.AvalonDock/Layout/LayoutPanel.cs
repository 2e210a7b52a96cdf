// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: panels, which lay out their children side by side or
// one above the other.
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A panel holding panes and other panels in a row (sized by their DockWidth) or a column (of equal heights),
    /// separated by splitters.
    /// </summary>
    public class LayoutPanel : LayoutGroup<ILayoutPanelElement>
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
                    this.NotifyLayoutChanged();
                }
            }
        }
    }
}
