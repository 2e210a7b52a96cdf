// Stand-in for the outside ribbon library Fluent: the page list of the backstage, a WPF tab control with its tabs on
// the left.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// Pages of the backstage: a <see cref="TabControl"/> whose <see cref="BackstageTabItem"/>s are listed on the
    /// left and whose selected page fills the rest. Other elements among the items (e.g. buttons) are shown in the
    /// list as they are.
    /// </summary>
    public class BackstageTabControl : TabControl
    {
        static BackstageTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BackstageTabControl), new FrameworkPropertyMetadata(typeof(BackstageTabControl)));
        }

        public BackstageTabControl()
        {
            this.Loaded += (s, e) => this.SelectFirstPage();
        }

        /// <summary>
        /// Elements are their own containers, so buttons stay buttons
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        /// <summary>
        /// Data items get a <see cref="BackstageTabItem"/>
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BackstageTabItem();
        }

        /// <summary>
        /// Keeps a page selected when the items change
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (this.IsLoaded)
                this.SelectFirstPage();
        }

        private void SelectFirstPage()
        {
            // The tab control selects the first item, which may be a button: select the first page instead
            if (!(this.SelectedItem is TabItem))
            {
                var page = this.Items.OfType<TabItem>().FirstOrDefault(x => x.IsEnabled && x.Visibility == Visibility.Visible);
                if (page != null)
                    this.SelectedItem = page;
            }
        }
    }
}
