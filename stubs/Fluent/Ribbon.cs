// Stand-in for the outside ribbon library Fluent: the ribbon, a tab control whose tabs hold groups of buttons, with a
// menu (backstage) button and contextual tab groups.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    /// <summary>
    /// The ribbon: a <see cref="TabControl"/> over <see cref="Tabs"/>. The header row (a Grid named
    /// "TabsInjectionPanel", column 1 free for other content) holds the <see cref="Menu"/> and the tab headers; below
    /// it the groups of the selected tab are shown. Tabs of a <see cref="RibbonContextualTabGroup"/> are shown only
    /// while their group is visible.
    /// </summary>
    [ContentProperty("Tabs")]
    public class Ribbon : TabControl
    {
        static Ribbon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
        }

        public Ribbon()
        {
            this.Tabs = new ObservableCollection<RibbonTabItem>();
            this.ContextualGroups = new ObservableCollection<RibbonContextualTabGroup>();
            CollectionMirror.Mirror(this.Tabs, this.Items);
        }

        /// <summary>
        /// The tabs of the ribbon
        /// </summary>
        public ObservableCollection<RibbonTabItem> Tabs { get; }

        /// <summary>
        /// The contextual tab groups; a tab belongs to one through <see cref="RibbonTabItem.Group"/>
        /// </summary>
        public ObservableCollection<RibbonContextualTabGroup> ContextualGroups { get; }

        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(UIElement), typeof(Ribbon),
            new FrameworkPropertyMetadata(null, OnMenuChanged));
        /// <summary>The element shown before the tab headers, usually a <see cref="Backstage"/></summary>
        public UIElement Menu { get { return (UIElement)GetValue(MenuProperty); } set { SetValue(MenuProperty, value); } }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ribbon ribbon = (Ribbon)d;
            if (e.OldValue != null)
                ribbon.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null)
                ribbon.AddLogicalChild(e.NewValue);
        }

        public static readonly DependencyProperty SelectedTabItemProperty = DependencyProperty.Register("SelectedTabItem", typeof(RibbonTabItem), typeof(Ribbon),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTabItemChanged));
        /// <summary>The selected tab</summary>
        public RibbonTabItem SelectedTabItem { get { return (RibbonTabItem)GetValue(SelectedTabItemProperty); } set { SetValue(SelectedTabItemProperty, value); } }

        private static void OnSelectedTabItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ribbon ribbon = (Ribbon)d;
            if (ribbon.SelectedItem != e.NewValue)
                ribbon.SelectedItem = e.NewValue;
        }

        /// <summary>
        /// Keeps <see cref="SelectedTabItem"/> in step with the selection of the tab control.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The tab control selects its first tab by itself, which may be a hidden contextual one
            if (this.SelectedItem is RibbonTabItem tab && tab.Visibility != Visibility.Visible)
                this.OnTabHidden(tab);
            this.SelectedTabItem = this.SelectedItem as RibbonTabItem;
        }

        /// <summary>
        /// The tabs and the menu
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                List<object> children = new List<object>();
                IEnumerator baseChildren = base.LogicalChildren;
                while (baseChildren != null && baseChildren.MoveNext())
                    children.Add(baseChildren.Current);
                if (this.Menu != null)
                    children.Add(this.Menu);
                return children.GetEnumerator();
            }
        }

        /// <summary>
        /// Moves the selection away from a tab that has been hidden: to the first visible tab outside contextual
        /// groups, else to the first visible tab.
        /// </summary>
        internal void OnTabHidden(RibbonTabItem tab)
        {
            if (this.SelectedItem != tab)
                return;

            var visible = this.Tabs.Where(x => x.Visibility == Visibility.Visible).ToList();
            this.SelectedItem = visible.FirstOrDefault(x => x.Group == null) ?? visible.FirstOrDefault();
        }
    }
}
