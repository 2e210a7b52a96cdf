/*
 * Represents the host application itself as an entry in the plugin manager and starts its updates.
 * The constructor asks the update service for the newest version once, stores the result in
 * CanUpdate and UpdateVersionText, and flags the parent as unreachable if the query fails; the two
 * commands are enabled from those flags. Both command handlers get an application task from
 * GetUpdateTask and pass a task list to Updater.Update. The version-picking path also adds plugin
 * tasks, or disables plugins, for the chosen version.
 */
using SIMULTAN;
using SIMULTAN.AutoUpdate.Client;
using static SIMULTAN.Lang;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.AutoUpdate;
using ComponentBuilder.ViewNEW.PluginManagers.VersionDialog;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    public class PluginListApplicationVM : BasePluginListVM
    {
        public override string VersionText => Assembly.GetEntryAssembly().GetName().Version.ToString(3);
        public string UpdateVersionText { get; }

        public override string Author => Lang.CM_PM_APPAUTHOR;
        public override List<PluginLinkVM> Links { get; }

        public ICommand UpdateCommand { get; }
        public ICommand UpdateToVersionCommand { get; }

        public PluginListApplicationVM(UpdateService updateService, PluginManagerVM parentVM, IServicesProvider servicesProvider) 
            : base(parentVM, servicesProvider)
        {

            // check update availability
            try
            {
                //get the newest version
                Version newestVersion = Updater.LatestVersion(updateService);

                //check if the Client is older than the server --> update
                CanUpdate = Assembly.GetEntryAssembly().GetName().Version < newestVersion;

                //if there is a new update set the version text
                if (CanUpdate) UpdateVersionText = string.Format(CM_UPDATE_UPDATEVERSION, newestVersion.ToString(3));
                else UpdateVersionText = string.Empty;
            }
            catch (Exception)
            {
                // A failed query leaves UpdateVersionText null. Marking the parent unreachable
                // also disables UpdateToVersionCommand.
                CanUpdate = false;
                parentVM.IsServerUnreachable = true;
            }

            // links
            Links = new List<PluginLinkVM>
            {
                new PluginLinkVM(Lang.CM_PLUGIN_HOMEPAGE, Lang.CM_PLUGIN_HOMEPAGE_URI),
                new PluginLinkVM(Lang.CM_PLUGIN_LICENSE, Lang.CM_PLUGIN_LICENSE_URI)
            };

            // commands
            UpdateCommand = new LCommand(x => OnUpdateCommand(), x => CanUpdate);
            // The predicate reads the parent's flag when it is evaluated, not a value captured at
            // construction.
            UpdateToVersionCommand = new LCommand(x => OnUpdateToVersionCommand(), x => !parentVM.IsServerUnreachable);
        }

        /// <summary>
        /// Lets the user pick an application version and queues the application task for it. For
        /// each loaded plugin whose current build needs a newer application than the target, it
        /// adds a plugin task for a matching build if one exists; otherwise it adds the plugin's
        /// file to the disabled list.
        /// </summary>
        private void OnUpdateToVersionCommand()
        {
            SelectApplicationVersionDialogVM vm = new SelectApplicationVersionDialogVM();
            SelectVersionDialog dialog = new SelectVersionDialog(vm);
            dialog.Owner = this.ParentVM.Window;

            if (dialog.ShowWindowDialog() == true)
            {
                var targetVersion = vm.SelectedVersion.Version;
                // Picking a version equal to the running one's GetVersion(3) does nothing.
                if (Assembly.GetEntryAssembly().GetName().Version.GetVersion(3) != targetVersion)
                {
                    try
                    {
                        UpdateService updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);

                        // update application
                        List<IUpdaterTask> tasks = new List<IUpdaterTask>() { GetUpdateTask(ref targetVersion, updateService) };

                        // update all plugins
                        foreach (var plugin in PluginManager.Instance.Plugins)
                        {
                            // The metadata supplies the update name and the current plugin version
                            // that both service queries below use.
                            var metaData = PluginMetaData.FromPlugin(plugin, plugin.GetType().Assembly);
                            Version minimumApplicationVersion = null;
                            // The async query runs on a thread-pool thread, and Wait blocks this
                            // handler until it finishes. This ensures minimumApplicationVersion is
                            // assigned before the comparison.
                            Task.Run(async () =>
                                minimumApplicationVersion = await updateService.GetMinimumApplicationVersion(ComponentBuilder.Settings.AppSettings.Instance.UpdateServiceBranch, metaData.UpdateName, metaData.Version)
                                ).Wait();

                            // Plugins that already work with the target version are left alone.
                            // For example, with target 1.3.0, a minimum of 1.2.0 skips the plugin,
                            // while a minimum of 1.4.0 goes on.
                            if (!(targetVersion < minimumApplicationVersion)) continue;

                            // check if the update is to a target version
                            var appDir = new DirectoryInfo(Path.GetDirectoryName(plugin.GetType().Assembly.Location));

                            Version pluginTargetVersion = null;
                            // Asks for the latest plugin version for the configured branch, the
                            // update name and the target application version, blocking in the same
                            // way.
                            Task.Run(async () => 
                                pluginTargetVersion = await updateService.GetLatestPlugin(ComponentBuilder.Settings.AppSettings.Instance.UpdateServiceBranch, metaData.UpdateName, targetVersion)
                                ).Wait();

                            // If no plugin version is returned, the plugin's assembly file is
                            // recorded in DisabledPlugins instead of being updated.
                            if (pluginTargetVersion != null)
                                tasks.Add(new PluginUpdaterTask(appDir, updateService, metaData.UpdateName, metaData.Name, pluginTargetVersion));
                            else
                                ComponentBuilder.Settings.AppSettings.Instance.DisabledPlugins.Add(new FileInfo(plugin.GetType().Assembly.Location));

                        }
                        Updater.Update(tasks, this.ServiceProvider);
                    }
                    catch (Exception e)
                    {
                        // Failures are only written to the console; no message reaches the user.
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the constructor found a server version newer than the running
        /// application.
        /// </summary>
        private void OnUpdateCommand()
        {
            if (CanUpdate)
            {
                try
                {
                    var appDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                    UpdateService updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);
                    Version version = null;
                    // Passing a null version makes GetUpdateTask look up the latest version again.
                    Updater.Update(new List<IUpdaterTask>() { GetUpdateTask(ref version, updateService) }, this.ServiceProvider);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Builds an application updater task for the entry assembly's directory. A non-null
        /// version is used as given. A null version is replaced, through the ref parameter, by the
        /// server's latest version, or the method returns null while CanUpdate is false. Any
        /// exception is logged and returns null.
        /// </summary>
        public IUpdaterTask GetUpdateTask(ref Version version, UpdateService updateService)
        {
            try
            {
                if (version == null)
                {
                    if (!CanUpdate) return null;
                    else version = Updater.LatestVersion(updateService);
                }
                var dir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                return new ApplicationUpdaterTask(dir, updateService, version);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);

                return null;
            }

        }
    }
}
