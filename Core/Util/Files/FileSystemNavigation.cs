using System;
using System.IO;

namespace SIMULTAN.Util.Files
{
    /// <summary>
    /// Helper methods for paths and files
    /// </summary>
    public static class FileSystemNavigation
    {
        /// <summary>
        /// Returns whether a file cannot be opened for exclusive access because another process uses it
        /// </summary>
        /// <returns>True when the file exists and is locked, False when it can be opened or does not exist</returns>
        public static bool IsFileLocked(FileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            file.Refresh();
            if (!file.Exists)
                return false;

            try
            {
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // A read-only file cannot be opened for writing, but it is not locked by anyone
                try
                {
                    using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None)) { }
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the path of <paramref name="fullPath"/> relative to a directory, e.g. "Plugins\X.dll" for the directory
        /// "C:\App" and the path "C:\App\Plugins\X.dll". Paths below other directories get "..\" parts; a path on another
        /// drive is returned unchanged.
        /// </summary>
        /// <param name="directory">The directory the result is relative to</param>
        /// <param name="fullPath">An absolute path</param>
        public static string GetRelativePath(string directory, string fullPath)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));

            string dir = AppendSeparator(Path.GetFullPath(directory));
            string path = Path.GetFullPath(fullPath);

            var dirUri = new Uri(dir);
            var pathUri = new Uri(path);
            if (dirUri.Scheme != pathUri.Scheme || !string.Equals(Path.GetPathRoot(dir), Path.GetPathRoot(path), StringComparison.OrdinalIgnoreCase))
                return path;

            string relative = Uri.UnescapeDataString(dirUri.MakeRelativeUri(pathUri).ToString());
            return relative.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Returns whether a path lies below a directory. Paths are compared without regard to case.
        /// </summary>
        /// <param name="parentDirectory">The directory</param>
        /// <param name="path">The path to test</param>
        /// <param name="recursive">True: any depth below the directory counts. False: only direct children count</param>
        /// <returns>True when <paramref name="path"/> is below <paramref name="parentDirectory"/>; the directory itself is not below itself</returns>
        public static bool IsSubdirectoryOf(string parentDirectory, string path, bool recursive)
        {
            if (parentDirectory == null)
                throw new ArgumentNullException(nameof(parentDirectory));
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            string parent = TrimSeparator(Path.GetFullPath(parentDirectory));
            string child = TrimSeparator(Path.GetFullPath(path));

            if (recursive)
                return child.StartsWith(AppendSeparator(parent), StringComparison.OrdinalIgnoreCase);

            string childParent = Path.GetDirectoryName(child);
            return childParent != null && string.Equals(TrimSeparator(childParent), parent, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Combines a base directory and a relative path (which may contain ".." parts) into a full path
        /// </summary>
        /// <param name="basePath">The directory the relative path starts from</param>
        /// <param name="mustExist">When true, the result is only returned when a file or a directory exists there</param>
        /// <returns>The full path, or null when the path is invalid or (with <paramref name="mustExist"/>) does not exist</returns>
        public static string ReconstructFullPath(string basePath, string relativePath, bool mustExist)
        {
            if (string.IsNullOrEmpty(basePath) || relativePath == null)
                return null;

            try
            {
                string normalized = relativePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                string full = Path.GetFullPath(Path.Combine(basePath, normalized));
                if (mustExist && !File.Exists(full) && !Directory.Exists(full))
                    return null;
                return full;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (PathTooLongException)
            {
                return null;
            }
        }

        private static string AppendSeparator(string path)
        {
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                return path;
            return path + Path.DirectorySeparatorChar;
        }

        private static string TrimSeparator(string path)
        {
            string root = Path.GetPathRoot(path);
            string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return trimmed.Length < root.Length ? root : trimmed;
        }
    }
}
