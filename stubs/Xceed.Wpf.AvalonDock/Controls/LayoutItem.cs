// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the item that stands for a document or anchorable in
// the view.
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// Stands for a <see cref="LayoutContent"/> in the view: the content and the control that hosts its view.
    /// </summary>
    public class LayoutItem
    {
        internal LayoutItem(LayoutContent element, LayoutContentControl view)
        {
            this.LayoutElement = element;
            this.View = view;
            view.LayoutItem = this;
        }

        /// <summary>The layout content this item stands for</summary>
        public LayoutContent LayoutElement { get; }

        internal LayoutContentControl View { get; }
    }
}
