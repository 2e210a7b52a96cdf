using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model.CommunicationTransfer;
using GeometryViewer.Util.Communication;
using GeometryViewer.View.LinkNetwork;
using ParameterStructure.FlowNetworks;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using MessageType = GeometryViewer.Util.Communication.MessageType;

namespace GeometryViewer.View.MainWindow
{
    /// <summary>
    /// Backend for the Home tab of the ribbon
    /// </summary>
    public class HomeRibbonVM
    {
        private MainWindowVM parentVM;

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

            var model = IO.SimGeoIO.Load(file, this.parentVM.Instance, this.parentVM.GeometryService, OffsetAlgorithm.FromPolyline);
            this.parentVM.UndoManager.Register(SIMULTAN.Util.UndoRedo.CollectionUndoItem.Add(this.parentVM.RootModel.LinkedModels, model));
        }
    }
}
