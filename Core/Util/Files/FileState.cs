using System.IO;

namespace SIMULTAN.Util.Files
{
    /// <summary>
    /// Tells whether files are in use
    /// </summary>
    public static class FileState
    {
        /// <summary>
        /// Returns whether another process has the file open so that it cannot be opened exclusively
        /// </summary>
        /// <returns>True when the file exists and is locked</returns>
        public static bool IsInUse(FileInfo file)
        {
            return FileSystemNavigation.IsFileLocked(file);
        }
    }
}
