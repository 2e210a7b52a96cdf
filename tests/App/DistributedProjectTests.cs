/*
 * Tests the dialogs and records around distributed projects: ConnectToServerDialogVM picks its
 * mode, URI lock and error text from the chosen folder, LoginDialogVM checks its input, and
 * RecentDistributedProject copies credentials from a project. Each test works in its own temporary
 * folder, which Dispose deletes afterwards; Repository fakes a project repository by writing the
 * repository file that points at RemoteUri.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects;
using SIMULTAN;
using SIMULTAN.Project.ProjectLoaders;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Connecting a local folder to a server, logging in and remembering the credentials of distributed projects
    /// </summary>
    public class DistributedProjectTests : IDisposable
    {
        /// <summary>
        /// Only written into the repository file and read back; none of these tests contacts it.
        /// </summary>
        private const string RemoteUri = "http://localhost/projects/demo";
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test a separate
        /// folder.
        /// </summary>
        private readonly DirectoryInfo root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "app-distributed-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            // An IOException while deleting is swallowed so that a file still in use does not fail
            // the test.
            try { this.root.Delete(true); } catch (IOException) { }
        }

        /// <summary>A folder that is the repository of a distributed project on <see cref="RemoteUri"/></summary>
        private DirectoryInfo Repository()
        {
            var folder = this.root.CreateSubdirectory("repository");
            File.WriteAllText(Path.Combine(folder.FullName, DistributedProjectIO.RepositoryFileName), $"<Repository Uri=\"{RemoteUri}\" />");
            return folder;
        }

        [Fact]
        public void ConnectDialog_ChoosesTheModeFromTheFolder()
        {
            // The dialog is built with null as its only argument.
            var vm = new ConnectToServerDialogVM(null);

            // A folder that does not exist yet counts as a new project and leaves the URI
            // editable.
            vm.DirectoryPath = Path.Combine(this.root.FullName, "missing");
            Assert.Equal(ConnectToServerMode.New, vm.Mode);
            Assert.True(vm.EnableUri);

            vm.DirectoryPath = this.root.CreateSubdirectory("empty").FullName;
            Assert.Equal(ConnectToServerMode.New, vm.Mode);
            // An empty folder is also New, and its error text is the empty string, not null.
            Assert.Equal("", vm.ErrorText);

            // A folder holding the repository file is an existing project: the URI is read from
            // that file and locked.
            vm.DirectoryPath = Repository().FullName;
            Assert.Equal(ConnectToServerMode.Existing, vm.Mode);
            Assert.Equal(RemoteUri, vm.Uri);
            Assert.False(vm.EnableUri);

            var other = this.root.CreateSubdirectory("other");
            File.WriteAllText(Path.Combine(other.FullName, "file.txt"), "x");
            vm.DirectoryPath = other.FullName;
            // A non-empty folder without the repository file is invalid and gets a different
            // message than a missing path (below).
            Assert.Equal(ConnectToServerMode.Invalid, vm.Mode);
            Assert.False(vm.EnableUri);
            Assert.Equal(Lang.CM_DISTRIBUTED_FOLDER_NOT_VALID_OR_EMPTY, vm.ErrorText);

            vm.DirectoryPath = null;
            Assert.Equal(ConnectToServerMode.Invalid, vm.Mode);
            Assert.Equal(Lang.CM_DISTRIBUTED_WRONG_DIRECTORY, vm.ErrorText);
        }

        [Fact]
        public void ConnectDialog_AcceptsOnlyAbsoluteUris()
        {
            // A relative URI fails validation and sets the wrong-URI message.
            var vm = new ConnectToServerDialogVM(null) { Uri = "projects/demo" };
            Assert.False(vm.Validate());
            Assert.Equal(Lang.CM_DISTRIBUTED_WRONG_URI, vm.ErrorText);

            vm.Uri = RemoteUri;
            Assert.True(vm.Validate());
            // After a successful validation the error text is null, not the empty string the
            // folder checks above leave.
            Assert.Null(vm.ErrorText);
        }

        [Fact]
        public void LoginDialog_NeedsAUsername_AndKeepsThePasswordOnlyWhenValid()
        {
            var vm = new LoginDialogVM();
            // The password is passed to Validate; without a username validation fails and Password
            // stays empty.
            Assert.False(vm.Validate("secret"));
            Assert.Equal("", vm.Password);

            vm.Username = "anna";
            Assert.True(vm.Validate("secret"));
            Assert.Equal("secret", vm.Password);
        }

        [Fact]
        public void RecentDistributedProject_TakesTheCredentialsOnlyWhenTheProjectStoresThem()
        {
            var project = DistributedProjectIO.CreateProject(Repository());
            project.Username = "anna";
            project.Password = "secret";
            project.StoreCredentials = true;

            // A new entry starts without credentials even though the project stores them; they
            // arrive only through SettingsFromProject.
            var recent = new RecentDistributedProject(project.LocalFolder, RemoteUri, DateTime.Now);
            Assert.False(recent.HasCredentials);

            recent.SettingsFromProject(project);
            Assert.True(recent.HasCredentials);
            Assert.Equal("anna", recent.Username);
            Assert.Equal("secret", recent.Password);

            // Once the project stops storing credentials, copying its settings clears the entry's
            // username and password to empty strings.
            project.StoreCredentials = false;
            recent.SettingsFromProject(project);
            Assert.False(recent.HasCredentials);
            Assert.Equal("", recent.Username);
            Assert.Equal("", recent.Password);

            // Other projects leave the entry as it is
            recent.Username = "kept";
            // An argument that is not a distributed project leaves the entry unchanged.
            recent.SettingsFromProject(new object());
            Assert.Equal("kept", recent.Username);
        }
    }
}
