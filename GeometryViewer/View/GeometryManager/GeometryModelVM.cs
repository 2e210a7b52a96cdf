/*
 * Builds the tree node for one geometry model. It keeps view models for the model's linked models
 * (ChildModels) and for the layers of its current geometry (Layers), merges both into
 * ChildElements, and exposes a filtered, live-sorted ListCollectionView of them as Children,
 * ordered by ChildComparer. Handlers on LinkedModels, on the model's Replaced event and on the
 * geometry's Layers and PropertyChanged keep these collections in step with the model. When the
 * geometry is replaced, the layer view models are rebuilt and their expansion state is copied over
 * from the previous ones, matched by layer and model id through the parent's LayerLookup.
 */
namespace GeometryViewer.View.GeometryManager
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using GeometryViewer.Model;
    using GeometryViewer.Model.Geometry;
    using SIMULTAN.Util;
    using SIMULTAN.Util.UndoRedo;

    /// <summary>
    /// The ViewModel for the <see cref="GeometryModel"/>
    /// </summary>
    public class GeometryModelVM : BaseLayerListVM
    {
        /// <summary>
        /// Shared selection model; it is handed on to every child model and layer view model
        /// created here.
        /// </summary>
        private GeometrySelectionModel selectionModel;

        /// <summary>
        /// One view model per linked model, created recursively, so each of these builds its own
        /// linked children in turn.
        /// </summary>
        private ObservableCollection<GeometryModelVM> childModels;

        /// <summary>
        /// View models for the top-level layers of the current geometry, kept in the same order as
        /// the geometry's Layers list.
        /// </summary>
        private ObservableCollection<LayerVM> layers;

        /// <summary>
        /// Created once, on the first ReplaceGeometryModel call, and kept across later geometry
        /// replacements; only its CustomSort is assigned again.
        /// </summary>
        private ICollectionView childElementsView;

        /// <summary>
        /// Starts as true in the constructor, so the node counts as a match until a filter sets it.
        /// </summary>
        private bool isFilterMatch;

        /// <summary>
        /// Returns if the layers and the geometry is readonly
        /// </summary>
        public bool IsReadOnly { get => !ReferenceEquals(this.ParentVM.RootModel.First(), this); }

        /// <summary>
        /// The GeometryModel which is displayed by this ViewModel
        /// </summary>
        public GeometryModel Model { get; }

        /// <summary>
        /// The ParentModel of the <see cref="Model"/>
        /// </summary>
        public GeometryModel ParentModel { get; }

        /// <summary>
        /// The ViewModels of the linked Models on this model
        /// </summary>
        public ObservableCollection<GeometryModelVM> ChildModels { get => this.childModels; set { this.childModels = value; NotifyPropertyChanged("ChildModels"); } }


        /// <summary>
        /// All layers of <see cref="Model"/>
        /// </summary>
        public ObservableCollection<LayerVM> Layers { get => this.layers; set { this.layers = value; NotifyPropertyChanged("Layers"); } }


        #region Interface

        /// <inheritdoc />
        public ICommand SelectCommand { get; private set; }

        /// <inheritdoc />
        public string Title
        {
            get
            {
                // A model built without a parent model is a root and shows its plain name; linked
                // models, which are always built with a parent here, use the linked-model format
                // string around the name.
                if (this.ParentModel == null)
                {
                    return this.Model.Name;
                }
                else
                {
                    return string.Format(SIMULTAN.Lang.GEO_MANAGER_LINKED_MODEL_FORMAT, this.Model.Name);
                }
            }
            set
            {
                // The rename is routed through the parent's undo manager as a property undo item
                // on the model's Name, instead of being set on the model directly.
                this.ParentVM.UndoManager.Register(new PropertyUndoItem(this.Model, "Name", value));
                NotifyPropertyChanged("Title");
            }
        }

        /// <inheritdoc />
        public ObservableCollection<BaseLayerListVM> ChildElements { get; private set; }

        /// <inheritdoc />
        public ICollectionView ChildElementsView
        {
            get => this.childElementsView;
            private set
            {
                // The equality check stops redundant notifications when the same view is assigned
                // again.
                if (this.childElementsView != value)
                {
                    this.childElementsView = value;
                    NotifyPropertyChanged("ChildElementsView");
                    // Children returns this view, so bindings to Children must be told that it has
                    // changed as well.
                    NotifyPropertyChanged("Children");
                }
            }
        }

        /// <inheritdoc />
        public override System.Collections.IEnumerable Children => this.ChildElementsView;

        /// <inheritdoc />
        public override System.Collections.IEnumerable UnfilteredChildren => this.ChildElements;

        /// <inheritdoc />
        public bool IsVisible { get => this.Model.Geometry.IsVisible; set => this.Model.Geometry.IsVisible = value; }

        /// <inheritdoc />
        public bool IsFilterMatch { get => this.isFilterMatch; set { this.isFilterMatch = value; NotifyPropertyChanged("IsFilterMatch"); } }

        #endregion

        /// <summary>
        /// Maps model property names to the names raised on this view model. Only IsVisible is
        /// forwarded, and that works because the IsVisible property here reads
        /// Model.Geometry.IsVisible.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> propertyRedirect = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "IsVisible","IsVisible" }
        };

        /// <summary>
        /// Creates a new GeometryModelVM
        /// </summary>
        /// <param name="model">The model which the GeometryModelVM displays</param>
        /// <param name="parentModel">The parent model of the <paramref name="model"/></param>
        /// <param name="ParentVM">The parentVM</param>
        /// <param name="selectionModel">The selection model</param>
        public GeometryModelVM(GeometryModel model, GeometryModel parentModel, GeometryManagerVM ParentVM, GeometrySelectionModel selectionModel) : base(ParentVM)
        {
            this.Model = model;
            this.ParentModel = parentModel;
            this.selectionModel = selectionModel;

            // The node starts expanded in the tree.
            this.IsExpanded = true;

            this.isFilterMatch = true;

            this.SelectCommand = new LCommand(x => { this.OnSelect(); });

            this.ChildModels = new ObservableCollection<GeometryModelVM>();

            // Each linked model gets this model as its parent model, so its Title uses the linked
            // format; its own linked models are handled by the recursive constructor call.
            this.Model.LinkedModels.ForEach(x => this.ChildModels.Add(new GeometryModelVM(x, model, ParentVM, selectionModel)));

            this.Model.LinkedModels.CollectionChanged += LinkedModels_CollectionChanged;

            // Passing null as the old geometry only subscribes, with nothing to unsubscribe. It
            // builds Layers, ChildElements and the view, and it must come after ChildModels is
            // filled, because ChildElements is seeded from ChildModels.
            this.ReplaceGeometryModel(null, model.Geometry);
            model.Replaced += Model_Replaced;
        }

        /// <summary>
        /// Keeps ChildModels and ChildElements in step with the model's linked models. Only Add and
        /// Remove are handled; every other action, including Reset, throws NotSupportedException.
        /// </summary>
        private void LinkedModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            bool AddModel(GeometryModel model)
            {
                // A null item, for example one that is not a GeometryModel, fails the type test. A
                // model that already has a view model is skipped, so a repeated add creates no
                // duplicate.
                if (model is GeometryModel gm && !this.ChildModels.Any(x => x.Model == gm))
                {
                    GeometryModelVM vm = new GeometryModelVM(gm, this.Model, this.ParentVM, this.selectionModel);
                    this.ChildModels.Add(vm);

                    if (!this.ChildElements.Any(x => { return (x is GeometryModelVM gvm) && gvm.Model == gm; }))
                    {
                        // Inserting at the front is enough, because the view's CustomSort decides
                        // the shown position anyway.
                        this.ChildElements.Insert(0, vm);
                    }

                    return true;
                }

                return false;
            }

            void RemoveModel(GeometryModel model)
            {
                if (model is GeometryModel gm)
                {
                    var comp = this.ChildModels.FirstOrDefault(x => x.Model == gm);
                    // The child is disposed before it is removed, so it unhooks its model and
                    // geometry handlers and disposes its own children.
                    comp?.Dispose();

                    this.ChildModels.RemoveFirst(x => x.Model == gm);
                    // The same view model also sits in ChildElements and has to leave both lists.
                    this.ChildElements.RemoveFirst(x => (x is GeometryModelVM gvm) && gvm.Model == gm);
                }
            }

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        AddModel(item as GeometryModel);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        RemoveModel(item as GeometryModel);
                    }
                    break;
                default:
                    // Replace, Move and Reset of linked models are not supported.
                    throw new System.NotSupportedException();
            }
        }

        /// <inheritdoc />
        public override void GetSelectedChildren(IList<BaseLayerListVM> resultList)
        {
            // Walks depth first, adding this node before any selected descendants, whether models
            // or layers.
            if (this.IsSelected)
            {
                resultList.Add(this);
            }

            if (this.ChildElements != null)
            {
                this.ChildElements.ForEach(x => x.GetSelectedChildren(resultList));
            }
        }

        private void Model_Replaced(object sender, GeometryModelReplacedEventArgs e)
        {
            this.ReplaceGeometryModel(e.OldGeometry, e.NewGeometry);
        }

        private void ReplaceGeometryModel(GeometryModelData oldModel, GeometryModelData newModel)
        {
            //Remove and save layer expansion state
            if (newModel == null)
            {
                // Thrown before any state changes. Every caller must pass a geometry; only the old
                // one may be null.
                throw new System.ArgumentNullException("newModel may not be null");
            }

            // A snapshot copy is taken before the old layer view models are disposed, because
            // disposing removes them from LayerLookup. New LayerVMs also add themselves there, so
            // the copy is the only record of the old expansion states.
            var existingVMs = new Dictionary<Layer, LayerVM>(this.ParentVM.LayerLookup);

            if (oldModel != null)
            {
                // The old geometry is unhooked so its later events no longer rebuild this node.
                oldModel.PropertyChanged -= Model_PropertyChanged;

                oldModel.Layers.CollectionChanged -= Layers_CollectionChanged;
            }

            if (newModel != null)
            {
                newModel.PropertyChanged += Model_PropertyChanged;

                newModel.Layers.CollectionChanged += Layers_CollectionChanged;

                // Each new LayerVM gets its index as OrderNumber and registers itself in the
                // parent's LayerLookup.
                this.Layers = new ObservableCollection<LayerVM>(newModel.Layers.Select((x, i) => new LayerVM(x, this.ParentVM, this.selectionModel, i)));

                if (this.ChildElements == null)
                {
                    // First call, from the constructor: ChildElements starts with the linked model
                    // view models.
                    this.ChildElements = new ObservableCollection<BaseLayerListVM>(this.ChildModels);
                }
                else
                {
                    // Layer VMs of the old geometry are disposed here so they drop their event
                    // handlers and lookup entries; linked model VMs stay alive, they are re-added.
                    this.ChildElements.Where(x => x is LayerVM).ForEach(x => x.Dispose());
                    this.ChildElements.Clear();
                    // Linked model view models are added back right after the clear; the layers
                    // follow below.
                    this.ChildElements.AddRange(this.ChildModels);
                }

                // Layers go after the models in the list, but the view orders them through
                // ChildComparer.
                this.ChildElements.AddRange(this.Layers);

                if (this.ChildElementsView == null)
                {
                    this.ChildElementsView = new ListCollectionView(this.ChildElements);
                    // FilterView is inherited from the base class; Filter refreshes this view so
                    // it is evaluated again.
                    this.ChildElementsView.Filter = FilterView;
                }
                ((ListCollectionView)this.ChildElementsView).CustomSort = new ChildComparer();
                ((ICollectionViewLiveShaping)this.ChildElementsView).IsLiveSorting = true;
            }

            //Reapply expansion state
            foreach (var lvm in this.ParentVM.LayerLookup)
            {
                // Layers of a replaced geometry are new objects, so old and new are matched by
                // layer Id together with model Id. For example, an old layer with Id 3 in model 7
                // matches the new layer with Id 3 in model 7.
                var oldKey = existingVMs.Keys.FirstOrDefault(x => x.Id == lvm.Key.Id && x.Model.Model.Id == lvm.Key.Model.Model.Id);

                if (oldKey != null && existingVMs[oldKey] is LayerVM lvm_old)
                {
                    // The same view model in both maps means that layer was not rebuilt, for
                    // example a layer of another model, so there is nothing to copy.
                    if (lvm_old != lvm.Value)
                    {
                        lvm.Value.IsExpanded = lvm_old.IsExpanded;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override bool Filter(SIMULTAN.UI.Filters.IFilter filter, System.Text.RegularExpressions.Regex highlightRegex)
        {
            // The base filter runs first, then the view is refreshed so FilterView sees the new
            // match flags.
            var res = base.Filter(filter, highlightRegex);
            this.ChildElementsView.Refresh();
            return res;
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only properties listed in propertyRedirect are forwarded; all others are ignored.
            if (propertyRedirect.ContainsKey(e.PropertyName))
            {
                NotifyPropertyChanged(propertyRedirect[e.PropertyName]);
            }
        }
        /// <summary>
        /// Sets each layer's OrderNumber to its index, which the live sort uses. For example,
        /// inserting X at index 1 into A, B, C gives A 0, X 1, B 2, C 3.
        /// </summary>
        private void RecalculateLayersOrder()
        {
            for (int i = 0; i < this.Layers.Count; i++)
            {
                Layers[i].OrderNumber = i;
            }
        }

        /// <summary>
        /// Keeps Layers and the layer part of ChildElements in step with the geometry's top-level
        /// layer list.
        /// </summary>
        private void Layers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (Layer l in e.NewItems)
                    {
                        // The -1 order number is only a placeholder; RecalculateLayersOrder sets
                        // the real value.
                        LayerVM lvm = new LayerVM(l, this.ParentVM, this.selectionModel, -1);
                        // A negative starting index means the event gives no position, so the
                        // layer is appended at the end.
                        if (e.NewStartingIndex < 0)
                        {
                            this.Layers.Add(lvm);
                        }
                        else
                        {
                            lvm.OrderNumber = e.NewStartingIndex;
                            this.Layers.Insert(e.NewStartingIndex, lvm);
                        }
                        RecalculateLayersOrder();
                        // The item is appended to ChildElements; its place in the view comes from
                        // the sort on OrderNumber.
                        this.ChildElements.Add(lvm);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (Layer l in e.OldItems)
                    {
                        LayerVM lvm = this.Layers.FirstOrDefault(x => x.Layer == l);
                        // A layer without a view model is ignored, but the order numbers are still
                        // recalculated.
                        if (lvm != null)
                        {
                            this.ChildElements.Remove(lvm);
                            this.Layers.Remove(lvm);
                            // Disposing removes the view model from LayerLookup and unhooks its
                            // layer handlers.
                            lvm.Dispose();
                        }
                        RecalculateLayersOrder();
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // Only a single-item move is supported.
                    if (e.NewItems.Count > 1)
                    {
                        throw new System.NotSupportedException();
                    }
                    else
                    {
                        // The view model is taken from its old index before the move changes the
                        // positions.
                        LayerVM lvm = this.Layers[e.OldStartingIndex];

                        this.Layers.Move(e.OldStartingIndex, e.NewStartingIndex);
                        RecalculateLayersOrder();
                        ChildElements.Remove(lvm);
                        // Removing the view model and adding it again makes the view place it anew
                        // under the updated order numbers.
                        ChildElements.Add(lvm);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Reset disposes and clears Layers and removes them from ChildElements.
                    this.ChildElements.RemoveWhere(x => x is LayerVM);
                    this.Layers.ForEach(x => x.Dispose());
                    this.Layers.Clear();
                    break;
                default:
                    // Replace actions on the layer list are not supported.
                    throw new System.NotSupportedException();
            }
        }

        private void OnSelect()
        {
            // Toggles selection of the whole geometry: it is deselected if it is already selected,
            // and selected otherwise.
            if (this.selectionModel.IsSelected(this.Model.Geometry))
            {
                this.selectionModel.Deselect(this.Model.Geometry);
            }
            else
            {
                this.selectionModel.Select(this.Model.Geometry, false);
            }
            this.ParentVM.ParentVM.ViewportVM.ViewportControl.Focus(); //Allow shortcuts when the layermanager is in the viewport
        }

        /// <inheritdoc />
        protected override void Dispose(bool isDisposing)
        {
            // The IsDisposed guard makes a second Dispose skip the unhooking, while the base class
            // still gets the call.
            if (!this.IsDisposed)
            {
                this.Model.Replaced -= Model_Replaced;

                // Unhooks from the geometry the model holds now, which is the one the last
                // ReplaceGeometryModel subscribed to.
                this.Model.Geometry.Layers.CollectionChanged -= Layers_CollectionChanged;

                this.Model.LinkedModels.CollectionChanged -= LinkedModels_CollectionChanged;

                // Disposes linked model view models recursively, and layer view models, which also
                // leave LayerLookup.
                this.ChildElements.ForEach(x => x.Dispose());
            }

            base.Dispose(isDisposing);
        }

        /// <inheritdoc />
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            // The drop is refused as a whole if the parent refuses any one dragged layer. An empty
            // list is accepted as a move.
            if (data.GetDataPresent(typeof(List<Layer>)))
            {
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
    }
}
