/*
 * Downloads one named plugin from the update service for a given branch and version, extracts it
 * into the plugin directory and then registers the plugins found there with the plugin manager.
 * Run maps its steps onto one progress scale: 0 at the start, 10 to 60 while downloading, 60 to
 * 100 while unzipping. Any exception is caught, logged to file and console, and turned into a
 * false result. Unlike the application updater, ContinueOnError returns true here.
 */
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Progress;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ComponentBuilder.ViewNEW.AutoUpdate
{
    public class InstallFromServerTask : IUpdaterTask
    {
        public bool ContinueOnError => true;

        private DirectoryInfo pluginDirectory;
        private UpdateService updateService;
        private Version targetVersion;
        private string plugin;
        private string branch;

        public InstallFromServerTask(string plugin, string branch, Version targetVersion, DirectoryInfo pluginDirectory, UpdateService updateService)
        {
            this.plugin = plugin;
            this.branch = branch;
            this.targetVersion = targetVersion;
            this.pluginDirectory = pluginDirectory;
            this.updateService = updateService;
        }


        public bool Run(IProgress<(double, string, bool)> progress)
        {
            ActionProgress<(long, long)> downloadProgress = new ActionProgress<(long, long)>(x =>
            {
                // The byte count fills the 10 to 60 band: 5 of 20 bytes gives 10 + 0.25 * 50 =
                // 22.5.
                progress.Report((10 + x.Item1 / (double)x.Item2 * 50, string.Format(SIMULTAN.Lang.CM_UPDATER_DOWNLOADING_PROGRESS, x.Item1, x.Item2), true));
            });
            ActionProgress<(int, int)> unzipProgress = new ActionProgress<(int, int)>(x =>
            {
                // The extracted entry count fills the 60 to 100 band: 3 of 4 entries gives 60 +
                // 0.75 * 40 = 90.
                progress.Report((60 + x.Item1 / (double)x.Item2 * 40, string.Format(SIMULTAN.Lang.CM_UPDATER_UNZIP_PROGRESS, x.Item1, x.Item2), true));
            });

            try
            {
                progress.Report((0, string.Format(SIMULTAN.Lang.CM_PLUGIN_INSTALL, plugin), false));
                // The download archive is written inside this directory, so it has to exist before
                // the download starts.
                if (!pluginDirectory.Exists)
                {
                    pluginDirectory.Create();
                }

                //Download update
                progress.Report((10, SIMULTAN.Lang.CM_UPDATER_DOWNLOADING, false));
                var archivePath = Path.Combine(pluginDirectory.FullName, "download.zip");
                // Wait blocks the calling thread until the async download is done. A failed
                // download surfaces here as an AggregateException, which the catch below handles.
                Task.Run(async () => { await updateService.DownloadPlugin(branch, plugin, targetVersion, archivePath, downloadProgress); }).Wait();

                //Unzip the plugin
                progress.Report((60, SIMULTAN.Lang.CM_UPDATER_UNZIP, false));
                // The archive is extracted into the same directory it was downloaded to.
                Updater.ExtractZip(archivePath, pluginDirectory, unzipProgress);

                //Try detecting the newly installed plugin
                foreach ((var assembly, var pluginTypes) in PluginManager.FindPlugins(pluginDirectory))
                {
                    // FindPlugins is given the whole plugin directory, not the list of extracted
                    // entries. Each assembly and type set it returns is passed to AddPlugin with
                    // true.
                    PluginManager.Instance.AddPlugin(assembly, pluginTypes, true);
                }

                progress.Report((100, SIMULTAN.Lang.CM_PLUGIN_ZIPINSTALL_DONE, false));
                //Clean up
                File.Delete(archivePath);
                // The archive is deleted only on this success path. When a step fails,
                // download.zip stays in the plugin directory.
                return true;
            }
            catch (Exception e)
            {
                // Progress is set to 100 with a failure message that names the plugin. The
                // exception is then written to file and console, and the method returns false.
                progress.Report((100, string.Format(SIMULTAN.Lang.CM_PLUGIN_SERVERINSTALL_FAILED, plugin), false));
                ExceptionToFileWriter.Write(e);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
        }
    }
}
