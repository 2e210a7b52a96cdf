/*
 * Shows a tree of view models as a flat ListBox. Rebuild walks RootItems depth first and records a
 * FastTreeViewItem node with its level for each item it lists. It adds an item's children only
 * when the item reports IsExpanded, and the result becomes flatItems, the ItemsSource. Expansion
 * changes on listed items and collection changes on observed roots and children collections queue
 * one deferred rebuild, which Flush runs early for callers that need current nodes. Selection is
 * mirrored in both directions between the ListBox and each item's IsSelected, guarded by the
 * isUpdating and isSyncingFromItems flags, and MultiSelectionChanged reports why it changed. A
 * mouse press followed by a long enough move executes the start-drag command of the nearest
 * IDragCommandSource above the tree.
 */
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SIMULTAN.UI.Controls.FastTreeView
{
    /// <summary>
    /// A node of the tree shown by a <see cref="FastTreeView"/>
    /// </summary>
    public class FastTreeViewItem
    {
        /// <summary>
        /// The view model of the node
        /// </summary>
        public object Item { get; }
        /// <summary>
        /// The parent node, or null for a root node
        /// </summary>
        public FastTreeViewItem Parent { get; }
        /// <summary>
        /// The depth of the node (0 for root nodes)
        /// </summary>
        public int Level { get; }
        /// <summary>
        /// True when the item has children
        /// </summary>
        public bool HasChildren { get; internal set; }

        /// <summary>
        /// The children collection this node listens to, kept so that Rebuild can unsubscribe from
        /// it before the node table is thrown away.
        /// </summary>
        internal INotifyCollectionChanged ObservedChildren { get; set; }

        internal FastTreeViewItem(object item, FastTreeViewItem parent)
        {
            this.Item = item;
            this.Parent = parent;
            // Roots are level 0, and a child of a child of a root is level 2. The level is copied
            // to the container in PrepareContainerForItemOverride and used by SubtreeArea to find
            // where a subtree ends.
            this.Level = parent == null ? 0 : parent.Level + 1;
        }
    }

    /// <summary>
    /// A tree view that shows the expanded part of a tree as a flat, virtualized list. The roots are set with
    /// <see cref="RootItems"/>; the items provide their children and their state through <see cref="IFastTreeViewVM"/>
    /// (e.g. <see cref="BaseTreeViewItemVM"/>). The tree supports multiple selection, which is stored in the items.
    /// A drag gesture on an item executes the StartDragCommand of the nearest <see cref="IDragCommandSource"/> above the tree.
    /// </summary>
    public class FastTreeView : ListBox
    {
        static FastTreeView()
        {
            // Makes the control look up a style keyed by its own type instead of the ListBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FastTreeView), new FrameworkPropertyMetadata(typeof(FastTreeView)));
        }

        /// <summary>
        /// The root items of the tree
        /// </summary>
        public IEnumerable RootItems
        {
            get { return (IEnumerable)GetValue(RootItemsProperty); }
            set { SetValue(RootItemsProperty, value); }
        }
        /// <summary>
        /// A new value moves the collection-change subscription from the old roots to the new ones
        /// and rebuilds at once, not deferred.
        /// </summary>
        public static readonly DependencyProperty RootItemsProperty =
            DependencyProperty.Register(nameof(RootItems), typeof(IEnumerable), typeof(FastTreeView),
                new PropertyMetadata(null, (d, e) => ((FastTreeView)d).OnRootItemsChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

        /// <summary>
        /// Raised after the selection has changed
        /// </summary>
        public event EventHandler<MultiSelectionChangedEventArgs> MultiSelectionChanged;

        /// <summary>
        /// The listed items in display order, parents before their children. This is the
        /// ItemsSource, so each Rebuild clears and refills it.
        /// </summary>
        private ObservableCollection<object> flatItems = new ObservableCollection<object>();
        /// <summary>
        /// Maps each listed item to its node. It holds only items of the expanded part, so lookups
        /// such as NodeFromItem and Item_BringIntoViewRequested find nothing for items inside
        /// collapsed parents.
        /// </summary>
        private Dictionary<object, FastTreeViewItem> nodes = new Dictionary<object, FastTreeViewItem>();
        /// <summary>
        /// Set while a deferred rebuild is queued, so that many changes in one dispatcher turn
        /// cause a single Rebuild.
        /// </summary>
        private bool rebuildPending = false;
        /// <summary>
        /// True during Rebuild. Selection changes caused by clearing and refilling the list are
        /// then neither written back to the items nor reported by OnSelectionChanged.
        /// </summary>
        private bool isUpdating = false;
        /// <summary>
        /// True while selection is copied between the items and the ListBox, so that
        /// SyncSelectionFromItem and OnSelectionChanged do not trigger each other again.
        /// </summary>
        private bool isSyncingFromItems = false;
        /// <summary>
        /// Set when a handler of a mouse-driven report asked through ResendOnMouseUp to be told
        /// again once the button is released.
        /// </summary>
        private bool resendOnMouseUp = false;
        /// <summary>
        /// The press position and pressed item of a possible drag. They are null when no press on
        /// an item is pending.
        /// </summary>
        private Point? dragStartPoint = null;
        private object dragStartItem = null;

        public FastTreeView()
        {
            this.SelectionMode = SelectionMode.Extended;
            this.ItemsSource = this.flatItems;
            // Lets the list scroll when something is dragged near its edges.
            ScrollOnDragBehaviour.SetIsEnabled(this, true);

            // The event is static, so only loaded trees subscribe. This keeps unloaded trees from
            // reacting and from being referenced by the static event.
            this.Loaded += (s, e) => BaseTreeViewItemVM.BringIntoViewRequested += this.Item_BringIntoViewRequested;
            this.Unloaded += (s, e) => BaseTreeViewItemVM.BringIntoViewRequested -= this.Item_BringIntoViewRequested;
        }

        #region Tree structure

        /// <summary>
        /// Returns the children of an item: <see cref="IFastTreeViewVM.Children"/>, or null
        /// </summary>
        /// <returns>The children, or null</returns>
        protected virtual IEnumerable GetChildren(object item)
        {
            return (item as IFastTreeViewVM)?.Children;
        }

        private static bool IsExpanded(object item)
        {
            // An item without the view model interface counts as collapsed, so its children are
            // never listed.
            return (item as IFastTreeViewVM)?.IsExpanded ?? false;
        }

        private void OnRootItemsChanged(IEnumerable oldRoots, IEnumerable newRoots)
        {
            if (oldRoots is INotifyCollectionChanged oldNcc)
                oldNcc.CollectionChanged -= this.Structure_CollectionChanged;
            if (newRoots is INotifyCollectionChanged newNcc)
                newNcc.CollectionChanged += this.Structure_CollectionChanged;
            this.Rebuild();
        }

        private void Structure_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ScheduleRebuild();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IFastTreeViewVM.IsExpanded))
                this.ScheduleRebuild();
            else if (e.PropertyName == nameof(IFastTreeViewVM.IsSelected))
                this.SyncSelectionFromItem(sender);
        }

        /// <summary>
        /// A repeated call while a rebuild is already queued does nothing; the queued Flush covers
        /// it.
        /// </summary>
        private void ScheduleRebuild()
        {
            if (this.rebuildPending)
                return;
            this.rebuildPending = true;
            // DataBind priority runs before Render in the dispatcher, so a batch of changes
            // appears in the next rendered frame.
            this.Dispatcher.BeginInvoke(new Action(this.Flush), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Applies pending changes of the tree structure to the list
        /// </summary>
        public void Flush()
        {
            // Does nothing when no rebuild is queued, so lookups can call it freely.
            if (this.rebuildPending)
                this.Rebuild();
        }

        /// <summary>
        /// Unsubscribes from every known node, rebuilds the node table and the flat list from
        /// RootItems, then reapplies the selection from each item's IsSelected. The ListBox
        /// selection is not kept; the items are the source of truth.
        /// </summary>
        private void Rebuild()
        {
            this.rebuildPending = false;
            this.isUpdating = true;
            // A snapshot of the ListBox selection before the rebuild, used at the end to tell
            // whether the rebuild changed it.
            var before = new HashSet<object>(this.SelectedItems.Cast<object>());
            try
            {
                foreach (var node in this.nodes.Values)
                {
                    if (node.Item is INotifyPropertyChanged npc)
                        npc.PropertyChanged -= this.Item_PropertyChanged;
                    if (node.ObservedChildren != null)
                        node.ObservedChildren.CollectionChanged -= this.Structure_CollectionChanged;
                }
                this.nodes.Clear();

                // Built in a separate list first, then copied into flatItems.
                var flat = new List<object>();
                if (this.RootItems != null)
                {
                    foreach (var root in this.RootItems)
                        this.AddNode(root, null, flat);
                }

                this.flatItems.Clear();
                foreach (var item in flat)
                    this.flatItems.Add(item);

                // For example, an item that was selected and then collapsed away keeps IsSelected,
                // because the write-back is blocked while isUpdating is set. It comes back
                // selected when its parent is expanded again.
                var selected = flat.Where(x => x is IFastTreeViewVM vm && vm.IsSelected).ToList();
                // SelectedItems can only be changed in a multiple selection mode
                if (this.SelectionMode == SelectionMode.Single)
                    this.SelectedItem = selected.FirstOrDefault();
                else
                {
                    this.SelectedItems.Clear();
                    foreach (var item in selected)
                        this.SelectedItems.Add(item);
                }
            }
            finally
            {
                // Cleared in finally, so an exception during the rebuild does not leave selection
                // syncing switched off.
                this.isUpdating = false;
            }
            // Items selected in code before they were listed, or selected items that left the list (not when the roots went with their view model)
            if (this.RootItems != null && !before.SetEquals(this.SelectedItems.Cast<object>()))
                this.RaiseMultiSelectionChanged(MultiSelectionChangedReason.Other);
        }

        private void AddNode(object item, FastTreeViewItem parent, List<object> flat)
        {
            // Null items are skipped, and so is an item that is already listed. This also stops a
            // cycle in the item graph from recursing forever.
            if (item == null || this.nodes.ContainsKey(item))
                return;

            var node = new FastTreeViewItem(item, parent);
            this.nodes.Add(item, node);
            // Added before its children, which gives the preorder that SubtreeArea relies on.
            flat.Add(item);

            if (item is INotifyPropertyChanged npc)
                npc.PropertyChanged += this.Item_PropertyChanged;

            // Children collections are observed even when the item is collapsed, so adding a first
            // child still rebuilds and updates HasChildren.
            var children = this.GetChildren(item);
            if (children != null)
            {
                if (children is INotifyCollectionChanged ncc)
                {
                    node.ObservedChildren = ncc;
                    ncc.CollectionChanged += this.Structure_CollectionChanged;
                }

                // An empty children collection gives HasChildren false, the same as a null one.
                var childList = children.Cast<object>().ToList();
                node.HasChildren = childList.Count > 0;
                if (IsExpanded(item))
                {
                    foreach (var child in childList)
                        this.AddNode(child, node, flat);
                }
            }
        }

        /// <summary>
        /// Returns the node of an item that is shown in the tree
        /// </summary>
        /// <param name="item">The view model</param>
        /// <returns>The node, or null when the item is not shown</returns>
        public FastTreeViewItem NodeFromItem(object item)
        {
            // Flushes first so that the lookup sees changes queued up to now.
            this.Flush();
            if (item != null && this.nodes.TryGetValue(item, out var node))
                return node;
            return null;
        }

        /// <summary>
        /// Returns the container of an item
        /// </summary>
        /// <param name="item">The view model</param>
        /// <returns>The container, or null when the item is not shown or not realized</returns>
        public FastTreeViewListBoxItem ContainerFromItem(object item)
        {
            this.Flush();
            if (item == null)
                return null;
            return this.ItemContainerGenerator.ContainerFromItem(item) as FastTreeViewListBoxItem;
        }

        /// <summary>
        /// Returns the area (in coordinates of the tree) covered by the realized containers of a node and all its shown descendants
        /// </summary>
        /// <returns>The area, or <see cref="Rect.Empty"/> when nothing of the node is realized</returns>
        public Rect SubtreeArea(FastTreeViewItem node)
        {
            this.Flush();
            Rect result = Rect.Empty;
            if (node == null)
                return result;

            // An item missing from the list, for example one hidden in a collapsed parent, gives
            // an empty area.
            int index = this.flatItems.IndexOf(node.Item);
            if (index < 0)
                return result;

            for (int i = index; i < this.flatItems.Count; i++)
            {
                // Descendants follow the node in preorder, and the first later entry at the same
                // or a lower level ends the subtree. For example, with levels [0,1,2,1] and the
                // node at index 1, indexes 1 and 2 are covered and index 3 stops the loop.
                if (i > index && this.nodes[this.flatItems[i]].Level <= node.Level)
                    break;

                // Containers that are virtualized away return null and add nothing, so the area
                // covers only what is realized and visible.
                if (this.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container && container.IsVisible)
                {
                    var topLeft = container.TranslatePoint(new Point(0, 0), this);
                    result.Union(new Rect(topLeft, new Size(container.ActualWidth, container.ActualHeight)));
                }
            }
            return result;
        }

        private void Item_BringIntoViewRequested(object sender, EventArgs e)
        {
            this.Flush();
            // Items inside collapsed parents are not listed, so the request is ignored; their
            // parents must be expanded first.
            if (this.nodes.ContainsKey(sender))
                this.ScrollIntoView(sender);
        }

        #endregion

        #region Containers

        /// <inheritdoc />
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FastTreeViewListBoxItem();
        }

        /// <inheritdoc />
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is FastTreeViewListBoxItem;
        }

        /// <inheritdoc />
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The level and HasChildren come from the node. A container whose item has no node
            // keeps its default values.
            base.PrepareContainerForItemOverride(element, item);
            if (element is FastTreeViewListBoxItem container)
            {
                container.Owner = this;
                if (this.nodes.TryGetValue(item, out var node))
                {
                    container.Level = node.Level;
                    container.HasChildren = node.HasChildren;
                }
            }
        }

        #endregion

        #region Selection

        private void SyncSelectionFromItem(object item)
        {
            // Ignored during Rebuild, which applies the selection itself, during a sync in the
            // other direction, and for items that are not listed.
            if (this.isUpdating || this.isSyncingFromItems || !(item is IFastTreeViewVM vm) || !this.nodes.ContainsKey(item))
                return;

            this.isSyncingFromItems = true;
            try
            {
                // A Single selection mode has only SelectedItem, so it is set or cleared instead
                // of SelectedItems.
                if (this.SelectionMode == SelectionMode.Single)
                {
                    if (vm.IsSelected)
                        this.SelectedItem = item;
                    else if (this.SelectedItem == item)
                        this.SelectedItem = null;
                }
                else if (vm.IsSelected && !this.SelectedItems.Contains(item))
                    this.SelectedItems.Add(item);
                else if (!vm.IsSelected && this.SelectedItems.Contains(item))
                    this.SelectedItems.Remove(item);
            }
            finally
            {
                this.isSyncingFromItems = false;
            }
        }

        /// <inheritdoc />
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Rebuild applies the selection from the items, so its own list changes must not flow
            // back.
            if (this.isUpdating)
                return;

            // A change that was not started by SyncSelectionFromItem counts as user-made. The
            // outer flag value is restored in finally so that nested calls keep it.
            bool fromUser = !this.isSyncingFromItems;
            bool wasSyncing = this.isSyncingFromItems;
            // The flag stops the IsSelected changes below from coming back through
            // SyncSelectionFromItem.
            this.isSyncingFromItems = true;
            try
            {
                foreach (var removed in e.RemovedItems.OfType<IFastTreeViewVM>())
                    removed.IsSelected = false;
                foreach (var added in e.AddedItems.OfType<IFastTreeViewVM>())
                    added.IsSelected = true;

                // A plain click replaces the selection, also of items that are hidden in collapsed parents
                if (fromUser && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0 && this.RootItems != null)
                {
                    // The ListBox knows only listed items, so items hidden in collapsed parents
                    // keep IsSelected. The whole tree is walked from the roots and every selected
                    // item that is not in SelectedItems is cleared.
                    var selected = new HashSet<object>(this.SelectedItems.Cast<object>());
                    foreach (var root in this.RootItems)
                        this.DeselectHidden(root, selected, new HashSet<object>());
                }
            }
            finally
            {
                this.isSyncingFromItems = wasSyncing;
            }

            // A mouse button still held gives None, which may lead to a second report with reason
            // Mouse on release. Keyboard focus inside the tree gives Keyboard. Every other case,
            // including changes from the items, gives Other.
            MultiSelectionChangedReason reason = MultiSelectionChangedReason.Other;
            if (fromUser)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed)
                    reason = MultiSelectionChangedReason.None;
                else if (this.IsKeyboardFocusWithin)
                    reason = MultiSelectionChangedReason.Keyboard;
            }
            this.RaiseMultiSelectionChanged(reason);
        }

        private void DeselectHidden(object item, HashSet<object> selected, HashSet<object> visited)
        {
            // The visited set stops shared or cyclic items from being walked twice within one
            // root.
            if (item == null || !visited.Add(item))
                return;
            if (item is IFastTreeViewVM vm && vm.IsSelected && !selected.Contains(item))
                vm.IsSelected = false;

            var children = this.GetChildren(item);
            if (children != null)
            {
                foreach (var child in children.Cast<object>().ToList())
                    this.DeselectHidden(child, selected, visited);
            }
        }

        private void RaiseMultiSelectionChanged(MultiSelectionChangedReason reason)
        {
            var args = new MultiSelectionChangedEventArgs(reason);
            this.MultiSelectionChanged?.Invoke(this, args);
            // The resend is armed only for reason None when a handler asked for it; every other
            // report disarms it.
            this.resendOnMouseUp = reason == MultiSelectionChangedReason.None && args.ResendOnMouseUp;
        }

        /// <inheritdoc />
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // Releasing any button ends a pending drag gesture.
            this.dragStartPoint = null;
            this.dragStartItem = null;

            // Sends the delayed report once, now with reason Mouse.
            if (this.resendOnMouseUp)
            {
                this.resendOnMouseUp = false;
                this.RaiseMultiSelectionChanged(MultiSelectionChangedReason.Mouse);
            }
        }

        #endregion

        #region Drag

        /// <inheritdoc />
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var source = e.OriginalSource as DependencyObject;
            var container = source.FindParent<FastTreeViewListBoxItem>();
            // A press into a text box (e.g. a name that is edited) selects text instead of dragging
            if (container != null && source.FindParent<TextBox>() == null)
            {
                this.dragStartPoint = e.GetPosition(this);
                this.dragStartItem = container.Content;
            }
            else
            {
                this.dragStartPoint = null;
                this.dragStartItem = null;
            }
        }

        /// <inheritdoc />
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (this.dragStartPoint == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            // The drag waits while the move stays under the system minimum drag distance on both
            // axes. For example, with minimums of 4, a move of (3,3) waits and a move of (5,0)
            // starts the drag.
            var delta = e.GetPosition(this) - this.dragStartPoint.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // The state is cleared before the command runs, so one gesture starts at most one
            // drag.
            var item = this.dragStartItem;
            this.dragStartPoint = null;
            this.dragStartItem = null;

            var source = FindDragCommandSource(this);
            var command = source?.StartDragCommand;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }

        private static IDragCommandSource FindDragCommandSource(DependencyObject element)
        {
            while (element != null)
            {
                if (element is IDragCommandSource source)
                    return source;
                var parent = VisualTreeHelper.GetParent(element);
                // Uses the visual parent first and falls back to the logical parent, so the walk
                // goes on where an element has a logical parent but no visual one.
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        #endregion
    }
}
