/*
 * Code-behind for the geometry manager widget. It starts layer drags, passes filter searches,
 * selection changes and name edits to the GeometryManagerVM held in DataContext, and handles drops
 * in the layer tree. The drag-enter, drag-over and drop handlers all call DragResult. DragResult
 * asks the hovered BaseLayerListVM whether it accepts the data and picks a drop mode from the
 * pointer's position. Drag-enter creates the adorner manager when it is first needed, drag-over
 * updates it, and drag-leave and drop remove its highlight. Dragged data is a List<Layer> from
 * which layers with a selected ancestor are removed.
 */
using GeometryViewer.Model;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Utils;
using GeometryViewer.View.Filter;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Controls.Overlays;
using SIMULTAN.UI.Controls.Behaviours;
using GeometryViewer.Model.Geometry;

namespace GeometryViewer.View.GeometryManager
{
    /// <summary>
    /// Interaction logic for the GeometryManagerWidget.xaml
    /// </summary>
    public partial class GeometryManagerWidget : UserControl, IDragCommandSource
    {
        /// <summary>
        /// Gets the Command called when the drag operation is started
        /// </summary>
        public ICommand DragStartCommand { get; private set; }

        /// <summary>
        /// The layer tree starts its drags through this command (see <see cref="IDragCommandSource"/>)
        /// </summary>
        ICommand IDragCommandSource.StartDragCommand => this.DragStartCommand;

        /// <summary>
        /// Created on the first drag-enter that finds an accepting target. It is not reset after
        /// Remove, so later drags reuse the same instance.
        /// </summary>
        private AdornerManager dropAdornerManager;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public GeometryManagerWidget()
        {
            // The command can only run when its parameter is a BaseLayerListVM and the view model
            // allows layer drags.
            DragStartCommand = new LCommand(x =>
                {
                    OnStartDragCommand();
                }, x  => x is BaseLayerListVM && OnStartDragCommand_CanExecute());

            InitializeComponent();
        }

        /// <summary>
        /// A direct cast, so a DataContext of another type throws here, while a null DataContext
        /// gives null.
        /// </summary>
        private GeometryManagerVM VM => (GeometryManagerVM)DataContext;

        private void OnStartDragCommand()
        {
            GeometryManagerVM vm = this.DataContext as GeometryManagerVM;
            if (vm.CanDragLayers())
            {
                DataObject data = new DataObject();

                // Only LayerVM entries contribute layers; other kinds of selected tree entries are
                // ignored.
                var selectedLayers = vm.SelectedLayers.Where(x => x is LayerVM).Select(x => (x as LayerVM).Layer).ToList();
                // Drops layers whose ancestor is also selected, since they move with that
                // ancestor. For example, a selection of {A, child of A, C} becomes {A, C}.
                selectedLayers = selectedLayers.Where(x => !ListContainsAParent(selectedLayers, x)).ToList();
                // The data is stored under the type List<Layer>, so a drop target has to read it
                // back with that same type.
                data.SetData(typeof(List<Layer>), selectedLayers);
                DragDropUtils.DoDragDropLocal(this, data, DragDropEffects.Move);
            }
        }

        private bool OnStartDragCommand_CanExecute()
        {
            GeometryManagerVM vm = this.DataContext as GeometryManagerVM;
            return vm.CanDragLayers();
        }

        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            GeometryManagerVM vm = this.DataContext as GeometryManagerVM;
            // A null or empty search clears all three filter parts. Otherwise the same match regex
            // builds both geometry filters.
            if (String.IsNullOrEmpty(e.SearchString))
                vm.SetFilter(null, null, null);
            else
                vm.SetFilter(new GeometryRegexFilter(e.MatchRegex), new BaseGeometryRegexFilter(e.MatchRegex), e.HighlightRegex);
        }

        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var geometry = e.Row.DataContext as BaseGeometryVM;
            if (geometry != null)
            {
                // Keeps a cancel set by earlier handlers and also cancels the edit when the name
                // is not editable.
                e.Cancel = e.Cancel || !(geometry.IsNameEditable);
            }
        }

        private void LayerTreeView_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            if (VM != null)
            {
                VM.OnSelectionChanges(e.Reason);
            }
        }

        
        private void LayerTreeView_PreviewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // OriginalSource is usually an inner visual, so this walks up to the enclosing tree
            // item. The result is null over empty space.
            var treeViewItem = XamlUtils.FindParentOrSelfVisual(e.OriginalSource as DependencyObject).FindParent<FastTreeViewListBoxItem>();
            var dragResult = DragResult(e, treeViewItem);


            // The adorner manager is only created once some item actually accepts the dragged
            // data.
            if (dragResult.Item2 != null && dropAdornerManager == null)
            {
                dropAdornerManager = new FastTreeViewAdornerManager(this.LayerTreeView, FastTreeViewItemAdornerMode.HighlighIfNotSelected);
            }

            e.Effects = dragResult.Item1;
            e.Handled = true;
        }
        private void LayerTreeView_PreviewDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            dropAdornerManager?.Remove(true);
            e.Handled = true;
        }

        /// <summary>
        /// Returns, in order, the drag effect, the data the target accepted, its descriptor and the
        /// drop mode. The drop mode defaults to Reparent.
        /// </summary>
        private (DragDropEffects, object, string, BaseLayerListVM.DropMode) DragResult(System.Windows.DragEventArgs e, FastTreeViewListBoxItem treeViewItem)
        {
            var dropMode = BaseLayerListVM.DropMode.Reparent;
            // Data from another application, or a pointer not over any item, gives
            // DragDropEffects.None with no data.
            if (DragDropUtils.IsFromCurrentApplication(e.Data) && treeViewItem != null)
            {
                //determine the drop postion:
                BaseLayerListVM parent = treeViewItem.Content as BaseLayerListVM;
                var (data, effects, descriptor) = parent.AcceptsDrop(e.Data);
                var p = e.GetPosition(treeViewItem);
                // The top and bottom 4 pixels of an item act as insert bands. For an item 20 high,
                // Y=2 gives Before, Y=17 gives After for a leaf layer, and Y=10 keeps Reparent.
                int margin = 4;
                bool isFirst = (p.Y <= margin);
                bool isLast = (p.Y >= treeViewItem.ActualHeight - margin);

                //Drop before
                if (isFirst && !(parent is GeometryModelVM))
                {
                    dropMode = BaseLayerListVM.DropMode.Before;
                }
                // After only applies to LayerVM entries without sublayers; a layer with children
                // keeps Reparent at its bottom edge. In an item 8 pixels high or less, both bands
                // overlap and After overrides Before.
                if (isLast)
                {
                    if (parent is LayerVM vm && vm.Layer.Layers.Count == 0 && !(parent is GeometryModelVM))
                    {
                        dropMode = BaseLayerListVM.DropMode.After;
                    }
                }

                // When the target accepts nothing, the computed drop mode is still returned, but
                // with no effect and no data.
                if (data != null)
                {
                    return (DragDropUtils.FindBestEffect(effects, e), data, descriptor, dropMode);
                }
            }
            return (DragDropEffects.None, null, null, dropMode);
        }

        private void LayerTreeView_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            FastTreeViewListBoxItem treeViewItem = XamlUtils.FindParentOrSelfVisual(e.OriginalSource as DependencyObject).FindParent<FastTreeViewListBoxItem>();
            var dragResult = DragResult(e, treeViewItem);

            // Converts the drop mode into the adorner's insert marker; Reparent shows no insert
            // marker.
            var insertaction = FastTreeViewItemAdornerHighlightMode.None;
            if (dragResult.Item4 == BaseLayerListVM.DropMode.Before)
            {
                insertaction = FastTreeViewItemAdornerHighlightMode.InsertTop;
            }
            else if (dragResult.Item4 == BaseLayerListVM.DropMode.After)
            {
                insertaction = FastTreeViewItemAdornerHighlightMode.InsertBottom;
            }

            if (dragResult.Item2 != null && dropAdornerManager != null)
            {
                // Highlights the tree container of the object returned by AcceptsDrop, labelled
                // with its descriptor.
                dropAdornerManager.Update(this.LayerTreeView.ContainerFromItem(dragResult.Item2), (dragResult.Item3, insertaction));
            }

            e.Effects = dragResult.Item1;
            e.Handled = true;
        }

        private void LayerTreeView_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            // The highlight is removed before the drop is carried out.
            dropAdornerManager?.Remove(false);
            FastTreeViewListBoxItem treeViewItem = XamlUtils.FindParentOrSelfVisual(e.OriginalSource as DependencyObject).FindParent<FastTreeViewListBoxItem>();

            var dragResult = DragResult(e, treeViewItem);

            // Drop is called on the object AcceptsDrop returned, and only when that object is
            // itself a BaseLayerListVM.
            if (dragResult.Item2 != null && dragResult.Item2 is BaseLayerListVM vm)
            {
                vm.Drop(e.Data, dragResult.Item1, dragResult.Item4);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Checks, wheter any element of the list contains the passed element as parents recursively
        /// </summary>
        /// <param name="list">List of parents to check against</param>
        /// <param name="baseLayer">Layer to check, wheter it is contained as a child in any layer in the passed list</param>
        /// <returns>True, if the passed layer is a child of any layer in the passed list</returns>
        public bool ListContainsAParent(IList<Layer> list, Layer baseLayer)
        {
            // Starts at the parent, so the layer itself never counts, and climbs up to the root.
            // For example, with list {A}, a layer two levels below A returns true.
            Layer parent = baseLayer.Parent;
            while (parent != null)
            {
                if (list.Contains(parent))
                    return true;

                parent = parent.Parent;
            }

            return false;
        }

        private void GeometryTreeView_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            // Selection set in code mirrors the selection model, which holds more than the listed geometries
            if (e.Reason != MultiSelectionChangedReason.Other)
                this.VM.OnGeometriesSelectionChanged();
        }

        private void GeometryNameTextBox_ValueChanged(object sender, DTTextBox.ValueChangedEventArgs e)
        {
            VM.GeometriesView.Refresh();
        }
    }
}
