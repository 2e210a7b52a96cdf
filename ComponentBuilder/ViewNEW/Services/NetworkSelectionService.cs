/*
 * Shows a modal network selection dialog built from the main window view model and returns the
 * network the user picked, or null. Passed filters are chained into one network filter that limits
 * both the listed and the selectable networks. When no owner is given, the dialog is owned by the
 * window supplied at construction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.NetworkList;
using ComponentBuilder.ViewNEW.NetworkList.NetworkSelection;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.Services
{
    public class NetworkSelectionService : INetworkSelectionService
    {
        MainWindowVM mainWindowVM;
        Window defaultOwner;
        public NetworkSelectionService(MainWindowVM mainWindowVM, Window defaultOwner)
        {
            this.mainWindowVM = mainWindowVM;
            this.defaultOwner = defaultOwner;
        }

        public FlowNetwork SelectNetwork(IEnumerable<IFilter<FlowNetwork>> filters = null, FlowNetwork currentNetwork = null, System.Windows.Window owner = null)
        {
            NetworkSelectionDialogVM dialogVM = new NetworkSelectionDialogVM(mainWindowVM);
            dialogVM.CurrentNetwork = currentNetwork;

            if (filters != null)
            {
                NetworkListNetworkFilter networkFilter = null;
                // For filters A then B the chain ends as new(B, new(A, null)). An empty or null
                // sequence leaves both dialog filters unassigned.
                foreach (var filter in filters)
                    networkFilter = new NetworkListNetworkFilter(filter, networkFilter);

                dialogVM.AdditionalFilter = networkFilter;
                dialogVM.SelectionFilter = networkFilter;
            }

            NetworkSelectionDialog dialog = new NetworkSelectionDialog(dialogVM);
            if (owner != null)
                dialog.Owner = owner;
            else
                dialog.Owner = defaultOwner;

            var dialogResult = dialog.ShowWindowDialog();
            // Only the first selected network is returned, and only when the dialog result is
            // true.
            if (dialogResult == true && dialogVM.NetworkListVM.SelectedNetworks.Count > 0)
                return dialogVM.NetworkListVM.SelectedNetworks[0].Network;

            return null;
        }
    }
}
