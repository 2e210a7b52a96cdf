using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SIMULTAN.Project.ProjectUtils
{
    /// <summary>
    /// Packs the files of a project folder into a project file (a zip archive) and unpacks them again
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// Creates the archive from the given folders and files. Their entries are named by their path relative to
        /// <paramref name="rootPath"/>; folders get an entry of their own so that empty folders survive. An existing archive
        /// is replaced. The archive is written next to the target first and moved into place when complete, so a failure
        /// leaves an existing archive untouched.
        /// </summary>
        /// <param name="archive">The archive to create</param>
        /// <param name="directories">The folders to add (may be null)</param>
        /// <param name="files">The files to add</param>
        /// <param name="rootPath">The folder the entry names are relative to. Every folder and file has to lie inside it.</param>
        public static void CreateArchiveFrom(FileInfo archive, IEnumerable<DirectoryInfo> directories, IEnumerable<FileInfo> files, string rootPath)
        {
            if (archive == null)
                throw new ArgumentNullException(nameof(archive));
            if (files == null)
                throw new ArgumentNullException(nameof(files));
            if (rootPath == null)
                throw new ArgumentNullException(nameof(rootPath));

            string root = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            CheckReplaceable(archive);
            string tempPath = archive.FullName + ".tmp";
            if (File.Exists(tempPath))
                File.Delete(tempPath);

            try
            {
                using (var stream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write))
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    var written = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                    if (directories != null)
                    {
                        foreach (var dir in directories)
                        {
                            var name = EntryName(root, dir.FullName) + "/";
                            if (written.Add(name))
                                zip.CreateEntry(name);
                        }
                    }
                    foreach (var file in files)
                    {
                        var name = EntryName(root, file.FullName);
                        if (written.Add(name))
                            zip.CreateEntryFromFile(file.FullName, name, CompressionLevel.Optimal);
                    }
                }

                if (File.Exists(archive.FullName))
                    File.Delete(archive.FullName);
                File.Move(tempPath, archive.FullName);
            }
            finally
            {
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Creates the archive from all files and folders inside a folder
        /// </summary>
        /// <param name="archive">The archive to create</param>
        /// <param name="folder">The folder to pack</param>
        /// <param name="exclude">Returns true for files that are left out (may be null)</param>
        public static void CreateArchiveFromFolder(FileInfo archive, DirectoryInfo folder, Func<FileInfo, bool> exclude)
        {
            var files = FileUtils.GetFilesRecursive(folder).Where(x => exclude == null || !exclude(x)).ToList();
            CreateArchiveFrom(archive, FileUtils.GetSubDirsRecursive(folder), files, folder.FullName);
        }

        /// <summary>
        /// Extracts all entries of an archive into a folder. Entries that would end up outside of the folder are refused.
        /// </summary>
        /// <param name="target">The folder to extract into (created when missing)</param>
        /// <exception cref="InvalidDataException">The file is no zip archive</exception>
        public static void ExtractArchive(FileInfo archive, DirectoryInfo target)
        {
            if (archive == null)
                throw new ArgumentNullException(nameof(archive));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            string root = Path.GetFullPath(target.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);

            using (var zip = ZipFile.OpenRead(archive.FullName))
            {
                foreach (var entry in zip.Entries)
                {
                    var path = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                    if (!path.StartsWith(root, StringComparison.InvariantCultureIgnoreCase))
                        throw new InvalidDataException(string.Format("The entry \"{0}\" lies outside of the archive", entry.FullName));

                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(path);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names of all file entries of an archive
        /// </summary>
        /// <returns>The entry names (with '/' as separator)</returns>
        /// <exception cref="InvalidDataException">The file is no zip archive</exception>
        public static List<string> GetFileEntryNames(FileInfo archive)
        {
            using (var zip = ZipFile.OpenRead(archive.FullName))
            {
                return zip.Entries.Where(x => !x.FullName.EndsWith("/")).Select(x => x.FullName).ToList();
            }
        }

        /// <summary>
        /// Checks that an existing archive may be replaced: it is not read-only and no other program holds it open
        /// </summary>
        /// <exception cref="UnauthorizedAccessException">The archive is read-only</exception>
        /// <exception cref="IOException">The archive is held open by another program</exception>
        private static void CheckReplaceable(FileInfo archive)
        {
            archive.Refresh();
            if (!archive.Exists)
                return;
            if (archive.IsReadOnly)
                throw new UnauthorizedAccessException(string.Format("The file \"{0}\" is read-only", archive.FullName));
            using (new FileStream(archive.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        private static string EntryName(string root, string fullPath)
        {
            var full = Path.GetFullPath(fullPath);
            if (!full.StartsWith(root, StringComparison.InvariantCultureIgnoreCase))
                throw new ArgumentException(string.Format("\"{0}\" does not lie inside \"{1}\"", full, root));
            return full.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/').TrimEnd('/');
        }
    }
}
