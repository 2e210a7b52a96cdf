using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace GeometryViewer.Plugins
{
    /// <summary>
    /// Holds the plugins of the GeometryViewer: importers, exporters and general plugins.
    /// The plugin assemblies are the ones loaded by the plugin manager of the host program
    /// (<see cref="SIMULTAN.Plugins.PluginManager"/>); every public class of such an assembly that implements one of
    /// the GeometryViewer plugin interfaces is created once and initialized.
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// The singleton instance
        /// </summary>
        public static PluginManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new PluginManager();
                return instance;
            }
        }
        private static PluginManager instance = null;

        public List<IImporterPlugin> ImporterPlugins { get; } = new List<IImporterPlugin>();

        public List<IExporterPlugin> ExporterPlugins { get; } = new List<IExporterPlugin>();

        /// <summary>
        /// The general plugins
        /// </summary>
        public List<IGeneralPlugin> Plugins { get; } = new List<IGeneralPlugin>();

        private HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();

        private PluginManager()
        {
            var hostManager = SIMULTAN.Plugins.PluginManager.Instance;
            foreach (var assembly in hostManager.PluginAssemblies.ToList())
                this.AddAssembly(assembly);

            //Plugins loaded by the host later on
            hostManager.Plugins.CollectionChanged += this.HostPlugins_CollectionChanged;
        }

        private void HostPlugins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var plugin in e.NewItems)
                    this.AddAssembly(plugin.GetType().Assembly);
            }
        }

        /// <summary>
        /// Creates and initializes the GeometryViewer plugins of an assembly. Each assembly is scanned only once
        /// </summary>
        private void AddAssembly(Assembly assembly)
        {
            if (!this.scannedAssemblies.Add(assembly))
                return;

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(x => x != null).ToArray();
            }

            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && t.GetConstructor(Type.EmptyTypes) != null))
            {
                if (typeof(IImporterPlugin).IsAssignableFrom(type))
                {
                    var plugin = (IImporterPlugin)Activator.CreateInstance(type);
                    plugin.Initialize();
                    this.ImporterPlugins.Add(plugin);
                }
                if (typeof(IExporterPlugin).IsAssignableFrom(type))
                {
                    var plugin = (IExporterPlugin)Activator.CreateInstance(type);
                    plugin.Initialize();
                    this.ExporterPlugins.Add(plugin);
                }
                if (typeof(IGeneralPlugin).IsAssignableFrom(type))
                {
                    var plugin = (IGeneralPlugin)Activator.CreateInstance(type);
                    plugin.Initialize();
                    this.Plugins.Add(plugin);
                }
            }
        }
    }
}
