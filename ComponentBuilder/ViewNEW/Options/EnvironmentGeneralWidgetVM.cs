/*
 * Options page for theme, UI language and update branch. The constructor seeds the selections from
 * current settings and synchronously asks the update server for its branches. Apply writes theme
 * and culture and, if another branch was chosen, builds updater tasks for the application and each
 * updatable plugin, saves the branch and starts the update. ConformApply first asks the user to
 * confirm such a switch.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.AutoUpdate;
using ComponentBuilder.ViewNEW.Options.Environment;
using SIMULTAN;
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Localize;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Options
{
    public class EnvironmentGeneralWidgetVM : BaseOptionsWidgetVM
    {
        public List<ThemeSelectionVM> Themes { get; } = new List<ThemeSelectionVM>()
        {
            new ThemeSelectionVM(Lang.CM_OPT_THEME_ORCHID, UITheme.Orchid),
            new ThemeSelectionVM(Lang.CM_OPT_THEME_ORANGE, UITheme.Orange),
            new ThemeSelectionVM(Lang.CM_OPT_THEME_LIGHT_BLUE, UITheme.LightBlue)
        };

        private ThemeSelectionVM selectedTheme;
        public ThemeSelectionVM SelectedTheme { get => selectedTheme; set { selectedTheme = value; NotifyPropertyChanged(); } }



        public List<System.Globalization.CultureInfo> AvailableCultures => LocalizationProvider.Instance.AvailableCultures;

        private System.Globalization.CultureInfo selectedCulture;
        public System.Globalization.CultureInfo SelectedCulture { get => selectedCulture; set { selectedCulture = value; NotifyPropertyChanged(); } }


        private UpdateService updateService;

        public List<UpdateBranchVM> Branches { get; private set; }

        private UpdateBranchVM selectedBranch;
        public UpdateBranchVM SelectedBranch
        { 
            get => selectedBranch; 
            set
            {
                // Only a real change raises notifications; the warning flag is raised too because
                // it depends on this selection.
                if (selectedBranch != value)
                {
                    selectedBranch = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(WarnSettingsInvalid));
                }
            }
        }

        /// <summary>
        /// Set once in the constructor; true when the branch request finished without an exception,
        /// even if it returned null.
        /// </summary>
        public bool ServerAvailable { get; private set; }

        private bool iKnowWhatImDoing;
        public bool IKnowWhatImDoing
        {
            get => iKnowWhatImDoing;
            set
            {
                iKnowWhatImDoing = value;
                this.NotifyPropertyChanged(nameof(this.IKnowWhatImDoing));
                this.NotifyPropertyChanged(nameof(this.EnableUpdaterContent));
            }
        }



        /// <summary>
        /// Both the user's confirmation flag and a reachable server are needed to enable the
        /// updater controls.
        /// </summary>
        public bool EnableUpdaterContent => IKnowWhatImDoing && ServerAvailable;


        public bool WarnSettingsInvalid
        {
            get
            {
                // No selected branch, for example after the server was unreachable, never warns;
                // otherwise the warning shows whenever the selection differs from the saved
                // branch.
                if (selectedBranch == null) return false;
                if (selectedBranch.Branch != AppSettings.Instance.UpdateServiceBranch) return true;
                return false;
            }
        }


        public EnvironmentGeneralWidgetVM(SIMULTAN.UI.Services.IServicesProvider serviceProvider) : base(Lang.CM_OPT_THEMES_TITLE, serviceProvider)
        {
            // Backing fields are set directly, so no notifications fire while selections are
            // seeded; the theme stays null if the saved theme is not listed.
            this.selectedTheme = Themes.FirstOrDefault(x => x.Theme == AppSettings.Instance.Theme);


            this.selectedCulture = LocalizationProvider.Instance.UICulture;


            this.selectedBranch = null;
            this.updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);
            IEnumerable<string> branchesResult = null;
            try
            {
                // The async request runs on a worker task and is waited for, so construction
                // blocks until the server answers or fails; any exception, wrapped by Wait, marks
                // the server unavailable.
                Task.Run(async () =>
                {
                    branchesResult = await updateService.GetBranches();
                }).Wait();
                ServerAvailable = true;
            }
            catch
            {
                ServerAvailable = false;
            }
            // Branches stays null when the request failed or returned null, and the
            // null-conditional below then leaves SelectedBranch null.
            if (branchesResult != null)
            {
                Branches = branchesResult.Select(x => new UpdateBranchVM(x)).ToList();
            }
            // Going through the property raises notifications, including WarnSettingsInvalid; a
            // saved branch missing from the server list leaves the selection null.
            SelectedBranch = Branches?.FirstOrDefault(x => x.Branch == AppSettings.Instance.UpdateServiceBranch);
        }



        public override bool ConformApply()
        {
            // Only a switch to another branch is confirmed; with no message service registered the
            // result is null and the switch proceeds unasked.
            if (selectedBranch != null && selectedBranch.Branch != AppSettings.Instance.UpdateServiceBranch)
            {
                var msgService = ServiceProvider.GetService<IMessageService>();
                var dialogResult = msgService?.ShowMessage(Lang.CM_OPT_VERSION_CONFORM_UPDATE, buttons: MessageBoxButton.YesNo, defaultResult: MessageBoxResult.No, title: Lang.CM_OPT_VERSION_CONFORM_UPDATE_TITLE, type: MessageType.WARNING);
                // True here cancels the whole apply, so the options window stays open.
                if (dialogResult == MessageBoxResult.No) return true;
            }
            return false;
        }

        public override bool Apply()
        {
            AppSettings.Instance.Theme = this.SelectedTheme.Theme;

            LocalizationProvider.Instance.UICulture = this.SelectedCulture;

            if (selectedBranch != null && selectedBranch.Branch != AppSettings.Instance.UpdateServiceBranch)
            {
                var appFolder = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

                var service = new UpdateService(AppSettings.Instance.UpdateServiceUri);

                // The latest application version on the chosen branch is also passed on to pick
                // each plugin's version.
                var appVersion = Updater.LatestVersion(service, selectedBranch.Branch);
                var updaterTasks = new List<IUpdaterTask>()
                {
                    new ApplicationUpdaterTask(appFolder, service, appVersion,selectedBranch.Branch),
                };

                foreach (var plugin in PluginManager.Instance.Plugins)
                {
                    Assembly assembly = plugin.GetType().Assembly;
                    var repr = PluginMetaData.FromPlugin(plugin, assembly);
                    // Plugins without an update name are skipped and not updated.
                    if (repr.UpdateName == null) continue;
                    var folder = new DirectoryInfo(Path.GetDirectoryName(assembly.Location));
                    try
                    {
                        var version = Updater.PluginLatestVersion(repr.UpdateName, service, appVersion, selectedBranch.Branch);
                        updaterTasks.Add(new PluginUpdaterTask(folder, service, repr.UpdateName, repr.Name, version, selectedBranch.Branch));
                    }
                    catch (AggregateException e)
                    {
                        // A plugin the server does not know on this branch (HTTP 404) is added to
                        // the disabled plugins instead of updated; any other failure is rethrown
                        // and aborts the apply.
                        if (e.InnerException is UpdateException ue
                            && ue.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            // The plugin with update ID was not found (e.g. erased for old branches)
                            AppSettings.Instance.DisabledPlugins.Add(new FileInfo(assembly.Location));
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                AppSettings.Instance.UpdateServiceBranch = selectedBranch.Branch;
                Updater.Update(updaterTasks, this.ServiceProvider);
            }

            // Always false, so this page never keeps the window open after applying.
            return false;
        }

    }
}
