using ParameterStructure.Assets;
using ParameterStructure.Component;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Util.Files;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SIMULTAN.Project.ProjectUtils {
	/// <summary>
	/// Utilities used to detect projects within a defined area from the asset manager.
	/// The ideea of assembling the project path was used from <see href="AssetManager"/>
	/// </summary>
	public static class ProjectSearch {
		/// <summary>
		/// Tries to find in from the list of available locations in AssetManager the project files which has exactly the project <see cref="Guid"/> as provided in the
		/// parameter list
		/// </summary>
		/// <param name="projectId"></param>
		/// <param name="projectRelPath"></param>
		/// <param name="resources"></param>
		/// <returns></returns>
		public static FileInfo FindProject(Guid projectId, string projectRelPath, AssetManager resources) {
			if (projectId == Guid.Empty) {
				throw new ArgumentException(string.Format("The {0} has its default value!", nameof(projectId)));
			}
			// "?" is treated like an empty relative path.
			if (string.IsNullOrEmpty(projectRelPath) || projectRelPath == "?") {
				throw new ArgumentException(string.Format("{0} is undefined!", nameof(projectRelPath)));
			}
			if (resources == null) {
				throw new ArgumentNullException(string.Format("The provided AssetMamanger {0} is Null!", nameof(resources)));
			}

			foreach (string fsp in resources.PathsToResourceFiles) {
				// Each resource location is tried in order. The first file whose project id
				// matches is returned.
				string cmp = FileSystemNavigation.ReconstructFullPath(fsp, projectRelPath, true);
				if (!string.IsNullOrEmpty(cmp)) {
					//File or folder
					if (File.Exists(cmp)) {
						
						//it should be a file otherwise no association can be done (at the time of the release)
						FileInfo possible_proj_file = new FileInfo(cmp);

						bool found = ProjectHasExpectedId(projectId, possible_proj_file);
						if (found) {
							return possible_proj_file;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Given a provided project file and a <see href=""/>Guid it returns if the project file has exactly the Id provided
		/// </summary>
		/// <param name="projectId"></param>
		/// <param name="projectFile"></param>
		/// <returns></returns>
		public static bool ProjectHasExpectedId(Guid projectId, FileInfo projectFile) {
			if (projectFile == null) {
				throw new ArgumentNullException(string.Format("The project file {0} cannot be null", nameof(projectFile)));
			}
			if (!projectFile.Exists) {
				throw new ArgumentException(string.Format("The project file {0} is invalid!", nameof(projectFile)));
			}

			// To read the id, this opens the whole project with a throwaway data manager. It is
			// costly for large projects.
			ZipProjectIO io = new ZipProjectIO(null);
			ProjectData.ProjectDataManager load_info = new ProjectData.ProjectDataManager(default(ComponentManagerType));
			Project.HierarchicalProject h_file = io.Load(projectFile, load_info);
			if (h_file != null) {
				// A project without a metadata entry never matches.
				if (h_file.ManagedFiles.MetaDataEntry != null && h_file.ManagedFiles.MetaDataEntry.DataManager.ProjectId == projectId) {
					// The project is unloaded and the manager reset on both outcomes, so no loaded
					// state stays after the check.
					io.Unload(h_file);
					load_info.Reset();
					load_info = null;
					return true;
				}
				
				io.Unload(h_file);
				load_info.Reset();
				load_info = null;
				return false;
			}else {
				return false;
			}
		}
	}
}
