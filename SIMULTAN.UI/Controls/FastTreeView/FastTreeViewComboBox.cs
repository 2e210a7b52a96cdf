using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SIMULTAN.UI.Controls.FastTreeView
{
    /// <summary>
    /// A combo box that offers the items of a tree. The drop down lists all items depth-first, indented by their level.
    /// The roots are set with <see cref="RootItems"/>, children come from <see cref="IFastTreeViewVM.Children"/>.
    /// </summary>
    public class FastTreeViewComboBox : ComboBox
    {
        static FastTreeViewComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FastTreeViewComboBox), new FrameworkPropertyMetadata(typeof(FastTreeViewComboBox)));
        }

        /// <summary>
        /// The root items of the tree
        /// </summary>
        public IEnumerable RootItems
        {
            get { return (IEnumerable)GetValue(RootItemsProperty); }
            set { SetValue(RootItemsProperty, value); }
        }
        /// <summary>Dependency property of <see cref="RootItems"/></summary>
        public static readonly DependencyProperty RootItemsProperty =
            DependencyProperty.Register(nameof(RootItems), typeof(IEnumerable), typeof(FastTreeViewComboBox),
                new PropertyMetadata(null, (d, e) => ((FastTreeViewComboBox)d).Rebuild()));

        private ObservableCollection<object> flatItems = new ObservableCollection<object>();
        private Dictionary<object, int> levels = new Dictionary<object, int>();
        private List<INotifyCollectionChanged> observed = new List<INotifyCollectionChanged>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FastTreeViewComboBox"/> class
        /// </summary>
        public FastTreeViewComboBox()
        {
            this.ItemsSource = this.flatItems;
        }

        private void Rebuild()
        {
            foreach (var ncc in this.observed)
                ncc.CollectionChanged -= this.Children_CollectionChanged;
            this.observed.Clear();

            var selected = this.SelectedItem;
            this.levels.Clear();
            this.flatItems.Clear();
            if (this.RootItems != null)
            {
                this.Observe(this.RootItems);
                foreach (var root in this.RootItems)
                    this.Add(root, 0);
            }
            if (selected != null && this.levels.ContainsKey(selected))
                this.SelectedItem = selected;
        }

        private void Observe(IEnumerable collection)
        {
            if (collection is INotifyCollectionChanged ncc)
            {
                ncc.CollectionChanged += this.Children_CollectionChanged;
                this.observed.Add(ncc);
            }
        }

        private void Add(object item, int level)
        {
            if (item == null || this.levels.ContainsKey(item))
                return;
            this.levels.Add(item, level);
            this.flatItems.Add(item);

            var children = (item as IFastTreeViewVM)?.Children;
            if (children != null)
            {
                this.Observe(children);
                foreach (var child in children.Cast<object>().ToList())
                    this.Add(child, level + 1);
            }
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Rebuild();
        }

        /// <inheritdoc />
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is ComboBoxItem container && this.levels.TryGetValue(item, out var level))
                container.Padding = new Thickness(4 + level * FastTreeViewListBoxItem.IndentationPerLevel, 2, 4, 2);
        }
    }
}
