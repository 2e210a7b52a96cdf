using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model;
using GeometryViewer.Model.CommunicationTransfer;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.Communication;
using GeometryViewer.Util.UndoRedo;
using SIMULTAN.Util;
using SIMULTAN.Util.Collections;
using SIMULTAN.Util.Comparer;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.View.GeometryManager
{
    /// <summary>
    /// View model for the <see cref="GeometryManagerWidget"/> class
    /// </summary>
    public class GeometryManagerVM : Controls.BaseToolWidgetVM
    {
        private GeometrySelectionModel selectionModel;

        private Layer selectedLayer;

        private SIMULTAN.UI.Filters.IFilter layersFilter;
        private SIMULTAN.UI.Filters.IFilter geometriesFilter;
        private Regex highlightRegex;

        public UserSettings UserSettings => UserSettings.Instance;

        /// <summary>
        /// Gets the layer lookup to giv each layer its specific VM
        /// </summary>
        public Dictionary<Layer, LayerVM> LayerLookup { get; private set; }

        /// <summary>
        /// Gets the undo redo manager of this instance
        /// </summary>
        public UndoRedoManager UndoManager { get; private set; }
        /// <summary>
        /// Gets the root geometry models (a list of models, where all other models are a child of one of those models)
        /// </summary>
        public List<GeometryModelVM> RootModel { get; private set; }
        /// <summary>
        /// Gets the geometries contained in the currently selected layer
        /// </summary>
        public BulkObservableCollection<BaseGeometryVM> Geometries { get; private set; }
        /// <summary>
        /// The view for the geometries
        /// </summary>
        public ICollectionView GeometriesView { get; private set; }
        /// <summary>
        /// Gets the currently selected layers (or other elements like GeometryModels)
        /// </summary>
        public List<BaseLayerListVM> SelectedLayers { get; private set; }
        /// <summary>
        /// Gets the parent view model
        /// </summary>
        public MainWindowVM ParentVM => parentVM;
        private MainWindowVM parentVM;

        /// <summary>
        /// The add new layer command
        /// </summary>
        public LCommand AddLayerCommand { get; private set; }
        /// <summary>
        /// Delete Command
        /// </summary>
        public LCommand DeleteCommand { get; private set; }
        /// <summary>
        /// Command to set all visibilities to true
        /// </summary>
        public System.Windows.Input.ICommand ShowAllCommand { get; private set; }
        /// <summary>
        /// Command to set all visibilities to false
        /// </summary>
        public System.Windows.Input.ICommand HideAllCommand { get; private set; }
        /// <summary>
        /// Command to link geometry models
        /// </summary>
        public System.Windows.Input.ICommand LinkGeometryModelCommand { get; private set; }
        /// <summary>
        /// Command to link network files
        /// </summary>
        public System.Windows.Input.ICommand LinkNetworkCommand => parentVM.HomeRibbonVM.LinkNetworkCommand;

        /// <summary>
        /// Sort for the <see cref="GeometriesView"/>
        /// </summary>
        private class GeometriesComparer : AlphaNumericComparer
        {
            public override int Compare(object x, object y)
            {
                int result = 0;
                if (!(x is BaseGeometryVM geometryX))
                    return 0;
                if (!(y is BaseGeometryVM geometryY))
                    return 0;

                // Geometries are ordered by type first and then by name using alphanumeric order.
                // Items that are not geometry VMs compare as equal.
                result = geometryX.GeometryTypeSortIndex - geometryY.GeometryTypeSortIndex;
                if (result == 0)
                    result = base.Compare(geometryX.Name, geometryY.Name);

                return result;
            }
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="parentVM">The parent view model</param>
        /// <param name="undoManager">The undo manager actie in this view</param>
        /// <param name="selectionModel">Selected for geometries and layers</param>
        public GeometryManagerVM(MainWindowVM parentVM, UndoRedoManager undoManager, GeometrySelectionModel selectionModel) : base(nameof(GeometryManager), parentVM.ServiceProvider)
        {
            UndoManager = undoManager;
            Title = SIMULTAN.Lang.GEO_MANAGER_TITLE;
            LayerLookup = new Dictionary<Layer, LayerVM>();
            RootModel = new List<GeometryModelVM>();
            this.selectionModel = selectionModel;
            this.selectionModel.SelectionChanged += SelectionModel_SelectionChanged;

            this.parentVM = parentVM;
            SelectedLayers = new List<BaseLayerListVM>();
            Geometries = new BulkObservableCollection<BaseGeometryVM>();

            // Create the geometries view with filter based on the geometries filter
            GeometriesView = new ListCollectionView(Geometries);
            ((ListCollectionView)GeometriesView).CustomSort = new GeometriesComparer();
            ((ListCollectionView)GeometriesView).IsLiveSorting = true;
            // When no geometries filter is set, every geometry VM passes the filter. Items that are
            // not geometry VMs always pass.
            GeometriesView.Filter = new Predicate<object>(x => (x is BaseGeometryVM c) ? (geometriesFilter == null || c.IsMatch) : true);

            AddLayerCommand = new LCommand(x => OnAddLayer(),
                x => SelectedLayers.Count == 1 &&
                    ((SelectedLayers.First() is LayerVM && ((LayerVM)(SelectedLayers.First())).Layer.Model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.AddLayers)) ||
                    (SelectedLayers.First() is GeometryModelVM && ((GeometryModelVM)(SelectedLayers.First())).Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.AddLayers))));
            DeleteCommand = new LCommand(x => OnDelete(),
                x => SelectedLayers.Count > 0 && SelectedLayers.Any(vm => (vm is LayerVM && ((LayerVM)vm).Layer.Model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.DeleteLayers) && RootModel.First().Layers.Count > RootModel.First().Layers.Count(y => SelectedLayers.Contains(y))) ||
                                                                                        (vm is GeometryModelVM && ((GeometryModelVM)vm).Model != parentVM.RootModel && ParentVM.RootModel.Permissions.ModelPermissions.HasFlag(GeometryModelOperationPermissions.DeleteModel))));
            ShowAllCommand = new LCommand(x => SetAllVisibility(true));
            HideAllCommand = new LCommand(x => SetAllVisibility(false));
            LinkGeometryModelCommand = new LCommand(x => OnLinkGeometryModel(), x => parentVM.RootModel.Permissions.ModelPermissions.HasFlag(GeometryModelOperationPermissions.LinkModel));

            UserSettings.PropertyChanged += UserSettings_PropertyChanged;

            // Init layers
            OnLayersChanged();
        }

        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(UserSettings.GeometryListShowVertices):
                case nameof(UserSettings.GeometryListShowEdges):
                case nameof(UserSettings.GeometryListShowEdgeLoops):
                case nameof(UserSettings.GeometryListShowFaces):
                case nameof(UserSettings.GeometryListShowVolumes):
                case nameof(UserSettings.GeometryListShowProxyGeometries):
                case nameof(UserSettings.GeometryListShowPolyLines):
                    if (selectedLayer != null)
                    {
                        // Notifications are suppressed while the whole list is rebuilt. The view
                        // then gets one update instead of one per geometry.
                        Geometries.SuppressNotification = true;

                        // The old VMs are disposed before Clear, because they are unreachable
                        // afterwards.
                        Geometries.ForEach(x => x.Dispose());
                        Geometries.Clear();
                        // Every element of the layer is tried again, so geometries whose type was
                        // just switched on are picked up. ShouldShowGeometry and the filter decide
                        // what stays.
                        foreach (BaseGeometry geometry in selectedLayer.Elements)
                        {
                            AddGeometryVM(geometry);
                        }

                        Geometries.SuppressNotification = false;
                    }
                    break;
                default:
                    break;
            }
        }

        private void SelectionModel_SelectionChanged(object sender, GeometrySelectionModel.SelectionChangedEventArgs args)
        {
            if (args.Added != null)
            {
                foreach (BaseGeometry geometry in args.Added)
                {
                    BaseGeometryVM tmp_VM = Geometries.FirstOrDefault(x => x.Geometry == geometry);
                    if (tmp_VM != null)
                        tmp_VM.IsSelected = true;
                }
            }

            if (args.Removed != null)
            {
                foreach (BaseGeometry geometry in args.Removed)
                {
                    BaseGeometryVM tmp_VM = Geometries.FirstOrDefault(x => x.Geometry == geometry);
                    if (tmp_VM != null)
                        tmp_VM.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Call if the selection of geometries changed
        /// </summary>
        public void OnGeometriesSelectionChanged()
        {
            IEnumerable<BaseGeometry> selected = Geometries.Where(x => x.IsSelected).Select(x => x.Geometry);
            // The geometries currently marked selected in this list are passed to the selection
            // model.
            selectionModel.Select(selected, true);
        }

        /// <summary>
        /// Call if the selection of layers changed
        /// </summary>
        internal void OnSelectionChanges(SIMULTAN.UI.Controls.FastTreeView.MultiSelectionChangedReason reason)
        {
            // The selected VMs are collected from the whole tree. Among them, the last LayerVM
            // picks the layer whose geometries are listed.
            SelectedLayers = GetSelectedVMs().ToList();
            SelectedLayers_CollectionChanged();
        }

        private IList<BaseLayerListVM> GetSelectedVMs()
        {
            List<BaseLayerListVM> resultList = new List<BaseLayerListVM>();
            RootModel.ForEach(x => x.GetSelectedChildren(resultList));
            return resultList;
        }

        /// <summary>
        /// Call if the list of layers changed (virtual layers or models changed for example)
        /// </summary>
        public void OnLayersChanged()
        {
            RootModel.ForEach(x => x.Dispose());
            RootModel.Clear();

            // The old VMs are kept only to carry each layer's expanded state over to its new VM.
            // Layers that no longer exist are dropped.
            Dictionary<Layer, LayerVM> tmp_LayerSearch = new Dictionary<Layer, LayerVM>(LayerLookup);
            LayerLookup.Clear();

            // Init all models
            AddModel(parentVM.RootModel, null);

            // The filter is applied again because the VMs were just recreated without it.
            SetFilter();

            foreach (var layerVM in LayerLookup)
            {
                // The expanded state is copied after SetFilter, so restoring the user's state has
                // the last word.
                if (tmp_LayerSearch.TryGetValue(layerVM.Key, out LayerVM oldVM))
                {
                    layerVM.Value.IsExpanded = oldVM.IsExpanded;
                }
            }
        }
        /// <summary>
        /// Creates a new <see cref="GeometryModelVM"/> in <see cref="RootModel"/> for <paramref name="model"/>
        /// </summary>
        /// <param name="model">The model to add</param>
        /// <param name="parentModel">The parental model of <paramref name="model"/>, null if this model is the root</param>
        private void AddModel(GeometryModel model, GeometryModel parentModel)
        {
            RootModel.Add(new GeometryModelVM(model, parentModel, this, selectionModel));
        }

        /// <summary>
        /// Sets the layers and geometries filter
        /// </summary>
        /// <param name="layersFilter">The filter for the layers</param>
        /// <param name="geometriesFilter">The filter for the geometries</param>
        public void SetFilter(SIMULTAN.UI.Filters.IFilter layersFilter, SIMULTAN.UI.Filters.IFilter geometriesFilter, Regex highlightRegex)
        {
            this.layersFilter = layersFilter;
            this.geometriesFilter = geometriesFilter;
            this.highlightRegex = highlightRegex;

            SetFilter();
        }
        private void SetFilter()
        {
            RootModel.ForEach(x => x.Filter(layersFilter, highlightRegex));
            Geometries.ForEach(x => x.Filter(geometriesFilter, highlightRegex));
            GeometriesView.Refresh();
        }

        #region Model changes

        private bool LayerNameAlreadyUsed(string name, GeometryModelData m)
        {
            return m.Layers.Any(x => LayerNameAlreadyUsed(name, x));
        }
        private bool LayerNameAlreadyUsed(string name, Layer l)
        {
            if (l.Name == name)
                return true;
            return l.Layers.Any(x => LayerNameAlreadyUsed(name, x));
        }

        /// <summary>
        /// Recursively deletes all selected layers and their content in <paramref name="layers"/>
        /// </summary>
        /// <param name="layers">The layers to process</param>
        /// <param name="undoItems">A list of undo items to save the deleted elements to undo it</param>
        private void DeleteSelectedLayer(ObservableCollection<LayerVM> layers, List<IUndoItem> undoItems)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                var layerVM = layers[i];
                if (layerVM.IsSelected)
                {
                    undoItems.AddRange(LayerAlgorithms.DeleteLayerAndContent(layerVM.Layer));
                    // DeleteLayerAndContent removes the layer from the collection this VM list
                    // mirrors, so the next layer now sits at index i. Stepping back keeps it from
                    // being skipped. Example: deleting selected layers at 1 and 2 takes two passes
                    // over index 1.
                    i--;
                }
                else
                {
                    DeleteSelectedLayer(layerVM.Layers, undoItems);
                }
            }
        }
        /// <summary>
        /// Recursively deletes all selected linked models in <paramref name="models"/>
        /// </summary>
        /// <param name="models">The models to process</param>
        /// <param name="undoItems">A list of undo items to save the deleted elements to undo it</param>
        private void DeleteSelectedLinkedModel(ObservableCollection<GeometryModelVM> models, List<IUndoItem> undoItems)
        {
            if (parentVM.RootModel.Permissions.ModelPermissions.HasFlag(GeometryModelOperationPermissions.DeleteModel))
            {
                for (int i = 0; i < models.Count; i++)
                {
                    // The root model is never removed, even when it is selected.
                    if (models[i].IsSelected && models[i].Model != parentVM.RootModel)
                    {
                        // A selected linked model is removed from its parent's linked models, and
                        // its children are not searched. Removing the parent takes them along.
                        undoItems.Add(SIMULTAN.Util.UndoRedo.CollectionUndoItem.Remove(models[i].ParentModel.LinkedModels, models[i].Model));
                    }
                    else
                    {
                        DeleteSelectedLinkedModel(models[i].ChildModels, undoItems);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all selected layers and geometry models
        /// </summary>
        /// <param name="undoItems">A list of undo items to save the deleted elements to undo it</param>
        private void DeleteSelected(List<IUndoItem> undoItems)
        {
            for (int i = 0; i < RootModel.Count; i++)
            {
                var model = RootModel[i];

                // Delete linked models
                if (parentVM.RootModel.Permissions.ModelPermissions.HasFlag(GeometryModelOperationPermissions.DeleteModel))
                {
                    DeleteSelectedLinkedModel(model.ChildModels, undoItems);
                }

                if (model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.DeleteLayers))
                {
                    List<IUndoItem> layerUndoItems = new List<IUndoItem>();
                    DeleteSelectedLayer(model.Layers, layerUndoItems);
                    // The layer deletions of one model are batched under that model's geometry
                    // only when something was deleted. This avoids empty groups.
                    if (layerUndoItems.Count > 0)
                    {
                        undoItems.Add(new GeometryViewer.Util.UndoRedo.BatchOperationGroupUndoItem(model.Model.Geometry, layerUndoItems));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Should be called if the selected layer changed
        /// </summary>
        /// <param name="layer"></param>
        private void OnSelectedLayerChanged(Layer layer)
        {
            if (selectedLayer != null)
            {
                // The old layer is unhooked before the new one is stored. Otherwise changes in a
                // layer that is no longer shown would still add or remove entries.
                selectedLayer.Elements.CollectionChanged -= SelectedLayer_Geometry_CollectionChanged;
            }

            Geometries.SuppressNotification = true;

            Geometries.ForEach(x => x.Dispose());
            Geometries.Clear();

            selectedLayer = layer;

            if (layer != null)
            {
                // The handler is attached before the initial fill.
                layer.Elements.CollectionChanged += SelectedLayer_Geometry_CollectionChanged;

                foreach (BaseGeometry geometry in layer.Elements)
                {
                    AddGeometryVM(geometry);
                }
            }

            Geometries.SuppressNotification = false;
        }
        /// <summary>
        /// Determines if the geometry list should show <paramref name="geo"/>
        /// </summary>
        /// <param name="geo">The geometry to check</param>
        /// <returns>True, if the geometry should be shown, false if not</returns>
        private bool ShouldShowGeometry(BaseGeometry geo)
        {
            if (geo is Vertex && UserSettings.GeometryListShowVertices)
                return true;
            if (geo is Edge && UserSettings.GeometryListShowEdges)
                return true;
            if (geo is Face && UserSettings.GeometryListShowFaces)
                return true;
            if (geo is Volume && UserSettings.GeometryListShowVolumes)
                return true;
            if (geo is ProxyGeometry && UserSettings.GeometryListShowProxyGeometries)
                return true;
            if (geo is Polyline && UserSettings.GeometryListShowPolyLines)
                return true;
            // Edge loops are listed only when the user setting is on and debug info is shown as
            // well.
            return geo is EdgeLoop && UserSettings.GeometryListShowEdgeLoops && SIMULTAN.Util.Debugging.DebuggingManager.Instance.ShowDebugInfo;
        }

        /// <summary>
        /// Should be called if the collection of all geometries changed
        /// </summary>
        private void SelectedLayer_Geometry_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (BaseGeometry g in e.NewItems)
                    {
                        AddGeometryVM(g);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The removed view models are disposed first, while they can still be found in
                    // Geometries. After RemoveWhere they can no longer be reached.
                    Geometries.Where(x => e.OldItems.Contains(x.Geometry)).ForEach(x => x.Dispose());
                    foreach (object item in e.OldItems)
                    {
                        Geometries.RemoveWhere(x => x.Geometry == item);
                    }
                    break;

                default:
                    // Only Add and Remove are handled. Replace, Move and Reset on the selected
                    // layer's elements throw, so the list never drifts out of step with the layer
                    // unnoticed.
                    throw new NotImplementedException("\"I did something wrong\", ~~JD, 27.05.2020");
            }
        }

        /// <summary>
        /// Creates a for <paramref name="g"/> and adds it to the list of geometries
        /// </summary>
        /// <param name="g">The geometry to add</param>
        private void AddGeometryVM(BaseGeometry g)
        {
            if (ShouldShowGeometry(g) && BaseGeometryVM.IsFilterMatch(g, geometriesFilter))
            {
                BaseGeometryVM tmp_GeometryVM = new BaseGeometryVM(g, this);
                Geometries.Add(tmp_GeometryVM);

                // A new VM starts out matching the shared selection model, so geometries selected
                // elsewhere show as selected here.
                if (selectionModel.IsSelected(g))
                {
                    tmp_GeometryVM.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Should be called if the add layer button is pressed
        /// </summary>
        private void OnAddLayer()
        {
            GeometryModelData m = null;
            Layer parent = null;

            if (SelectedLayers.Count != 1)
                return;

            if (SelectedLayers[0] is GeometryModelVM mvm)
            {
                m = mvm.Model.Geometry;
            }
            else if (SelectedLayers[0] is LayerVM lvm)
            {
                parent = lvm.Layer;
                m = parent.Model;
            }

            if (m != null && m.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.AddLayers))
            {
                string baseName = "New Layer {0}";
                var i = 1;
                // Finds the smallest free number, checking the whole layer tree of the model and
                // not only the siblings. Example: if "New Layer 1" and "New Layer 2" exist
                // anywhere, the new layer is named "New Layer 3".
                for (; LayerNameAlreadyUsed(string.Format(baseName, i), m); i++) ;

                Layer newLayer = new Layer(m, string.Format(baseName, i));

                if (parent != null)
                    UndoManager.Register(SIMULTAN.Util.UndoRedo.CollectionUndoItem.Add(parent.Layers, newLayer));
                else
                    UndoManager.Register(SIMULTAN.Util.UndoRedo.CollectionUndoItem.Add(m.Layers, newLayer));

                // The lookup entry exists only if registering the undo item, which performs the
                // add, has already rebuilt the layer VMs. Hence the check before using it.
                if (LayerLookup.ContainsKey(newLayer))
                {
                    LayerLookup[newLayer].IsEditing = true;
                }
                if (parent != null)
                {
                    // The parent's VM is looked up without a check. This assumes it is in
                    // LayerLookup because it was selected in the tree.
                    LayerLookup[parent].IsExpanded = true;
                }

                if (parent != null)
                {
                    // The color is copied after the layer was added, so this change is not part of
                    // the registered undo item.
                    newLayer.Color.Color = parent.Color.Color;
                }
            }
        }

        /// <summary>
        /// Should be called if the delete button is pressed
        /// </summary>
        private void OnDelete()
        {
            List<IUndoItem> undoItems = new List<IUndoItem>();
            DeleteSelected(undoItems);
            // An undo entry is registered only when something was actually deleted.
            if (undoItems.Count > 0)
                UndoManager.Register(new GroupUndoItem(undoItems));
        }

        /// <summary>
        /// Sets all layers, models and geometries to visible
        /// </summary>
        private void OnShowAll()
        {
            foreach (var m in this.parentVM.Models)
            {
                // Show all layers
                foreach (var l in m.Geometry.Layers)
                {
                    l.IsVisible = true;
                }

                m.Geometry.IsVisible = true;

                m.Geometry.Geometries.ForEach(x => x.IsVisible = true);
            }
        }
        /// <summary>
        /// Should be called to set all visibility flags to <paramref name="isVisible"/>
        /// </summary>
        /// <param name="isVisible">The new visibility flags</param>
        private void SetAllVisibility(bool isVisible)
        {
            foreach (var m in this.parentVM.Models)
            {
                GeometryModelAlgorithms.SetAllVisibility(m.Geometry, isVisible);
            }
        }

        /// <summary>
        /// Should be called if the link geometry model button is pressed
        /// </summary>
        private void OnLinkGeometryModel()
        {
            if (!parentVM.RootModel.Permissions.ModelPermissions.HasFlag(GeometryModelOperationPermissions.LinkModel))
                return;

            // Open a .simgeo file to link
            var fileEntry = ServiceProvider.GetService<SIMULTAN.UI.Services.IProjectService>().OpenFile(
                SIMULTAN.Lang.GEO_LINK_GEOMETRY_OFD_TITLE,
                $"{SIMULTAN.Lang.GEO_GEOMETRY_FILES} ({SIMULTAN.Lang.GEO_GEOMETRY_FILES_FILTER})|{SIMULTAN.Lang.GEO_GEOMETRY_FILES_FILTER}|{SIMULTAN.Lang.GEO_ALL_FILES} ({"*.*"})|{"*.*"}",
                this.parentVM.MainWindow);

            if (fileEntry != null && fileEntry.Exists)
            {
                FileInfo linkedFile = new FileInfo(fileEntry.CurrentFullPath);

                // The file is registered as a resource before the duplicate check, so it is added
                // even when linking is then refused.
                if (!parentVM.ComponentManager.ResourceFileExists(linkedFile))
                {
                    parentVM.ComponentManager.AddResourceFile(linkedFile);
                }
                
                // Each file path can be linked only once among the loaded models.
                if (parentVM.Models.Any(x => x.File.FullName == linkedFile.FullName))
                {
                    CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_MODEL_ALREADY_LINKED, MessageType.Failure);
                    return;
                }

                var storedBefore = this.parentVM.GeometryService.Models.ToList();
                var model = IO.SimGeoIO.Load(linkedFile, this.parentVM.Instance, this.parentVM.GeometryService, OffsetAlgorithm.FromPolyline);
                var loadReferences = IO.SimGeoIO.LoadReferences(model, storedBefore);
                // The model is added through an undo item, so the link can be undone.
                UndoManager.Register(SIMULTAN.Util.UndoRedo.CollectionUndoItem.Add(parentVM.RootModel.LinkedModels, model));
                // Linking registered the models with the window; the references loading took are given back
                loadReferences.ForEach(m => this.parentVM.GeometryService.RemoveGeometryModel(m));
            }
        }

        /// <summary>
        /// Call, if the selection in <see cref="SelectedLayers"/> changed
        /// </summary>
        private void SelectedLayers_CollectionChanged()
        {
            var selected = SelectedLayers.LastOrDefault(x => x is LayerVM);
            if (selected is LayerVM l)
            {
                OnSelectedLayerChanged(l.Layer);
            }
            else
            {
                OnSelectedLayerChanged(null);
            }

            DeleteCommand.RaiseExecuteChanged();
            AddLayerCommand.RaiseExecuteChanged();
        }

        /// <summary>
        /// Moves <paramref name="layers"/> to <paramref name="dropTarget"/> with an undo-able operation
        /// </summary>
        /// <param name="layers">The layers to move</param>
        /// <param name="dropTarget">The new parent</param>
        /// <param name="dropMode">Determines how the layers should be reordered</param>
        public void MoveLayer(List<Layer> layers, object dropTarget, BaseLayerListVM.DropMode dropMode)
        {
            if (layers != null && dropTarget != null)
            {
                Layer target = null;
                if (dropTarget is LayerVM tmpLayerVM)
                    target = tmpLayerVM.Layer;

                List<IUndoItem> undoItems = new List<IUndoItem>();

                foreach (var layer in layers)
                {
                    switch (dropMode)
                    {
                        case BaseLayerListVM.DropMode.Reparent:
                            // Reparent uses the drop target layer itself as the new parent. A
                            // target that is not a layer gives null, meaning the top level of the
                            // model.
                            undoItems.Add(new GeometryViewer.Util.UndoRedo.LayerMoveUndoItem(layer, layer.Parent, target));
                            break;
                        case BaseLayerListVM.DropMode.Before:
                            {
                                // The old position is taken in the parent layer's list, or in the
                                // model's top-level list when the layer has no parent.
                                var oldPos = layer.Parent != null ? layer.Parent.Layers.IndexOf(layer) : layer.Model.Layers.IndexOf(layer);

                                // With a target that is not a layer, such as a model, the layer
                                // goes to position 0 of the top level.
                                var targetPos = 0;
                                if (dropTarget is LayerVM vm)
                                {
                                    if (vm.Layer.Parent != null)
                                    {
                                        target = vm.Layer.Parent;
                                        targetPos = target.Layers.IndexOf(vm.Layer);
                                    }
                                    else
                                    {
                                        target = null;
                                        targetPos = vm.Layer.Model.Layers.IndexOf(vm.Layer);
                                    }
                                }

                                undoItems.Add(new GeometryViewer.Util.UndoRedo.LayerReorderUndoItem(layer, layer.Parent, oldPos, target, targetPos));
                                break;
                            }
                        case BaseLayerListVM.DropMode.After:
                            {
                                var oldPos = layer.Parent != null ? layer.Parent.Layers.IndexOf(layer) : layer.Model.Layers.IndexOf(layer);

                                var targetPos = 0;
                                if (dropTarget is LayerVM vm)
                                {
                                    if (vm.Layer.Parent != null)
                                    {
                                        target = vm.Layer.Parent;
                                        // Plus one places the layer right after the drop target in
                                        // the target's parent list.
                                        targetPos = target.Layers.IndexOf(vm.Layer) + 1;
                                    }
                                    else
                                    {
                                        target = null;
                                        targetPos = vm.Layer.Model.Layers.IndexOf(vm.Layer) + 1;
                                    }
                                }

                                undoItems.Add(new GeometryViewer.Util.UndoRedo.LayerReorderUndoItem(layer, layer.Parent, oldPos, target, targetPos));
                                break;
                            }
                    }
                }

                // Reorder items are applied in descending order of their old position so that
                // moving one layer does not shift the stored indices of layers still to be moved
                // from the same collection. Example: moving layers at positions 2 and 5, the one
                // at 5 runs first, so index 2 still points at the right layer. Reparent items sort
                // with key -1 and so come last.
                undoItems = undoItems.OrderByDescending(x => (x is GeometryViewer.Util.UndoRedo.LayerReorderUndoItem ulri) ? ulri.OldPos : -1).ToList();

                UndoManager.Register(new GroupUndoItem(undoItems));
            }
        }

        /// <summary>
        /// Checks if the layers in <see cref="SelectedLayers"/> can be moved
        /// </summary>
        /// <returns></returns>
        public bool CanDragLayers()
        {
            foreach (LayerVM vm in SelectedLayers.Where(x => x is LayerVM))
            {
                if (!vm.Layer.Model.Model.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.ReorderLayers))
                    return false;
            }
            // At least one layer must be selected. Any selected layer whose model lacks
            // ReorderLayers blocks the whole drag.
            return SelectedLayers.Count(x => x is LayerVM) > 0;
        }
        /// <summary>
        /// Checks if <paramref name="layer"/> can be drop onto <paramref name="dropTarget"/>
        /// </summary>
        /// <param name="layer">The layer to check</param>
        /// <param name="dropTarget">The target</param>
        /// <returns>True, if <paramref name="layer"/> can be dropped onto <paramref name="dropTarget"/>, false if not</returns>
        public bool CanMoveLayer(Layer layer, object dropTarget)
        {
            if (dropTarget == null)
                return false;

            if (dropTarget is LayerVM vm)
            {
                Layer tmpLayer = vm.Layer;
                // Layers cannot be dropped into a different model.
                if (tmpLayer.Model != layer.Model)
                    return false;
                // This walks up from the target. Dropping a layer onto itself or one of its own
                // descendants would create a cycle, so it is refused.
                while (tmpLayer != null)
                {
                    if (tmpLayer == layer)
                        return false;
                    tmpLayer = tmpLayer.Parent;
                }
                return true;
            }

            if (dropTarget is GeometryModelVM mvm)
                return mvm.Model.Geometry == layer.Model;

            return false;
        }

        #region Dispose

        protected override void Dispose(bool isDisposing)
        {
            // Handlers attached in the constructor and on the selected layer are removed, so the
            // shared singletons and the layer do not keep this instance alive.
            selectionModel.SelectionChanged -= SelectionModel_SelectionChanged;
            UserSettings.PropertyChanged -= UserSettings_PropertyChanged;

            if (selectedLayer != null)
            {
                selectedLayer.Elements.CollectionChanged -= SelectedLayer_Geometry_CollectionChanged;
            }

            this.Geometries.ForEach(x => x.Dispose());

            base.Dispose(isDisposing);
        }

        #endregion
    }
}
