using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SIMULTAN.Plugins
{
    /// <summary>
    /// Information about a loaded plugin, read from its assembly and its class
    /// </summary>
    public class PluginMetaData
    {
        /// <summary>
        /// The name (assembly title, or the assembly name when there is no title)
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The description (assembly description)
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The author (assembly company)
        /// </summary>
        public string Author { get; private set; }

        /// <summary>
        /// The version of the plugin assembly
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Resource key of the icon, or null
        /// </summary>
        public string ImageKey { get; private set; }

        /// <summary>
        /// The name on the update server, or null when the plugin is not updated
        /// </summary>
        public string UpdateName { get; private set; }

        /// <summary>
        /// Links shown with the plugin
        /// </summary>
        public List<(string Name, string Url)> Links { get; private set; }

        private PluginMetaData() { }

        /// <summary>
        /// Reads the information of a plugin
        /// </summary>
        /// <param name="plugin">The plugin instance</param>
        /// <param name="assembly">The assembly the plugin was loaded from</param>
        public static PluginMetaData FromPlugin(ISimPlugin plugin, Assembly assembly)
        {
            if (plugin == null)
                throw new ArgumentNullException(nameof(plugin));
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            var name = assembly.GetName();
            var title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            var info = plugin.GetType().GetCustomAttribute<PluginInfoAttribute>();

            return new PluginMetaData()
            {
                Name = string.IsNullOrWhiteSpace(title) ? name.Name : title,
                Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty,
                Author = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty,
                Version = name.Version,
                ImageKey = info?.ImageKey,
                UpdateName = info?.UpdateName,
                Links = plugin.GetType().GetCustomAttributes<PluginLinkAttribute>().Select(x => (x.Name, x.Url)).ToList(),
            };
        }
    }
}
