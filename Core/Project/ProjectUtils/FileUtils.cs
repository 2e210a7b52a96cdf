using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Util.Files;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SIMULTAN.Project.ProjectUtils {
	/// <summary>
	/// Contains methods dedicated to make file operations
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
        /// The suffix appended to the name of the project file when storing the public paths
        /// </summary>
		public const string PUBLIC_PROJECT_PATHS_SUFFIX = "_PATHS";
		/// <summary>
        /// The file extension of the public path file
        /// </summary>
		public const string PUBLIC_PROJECT_PATHS_EXTENSION = "ppaths";

		/// <summary>
		/// Returns the list of file extensions which are imported individually as project data
		/// </summary>
		/// <returns>List with file extensions without leading '.'</returns>
		public static IEnumerable<string> ExtensionsToIncludeForLoading()
		{
			// Only the public paths extension comes from a constant. The other entries are
			// literals, so renaming one of those file types means editing every list that names
			// it.
			return new string[] { "metadxf", "mvdxfp", "codxfp", PUBLIC_PROJECT_PATHS_EXTENSION };
		}
		/// <summary>
		/// Returns the list of file extensions randing user information for the project
		/// </summary>
		/// <returns>List with file extensions without leading '.'</returns>
		public static IEnumerable<string> ExtensionsToIncludeForAuthentication() {
			return new string[] { "simuser" };
		}
		/// <summary>
        /// Returns the list of file extensions which can be skipped while loading the project
        /// </summary>
        /// <returns>List with file extensions without leading '.'</returns>
		public static IEnumerable<string> ExtensionsToSkipForOpening()
		{
			return new string[] { "metadxf", "simuser", "mvdxfp", "codxfp" };
		}

		/// <summary>
		/// Returns the list of file extensions whicha re managed by the user in project management
		/// </summary>
		/// <returns>List with file extensions without leading '.'</returns>
		public static IEnumerable<string> ExtensionsToIncludeInManagement()
		{
			return new string[] { "simgeo", "gmdxf", "spdxf" };
		}

		/// <summary>
		/// Gets the an unique path for the provided file
		/// </summary>
		/// <param name="_original"></param>
		/// <returns></returns>
		internal static string CreateUniqueFileCopyPath(FileInfo _original)
		{
			DirectoryInfo current_dir = _original.Directory;
			// The listing is taken once, before the loop. A file created by another process while
			// the loop runs is not seen, so the returned path is free only at the moment of the
			// listing.
			IEnumerable<string> paths_in_folder = current_dir.GetFiles().Select(x => x.FullName);

			string new_path = _original.FullName;
			int cnt = 0;
			// If the original path is not taken, it is returned unchanged. Otherwise, for "a.txt"
			// with "a_copy_1.txt" present, the result is "a_copy_2.txt".
			while (paths_in_folder.Contains(new_path))
			{
				cnt++;
				// The name without its last extension is taken with Substring. For "a.b.txt" the
				// stem is "a.b".
				new_path = Path.Combine(current_dir.FullName, _original.Name.Substring(0, _original.Name.Length - _original.Extension.Length) + "_copy_" + cnt + _original.Extension);
			}

			return new_path;
		}

		/// <summary>
		/// Gets the an unique path for the provided file in another folder
		/// </summary>
		/// <param name="_target_directory">The target directory for the file</param>
		/// <param name="_original"></param>
		/// <returns></returns>
		public static FileInfo CreateUniqueFileCopyPath(DirectoryInfo _target_directory, FileInfo _original)
		{
			if (_target_directory == null)
				return null;

			IEnumerable<string> paths_in_folder = _target_directory.GetFiles().Select(x => x.FullName);

			int cnt = 0;
			// The loop starts from the original name itself. So "x.dxf" stays "x.dxf" when free,
			// and otherwise becomes "x_1.dxf", "x_2.dxf" and so on.
			string new_path = Path.Combine(
				_target_directory.FullName,
				_original.Name.Substring(0, _original.Name.Length - _original.Extension.Length) + _original.Extension);

			while (paths_in_folder.Contains(new_path))
			{
				cnt++;
				new_path = Path.Combine(
					_target_directory.FullName,
					_original.Name.Substring(0, _original.Name.Length - _original.Extension.Length) + "_" + cnt + _original.Extension);
			}

			return new FileInfo(new_path);
		}

		/// <summary>
		/// Tries to crate a subfolder where to extract the project ressource files in hidden mode. When a project is opened it will try
		/// to removed the folders having the original project name as prefix.
		/// </summary>
		/// <param name="_target_directory">The target directory</param>
		/// <param name="_original"></param>
		/// <returns></returns>
		internal static DirectoryInfo CreateUniqueDirCopyyPath(DirectoryInfo _target_directory, DirectoryInfo _original)
		{
			if (_target_directory == null)
				return null;

			IEnumerable<string> paths_in_folder = _target_directory.GetDirectories().Select(x => x.FullName);

			int cnt = 0;
			// The counter is added to the whole folder name, with no extension handling. "proj"
			// becomes "proj_1", then "proj_2".
			string new_path = Path.Combine(_target_directory.FullName, _original.Name);

			while (paths_in_folder.Contains(new_path))
			{
				cnt++;
				new_path = Path.Combine(_target_directory.FullName, _original.Name + "_" + cnt);
			}

			return new DirectoryInfo(new_path);
		}

		#region Create Unpacking Directory
		/// <summary>
		/// Tries to create the directory where to store the unpacked information from the simultan file
		/// If the directory already exsits a non custom name is created
		/// </summary>
		/// <param name="_for_file"></param>
		/// <returns></returns>
		internal static DirectoryInfo CreateUnpackingDirectory(FileInfo _for_file)
		{
			DirectoryInfo parent_dir = _for_file.Directory; //Get the parent directory
			// Unpack folders are named by prefixing "~" to the file name. A taken name gets one
			// more "~", so "p.simultan" can become "~~p.simultan". The recovery code relies on
			// this naming to find crash folders.
			string sd_name = "~" + _for_file.Name;

            //Test if an unpacking folder is present (The two 
            //folders would differ only by its access properties)
            DirectoryInfo[] container_folder = parent_dir.GetDirectories();
			// The check compares only against the listing taken above. The result is a name that
			// did not exist at listing time.
			while(container_folder.FirstOrDefault(x => x.FullName == Path.Combine(parent_dir.FullName, sd_name)) != null) {
				sd_name = "~" + sd_name;
			}

			DirectoryInfo unpack_dir = parent_dir.CreateSubdirectory(sd_name);
			// Replacing the attributes here drops any other attributes the folder was created
			// with. The folder ends up only hidden.
			unpack_dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
			return unpack_dir;
		}

		/// <summary>
		/// Same functionalitt as <see cref="CreateUnpackingDirectory(FileInfo)"/> but also searches for old crash folders and provides them to the caller
		/// </summary>
		/// <param name="_for_file"></param>
		/// <returns></returns>
		internal static (DirectoryInfo, List<DirectoryInfo>) CreateUnpackingDirectoryWRecovery(FileInfo _for_file)
		{
			DirectoryInfo parent_dir = _for_file.Directory; //Get the parent directory
			List<DirectoryInfo> crash_sites = new List<DirectoryInfo>();

			//check if there are other traces of the current project
			DirectoryInfo[] container_folder = parent_dir.GetDirectories();
			string sd_name = "~" + _for_file.Name;

			// Each existing "~"-prefixed folder in the chain counts as a crash leftover. The new
			// folder gets the first prefix length that is not present.
			DirectoryInfo match = container_folder.FirstOrDefault(x => x.FullName == Path.Combine(parent_dir.FullName, sd_name));
			while(match != null) {
                crash_sites.Add(match);
				sd_name = "~" + sd_name;

                //update temp move parameter
				match = container_folder.FirstOrDefault(x => x.FullName == Path.Combine(parent_dir.FullName, sd_name));
			}

			//Additional search for old crashed
			string possible_old_crash_name = _for_file.Name;
			//Guess that maximum 20 crashes are present
			for(int cnt = 0; cnt < 20; cnt++) {
				// This checks prefix depths 1 to 20 regardless of gaps. It catches leftovers that
				// the chain above missed because a shorter name was free. Depths beyond 20 are
				// never found.
				possible_old_crash_name = "~" + possible_old_crash_name;
				match = container_folder.FirstOrDefault(x => x.FullName == Path.Combine(parent_dir.FullName, possible_old_crash_name));
				// The Contains check keeps a folder already found by the chain from being listed
				// twice.
				if(match != null && !crash_sites.Contains(match)) {
					//Add this just if is not taken yet
					crash_sites.Add(match);
				}
			}

			// The new folder is always created, even when leftovers exist. The caller gets both
			// the new folder and the leftovers and decides what to do with them.
			DirectoryInfo unpack_dir = parent_dir.CreateSubdirectory(sd_name);
			unpack_dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden;


			return (unpack_dir, crash_sites);
		}
		#endregion

		/// <summary>
		/// This function separates project relevant files from visualization data when the user select files and folders for project management.
		/// </summary>
		/// <param name="_data"></param>
		/// <returns></returns>
		public static (IEnumerable<FileInfo>, IEnumerable<FileInfo>, IEnumerable<DirectoryInfo>, IEnumerable<FileInfo>) SeparateFilesForManagement(IEnumerable<FileSystemInfo> _data)
		{
			List<FileInfo> project_relevant_files = new List<FileInfo>(); // contains the simultan specific files
            List<FileInfo> resource_files = new List<FileInfo>(); // contains the visualizations and other files
			List<DirectoryInfo> folders = new List<DirectoryInfo>();
			List<FileInfo> public_paths = new List<FileInfo> ();

			if (_data == null)
				return (project_relevant_files, resource_files, folders, public_paths);

			// A file counts as project data when its extension matches a managed extension,
			// ignoring case. The managed list holds extensions without the leading dot.
			List<string> simultan_data_exst = ParameterStructure.DXF.ParamStructFileExtensions.GetAllManagedFileExtensions();

			foreach (FileSystemInfo fsys_entry in _data) {
				string control_path = fsys_entry.FullName;
                if (File.Exists(control_path)) {
					FileInfo efile = new FileInfo(control_path);
					if (!String.IsNullOrEmpty(
						simultan_data_exst.FirstOrDefault(fe => string.Equals(efile.Extension, "." + fe, StringComparison.InvariantCultureIgnoreCase)))) {
						project_relevant_files.Add(efile);
					}
                    else if (String.Equals(efile.Extension, ".ppaths", StringComparison.InvariantCultureIgnoreCase)) {
						public_paths.Add(efile);
					}
					else {
						//is the visualization data or information file
						resource_files.Add(efile);
					}
				}
                else if (Directory.Exists(control_path)) {
					DirectoryInfo edir = new DirectoryInfo(control_path);
					folders.Add(edir);
					var content = SeparateFilesForManagement(edir.GetFileSystemInfos());
					project_relevant_files.AddRange(content.Item1);
					resource_files.AddRange(content.Item2);
					folders.AddRange(content.Item3); //Add the subfolders
					public_paths.AddRange(content.Item4);
				}
			}

			// Null input gives four empty lists, not null. Entries that exist neither as a file
			// nor as a folder are skipped.
			return (project_relevant_files, resource_files, folders, public_paths);
		}


		/// <summary>
		/// Tries to delete the content of a folder. It skips files which can be used by the program and cannot be deleted. 
		/// </summary>
		/// <param name="_dir"></param>
		public static void DeleteFilesSkipIn(DirectoryInfo _dir, IEnumerable<string> _extensions)
		{
			string err_file_path = string.Empty;
            List<ProjectIOException> load_exceptions = new List<ProjectIOException>();

            foreach (FileInfo file in GetFilesRecursive(_dir))
			{
                // The file's own extension, without the dot. The comparison with _extensions is case-sensitive.
                string resulted_extension = file.Extension.TrimStart('.');
                if (!_extensions.Contains(resulted_extension)) {
					try
					{
						// The path is stored before the delete so the catch block can report the
						// file that failed.
						err_file_path = file.FullName; //save the current project for possile exception
						File.Delete(file.FullName);
						err_file_path = string.Empty; //reset the possible exception because deletion was succesful
					}
					catch (Exception ex) //something went wrong during deletion
					{
						string err_details = "unknown";
						// If the file still exists after the failure, the error asks the user to
						// act and names the processes locking it. If the file is gone, the error
						// is recorded as not found and needs no action.
						if (File.Exists(err_file_path)) { //error composed if the file is present and the user has to take actions to delete it again
							List<Process> lockers = LockTools.FindLockers(err_file_path);
							if (lockers.Count == 1) {
								err_details = string.Format(Lang.CM_PROJECT_ERR_CODE_LOCKED, err_file_path, lockers[0].MainModule.FileVersionInfo.FileDescription);
							}
							else if(lockers.Count >= 2){
								// The descriptions of several locking processes are joined as "A,
								// B".
								err_details = string.Format(Lang.CM_PROJECT_ERR_CODE_LOCKED, err_file_path, lockers.Select(x => x.MainModule.FileVersionInfo.FileDescription).Aggregate((x, y) => x + ", " + y));
							}
                            load_exceptions.Add(new ProjectIOException(err_file_path, err_details, ProjectErrCode.ERR_ON_FILE_DELETE, true, ex));
						}
						else { //error composed if the file is not found and the user do not need to do anything
                            load_exceptions.Add(new ProjectIOException(err_file_path, err_details, ProjectErrCode.ERR_FILE_NOT_FOUND_ON_DELETE, true, ex));
						}
					}
				}
			}

			// All deletions are tried first. The failures are then thrown together, so one locked
			// file does not stop the others from being deleted.
			if (load_exceptions.Count > 0)
				throw new ProjectIOMultiException(load_exceptions);
		}

		/// <summary>
		/// Runs quickly a process over a folder in order see if there are any problems on the normal assembly performing a 
		/// "more agressive" delete of a folder. If an issue is found a Exception should be thrown. This function is used
		/// before a data tranformation. The exception creation sequence is done due to the previously mentioned feature.
		/// </summary>
		/// <param name="_dir"></param>
		public static void CheckLockOnFiles(DirectoryInfo _dir)
		{
            List<ProjectIOException> exception_list = new List<ProjectIOException>();
			foreach (FileInfo file in GetFilesRecursive(_dir))
			{
				try
				{
					if (FileState.IsInUse(file)) {
						string err_details = "unknown";
						List<Process> lockers = LockTools.FindLockers(file.FullName);
						if (lockers.Count == 1) {
							err_details = string.Format(Lang.CM_PROJECT_ERR_CODE_LOCKED, file.FullName, lockers[0].MainModule.FileVersionInfo.FileDescription);
						}else if (lockers.Count >= 2) {
							err_details = string.Format(Lang.CM_PROJECT_ERR_CODE_LOCKED, file.FullName, lockers.Select(x => x.MainModule.FileVersionInfo.FileDescription).Aggregate((x, y) => x + ", " + y));
						}
                        // This check only inspects files and deletes nothing. Every locked file is
                        // reported under the delete error code, with the crash flag set to false.
                        exception_list.Add(new ProjectIOException(file.FullName, err_details, ProjectErrCode.ERR_ON_FILE_DELETE, false, null)); //IsInUse didn't throw, so there was no crash
					}
				}
				catch(Exception ex) {
					// An error thrown during the check, including one from looking up the locking
					// processes, is recorded with its message. The scan then goes on with the next
					// file.
					exception_list.Add(new ProjectIOException(file.FullName, ex.Message, ProjectErrCode.ERR_ON_FILE_DELETE, false, ex));
				}
			}

			if (exception_list.Count > 0)
				throw new ProjectIOMultiException(exception_list);
		}


        /// <summary>
        /// This returns the files in this folder first, then those of each subfolder, depth first.
        /// An error while listing any folder stops the whole call.
        /// </summary>
        internal static List<FileInfo> GetFilesRecursive(DirectoryInfo _dir)
        {
            List<FileInfo> files = new List<FileInfo>();

            var dir_files = _dir.GetFiles();
            if (dir_files != null)
                files.AddRange(dir_files);

            var child_dirs = _dir.GetDirectories();
            if (child_dirs != null)
            {
                foreach (DirectoryInfo cdir in child_dirs)
                {
                    var child_files = GetFilesRecursive(cdir);
                    files.AddRange(child_files);
                }
            }

            return files;
        }

		/// <summary>
		/// Each subfolder level is added before its children, giving a pre-order list. The starting
		/// folder itself is not included.
		/// </summary>
		internal static List<DirectoryInfo> GetSubDirsRecursive(DirectoryInfo _dir)
		{
			List<DirectoryInfo> subfolders = new List<DirectoryInfo>();

			DirectoryInfo[] subdir = _dir.GetDirectories();
			if (subdir != null) {
				subfolders.AddRange(subdir);
				foreach (DirectoryInfo sub in subdir) {
					var child_dirs = GetSubDirsRecursive(sub);
					subfolders.AddRange(child_dirs);
				}
			}

			return subfolders;
		}
	}
}
