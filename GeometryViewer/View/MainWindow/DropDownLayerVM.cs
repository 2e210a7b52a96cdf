using GeometryViewer.View.Controls;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using System.Collections;
using System.Collections.Specialized;
using SIMULTAN.Util;
using SIMULTAN.Exceptions;
using SIMULTAN.UI.Controls.FastTreeView;

namespace GeometryViewer.View.MainWindow
{
    /// <summary>
    /// The viewmodel for a layer in a dropdown
    /// </summary>
    public class DropDownLayerVM : BaseDropDownVM
    {
        /// <summary>
        /// PropertyName mapping for the Layer.PropertyChanged event
        /// </summary>
        private static readonly Dictionary<string, string> propertyMapping = new Dictionary<string, string>()
        {
            {"IsVisible", "IsVisible" },
            {"Color", "Color" },
            {"Name", "Text" }
        };

        private Layer layer;

        private MainWindowVM parentVM;

        /// <summary>
        /// The layer
        /// </summary>
        public Layer Layer
        {
            get { return this.layer; }
        }

        /// <summary>
        /// The unsorted child layers
        /// </summary>
        public ObservableCollection<DropDownLayerVM> Layers { get; private set; }

        /// <summary>
        /// The sorted child layers
        /// </summary>
        public ICollectionView LayersView { get; private set; }

        /// <inheritdoc />
        public override IEnumerable Children
        {
            get { return LayersView; }
        }

        /// <inheritdoc />
        public override IEnumerable UnfilteredChildren => Layers;
        /// <summary>
        /// The name of the layer
        /// </summary>
        public string Text { get { return layer.Name; } }

        /// <summary>
        /// Shows or hides the layer
        /// </summary>
        public bool IsVisible
        {
            get { return layer.IsVisible; }
            set
            {
                // Elements are made visible inside one batch operation, so the model is not
                // notified once per element. This happens only when the layer turns from hidden to
                // visible. Hiding leaves the element flags untouched.
                if (!layer.IsVisible && value == true)
                {
                    //If the layer gets visible set all elements to visible
                    //(to prevent setting IsVisible many times)
                    layer.Model.StartBatchOperation();
                    layer.Elements.ForEach(x => x.IsVisible = true);
                    layer.Model.EndBatchOperation();
                }
                // The layer flag is set after its elements, so the layer becomes visible with all
                // of its elements already shown.
                layer.IsVisible = value;
            }
        }

        /// <summary>
        /// The color of the layer
        /// </summary>
        public DerivedColor Color
        {
            get { return layer.Color; }
            set { layer.Color = value; }
        }

        /// <summary>
        /// Can the user edit the color (Independent of Selection)
        /// </summary>
        public bool CanEditColor
        {
            // Depends only on the model's layer permissions. The current selection has no effect.
            get { return this.layer.Model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.ModifyLayerInfo); }
        }

        /// <summary>
        /// Can the user select the layer?
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="layer">The translated layer</param>
        /// <param name="parentVM">The parent MainWindowVM</param>
        public DropDownLayerVM(Layer layer, MainWindowVM parentVM) : base(parentVM)
        {
            this.layer = layer;
            // Detached again in Dispose. Otherwise the layer would keep this viewmodel alive.
            this.layer.PropertyChanged += Layer_PropertyChanged;

            this.Layers = new ObservableCollection<DropDownLayerVM>();
            this.parentVM = parentVM;
            // Builds the child tree recursively, one viewmodel per existing child layer.
            foreach (var l in layer.Layers)
            {
                this.Layers.Add(new DropDownLayerVM(l, parentVM));
            }
            // Subscribed after the initial fill, so existing children are not added twice.
            this.layer.Layers.CollectionChanged += Layers_CollectionChanged;
            // The view wraps Layers and stays in sync with it. Live sorting re-sorts entries when
            // their properties change.
            this.LayersView = new ListCollectionView(this.Layers);
            ((ICollectionViewLiveShaping)this.LayersView).IsLiveSorting = true;

            IsExpanded = true;
        }

        /// <summary>
        /// Mirrors the model's child collection into Layers. A removal or reset that affects the
        /// active layer moves the active layer to the first top-level layer of the model. Replace
        /// and other actions throw NotSupportedException.
        /// </summary>
        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (var newItem in e.NewItems)
                            Layers.Add(new DropDownLayerVM((Layer)newItem, parentVM));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                            // Viewmodels are matched to removed layers by reference.
                            var existingItem = Layers.FirstOrDefault(x => x.Layer == oldItem);
                            if (existingItem != null)
                                Layers.Remove(existingItem);
                            if (parentVM.ActiveLayer == existingItem.Layer)
                                parentVM.ActiveLayer = parentVM.ActiveLayer.Model.Layers.First();
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset checks whether the active layer was one of the current
                    // children and then rebuilds Layers from the model.
                    if (Layers.Any(x => x.Layer == parentVM.ActiveLayer))
                        parentVM.ActiveLayer = parentVM.ActiveLayer.Model.Layers.First();
                    Layers.ForEach(x => x.Dispose());
                    Layers.Clear();
                    foreach (var l in layer.Layers)
                        Layers.Add(new DropDownLayerVM(l, parentVM));
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Relies on Layers keeping the same order as the model collection, so the
                    // model's indices apply directly.
                    Layers.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void Layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only mapped properties are forwarded, and Name is raised as Text because that is the
            // bound property.
            if (propertyMapping.ContainsKey(e.PropertyName))
                NotifyPropertyChanged(propertyMapping[e.PropertyName]);
        }

        /// <summary>
        /// Get the ViewModel from the layer
        /// </summary>
        public DropDownLayerVM ViewModelFromLayer(Layer l)
        {
            // Ids are compared together with the owning file, since equal Ids can occur in
            // different files.
            if (this.layer.Id == l.Id && this.layer.Model.Model.File == l.Model.Model.File)
                return this;

            // Depth-first search through the children. Returns null when no layer in this subtree
            // matches.
            foreach (var child in Layers)
            {
                var vm = child.ViewModelFromLayer(l);
                if (vm != null)
                    return vm;
            }

            return null;
        }

        /// <summary>
        /// Disposing the dropdown layer viewmodel
        /// </summary>
        /// <param name="isDisposing">True if called from the Dispose Method</param>
        protected override void Dispose(bool isDisposing)
        {
            // The guard ensures handlers are detached and children disposed only once.
            if (!IsDisposed)
            {
                this.layer.PropertyChanged -= Layer_PropertyChanged;
                this.layer.Layers.CollectionChanged -= Layers_CollectionChanged;
                // Children are disposed recursively, so disposing the root releases the whole
                // tree.
                Layers.ForEach(x => x.Dispose());
            }

            base.Dispose(isDisposing);
        }
    }
}
