using ParameterStructure.Component;
using System.IO;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// A file registered as a resource. The file is either stored inside the project (<see cref="ContainedResourceFileEntry"/>)
    /// or linked from a link folder (<see cref="LinkedResourceFileEntry"/>).
    /// </summary>
    public abstract class ResourceFileEntry : ResourceEntry
    {
        /// <summary>
        /// The extension of the file name, including the leading '.' (empty when the name has none)
        /// </summary>
        public string Extension => Path.GetExtension(this.Name ?? string.Empty);

        /// <inheritdoc />
        public override bool Exists
        {
            get
            {
                var path = this.CurrentFullPath;
                return path != UnknownPath && File.Exists(path);
            }
        }

        /// <summary>
        /// Initializes the entry
        /// </summary>
        /// <param name="name">The file name</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        protected ResourceFileEntry(string name, ComponentManagerType userWithWritingAccess) : base(name, userWithWritingAccess) { }
    }

    /// <summary>
    /// A file stored inside the project: it lies in the working directory of the <see cref="AssetManager"/>, in the
    /// folder of its parent entry.
    /// </summary>
    public class ContainedResourceFileEntry : ResourceFileEntry
    {
        /// <inheritdoc />
        public override string CurrentFullPath
        {
            get
            {
                var folder = this.ContainingFolderPath();
                return folder == null ? UnknownPath : Path.Combine(folder, this.Name);
            }
        }

        /// <inheritdoc />
        public override string CurrentRelativePath => this.ContainedRelativePath();

        /// <summary>
        /// Creates a new entry. Add it with <see cref="AssetManager.AddContainedResourceFile"/>.
        /// </summary>
        /// <param name="name">The file name</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        public ContainedResourceFileEntry(string name, ComponentManagerType userWithWritingAccess) : base(name, userWithWritingAccess) { }
    }

    /// <summary>
    /// A file outside of the project, found through the link folders of the <see cref="AssetManager"/>. The entry stores
    /// the path relative to a link folder; the file is looked up in each link folder in turn, so a project keeps its links
    /// when the link folders move.
    /// </summary>
    public class LinkedResourceFileEntry : ResourceFileEntry
    {
        /// <summary>
        /// The path of the file relative to a link folder
        /// </summary>
        public string RelativePath
        {
            get { return this.relativePath; }
            internal set
            {
                if (this.relativePath != value)
                {
                    this.relativePath = value;
                    this.NotifyLocationChanged();
                }
            }
        }
        private string relativePath;

        /// <inheritdoc />
        public override string CurrentFullPath
        {
            get
            {
                if (this.Manager == null || string.IsNullOrEmpty(this.relativePath))
                    return UnknownPath;
                foreach (var link in this.Manager.PathsToResourceFiles)
                {
                    var candidate = Path.Combine(link, this.relativePath);
                    if (File.Exists(candidate))
                        return Path.GetFullPath(candidate);
                }
                return UnknownPath;
            }
        }

        /// <inheritdoc />
        public override string CurrentRelativePath => this.relativePath;

        /// <summary>
        /// Creates a new entry. Add it with <see cref="AssetManager.AddLinkedResourceFile"/>.
        /// </summary>
        /// <param name="name">The displayed name</param>
        /// <param name="relativePath">The path of the file relative to a link folder</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        public LinkedResourceFileEntry(string name, string relativePath, ComponentManagerType userWithWritingAccess)
            : base(name, userWithWritingAccess)
        {
            this.relativePath = relativePath;
        }
    }
}
