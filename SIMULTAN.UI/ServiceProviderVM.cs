using SIMULTAN.UI.Services;

namespace SIMULTAN.UI
{
    /// <summary>
    /// A view model that has access to the services of the application
    /// </summary>
    public abstract class ServiceProviderVM : ViewModelBase
    {
        /// <summary>
        /// The services provider this view model was created with
        /// </summary>
        public IServicesProvider ServiceProvider { get; }

        /// <param name="serviceProvider">The services provider. May be null for view models that need no services</param>
        public ServiceProviderVM(IServicesProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }
    }
}
