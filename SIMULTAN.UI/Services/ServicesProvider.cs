using System;
using System.Collections.Generic;

namespace SIMULTAN.UI.Services
{
    /// <summary>
    /// Default implementation of <see cref="IServicesProvider"/>. Services are registered under a type.
    /// A provider may have a parent provider, which is asked for every service that is not registered here.
    /// </summary>
    public class ServicesProvider : IServicesProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();
        private IServicesProvider parent;

        public ServicesProvider() : this(null) { }

        /// <param name="parent">The provider that is asked for services that are not registered here. May be null</param>
        public ServicesProvider(IServicesProvider parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Registers a service under the type <typeparamref name="T"/>. A service registered earlier under the
        /// same type is replaced.
        /// </summary>
        /// <typeparam name="T">The type under which the service can be found</typeparam>
        public void AddService<T>(T service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            this.services[typeof(T)] = service;
        }

        /// <inheritdoc />
        public T GetService<T>()
        {
            var service = this.GetService(typeof(T));
            if (service == null)
                return default(T);
            return (T)service;
        }

        /// <summary>
        /// Returns the service registered under a type, asking the parent provider when this provider has none
        /// </summary>
        /// <param name="serviceType">The type under which the service was registered</param>
        /// <returns>The service, or null when no such service is registered</returns>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            if (this.services.TryGetValue(serviceType, out var service))
                return service;
            return this.parent?.GetService(serviceType);
        }
    }
}
