using System;
using System.IO;
using System.Linq;

namespace ComponentBuilder.Settings
{
    /// <summary>
    /// Recent Project Information
    /// </summary>
    public class RecentDistributedProjectInfo : BaseRecentProjectInfo
    {
        /// <summary>
        /// Gets the local folder.
        /// </summary>
        /// <value>
        /// The local folder.
        /// </value>
        public DirectoryInfo LocalFolder { get; private set; }
        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public string Uri { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has credentials.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has credentials; otherwise, <c>false</c>.
        /// </value>
        public bool HasCredentials { get; set; }
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentDistributedProjectInfo"/> class.
        /// </summary>
        /// <param name="localFolder">The local folder.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="lastAccess">The last access.</param>
        public RecentDistributedProjectInfo(DirectoryInfo localFolder, string uri, DateTime lastAccess)
        {
            // Starts without credentials. The overload with username and password turns them on
            // afterwards.
            this.LocalFolder = localFolder;
            this.LastAccess = lastAccess;
            this.HasCredentials = false;

            this.Uri = uri;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentDistributedProjectInfo"/> class.
        /// </summary>
        /// <param name="localFolder">The local folder.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="lastAccess">The last access.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public RecentDistributedProjectInfo(DirectoryInfo localFolder, string uri, DateTime lastAccess, string userName, string password)
            : this(localFolder, uri, lastAccess)
        {
            // Runs after the chained constructor, so this overrides its HasCredentials = false.
            this.Username = userName;
            this.Password = password;
            this.HasCredentials = true;
        }

        /// <summary>
        /// Settingses from project.
        /// </summary>
        /// <param name="project">The project.</param>
        public override void SettingsFromProject(object project)
        {
            // Any other project type leaves the stored settings unchanged.
            if (project is SIMULTAN.Project.Project.DistributedProject proj)
            {
                if (proj.StoreCredentials)
                {
                    this.HasCredentials = true;
                    this.Username = proj.Username;
                    this.Password = proj.Password;
                }
                else
                {
                    // Clears the values to empty strings rather than null, so earlier stored
                    // credentials are not kept.
                    this.HasCredentials = false;
                    this.Username = "";
                    this.Password = "";
                }

                // Never save the access token!
            }
        }
    }
}
