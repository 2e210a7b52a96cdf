using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.AutoUpdate;
using SIMULTAN;
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    /// <summary>
    /// WPF Data Context class for plugin entries
    /// </summary>
    public class PluginListPluginVM : BasePluginListVM
    {
        /// <summary>
        /// The assembly representing the plugin
        /// </summary>
        public Assembly PluginAssembly { get; }
        /// <summary>
        /// The plugin instance
        /// </summary>
        public ISimPlugin PluginInstance { get; }
        /// <summary>
        /// The name of this plugin
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// The description of this plugin
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// The vendor of this plugin
        /// </summary>
        public override string Author { get; }
        /// <summary>
        /// The version of this plugin
        /// </summary>
        public override string VersionText { get { return this.Version.ToString(3); } }

        /// <summary>
        /// The version number of this plugin
        /// </summary>
        public Version Version { get; }
        /// <summary>
        /// The version which the update will change this plugin to. Null if there's no update
        /// </summary>
        public string UpdateVersionText { get; }

        /// <summary>
        /// Returns the icon of the plugin if available
        /// </summary>
        public string Icon { get; }

        /// <summary>
        /// Flag indicating if the plugin on the update server couldn't be found
        /// </summary>
        public bool PluginNotFound { get; }

        /// <summary>
        /// True if the plugin is enabled at startup, false if it's disabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // A plugin counts as disabled when its assembly's full file path is in the
                // disabled list, so the match is by location, not by name or version.
                return !AppSettings.Instance.DisabledPlugins.Any(x => x.FullName == this.PluginAssembly.Location);
            }
        }

        /// <summary>
        /// Custom links which were configured on the update server
        /// </summary>
        public override List<PluginLinkVM> Links { get; }

        /// <summary>
        /// Command to update this plugin
        /// </summary>
        public ICommand UpdateCommand { get; }
        /// <summary>
        /// Command to update to a specific version
        /// </summary>
        public ICommand UpdateToVersionCommand { get; }
        /// <summary>
        /// Command to enable or disable the plugin
        /// </summary>
        public ICommand EnableDisableCommand { get; }
        /// <summary>
        /// Command to remove the plugin
        /// </summary>
        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Stays null when the plugin declares no update name, which makes the update-to-version
        /// command a no-op.
        /// </summary>
        private string pluginUpdateName;
        private PluginMetaData pluginMetaData;


        /// <summary>
        /// Creates a new <see cref="PluginListPluginVM"/>
        /// </summary>
        /// <param name="assembly">The assembly representing the plugin</param>
        /// <param name="instance">The plugin instance</param>
        /// <param name="updateService">The service used for checking for udpates</param>
        /// <param name="parentVM">The vm which contains a list of all plugins</param>
        /// <param name="serviceProvider">The service provider, used e.g. for message dialogs</param>
        public PluginListPluginVM(Assembly assembly, ISimPlugin instance, UpdateService updateService, 
            PluginManagerVM parentVM, IServicesProvider serviceProvider) : base(parentVM, serviceProvider)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            // Set basic filds
            this.PluginAssembly = assembly;
            this.PluginInstance = instance;

            // Read plugin meta data
            this.pluginMetaData = PluginMetaData.FromPlugin(this.PluginInstance, this.PluginAssembly);

            this.Name = pluginMetaData.Name;
            this.Description = pluginMetaData.Description;
            this.Author = pluginMetaData.Author;
            this.Version = pluginMetaData.Version;
            if (pluginMetaData.ImageKey != null)
                this.Icon = pluginMetaData.ImageKey;

            // Get Update Data
            if (pluginMetaData.UpdateName != null)
            {
                try
                {
                    this.pluginUpdateName = pluginMetaData.UpdateName;
                    var latestVersion = Updater.PluginLatestVersion(this.pluginUpdateName, updateService);

                    // With 2.1.0 installed and 2.3.0 on the server this is true; an equal or older
                    // server version leaves the plugin non-updatable.
                    this.CanUpdate = pluginMetaData.Version < latestVersion;
                    if (this.CanUpdate)
                        this.UpdateVersionText = string.Format(Lang.CM_UPDATE_UPDATEVERSION, latestVersion.ToString(3));
                    else
                        this.UpdateVersionText = String.Empty;
                }
                catch (AggregateException ex)
                {
                    // A 404 from the server only marks this plugin as unknown there; it does not
                    // flag the whole server as unreachable.
                    bool handled = false;
                    // Check if the plugin couldn't be found on the update server
                    if (ex.InnerException is UpdateException updateEx && updateEx.StatusCode == HttpStatusCode.NotFound)
                    {
                        this.CanUpdate = false;
                        this.PluginNotFound = true;
                        handled = true;
                    }
                    
                    // Any other failure sets the shared flag on the parent, which disables version
                    // selection for every entry.
                    if (!handled)
                    {
                        // Something else happened
                        this.CanUpdate = false;
                        parentVM.IsServerUnreachable = true;
                        Console.WriteLine("Failed to query plugin update server for plugin {0}", this.Name);
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                    }
                }
                catch (Exception ex)
                {
                    // Non-aggregate failures, such as a bad server address, are treated the same
                    // as an unreachable server.
                    this.CanUpdate = false;
                    parentVM.IsServerUnreachable = true;
                    Console.WriteLine("Failed to query plugin update server for plugin {0}", this.Name);
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
                
            }

            // Get Links
            this.Links = pluginMetaData.Links.Select(x => new PluginLinkVM(x.Name, x.Url)).ToList();

            // Setup commands
            this.UpdateCommand = new LCommand(x => this.OnUpdateCommand(), x => this.CanUpdate);
            // Reads the parent flag at evaluation time, so a later entry failing its server query
            // also disables this command on earlier entries.
            this.UpdateToVersionCommand = new LCommand(x => this.OnUpdateToVersionCommand(), x => !parentVM.IsServerUnreachable);
            this.EnableDisableCommand = new LCommand(x => this.OnEnableDisableCommand());
            this.RemoveCommand = new LCommand(x => this.OnRemoveCommand());

            // Update bindings on DisabledPlugin change
            AppSettings.Instance.DisabledPlugins.CollectionChanged += DisabledPlugins_CollectionChanged;
        }

        private void OnUpdateCommand()
        {
            // A fresh service is built from the current settings, so a changed server address
            // takes effect without reopening the dialog.
            this.Update(new UpdateService(AppSettings.Instance.UpdateServiceUri));
        }

        private void OnUpdateToVersionCommand()
        {
            if (this.pluginUpdateName == null)
                return;

            var vm = new VersionDialog.SelectPluginVersionDialogVM(this.pluginMetaData);
            var result = new VersionDialog.SelectVersionDialog(vm) { Owner = this.ParentVM.Window }.ShowWindowDialog();
            if (result == true)
            {
                var targetVersion = vm.SelectedVersion.Version;

                // Choosing the installed version does nothing; any other choice, older or newer,
                // is applied.
                if (this.pluginMetaData.Version == targetVersion)
                    return;

                try
                {
                    var service = new UpdateService(AppSettings.Instance.UpdateServiceUri);

                    // The task may be null if creating it failed; that null is passed on in the
                    // list unchecked.
                    Updater.Update(new List<IUpdaterTask>() { this.GetUpdateTask(null, ref targetVersion, service) }, this.ServiceProvider);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }
        }

        private void Update(UpdateService service)
        {
            if (!this.CanUpdate)
                return;

            try
            {
                // Null makes the task creation look up the latest version for the current
                // application.
                Version targetVersion = null;
                Updater.Update(new List<IUpdaterTask>() { this.GetUpdateTask(null, ref targetVersion, service) }, this.ServiceProvider);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        private void OnEnableDisableCommand()
        {
            if (this.IsEnabled)
            {
                // Disable
                AppSettings.Instance.DisabledPlugins.Add(new System.IO.FileInfo(this.PluginAssembly.Location));
            }
            else
            {
                // Enable
                AppSettings.Instance.DisabledPlugins.Remove(AppSettings.Instance.DisabledPlugins.FirstOrDefault(x => x.FullName == this.PluginAssembly.Location));
            }

            // The new state only takes effect after a restart, so the restart is requested right
            // after the list changes.
            Updater.RestartApplication(this.ServiceProvider, false);
        }

        private void OnRemoveCommand()
        {
            var result = this.ServiceProvider.GetService<IMessageService>().ShowMessage(
                string.Format(Lang.CM_PLUGIN_ASK_REMOVE, this.Name),
                System.Windows.MessageBoxButton.YesNo,
                MessageBoxResult.No,
                Lang.CM_PLUGIN_ASK_REMOVE_TITLE,
                MessageType.Question,
                this.ParentVM.Window);

            // The whole directory containing the plugin assembly is handed to the removal task,
            // not just the assembly file.
            if (result == MessageBoxResult.Yes)
                Updater.Update(new List<IUpdaterTask>() { new PluginRemoveTask(new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(this.PluginAssembly.Location)), this.Name, PluginAssembly) }, this.ServiceProvider);
        }

        /// <summary>
        /// Creates an update task for this plugin
        /// </summary>
        /// <param name="applicationVersion">The version of the application the update should be released for, or null for the current</param>
        /// <param name="pluginTargetVersion">The plugin version to update to. When null, it is set to the latest available version</param>
        /// <param name="updateService">Service used for checking for updates</param>
        /// <returns>The update task, or null when the task couldn't be created</returns>
        public IUpdaterTask GetUpdateTask(Version applicationVersion, ref Version pluginTargetVersion, UpdateService updateService)
        {
            try
            {
                // The resolved version is written back through the ref parameter so callers learn
                // which version was picked.
                if (pluginTargetVersion == null)
                    pluginTargetVersion = Updater.PluginLatestVersion(this.pluginUpdateName, updateService, applicationVersion);

                return new PluginUpdaterTask(new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(this.PluginAssembly.Location)), updateService, this.pluginUpdateName, this.Name, pluginTargetVersion);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // Failures are swallowed and reported as null; callers must check before adding
                // the task.
                return null;
            }
        }

        private void DisabledPlugins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // IsEnabled is computed from the shared list, so every entry re-raises it on any
            // change to that list.
            this.NotifyPropertyChanged(nameof(IsEnabled));
        }
    }
}
