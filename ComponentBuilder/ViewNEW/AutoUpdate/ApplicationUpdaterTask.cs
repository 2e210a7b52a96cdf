using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Progress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ComponentBuilder.ViewNEW.AutoUpdate
{
    /// <summary>
    /// Replaces the application files with the target version downloaded from the update service.
    /// Everything below the plugins folder is left in place.
    /// </summary>
    public class ApplicationUpdaterTask : IUpdaterTask
    {
        public bool ContinueOnError => false;

        private DirectoryInfo applicationDirectory;
        private UpdateService updateService;
        private Version targetVersion;
        private string branch;

        public ApplicationUpdaterTask(DirectoryInfo applicationDirectory, UpdateService updateService, Version targetVersion)
            : this(applicationDirectory, updateService, targetVersion, Settings.AppSettings.Instance.UpdateServiceBranch) { }
        public ApplicationUpdaterTask(DirectoryInfo applicationDirectory, UpdateService updateService, Version targetVersion, string branch)
        {
            this.applicationDirectory = applicationDirectory;
            this.updateService = updateService;
            this.targetVersion = targetVersion;
            this.branch = branch;
        }

        /// <summary>
        /// Run the update task.
        /// This task performs the following steps in order:
        /// <list type="number">
        ///     <item>Download the latest release for the application</item>
        ///     <item>Delete all files in installDir (these files get deleted on the next start / on the next update)</item>
        ///     <item>Unzip the application to installDir</item>
        /// </list>
        /// </summary>
        /// <param name="progress">The progress where status messages can be reported. The first tuple entry indicates overall progress (0-100%), the second shows the status tostring and the third will be true, if the third represents an indefinite task</param>
        /// <returns>If the operation was successful</returns>
        public bool Run(IProgress<(double, string, bool)> progress)
        {
            // Overall progress is split into bands: download 0–30, removal 30–60, extraction
            // 60–90, and a final jump to 100. For example, 5 of 20 bytes downloaded reports 5 / 20
            // * 30 = 7.5.
            ActionProgress<(long, long)> downloadProgress = new ActionProgress<(long, long)>(x =>
            {
                progress.Report((x.Item1 / (double)x.Item2 * 30, string.Format(SIMULTAN.Lang.CM_UPDATER_DOWNLOADING_PROGRESS, x.Item1, x.Item2), true));
            });
            ActionProgress<(int, int)> deleteProgress = new ActionProgress<(int, int)>(x =>
            {
                progress.Report((30 + x.Item1 / (double)x.Item2 * 30, string.Format(SIMULTAN.Lang.CM_UPDATER_REMOVEOLD_PROGRESS, x.Item1, x.Item2), true));
            });
            ActionProgress<(int, int)> unzipProgress = new ActionProgress<(int, int)>(x =>
            {
                progress.Report((60 + x.Item1 / (double)x.Item2 * 30, string.Format(SIMULTAN.Lang.CM_UPDATER_UNZIP_PROGRESS, x.Item1, x.Item2), true));
            });

            try
            {
                progress.Report((0, SIMULTAN.Lang.CM_UPDATER_APP, false));
                //Download update
                progress.Report((0, SIMULTAN.Lang.CM_UPDATER_DOWNLOADING, false));
                var downloadPath = Path.Combine(applicationDirectory.FullName, "download.zip");
                // Wait blocks this thread until the download ends. A download failure comes out
                // wrapped in an AggregateException and is handled by the catch below.
                Task.Run(async () => { await updateService.Download(branch, targetVersion, downloadPath, downloadProgress); }).Wait();

                //Delete old files
                progress.Report((30, SIMULTAN.Lang.CM_UPDATER_REMOVEOLD, false));
                // RenameRecursive writes to this list. The writer is flushed and closed when the
                // using block ends, before extraction starts.
                using (var outfile = new StreamWriter(Path.Combine(applicationDirectory.FullName, "todelete.txt")))
                {
                    var pluginDir = Path.Combine(applicationDirectory.FullName, "plugins");
                    // Passed by ref so the count keeps running across every level of the
                    // recursion.
                    var deleteProgressCurrent = 0;
                    // The pattern matches any path strictly below the plugins folder, for example
                    // "<app>\plugins\a.dll", so installed plugins are skipped. The plugins folder
                    // path on its own does not match.
                    Updater.RenameRecursive(applicationDirectory, new List<Regex>()
                        {
                            new Regex(Regex.Escape(pluginDir) + "\\\\.+"), //Ignore everything in the plugin directory
                        }, applicationDirectory, outfile, deleteProgress, ref deleteProgressCurrent);
                }

                //Unzip the application
                progress.Report((60, SIMULTAN.Lang.CM_UPDATER_UNZIP, false));
                Updater.ExtractZip(downloadPath, applicationDirectory, unzipProgress);

                // download.zip is deleted only on success. After a failure it stays in the
                // application directory.
                progress.Report((100, SIMULTAN.Lang.CM_UPDATER_APP_DONE, false));
                //Clean up
                File.Delete(downloadPath);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is written to the exception file and the console. The task then
                // reports false instead of throwing.
                progress.Report((100, SIMULTAN.Lang.CM_UPDATER_APP_FAILED, false));
                ExceptionToFileWriter.Write(e);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
        }
    }
}
