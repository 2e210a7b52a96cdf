/*
 * Version choice for one plugin: it synchronously asks the update server for plugin versions
 * compatible with the saved branch and the running application version, sorts them newest first
 * and preselects the installed version. Any failure is written to the console and leaves the list
 * unset.
 */
using ComponentBuilder.Settings;
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Plugins;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.PluginManagers.VersionDialog
{
    public class SelectPluginVersionDialogVM : BaseVersionDialogVM
    {
        private List<VersionVM> versions;

        public SelectPluginVersionDialogVM(PluginMetaData pluginMetaData)
        {
            try
            {
                var updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);

                IEnumerable<Version> availableVersions = null;
                Task.Run(async () =>
                {
                    // The entry assembly's version serves as the application version the plugin
                    // versions must be compatible with.
                    availableVersions = await updateService.GetPluginsCompatibleVersions(AppSettings.Instance.UpdateServiceBranch, pluginMetaData.UpdateName, Assembly.GetEntryAssembly().GetName().Version);
                }).Wait();
                versions = availableVersions.Select(x => new VersionVM(x)).ToList();
                VersionsView = CollectionViewSource.GetDefaultView(versions);
                VersionsView.SortDescriptions.Add(new SortDescription(nameof(VersionVM.Version), ListSortDirection.Descending));
                var currentVersion = pluginMetaData.Version.GetVersion(3);
                // If no offered version equals the installed one as returned by GetVersion(3),
                // nothing is selected.
                SelectedVersion = versions.FirstOrDefault(x => x.Version == currentVersion);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

    }
}
