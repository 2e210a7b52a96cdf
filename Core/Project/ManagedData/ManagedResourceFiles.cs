using GeometryViewer.IO;
using ParameterStructure.Assets;
using ParameterStructure.SitePlanner;
using SIMULTAN.DataExchange;
using System.IO;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// A resource file of the project whose content a data manager of the project works with (geometry, site planner
    /// and geo map files). The file is written by the tools that edit it; the project keeps track of where it is.
    /// </summary>
    public abstract class ManagedResourceFile<T> : ManagedFile<T> where T : class
    {
        /// <summary>
        /// The resource entry of the file
        /// </summary>
        public ResourceFileEntry Resource { get; }

        protected ManagedResourceFile(ManagedFileCollection owner, ResourceFileEntry resource, T dataManager)
            : base(owner, new FileInfo(resource.CurrentFullPath), dataManager)
        {
            this.Resource = resource;
        }

        /// <summary>
        /// Updates <see cref="ManagedFile.File"/> after the resource was renamed or moved
        /// </summary>
        /// <returns>The file before the update</returns>
        internal FileInfo UpdateFile()
        {
            var old = this.File;
            this.File = new FileInfo(this.Resource.CurrentFullPath);
            return old;
        }
    }

    /// <summary>
    /// A geometry file (extension simgeo) of the project. Its data manager is the communicator between the geometry and
    /// the components of the project.
    /// </summary>
    public class ManagedGeometryFile : ManagedResourceFile<ComponentGeometryExchange>
    {
        public ManagedGeometryFile(ManagedFileCollection owner, ResourceFileEntry resource, ComponentGeometryExchange dataManager)
            : base(owner, resource, dataManager) { }

        /// <summary>
        /// Writes the geometry model that is open for this file (the one in the model store of <see cref="ManagedFile{T}.DataManager"/>)
        /// into the file. Nothing is written when no model of the file is open.
        /// </summary>
        /// <exception cref="IOException">The file cannot be written</exception>
        /// <exception cref="GeometryViewer.Model.ModelInconsistentException">The model refers to geometry it does not contain</exception>
        internal void Save()
        {
            var store = this.DataManager.ModelStore;
            if (store != null && store.TryGetGeometryModel(this.File, out var model, false)
                && !SimGeoIO.Save(model, this.File, SimGeoIO.WriteMode.NoSaveModel))
                throw new IOException(string.Format("The geometry file \"{0}\" could not be written", this.File.FullName));
        }
    }

    /// <summary>
    /// A site planner file (extension spdxf) of the project
    /// </summary>
    public class ManagedSitePlannerFile : ManagedResourceFile<SitePlannerManager>
    {
        public ManagedSitePlannerFile(ManagedFileCollection owner, ResourceFileEntry resource, SitePlannerManager dataManager)
            : base(owner, resource, dataManager) { }
    }

    /// <summary>
    /// A geo map file (extension gmdxf) of the project
    /// </summary>
    public class ManagedGeoMapFile : ManagedResourceFile<SitePlannerManager>
    {
        public ManagedGeoMapFile(ManagedFileCollection owner, ResourceFileEntry resource, SitePlannerManager dataManager)
            : base(owner, resource, dataManager) { }
    }
}
