using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Project;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.Project.ManagedData;
using static SIMULTAN.Project.Project;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Project.Services;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SIMULTAN.Project.ProjectLoaders
{
    /// <summary>
    /// Loads and saves compact projects: project files that are zip archives of the managed files of the project
    /// (meta data, users, components, value fields, Excel tools, parameter library, public paths) and its contained
    /// resources (geometry, site planner, geo map and any other files, in their folders).
    /// While a project is loaded, its file is unpacked into a hidden folder next to it (see <see cref="FileUtils"/>).
    /// A folder left behind by a crashed session is found when the project is loaded again and handed to
    /// <see cref="ProjectRecovery"/>. The folders of projects loaded right now, by this or another running program, are no
    /// leftovers: while a project is loaded, a hidden lock file beside its folder is held open.
    /// </summary>
    public class ZipProjectIO : IProjectLoader
    {
        private readonly IServiceProvider services;

        /// <summary>
        /// The folders the loaded projects (of every loader in this program) are unpacked to, with their held lock files
        /// </summary>
        private static readonly Dictionary<string, FileStream> loadedFolders = new Dictionary<string, FileStream>();

        /// <summary>
        /// Creates a new <see cref="ZipProjectIO"/>
        /// </summary>
        /// <param name="services">The services of the program; the <see cref="IAuthenticationService"/> is taken from there.
        /// May be null when no user has to log in interactively.</param>
        public ZipProjectIO(IServiceProvider services)
        {
            this.services = services;
        }

        #region Creating

        /// <inheritdoc />
        public void NewProject(FileInfo projectFile, string tempFolder, ProjectDataManager dataManager, byte[] encryptionKey, User administrator)
        {
            this.SaveAsProject(projectFile, Enumerable.Empty<Component>(), Enumerable.Empty<MultiValue>(), Enumerable.Empty<FileInfo>(),
                dataManager, encryptionKey, administrator, tempFolder);
        }

        /// <inheritdoc />
        public void SaveAsProject(FileInfo projectFile, IEnumerable<Component> components, IEnumerable<MultiValue> valueFields, IEnumerable<FileInfo> resources,
            ProjectDataManager dataManager, byte[] encryptionKey, User administrator)
        {
            this.SaveAsProject(projectFile, components, valueFields, resources, dataManager, encryptionKey, administrator, Path.GetTempPath());
        }

        private void SaveAsProject(FileInfo projectFile, IEnumerable<Component> components, IEnumerable<MultiValue> valueFields, IEnumerable<FileInfo> resources,
            ProjectDataManager dataManager, byte[] encryptionKey, User administrator, string tempFolder)
        {
            if (projectFile == null) throw new ArgumentNullException(nameof(projectFile));
            if (dataManager == null) throw new ArgumentNullException(nameof(dataManager));
            if (encryptionKey == null) throw new ArgumentNullException(nameof(encryptionKey));
            if (administrator == null) throw new ArgumentNullException(nameof(administrator));

            var folder = new DirectoryInfo(Path.Combine(tempFolder ?? Path.GetTempPath(), "SIMULTAN_" + Guid.NewGuid().ToString("N")));
            folder.Create();
            try
            {
                var managed = new ManagedFileCollection(folder, dataManager, new HierarchicProjectMetaData(Guid.NewGuid()),
                    ManagedPublicPathsFile.FileNameFor(projectFile));
                dataManager.AssetManager.WorkingDirectory = folder;
                dataManager.UsersManager.Users.Add(administrator);
                managed.UsersEntry.EncryptionKey = encryptionKey;

                foreach (var resource in resources ?? Enumerable.Empty<FileInfo>())
                {
                    var target = new FileInfo(Path.Combine(folder.FullName, resource.Name));
                    if (target.Exists || managed.IsManagedFileName(target.Name))
                        target = FileUtils.CreateUniqueFileCopyPath(folder, new FileInfo(Path.Combine(folder.FullName, "Resource_" + resource.Name)));
                    File.Copy(resource.FullName, target.FullName);
                    dataManager.AssetManager.AddContainedResourceFile(target, null, administrator.Role);
                }

                managed.MetaDataEntry.Save();
                managed.PublicPathsEntry.Save();
                managed.UsersEntry.Save();
                managed.ExcelToolEntry.Save();
                managed.ParameterLibraryEntry.Save();

                var componentList = (components ?? Enumerable.Empty<Component>()).ToList();
                var valueList = (valueFields ?? Enumerable.Empty<MultiValue>()).ToList();
                ValueFieldFileIO.Save(managed.ValueEntry.File, valueList);
                ComponentFileIO.Save(managed.ComponentEntry.File, componentList, Enumerable.Empty<FlowNetwork>());

                var publicComponents = componentList.Where(x => x.Visibility == ComponentVisibility.Public).ToList();
                var publicValues = MultiValueFactory.GetUsedValueFields(publicComponents);
                ValueFieldFileIO.Save(managed.ValueEntry.PublicFile, valueList.Where(x => publicValues.Contains(x)));
                ComponentFileIO.Save(managed.ComponentEntry.PublicFile, publicComponents, Enumerable.Empty<FlowNetwork>());

                Pack(projectFile, folder);
            }
            finally
            {
                dataManager.Reset();
                ManagedFileCollection.DeleteFolder(folder);
            }
            projectFile.Refresh();
        }

        #endregion

        #region Loading

        /// <inheritdoc />
        /// <exception cref="ProjectIOException">The file does not exist (<see cref="ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN"/>),
        /// cannot be read or is no project file (<see cref="ProjectErrCode.ERR_ON_FILE_OPEN"/>)</exception>
        public HierarchicalProject Load(FileInfo projectFile, ProjectDataManager dataManager)
        {
            if (projectFile == null) throw new ArgumentNullException(nameof(projectFile));
            if (dataManager == null) throw new ArgumentNullException(nameof(dataManager));

            projectFile.Refresh();
            if (!projectFile.Exists)
                throw new ProjectIOException(projectFile.FullName, "The project file does not exist", ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, false, null);
            CheckIsProjectFile(projectFile);

            DirectoryInfo folder;
            List<DirectoryInfo> leftovers;
            FileStream folderLock;
            try
            {
                (folder, leftovers) = FileUtils.CreateUnpackingDirectoryWRecovery(projectFile);
                folderLock = LockFolder(folder);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(projectFile.DirectoryName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
            leftovers.RemoveAll(IsLoaded);
            if (leftovers.Count > 0)
                this.Recover(leftovers);

            try
            {
                ZipUtils.ExtractArchive(projectFile, folder);
                var publicPaths = ManagedFileCollection.FindPublicPathsName(folder) ?? ManagedPublicPathsFile.FileNameFor(projectFile);
                var managed = new ManagedFileCollection(folder, dataManager, new HierarchicProjectMetaData(Guid.Empty), publicPaths);
                var project = new CompactProject(projectFile, folder, dataManager, managed);

                ProjectDataExtractor.ExtractPostLoad(project);
                project.IsLoaded = true;
                lock (loadedFolders)
                    loadedFolders.Add(folder.FullName, folderLock);
                return project;
            }
            catch (Exception e)
            {
                dataManager.Reset();
                try
                {
                    ManagedFileCollection.DeleteFolder(folder);
                }
                catch (Exception) { }
                folderLock.Dispose();

                if (e is ProjectIOException)
                    throw;
                if (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
                    throw new ProjectIOException(projectFile.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
                throw;
            }
        }

        /// <inheritdoc />
        public bool AuthenticateUserAfterLoading(HierarchicalProject project, ProjectDataManager dataManager, byte[] encryptionKey)
        {
            this.ReadUsers(project, encryptionKey);

            var authentication = this.services?.GetService(typeof(IAuthenticationService)) as IAuthenticationService;
            if (authentication == null)
                return false;

            var user = authentication.Authenticate(dataManager.UsersManager, (project as CompactProject)?.ProjectFile);
            if (user == null || !dataManager.UsersManager.Users.Contains(user))
                return false;

            this.OnAuthenticated(project);
            return true;
        }

        /// <inheritdoc />
        public User AuthenticateUserAfterLoading(HierarchicalProject project, ProjectDataManager dataManager, User user, byte[] encryptionKey)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            this.ReadUsers(project, encryptionKey);

            var projectUser = dataManager.UsersManager.Users.FirstOrDefault(x => x.Id == user.Id);
            if (projectUser == null || !dataManager.UsersManager.Authenticate(projectUser, user.PasswordHash, true))
                return null;

            this.OnAuthenticated(project);
            return projectUser;
        }

        /// <inheritdoc />
        public void OpenAfterAuthentication(HierarchicalProject project, ProjectDataManager dataManager, int childProjectDepth)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (!project.IsAuthenticated)
                throw new InvalidOperationException("A user has to log in before the project can be opened");
            if (project.IsOpened)
                return;

            ProjectDataExtractor.ExtractPostOpen(project, project.ManagedFiles.Displayables, false);
            project.IsOpened = true;
            project.LoadChildProjects(childProjectDepth);
            IEnumerable<HierarchicalProject> all(HierarchicalProject p) => p.Children.SelectMany(c => all(c).Prepend(c));
            foreach (var r in project.AllProjectDataManagers.ComponentAndNetworkManager.GetAllComponents().SelectMany(x => x.ReferencedComponents)
                .Where(x => x.Reference == null && x.Location == ParameterStructure.Referencing.ReferenceLocation.OTHER_PROJECT).ToList())
            {
                var target = all(project).FirstOrDefault(x => x.GlobalID == r.ReferenceGlobalId)?.AllProjectDataManagers.ComponentAndNetworkManager.GetByID(r.ReferenceLocalId);
                if (target != null)
                    r.RestoreReference(target);
            }
            project.ContainsUnsavedChanges = false;
        }

        #endregion

        #region Saving

        /// <inheritdoc />
        /// <exception cref="ProjectIOException">The project file cannot be written (<see cref="ProjectErrCode.ERR_ON_FILE_OPEN"/>)</exception>
        public void Save(HierarchicalProject project, bool userDefinedVisibilityOn)
        {
            CheckOpen(project);

            project.ManagedFiles.SaveAll();
            if (project is CompactProject compact)
                Pack(compact.ProjectFile, project.ProjectUnpackFolder);

            ProjectDataLoader.SetDisplayablesFrom(project.ManagedFiles.Displayables, project.AllProjectDataManagers.ComponentAndNetworkManager,
                userDefinedVisibilityOn, project.AllProjectDataManagers.ValueManager, null);
            project.ContainsUnsavedChanges = false;
        }

        /// <inheritdoc />
        /// <exception cref="ProjectIOException">The target cannot be written (<see cref="ProjectErrCode.ERR_ON_FILE_OPEN"/>)</exception>
        public void SaveAs(HierarchicalProject project, FileInfo target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            CheckOpen(project);

            // The child projects' paths are written relative to the target's folder, and kept for this project
            var children = project.ManagedFiles.MetaDataEntry.DataManager.ChildProjects;
            var kept = children.ToList();
            try
            {
                foreach (var c in kept)
                    children[c.Key] = FileSystemNavigation.GetRelativePath(target.DirectoryName, Path.Combine(project.ReferenceFolder.FullName, c.Value));
                project.ManagedFiles.SaveAll();
                Pack(target, project.ProjectUnpackFolder);
            }
            finally
            {
                foreach (var c in kept)
                    children[c.Key] = c.Value;
            }
        }

        #endregion

        #region Closing

        /// <inheritdoc />
        public void Close(HierarchicalProject project, bool userDefinedVisibilityOn, bool unloadingFollows)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (!project.IsOpened)
                return;

            project.UnloadChildProjects();
            ProjectDataExtractor.AdaptPostClose(project, project.ManagedFiles.Displayables, userDefinedVisibilityOn, unloadingFollows);
            project.IsOpened = false;
            project.IsAuthenticated = false;
        }

        /// <inheritdoc />
        /// <exception cref="ProjectIOMultiException">Files of the project's folder cannot be deleted</exception>
        /// <exception cref="ProjectIOException">The project's folder cannot be deleted</exception>
        public void Unload(HierarchicalProject project)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (!project.IsLoaded)
                return;
            if (project.IsOpened)
                this.Close(project, false, true);

            project.UnloadChildProjects();
            project.IsLoaded = false;
            try
            {
                ProjectDataExtractor.DeletePostUnload(project, project.ManagedFiles.Displayables);
            }
            finally
            {
                lock (loadedFolders)
                {
                    if (loadedFolders.TryGetValue(project.ProjectUnpackFolder.FullName, out var folderLock))
                        folderLock.Dispose();
                    loadedFolders.Remove(project.ProjectUnpackFolder.FullName);
                }
            }
        }

        #endregion

        #region Helpers

        private void ReadUsers(HierarchicalProject project, byte[] encryptionKey)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (encryptionKey == null) throw new ArgumentNullException(nameof(encryptionKey));
            if (!project.IsLoaded)
                throw new InvalidOperationException("The project is not loaded");

            project.ManagedFiles.UsersEntry.EncryptionKey = encryptionKey;
            ProjectDataExtractor.ExtractUsersPreAuthenticate(project, project.ManagedFiles.Displayables);
        }

        private void OnAuthenticated(HierarchicalProject project)
        {
            project.IsAuthenticated = true;
            ProjectDataExtractor.DeletePostAuthenticate(project, project.ManagedFiles.Displayables);
        }

        private void Recover(List<DirectoryInfo> leftovers)
        {
            var (crashSite, causes) = ProjectRecovery.ExtractRecoveryInfo(leftovers);
            if (crashSite != null && causes.Count > 0)
                ProjectRecovery.AttemptRecovery(crashSite, causes);
        }

        /// <summary>
        /// Creates and holds the lock file of a project's folder; it is deleted when it is let go
        /// </summary>
        private static FileStream LockFolder(DirectoryInfo folder)
        {
            var folderLock = new FileStream(folder.FullName + LockFileSuffix, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
            File.SetAttributes(folderLock.Name, FileAttributes.Hidden);
            return folderLock;
        }

        /// <summary>
        /// Whether a project is loaded from the folder, by this or another running program: its lock file is held.
        /// A lock file left behind by a crashed session is deleted.
        /// </summary>
        private static bool IsLoaded(DirectoryInfo folder)
        {
            var lockFile = new FileInfo(folder.FullName + LockFileSuffix);
            if (FileSystemNavigation.IsFileLocked(lockFile))
                return true;
            lockFile.Delete();
            return false;
        }

        /// <summary>
        /// The lock file of a project's folder is named after the folder with this suffix
        /// </summary>
        private const string LockFileSuffix = ".lock";

        private static void CheckOpen(HierarchicalProject project)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (!project.IsOpened)
                throw new InvalidOperationException("Only an open project can be saved");
        }

        /// <summary>
        /// Checks that a file is a zip archive with a project's meta data file
        /// </summary>
        /// <exception cref="ProjectIOException">The file cannot be read or is no project file</exception>
        internal static void CheckIsProjectFile(FileInfo projectFile)
        {
            List<string> entries;
            try
            {
                entries = ZipUtils.GetFileEntryNames(projectFile);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                throw new ProjectIOException(projectFile.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }

            if (!entries.Any(x => string.Equals(x, ManagedFileCollection.MetaDataFileName, StringComparison.InvariantCultureIgnoreCase)))
                throw new ProjectIOException(projectFile.FullName, "The file is no project file", ProjectErrCode.ERR_ON_FILE_OPEN, false, null);
        }

        /// <summary>
        /// Packs the project folder into the project file. The error log of a crashed session is left out.
        /// </summary>
        /// <exception cref="ProjectIOException">The file cannot be written</exception>
        private static void Pack(FileInfo projectFile, DirectoryInfo folder)
        {
            try
            {
                ZipUtils.CreateArchiveFromFolder(projectFile, folder,
                    x => string.Equals(x.Name, ExceptionToFileWriter.ErrorLogFileName, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(projectFile.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        #endregion
    }
}
