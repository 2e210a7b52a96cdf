/*
 * Backs the plugin manager window. It builds one list entry for the application, then one entry
 * per plugin held by the PluginManager singleton, and keeps that list in step with the singleton's
 * collection through a change handler. Commands update everything, install a plugin from the
 * update server or from a zip archive, and switch between the list and install pages. Every update
 * or install path builds updater tasks and hands them to Updater.Update with the service provider.
 * Failures are written to the console or to an exception file and reported through the message
 * service, with Window as the dialog owner.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.AutoUpdate;
using SIMULTAN;
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    /// <summary>
    /// WPF Data Context for <see cref="PluginManagerWindow"/>
    /// </summary>
    public class PluginManagerVM : ServiceProviderVM
    {
        /// <summary>
        /// Starts empty, and OnInstallFromServerCommand does nothing for an empty name, so the
        /// server install stays idle until a name is typed.
        /// </summary>
        private string installPluginName = "";
        /// <summary>
        /// Starts empty; an empty path makes the FileInfo constructor in OnInstallZipCommand throw,
        /// which lands in its general error branch.
        /// </summary>
        private string installPath = "";

        /// <summary>
        /// A collection of all plugins - contains the application
        /// </summary>
        public ObservableCollection<BasePluginListVM> Plugins { get; }

        /// <summary>
        /// False if updating is possible, true if the update server is unreachable
        /// </summary>
        public bool IsServerUnreachable { get; set; }

        /// <summary>
        /// Command to update all plugins
        /// </summary>
        public ICommand UpdateAllCommand { get; }

        /// <summary>
        /// Kept apart from Plugins because OnUpdateAll handles the application first: its update
        /// decides which application version the plugin updates are requested for.
        /// </summary>
        private PluginListApplicationVM applicationVM;


        /// <summary>
        /// The window this vm belongs to. Must be set manually!
        /// </summary>
        public Window Window { get; set; }

        #region Navigation

        /// <summary>
        /// The window opens on the plugin list.
        /// </summary>
        private PageEnum page = PageEnum.PluginList;

        /// <summary>
        /// The currently visible page.
        /// </summary>
        public PageEnum Page
        {
            get { return this.page; }
            // IsListPage and IsInstallPage have no backing fields and are computed from Page, so
            // their change notifications must be raised here or their bindings would not refresh.
            set
            {
                this.page = value;
                this.NotifyPropertyChanged(nameof(this.Page));

                this.NotifyPropertyChanged(nameof(this.IsListPage));
                this.NotifyPropertyChanged(nameof(this.IsInstallPage));
            }
        }
        /// <summary>
        /// True, if the list page is visible
        /// </summary>
        public bool IsListPage
        {
            get { return this.Page == PageEnum.PluginList; }
            // Assigning false does nothing; the page only changes when a flag is set to true, so
            // clearing one flag never leaves no page selected.
            set
            {
                if (value)
                    this.Page = PageEnum.PluginList;
            }
        }
        /// <summary>
        /// True, if the plugin installation page is visible
        /// </summary>
        public bool IsInstallPage
        {
            get { return this.Page == PageEnum.Install; }
            set
            {
                if (value)
                    this.Page = PageEnum.Install;
            }
        }

        /// <summary>
        /// The name of the plugin to install from the update server
        /// </summary>
        public string InstallPluginName { get { return this.installPluginName; } set { this.installPluginName = value; this.NotifyPropertyChanged(nameof(this.InstallPluginName)); } }
        /// <summary>
        /// Path to a zip file to install
        /// </summary>
        public string InstallPath { get { return this.installPath; } set { this.installPath = value; this.NotifyPropertyChanged(nameof(this.InstallPath)); } }

        #endregion

        #region Install Commands

        /// <summary>
        /// Command to install a plugin from the update server
        /// </summary>
        public ICommand InstallFromServerCommand { get; }
        /// <summary>
        /// Command to install a plugin from a zip file
        /// </summary>
        public ICommand InstallZipCommand { get; }
        /// <summary>
        /// Command to open a file dialog for browsing for a zip file
        /// </summary>
        public ICommand BrowseZipCommand { get; }

        #endregion

        /// <summary>
        /// flags which page of the plugin manager window is visible
        /// </summary>
        public enum PageEnum
        {
            /// <summary>
            /// Page showing all installed plugins
            /// </summary>
            PluginList,
            /// <summary>
            /// Page for plugin installation
            /// </summary>
            Install,
        }


        /// <summary>
        /// Backing field for SelectedItem, which the constructor sets to the application entry.
        /// </summary>
        private BasePluginListVM selectedPlugin;

        /// <summary>
        /// The plugin which is currently selected
        /// </summary>
        public BasePluginListVM SelectedItem { get { return this.selectedPlugin; } set { this.selectedPlugin = value; NotifyPropertyChanged("SelectedItem"); } }


        /// <summary>
        /// Creates a new <see cref="PluginManagerVM"/>
        /// </summary>
        /// <param name="serviceProvider">the app's service provider</param>
        public PluginManagerVM(IServicesProvider serviceProvider) : base(serviceProvider)
        {
            // One service is shared by every entry built here. Each plugin entry queries it for
            // the latest version while being constructed, so the server is contacted synchronously
            // before this constructor returns. A failed query sets IsServerUnreachable on this VM.
            var updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);

            // Create the VM for the application
            this.applicationVM = new PluginListApplicationVM(updateService, this, serviceProvider);

            // Setup plugin list
            this.Plugins = new ObservableCollection<BasePluginListVM>() { this.applicationVM };
            // The application entry comes first, followed by the plugins in the order the manager
            // holds them.
            foreach (var plugin in PluginManager.Instance.Plugins)
            {
                this.Plugins.Add(new PluginListPluginVM(plugin.GetType().Assembly, plugin, updateService, this, serviceProvider));
            }

            // The application entry is selected initially.
            this.SelectedItem = this.applicationVM;


            // Setup commands
            this.UpdateAllCommand = new LCommand(x => this.OnUpdateAll(), x => this.Plugins.Any(p => p.CanUpdate));

            // These commands have no can-execute condition; each handler checks its own input.
            this.InstallFromServerCommand = new LCommand(x => this.OnInstallFromServerCommand());
            this.InstallZipCommand = new LCommand(x => this.OnInstallZipCommand());
            this.BrowseZipCommand = new LCommand(x => this.OnBrowseZipCommand());

            // Keeps Plugins in step when plugins are added to or removed from the manager; Dispose
            // removes this subscription.
            PluginManager.Instance.Plugins.CollectionChanged += Plugins_CollectionChanged;
        }

        /// <summary>
        /// Collects one task for the application, if it can update, plus one for each updatable
        /// plugin, and runs them all in a single Updater.Update call.
        /// </summary>
        private void OnUpdateAll()
        {
            try
            {
                var updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);

                // Starts as null and is passed by ref to the application's task builder; whatever
                // it holds afterwards is the application version the plugin tasks are requested
                // for.
                Version targetVersion = null;
                var tasks = new List<IUpdaterTask>();
                // Without an application update, plugin updates are looked up for the running
                // application, taken from the entry assembly's version.
                if (this.applicationVM.CanUpdate)
                {
                    // If the application can be updated, we always need to update because some plugins depend on a newer version
                    tasks.Add(this.applicationVM.GetUpdateTask(ref targetVersion, updateService));
                }
                else
                {
                    // Otherwise we can simply use the current version
                    targetVersion = Assembly.GetEntryAssembly().GetName().Version;
                }

                // The type test drops the application entry. pluginTargetVersion is reset to null
                // for each plugin, so GetUpdateTask looks up the latest plugin version released
                // for targetVersion.
                foreach (var plugin in this.Plugins.Where(x => x.CanUpdate && x is PluginListPluginVM))
                {
                    Version pluginTargetVersion = null;
                    var task = ((PluginListPluginVM)plugin).GetUpdateTask(targetVersion, ref pluginTargetVersion, updateService);
                    // GetUpdateTask catches its own errors and returns null, so a plugin whose
                    // lookup fails is skipped while the others are still updated.
                    if (task != null)
                        tasks.Add(task);
                }

                // Nothing runs when no task was collected, for example when the application is
                // current and every plugin lookup failed.
                if (tasks.Count > 0)
                    Updater.Update(tasks, this.ServiceProvider);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                // The error message shows both the exception text and the full path of the file
                // the exception was written to.
                var fileStamp = SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(ex);
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_UPDATE_FAILED, ex.Message, fileStamp.FullName), Lang.CM_UPDATE_FAILED_TITLE, MessageType.Error, this.Window);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Runs only while not yet disposed, so the unsubscribe and the disposal of the entries
            // are not repeated.
            if (!this.IsDisposed)
            {
                PluginManager.Instance.Plugins.CollectionChanged -= Plugins_CollectionChanged;
                // Disposes every entry, the application entry included.
                this.Plugins.ForEach(x => x.Dispose());
            }
            base.Dispose(disposing);
        }

        #region Plugin Installation

        private void OnInstallZipCommand()
        {
            try
            {
                var installFile = new FileInfo(this.InstallPath);
                // The archive is unpacked into a fresh folder under the default plugin directory,
                // named by a new GUID in "D" format (hyphen-separated), so repeated installs never
                // share a folder.
                var tempDir = new DirectoryInfo(Path.Combine(PluginManager.DefaultPluginDirectory.FullName, Guid.NewGuid().ToString("D")));

                // The file's existence is checked before any task is queued; a missing file gets
                // the wrong-path message instead.
                if (installFile.Exists)
                    Updater.Update(new List<IUpdaterTask>() { new InstallFromZipTask(installFile, tempDir) }, this.ServiceProvider);
                else
                    this.ServiceProvider.GetService<IMessageService>().ShowMessage(Lang.CM_PLUGIN_INSTALL_WRONGPATH, Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
            }
            catch (NotSupportedException)
            {
                // FileInfo raises NotSupportedException for some malformed paths, such as a colon
                // inside the path; this is reported the same way as a missing file.
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(Lang.CM_PLUGIN_INSTALL_WRONGPATH, Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
            }
            catch (Exception ex)
            {
                // Any other failure is written to an exception file, and that file's path is shown
                // to the user.
                var fileStamp = SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(ex);
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_PLUGIN_INSTALL_UNKNOWNERROR, ex.Message, fileStamp.FullName), Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
            }
        }

        private void OnInstallFromServerCommand()
        {
            // A null or empty name is ignored without any message.
            if (!string.IsNullOrEmpty(this.InstallPluginName))
            {
                try
                {
                    // A plugin counts as installed when the update name in its metadata equals the
                    // requested name, compared with ordinary case-sensitive string equality;
                    // plugins without an update name never match.
                    if (PluginManager.Instance.Plugins.Any(x => PluginMetaData.FromPlugin(x, x.GetType().Assembly).UpdateName == this.InstallPluginName))
                    {
                        this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_PLUGIN_ALREADYINSTALLED, this.InstallPluginName), Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
                    }
                    else
                    {
                        var updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);
                        // Always installs the newest version on the server. A name the server does
                        // not know surfaces as an AggregateException wrapping a NotFound
                        // UpdateException, which is handled below.
                        var latestVersion = Updater.PluginLatestVersion(this.InstallPluginName, updateService);
                        // Unlike the zip install, the target folder is named after the requested
                        // plugin name.
                        var tempDir = new DirectoryInfo(Path.Combine(PluginManager.DefaultPluginDirectory.FullName, this.InstallPluginName));

                        Updater.Update(new List<IUpdaterTask>()
                        {
                            new InstallFromServerTask(this.InstallPluginName, AppSettings.Instance.UpdateServiceBranch, latestVersion, tempDir, updateService),
                        }, this.ServiceProvider);
                    }
                }
                catch (AggregateException ex)
                {
                    // Only a NotFound status from the server gets the dedicated not-found message;
                    // every other failure gets the generic message with the exception file path.
                    if (ex.InnerException is UpdateException updateEx && updateEx.StatusCode == HttpStatusCode.NotFound)
                    {
                        this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_PLUGIN_INSTALL_NOTFOUND, this.InstallPluginName), Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
                    }
                    else
                    {
                        var fileStamp = SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(ex);
                        this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_PLUGIN_INSTALL_UNKNOWNERROR, ex.Message, fileStamp.FullName), Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
                    }

                }
                catch (Exception ex)
                {
                    var fileStamp = SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(ex);
                    this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_PLUGIN_INSTALL_UNKNOWNERROR, ex.Message, fileStamp.FullName), Lang.CM_PLUGIN_INSTALL_FAILED_TITLE, MessageType.Error, this.Window);
                }
            }
        }

        private void OnBrowseZipCommand()
        {
            // The zip filter is listed first, followed by the shared all-files filter. When the
            // dialog returns null, InstallPath is left unchanged.
            var file = this.ServiceProvider.GetService<IOpenFileService>().OpenFile("Select Plugin Archive", "Zip Archive (*.zip)|*.zip|" + Lang.SIM_FILTER_ALL_FILES);
            if (file != null)
            {
                this.InstallPath = file.FullName;
            }
        }

        #endregion

        private void Plugins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // One service is shared by all plugins added in this event.
                    var updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);
                    foreach (ISimPlugin newPlugin in e.NewItems)
                    {
                        this.Plugins.Add(new PluginListPluginVM(newPlugin.GetType().Assembly, newPlugin, updateService, this, this.ServiceProvider));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The matching entry is found by reference equality on PluginInstance, and
                    // only the first match is removed.
                    foreach (var oldItem in e.OldItems)
                    {
                        // Remove associated vm
                        this.Plugins.RemoveFirst(x => x is PluginListPluginVM pluginVm && pluginVm.PluginInstance == oldItem);
                    }
                    break;
                // Replace, Move and Reset are not handled, so the exception is thrown back out of
                // the manager collection's change notification.
                default:
                    throw new NotSupportedException("Operation not supported");
            }
        }
    }
}
