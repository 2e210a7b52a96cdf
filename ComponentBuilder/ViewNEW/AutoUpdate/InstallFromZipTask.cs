/*
 * Extracts a local zip archive into a target directory and then registers the plugins found in
 * that directory with the plugin manager. Unlike the server install there is no download step, so
 * the unzip count alone fills the 0 to 100 progress range. Failures are caught, logged and
 * reported as false.
 */
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Progress;
using System;
using System.IO;

namespace ComponentBuilder.ViewNEW.AutoUpdate
{
    public class InstallFromZipTask : IUpdaterTask
    {
        public bool ContinueOnError => true;

        private FileInfo zipArchive;
        private DirectoryInfo target;

        public InstallFromZipTask(FileInfo zipArchive, DirectoryInfo target)
        {
            this.zipArchive = zipArchive;
            this.target = target;
        }


        public bool Run(IProgress<(double, string, bool)> progress)
        {
            ActionProgress<(int, int)> unzipProgress = new ActionProgress<(int, int)>(x =>
            {
                // Entries map straight onto percent: 3 of 12 gives 25.
                progress.Report((x.Item1 / (double)x.Item2 * 100, string.Format(SIMULTAN.Lang.CM_UPDATER_UNZIP_PROGRESS, x.Item1, x.Item2), true));
            });

            try
            {
                progress.Report((0, SIMULTAN.Lang.CM_PLUGIN_INSTALL, false));

                //Unzip the plugin
                progress.Report((0, SIMULTAN.Lang.CM_UPDATER_UNZIP, false));
                // The source archive is left in place afterwards; only the target directory is
                // written.
                Updater.ExtractZip(zipArchive.FullName, target, unzipProgress);

                //Try detecting the newly installed plugin
                foreach ((var assembly, var pluginTypes) in PluginManager.FindPlugins(target))
                {
                    PluginManager.Instance.AddPlugin(assembly, pluginTypes, true);
                }

                progress.Report((100, SIMULTAN.Lang.CM_PLUGIN_ZIPINSTALL_DONE, false));
                return true;
            }
            catch (Exception e)
            {
                // The failure message names the archive's full path.
                progress.Report((100, string.Format(SIMULTAN.Lang.CM_PLUGIN_ZIPINSTALL_FAILED, zipArchive.FullName), false));
                ExceptionToFileWriter.Write(e);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
        }
    }
}
