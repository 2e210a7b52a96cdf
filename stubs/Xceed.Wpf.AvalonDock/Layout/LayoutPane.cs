// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: panes, which show their contents as tabs with one of
// them selected.
using System.Collections.Specialized;
using System.Linq;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Selection rules of a pane, for its contents
    /// </summary>
    internal interface ISelectionHost
    {
        void OnChildSelected(LayoutContent child);
        void EnsureSelection();
    }

    /// <summary>
    /// A pane: its contents are shown as tabs, one of them (the selected one) with its view.
    /// </summary>
    public abstract class LayoutPane<T> : LayoutGroup<T>, ILayoutPane, ISelectionHost where T : LayoutContent
    {
        private int lastSelectedIndex = -1;
        private bool selecting;

        void ISelectionHost.OnChildSelected(LayoutContent child)
        {
            if (this.selecting)
                return;

            this.selecting = true;
            try
            {
                foreach (var other in this.Children.Where(x => x != child && x.IsSelected).ToList())
                    other.IsSelected = false;
                this.lastSelectedIndex = this.Children.IndexOf(child as T);
            }
            finally
            {
                this.selecting = false;
            }
        }

        /// <summary>
        /// Selects a visible content when none is selected: the one nearest to the last selected place
        /// </summary>
        void ISelectionHost.EnsureSelection()
        {
            var visible = this.Children.Where(IsShown).ToList();
            if (visible.Count == 0 || visible.Any(x => x.IsSelected))
                return;

            int index = System.Math.Min(System.Math.Max(this.lastSelectedIndex, 0), this.Children.Count - 1);
            T candidate = this.Children.Skip(index).FirstOrDefault(IsShown) ?? visible.Last();
            candidate.IsSelected = true;
        }

        private static bool IsShown(T content)
        {
            return !(content is LayoutAnchorable anchorable) || anchorable.IsVisible;
        }

        /// <summary>
        /// Keeps a content selected when contents are added or removed
        /// </summary>
        protected override void OnChildrenChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldStartingIndex >= 0)
                this.lastSelectedIndex = e.OldStartingIndex;
            foreach (var stray in this.Children.Where(x => x.IsSelected).Skip(1).ToList())
                stray.IsSelected = false;
            ((ISelectionHost)this).EnsureSelection();
        }
    }

    /// <summary>
    /// A pane of documents (tabs at the top); it stays in the layout when empty
    /// </summary>
    public class LayoutDocumentPane : LayoutPane<LayoutContent>
    {
        /// <summary>A document pane always takes its space</summary>
        public override bool IsVisible { get { return true; } }
    }

    /// <summary>
    /// A pane of anchorables (tool windows); it takes space while one of its anchorables is visible
    /// </summary>
    public class LayoutAnchorablePane : LayoutPane<LayoutAnchorable>
    {
        /// <summary>Whether one of the anchorables is visible</summary>
        public override bool IsVisible { get { return this.Children.Any(x => x.IsVisible); } }
    }
}
