// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the base of the layout nodes that hold children
// (panels, pane groups, panes).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A layout node with an ordered list of children and a size in its parent panel.
    /// </summary>
    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer, ILayoutPositionableElement where T : class, ILayoutElement
    {
        protected LayoutGroup()
        {
            this.Children = new ObservableCollection<T>();
            this.Children.CollectionChanged += Children_CollectionChanged;
        }

        /// <summary>The children</summary>
        public ObservableCollection<T> Children { get; }

        IEnumerable<ILayoutElement> ILayoutContainer.Children { get { return this.Children.Cast<ILayoutElement>(); } }

        /// <summary>Width in a horizontal panel (pixels or star)</summary>
        public GridLength DockWidth { get; set; } = new GridLength(1.0, GridUnitType.Star);

        /// <summary>Whether the group takes space in its panel: when one of its children does</summary>
        public virtual bool IsVisible
        {
            get { return this.Children.Any(x => !(x is ILayoutPanelElement p) || p.IsVisible); }
        }

        internal override void RemoveChild(ILayoutElement child)
        {
            if (child is T typed)
                this.Children.Remove(typed);
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<LayoutElement>())
                {
                    if (item.Parent == this && !this.Children.Contains(item as T))
                        item.Parent = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<LayoutElement>())
                {
                    // An element stands in one container only
                    if (item.Parent is LayoutElement oldParent && oldParent != this)
                        oldParent.RemoveChild(item);
                    item.Parent = this;
                }
            }

            this.OnChildrenChanged(e);
            this.NotifyLayoutChanged();
        }

        /// <summary>
        /// Called after the children have changed
        /// </summary>
        protected virtual void OnChildrenChanged(NotifyCollectionChangedEventArgs e)
        {
        }
    }
}
