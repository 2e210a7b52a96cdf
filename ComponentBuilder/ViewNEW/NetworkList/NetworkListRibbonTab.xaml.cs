/*
 * Ribbon tab for the network list whose button opens the network selection dialog, preselecting
 * the first currently selected network if there is one.
 */
using ComponentBuilder.ViewNEW.NetworkList.NetworkSelection;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    /// <summary>
    /// Interaction logic for NetworkListRibbonTab.xaml
    /// </summary>
    public partial class NetworkListRibbonTab : Fluent.RibbonTabItem
    {
        public NetworkListRibbonTab()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must be a NetworkListVM, otherwise these casts throw.
            var vm = new NetworkSelectionDialogVM(((NetworkListVM)this.DataContext).MainWindowVM);

            var networklistvm = (NetworkListVM)this.DataContext;
            if (networklistvm.SelectedNetworks.Count > 0)
                vm.CurrentNetwork = networklistvm.SelectedNetworks[0].Network;

            (new NetworkSelectionDialog(vm)).ShowWindowDialog();
        }
    }
}
