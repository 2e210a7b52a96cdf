/*
 * Checks that the viewer's plugin service takes its plugins from the assemblies the host plugin
 * manager loads. The test copies its own assembly into a "Plugin" subfolder of a temporary plugin
 * directory and initializes the host twice. It then expects each test plugin exactly once and
 * initialized, no abstract importer, and no exporters. Cleanup unloads every plugin assembly so
 * later tests start empty.
 */
using GeometryViewer.Plugins;
using SIMULTAN.Plugins;
using System.IO;
using Xunit;
using PluginManager = GeometryViewer.Plugins.PluginManager;

namespace Tests.Viewer
{
    /// <summary>
    /// Initialize only sets IsInitialized, which the test reads to confirm the viewer initialized
    /// the instance it holds.
    /// </summary>
    public class TestViewerImporter : IImporterPlugin
    {
        public bool IsInitialized { get; private set; }
        public string FileDialogFilterText => "Test";
        public string[] FileDialogFilterExtensions => new[] { "*.test" };
        public void Import(FileInfo file, IImporterPluginData data) { }
        public void Initialize() { IsInitialized = true; }
    }

    public class TestViewerGeneralPlugin : IGeneralPlugin
    {
        public bool IsInitialized { get; private set; }
        public void Initialize() { IsInitialized = true; }
        public void Load(IGeneralPluginData data) { }
    }

    /// <summary>
    /// Being abstract, this class must not show up among the importers.
    /// </summary>
    public abstract class AbstractViewerImporter : IImporterPlugin
    {
        public string FileDialogFilterText => "";
        public string[] FileDialogFilterExtensions => new string[0];
        public void Import(FileInfo file, IImporterPluginData data) { }
        public void Initialize() { }
    }

    /// <summary>
    /// The geometry viewer takes its importer, exporter and general plugins from the plugin assemblies of the host
    /// program: each public, non-abstract plugin class is created once and initialized.
    /// </summary>
    [Collection("Plugins")]
    public class PluginManagerTests
    {
        /// <summary>
        /// Empty data object passed to the host's Initialize.
        /// </summary>
        private class TestPluginData : IPluginData { }

        [Fact]
        public void PluginsOfTheHostsPluginAssemblies_AreCreatedOnceAndInitialized()
        {
            // A random folder name keeps parallel or repeated runs from colliding.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "viewerplugins_" + Path.GetRandomFileName()));
            var folder = root.CreateSubdirectory("Plugin");
            File.Copy(typeof(TestViewerImporter).Assembly.Location, Path.Combine(folder.FullName, Path.GetFileName(typeof(TestViewerImporter).Assembly.Location)));
            SIMULTAN.Plugins.PluginManager.PluginDirectories.Add(root);
            try
            {
                // as the program starts: the host loads its plugins, the viewer's service takes its plugins from them
                SIMULTAN.Plugins.PluginManager.Initialize(new TestPluginData(), new FileInfo[0]);
                // The second Initialize checks that plugins are not created again; the Single
                // assertions below would fail on duplicates.
                SIMULTAN.Plugins.PluginManager.Initialize(new TestPluginData(), new FileInfo[0]);
                var manager = PluginManager.Instance;

                // Plugins are matched by type name, not by type, and IsInitialized is read through
                // dynamic rather than a cast to the test class.
                Assert.True(((dynamic)Assert.Single(manager.ImporterPlugins, x => x.GetType().Name == nameof(TestViewerImporter))).IsInitialized);
                Assert.True(((dynamic)Assert.Single(manager.Plugins, x => x.GetType().Name == nameof(TestViewerGeneralPlugin))).IsInitialized);
                Assert.DoesNotContain(manager.ImporterPlugins, x => x.GetType().Name == nameof(AbstractViewerImporter));
                Assert.Empty(manager.ExporterPlugins);
            }
            finally
            {
                // The directory is unregistered and every loaded plugin assembly removed before
                // the folder is deleted recursively.
                SIMULTAN.Plugins.PluginManager.PluginDirectories.Remove(root);
                foreach (var assembly in SIMULTAN.Plugins.PluginManager.Instance.PluginAssemblies.ToList())
                    SIMULTAN.Plugins.PluginManager.Instance.RemovePlugin(assembly);
                root.Delete(true);
            }
        }
    }
}
