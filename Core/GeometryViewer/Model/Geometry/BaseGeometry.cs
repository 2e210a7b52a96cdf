using GeometryViewer.Algorithms.Geometric;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// Base class of all geometry elements. An element belongs to a layer (and through it to a <see cref="GeometryModelData"/>).
    /// Constructors add the element to the model; <see cref="RemoveFromModel"/> and <see cref="AddToModel"/> take it out and
    /// put it back, e.g. for undo.
    /// </summary>
    public abstract class BaseGeometry : PropertyChangedBase
    {
        private string name;
        private Layer layer;
        private DerivedColor color;
        private bool isVisible = true;
        private GeometryReference parent;

        /// <summary>
        /// The id of the element, unique within its model
        /// </summary>
        public ulong Id { get; }

        /// <summary>
        /// The name of the element
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        /// <summary>
        /// The layer of the element. Must belong to the same model.
        /// </summary>
        public Layer Layer
        {
            get { return layer; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (value.Model != layer.Model)
                    throw new ArgumentException("The layer belongs to another model");

                if (layer != value)
                {
                    var oldLayer = layer;
                    if (IsInModel)
                        oldLayer.Elements.Remove(this);
                    layer = value;
                    if (IsInModel)
                        layer.Elements.Add(this);

                    // A color taken from the old layer now follows the new one
                    if (color != null && color.Parent == oldLayer)
                        Color = new DerivedColor(color.LocalColor, layer, nameof(Layer.Color)) { IsFromParent = color.IsFromParent };

                    NotifyPropertyChanged(nameof(Layer));
                    NotifyGeometryChanged();
                }
            }
        }

        /// <summary>
        /// The model the element belongs to
        /// </summary>
        public GeometryModelData ModelGeometry => layer.Model;

        /// <summary>
        /// The color of the element (by default taken from the layer)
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
                    if (color != null)
                        color.PropertyChanged -= Color_PropertyChanged;
                    color = value;
                    color.PropertyChanged += Color_PropertyChanged;
                    NotifyPropertyChanged(nameof(Color));
                    NotifyGeometryChanged();
                }
            }
        }

        /// <summary>
        /// Visibility of the element itself
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (SetProperty(ref isVisible, value))
                {
                    NotifyPropertyChanged(nameof(IsActuallyVisible));
                    NotifyGeometryChanged();
                }
            }
        }

        /// <summary>
        /// True when the element, its layer (with all parent layers) and its model are visible
        /// </summary>
        public bool IsActuallyVisible => isVisible && layer.IsActuallyVisible && layer.Model.IsVisible;

        /// <summary>
        /// The geometry this element is attached to (e.g. the surface a window lies in), possibly in another model.
        /// Null when the element has no parent.
        /// </summary>
        public GeometryReference Parent
        {
            get { return parent; }
            set { SetProperty(ref parent, value); }
        }

        /// <summary>
        /// True while the element is part of its model
        /// </summary>
        public bool IsInModel { get; private set; }

        /// <summary>
        /// Initializes the common data. Derived constructors call <see cref="AddToModel"/> when they are done.
        /// </summary>
        /// <param name="id">The id of the element</param>
        /// <param name="layer">The layer of the element</param>
        /// <param name="name">The name (null gives a name made of type and id)</param>
        protected BaseGeometry(ulong id, Layer layer, string name)
        {
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            this.Id = id;
            this.layer = layer;
            this.name = name ?? string.Format("{0} {1}", GetType().Name, id);
            this.color = new DerivedColor(layer.Color.Color, layer, nameof(Layer.Color));
            this.color.PropertyChanged += Color_PropertyChanged;
            this.IsInModel = false;
        }

        /// <summary>
        /// Puts the element (back) into its model and registers it at the elements it is made of.
        /// Does nothing when it is already part of the model.
        /// </summary>
        public void AddToModel()
        {
            if (IsInModel)
                return;

            IsInModel = true;
            layer.Elements.Add(this);
            RegisterReferences();
            layer.Model.AddGeometry(this);
            NotifyPropertyChanged(nameof(IsInModel));
        }

        /// <summary>
        /// Takes the element out of its model and unregisters it at the elements it is made of. The lists of elements that
        /// use this element stay unchanged. Does nothing when the element is not part of the model.
        /// </summary>
        public void RemoveFromModel()
        {
            if (!IsInModel)
                return;

            IsInModel = false;
            layer.Elements.Remove(this);
            UnregisterReferences();
            layer.Model.RemoveGeometry(this);
            NotifyPropertyChanged(nameof(IsInModel));
        }

        /// <summary>
        /// Registers this element in the back-reference lists of the elements it is made of (e.g. an edge in the edge lists of its
        /// vertices)
        /// </summary>
        protected abstract void RegisterReferences();

        /// <summary>
        /// Removes this element from the back-reference lists of the elements it is made of
        /// </summary>
        protected abstract void UnregisterReferences();

        /// <summary>
        /// Reports a change of this element to the model
        /// </summary>
        protected void NotifyGeometryChanged()
        {
            if (IsInModel)
                layer.Model.NotifyGeometryChanged(new BaseGeometry[] { this });
        }

        /// <summary>
        /// Reports a change of this element's shape; all elements built on it change as well
        /// </summary>
        protected void NotifyShapeChanged()
        {
            if (IsInModel)
                layer.Model.NotifyGeometryChanged(GeometryModelAlgorithms.GetDependentGeometry(this));
        }

        private void Color_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DerivedColor.Color))
            {
                NotifyPropertyChanged(nameof(Color));
                NotifyGeometryChanged();
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }
    }
}
