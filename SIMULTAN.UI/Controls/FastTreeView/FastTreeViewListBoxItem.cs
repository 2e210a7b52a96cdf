using System.Windows;
using System.Windows.Controls;

namespace SIMULTAN.UI.Controls.FastTreeView
{
    /// <summary>
    /// The container of an item in a <see cref="FastTreeView"/>: indents the item by its level and shows the expander
    /// </summary>
    public class FastTreeViewListBoxItem : ListBoxItem
    {
        static FastTreeViewListBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FastTreeViewListBoxItem), new FrameworkPropertyMetadata(typeof(FastTreeViewListBoxItem)));
        }

        /// <summary>
        /// The tree the container belongs to
        /// </summary>
        public FastTreeView Owner { get; internal set; }

        /// <summary>
        /// The width of one indentation level
        /// </summary>
        public const double IndentationPerLevel = 16.0;

        /// <summary>
        /// The depth of the item in the tree
        /// </summary>
        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register(nameof(Level), typeof(int), typeof(FastTreeViewListBoxItem),
                new PropertyMetadata(0, (d, e) => ((FastTreeViewListBoxItem)d).Indentation = new Thickness((int)e.NewValue * IndentationPerLevel, 0, 0, 0)));

        /// <summary>
        /// The left margin that indents the item by its level
        /// </summary>
        public Thickness Indentation
        {
            get { return (Thickness)GetValue(IndentationProperty); }
            private set { SetValue(IndentationPropertyKey, value); }
        }
        private static readonly DependencyPropertyKey IndentationPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Indentation), typeof(Thickness), typeof(FastTreeViewListBoxItem), new PropertyMetadata(new Thickness(0)));
        public static readonly DependencyProperty IndentationProperty = IndentationPropertyKey.DependencyProperty;

        /// <summary>
        /// True when the item has children (the expander is shown)
        /// </summary>
        public bool HasChildren
        {
            get { return (bool)GetValue(HasChildrenProperty); }
            set { SetValue(HasChildrenProperty, value); }
        }
        public static readonly DependencyProperty HasChildrenProperty =
            DependencyProperty.Register(nameof(HasChildren), typeof(bool), typeof(FastTreeViewListBoxItem), new PropertyMetadata(false));
    }
}
