/*
 * Filter over flow networks that keeps only networks whose geometry is not currently loaded in the
 * main window.
 */
using ParameterStructure.FlowNetworks;
using System.Linq;
using System.Windows.Controls;


namespace GeometryViewer.View.LinkNetwork
{
    public class UnusedNetworkFilter : SIMULTAN.UI.Filters.BaseFilter<FlowNetwork>
    {
        private SIMULTAN.DataExchange.Networks.INetworkGeometryExchange networkManager;
        private GeometryViewer.View.MainWindowVM parentVM;

        public UnusedNetworkFilter(SIMULTAN.DataExchange.Networks.INetworkGeometryExchange networkManager, GeometryViewer.View.MainWindowVM parentVM)
        {
            this.networkManager = networkManager;
            this.parentVM = parentVM;
        }

        /// <summary>
        /// A network fails the filter when its representation file exists and its full path equals
        /// the file path of any loaded model. A network with no representation file always passes.
        /// </summary>
        protected override bool IsMatchInternal(FlowNetwork item)
        {
            var file = this.networkManager.GetNetworkRepresentationFile(item);
            if (file != null && this.parentVM.Models.Any(x => x.File.FullName == file.FullName))
                return false;

            return true;
        }

        public override bool IsExpansionPreserving => false;
    }
}
