/*
 * Implements IPluginData by holding only the services provider passed to the constructor, which it
 * exposes unchanged through ServiceProvider.
 */
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    public class PluginData : IPluginData
    {
        public IServicesProvider ServiceProvider { get; }

        public PluginData(IServicesProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }

    }
}
