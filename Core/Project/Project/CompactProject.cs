using SIMULTAN.Project.ManagedData;
using SIMULTAN.Project.ProjectData;
using System.IO;

namespace SIMULTAN.Project
{
    public static partial class Project
    {
        /// <summary>
        /// A project stored in one project file (a zip archive of its managed files and contained resources). While it is
        /// loaded, the file is unpacked into a hidden folder next to it.
        /// </summary>
        public class CompactProject : HierarchicalProject
        {
            /// <summary>
            /// The extension of the backup file (appended to the name of the project file)
            /// </summary>
            public const string BACKUP_EXTENSION = ".bak";

            public FileInfo ProjectFile { get; internal set; }

            /// <inheritdoc />
            public override string Name => Path.GetFileNameWithoutExtension(this.ProjectFile.Name);

            /// <inheritdoc />
            internal override DirectoryInfo ReferenceFolder => this.ProjectFile.Directory;

            /// <inheritdoc />
            internal override FileInfo ReferenceFile => this.ProjectFile;

            /// <summary>
            /// The backup of the project file: the state of the file before the last save
            /// </summary>
            public FileInfo BackupFile => new FileInfo(this.ProjectFile.FullName + BACKUP_EXTENSION);

            /// <summary>
            /// Creates a compact project
            /// </summary>
            /// <param name="unpackFolder">The folder the project file is unpacked to</param>
            /// <param name="dataManagers">The data managers of the project</param>
            /// <param name="managedFiles">The managed files of the project</param>
            internal CompactProject(FileInfo projectFile, DirectoryInfo unpackFolder, ProjectDataManager dataManagers, ManagedFileCollection managedFiles)
                : base(unpackFolder, dataManagers, managedFiles)
            {
                this.ProjectFile = projectFile;
            }

            /// <summary>
            /// Copies the project file (as it is before saving) to <see cref="BackupFile"/>
            /// </summary>
            public void UpdateBackupFile()
            {
                this.ProjectFile.Refresh();
                if (!this.ProjectFile.Exists)
                    return;

                var backup = this.BackupFile;
                if (backup.Exists && backup.IsReadOnly)
                    backup.IsReadOnly = false;
                File.Copy(this.ProjectFile.FullName, backup.FullName, true);
            }
        }
    }
}
