using ParameterStructure.Component;
using ParameterStructure.Values;
using SIMULTAN.Project.ManagedData;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SIMULTAN.Project.ProjectUtils
{
    /// <summary>
    /// Reads project data outside of the normal loading of a project: from the folder a crashed session left behind, and
    /// from the data files a master file lists
    /// </summary>
    public static class ProjectIO
    {
        /// <summary>
        /// Collects what a folder left behind by a crashed session holds of a project
        /// </summary>
        /// <returns>The files the project writes itself (in the top folder), all other files (the resources; the error log
        /// is left out), all sub folders, and whether the folder holds a project (its meta data file is there)</returns>
        public static (List<FileInfo>, List<FileInfo>, List<DirectoryInfo>, bool) RecoverFromDir(DirectoryInfo folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            var projectFiles = new List<FileInfo>();
            var resourceFiles = new List<FileInfo>();
            if (!folder.Exists)
                return (projectFiles, resourceFiles, new List<DirectoryInfo>(), false);

            var extensions = ManagedFileCollection.ProjectFileExtensions().ToList();
            foreach (var file in FileUtils.GetFilesRecursive(folder))
            {
                if (string.Equals(file.Name, ExceptionToFileWriter.ErrorLogFileName, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                bool topLevel = FileSystemNavigation.IsSubdirectoryOf(folder.FullName, file.FullName, false);
                if (topLevel && extensions.Any(x => string.Equals(file.Extension, "." + x, StringComparison.InvariantCultureIgnoreCase)))
                    projectFiles.Add(file);
                else
                    resourceFiles.Add(file);
            }

            bool valid = projectFiles.Any(x => string.Equals(x.Name, ManagedFileCollection.MetaDataFileName, StringComparison.InvariantCultureIgnoreCase));
            return (projectFiles, resourceFiles, FileUtils.GetSubDirsRecursive(folder), valid);
        }

        /// <summary>
        /// Reads the components and value fields from the data files listed in a master file. Each file is recognized by
        /// its content: value field files are read first, so that the parameters of the components find their value fields.
        /// Files that are neither (e.g. Excel tool files) and files that do not exist are skipped.
        /// </summary>
        /// <param name="masterFile">The master file; relative data file paths are relative to its folder</param>
        /// <param name="dataFiles">The data files (null entries are skipped)</param>
        /// <returns>The components and the value fields</returns>
        /// <exception cref="ProjectIOException">The master file does not exist, or a data file cannot be read</exception>
        public static (List<Component>, List<MultiValue>) ExtractFromMasterFile(string masterFile, IEnumerable<string> dataFiles)
        {
            if (string.IsNullOrEmpty(masterFile) || !File.Exists(masterFile))
                throw new ProjectIOException(masterFile, "The master file does not exist", ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, false, null);

            var folder = Path.GetDirectoryName(Path.GetFullPath(masterFile));
            var files = (dataFiles ?? Enumerable.Empty<string>()).Where(x => !string.IsNullOrEmpty(x))
                .Select(x => new FileInfo(Path.Combine(folder, x)))
                .Where(x => x.Exists).ToList();

            var values = new MultiValueFactory();
            var components = new ComponentFactory(ComponentManagerType.Admin);
            var valueIds = new Dictionary<long, MultiValue>();

            foreach (var file in files.Where(x => ComponentFileIO.RootNameOf(x) == ValueFieldFileIO.RootName))
                foreach (var entry in ValueFieldFileIO.LoadInto(file, values))
                    valueIds[entry.Key] = entry.Value;

            foreach (var file in files.Where(x => ComponentFileIO.RootNameOf(x) == ComponentFileIO.RootName))
                ComponentFileIO.LoadInto(file, components, id => valueIds.TryGetValue(id, out var field) ? field : null);

            return (components.ComponentRecord.ToList(), values.ValueRecord.ToList());
        }
    }
}
