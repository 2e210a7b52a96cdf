using GeometryViewer.Model.CommunicationTransfer;
using System.Collections.Generic;
using System.IO;

namespace GeometryViewer
{
    /// <summary>
    /// Exchange object for loading a geometry file outside of a project (e.g. the file merged by "update merge").
    /// The loaded file has resource index 0; files added later get the following indices.
    /// </summary>
    public class DummyComponentGeometryExchange : ILoaderGeometryExchange
    {
        private List<FileInfo> files = new List<FileInfo>();

        /// <summary>
        /// Creates a new exchange object for a file
        /// </summary>
        /// <param name="file">The file that is loaded (resource index 0)</param>
        public DummyComponentGeometryExchange(FileInfo file)
        {
            this.files.Add(file);
        }

        /// <summary>
        /// Returns the file with the given resource index, or null when there is none
        /// </summary>
        public FileInfo GetFileFromResourceIndex(int index)
        {
            if (index >= 0 && index < this.files.Count)
                return this.files[index];
            return null;
        }

        /// <summary>
        /// Returns the resource index of a file (compared by full path), or -1 when the file is unknown
        /// </summary>
        public int GetResourceFileIndex(FileInfo file)
        {
            return this.files.FindIndex(x => x.FullName == file.FullName);
        }

        /// <summary>
        /// Returns whether a file has a resource index
        /// </summary>
        public bool ResourceFileExists(FileInfo file)
        {
            return this.GetResourceFileIndex(file) != -1;
        }

        /// <summary>
        /// Gives a file the next resource index. Files that already have one keep it
        /// </summary>
        /// <returns>The resource index of the file</returns>
        public int AddResourceFile(FileInfo file)
        {
            if (!this.ResourceFileExists(file))
                this.files.Add(file);
            return this.GetResourceFileIndex(file);
        }
    }
}
