using GeometryViewer.Plugins;
using System.IO;
using Xunit;

namespace Tests.Viewer
{
    public class TestViewerImporter : IImporterPlugin
    {
        public static int Initialized;
        public string FileDialogFilterText => "Test";
        public string[] FileDialogFilterExtensions => new[] { "*.test" };
        public void Import(FileInfo file, IImporterPluginData data) { }
        public void Initialize() { Initialized++; }
    }

    public class TestViewerGeneralPlugin : IGeneralPlugin
    {
        public static int Initialized;
        public void Initialize() { Initialized++; }
        public void Load(IGeneralPluginData data) { }
    }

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
    public class PluginManagerTests
    {
        [Fact]
        public void AddAssembly_CreatesEachPluginOnce()
        {
            var manager = PluginManager.Instance;
            manager.AddAssembly(typeof(PluginManagerTests).Assembly);
            manager.AddAssembly(typeof(PluginManagerTests).Assembly);

            Assert.Single(manager.ImporterPlugins, x => x is TestViewerImporter);
            Assert.DoesNotContain(manager.ImporterPlugins, x => x is AbstractViewerImporter);
            Assert.Single(manager.Plugins, x => x is TestViewerGeneralPlugin);
            Assert.Empty(manager.ExporterPlugins);
            Assert.Equal(1, TestViewerImporter.Initialized);
            Assert.Equal(1, TestViewerGeneralPlugin.Initialized);
        }
    }
}
