using SIMULTAN.AutoUpdate.Client;
using SIMULTAN;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Progress;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ComponentBuilder.ViewNEW.AutoUpdate
{
    /// <summary>
    /// Updater Task class that removes a plugin from the disk
    /// </summary>
    public class PluginRemoveTask : IUpdaterTask
    {
        private Assembly pluginAssembly;
        private DirectoryInfo pluginDirectory;
        private string pluginName;

        /// <summary>
        /// Create a new PluginRemoveTask
        /// </summary>
        /// <param name="pluginDirectory">The directory containing the plugin</param>
        /// <param name="pluginName">The name of the plugin (as displayed to the user)</param>
        /// <param name="pluginAssembly">The assembly of the plugin that is to be removed</param>
        public PluginRemoveTask(DirectoryInfo pluginDirectory, string pluginName, Assembly pluginAssembly)
        {
            this.pluginDirectory = pluginDirectory;
            this.pluginName = pluginName;
            this.pluginAssembly = pluginAssembly;
        }

        /// <inheritdoc/>
        public bool ContinueOnError
        { get { return true; } }

        /// <summary>
        /// Remove the plugin from the drive
        /// </summary>
        /// <param name="progress">A callback that allows the task to report progress and update the UI</param>
        /// <returns></returns>
        public bool Run(IProgress<(double, string, bool)> progress)
        {
            // Removal has a single phase, so renaming maps straight onto 0..100 percent.
            // Override=true replaces the last message line instead of appending a new one.
            ActionProgress<(int Done, int Total)> oldRemoveProgress = new ActionProgress<(int Done, int Total)>((x) => { progress.Report((x.Done / (double)x.Total * 100.0, string.Format(Lang.CM_UPDATER_REMOVEOLD_PROGRESS, x.Done, x.Total), true)); });


            // ContinueOnError is true, so a failure here returns false and later tasks still run.
            try
            {
                //Update UI
                progress.Report((0.0, string.Format(Lang.CM_UPDATER_REMOVING, pluginName), false));

                //Unload
                PluginManager.Instance.RemovePlugin(this.pluginAssembly);

                // rename everything inside our directory
                progress.Report((0, Lang.CM_UPDATER_REMOVEOLD, false));
                // Files are renamed to *.todelete and listed here rather than deleted, because the
                // plugin's own files may still be locked while the process runs; Cleanup deletes
                // them on the next start.
                using (var sw = new StreamWriter(Path.Combine(pluginDirectory.FullName, "todelete.txt")))
                {
                    var done = 0;
                    // An empty ignore list means every subdirectory is renamed as well.
                    Updater.RenameRecursive(pluginDirectory, new List<Regex>(), pluginDirectory, sw, oldRemoveProgress, ref done);
                }
                progress.Report((100, String.Format(Lang.CM_UPDATER_REMOVED, pluginName), false));
                return true;
            }
            catch (Exception ex)
            {
                progress.Report((100, String.Format(Lang.CM_UPDATER_REMOVE_FAILED, pluginName), false));
                ExceptionToFileWriter.Write(ex);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return false;
            }
        }
    }

    /// <summary>
    /// Updater Task class that downloads and installs a plugin from the update service
    /// </summary>
    public class PluginUpdaterTask : IUpdaterTask
    {
        private DirectoryInfo pluginDirectory;
        private UpdateService updateService;
        private string plugin;
        private string pluginName;
        private Version targetVersion;
        private string branch;

        /// <summary>
        /// Create a new PluginUpdateTask using the default branch
        /// </summary>
        /// <param name="pluginDirectory">The directory containing the plugin</param>
        /// <param name="updateService">The update service instance that is to be used</param>
        /// <param name="plugin">The internal name of the plugin as used by the update service</param>
        /// <param name="pluginName">The name of the plugin (as displayed to the user)</param>
        /// <param name="targetVersion">The version of the plugin that is to be downloaded</param>
        public PluginUpdaterTask(DirectoryInfo pluginDirectory, UpdateService updateService, string plugin, string pluginName, Version targetVersion)
            : this(pluginDirectory, updateService, plugin, pluginName, targetVersion, Settings.AppSettings.Instance.UpdateServiceBranch) { }

        /// <summary>
        /// Create a new PluginUpdateTask
        /// </summary>
        /// <param name="pluginDirectory">The directory containing the plugin</param>
        /// <param name="updateService">The update service instance that is to be used</param>
        /// <param name="plugin">The internal name of the plugin as used by the update service</param>
        /// <param name="pluginName">The name of the plugin (as displayed to the user)</param>
        /// <param name="targetVersion">The version of the plugin that is to be downloaded</param>
        /// <param name="branch">The update service branch</param>
        public PluginUpdaterTask(DirectoryInfo pluginDirectory, UpdateService updateService, string plugin, string pluginName, Version targetVersion, string branch)
        {
            this.pluginDirectory = pluginDirectory;
            this.updateService = updateService;
            this.plugin = plugin;
            this.targetVersion = targetVersion;
            this.pluginName = pluginName;
            this.branch = branch;
        }

        /// <inheritdoc/>
        public bool ContinueOnError
        { get { return true; } }

        /// <summary>
        /// Execute the update. This downloads the new plugin, removes and unloads the old plugin and installs the new one
        /// </summary>
        /// <param name="progress">A callback that the task should use to report back progress and update the UI</param>
        /// <returns></returns>
        public bool Run(IProgress<(double, string, bool)> progress)
        {
            // The three phases share the bar as 0-30 download, 30-60 rename and 60-90 unzip; e.g.
            // 50 of 200 files unzipped gives 60 + 0.25 * 30 = 67.5.
            ActionProgress<(long Downloaded, long Total)> downloadProgress = new ActionProgress<(long Downloaded, long Total)>((x) => { progress.Report((x.Downloaded / (double)x.Total * 30.0, string.Format(Lang.CM_UPDATER_DOWNLOADING_PROGRESS, x.Downloaded, x.Total), true)); });
            ActionProgress<(int Done, int Total)> oldRemoveProgress = new ActionProgress<(int Done, int Total)>((x) => { progress.Report((30.0 + x.Done / (double)x.Total * 30.0, string.Format(Lang.CM_UPDATER_REMOVEOLD_PROGRESS, x.Done, x.Total), true)); });
            ActionProgress<(int Done, int Total)> unzipProgress = new ActionProgress<(int Done, int Total)>((x) => { progress.Report((60.0 + x.Done / (double)x.Total * 30.0, string.Format(Lang.CM_UPDATER_UNZIP_PROGRESS, x.Done, x.Total), true)); });

            try
            {
                //Update UI
                progress.Report((0.0, string.Format(Lang.CM_UPDATER_PLUGIN, pluginName), false));

                //Download
                progress.Report((0.0, Lang.CM_UPDATER_DOWNLOADING, false));

                // The archive lies inside the plugin directory and is called download.zip.
                // RenameRecursive leaves that name alone at the root, so the following rename step
                // doesn't move it away.
                var archivePath = Path.Combine(pluginDirectory.FullName, "download.zip");
                // The download is awaited synchronously; Run already executes on a worker thread
                // started by UpdaterStatusWindowVM.Run.
                Task.Run(async () =>
                {
                    await updateService.DownloadPlugin(branch, this.plugin, this.targetVersion, archivePath, downloadProgress);
                }).Wait();

                // rename everything inside our directory
                progress.Report((30.0, Lang.CM_UPDATER_REMOVEOLD, false));
                // Old files are renamed before extraction so that the new files can take their
                // names.
                using (var sw = new StreamWriter(Path.Combine(pluginDirectory.FullName, "todelete.txt")))
                {
                    var done = 0;
                    Updater.RenameRecursive(pluginDirectory, new List<Regex>(), pluginDirectory, sw, oldRemoveProgress, ref done);
                }

                //Extract
                progress.Report((60.0, Lang.CM_UPDATER_UNZIP, false));
                Updater.ExtractZip(archivePath, pluginDirectory, unzipProgress);
                progress.Report((100.0, String.Format(Lang.CM_UPDATER_PLUGIN_DONE, pluginName), false));

                // The archive is deleted only after a successful extraction.
                File.Delete(archivePath);
                return true;
            }
            catch (Exception ex)
            {
                progress.Report((100.0, String.Format(Lang.CM_UPDATER_PLUGIN_FAILED, pluginName), false));
                ExceptionToFileWriter.Write(ex);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return false;
            }
        }
    }

    /// <summary>
    /// The UI for the updater progress dialog
    ///
    /// To be used with the UpdaterStatusWindowVM
    /// </summary>
    public partial class UpdaterStatusWindow : DTBaseDialog
    {
        /// <summary>
        /// The window triggers the run only once, since OnContentRendered can fire again.
        /// </summary>
        bool firstRender = true;
        UpdaterStatusWindowVM vm;

        /// <summary>
        /// Create a new updater status window
        /// </summary>
        /// <param name="vm">The viewmodel for the window</param>
        public UpdaterStatusWindow(UpdaterStatusWindowVM vm)
        {
            this.DataContext = vm;
            this.vm = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Called when the windows has been rendered
        /// Triggers the vm Run method on the first render and closes the window on success
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (this.firstRender)
            {
                // The continuation runs off the UI thread, so Close has to be marshalled through
                // the Dispatcher. The window stays open on failure so the messages can be read.
                vm.Run(this.Dispatcher).ContinueWith((x) =>
                {
                    if (x.Result)
                        this.Dispatcher.Invoke(new Action(() => this.Close()));
                });
            }
            this.firstRender = false;
        }
    }

    /// <summary>
    /// Viewmodel for the updater status window.
    /// Contains information about the current stage and all tasks
    /// </summary>
    public class UpdaterStatusWindowVM : ViewModelBase
    {
        string currentStageText = "";
        string fullText = "";
        double progress = 0.0;

        /// <summary>
        /// Flag that shows if the update was executed successfully
        /// </summary>
        public bool? UpdateSuccessful { get; private set; }

        /// <summary>
        /// The current stage text
        /// </summary>
        public string CurrentStageText
        {
            get { return currentStageText; }
            set { currentStageText = value; NotifyPropertyChanged("CurrentStageText"); }
        }

        /// <summary>
        /// The details of the update task
        /// </summary>
        public string FullText
        {
            get { return fullText; }
            set { fullText = value; NotifyPropertyChanged("FullText"); }
        }

        /// <summary>
        /// The current progress of the update task
        /// </summary>
        public double Progress
        {
            get { return progress; }
            set { progress = value; NotifyPropertyChanged("Progress"); }
        }

        private List<string> messages;
        private IEnumerable<IUpdaterTask> tasks;

        /// <summary>
        /// Create a new vm with the specified tasks
        /// </summary>
        /// <param name="tasks"></param>
        public UpdaterStatusWindowVM(IEnumerable<IUpdaterTask> tasks)
        {
            this.tasks = tasks;
        }

        /// <summary>
        /// Execute the update tasks
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <returns></returns>
        public Task<bool> Run(Dispatcher dispatcher)
        {
            //Progress
            DispatcherProgress<(double Progress, string Message, bool Override)> progress = new DispatcherProgress<(double Progress, string Message, bool Override)>(x =>
            {
                this.Progress = x.Progress;
                this.CurrentStageText = x.Message;
                if (x.Override)
                {
                    // An override always needs an earlier message to replace, so every task
                    // reports a non-override message before it sends any override.
                    messages[messages.Count - 1] = x.Message;
                }
                else
                {
                    messages.Add(x.Message);
                }

                this.FullText = string.Join("\n", messages);

            }, dispatcher);

            // The list is reset on every run and read only inside the dispatcher callback.
            messages = new List<string>();
            return Task.Run<bool>(() =>
            {
                try
                {
                    var hadErrors = false;
                    foreach (var task in tasks)
                    {
                        // Tasks run in order. A failed task stops the sequence only when
                        // ContinueOnError is false; otherwise the failure is only recorded.
                        if (!task.Run(progress))
                        {
                            hadErrors = true;
                            if (!task.ContinueOnError)
                            {
                                break;
                            }
                        }
                    }

                    // This is set from the worker thread, so it relies on NotifyPropertyChanged
                    // being marshalled by the binding.
                    Progress = 100;
                    UpdateSuccessful = !hadErrors;
                    return !hadErrors;
                }
                catch (Exception e)
                {
                    // The exception path runs on the worker thread, so UI state is changed through
                    // the dispatcher.
                    dispatcher.Invoke(new Action(() =>
                    {
                        Progress = 0;
                        messages.Add($"Update failed: {e.Message}");
                        FullText = string.Join("\n", messages);
                        CurrentStageText = $"Update failed";
                    }));
                }

                UpdateSuccessful = false;
                return false;
            });
        }
    }

    /// <summary>
    /// Contains all the utility functions to deal with updates
    /// </summary>
    public static class Updater
    {
        /// <summary>
        /// These files belong to the updater itself and are never renamed when they lie directly in
        /// the root directory.
        /// </summary>
        private static readonly List<string> excludeNames = new List<string>() { "todelete.txt", "download.zip" };

        /// <summary>
        /// Cleanup inside a single plugin directory
        /// </summary>
        /// <param name="directory"></param>
        public static void Cleanup(DirectoryInfo directory)
        {
            try
            {
                var failures = "";

                // Each line holds a path relative to the directory, as written by RenameRecursive.
                var file = Path.Combine(directory.FullName, "todelete.txt");
                if (File.Exists(file))
                {
                    using (var sw = new StreamReader(file))
                    {
                        var line = "";
                        while ((line = sw.ReadLine()) != null)
                        {
                            var path = Path.Combine(directory.FullName, line);
                            File.Delete(path);
                            // A file that still exists after Delete is most likely locked. It is
                            // collected so that deletion can be tried again on the next start.
                            if (File.Exists(path))
                            {
                                failures += line + "\n";
                            }
                        }
                    }
                    // The list is removed even when some entries failed; the failures are written
                    // back to it below.
                    File.Delete(file);
                }

                //Delete the directory if empty
                var files = Directory.GetFiles(directory.FullName, "*.*", SearchOption.AllDirectories);
                // The count covers subdirectories too, so a directory that holds only empty
                // folders is also deleted.
                if (!files.Any())
                {
                    directory.Delete(true);
                }

                // If the directory was deleted above, opening this writer fails and the exception
                // is caught below.
                if (failures != "")
                {
                    failures.Remove(failures.Length - 2, 1);
                    using (var sw = new StreamWriter(file))
                    {
                        sw.Write(failures);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Cleanup all plugin directories from the plugin manager
        /// </summary>
        public static void CleanupPluginDirectories()
        {
            // A plain build has no plugins folder; it is created here, at start, before it is enumerated.
            PluginManager.DefaultPluginDirectory.Create();
            // Only the immediate subdirectories of each plugin root are treated as plugin
            // directories.
            foreach (var dir in PluginManager.PluginDirectories)
                foreach (var pluginDir in dir.EnumerateDirectories())
                    Updater.Cleanup(pluginDir);
        }

        /// <summary>
        /// Execute all specified update tasks
        /// </summary>
        /// <param name="tasks"></param>
        /// <param name="serviceProvider"></param>
        public static void Update(IEnumerable<IUpdaterTask> tasks, IServicesProvider serviceProvider)
        {
            var vm = new UpdaterStatusWindowVM(tasks);
            var w = new UpdaterStatusWindow(vm);
            w.ShowWindowDialog();

            // A null value counts as not successful, so no restart is offered if the dialog closed
            // before the run finished.
            if (vm.UpdateSuccessful == true)
                RestartApplication(serviceProvider);
        }

        /// <summary>
        /// Query the update server if updates are available
        /// </summary>
        /// <returns></returns>
        public static bool UpdatesAvailable()
        {
            var updateService = new UpdateService(Settings.AppSettings.Instance.UpdateServiceUri);

            try
            {
                // Only the first three version components are compared here.
                var currentVersion = Assembly.GetEntryAssembly().GetName().Version.GetVersion(3);
                if (LatestVersion(updateService) > currentVersion)
                {
                    // Update the whole application
                    return true;
                }
                else
                {
                    // Check if any plugins need to be updated

                    foreach (var plugin in PluginManager.Instance.Plugins)
                    {
                        var meta = PluginMetaData.FromPlugin(plugin, plugin.GetType().Assembly);
                        if (meta.UpdateName != null)
                        {
                            var pluginVersion = plugin.GetType().Assembly.GetName().Version.GetVersion(3);
                            // The plugin lookup is sent the host version, presumably so the
                            // service can pick a release that matches the host.
                            var latestPlugin = PluginLatestVersion(meta.UpdateName, updateService, currentVersion);

                            // This throws if the service returns null; the catch-all below then
                            // reports no updates.
                            if (pluginVersion < latestPlugin)
                                return true;
                        }
                    }

                    // Nothing to update
                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Query the update service for the latest available version using the default branch defined in the settings
        /// </summary>
        /// <param name="updateService">Update Service instance</param>
        /// <returns></returns>
        public static Version LatestVersion(UpdateService updateService) { return LatestVersion(updateService, Settings.AppSettings.Instance.UpdateServiceBranch); }

        /// <summary>
        /// Query the update service for the latest available version
        /// </summary>
        /// <param name="updateService">Update Service instance</param>
        /// <param name="branch">Update Service branch</param>
        /// <returns></returns>
        public static Version LatestVersion(UpdateService updateService, string branch)
        {
            Version latestVersion = null;
            // The query runs on the thread pool and is waited on synchronously, so this call
            // blocks the calling thread.
            Task.Run(async () =>
            {
                var newVersion = await updateService.GetLatest(branch);
                latestVersion = newVersion;

            }).Wait();
            return latestVersion;
        }

        /// <summary>
        /// Query the update service for the latest available version of a plugin
        /// </summary>
        /// <param name="plugin">The internal plugin name as used by the update service</param>
        /// <param name="updateService">Update Service instance</param>
        /// <returns></returns>
        public static Version PluginLatestVersion(string plugin, UpdateService updateService) { return PluginLatestVersion(plugin, updateService, null); }

        /// <summary>
        /// Query the update service for the latest available version of a plugin
        /// </summary>
        /// <param name="plugin">The internal plugin name as used by the update service</param>
        /// <param name="updateService">Update Service instance</param>
        /// <param name="applicationVersion">The host application version</param>
        /// <returns></returns>
        public static Version PluginLatestVersion(string plugin, UpdateService updateService, Version applicationVersion) { return PluginLatestVersion(plugin, updateService, applicationVersion, Settings.AppSettings.Instance.UpdateServiceBranch); }

        /// <summary>
        /// Query the update service for the latest available version of a plugin
        /// </summary>
        /// <param name="plugin">The internal plugin name as used by the update service</param>
        /// <param name="updateService">Update Service instance</param>
        /// <param name="applicationVersion">The host application version</param>
        /// <param name="branch">The update service branch</param>
        /// <returns></returns>
        public static Version PluginLatestVersion(string plugin, UpdateService updateService, Version applicationVersion, string branch)
        {
            // Without a version, the full four-part entry assembly version is used, unlike the
            // three-part version that UpdatesAvailable passes.
            if (applicationVersion == null)
                applicationVersion = Assembly.GetEntryAssembly().GetName().Version;

            Version latestVersion = null;
            Task.Run(async () =>
            {
                var newVersion = await updateService.GetLatestPlugin(branch, plugin, applicationVersion);
                latestVersion = newVersion;

            }).Wait();
            return latestVersion;
        }

        /// <summary>
        /// Recurisvely rename all files under the current directory (unless part of the ignoreDirectories list)
        /// and add them as todelete to the specifed stream writer
        /// </summary>
        /// <param name="currentDir">The directory to rename all files in</param>
        /// <param name="ignoreDirectories">A list of regular expresssions for all directories to ignore</param>
        /// <param name="applicationDirectory">The root directory</param>
        /// <param name="sw">The streamwriter for the todelete.txt instance</param>
        /// <param name="progress">A callback for progress reporting</param>
        /// <param name="done">Internal counter for the number of completed actions</param>
        public static void RenameRecursive(DirectoryInfo currentDir, IEnumerable<Regex> ignoreDirectories,
            DirectoryInfo applicationDirectory, StreamWriter sw, IProgress<(int Done, int Total)> progress, ref int done)
        {
            // Files in ignored directories are only counted, so the done/total ratio still reaches
            // the full range.
            if (ignoreDirectories.Any(x => x.IsMatch(currentDir.FullName)))
            {
                // we don't rename files in this directory
                // instead we just count the number of files that exists
                var numOldFiles = currentDir.EnumerateFiles().Count() +
                    currentDir.EnumerateDirectories().AsParallel().SelectMany(di => di.EnumerateFiles("*.*", SearchOption.AllDirectories)).Count();
                done += numOldFiles;
                return;
            }

            // The total is recounted over the whole root on every recursion level and reflects the
            // files as they stand at that moment.
            var total = applicationDirectory.EnumerateFiles().Count() +
                applicationDirectory.EnumerateDirectories().AsParallel().SelectMany(di => di.EnumerateFiles("*.*", SearchOption.AllDirectories)).Count();

            progress.Report((done, total));

            foreach (var file in currentDir.EnumerateFiles())
            {
                // done is counted even for excluded files, so it ends at total.
                done++;
                // filter the names
                if (!Updater.excludeNames.Contains(file.Name) || currentDir != applicationDirectory)
                {
                    try
                    {
                        var newName = file.FullName + ".todelete";
                        file.MoveTo(newName);
                        // The stored path is relative to the root: the root path plus one
                        // separator is cut off the front.
                        sw.WriteLine(newName.Substring(applicationDirectory.FullName.Length + 1));

                        // Progress is reported only every tenth file to limit UI dispatches.
                        if (done % 10 == 0)
                        {
                            progress.Report((done, total));
                        }
                    }
                    catch (Exception ex)
                    {
                        //The file is likely to be locked
                        Console.WriteLine($"Failed to rename {file.FullName}: {ex.Message}");
                    }
                }
            }

            progress.Report((done, total));

            foreach (var subdir in currentDir.EnumerateDirectories())
            {
                RenameRecursive(subdir, ignoreDirectories, applicationDirectory, sw, progress, ref done);
            }
        }

        /// <summary>
        /// Extract a zip archive to the specified path and report progress
        /// </summary>
        /// <param name="archivePath">The zip archive</param>
        /// <param name="target">The target path</param>
        /// <param name="progress">A callback for progress reporting</param>
        public static void ExtractZip(string archivePath, DirectoryInfo target, IProgress<(int Done, int Total)> progress)
        {
            using (var zipFile = ZipFile.Open(archivePath, ZipArchiveMode.Read))
            {
                var total = zipFile.Entries.Count;
                int done = 0;
                // A trailing separator keeps a sibling such as "dir2" from passing the prefix
                // check for "dir".
                var basePath = Path.GetFullPath(target.FullName);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                progress.Report((done, total));
                foreach (var entry in zipFile.Entries)
                {
                    // Entries without an extension are skipped entirely, including extensionless
                    // files, not only directories.
                    if (!String.IsNullOrEmpty(Path.GetExtension(entry.FullName)))
                    {
                        //Create subdirectory structure if needed
                        var path = Path.GetFullPath(Path.Combine(target.FullName, entry.FullName));
                        // Entries whose resolved path escapes the target, for example through
                        // "..", abort the whole extraction.
                        if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                            throw new IOException($"Archive entry {entry.FullName} lies outside of the target directory");
                        var dir = Path.GetDirectoryName(path);
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);

                        //Exclude directories
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            // Extraction overwrites existing files, since the old ones have
                            // already been renamed aside.
                            entry.ExtractToFile(path, true);
                        }
                    }

                    done++;
                    if (done % 10 == 0)
                    {
                        progress.Report((done, total));
                    }
                }
                progress.Report((done, total));
            }
        }

        /// <summary>
        /// Start a new process and restart the application (uses the command line arguments from the original start)
        /// </summary>
        public static void RestartApplication(IServicesProvider serviceProvider, bool force = false)
        {
            var restart = force;
            if (!force)
                restart = serviceProvider.GetService<IMessageService>().ShowMessage(Lang.CM_UPDATER_RESTART, MessageBoxButton.YesNo, MessageBoxResult.No, Lang.CM_UPDATER_RESTART_TITLE, MessageType.Info) == MessageBoxResult.Yes;

            if (restart)
            {
                //Save the application settings
                Settings.AppSettingsIO.Save(Settings.AppSettings.Instance);

                var args = Environment.GetCommandLineArgs();
                var executable = Assembly.GetEntryAssembly().Location;
                // Embedded quotes are removed, not escaped, before each argument is re-quoted.
                var quotedArgs = args.Skip(1).Select(a => "\"" + a.Replace("\"", "") + "\"");
                var runArgs = new ProcessStartInfo()
                {
                    Arguments = $@"/C choice /C Y /N /D Y /T 1 & START """" ""{executable}"" {String.Join(" ", quotedArgs)}",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = "cmd.exe"
                };
                Process.Start(runArgs);
                // The current process is killed right away, so nothing after this point runs and
                // no shutdown handlers run either.
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
