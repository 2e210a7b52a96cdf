// Stand-in for the outside ribbon library Fluent: a group of ribbon tabs that are shown only in a context.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// A contextual tab group: its <see cref="Items"/> (the tabs whose <see cref="RibbonTabItem.Group"/> is this
    /// group) are visible while the group's Visibility is Visible. The group's Background marks its tabs.
    /// </summary>
    public class RibbonContextualTabGroup : Control
    {
        static RibbonContextualTabGroup()
        {
            VisibilityProperty.OverrideMetadata(typeof(RibbonContextualTabGroup), new FrameworkPropertyMetadata(Visibility.Visible, OnVisibilityChanged));
        }

        public RibbonContextualTabGroup()
        {
            this.Items = new ObservableCollection<RibbonTabItem>();
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(RibbonContextualTabGroup),
            new FrameworkPropertyMetadata(null));
        /// <summary>Caption of the group</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        /// <summary>
        /// The tabs of the group
        /// </summary>
        public ObservableCollection<RibbonTabItem> Items { get; }

        /// <summary>
        /// The first tab of the group that is visible and enabled, null if there is none
        /// </summary>
        public RibbonTabItem FirstVisibleAndEnabledItem
        {
            get { return this.Items.FirstOrDefault(x => x.Visibility == Visibility.Visible && x.IsEnabled); }
        }

        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RibbonContextualTabGroup group = (RibbonContextualTabGroup)d;
            foreach (var tab in group.Items.ToList())
                tab.Visibility = (Visibility)e.NewValue;
        }
    }
}
