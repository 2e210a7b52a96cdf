using ComponentBuilder.ViewNEW.MainWindowContent;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    /// <summary>
    /// The readonly variant of the network list view
    /// </summary>
    public class ReadOnlyNetworkListVM : NetworkListVM
    {
        /// <summary>
        /// Creates a new readonly network list view
        /// </summary>
        /// <param name="mainWindowVM">The main window view model</param>
        /// <param name="serviceProvider">The services provider</param>
        public ReadOnlyNetworkListVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider) : base(mainWindowVM, true, serviceProvider)
        {
        }
    }
}
