using SIMULTAN.Project.ManagedData;
using SIMULTAN.Project.ProjectData;
using System;
using System.IO;

namespace SIMULTAN.Project
{
    public static partial class Project
    {
        /// <summary>
        /// A project kept in a local folder that mirrors a project on a server. The folder holds the unpacked files of the
        /// project; <see cref="ProjectLoaders.DistributedProjectIO"/> fetches them from the server.
        /// </summary>
        public class DistributedProject : HierarchicalProject
        {
            /// <summary>
            /// The local folder of the project
            /// </summary>
            public DirectoryInfo LocalFolder => this.ProjectUnpackFolder;

            /// <summary>
            /// The address of the project on the server
            /// </summary>
            public Uri RemoteUri { get; }

            /// <summary>
            /// The user name for the server
            /// </summary>
            public string Username { get; set; }

            /// <summary>
            /// The password for the server
            /// </summary>
            public string Password { get; set; }

            /// <summary>
            /// True when the user wants the credentials for the server to be stored
            /// </summary>
            public bool StoreCredentials { get; set; }

            /// <inheritdoc />
            public override string Name => this.LocalFolder.Name;

            /// <inheritdoc />
            internal override DirectoryInfo ReferenceFolder => this.LocalFolder;

            /// <inheritdoc />
            internal override FileInfo ReferenceFile => null;

            /// <summary>
            /// Creates a distributed project
            /// </summary>
            /// <param name="localFolder">The local folder of the project</param>
            /// <param name="remoteUri">The address of the project on the server</param>
            /// <param name="dataManagers">The data managers of the project</param>
            /// <param name="managedFiles">The managed files of the project</param>
            internal DistributedProject(DirectoryInfo localFolder, Uri remoteUri, ProjectDataManager dataManagers, ManagedFileCollection managedFiles)
                : base(localFolder, dataManagers, managedFiles)
            {
                this.RemoteUri = remoteUri;
            }
        }
    }
}
