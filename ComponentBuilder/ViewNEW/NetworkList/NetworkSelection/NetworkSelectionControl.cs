using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.TypeEditors;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;

namespace ComponentBuilder.ViewNEW.NetworkList.NetworkSelection
{
    /// <summary>
    /// A control that represents a single network taking the role of an editor
    /// </summary>
    public class NetworkSelectionControl : Control, System.ComponentModel.INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// A dependency property backing the <see cref="SelectedNetwork"/> property
        /// </summary>
        public static readonly DependencyProperty SelectedNetworkProperty =
            DependencyProperty.Register(nameof(SelectedNetwork), typeof(FlowNetwork), typeof(NetworkSelectionControl),
                new PropertyMetadata(SelectedNetwork_Changed));
        /// <summary>
        /// The currently chosen network for displaying
        /// </summary>
        public FlowNetwork SelectedNetwork
        {
            get { return (FlowNetwork)GetValue(SelectedNetworkProperty); }
            set { SetValue(SelectedNetworkProperty, value); }
        }
        /// <summary>
        /// Requires ServicesProvider to be set and able to resolve MainWindowVM whenever a non-null
        /// network is assigned. A null network clears the state.
        /// </summary>
        private static void SelectedNetwork_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NetworkSelectionControl)d;

            if (control.SelectedNetwork != null)
            {
                MainWindowContent.MainWindowVM mainWindowVM =
                    control.ServicesProvider.GetService<ComponentBuilder.ViewNEW.MainWindowContent.MainWindowVM>();

                control.NetworkState = new NetworkGeometryState(control.SelectedNetwork,
                    mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFile(control.SelectedNetwork) !=
                    null);
            }
            else
            {
                control.NetworkState = null;
            }
            // NetworkName and HasNetwork are derived from SelectedNetwork, so they have to be
            // notified by hand.
            control.NotifyPropertyChanged(nameof(NetworkName));
            control.NotifyPropertyChanged(nameof(HasNetwork));
        }

        /// <summary>
        /// A dependency property backing the <see cref="ServicesProvider"/> property
        /// </summary>
        public static readonly DependencyProperty ServicesProviderProperty =
            DependencyProperty.Register(nameof(ServicesProvider), typeof(IServicesProvider), typeof(NetworkSelectionControl));
        /// <summary>
        /// The services provider
        /// </summary>
        public IServicesProvider ServicesProvider
        {
            get { return (IServicesProvider)GetValue(ServicesProviderProperty); }
            set { SetValue(ServicesProviderProperty, value); }
        }

        #endregion

        /// <summary>
        /// A getter for the name of the selected network
        /// </summary>
        public string NetworkName => SelectedNetwork == null ? string.Empty : SelectedNetwork.Name;

        private NetworkGeometryState networkState = null;
        /// <summary>
        /// The state of the currently selected network
        /// </summary>
        public NetworkGeometryState NetworkState
        {
            get => this.networkState;
            private set
            {
                this.networkState = value;
                this.NotifyPropertyChanged(nameof(NetworkState));
            }
        }
        /// <summary>
        /// Returns true if there is currently a network selected, false otherwise
        /// </summary>
        public bool HasNetwork => this.SelectedNetwork != null;

        /// <summary>
        /// Opens up a network selection dialog, allowing the user to pick a network
        /// </summary>
        public ICommand PickCommand { get; }

        /// <summary>
        /// Constructs a new network selection control
        /// </summary>
        public NetworkSelectionControl()
        {
            // The command is always executable; OnPickCommand does nothing while ServicesProvider
            // is unset.
            this.PickCommand = new LCommand(x => this.OnPickCommand());

        }

        #region Callback

        private void OnPickCommand()
        {
            if (this.ServicesProvider != null)
            {
                var win = Window.GetWindow(this);
                var netSelection = this.ServicesProvider.GetService<INetworkSelectionService>();
                // The current network is passed in as the preselection. A null result, for example
                // from a cancelled dialog, keeps the existing selection.
                var newNetwork = netSelection.SelectNetwork(null, this.SelectedNetwork, win);
                // Assigning the property runs SelectedNetwork_Changed, which refreshes
                // NetworkState.
                if (newNetwork != null) this.SelectedNetwork = newNetwork;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// The property changed handler 
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notify all listeners that the property with the specified name has changed
        /// </summary>
        /// <param name="property">The name of the changed property</param>
        protected void NotifyPropertyChanged(string property)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
