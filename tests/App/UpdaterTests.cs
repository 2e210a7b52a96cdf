/*
 * Tests the updater against a server that cannot be reached: reading the server and branch from
 * the shipped defaultsettings.xml, the version check failing with a web error, and a plugin update
 * failing before it changes any file. The file steps of an update are tested directly in a
 * temporary folder: RenameRecursive marks old files as .todelete and lists them in todelete.txt,
 * Cleanup deletes what is listed, and ExtractZip unpacks an archive. ListProgress gathers reports
 * so they can be checked right after each call.
 */
using ComponentBuilder.ViewNEW.AutoUpdate;
using SIMULTAN;
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Util;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The shipped default settings and the update machinery: the update server is no server that can be reached here,
    /// so the defaults point at this machine and the updater code runs up to its request.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, removed in Dispose; an IOException
        /// there is ignored.
        /// </summary>
        private readonly DirectoryInfo root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "app-updater-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            try { this.root.Delete(true); } catch (IOException) { }
        }

        /// <summary>Collects the reports synchronously (Progress&lt;T&gt; would post them later)</summary>
        private class ListProgress<T> : IProgress<T>
        {
            public List<T> Reports { get; } = new List<T>();
            /// <summary>
            /// Adds the report on the calling thread, so Reports is complete as soon as the
            /// reporting call returns.
            /// </summary>
            public void Report(T value) => this.Reports.Add(value);
        }

        /// <summary>The update server and branch as the program reads them from the shipped defaults (see AppSettingsIO)</summary>
        private static (string Server, string Branch) DefaultUpdateSettings()
        {
            var document = new XmlDocument();
            // defaultsettings.xml must be copied next to the test assembly; LoadInnerText returns
            // true when the node exists and hands its text to the setter.
            document.Load(Path.Combine(AppContext.BaseDirectory, "defaultsettings.xml"));
            var settings = document.SelectSingleNode("/UserSettings");
            Assert.NotNull(settings);

            string server = null, branch = null;
            Assert.True(settings.LoadInnerText("Updater/Server", x => server = x));
            Assert.True(settings.LoadInnerText("Updater/Branch", x => branch = x));
            return (server, branch);
        }

        private FileInfo File(string relativePath, string content = "x")
        {
            // Creates any missing parent folders first, so nested paths such as sub/lib.dll work.
            var file = new FileInfo(Path.Combine(this.root.FullName, relativePath));
            file.Directory.Create();
            System.IO.File.WriteAllText(file.FullName, content);
            return file;
        }

        [Fact]
        public void ApplicationUpdateCheck_WithoutReachableServer_FailsAtItsRequest()
        {
            var (server, branch) = DefaultUpdateSettings();

            // UpdatesAvailable asks this first and reports no update when it fails
            var e = Assert.Throws<AggregateException>(() => Updater.LatestVersion(new UpdateService(server), branch));
            // The request fails inside a task, so the WebException arrives wrapped in an
            // AggregateException.
            Assert.IsType<WebException>(e.InnerException);
        }

        [Fact]
        public void PluginUpdate_WithoutReachableServer_FailsBeforeTouchingThePlugin()
        {
            var pluginDirectory = this.root.CreateSubdirectory("plugin");
            var plugin = File(Path.Combine("plugin", "plugin.dll"));
            var progress = new ListProgress<(double, string, bool)>();

            // The plugin directory holds one file; the task is given the plugin's id, display
            // name, version 2.0.0 and branch "stable".
            var task = new PluginUpdaterTask(pluginDirectory, new UpdateService(DefaultUpdateSettings().Server), "plugin", "My Plugin", new Version(2, 0, 0), "stable");

            // Run returns false, yet ContinueOnError is true, and the last report carries the
            // plugin-failed message with the display name. The plugin file stays, and no .todelete
            // files or todelete.txt list are written.
            Assert.False(task.Run(progress));
            Assert.True(task.ContinueOnError);
            Assert.Equal(string.Format(Lang.CM_UPDATER_PLUGIN_FAILED, "My Plugin"), progress.Reports.Last().Item2);
            Assert.True(plugin.Exists);
            Assert.Empty(pluginDirectory.GetFiles("*.todelete"));
            Assert.False(System.IO.File.Exists(Path.Combine(pluginDirectory.FullName, "todelete.txt")));
        }

        [Fact]
        public void RenameRecursive_MarksOldFilesForDeletion_AndCleanupRemovesThem()
        {
            File("app.dll");
            File(Path.Combine("sub", "lib.dll"));
            File(Path.Combine("keep", "data.txt"));
            var download = File("download.zip");
            var progress = new ListProgress<(int Done, int Total)>();

            // done is passed by reference and counts the handled files across the recursive calls.
            int done = 0;
            using (var sw = new StreamWriter(Path.Combine(this.root.FullName, "todelete.txt")))
                Updater.RenameRecursive(this.root, new[] { new Regex(@"keep$") }, this.root, sw, progress, ref done);

            Assert.True(System.IO.File.Exists(Path.Combine(this.root.FullName, "app.dll.todelete")));
            Assert.True(System.IO.File.Exists(Path.Combine(this.root.FullName, "sub", "lib.dll.todelete")));
            Assert.True(System.IO.File.Exists(Path.Combine(this.root.FullName, "keep", "data.txt")));
            Assert.True(download.Exists);
            // The list holds exactly the two renamed files, relative to the root; neither
            // download.zip nor todelete.txt itself is renamed or listed.
            Assert.Equal(new[] { "app.dll.todelete", Path.Combine("sub", "lib.dll.todelete") }.OrderBy(x => x),
                System.IO.File.ReadAllLines(Path.Combine(this.root.FullName, "todelete.txt")).OrderBy(x => x));

            // Cleanup deletes the listed files and then the list, but leaves the archive.
            Updater.Cleanup(this.root);

            Assert.False(System.IO.File.Exists(Path.Combine(this.root.FullName, "app.dll.todelete")));
            Assert.False(System.IO.File.Exists(Path.Combine(this.root.FullName, "sub", "lib.dll.todelete")));
            Assert.False(System.IO.File.Exists(Path.Combine(this.root.FullName, "todelete.txt")));
            Assert.True(download.Exists);

            // A plugin directory that holds no files any more is removed
            var removedPlugin = this.root.CreateSubdirectory("removed");
            File(Path.Combine("removed", "old.dll.todelete"));
            System.IO.File.WriteAllText(Path.Combine(removedPlugin.FullName, "todelete.txt"), "old.dll.todelete");
            Updater.Cleanup(removedPlugin);
            Assert.False(Directory.Exists(removedPlugin.FullName));
        }

        [Fact]
        public void ExtractZip_WritesTheEntries_AndRefusesEntriesOutsideTheTarget()
        {
            var archive = Path.Combine(this.root.FullName, "plugin.zip");
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("lib/plugin.dll").Open())) w.Write("dll");
                using (var w = new StreamWriter(zip.CreateEntry("readme.txt").Open())) w.Write("text");
                // An entry without an extension; the assertions below show it is not written, yet
                // it still counts in the progress, which ends at (3, 3).
                using (var w = new StreamWriter(zip.CreateEntry("LICENSE").Open())) w.Write("no extension");
            }
            var target = this.root.CreateSubdirectory("target");
            var progress = new ListProgress<(int Done, int Total)>();

            Updater.ExtractZip(archive, target, progress);

            Assert.Equal("dll", System.IO.File.ReadAllText(Path.Combine(target.FullName, "lib", "plugin.dll")));
            Assert.Equal("text", System.IO.File.ReadAllText(Path.Combine(target.FullName, "readme.txt")));
            Assert.False(System.IO.File.Exists(Path.Combine(target.FullName, "LICENSE")));
            Assert.Equal((3, 3), progress.Reports.Last());

            // An entry named ../outside.txt would land next to target rather than inside it.
            var evil = Path.Combine(this.root.FullName, "evil.zip");
            using (var zip = ZipFile.Open(evil, ZipArchiveMode.Create))
                using (var w = new StreamWriter(zip.CreateEntry("../outside.txt").Open())) w.Write("bad");

            // ExtractZip throws IOException for it and writes nothing outside the target.
            Assert.Throws<IOException>(() => Updater.ExtractZip(evil, target, progress));
            Assert.False(System.IO.File.Exists(Path.Combine(this.root.FullName, "outside.txt")));
        }
    }
}
