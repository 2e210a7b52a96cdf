using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SIMULTAN.Plugins
{
    /// <summary>
    /// Finds, loads and holds the plugins. Each plugin lives in its own folder inside one of the
    /// <see cref="PluginDirectories"/>; every assembly in that folder that contains <see cref="ISimPlugin"/>
    /// implementations is a plugin assembly. Loaded assemblies stay loaded until the program ends.
    /// </summary>
    public class PluginManager
    {
        private static PluginManager instance;
        private static readonly object instanceLock = new object();

        /// <summary>
        /// The plugin manager. It is empty until <see cref="Initialize(IPluginData, IEnumerable{FileInfo})"/> was called.
        /// </summary>
        public static PluginManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new PluginManager();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The folder "plugins" beside the program
        /// </summary>
        public static DirectoryInfo DefaultPluginDirectory
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                var programDir = entry != null && !string.IsNullOrEmpty(entry.Location) ?
                    Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
                return new DirectoryInfo(Path.Combine(programDir, "plugins"));
            }
        }

        /// <summary>
        /// The folders whose sub folders hold plugins. Contains <see cref="DefaultPluginDirectory"/>; further folders
        /// (e.g. for debugging a plugin) have to be added before <see cref="Initialize(IPluginData, IEnumerable{FileInfo})"/>.
        /// </summary>
        public static List<DirectoryInfo> PluginDirectories { get; } = new List<DirectoryInfo>() { DefaultPluginDirectory };

        /// <summary>
        /// The loaded and initialised plugins
        /// </summary>
        public ObservableCollection<ISimPlugin> Plugins { get; } = new ObservableCollection<ISimPlugin>();

        /// <summary>
        /// The assemblies the plugins were loaded from
        /// </summary>
        public IEnumerable<Assembly> PluginAssemblies { get { return this.pluginAssemblies; } }
        private readonly List<Assembly> pluginAssemblies = new List<Assembly>();

        private IPluginData pluginData;

        private PluginManager() { }

        /// <summary>
        /// Loads the plugins of all sub folders of the <see cref="PluginDirectories"/> and initialises them with the
        /// plugin data. Assemblies in the disabled list are not loaded. Folders without plugin assemblies and files that
        /// are no valid assemblies are skipped.
        /// </summary>
        /// <param name="pluginData">Handed to every plugin</param>
        /// <param name="disabledPlugins">Assembly files that must not be loaded</param>
        public static void Initialize(IPluginData pluginData, IEnumerable<FileInfo> disabledPlugins)
        {
            var manager = Instance;
            manager.pluginData = pluginData;

            var disabled = disabledPlugins == null ? new List<FileInfo>() : disabledPlugins.ToList();
            foreach (var root in PluginDirectories.ToList())
            {
                root.Refresh();
                if (!root.Exists)
                    continue;

                foreach (var pluginDirectory in root.EnumerateDirectories())
                {
                    foreach ((var assembly, var pluginTypes) in FindPlugins(pluginDirectory, disabled))
                        manager.AddPlugin(assembly, pluginTypes, true);
                }
            }
        }

        /// <summary>
        /// Loads the assemblies in a plugin folder and returns those that contain plugin classes
        /// </summary>
        /// <param name="directory">The plugin folder</param>
        /// <returns>Each plugin assembly with its plugin classes</returns>
        public static IEnumerable<(Assembly Assembly, IEnumerable<Type> PluginTypes)> FindPlugins(DirectoryInfo directory)
        {
            return FindPlugins(directory, new List<FileInfo>());
        }

        private static IEnumerable<(Assembly Assembly, IEnumerable<Type> PluginTypes)> FindPlugins(DirectoryInfo directory, List<FileInfo> disabled)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));

            var result = new List<(Assembly, IEnumerable<Type>)>();
            directory.Refresh();
            if (!directory.Exists)
                return result;

            foreach (var file in directory.EnumerateFiles("*.dll"))
            {
                if (disabled.Any(x => SamePath(x.FullName, file.FullName)))
                    continue;

                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file.FullName);
                }
                catch (BadImageFormatException)
                {
                    // Native libraries and broken files are no plugins
                    continue;
                }
                catch (FileLoadException)
                {
                    continue;
                }

                var pluginTypes = GetLoadableTypes(assembly)
                    .Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && typeof(ISimPlugin).IsAssignableFrom(t) &&
                                t.GetConstructor(Type.EmptyTypes) != null)
                    .ToList();

                if (pluginTypes.Count > 0)
                    result.Add((assembly, pluginTypes));
            }

            return result;
        }

        /// <summary>
        /// Creates the plugins of an assembly and adds them to <see cref="Plugins"/>
        /// </summary>
        /// <param name="assembly">The plugin assembly</param>
        /// <param name="pluginTypes">The plugin classes in the assembly</param>
        /// <param name="initialize">Whether <see cref="ISimPlugin.Initialize(IPluginData)"/> is called on the new plugins</param>
        public void AddPlugin(Assembly assembly, IEnumerable<Type> pluginTypes, bool initialize)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            if (pluginTypes == null)
                throw new ArgumentNullException(nameof(pluginTypes));

            // An assembly is only loaded once, so adding it again adds nothing
            if (this.pluginAssemblies.Contains(assembly))
                return;

            var plugins = pluginTypes.Select(t => (ISimPlugin)Activator.CreateInstance(t)).ToList();
            if (initialize)
            {
                foreach (var plugin in plugins)
                    plugin.Initialize(this.pluginData);
            }

            this.pluginAssemblies.Add(assembly);
            foreach (var plugin in plugins)
                this.Plugins.Add(plugin);
        }

        /// <summary>
        /// Removes all plugins of an assembly. The assembly itself stays loaded until the program ends.
        /// </summary>
        /// <param name="assembly">The plugin assembly</param>
        public void RemovePlugin(Assembly assembly)
        {
            foreach (var plugin in this.Plugins.Where(x => x.GetType().Assembly == assembly).ToList())
                this.Plugins.Remove(plugin);
            this.pluginAssemblies.Remove(assembly);
        }

        public static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types whose dependencies are missing cannot be plugins; the others still can
                return e.Types.Where(t => t != null);
            }
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
        }
    }
}
