using ParameterStructure.Assets;
using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// Handler for the project events of a <see cref="SitePlannerManager"/>
    /// </summary>
    public delegate void SitePlannerProjectEventHandler(object sender, SitePlannerProject project);

    /// <summary>
    /// Manages the site planner projects and geo maps of a project: loads them from their files, keeps track of which
    /// ones are open, and saves them when they are closed.
    /// </summary>
    public class SitePlannerManager
    {
        /// <summary>
        /// The asset manager that resolves the resources referenced by the files
        /// </summary>
        public AssetManager AssetManager { get; }

        /// <summary>
        /// The value field manager that resolves the tables of value mappings
        /// </summary>
        public MultiValueFactory ValueFactory { get; }

        /// <summary>
        /// The registered site planner projects
        /// </summary>
        public ObservableCollection<SitePlannerProject> SitePlannerProjects { get; } = new ObservableCollection<SitePlannerProject>();

        /// <summary>
        /// The registered geo maps
        /// </summary>
        public ObservableCollection<GeoMap> GeoMaps { get; } = new ObservableCollection<GeoMap>();

        private HashSet<SitePlannerProject> openProjects = new HashSet<SitePlannerProject>();
        private HashSet<GeoMap> openMaps = new HashSet<GeoMap>();
        private HashSet<SitePlannerProject> loadedProjects = new HashSet<SitePlannerProject>();
        private HashSet<GeoMap> loadedMaps = new HashSet<GeoMap>();
        private ulong lastBuildingId = 0;

        /// <summary>
        /// Raised after a site planner project was opened
        /// </summary>
        public event SitePlannerProjectEventHandler SitePlannerProjectOpened;

        /// <summary>
        /// Raised before a site planner project is closed
        /// </summary>
        public event SitePlannerProjectEventHandler SitePlannerProjectClosing;

        /// <summary>
        /// Creates a new manager
        /// </summary>
        /// <param name="assetManager">The asset manager of the project, resolves the resources referenced by the files</param>
        /// <param name="valueFactory">The value field manager of the project, resolves the tables of value mappings</param>
        public SitePlannerManager(AssetManager assetManager, MultiValueFactory valueFactory)
        {
            this.AssetManager = assetManager;
            this.ValueFactory = valueFactory;
        }

        /// <summary>
        /// Forgets all projects and maps (without saving them)
        /// </summary>
        public void ClearRecord()
        {
            foreach (var project in this.openProjects.ToList())
                this.SitePlannerProjectClosing?.Invoke(this, project);
            this.openProjects.Clear();
            this.openMaps.Clear();
            this.loadedProjects.Clear();
            this.loadedMaps.Clear();
            this.SitePlannerProjects.Clear();
            this.GeoMaps.Clear();
            this.lastBuildingId = 0;
        }

        #region Buildings

        /// <summary>
        /// Returns an id that no building of a loaded project has
        /// </summary>
        public ulong GenerateUniqueBuildingID()
        {
            ulong max = this.SitePlannerProjects.SelectMany(p => p.Buildings).Select(b => b.ID).DefaultIfEmpty(0UL).Max();
            this.lastBuildingId = Math.Max(this.lastBuildingId, max) + 1;
            return this.lastBuildingId;
        }

        #endregion

        #region Open state

        /// <summary>
        /// True when the resource is an open site planner project or an open geo map
        /// </summary>
        public bool IsFileOpen(ResourceFileEntry file)
        {
            if (file == null)
                return false;
            var info = new FileInfo(file.CurrentFullPath);
            return this.IsSitePlannerFileOpen(info) || this.IsMapFileOpen(info);
        }

        /// <summary>
        /// True when the file is an open site planner project
        /// </summary>
        public bool IsSitePlannerFileOpen(FileInfo file)
        {
            return this.openProjects.Any(p => SamePath(p.SitePlannerFile, file));
        }

        /// <summary>
        /// True when the file is an open geo map
        /// </summary>
        public bool IsMapFileOpen(FileInfo file)
        {
            return this.openMaps.Any(m => SamePath(m.GeoMapFile, file));
        }

        #endregion

        #region Site planner projects

        /// <summary>
        /// Returns the site planner project stored in a file, loading it when it was not loaded before.
        /// An empty file gives an empty project.
        /// </summary>
        /// <param name="file">The file, a resource of the project</param>
        /// <exception cref="ArgumentException">When the file is no resource of the project</exception>
        public SitePlannerProject GetSitePlannerProjectByFile(FileInfo file)
        {
            var project = this.SitePlannerProjects.FirstOrDefault(p => SamePath(p.SitePlannerFile, file))
                ?? this.AddSitePlannerProject(this.FindResource(file));
            this.EnsureLoaded(project);
            return project;
        }

        /// <summary>
        /// Registers the site planner project stored in a resource file. The file is read when the project is first
        /// requested (<see cref="GetSitePlannerProjectByFile"/>) or opened; an empty or missing file gives an empty project.
        /// </summary>
        /// <param name="resource">The file</param>
        public SitePlannerProject AddSitePlannerProject(ResourceFileEntry resource)
        {
            var project = this.SitePlannerProjects.FirstOrDefault(p => p.SitePlannerFile == resource);
            if (project != null)
                return project;

            project = new SitePlannerProject(resource);
            this.SitePlannerProjects.Add(project);
            return project;
        }

        private void EnsureLoaded(SitePlannerProject project)
        {
            if (!this.loadedProjects.Add(project))
                return;
            if (project.SitePlannerFile.Exists)
                SitePlannerFileIO.LoadProject(project, File.ReadAllText(project.SitePlannerFile.CurrentFullPath), this.AssetManager, this.ValueFactory);

            ulong max = project.Buildings.Select(b => b.ID).DefaultIfEmpty(0UL).Max();
            this.lastBuildingId = Math.Max(this.lastBuildingId, max);
        }

        /// <summary>
        /// Forgets the site planner project stored in a resource file (without saving it), e.g. after the file was deleted
        /// </summary>
        /// <param name="resource">The file</param>
        /// <returns>True when the project was registered</returns>
        public bool RemoveSitePlannerProject(ResourceFileEntry resource)
        {
            var project = this.SitePlannerProjects.FirstOrDefault(p => p.SitePlannerFile == resource);
            if (project == null)
                return false;
            if (this.openProjects.Contains(project))
            {
                this.SitePlannerProjectClosing?.Invoke(this, project);
                this.openProjects.Remove(project);
            }
            this.loadedProjects.Remove(project);
            return this.SitePlannerProjects.Remove(project);
        }

        /// <summary>
        /// Marks a project as open
        /// </summary>
        public void OpenSitePlannerProject(SitePlannerProject project)
        {
            if (!this.SitePlannerProjects.Contains(project))
                this.SitePlannerProjects.Add(project);
            this.EnsureLoaded(project);
            if (this.openProjects.Add(project))
                this.SitePlannerProjectOpened?.Invoke(this, project);
        }

        /// <summary>
        /// Saves a project to its file and marks it as closed
        /// </summary>
        public void CloseSitePlannerProject(SitePlannerProject project)
        {
            if (!this.openProjects.Contains(project))
                return;
            this.SitePlannerProjectClosing?.Invoke(this, project);
            this.SaveSitePlannerProject(project);
            this.openProjects.Remove(project);
        }

        /// <summary>
        /// Writes a project to its file
        /// </summary>
        public void SaveSitePlannerProject(SitePlannerProject project)
        {
            File.WriteAllText(project.SitePlannerFile.CurrentFullPath, SitePlannerFileIO.SaveProject(project));
        }

        #endregion

        #region Geo maps

        /// <summary>
        /// Returns the geo map stored in a file, loading it when it was not loaded before. An empty file gives a map without image.
        /// </summary>
        /// <param name="file">The file, a resource of the project</param>
        /// <exception cref="ArgumentException">When the file is no resource of the project</exception>
        public GeoMap GetGeoMapByFile(FileInfo file)
        {
            var map = this.GeoMaps.FirstOrDefault(m => SamePath(m.GeoMapFile, file))
                ?? this.AddGeoMap(this.FindResource(file));
            this.EnsureLoaded(map);
            return map;
        }

        /// <summary>
        /// Registers the geo map stored in a resource file. The file is read when the map is first requested
        /// (<see cref="GetGeoMapByFile"/>) or opened; an empty or missing file gives a map without image.
        /// </summary>
        /// <param name="resource">The file</param>
        public GeoMap AddGeoMap(ResourceFileEntry resource)
        {
            var map = this.GeoMaps.FirstOrDefault(m => m.GeoMapFile == resource);
            if (map != null)
                return map;

            map = new GeoMap(resource);
            this.GeoMaps.Add(map);
            return map;
        }

        private void EnsureLoaded(GeoMap map)
        {
            if (this.loadedMaps.Add(map) && map.GeoMapFile.Exists)
                SitePlannerFileIO.LoadGeoMap(map, File.ReadAllText(map.GeoMapFile.CurrentFullPath), this.AssetManager);
        }

        /// <summary>
        /// Forgets the geo map stored in a resource file (without saving it)
        /// </summary>
        /// <param name="resource">The file</param>
        /// <returns>True when the map was registered</returns>
        public bool RemoveGeoMap(ResourceFileEntry resource)
        {
            var map = this.GeoMaps.FirstOrDefault(m => m.GeoMapFile == resource);
            if (map == null)
                return false;
            this.openMaps.Remove(map);
            this.loadedMaps.Remove(map);
            return this.GeoMaps.Remove(map);
        }

        /// <summary>
        /// Marks a geo map as open
        /// </summary>
        public void OpenSitePlannerMap(GeoMap map)
        {
            if (!this.GeoMaps.Contains(map))
                this.GeoMaps.Add(map);
            this.EnsureLoaded(map);
            this.openMaps.Add(map);
        }

        /// <summary>
        /// Saves a geo map to its file and marks it as closed
        /// </summary>
        public void CloseSitePlannerMap(GeoMap map)
        {
            if (this.openMaps.Remove(map))
                this.SaveGeoMap(map);
        }

        /// <summary>
        /// Writes a geo map to its file
        /// </summary>
        public void SaveGeoMap(GeoMap map)
        {
            File.WriteAllText(map.GeoMapFile.CurrentFullPath, SitePlannerFileIO.SaveGeoMap(map));
        }

        #endregion

        private ResourceFileEntry FindResource(FileInfo file)
        {
            if (this.AssetManager == null)
                throw new InvalidOperationException("The site planner manager has no asset manager");
            var resource = this.AssetManager.GetAllResources().OfType<ResourceFileEntry>().FirstOrDefault(r => SamePath(r, file));
            if (resource == null)
                throw new ArgumentException("The file is no resource of the project", nameof(file));
            return resource;
        }

        private static bool SamePath(ResourceFileEntry resource, FileInfo file)
        {
            return resource != null && file != null && ResourcePathCollection.SamePath(resource.CurrentFullPath, file.FullName);
        }
    }
}
