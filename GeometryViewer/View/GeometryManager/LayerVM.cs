/*
 * Wraps one Layer as a tree node. It registers itself in the parent's LayerLookup, builds child
 * view models recursively for the sublayers and shows them through a filtered ListCollectionView
 * that is sorted live by OrderNumber. Handlers on the layer's PropertyChanged and on its sublayer
 * collection keep Title, Color, IsVisible and the child list current, with each child's
 * OrderNumber equal to its index. Title and Color edits go through the parent's undo manager, the
 * select command toggles the layer's elements, and drag and drop is handed to the parent view
 * model. Dispose removes the lookup entry, the handlers and any selected-layer entry, and disposes
 * the children.
 */
namespace GeometryViewer.View.GeometryManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using GeometryViewer.Model;
    using GeometryViewer.Model.Geometry;
    using SIMULTAN.UI.Filters;
    using SIMULTAN.Util;
    using SIMULTAN.Util.UndoRedo;

    /// <summary>
    /// Represents a Viewmodel for a <see cref="Layer"/>
    /// </summary>
    public class LayerVM : BaseLayerListVM
    {
        /// <summary>
        /// Shared selection model, passed on to every child LayerVM.
        /// </summary>
        private GeometrySelectionModel selectionModel;

        private Layer layer;

        /// <summary>
        /// Position among the siblings, used as the sort key of the parent's view; the owner's
        /// RecalculateLayersOrder keeps it equal to the list index.
        /// </summary>
        private int orderNumber;

        private bool isFilterMatch;

        /// <summary>
        /// Maps layer property names to the names raised here; the layer's Name is raised as Title,
        /// Color and IsVisible keep their names.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> propertyRedirect = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "Color","Color" },
            { "Name","Title" },
            { "IsVisible","IsVisible" }
        };

        /// <summary>
        /// Returns if the layer is readonly
        /// </summary>
        public bool IsReadOnly => !this.layer.Model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.AssignLayer);

        /// <summary>
        /// The layer which is displayed by this ViewModel
        /// </summary>
        public Layer Layer => this.layer;

        /// <inheritdoc />
        public bool IsVisible
        {
            get => this.layer.IsVisible;
            set
            {
                // Going from hidden to visible first makes every element of the layer visible, so
                // the layer does not show with hidden elements. Hiding changes only the layer's
                // own flag.
                if (!this.layer.IsVisible)
                {
                    //Switching from unvisible to visible.
                    //Make all elements in this layer visible.
                    if (value)
                    {
                        // The element changes are wrapped in a batch operation on the geometry,
                        // with start and end around the loop.
                        this.layer.Model.StartBatchOperation();
                        this.layer.Elements.ForEach(x => x.IsVisible = true);
                        this.layer.Model.EndBatchOperation();
                    }
                }
                this.layer.IsVisible = value;
            }
        }

        /// <inheritdoc />
        public string Title
        {
            get => this.layer.Name;
            set
            {
                // The rename is registered with the parent's undo manager; the shown title changes
                // when the layer raises Name, which propertyRedirect forwards as Title.
                this.ParentVM.UndoManager.Register(new PropertyUndoItem(this.layer, "Name", value));
                //Dont even call NotifyPropertyChanged("Title"); instead let the Geometry call the PropertyChanged Event with "Title"
            }
        }

        /// <inheritdoc />
        public int OrderNumber { get => this.orderNumber; set { this.orderNumber = value; NotifyPropertyChanged("OrderNumber"); } }

        /// <summary>
        /// Gets or sets all child layers.
        /// </summary>
        public ObservableCollection<LayerVM> Layers { get; private set; }

        /// <summary>
        /// Gets or sets the childview of <see cref="Layers"/>
        /// </summary>
        public ICollectionView LayersView { get; private set; }

        /// <inheritdoc />
        public override System.Collections.IEnumerable Children => this.LayersView;

        /// <inheritdoc />
        public override System.Collections.IEnumerable UnfilteredChildren => this.Layers;

        /// <summary>
        /// Gets or sets the color of this layer.
        /// </summary>
        public DerivedColor Color { get => this.layer.Color; set => this.ParentVM.UndoManager.Register(new PropertyUndoItem(this.layer, "Color", value)); }

        /// <summary>
        /// Gets a status if the color of the layer can be changed
        /// </summary>
        public bool CanModifyColor => this.Layer.Model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.ChangeColor);

        /// <summary>
        /// The command to toggle the selection of the layer elements
        /// </summary>
        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Gets if the layer elements won't be filtered by the filter dialog
        /// </summary>
        public bool IsFilterMatch { get => this.isFilterMatch; set { this.isFilterMatch = value; NotifyPropertyChanged("IsFilterMatch"); } }

        /// <summary>
        /// Initializes a new LayerVM with the specified Layer
        /// </summary>
        /// <param name="layer">The layer to initialize this ViewModel with</param>
        /// <param name="ParentVM">The ParentVM of this ViewModel</param>
        /// <param name="selectionModel">The model of the selection</param>
        /// <param name="orderNumber">The order in which this layer should be displayed</param>
        public LayerVM(Layer layer, GeometryManagerVM ParentVM, GeometrySelectionModel selectionModel, int orderNumber) : base(ParentVM)
        {
            // The layer is stored first, because every later step reads it.
            this.layer = layer;
            this.selectionModel = selectionModel;

            this.isFilterMatch = true;

            // The handler is attached before the rest of construction, so Name, Color and
            // IsVisible changes are forwarded from then on.
            this.layer.PropertyChanged += Layer_PropertyChanged;

            // The entry lets the parent find this view model by its Layer; Dispose removes it
            // again.
            this.ParentVM.LayerLookup.Add(layer, this);

            // Child view models are built recursively with their index as order number, so the
            // whole sublayer tree is registered in LayerLookup as well.
            this.Layers = new ObservableCollection<LayerVM>(this.layer.Layers.Select((x, i) => new LayerVM(x, this.ParentVM, this.selectionModel, i)));
            this.layer.Layers.CollectionChanged += Layers_CollectionChanged;

            // The caller's value may be -1 as a placeholder until the owner recalculates the
            // order.
            this.OrderNumber = orderNumber;

            //We must use a ListCollectionView since we are using drag and drop
            this.LayersView = new ListCollectionView(Layers);

            // The view sorts by OrderNumber, with live sorting so that changed numbers move the
            // items.
            this.LayersView.SortDescriptions.Add(new SortDescription("OrderNumber", ListSortDirection.Ascending));
            ((ICollectionViewLiveShaping)this.LayersView).IsLiveSorting = true;

            // FilterView from the base class decides which children the view shows.
            this.LayersView.Filter = FilterView;

            this.SelectCommand = new LCommand(x => { OnSelect(); });
        }

        /// <inheritdoc />
        public override bool Filter(IFilter filter, Regex highlightRegex)
        {
            // The base filter runs first, then the view is refreshed so FilterView sees the new
            // match flags.
            var result = base.Filter(filter, highlightRegex);
            this.LayersView.Refresh();
            return result;
        }

        /// <summary>
        /// Sets each child's OrderNumber to its index; after a move from index 0 to 2 in A, B, C,
        /// the order B, C, A gets 0, 1, 2.
        /// </summary>
        private void RecalculateLayersOrder()
        {
            for (int i = 0; i < this.Layers.Count; i++)
            {
                Layers[i].OrderNumber = i;
            }
        }

        /// <summary>
        /// Keeps the child view models in step with the layer's sublayer list. Add, Remove,
        /// single-item Move and Reset are handled, and any other action throws
        /// NotSupportedException.
        /// </summary>
        private void Layers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (Layer l in e.NewItems)
                    {
                        LayerVM lvm = new LayerVM(l, this.ParentVM, this.selectionModel, -1);
                        if (e.NewStartingIndex < 0)
                        {
                            // Without a position the new child is numbered one past the last
                            // child, and the recalculation below then makes it equal to its index.
                            lvm.OrderNumber = this.Layers[this.Layers.Count - 1].OrderNumber + 1;
                            this.Layers.Add(lvm);
                        }
                        else
                        {
                            lvm.OrderNumber = e.NewStartingIndex;
                            // With a position the child is inserted at that index, so the list
                            // order matches the model.
                            this.Layers.Insert(e.NewStartingIndex, lvm);
                        }
                        RecalculateLayersOrder();
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (Layer l in e.OldItems)
                    {
                        // A layer without a view model is ignored, but the order numbers are still
                        // recalculated.
                        LayerVM lvm = this.Layers.FirstOrDefault(x => x.Layer == l);
                        if (lvm != null)
                        {
                            this.Layers.Remove(lvm);
                            // Disposing also removes the child and its own sublayer view models
                            // from LayerLookup.
                            lvm.Dispose();
                        }
                        RecalculateLayersOrder();
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    if (e.NewItems.Count > 1)
                    {
                        // Only a single-item move is supported.
                        throw new System.NotSupportedException();
                    }
                    else
                    {
                        this.Layers.Move(e.OldStartingIndex, e.NewStartingIndex);
                        // The new indices become the new order numbers, which the live sort picks
                        // up.
                        RecalculateLayersOrder();
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Children are disposed before the clear, so their lookup entries and handlers
                    // are removed.
                    this.Layers.ForEach(x => x.Dispose());
                    this.Layers.Clear();
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }

        private void Layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only properties listed in propertyRedirect are forwarded; all others are ignored.
            if (propertyRedirect.ContainsKey(e.PropertyName))
            {
                NotifyPropertyChanged(propertyRedirect[e.PropertyName]);
            }
        }

        private void OnSelect()
        {
            // The layer's elements are first narrowed by the user's current selection mode.
            var elementsResolved = GeometrySelectionModeMethods.FilterElementsBySelectionMode(UserSettings.Instance.SelectionMode, this.layer.Elements);

            // If every resolved element is already selected, all of them are deselected, otherwise
            // all are selected. With no resolved elements All is true, so Deselect gets an empty
            // set.
            if (elementsResolved.All(x => selectionModel.IsSelected(x)))
            {
                selectionModel.Deselect(elementsResolved);
            }
            else
            {
                selectionModel.Select(elementsResolved, false);
            }
            this.ParentVM.ParentVM.ViewportVM.ViewportControl.Focus(); //Allow shortcuts when the layermanager is in the viewport
        }

        /// <inheritdoc />
        public override void GetSelectedChildren(IList<BaseLayerListVM> resultList)
        {
            // Walks depth first, adding this layer before any selected sublayers.
            if (this.IsSelected)
            {
                resultList.Add(this);
            }

            this.Layers.ForEach(x => x.GetSelectedChildren(resultList));
        }

        /// <inheritdoc />
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            if (data.GetDataPresent(typeof(List<Layer>)))
            {
                // The drop is refused as a whole if the parent refuses any one dragged layer. An
                // empty list is accepted as a move.
                foreach (Layer l in data.GetData(typeof(List<Layer>)) as List<Layer>)
                {
                    if (!this.ParentVM.CanMoveLayer(l, this))
                    {
                        return (null, DragDropEffects.None, null);
                    }
                }

                return (this, DragDropEffects.Move, null);
            }

            return (null, DragDropEffects.None, null);
        }

        /// <inheritdoc />
        public override void Drop(IDataObject data, DragDropEffects effect, DropMode dropMode)
        {
            // Only a move of a layer list is acted on; the parent performs the move under the
            // given drop mode.
            if (effect == DragDropEffects.Move && data.GetDataPresent(typeof(List<Layer>)))
            {
                var layers = data.GetData(typeof(List<Layer>)) as List<Layer>;
                this.ParentVM.MoveLayer(layers, this, dropMode);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool isDisposing)
        {
            // The IsDisposed guard makes a second Dispose skip the cleanup, while the base class
            // still gets the call.
            if (!this.IsDisposed)
            {
                if (this.IsSelected)
                {
                    // A selected layer is taken out of the parent's SelectedLayers so that nothing
                    // there still points at it.
                    this.ParentVM.SelectedLayers.Remove(this);
                }

                this.ParentVM.LayerLookup.Remove(this.layer);
                this.layer.PropertyChanged -= Layer_PropertyChanged;
                this.layer.Layers.CollectionChanged -= Layers_CollectionChanged;

                // Children are disposed recursively, which removes each sublayer's lookup entry
                // and handlers too.
                foreach (LayerVM l in this.Layers)
                {
                    l.Dispose();
                }
            }

            base.Dispose(isDisposing);
        }
    }
}
