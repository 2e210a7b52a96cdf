using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.DXF;
using ParameterStructure.Project;
using ParameterStructure.Referencing;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// The managed files of a project in the folder it is unpacked to, and the steps that move their content into the
    /// data managers and back while the project is loaded, authenticated, opened, saved, closed and unloaded.
    /// 
    /// Loading reads the meta data (with the resources), the public paths and the public components and value fields.
    /// Authentication reads the users. Opening replaces the public data by all components, networks, value fields,
    /// Excel tools and the parameter library, and registers the geometry and site planner files among the resources.
    /// </summary>
    public class ManagedFileCollection
    {
        /// <summary>Extension of the file holding all components and networks</summary>
        public const string FILE_EXT_COMPONENTS = "codxf";
        /// <summary>Extension of the file holding all value fields</summary>
        public const string FILE_EXT_MULTIVALUES = "mvdxf";
        /// <summary>Extension of the Excel tool file</summary>
        public const string FILE_EXT_EXCEL_TOOLS = "etdxf";
        /// <summary>Extension of the parameter library file</summary>
        public const string FILE_EXT_PARAMETERS = "padxf";
        /// <summary>Extension of geometry files</summary>
        public const string FILE_EXT_GEOMETRY = "simgeo";
        /// <summary>Extension of site planner files</summary>
        public const string FILE_EXT_SITEPLANNER = "spdxf";
        /// <summary>Extension of geo map files</summary>
        public const string FILE_EXT_GEOMAP = "gmdxf";

        private const string MetaDataName = "Project";
        private const string UsersName = "Users";
        private const string ComponentsName = "Components";
        private const string ValuesName = "MultiValues";
        private const string ExcelToolsName = "ExcelTools";
        private const string ParametersName = "ParameterLibrary";

        private readonly List<ManagedGeometryFile> geometryEntries = new List<ManagedGeometryFile>();
        private readonly List<ManagedSitePlannerFile> sitePlannerEntries = new List<ManagedSitePlannerFile>();
        private readonly List<ManagedGeoMapFile> geoMapEntries = new List<ManagedGeoMapFile>();

        /// <summary>
        /// The folder the project is unpacked to
        /// </summary>
        public DirectoryInfo Folder { get; }

        /// <summary>
        /// The data managers the content of the files goes to
        /// </summary>
        public ProjectDataManager DataManagers { get; }

        /// <summary>
        /// The meta data file
        /// </summary>
        public ManagedMetaData MetaDataEntry { get; }
        /// <summary>
        /// The file with the folders of the linked resources
        /// </summary>
        public ManagedPublicPathsFile PublicPathsEntry { get; }
        /// <summary>
        /// The user file
        /// </summary>
        public ManagedUserFile UsersEntry { get; }
        /// <summary>
        /// The component files
        /// </summary>
        public ManagedComponentFile ComponentEntry { get; }
        /// <summary>
        /// The value field files
        /// </summary>
        public ManagedMultiValueFile ValueEntry { get; }
        /// <summary>
        /// The Excel tool file
        /// </summary>
        public ManagedExcelToolFile ExcelToolEntry { get; }
        /// <summary>
        /// The parameter library file
        /// </summary>
        public ManagedParameterLibraryFile ParameterLibraryEntry { get; }

        /// <summary>
        /// The geometry files among the resources (known while the project is open)
        /// </summary>
        public IEnumerable<ManagedGeometryFile> GeometryEntries => this.geometryEntries;
        /// <summary>
        /// The site planner files among the resources (known while the project is open)
        /// </summary>
        public IEnumerable<ManagedSitePlannerFile> SitePlannerEntries => this.sitePlannerEntries;
        /// <summary>
        /// The geo map files among the resources (known while the project is open)
        /// </summary>
        public IEnumerable<ManagedGeoMapFile> GeoMapEntries => this.geoMapEntries;

        /// <summary>
        /// The project these files belong to (the location the ids of its components refer to)
        /// </summary>
        internal IReferenceLocation Project { get; set; }

        /// <summary>
        /// True when the folder is the permanent home of the project's files (a distributed project's repository) and is
        /// kept when the project is unloaded
        /// </summary>
        internal bool KeepFolderOnUnload { get; set; }

        /// <summary>
        /// The data managers' content as lists for display, updated in every step
        /// </summary>
        internal ProjectData.ProjectData Displayables { get; set; }

        /// <summary>
        /// Creates the managed files of a project
        /// </summary>
        /// <param name="folder">The folder the project is unpacked to</param>
        /// <param name="dataManagers">The data managers of the project</param>
        /// <param name="metaData">The meta data of the project</param>
        /// <param name="publicPathsName">The file name of the public paths file</param>
        internal ManagedFileCollection(DirectoryInfo folder, ProjectDataManager dataManagers, HierarchicProjectMetaData metaData, string publicPathsName)
        {
            this.Folder = folder;
            this.DataManagers = dataManagers;

            this.MetaDataEntry = new ManagedMetaData(this, this.FileIn(MetaDataName, ParamStructFileExtensions.FILE_EXT_META), metaData);
            this.PublicPathsEntry = new ManagedPublicPathsFile(this, new FileInfo(Path.Combine(folder.FullName, publicPathsName)), dataManagers.AssetManager);
            this.UsersEntry = new ManagedUserFile(this, this.FileIn(UsersName, ParamStructFileExtensions.FILE_EXT_USERS), dataManagers.UsersManager);
            this.ComponentEntry = new ManagedComponentFile(this, this.FileIn(ComponentsName, FILE_EXT_COMPONENTS),
                this.FileIn(ComponentsName, ParamStructFileExtensions.FILE_EXT_COMPONENTS_PUBLIC), dataManagers.ComponentAndNetworkManager);
            this.ValueEntry = new ManagedMultiValueFile(this, this.FileIn(ValuesName, FILE_EXT_MULTIVALUES),
                this.FileIn(ValuesName, ParamStructFileExtensions.FILE_EXT_MULTIVALUES_PUBLIC), dataManagers.ValueManager);
            this.ExcelToolEntry = new ManagedExcelToolFile(this, this.FileIn(ExcelToolsName, FILE_EXT_EXCEL_TOOLS), dataManagers.ExcelToolMappingManager);
            this.ParameterLibraryEntry = new ManagedParameterLibraryFile(this, this.FileIn(ParametersName, FILE_EXT_PARAMETERS), dataManagers.ParameterLibraryManager);
        }

        /// <summary>
        /// Finds the public paths file in an unpacked project
        /// </summary>
        /// <param name="folder">The folder the project is unpacked to</param>
        /// <returns>The file name, or null when there is none</returns>
        internal static string FindPublicPathsName(DirectoryInfo folder)
        {
            var file = folder.GetFiles("*." + FileUtils.PUBLIC_PROJECT_PATHS_EXTENSION).FirstOrDefault();
            return file?.Name;
        }

        /// <summary>
        /// The name of the meta data file in an unpacked project
        /// </summary>
        internal static string MetaDataFileName => MetaDataName + "." + ParamStructFileExtensions.FILE_EXT_META;

        /// <summary>
        /// The extensions of all files the project writes itself (without leading '.')
        /// </summary>
        internal static IEnumerable<string> ProjectFileExtensions()
        {
            return ParamStructFileExtensions.GetAllManagedFileExtensions()
                .Concat(new[] { FILE_EXT_COMPONENTS, FILE_EXT_MULTIVALUES, FILE_EXT_EXCEL_TOOLS, FILE_EXT_PARAMETERS, FileUtils.PUBLIC_PROJECT_PATHS_EXTENSION })
                .Distinct();
        }

        /// <summary>
        /// True when a file in the top folder of the project has the name of one of the files the project writes itself
        /// </summary>
        /// <param name="name">The file name</param>
        internal bool IsManagedFileName(string name)
        {
            return this.DataFiles().Select(x => x.File.Name).Concat(new[] { this.ComponentEntry.PublicFile.Name, this.ValueEntry.PublicFile.Name })
                .Any(x => string.Equals(x, name, StringComparison.InvariantCultureIgnoreCase));
        }

        #region Saving

        /// <summary>
        /// Writes the data of all managers into their files, and the open geometry models into their geometry files
        /// </summary>
        internal void SaveAll()
        {
            foreach (var file in this.DataFiles())
                file.Save();
            foreach (var geometry in this.geometryEntries)
                geometry.Save();
            this.ComponentEntry.Save();
            this.ValueEntry.Save();
            var sitePlanner = this.DataManagers.SitePlannerManager;
            foreach (var project in sitePlanner.SitePlannerProjects.Where(x => sitePlanner.IsFileOpen(x.SitePlannerFile)))
                sitePlanner.SaveSitePlannerProject(project);
            foreach (var map in sitePlanner.GeoMaps.Where(x => sitePlanner.IsFileOpen(x.GeoMapFile)))
                sitePlanner.SaveGeoMap(map);
        }

        private IEnumerable<IManagedDataFile> DataFiles()
        {
            yield return this.MetaDataEntry;
            yield return this.PublicPathsEntry;
            yield return this.UsersEntry;
            yield return this.ExcelToolEntry;
            yield return this.ParameterLibraryEntry;
        }

        #endregion

        #region Project steps

        /// <summary>
        /// After the project was unpacked: reads the public paths, the meta data with the resources, and the public
        /// components and value fields
        /// </summary>
        internal ProjectData.ProjectData OnExtractPostLoad()
        {
            this.DataManagers.AssetManager.WorkingDirectory = this.Folder;
            if (this.PublicPathsEntry.File.Exists)
                this.PublicPathsEntry.Load();
            this.MetaDataEntry.Load();
            if (this.Project != null)
                this.DataManagers.ComponentAndNetworkManager.Location = this.Project;
            else
                this.DataManagers.ComponentAndNetworkManager.GlobalId = this.MetaDataEntry.DataManager.ProjectId;
            this.LoadPublicData();

            this.Displayables = ProjectDataLoader.ExtractPublicDisplayablesFrom(this.DataManagers.ComponentAndNetworkManager, this.DataManagers.ValueManager);
            this.Displayables.ProjectInfo = this.MetaDataEntry.DataManager;
            return this.Displayables;
        }

        /// <summary>
        /// Reads the users so that a user can log in
        /// </summary>
        internal void OnExtractUsersPreAuthenticate(ProjectData.ProjectData displayables)
        {
            this.UsersEntry.Load();
            if (displayables != null)
                displayables.UserList = this.DataManagers.UsersManager.Users.ToList();
        }

        /// <summary>
        /// After a user has logged in: removes the public data read at loading; opening reads all data instead
        /// </summary>
        internal void OnDeletePostAuthenticate(ProjectData.ProjectData displayables)
        {
            this.ClearComponentData();
            ProjectDataLoader.ResetComponentsNetworksAndValues(displayables);
        }

        /// <summary>
        /// Reads all components, networks, value fields, Excel tools and the parameter library, and registers the
        /// geometry and site planner files among the resources
        /// </summary>
        internal void OnExtractPostOpen(ProjectData.ProjectData displayables, bool userDefinedVisibilityOn)
        {
            this.ClearComponentData();
            if (this.ValueEntry.File.Exists)
                this.ValueEntry.Load();
            if (this.ComponentEntry.File.Exists)
                this.ComponentEntry.Load();
            if (this.ExcelToolEntry.File.Exists)
                this.ExcelToolEntry.Load();
            if (this.ParameterLibraryEntry.File.Exists)
                this.ParameterLibraryEntry.Load();
            this.SyncResourceFiles();

            if (displayables != null)
            {
                displayables.ApplyUserDefinedVisibilityToComponents = userDefinedVisibilityOn;
                ProjectDataLoader.SetDisplayablesFrom(displayables, this.DataManagers.ComponentAndNetworkManager, userDefinedVisibilityOn, this.DataManagers.ValueManager, null);
            }
        }

        /// <summary>
        /// After the project was closed: removes the data read at opening. When the project stays loaded, the public data
        /// is read again.
        /// </summary>
        internal void OnAdaptPostClose(ProjectData.ProjectData displayables, bool userDefinedVisibilityOn, bool unloadingFollows)
        {
            this.ClearComponentData();
            this.ClearResourceFiles();

            if (unloadingFollows)
            {
                ProjectDataLoader.ResetComponentsNetworksAndValues(displayables);
            }
            else
            {
                this.LoadPublicData();
                if (displayables != null)
                {
                    displayables.ApplyUserDefinedVisibilityToComponents = userDefinedVisibilityOn;
                    ProjectDataLoader.SetDisplayablesFrom(displayables, this.DataManagers.ComponentAndNetworkManager, userDefinedVisibilityOn, this.DataManagers.ValueManager, null);
                }
            }
        }

        /// <summary>
        /// Removes all data of the project from the data managers (users and login included) and deletes the folder the
        /// project was unpacked to (unless it is kept, see <see cref="KeepFolderOnUnload"/>)
        /// </summary>
        /// <exception cref="ProjectIOMultiException">Files could not be deleted (e.g. because another program holds them)</exception>
        /// <exception cref="ProjectIOException">The folder could not be deleted</exception>
        internal void OnDeletePostUnload(ProjectData.ProjectData displayables)
        {
            this.ClearResourceFiles();
            this.ClearComponentData();
            var users = this.DataManagers.UsersManager;
            users.CurrentUser = null;
            users.EncryptionKey = null;
            users.Users.Clear();
            if (this.DataManagers.ComponentAndNetworkManager.Location == this.Project)
                this.DataManagers.ComponentAndNetworkManager.Location = null;
            this.DataManagers.AssetManager.Clear();
            this.DataManagers.AssetManager.WorkingDirectory = null;
            if (displayables != null)
            {
                ProjectDataLoader.ResetComponentsNetworksAndValues(displayables);
                displayables.UserList = null;
            }

            if (!this.KeepFolderOnUnload)
                DeleteFolder(this.Folder);
        }

        /// <summary>
        /// Deletes a folder with all files in it
        /// </summary>
        /// <exception cref="ProjectIOMultiException">Files could not be deleted</exception>
        /// <exception cref="ProjectIOException">The folder could not be deleted</exception>
        internal static void DeleteFolder(DirectoryInfo folder)
        {
            folder.Refresh();
            if (!folder.Exists)
                return;

            foreach (var file in FileUtils.GetFilesRecursive(folder).Where(x => x.IsReadOnly))
                file.IsReadOnly = false;
            FileUtils.DeleteFilesSkipIn(folder, Enumerable.Empty<string>());
            try
            {
                folder.Attributes = FileAttributes.Directory;
                Directory.Delete(folder.FullName, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(folder.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_DELETE, false, e);
            }
        }

        #endregion

        #region Resource files

        /// <summary>
        /// Brings the geometry, site planner and geo map entries in line with the resources of the project
        /// </summary>
        internal void SyncResourceFiles()
        {
            var files = this.DataManagers.AssetManager.GetAllResources().OfType<ResourceFileEntry>().ToList();

            foreach (var gone in this.geometryEntries.Where(x => !files.Contains(x.Resource)).ToList())
                this.geometryEntries.Remove(gone);
            foreach (var gone in this.sitePlannerEntries.Where(x => !files.Contains(x.Resource)).ToList())
            {
                this.sitePlannerEntries.Remove(gone);
                gone.DataManager.RemoveSitePlannerProject(gone.Resource);
            }
            foreach (var gone in this.geoMapEntries.Where(x => !files.Contains(x.Resource)).ToList())
            {
                this.geoMapEntries.Remove(gone);
                gone.DataManager.RemoveGeoMap(gone.Resource);
            }

            foreach (var file in files)
            {
                var extension = file.Extension.TrimStart('.');
                if (string.Equals(extension, FILE_EXT_GEOMETRY, StringComparison.InvariantCultureIgnoreCase))
                {
                    var entry = this.geometryEntries.FirstOrDefault(x => x.Resource == file);
                    if (entry == null)
                        this.geometryEntries.Add(new ManagedGeometryFile(this, file, this.DataManagers.GeometryCommunicator));
                    else
                        this.OnGeometryFileMoved(entry);
                }
                else if (string.Equals(extension, FILE_EXT_SITEPLANNER, StringComparison.InvariantCultureIgnoreCase))
                {
                    var entry = this.sitePlannerEntries.FirstOrDefault(x => x.Resource == file);
                    if (entry == null)
                    {
                        this.sitePlannerEntries.Add(new ManagedSitePlannerFile(this, file, this.DataManagers.SitePlannerManager));
                        this.DataManagers.SitePlannerManager.AddSitePlannerProject(file);
                    }
                    else
                        entry.UpdateFile();
                }
                else if (string.Equals(extension, FILE_EXT_GEOMAP, StringComparison.InvariantCultureIgnoreCase))
                {
                    var entry = this.geoMapEntries.FirstOrDefault(x => x.Resource == file);
                    if (entry == null)
                    {
                        this.geoMapEntries.Add(new ManagedGeoMapFile(this, file, this.DataManagers.SitePlannerManager));
                        this.DataManagers.SitePlannerManager.AddGeoMap(file);
                    }
                    else
                        entry.UpdateFile();
                }
            }
        }

        private void OnGeometryFileMoved(ManagedGeometryFile entry)
        {
            var old = entry.UpdateFile();
            if (!string.Equals(old.FullName, entry.File.FullName, StringComparison.InvariantCulture))
                entry.DataManager.ModelStore?.FileRenamed(old, entry.File);
        }

        private void ClearResourceFiles()
        {
            foreach (var entry in this.sitePlannerEntries)
                entry.DataManager.RemoveSitePlannerProject(entry.Resource);
            foreach (var entry in this.geoMapEntries)
                entry.DataManager.RemoveGeoMap(entry.Resource);
            this.geometryEntries.Clear();
            this.sitePlannerEntries.Clear();
            this.geoMapEntries.Clear();
        }

        #endregion

        private void LoadPublicData()
        {
            this.ValueEntry.LoadPublic();
            this.ComponentEntry.LoadPublic();
        }

        /// <summary>
        /// Removes components, networks, value fields, Excel tools and parameters. The resources stay (the factory's own
        /// <see cref="ComponentFactory.ClearRecord"/> would clear them too).
        /// </summary>
        private void ClearComponentData()
        {
            var factory = this.DataManagers.ComponentAndNetworkManager;
            foreach (var component in factory.ComponentRecord.ToList())
                factory.ComponentRecord.Remove(component);
            foreach (var network in factory.NetworkRecord.ToList())
                factory.NetworkRecord.Remove(network);
            this.DataManagers.ValueManager.ClearRecord();
            this.DataManagers.ExcelToolMappingManager.ClearRecord();
            this.DataManagers.ParameterLibraryManager.ClearRecord();
        }

        private FileInfo FileIn(string name, string extension)
        {
            return new FileInfo(Path.Combine(this.Folder.FullName, name + "." + extension));
        }
    }
}
