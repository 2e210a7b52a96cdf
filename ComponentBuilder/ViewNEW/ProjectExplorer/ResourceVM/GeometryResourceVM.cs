using ComponentBuilder.ViewNEW.Components;
using GeometryViewer;
using GeometryViewer.Service;
using ParameterStructure.Assets;
using SIMULTAN;
using SIMULTAN.Project;
using SIMULTAN.Project.ManagedData;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    public class GeometryResourceVM : BaseResourceVM
    {
        private ManagedGeometryFile managedFile;
        public ManagedGeometryFile ManagedFile => this.managedFile;

        private ComponentListVM componentList;

        public GeometryResourceVM(ResourceEntry resource, ProjectExplorerVM projectexplorerVM,
            Project.HierarchicalProject project, ComponentListVM componentList, IServicesProvider serviceProvider) :
            base(resource, projectexplorerVM, project, serviceProvider, true)
        {
            this.componentList = componentList;
        }

        /// <summary>
        /// A geometry entry must have a managed file with the same full path; opening fails otherwise. It is looked up
        /// when the entry is opened: the view model of a resource added to the shown folder is made while the asset
        /// manager adds the resource, before the project adds its managed file.
        /// </summary>
        private void FindManagedFile()
        {
            this.managedFile = this.Project.ManagedFiles.GeometryEntries.FirstOrDefault(x => x.File.FullName == this.Resource.CurrentFullPath);
            if (this.managedFile == null)
            {
                throw new Exception("Unable to find managed file for Geometry Asset");
            }
        }

        #region Commands

        protected override void OnOpenCommand()
        {
            if (OnOpenCommand_CanExecute())
            {
                this.Open();
            }
        }
        protected override bool OnOpenCommand_CanExecute()
        {
            return this.Resource.Exists;
        }

        /// <summary>
        /// ulong.MaxValue means nothing is selected after opening; any other id is selected in the
        /// viewer under this resource's key.
        /// </summary>
        public void Open(ulong geomId = ulong.MaxValue)
        {
            if (this.Resource.Exists)
            {
                if (this.managedFile == null)
                    FindManagedFile();
                GeometryViewerInstance instance = null;
                IGeometryViewerService geomViewerService = this.ServiceProvider.GetService<IGeometryViewerService>();
                // Async updates are switched off only when the viewer is not yet open for this
                // file, so loading errors are collected before they are checked.
                if (!geomViewerService.IsOpen(this.Resource as ResourceFileEntry, GeometryViewer.OpenMode.PrimaryAndLinked))
                {
                    // disable async updates, otherwise errors may be lost
                    this.componentList.UpdateErrors = false;
                    this.componentList.Factory.EnableAsyncUpdates = false;

                    this.managedFile.DataManager.EnableAsyncUpdates = false;
                }
                instance = geomViewerService.Open(
                    this.Resource as ResourceFileEntry, GeometryViewer.OpenMode.PrimaryAndLinked, this.managedFile.DataManager);
                // Updates and error checking are switched back on after every open, whether or not
                // they were turned off.
                this.managedFile.DataManager.EnableAsyncUpdates = true;
                this.componentList.Factory.EnableAsyncUpdates = true;

                //allow for async updates again and check errors
                this.componentList.UpdateErrors = true;

                if (geomId != ulong.MaxValue && instance != null)
                {
                    instance.Select(new List<(int, ulong)> { (this.Resource.Key, geomId) });
                }
            }
            else
            {
                // Throws rather than reporting, so callers opening a missing file must handle the
                // exception.
                throw new FileNotFoundException(Lang.CM_EXC_RESOURCE_NOT_FOUND, this.Resource.CurrentFullPath);
            }
        }

        #endregion
    }
}
