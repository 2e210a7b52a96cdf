// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the root of the layout tree.
using System.Collections.Generic;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Root of a layout: holds the top <see cref="RootPanel"/> and knows the <see cref="Manager"/> showing it. A new
    /// root holds a panel with one empty document pane.
    /// </summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement, ILayoutRoot, ILayoutContainer
    {
        private LayoutPanel rootPanel;

        /// <summary>
        /// Creates a root with a panel holding one empty document pane
        /// </summary>
        public LayoutRoot()
        {
            this.RootPanel = new LayoutPanel { Children = { new LayoutDocumentPane() } };
        }

        /// <summary>The top panel</summary>
        public LayoutPanel RootPanel
        {
            get { return this.rootPanel; }
            set
            {
                if (this.rootPanel == value)
                    return;
                if (this.rootPanel != null && this.rootPanel.Parent == this)
                    this.rootPanel.Parent = null;
                this.rootPanel = value;
                if (value != null)
                {
                    if (value.Parent is LayoutElement oldParent && oldParent != this)
                        oldParent.RemoveChild(value);
                    value.Parent = this;
                }
                this.NotifyLayoutChanged();
            }
        }

        /// <summary>The docking manager showing the layout</summary>
        public new DockingManager Manager { get; internal set; }

        /// <summary>The root panel</summary>
        public IEnumerable<ILayoutElement> Children
        {
            get
            {
                if (this.rootPanel != null)
                    yield return this.rootPanel;
            }
        }

        internal override void RemoveChild(ILayoutElement child)
        {
            if (child == this.rootPanel)
                this.RootPanel = null;
        }
    }
}
