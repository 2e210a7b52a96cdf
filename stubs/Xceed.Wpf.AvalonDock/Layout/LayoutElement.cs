// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the base of all nodes of the layout tree.
using System.ComponentModel;
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Base of all layout nodes: knows its parent and its root, reports property changes.
    /// </summary>
    public abstract class LayoutElement : DependencyObject, ILayoutElement
    {
        /// <summary>
        /// Raised when a property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The container holding this element, null for the root</summary>
        public ILayoutContainer Parent { get; internal set; }

        /// <summary>The root of the tree, null while the element is not in a tree with a root</summary>
        public ILayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element.Parent != null)
                    element = element.Parent;
                return element as ILayoutRoot;
            }
        }

        /// <summary>
        /// The docking manager showing this element, null if there is none
        /// </summary>
        internal DockingManager Manager
        {
            get
            {
                ILayoutRoot root = this.Root;
                return root == null ? null : root.Manager;
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Removes a child from this container; containers override it
        /// </summary>
        internal virtual void RemoveChild(ILayoutElement child)
        {
        }

        /// <summary>
        /// Tells the docking manager that the tree has changed below this element
        /// </summary>
        internal void NotifyLayoutChanged()
        {
            this.Manager?.OnLayoutChanged();
        }
    }
}
