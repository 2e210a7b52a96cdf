/*
 * Prepares projects for tests: the constructor makes a uniquely named temporary folder and writes
 * a new project file into it, owned by an admin user whose record holds a password hash and the
 * project key encrypted with that password. Open must follow the order the loader needs: Load,
 * then AuthenticateUserAfterLoading with the admin and the same app key, then setting the current
 * user and encryption key, then OpenAfterAuthentication. Close closes, unloads and resets the data
 * managers, and Dispose deletes the folder. TestAuthentication stands in for the authentication
 * service and logs in a user chosen by name.
 */
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Project.Services;
using System.Security;
using Xunit;
using static SIMULTAN.Project.Project;

namespace Tests.Project
{
    /// <summary>
    /// A temporary folder with a new project file in it, and the user and keys of that project
    /// </summary>
    internal sealed class ProjectTestData : IDisposable
    {
        public DirectoryInfo Folder { get; }
        public FileInfo File { get; }
        /// <summary>
        /// Both keys are built the same way on every run, so Open can pass the same app key that
        /// NewProject received.
        /// </summary>
        public byte[] AppKey { get; } = Enumerable.Range(10, 32).Select(x => (byte)x).ToArray();
        public byte[] ProjectKey { get; } = Enumerable.Range(50, 32).Select(x => (byte)x).ToArray();
        public User Admin { get; }
        public const string Password = "geheim 1";

        public ProjectTestData()
        {
            // The GUID in the name keeps the folders of separate test instances apart.
            this.Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "projecttests_" + Guid.NewGuid().ToString("N")));
            this.File = new FileInfo(Path.Combine(this.Folder.FullName, "Test.simultan"));
            // The user stores only a password hash and the project key encrypted with the
            // password; Open later sets ProjectKey directly as the encryption key.
            this.Admin = new User(Guid.NewGuid(), "admin", UsersManager.HashPassword(Secure(Password)),
                UsersManager.EncryptEncryptionKey(this.ProjectKey, Secure(Password)), ComponentManagerType.Admin);

            // A separate ZipProjectIO writes the new project, and each test creates its own to
            // open it.
            new ZipProjectIO(null).NewProject(this.File, this.Folder.FullName, new ProjectDataManager(ComponentManagerType.Admin), this.AppKey, this.Admin);
        }

        /// <summary>
        /// The characters are copied one by one into a new SecureString owned by the caller.
        /// </summary>
        public static SecureString Secure(string text)
        {
            var s = new SecureString();
            foreach (var c in text)
                s.AppendChar(c);
            return s;
        }

        /// <summary>
        /// Loads, authenticates (as <see cref="Admin"/>) and opens the project file
        /// </summary>
        public (CompactProject, ProjectDataManager) Open(ZipProjectIO io, FileInfo file = null)
        {
            var data = new ProjectDataManager(ComponentManagerType.Admin);
            // Without a file argument the project created in the constructor is loaded.
            var project = (CompactProject)io.Load(file ?? this.File, data);
            var user = io.AuthenticateUserAfterLoading(project, data, this.Admin, this.AppKey);
            // A null user means authentication failed, which fails the test here.
            Assert.NotNull(user);
            data.UsersManager.CurrentUser = user;
            data.UsersManager.EncryptionKey = this.ProjectKey;
            io.OpenAfterAuthentication(project, data, -1);
            return (project, data);
        }

        public static void Close(ZipProjectIO io, HierarchicalProject project)
        {
            // Close, Unload and Reset run in this order, and each test calls this before the using
            // block disposes the folder.
            io.Close(project, false, true);
            io.Unload(project);
            project.AllProjectDataManagers.Reset();
        }

        public void Dispose()
        {
            try
            {
                // Clearing read-only flags first lets the recursive delete remove files marked
                // read-only.
                foreach (var f in this.Folder.GetFiles("*", SearchOption.AllDirectories))
                    f.IsReadOnly = false;
                this.Folder.Delete(true);
            }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// The authentication service of the program: logs in the user with the given name (or nobody)
    /// </summary>
    internal class TestAuthentication : IAuthenticationService, IServiceProvider
    {
        private readonly string userName;
        public FileInfo AskedFor { get; private set; }

        public TestAuthentication(string userName) { this.userName = userName; }

        public User Authenticate(UsersManager usersManager, FileInfo projectFile)
        {
            // The file asked for is recorded so a test can check which project triggered the
            // login.
            this.AskedFor = projectFile;
            // FirstOrDefault yields null when no user has the name, and that null is returned as a
            // failed login.
            usersManager.CurrentUser = usersManager.Users.FirstOrDefault(x => x.Name == this.userName);
            return usersManager.CurrentUser;
        }

        public object GetService(Type serviceType)
        {
            // Only IAuthenticationService is served; any other type gives null.
            return serviceType == typeof(IAuthenticationService) ? this : null;
        }
    }
}
