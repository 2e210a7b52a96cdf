// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the interfaces of the layout tree.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A node of the layout tree
    /// </summary>
    public interface ILayoutElement : INotifyPropertyChanged
    {
        /// <summary>The container holding this element, null for the root</summary>
        ILayoutContainer Parent { get; }
        /// <summary>The root of the tree, null while the element is not in a tree with a root</summary>
        ILayoutRoot Root { get; }
    }

    /// <summary>
    /// A node with children
    /// </summary>
    public interface ILayoutContainer : ILayoutElement
    {
        /// <summary>The children</summary>
        IEnumerable<ILayoutElement> Children { get; }
    }

    /// <summary>
    /// The root of a layout tree
    /// </summary>
    public interface ILayoutRoot
    {
        /// <summary>The docking manager showing the layout</summary>
        DockingManager Manager { get; }
    }

    /// <summary>
    /// An element that can stand in a panel (panes, pane groups, panels)
    /// </summary>
    public interface ILayoutPanelElement : ILayoutElement
    {
        /// <summary>Whether the element takes space in the panel</summary>
        bool IsVisible { get; }
    }

    /// <summary>
    /// A pane: a container of contents shown as tabs
    /// </summary>
    public interface ILayoutPane : ILayoutPanelElement, ILayoutContainer
    {
    }

    /// <summary>
    /// An element with a size in its panel
    /// </summary>
    public interface ILayoutPositionableElement : ILayoutPanelElement
    {
        /// <summary>Width in a horizontal panel (pixels or star)</summary>
        GridLength DockWidth { get; set; }
    }
}
