using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A layer of a <see cref="GeometryModelData"/>. Layers form a tree and hold the geometry assigned to them.
    /// </summary>
    public class Layer : PropertyChangedBase
    {
        private string name;
        private DerivedColor color;
        private bool isVisible = true;
        private Layer parent;

        /// <summary>
        /// The id of the layer (unique among layers and geometry of the model)
        /// </summary>
        public ulong Id { get; }

        /// <summary>
        /// The model the layer belongs to
        /// </summary>
        public GeometryModelData Model { get; }

        /// <summary>
        /// The name of the layer
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        /// <summary>
        /// The color of the layer. Geometry takes it over when its color is derived from the layer.
        /// </summary>
        public DerivedColor Color
        {
            get { return color; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (color != value)
                {
                    // Geometry whose color is derived from the layer follows through its DerivedColor
                    color = value;
                    NotifyPropertyChanged(nameof(Color));
                }
            }
        }

        /// <summary>
        /// Visibility of the layer. Geometry is shown only when its layer and all parent layers are visible.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (SetProperty(ref isVisible, value))
                {
                    NotifyPropertyChanged(nameof(IsActuallyVisible));
                    Model.NotifyGeometryChanged(AllElements().ToList());
                }
            }
        }

        /// <summary>
        /// True when this layer and all its parent layers are visible
        /// </summary>
        public bool IsActuallyVisible => isVisible && (parent == null || parent.IsActuallyVisible);

        /// <summary>
        /// The parent layer, null for a top-level layer
        /// </summary>
        public Layer Parent
        {
            get { return parent; }
            internal set { SetProperty(ref parent, value); }
        }

        /// <summary>
        /// The child layers
        /// </summary>
        public ObservableCollection<Layer> Layers { get; }

        /// <summary>
        /// The geometry assigned to this layer (not including geometry of child layers)
        /// </summary>
        public ObservableCollection<BaseGeometry> Elements { get; }

        /// <summary>
        /// Creates a new layer with a new id. The layer is not added to the model's layer tree.
        /// </summary>
        /// <param name="name">The name of the layer</param>
        public Layer(GeometryModelData model, string name) : this(model == null ? 0 : model.GetFreeId(), model, name) { }

        /// <summary>
        /// Creates a new layer with the given id. The layer is not added to the model's layer tree.
        /// </summary>
        /// <param name="name">The name of the layer</param>
        public Layer(ulong id, GeometryModelData model, string name)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            this.Id = id;
            this.Model = model;
            this.name = name;
            model.ReserveId(id);

            this.color = new DerivedColor(Colors.White);

            this.Layers = new ObservableCollection<Layer>();
            this.Layers.CollectionChanged += Layers_CollectionChanged;
            this.Elements = new ObservableCollection<BaseGeometry>();
        }

        /// <summary>
        /// The geometry of this layer and of all its child layers
        /// </summary>
        public IEnumerable<BaseGeometry> AllElements()
        {
            foreach (var e in Elements)
                yield return e;
            foreach (var l in Layers)
                foreach (var e in l.AllElements())
                    yield return e;
        }

        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var touched = new List<BaseGeometry>();
            if (e.NewItems != null)
            {
                foreach (Layer l in e.NewItems)
                {
                    l.Parent = this;
                    touched.AddRange(l.AllElements());
                }
            }
            if (touched.Count > 0)
                Model.NotifyGeometryChanged(touched);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }
    }
}
