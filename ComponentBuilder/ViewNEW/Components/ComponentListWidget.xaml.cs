/*
 * Hosts the component tree, starts drags from the view model's selection and accepts drops onto
 * it. A drag packs one kind of selected item, with parameters before components before
 * calculations, and offers Move only if every dragged item allows it. Each drag event finds the
 * tree item under the pointer, and DragResult asks that item's view model, or the list view model
 * for empty space, what it accepts. The preview handlers mark that result with one lazily created
 * adorner manager, and the drop passes the data to that target.
 */
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Filter;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Controls.Overlays;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ComponentBuilder.ViewNEW.Components
{
    /// <summary>
    /// Interaction logic for ComponentListWidget.xaml
    /// </summary>
    public partial class ComponentListWidget : UserControl, IDragCommandSource
    {
        private static readonly List<(DragDropEffects operation, int priority)> defaultDropEffectPriority = new List<(DragDropEffects operation, int priority)>()
        {
            (DragDropEffects.Move, 3),
            (DragDropEffects.Copy, 2),
            (DragDropEffects.Link, 1),
            (DragDropEffects.None, 0),
        };

        private AdornerManager dropAdornerManager;

        public ICommand StartDragCommand { get; }
        /// <summary>
        /// Direct cast: null when there is no DataContext, and an InvalidCastException if the
        /// DataContext is any other type.
        /// </summary>
        private ComponentListVM VM => (ComponentListVM)DataContext;

        public ComponentListWidget()
        {
            // Subscribed before InitializeComponent, so a DataContext assigned while the XAML
            // loads is also hooked.
            this.DataContextChanged += ComponentListWidget_DataContextChanged;
            this.StartDragCommand = new LCommand(x => OnStartDragCommand(), x => OnStartDragCommand_CanExecute());
            InitializeComponent();
        }

        private void OnStartDragCommand()
        {
            if (this.VM.CanDrag())
            {
                bool moveEnabled = true;
                DataObject data = new DataObject();

                // Only the first non-empty selection kind is packed. With nothing selected, the
                // DataObject stays empty and all three effects are still offered.
                if (this.VM.SelectedParameters.Count > 0)
                {
                    List<ParameterStructure.Parameter.Parameter> draggedParameters = this.VM.SelectedParameters.Select(x => x.Parameter).ToList();

                    // One parameter without the Move flag removes Move for the whole drag. For
                    // example, two parameters where only one allows Move yield Copy | Link.
                    moveEnabled = draggedParameters.All(x => x.AllowedOperations.HasFlag(ParameterOperations.Move));

                    data.SetData(typeof(List<ParameterStructure.Parameter.Parameter>), draggedParameters);
                }
                else if (this.VM.SelectedComponents.Count > 0)
                {
                    moveEnabled = this.VM.SelectedComponents.All(x => !x.IsReadOnly);

                    data.SetData(typeof(List<Component>), this.VM.SelectedComponents.Select(x => x.Component).ToList());
                }
                else if (this.VM.SelectedCalculations.Count > 0)
                {
                    data.SetData(typeof(List<Calculation>), this.VM.SelectedCalculations.Select(x => x.Calculation).ToList());
                }

                DragDropEffects allowedEffects = DragDropEffects.Copy | DragDropEffects.Link;
                if (moveEnabled)
                    allowedEffects |= DragDropEffects.Move;

                DragDropUtils.DoDragDropLocal(this, data, allowedEffects);
            }
        }

        private bool OnStartDragCommand_CanExecute()
        {
            return this.VM.CanDrag();
        }

        private void ComponentListWidget_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves the RequestFocus subscription from the old view model to the new one, so only
            // the current one can move focus here.
            if (e.OldValue != null)
                (e.OldValue as ComponentListVM).RequestFocus -= VM_RequestFocus;
            if (e.NewValue != null)
                (e.NewValue as ComponentListVM).RequestFocus += VM_RequestFocus;
        }

        private void VM_RequestFocus(object sender, EventArgs e)
        {
            // Sets both logical focus and keyboard focus on the tree.
            ComponentList.Focus();
            System.Windows.Input.Keyboard.Focus(this.ComponentList);
        }

        private void ComponentTree_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            if (this.DataContext is ComponentListVM vm)
                vm.OnSelectionChanged(e.Reason);
            // The VM fills the property editor only for a finished click
            e.ResendOnMouseUp = true;
        }

        /// <summary>
        /// Drag enter
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">arguments</param>
        private void ComponentList_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Walks up from the hit element to the enclosing tree item. Null means empty list
            // space, which DragResult treats as a drop on the list itself.
            var dragItem = XamlUtils.FindParent<FastTreeViewListBoxItem>(XamlUtils.FindParentOrSelfVisual(e.OriginalSource as DependencyObject));
            var dropResult = this.DragResult(e, dragItem);
            // The manager is created once, on the first enter that finds a valid target, and is
            // reused afterwards.
            if (dropResult.target != null && dropAdornerManager == null)
                dropAdornerManager = new FastTreeViewAdornerManager(ComponentList, FastTreeViewItemAdornerMode.LeftLine);

            e.Effects = dropResult.operation;
            e.Handled = true;
        }

        /// <summary>
        /// Drag leave
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">arguments</param>
        private void ComponentList_PreviewDragLeave(object sender, DragEventArgs e)
        {
            dropAdornerManager?.Remove(true);

            e.Handled = true;
        }

        /// <summary>
        /// Drag over
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">arguments</param>
        private void ComponentList_PreviewDragOver(object sender, DragEventArgs e)
        {
            var dragItem = XamlUtils.FindParent<FastTreeViewListBoxItem>(XamlUtils.FindParentOrSelfVisual(e.OriginalSource as DependencyObject));
            var dropResult = this.DragResult(e, dragItem);
            // The highlight follows the target returned by DragResult, which need not be the item
            // under the pointer, and shows its insert text.
            if (dropResult.target != null && dropAdornerManager != null)
                dropAdornerManager.Update(this.ComponentList.ContainerFromItem(dropResult.target), (dropResult.insertText, FastTreeViewItemAdornerHighlightMode.Full));

            e.Effects = dropResult.operation;
            e.Handled = true;
        }

        /// <summary>
        /// Dropping an item on the Treeview
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">arguments</param>
        private void ComponentList_PreviewDrop(object sender, DragEventArgs e)
        {
            // The marker is cleared before the drop is evaluated, so it also disappears when the
            // drop is refused.
            if (dropAdornerManager != null)
                dropAdornerManager.Remove(false);

            var dragItem = XamlUtils.FindParent<FastTreeViewListBoxItem>(XamlUtils.FindParentOrSelfVisual(e.OriginalSource as DependencyObject));
            var dropResult = this.DragResult(e, dragItem);
            if (dropResult.target != null)
            {
                // A target is either an item view model or the list view model itself; any other
                // returned type is ignored.
                if (dropResult.target is BaseComponentListVM baseTarget)
                    baseTarget.Drop(e.Data, dropResult.operation);
                else if (dropResult.target is ComponentListVM mainTarget)
                    mainTarget.Drop(e.Data, dropResult.operation);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Returns the effect, the view model that receives the drop and the insert text. It
        /// returns (None, null, null) for data from outside this application or when nothing
        /// accepts.
        /// </summary>
        private (DragDropEffects operation, object target, string insertText) DragResult(DragEventArgs e, FastTreeViewListBoxItem treeViewItem)
        {
            if (DragDropUtils.IsFromCurrentApplication(e.Data))
            {
                if (treeViewItem != null)
                {
                    // Item content must be a BaseComponentListVM. Its AcceptsDrop returns (target,
                    // effects, text), while the list view model's returns (effects, text) and the
                    // list itself is the target.
                    var vm = (BaseComponentListVM)treeViewItem.Content;
                    var target = vm.AcceptsDrop(e.Data);

                    if (target.Item1 != null)
                    {
                        return (DragDropUtils.FindBestEffect(target.Item2, e), target.Item1, target.Item3);
                    }
                }
                else
                {
                    var target = this.VM.AcceptsDrop(e.Data);

                    // Empty space refuses only when the list returns None; an item refuses when it
                    // returns no target.
                    if (target.Item1 == DragDropEffects.None)
                        return (DragDropEffects.None, null, null);

                    return (DragDropUtils.FindBestEffect(target.Item1, e), VM, target.Item2);
                }
            }

            return (DragDropEffects.None, null, null);
        }

        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            // A null or empty search clears both filter and highlight. Otherwise the match regex
            // filters the list and the highlight regex marks hits separately.
            if (string.IsNullOrEmpty(e.SearchString))
                VM?.Filter(null, null);
            else VM?.Filter(new ComponentListRegexFilter(e.MatchRegex, null), e.HighlightRegex);
        }
    }
}
