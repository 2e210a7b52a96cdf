using System.IO;

namespace GeometryViewer.Model.CommunicationTransfer
{
    /// <summary>
    /// What the loading of geometry files needs from its surroundings (e.g. a project): the files of the resources that hold geometry
    /// </summary>
    public interface ILoaderGeometryExchange
    {
        /// <summary>
        /// The file of a resource
        /// </summary>
        /// <param name="index">The key of the resource</param>
        /// <returns>The file, or null when there is no such resource</returns>
        FileInfo GetFileFromResourceIndex(int index);

        /// <summary>
        /// The key of the resource that holds a file
        /// </summary>
        /// <returns>The key, or -1 when no resource holds the file</returns>
        int GetResourceFileIndex(FileInfo file);

        /// <summary>
        /// True when a resource holds the file
        /// </summary>
        bool ResourceFileExists(FileInfo file);

        /// <summary>
        /// Adds a file as a resource
        /// </summary>
        int AddResourceFile(FileInfo file);
    }
}
