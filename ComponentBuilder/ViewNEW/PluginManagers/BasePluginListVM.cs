/*
 * Abstract base for one entry in the plugin manager list. It keeps the owning PluginManagerVM for
 * subclasses and declares the links, author, version text and update availability that each entry
 * shows.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    public abstract class BasePluginListVM : ServiceProviderVM
    {
        protected PluginManagerVM ParentVM { get; }

        public bool CanUpdate { get; protected set; }
        public abstract List<PluginLinkVM> Links { get; }
        public abstract string Author { get; }
        public abstract string VersionText { get; }
        public BasePluginListVM(PluginManagerVM parentVM, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            ParentVM = parentVM;
        }
    }
}
