using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// The selected geometry of a set of models, with one active (most recently picked) element.
    /// Geometry that is removed from its model, and all geometry of a replaced or removed model, is deselected.
    /// </summary>
    public class GeometrySelectionModel : PropertyChangedBase
    {
        /// <summary>
        /// Event arguments for <see cref="SelectionChanged"/>
        /// </summary>
        public class SelectionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The geometry that has been added to the selection (never null)
            /// </summary>
            public IEnumerable<BaseGeometry> Added { get; }
            /// <summary>
            /// The geometry that has been removed from the selection (never null)
            /// </summary>
            public IEnumerable<BaseGeometry> Removed { get; }

            /// <summary>
            /// Creates a new instance
            /// </summary>
            public SelectionChangedEventArgs(IEnumerable<BaseGeometry> added, IEnumerable<BaseGeometry> removed)
            {
                this.Added = added ?? Enumerable.Empty<BaseGeometry>();
                this.Removed = removed ?? Enumerable.Empty<BaseGeometry>();
            }
        }

        private readonly HashSet<BaseGeometry> selectedLookup = new HashSet<BaseGeometry>();
        private readonly ObservableCollection<GeometryModel> models;
        private readonly List<GeometryModel> observedModels = new List<GeometryModel>();
        private BaseGeometry activeGeometry;

        /// <summary>
        /// Raised when the selection has changed
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// The selected geometry in the order of selection
        /// </summary>
        public ObservableCollection<BaseGeometry> SelectedGeometry { get; } = new ObservableCollection<BaseGeometry>();

        /// <summary>
        /// The active element: the one selected last on its own. Null when there is none.
        /// </summary>
        public BaseGeometry ActiveGeometry
        {
            get { return activeGeometry; }
            private set { SetProperty(ref activeGeometry, value); }
        }

        /// <summary>
        /// Creates a selection model for the given models. Models added to the collection later are observed as well.
        /// </summary>
        /// <param name="models">The models whose geometry may be selected</param>
        public GeometrySelectionModel(ObservableCollection<GeometryModel> models)
        {
            this.models = models ?? throw new ArgumentNullException(nameof(models));
            foreach (var m in models)
                Observe(m);
            models.CollectionChanged += Models_CollectionChanged;
        }

        /// <summary>
        /// True when the geometry is selected
        /// </summary>
        public bool IsSelected(BaseGeometry geometry)
        {
            return geometry != null && selectedLookup.Contains(geometry);
        }

        /// <summary>
        /// True when the model contains geometry and all of it is selected
        /// </summary>
        public bool IsSelected(GeometryModelData model)
        {
            var all = model.Geometries.ToList();
            return all.Count > 0 && all.All(x => selectedLookup.Contains(x));
        }

        /// <summary>
        /// Selects a geometry and makes it the active element
        /// </summary>
        /// <param name="clearSelection">When true, everything else is deselected</param>
        public void Select(BaseGeometry geometry, bool clearSelection)
        {
            if (geometry == null)
                throw new ArgumentNullException(nameof(geometry));
            Change(new BaseGeometry[] { geometry }, clearSelection, geometry);
        }

        /// <summary>
        /// Selects several geometries. The active element stays when it is still selected, otherwise the first of
        /// <paramref name="geometries"/> becomes active.
        /// </summary>
        /// <param name="clearSelection">When true, everything else is deselected</param>
        public void Select(IEnumerable<BaseGeometry> geometries, bool clearSelection)
        {
            var list = geometries.Where(x => x != null).ToList();
            Change(list, clearSelection, null);
        }

        /// <summary>
        /// Selects all geometry of a model
        /// </summary>
        /// <param name="clearSelection">When true, everything else is deselected</param>
        public void Select(GeometryModelData model, bool clearSelection)
        {
            Select(model.Geometries.ToList(), clearSelection);
        }

        /// <summary>
        /// Deselects several geometries
        /// </summary>
        public void Deselect(IEnumerable<BaseGeometry> geometries)
        {
            var removed = new List<BaseGeometry>();
            foreach (var g in geometries)
            {
                if (g != null && selectedLookup.Remove(g))
                {
                    SelectedGeometry.Remove(g);
                    removed.Add(g);
                }
            }

            if (removed.Count > 0)
            {
                if (activeGeometry != null && !selectedLookup.Contains(activeGeometry))
                    ActiveGeometry = SelectedGeometry.LastOrDefault();
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(null, removed));
            }
        }

        /// <summary>
        /// Deselects all geometry of a model
        /// </summary>
        public void Deselect(GeometryModelData model)
        {
            Deselect(SelectedGeometry.Where(x => x.ModelGeometry == model).ToList());
        }

        /// <summary>
        /// Deselects everything
        /// </summary>
        public void Clear()
        {
            var removed = SelectedGeometry.ToList();
            selectedLookup.Clear();
            SelectedGeometry.Clear();
            ActiveGeometry = null;
            if (removed.Count > 0)
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(null, removed));
        }

        private void Change(IList<BaseGeometry> toSelect, bool clearSelection, BaseGeometry newActive)
        {
            var removed = new List<BaseGeometry>();
            var keep = new HashSet<BaseGeometry>(toSelect);

            if (clearSelection)
            {
                foreach (var g in SelectedGeometry.Where(x => !keep.Contains(x)).ToList())
                {
                    selectedLookup.Remove(g);
                    SelectedGeometry.Remove(g);
                    removed.Add(g);
                }
            }

            var added = new List<BaseGeometry>();
            foreach (var g in toSelect)
            {
                if (selectedLookup.Add(g))
                {
                    SelectedGeometry.Add(g);
                    added.Add(g);
                }
            }

            if (newActive != null)
                ActiveGeometry = newActive;
            else if (activeGeometry == null || !selectedLookup.Contains(activeGeometry))
                ActiveGeometry = toSelect.FirstOrDefault() ?? SelectedGeometry.LastOrDefault();

            if (added.Count > 0 || removed.Count > 0)
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(added, removed));
        }

        #region Model observation

        private void Observe(GeometryModel model)
        {
            observedModels.Add(model);
            model.Replaced += Model_Replaced;
            model.Geometry.GeometryRemoved += Geometry_GeometryRemoved;
        }

        private void Unobserve(GeometryModel model)
        {
            observedModels.Remove(model);
            model.Replaced -= Model_Replaced;
            model.Geometry.GeometryRemoved -= Geometry_GeometryRemoved;
            Deselect(model.Geometry);
        }

        private void Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var m in observedModels.ToList())
                    Unobserve(m);
                foreach (var m in models)
                    Observe(m);
                return;
            }

            if (e.OldItems != null)
                foreach (GeometryModel m in e.OldItems)
                    Unobserve(m);
            if (e.NewItems != null)
                foreach (GeometryModel m in e.NewItems)
                    Observe(m);
        }

        private void Model_Replaced(object sender, GeometryModelReplacedEventArgs e)
        {
            if (e.OldGeometry != null)
            {
                e.OldGeometry.GeometryRemoved -= Geometry_GeometryRemoved;
                Deselect(e.OldGeometry);
            }
            if (e.NewGeometry != null)
                e.NewGeometry.GeometryRemoved += Geometry_GeometryRemoved;
        }

        private void Geometry_GeometryRemoved(object sender, IEnumerable<BaseGeometry> geometry)
        {
            Deselect(geometry);
        }

        #endregion
    }
}
