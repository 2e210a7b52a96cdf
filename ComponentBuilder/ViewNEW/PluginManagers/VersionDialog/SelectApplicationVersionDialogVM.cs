/*
 * Loads the application versions published on the configured update branch, presents them newest
 * first and preselects the running version; any failure is only written to the console.
 */
using ComponentBuilder.Settings;
using SIMULTAN;
using SIMULTAN.AutoUpdate.Client;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.PluginManagers.VersionDialog
{
    /// <summary>
    /// VM for selecting an application version
    /// </summary>
    public class SelectApplicationVersionDialogVM : BaseVersionDialogVM
    {
        private List<VersionVM> versions;


        public SelectApplicationVersionDialogVM()
        {
            try
            {
                var updateService = new UpdateService(AppSettings.Instance.UpdateServiceUri);

                IEnumerable<Version> availableVersions = null;
                // Blocks the calling thread until the server answers. Task.Run moves the await
                // onto the thread pool, and errors come out of Wait wrapped in an
                // AggregateException.
                Task.Run(async () => availableVersions = await updateService.GetVersions(AppSettings.Instance.UpdateServiceBranch)).Wait();
                this.versions = availableVersions.Select(x => new VersionVM(x)).ToList();

                this.VersionsView = CollectionViewSource.GetDefaultView(this.versions);
                // Sorting happens on the default view only; the versions list keeps server order.
                this.VersionsView.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(VersionVM.Version), System.ComponentModel.ListSortDirection.Descending));

                var currentVersion = Assembly.GetEntryAssembly().GetName().Version.GetVersion(3);
                // If no entry equals the running version, SelectedVersion stays null.
                this.SelectedVersion = this.versions.FirstOrDefault(x => x.Version == currentVersion);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
