using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.Communication;
using GeometryViewer.View.LinkNetwork;
using ParameterStructure.FlowNetworks;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MessageType = GeometryViewer.Util.Communication.MessageType;

namespace GeometryViewer.View.MainWindow
{
    /// <summary>
    /// Backend for the Home tab of the ribbon
    /// </summary>
    public class HomeRibbonVM : INotifyPropertyChanged
    {
        private MainWindowVM parentVM;
        private GeometryModelData layersSource;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parent <see cref="MainWindowVM"/> (its panes and viewport hold the commands of most buttons)
        /// </summary>
        public MainWindowVM ParentVM => this.parentVM;

        /// <summary>
        /// Shows the selected geometry together with its layers and its model
        /// </summary>
        public ICommand ShowSelectedCommand { get; }
        /// <summary>
        /// Hides the selected geometry
        /// </summary>
        public ICommand HideSelectedCommand { get; }
        /// <summary>
        /// Hides all geometry except the selected geometry
        /// </summary>
        public ICommand ShowOnlySelectedCommand { get; }
        /// <summary>
        /// Splits the selected faces along their holes when faces with holes are selected, otherwise starts splitting an edge
        /// </summary>
        public ICommand SplitCommand { get; }

        /// <summary>
        /// The layers of the root model, each followed by its sub-layers, offered in the layer drop down
        /// </summary>
        public ObservableCollection<DropDownLayerVM> Layers { get; } = new ObservableCollection<DropDownLayerVM>();

        /// <summary>
        /// The drop down entry of the active layer (null when none is shown for it). Choosing an entry makes its layer the active layer
        /// </summary>
        public DropDownLayerVM ActiveLayer
        {
            get
            {
                // Only entries of the active layer's model data are searched (entries of replaced data are about to be rebuilt)
                var active = this.parentVM.ActiveLayer;
                return active == null ? null : this.Layers.Where(x => x.Layer.Model == active.Model)
                    .Select(x => x.ViewModelFromLayer(active)).FirstOrDefault(x => x != null);
            }
            set { if (value != null) this.parentVM.ActiveLayer = value.Layer; }
        }

        /// <summary>
        /// Asks the user for a network whose geometry is not loaded yet and links the geometry model of the network
        /// to the root model
        /// </summary>
        public ICommand LinkNetworkCommand { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="parentVM">The parent <see cref="MainWindowVM"/></param>
        public HomeRibbonVM(MainWindowVM parentVM)
        {
            this.parentVM = parentVM;

            this.LinkNetworkCommand = new LCommand(x => this.OnLinkNetwork(),
                x => this.parentVM.RootModel.Permissions.ModelPermissions.HasFlag(GeometryViewer.Model.GeometryModelOperationPermissions.LinkModel));

            this.ShowSelectedCommand = new LCommand(x => this.SetSelectedVisibility(true));
            this.HideSelectedCommand = new LCommand(x => this.SetSelectedVisibility(false));
            this.ShowOnlySelectedCommand = new LCommand(x =>
            {
                this.parentVM.GeometryManagerVM.HideAllCommand.Execute(null);
                this.SetSelectedVisibility(true);
            });
            this.SplitCommand = new LCommand(x =>
            {
                if (this.parentVM.SelectionModel.SelectedGeometry.Any(g => g is Face f && f.Holes.Count > 0))
                    this.parentVM.ViewportVM.SplitFaceOperation.SplitCommand.Execute(null);
                else
                    this.parentVM.ViewportVM.SplitOperation.SplitCommand.Execute(null);
            });

            this.parentVM.RootModel.Replaced += this.UpdateLayers;
            this.UpdateLayers(null, null);
            this.parentVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MainWindowVM.ActiveLayer))
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveLayer)));
            };
        }

        /// <summary>
        /// Sets the visibility of the selected geometry. Showing also shows its layer (with all parent layers) and its model
        /// </summary>
        private void SetSelectedVisibility(bool isVisible)
        {
            var selected = this.parentVM.SelectionModel.SelectedGeometry.ToList();
            var models = selected.Select(x => x.ModelGeometry).Distinct().ToList();
            models.ForEach(x => x.StartBatchOperation());
            foreach (var geometry in selected)
            {
                geometry.IsVisible = isVisible;
                if (isVisible)
                {
                    for (var layer = geometry.Layer; layer != null; layer = layer.Parent)
                        layer.IsVisible = true;
                    geometry.ModelGeometry.IsVisible = true;
                }
            }
            models.ForEach(x => x.EndBatchOperation());
        }

        /// <summary>
        /// Builds the drop down entries of the root model's layers again (when the layers or the model's geometry change)
        /// </summary>
        private void UpdateLayers(object sender, EventArgs e)
        {
            if (this.layersSource != this.parentVM.RootModel.Geometry)
            {
                if (this.layersSource != null)
                    this.layersSource.Layers.CollectionChanged -= this.UpdateLayers;
                this.layersSource = this.parentVM.RootModel.Geometry;
                this.layersSource.Layers.CollectionChanged += this.UpdateLayers;
            }

            this.Layers.ForEach(x => x.Dispose());
            this.Layers.Clear();
            foreach (var layer in this.layersSource.Layers)
                this.AddLayer(new DropDownLayerVM(layer, this.parentVM));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveLayer)));
        }

        private void AddLayer(DropDownLayerVM layer)
        {
            this.Layers.Add(layer);
            layer.Layers.CollectionChanged += this.UpdateLayers;
            layer.Layers.ForEach(this.AddLayer);
        }

        private void OnLinkNetwork()
        {
            var networkManager = this.parentVM.ComponentManager.NetworkCommunicator;
            var selectionService = this.parentVM.ServiceProvider.GetService<INetworkSelectionService>();
            if (networkManager == null || selectionService == null)
                return;

            var network = selectionService.SelectNetwork(new List<IFilter<FlowNetwork>> { new UnusedNetworkFilter(networkManager, this.parentVM) },
                null, this.parentVM.MainWindow);
            if (network == null)
                return;

            var file = networkManager.GetNetworkRepresentationFile(network);
            if (file == null || !file.Exists)
                return;

            if (this.parentVM.Models.Any(x => x.File.FullName == file.FullName))
            {
                CommunicationProvider.Instance.ShowMessage(SIMULTAN.Lang.GEO_MODEL_ALREADY_LINKED, MessageType.Failure);
                return;
            }

            var storedBefore = this.parentVM.GeometryService.Models.ToList();
            var model = IO.SimGeoIO.Load(file, this.parentVM.Instance, this.parentVM.GeometryService, OffsetAlgorithm.FromPolyline);
            var loadReferences = IO.SimGeoIO.LoadReferences(model, storedBefore);
            this.parentVM.UndoManager.Register(SIMULTAN.Util.UndoRedo.CollectionUndoItem.Add(this.parentVM.RootModel.LinkedModels, model));
            // Linking registered the models with the window; the references loading took are given back
            loadReferences.ForEach(m => this.parentVM.GeometryService.RemoveGeometryModel(m));
        }
    }
}
