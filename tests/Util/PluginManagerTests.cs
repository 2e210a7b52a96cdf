/*
 * Tests plugin discovery and start-up. TestPlugin, tagged with update-name and link attributes,
 * lives in this test assembly. CreateRoot copies that assembly into a temporary plugin tree, next
 * to an empty folder and a folder holding a file that is no assembly. FindPlugins is run on each
 * folder, and Initialize is run against the static PluginManager state, first with a list of
 * disabled plugin files and then with none. The tests share the Plugins collection, so xUnit runs
 * them one after another, since they change static directories and the single Instance.
 */
using System.IO;
using System.Linq;
using ComponentBuilder.ViewNEW.AutoUpdate;
using SIMULTAN.Plugins;
using Xunit;

namespace Tests.Util
{
    /// <summary>
    /// A plugin class the tests find in a copy of this test assembly
    /// </summary>
    [PluginInfo(UpdateName = "test-plugin")]
    [PluginLink("Home", "http://localhost/test-plugin")]
    public class TestPlugin : ISimPlugin
    {
        /// <summary>
        /// Set by Initialize, so a test can check which data object the manager passed in.
        /// </summary>
        public IPluginData ReceivedData { get; private set; }

        public void Initialize(IPluginData pluginData)
        {
            this.ReceivedData = pluginData;
        }
    }

    [Collection("Plugins")]
    public class PluginManagerTests
    {
        private class TestPluginData : IPluginData { }

        private static DirectoryInfo CreateRoot()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "plugintests_" + Path.GetRandomFileName()));
            // A plugin folder without assemblies and one with a file that is no assembly
            Directory.CreateDirectory(Path.Combine(root.FullName, "Empty"));
            var broken = Directory.CreateDirectory(Path.Combine(root.FullName, "Broken"));
            File.WriteAllText(Path.Combine(broken.FullName, "Broken.dll"), "this is not an assembly");
            // A plugin folder holding the assembly with TestPlugin
            var plugin = Directory.CreateDirectory(Path.Combine(root.FullName, "Plugin"));
            // The copy keeps the file name of the test assembly, which the later test uses to list
            // this plugin as disabled.
            File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(plugin.FullName, Path.GetFileName(typeof(TestPlugin).Assembly.Location)));
            return root;
        }

        [Fact]
        public void FindPlugins_SkipsFoldersWithoutValidAssemblies()
        {
            var root = CreateRoot();
            try
            {
                Assert.Empty(PluginManager.FindPlugins(new DirectoryInfo(Path.Combine(root.FullName, "Empty"))));
                Assert.Empty(PluginManager.FindPlugins(new DirectoryInfo(Path.Combine(root.FullName, "Broken"))));
                // A folder that does not exist also yields an empty result rather than an
                // exception.
                Assert.Empty(PluginManager.FindPlugins(new DirectoryInfo(Path.Combine(root.FullName, "Missing"))));

                var found = PluginManager.FindPlugins(new DirectoryInfo(Path.Combine(root.FullName, "Plugin"))).ToList();
                // Each result pairs an assembly with the plugin types found in it.
                var (assembly, types) = Assert.Single(found);
                // Assemblies are compared by name, not as objects.
                Assert.Equal(typeof(TestPlugin).Assembly.GetName().Name, assembly.GetName().Name);
                Assert.Equal(nameof(TestPlugin), Assert.Single(types).Name);
            }
            finally
            {
                root.Delete(true);
            }
        }

        [Fact]
        public void Start_WithoutPluginsFolder_CreatesItAndCleansUp()
        {
            var folder = PluginManager.DefaultPluginDirectory;
            // Deleting the default folder first makes the test start without a plugins folder.
            if (folder.Exists)
                folder.Delete(true);

            // as App.OnStartup runs them on a plain build
            PluginManager.Initialize(new TestPluginData(), new FileInfo[0]);
            Updater.CleanupPluginDirectories();

            // After Initialize with no disabled files and the cleanup, the default plugin folder
            // exists again.
            Assert.True(Directory.Exists(folder.FullName));
        }

        [Fact]
        public void Initialize_SkipsDisabledPluginsAndInitialisesTheOthers()
        {
            var root = CreateRoot();
            // Registering the root lets Initialize find the plugin in its Plugin subfolder; the
            // root is removed again in finally.
            PluginManager.PluginDirectories.Add(root);
            try
            {
                var data = new TestPluginData();
                var pluginFile = new FileInfo(Path.Combine(root.FullName, "Plugin", Path.GetFileName(typeof(TestPlugin).Assembly.Location)));

                // A plugin file listed as disabled is not loaded among the plugins.
                PluginManager.Initialize(data, new[] { pluginFile });
                Assert.DoesNotContain(PluginManager.Instance.Plugins, x => x.GetType().Name == nameof(TestPlugin));

                // Initialize can run again; with no disabled files, the test plugin is loaded and
                // initialised with the given data.
                PluginManager.Initialize(data, new FileInfo[0]);
                var plugin = Assert.Single(PluginManager.Instance.Plugins, x => x.GetType().Name == nameof(TestPlugin));
                // Plugins are matched by type name and read through dynamic, without a cast to
                // TestPlugin.
                Assert.Same(data, ((dynamic)plugin).ReceivedData);
                Assert.Contains(plugin.GetType().Assembly, PluginManager.Instance.PluginAssemblies);

                var meta = PluginMetaData.FromPlugin(plugin, plugin.GetType().Assembly);
                Assert.Equal("test-plugin", meta.UpdateName);
                // UpdateName comes from PluginInfo, and links come from PluginLink attributes as
                // (name, address) pairs.
                Assert.Equal(("Home", "http://localhost/test-plugin"), Assert.Single(meta.Links));

                // Removing by assembly drops that assembly's plugins from the Plugins list.
                PluginManager.Instance.RemovePlugin(plugin.GetType().Assembly);
                Assert.DoesNotContain(PluginManager.Instance.Plugins, x => x.GetType().Name == nameof(TestPlugin));
            }
            finally
            {
                PluginManager.PluginDirectories.Remove(root);
                root.Delete(true);
            }
        }
    }
}
