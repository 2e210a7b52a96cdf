using ParameterStructure.Component;
using ParameterStructure.Project;
using ParameterStructure.Users;
using SIMULTAN.Project.ManagedData;
using static SIMULTAN.Project.Project;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Project.Services;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace SIMULTAN.Project.ProjectLoaders
{
    /// <summary>
    /// Creates distributed projects: local folders that mirror a project on a server. A local folder is a repository when
    /// it holds the repository file (<see cref="RepositoryFileName"/>) with the address of the server. Fetching
    /// (<see cref="Pull"/>) downloads the project file from that address over HTTP and unpacks it into the folder.
    /// </summary>
    public static class DistributedProjectIO
    {
        /// <summary>
        /// The name of the file that marks a folder as repository of a distributed project
        /// </summary>
        public const string RepositoryFileName = ".simrepository";

        /// <summary>
        /// Checks whether a folder is the repository of a distributed project
        /// </summary>
        /// <param name="uri">The address of the project on the server, null when the folder is no repository</param>
        public static bool IsValidRepository(DirectoryInfo folder, out string uri)
        {
            uri = null;
            if (folder == null || !folder.Exists)
                return false;

            var file = new FileInfo(Path.Combine(folder.FullName, RepositoryFileName));
            if (!file.Exists)
                return false;

            try
            {
                var root = XDocument.Load(file.FullName).Root;
                var address = root?.Attribute("Uri")?.Value;
                if (root == null || root.Name.LocalName != "Repository" || !Uri.IsWellFormedUriString(address, UriKind.Absolute))
                    return false;
                uri = address;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new repository in an empty (or missing) folder and fetches the project from the server. The user is
        /// asked for the credentials of the server through the <see cref="IDistributedServerLoginService"/>.
        /// </summary>
        /// <param name="remote">The address of the project on the server</param>
        /// <param name="services">The services of the program</param>
        /// <returns>The project (not loaded)</returns>
        /// <exception cref="OperationCanceledException">The user cancelled the login</exception>
        /// <exception cref="WebException">The server could not be reached or refused the request</exception>
        public static DistributedProject CreateProject(Uri remote, DirectoryInfo localFolder, IServiceProvider services)
        {
            if (remote == null) throw new ArgumentNullException(nameof(remote));
            if (localFolder == null) throw new ArgumentNullException(nameof(localFolder));
            localFolder.Refresh();
            if (localFolder.Exists && localFolder.EnumerateFileSystemInfos().Any())
                throw new ArgumentException("The folder for a new repository has to be empty", nameof(localFolder));

            var credentials = Login(services, remote);

            localFolder.Create();
            WriteRepositoryFile(localFolder, remote, null);

            var project = CreateProject(localFolder);
            (project.Username, project.Password, project.StoreCredentials) = credentials;

            Fetch(project);
            return project;
        }

        /// <summary>
        /// Creates the project of an existing repository
        /// </summary>
        /// <param name="localFolder">The repository</param>
        /// <returns>The project (not loaded, without credentials)</returns>
        /// <exception cref="ArgumentException">The folder is no repository</exception>
        public static DistributedProject CreateProject(DirectoryInfo localFolder)
        {
            if (!IsValidRepository(localFolder, out var uri))
                throw new ArgumentException("The folder is no repository of a distributed project", nameof(localFolder));

            var dataManager = new ProjectDataManager(ComponentManagerType.None);
            var managed = new ManagedFileCollection(localFolder, dataManager, new HierarchicProjectMetaData(Guid.Empty),
                ManagedFileCollection.FindPublicPathsName(localFolder) ?? localFolder.Name + FileUtils.PUBLIC_PROJECT_PATHS_SUFFIX + "." + FileUtils.PUBLIC_PROJECT_PATHS_EXTENSION);
            managed.KeepFolderOnUnload = true;
            return new DistributedProject(localFolder, new Uri(uri), dataManager, managed);
        }

        /// <summary>
        /// Fetches the current state of the project from the server into the repository. When the project holds no
        /// credentials, the user is asked for them.
        /// </summary>
        /// <param name="services">The services of the program</param>
        /// <param name="user">The user on whose behalf the project is fetched (recorded in the repository file)</param>
        /// <exception cref="OperationCanceledException">The user cancelled the login</exception>
        /// <exception cref="WebException">The server could not be reached or refused the request</exception>
        public static void Pull(DistributedProject project, IServiceProvider services, User user)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));

            if (string.IsNullOrEmpty(project.Username))
                (project.Username, project.Password, project.StoreCredentials) = Login(services, project.RemoteUri);

            Fetch(project);
            WriteRepositoryFile(project.LocalFolder, project.RemoteUri, user);
        }

        /// <summary>
        /// Asks the user for the credentials of the server through the <see cref="IDistributedServerLoginService"/>
        /// </summary>
        /// <exception cref="OperationCanceledException">The user cancelled the login</exception>
        private static (string username, string password, bool saveCredentials) Login(IServiceProvider services, Uri remote)
        {
            var login = services?.GetService(typeof(IDistributedServerLoginService)) as IDistributedServerLoginService;
            if (login == null)
                throw new InvalidOperationException("No login service available");
            var credentials = login.Authenticate(remote.Host, string.Empty);
            if (credentials.canceled)
                throw new OperationCanceledException("The login was cancelled");
            return (credentials.username, credentials.password, credentials.saveCredentials);
        }

        /// <summary>
        /// Downloads the project file from the server and unpacks it into the repository
        /// </summary>
        private static void Fetch(DistributedProject project)
        {
            var download = new FileInfo(Path.Combine(Path.GetTempPath(), "SIMULTAN_" + Guid.NewGuid().ToString("N") + ".simultan"));
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(project.RemoteUri);
                request.Method = "GET";
                if (!string.IsNullOrEmpty(project.Username))
                    request.Credentials = new NetworkCredential(project.Username, project.Password);

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = new FileStream(download.FullName, FileMode.CreateNew, FileAccess.Write))
                {
                    stream.CopyTo(file);
                }

                ZipProjectIO.CheckIsProjectFile(download);
                ZipUtils.ExtractArchive(download, project.LocalFolder);
            }
            finally
            {
                download.Refresh();
                if (download.Exists)
                    download.Delete();
            }
        }

        private static void WriteRepositoryFile(DirectoryInfo folder, Uri remote, User lastPullBy)
        {
            var root = new XElement("Repository", new XAttribute("Uri", remote.AbsoluteUri));
            if (lastPullBy != null)
                root.Add(new XElement("LastPull",
                    new XAttribute("User", lastPullBy.Name ?? string.Empty),
                    new XAttribute("UserId", lastPullBy.Id),
                    new XAttribute("Time", DateTime.Now.ToString("o", CultureInfo.InvariantCulture))));
            new XDocument(root).Save(Path.Combine(folder.FullName, RepositoryFileName));
        }
    }
}
