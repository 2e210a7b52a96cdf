/*
 * Code-behind for a control that shows a project tree beside a list of resources, raises events
 * when either selection changes, and handles drag and drop on both views. Pressing on a list row
 * records a start point. PART_ResourceList_PreviewMouseMove turns that point into a drag of every
 * selected resource once the system drag distance is passed. The tree starts folder drags through
 * the IDragCommandSource implementation. On each view, the drag handlers ask a CanDrop overload
 * for the effect, show an adorner while hovering, and pass the data to the target view model's
 * Drop. The view model is read from DataContext as a ProjectExplorerVM.
 */
using ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using ParameterStructure.Assets;
using ParameterStructure.Component;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Controls.Overlays;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TreeView = SIMULTAN.UI.Controls.FastTreeView.FastTreeView;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    public partial class ResourceListWidget : UserControl, IDragCommandSource
    {
        /// <summary>
        /// Created on the first drag enter over the tree and reused for every later drag.
        /// </summary>
        private AdornerManager treeAdornerManager;
        /// <summary>
        /// Created on the first drag enter over the list and reused afterwards.
        /// </summary>
        private AdornerManager listAdornerManager;
        /// <summary>
        /// Position relative to this control where the left button went down on a list row; null
        /// when no list drag may start. It is cleared on every press and again once a drag begins.
        /// </summary>
        private Point? listDragStartPoint = null;

        /// <summary>
        /// Null when DataContext is not a ProjectExplorerVM; the drag commands read it directly, so
        /// they rely on that data context.
        /// </summary>
        private ProjectExplorerVM VM
        {
            get
            {
                return DataContext as ProjectExplorerVM;
            }
        }
        
        /// <summary>
        /// Items for the project tree; typed as object so any bindable source can be set.
        /// </summary>
        public object Projects
        {
            get { return GetValue(ProjectsProperty); }
            set { SetValue(ProjectsProperty, value); }
        }

        /// <summary>
        /// Resource items of the list; a click on empty list space deselects every IFastTreeViewVM
        /// among them.
        /// </summary>
        public object ProjectResources
        {
            get { return GetValue(ProjectResourcesProperty); }
            set { SetValue(ProjectResourcesProperty, value); }
        }

        /// <summary>
        /// Tree member that receives drops on list whitespace, and on rows that refuse a drop, and
        /// decides the drop effect in those cases.
        /// </summary>
        public BaseProjectTreeVM SelectedProjectMember
        {
            get { return (BaseProjectTreeVM)GetValue(SelectedProjectMemberProperty); }
            set { SetValue(SelectedProjectMemberProperty, value); }
        }


        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// When false, double clicking a ResourceFileEntry raises ItemDoubleClicked instead of
        /// opening it.
        /// </summary>
        public bool CanOpenFiles
        {
            get { return (bool)GetValue(CanOpenFilesProperty); }
            set { SetValue(CanOpenFilesProperty, value); }
        }


        public static readonly DependencyProperty ProjectsProperty =
            DependencyProperty.Register("Projects", typeof(object), typeof(ResourceListWidget));

        public static readonly DependencyProperty ProjectResourcesProperty =
            DependencyProperty.Register("ProjectResources", typeof(object), typeof(ResourceListWidget));

        public static readonly DependencyProperty SelectedProjectMemberProperty =
            DependencyProperty.Register("SelectedProjectMember", typeof(BaseProjectTreeVM), typeof(ResourceListWidget));

        /// <summary>
        /// Defaults to Extended, allowing several items to be selected at once.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ResourceListWidget), new PropertyMetadata(SelectionMode.Extended));

        /// <summary>
        /// Defaults to true, so double clicks open file entries unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty CanOpenFilesProperty =
            DependencyProperty.Register("CanOpenFiles", typeof(bool), typeof(ResourceListWidget), new PropertyMetadata(true));


        /// <summary>
        /// Drags the selected resources; run from mouse move on the list.
        /// </summary>
        public ICommand StartDragCommand { get; private set; }
        /// <summary>
        /// Drags the selected tree folder's resource.
        /// </summary>
        public ICommand TreeStartDragCommand { get; private set; }
        /// <summary>
        /// The project tree starts its drags through the <see cref="IDragCommandSource"/> it finds above it: the folder drag.
        /// The resource list starts <see cref="StartDragCommand"/> itself (<see cref="PART_ResourceList_PreviewMouseMove"/>).
        /// </summary>
        ICommand IDragCommandSource.StartDragCommand => TreeStartDragCommand;

        /// <summary>
        /// Raised on every multi-selection change in the tree.
        /// </summary>
        public event EventHandler ProjectSelectionChanged;
        /// <summary>
        /// Raised on list selection changes and after a whitespace click clears the selection.
        /// </summary>
        public event EventHandler ResourceSelectionChanged;
        /// <summary>
        /// Raised only for a double click on a file entry while CanOpenFiles is false; the sender
        /// is the ListViewItem.
        /// </summary>
        public event MouseButtonEventHandler ItemDoubleClicked;

        public ResourceListWidget()
        {
            InitializeComponent();

            // Each command's action checks its own CanExecute again before it builds a drag.
            StartDragCommand = new LCommand(x => OnStartDragCommand(), x => OnStartDragCommand_CanExecute());
            TreeStartDragCommand = new LCommand(x => OnTreeStartDragCommand(), x => OnTreeStartDragCommand_CanExecute());

            // The view model is only known once the data context arrives, so the subscription
            // happens there.
            this.DataContextChanged += ResourceListWidget_DataContextChanged;
        }

        private void ResourceListWidget_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hooks the new view model's request to show a resource.
            if(DataContext is ProjectExplorerVM vm)
            {
                vm.BringResourceInView += IresourceVM_BringResourceInView;
            }
        }

        private void IresourceVM_BringResourceInView(object sender, BringResourceInViewEventArgs e)
        {
            // Scrolls first so the row is brought into view before its container is looked up. If
            // no container exists yet, focus is skipped.
            PART_ResourceList.ScrollIntoView(e.Resource);
            if (PART_ResourceList.ItemContainerGenerator.ContainerFromItem(e.Resource) is ListViewItem item)
            {
                item.Focus();
                Keyboard.Focus(item);
            }
        }

        #region Event Wiring

        private void PART_ProjectTree_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ProjectSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void PART_ResourceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResourceSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void PART_ResourceList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit tests at the pointer and walks up the visual tree until it reaches a row, the
            // list itself, or the root. This separates a press on a row from a press on empty
            // space.
            DependencyObject originalSource = VisualTreeHelper.HitTest(this, e.GetPosition(this)).VisualHit;
            // Reset first so that a press outside a row never leaves an older start point behind.
            listDragStartPoint = null;
            while (!(originalSource is ListView) && !(originalSource is ListViewItem) && originalSource != null)
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource is ListViewItem item)
            {
                // A press into the name box of a renamed resource selects text instead of dragging
                if (!(item.Content is BaseResourceVM renamed && renamed.IsEditing))
                    listDragStartPoint = e.GetPosition(this);
                // A second click in a row (ClickCount 2) on a resource either opens it here or
                // hands the event to listeners.
                if (e.ClickCount == 2 && item.Content is BaseResourceVM baseres)
                {
                    // True means open the resource here. It becomes false only for a
                    // ResourceFileEntry while CanOpenFiles is false.
                    bool shouldCancelOpenFile = true;
                    if (!CanOpenFiles && baseres.Resource is ResourceFileEntry)
                        shouldCancelOpenFile = false;

                    if (shouldCancelOpenFile)
                    {
                        if (baseres.OpenCommand.CanExecute(null))
                            baseres.OpenCommand.Execute(null);

                        // Marks the event handled so the list does not process the double click
                        // any further.
                        e.Handled = true;
                    }
                    else
                        ItemDoubleClicked?.Invoke(originalSource, e);
                }
            }
            else
            {
                // Deselct all items if whitespace is clicked
                if (this.ProjectResources is IEnumerable coll)
                {
                    // Clears the selection in the view models rather than in the ListView, then
                    // announces the change once.
                    foreach (var res in coll)
                    {
                        if (res is IFastTreeViewVM vm)
                            vm.IsSelected = false;
                    }
                    ResourceSelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void PART_ResourceList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag of the selected resources starts once the mouse has moved far enough with the
            // left button held down since it was pressed on a row.
            if (listDragStartPoint == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            // Example: if both minimum distances were 4 pixels, a move of (3, 2) returns here,
            // while a move of (5, 0) starts the drag, because one axis past its minimum is enough.
            var delta = e.GetPosition(this) - listDragStartPoint.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Cleared before starting so that later moves cannot start a second drag from the same
            // press.
            listDragStartPoint = null;
            if (StartDragCommand.CanExecute(null))
                StartDragCommand.Execute(null);
        }

        #endregion

        #region Drag and Drop

        private void PART_ProjectTree_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Finds the tree item under the pointer. Over empty tree space this is null, which
            // yields no effect.
            FastTreeViewListBoxItem target = (e.OriginalSource as DependencyObject).FindParentOrSelfVisual().FindParent<FastTreeViewListBoxItem>();
            e.Effects = CanDrop(e, target);
            // Handled so the tree's own drag handling does not override the effect set here.
            e.Handled = true;

            if (this.treeAdornerManager == null)
                this.treeAdornerManager = new FastTreeViewAdornerManager(this.PART_ProjectTree, default(FastTreeViewItemAdornerMode));
        }

        private void PART_ProjectTree_PreviewDragOver(object sender, DragEventArgs e)
        {
            FastTreeViewListBoxItem target = (e.OriginalSource as DependencyObject).FindParentOrSelfVisual().FindParent<FastTreeViewListBoxItem>();
            e.Effects = CanDrop(e, target);
            e.Handled = true;

            // Highlights the hovered item's data context, or passes null when no item is under the
            // pointer.
            this.treeAdornerManager?.Update((target as FrameworkElement)?.DataContext, ("", default(FastTreeViewItemAdornerHighlightMode)));
        }

        private void PART_ProjectTree_PreviewDragLeave(object sender, DragEventArgs e)
        {
            this.treeAdornerManager?.Remove(true);
            e.Handled = true;
        }

        private void PART_ProjectTree_PreviewDrop(object sender, DragEventArgs e)
        {
            FastTreeViewListBoxItem target = (e.OriginalSource as DependencyObject).FindParentOrSelfVisual().FindParent<FastTreeViewListBoxItem>();

            this.treeAdornerManager?.Remove(false);

            // Checks the effect again at drop time. An effect other than None implies a non-null
            // item whose Content is a BaseProjectTreeVM, so the cast below is reached only in that
            // case.
            DragDropEffects effect = CanDrop(e, target);
            if (effect != DragDropEffects.None)
            {
                ((BaseProjectTreeVM)target.Content).Drop(e.Data, effect);
            }
        }


        private DragDropEffects CanDrop(DragEventArgs args, FastTreeViewListBoxItem item)
        {
            return CanDrop(args, item?.Content as BaseProjectTreeVM);
        }

        /// <summary>
        /// Accepts only data from this application, or shell file drops, onto a non-null tree
        /// member. The member's AcceptsDrop gives the allowed effects, and FindBestEffect picks one
        /// for the current drag.
        /// </summary>
        private DragDropEffects CanDrop(DragEventArgs args, BaseProjectTreeVM target)
        {
            // Only data dragged within this application or files from the shell can be dropped.
            if((DragDropUtils.IsFromCurrentApplication(args.Data) || args.Data.GetDataPresent(DataFormats.FileDrop)) && target != null)
            {
                if (target is BaseProjectTreeVM folderVm)
                {
                    return DragDropUtils.FindBestEffect(folderVm.AcceptsDrop(args.Data), args);
                }
            }

            return DragDropEffects.None;
        }


        private void PART_ResourceList_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // The row under the pointer may be null over whitespace; CanDrop then falls back to
            // SelectedProjectMember.
            ListViewItem target = (e.OriginalSource as DependencyObject).FindParentOrSelfVisual().FindParent<ListViewItem>();
            e.Effects = CanDrop(e, target).Item1;
            e.Handled = true;

            if (this.listAdornerManager == null)
                this.listAdornerManager = new ListViewAdornerManager(this.PART_ResourceList);
        }

        private void PART_ResourceList_PreviewDragOver(object sender, DragEventArgs e)
        {
            ListViewItem target = (e.OriginalSource as DependencyObject).FindParentOrSelfVisual().FindParent<ListViewItem>();
            // CanDrop returns the row that accepts the drop, or null when SelectedProjectMember
            // takes it. Only an accepting row is highlighted.
            ListViewItem drop = null;
            (e.Effects, drop) = CanDrop(e, target);
            e.Handled = true;

            this.listAdornerManager?.Update(drop, null);
        }

        private void PART_ResourceList_PreviewDragLeave(object sender, DragEventArgs e)
        {
            this.listAdornerManager?.Remove(true);
            e.Handled = true;
        }

        private void PART_ResourceList_PreviewDrop(object sender, DragEventArgs e)
        {
            ListViewItem target = (e.OriginalSource as DependencyObject).FindParentOrSelfVisual().FindParent<ListViewItem>();

            this.listAdornerManager?.Remove(false);

            // A null row means that no row accepted the drop, whether the pointer was on
            // whitespace or on a row that refused. The drop then goes to SelectedProjectMember;
            // otherwise the returned row is the target itself.
            var dragDropResult = CanDrop(e, target);
            DragDropEffects effect = dragDropResult.Item1;
            ListViewItem dropObject = dragDropResult.Item2;

            if (effect != DragDropEffects.None)
            {
                if (dropObject == null) // Whitespace was the drop target
                    SelectedProjectMember.Drop(e.Data, effect);
                else
                    ((BaseResourceVM)target.DataContext).Drop(e.Data, effect);
            }
        }

        /// <summary>
        /// Asks the row's resource first. If there is no row, or the resource refuses, the effect
        /// comes from SelectedProjectMember and the returned row is null. Example: dropping onto a
        /// row whose AcceptsDrop returns false lands the data in the selected project member.
        /// </summary>
        private (DragDropEffects, ListViewItem) CanDrop(DragEventArgs args, ListViewItem item)
        {
            if (item != null)
            {
                var baseresCanDrop = CanDrop(args, item.Content as BaseResourceVM);
                var effect = baseresCanDrop.Item1;
                var contDrop = baseresCanDrop.Item2;
                if (contDrop)
                    return (effect, item);
            }

            return (CanDrop(args, this.SelectedProjectMember), null);
        }

        /// <summary>
        /// Returns the best effect and true only when the resource's AcceptsDrop says to drop.
        /// Otherwise it returns None and false, which lets the caller fall back.
        /// </summary>
        private (DragDropEffects, bool) CanDrop(DragEventArgs args, BaseResourceVM target)
        {
            if (target != null && (DragDropUtils.IsFromCurrentApplication(args.Data) || args.Data.GetDataPresent(DataFormats.FileDrop)))
            {
                var res = target.AcceptsDrop(args.Data);
                var effect = res.Item1;
                var shouldDrop = res.Item2;
                if (shouldDrop)
                    return (DragDropUtils.FindBestEffect(effect, args), true);
                else
                    return (DragDropEffects.None, false);
            }

            return (DragDropEffects.None, false);
        }

        #endregion

        #region Commands

        private void OnTreeStartDragCommand()
        {
            if (OnTreeStartDragCommand_CanExecute())
            {
                // Wraps the folder's resource in a one-element List<ResourceEntry> stored under
                // that type, the same format the resource drag uses, so targets read both alike.
                DataObject o = new DataObject();
                o.SetData(typeof(List<ResourceEntry>), new List<ResourceEntry>() { (VM.SelectedFolder as ProjectTreeFolderVM).Resource});

                var effect = DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Scroll;
                // Move is offered only when the folder is writable; copy, link and scroll are
                // always offered.
                if(!VM.SelectedFolder.IsReadOnly)
                    effect |= DragDropEffects.Move;

                DragDropUtils.DoDragDropLocal(this, o, effect);
            }
        }

        private bool OnTreeStartDragCommand_CanExecute()
        {
            // True only when the selected folder is a ProjectTreeFolderVM, which the cast in the
            // drag relies on.
            return VM.SelectedFolder is ProjectTreeFolderVM;
        }

        private void OnStartDragCommand()
        {
            if (OnStartDragCommand_CanExecute())
            {
                DataObject o = new DataObject();
                // Collects the entries behind every selected resource view model into one list for
                // the drag data.
                var resources = VM.SelectedResourceVMs.Select(x => x.Resource).ToList();
                o.SetData(typeof(List<ResourceEntry>), resources);

                var effect = DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Scroll;
                // Move requires every selected resource to be writable; a single read-only item
                // removes it.
                if (VM.SelectedResourceVMs.All(x => !x.IsReadOnly))
                    effect |= DragDropEffects.Move;

                DragDropUtils.DoDragDropLocal(this, o, effect);
            }
        }

        private bool OnStartDragCommand_CanExecute()
        {
            // Needs at least one selected resource.
            return VM.SelectedResourceVMs.Count > 0;
        }

        #endregion
    }
}
