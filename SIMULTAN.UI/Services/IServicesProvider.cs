using System;

namespace SIMULTAN.UI.Services
{
    /// <summary>
    /// Gives access to the services of the application. Also usable as <see cref="IServiceProvider"/> by code that
    /// does not know this library.
    /// </summary>
    public interface IServicesProvider : IServiceProvider
    {
        /// <summary>
        /// Returns the service registered for the type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The type under which the service was registered</typeparam>
        /// <returns>The service, or the default of <typeparamref name="T"/> (null) when no such service is registered</returns>
        T GetService<T>();
    }
}
