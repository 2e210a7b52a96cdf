using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Project;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SIMULTAN.Project.ProjectUtils {
	/// <summary>
	/// Utilities used to create a valid <see href="FileName"/>source file based on the saved project in
	/// a temp location during saving action.
	/// </summary>
	public static class ProjectRecovery {
		/// <summary>
		/// Extract the error logs from the unpack folders and returns the destination dir for the saved project and a list of corresponding errors
		/// </summary>
		/// <param name="_crash_leftowvers"></param>
		/// <returns></returns>
		internal static (DirectoryInfo, List<ProjectErrCode>) ExtractRecoveryInfo(List<DirectoryInfo> _crash_leftowvers)
		{
			if (_crash_leftowvers == null)
				throw new ArgumentNullException(nameof(_crash_leftowvers));

			List<DirectoryInfo> invalid = new List<DirectoryInfo>(); //contains the leftovers for which no error cprresponds
			Dictionary<DirectoryInfo, List<ProjectErrCode>> crash_candidates = new Dictionary<DirectoryInfo, List<ProjectErrCode>>(); //contains error logs and associate directory

			try {
				foreach (DirectoryInfo crash_leftover in _crash_leftowvers) {
					// A leftover folder without err_log.txt, with an unreadable log, or with an
					// empty log is marked invalid. Invalid folders are deleted below.
					FileInfo err_logger = crash_leftover.GetFiles().FirstOrDefault(x => string.Equals(x.Name, "err_log.txt", StringComparison.InvariantCultureIgnoreCase));
					if (err_logger == null) {
						invalid.Add(crash_leftover);
						continue;
					}

					//got the error coresponding to this crash folder
					var err_log = ExceptionToFileWriter.ReadErrorLog(crash_leftover.FullName);
					if (err_log == null) {
						invalid.Add(crash_leftover);
						continue;
					}

					var err_codes = err_log.Select(x => ((ProjectErrCode)x)).ToList();
					if (err_codes.Count == 0) {
						invalid.Add(crash_leftover);
						continue;
					}

					crash_candidates.Add(crash_leftover, err_codes);
				}
			}catch(UnauthorizedAccessException) {  }
			
			try {
				foreach(DirectoryInfo invalid_dir in invalid) {
					// One failed delete ends this loop silently, so later invalid folders stay on
					// disk.
					Directory.Delete(invalid_dir.FullName, true);
				}
			}catch { }


			DirectoryInfo selected_crash = null;
			List<ProjectErrCode> selected_errors = new List<ProjectErrCode>();
			DateTime last_crash = DateTime.MinValue;
			// The candidate whose folder was written most recently wins. If there are no
			// candidates, the result is null with an empty error list.
			foreach(var crash_candidate in crash_candidates) {
				var cd = crash_candidate.Key.LastWriteTime;
				if(cd > last_crash) {
					selected_crash = crash_candidate.Key;
					selected_errors = crash_candidate.Value;
					last_crash = cd;
				}
			}

			return (selected_crash, selected_errors);
		}

		/// <summary>
		/// Extracts and decides if there is a crash that should be recovered. If the crash occured was due to a developer mistake
		/// in the programm, the method tries to save a recovery project next to the crash folder. Otherwise the crash folder is removed.
		/// In both cases the user does not need to do anything unless a recovery project was saved.
		/// </summary>
		/// <param name="_crash_cite"></param>
		/// <param name="_crash_causes"></param>
		/// <returns></returns>
		public static (RecoveryResult, string) AttemptRecovery(DirectoryInfo _crash_cite, IEnumerable<ProjectErrCode> _crash_causes)
		{
			if (_crash_cite == null) {
				throw new ArgumentNullException(string.Format("The crash {0} cannot be null!", nameof(_crash_cite)));
			}
			// An empty set of causes is rejected the same way as null.
			if (_crash_causes == null || _crash_causes.Count() == 0) {
				throw new ArgumentNullException(string.Format("The causes of the crash {0} are unknown!", nameof(_crash_causes)));
			}

			var causes_codes = _crash_causes.Distinct().ToList();
            //if at least one cause is that a developer error was encountered, a recovery is attempted
            if(causes_codes.Any(x => x == ProjectErrCode.ERR_ON_DEVELOPER_MISTAKE)) {
				var extracted_content = ProjectIO.RecoverFromDir(_crash_cite);
				if (extracted_content.Item4 == true) {
					//recreate a file 
					
					//create the expected path of the new project
					string recovery_proj_path = Path.Combine(_crash_cite.Parent.FullName, Path.GetFileNameWithoutExtension(_crash_cite.Name.Replace("~", string.Empty)) + "_RECOVERY.simultan");
					
					
					List<FileInfo> possible_save_content = new List<FileInfo>();
					possible_save_content.AddRange(extracted_content.Item1);
					possible_save_content.AddRange(extracted_content.Item2);
					try {
						// Any earlier recovery file with the same name is overwritten.
						if (File.Exists(recovery_proj_path))
							File.Delete(recovery_proj_path);

						ZipUtils.CreateArchiveFrom(new FileInfo(recovery_proj_path), extracted_content.Item3, possible_save_content, _crash_cite.FullName);
						
						//try delete the folder before
						if (File.Exists(recovery_proj_path)) {
							try {
								Directory.Delete(_crash_cite.FullName, true);
							}catch { }
							return (RecoveryResult.RECOVERY_PROJECT_SAVED, recovery_proj_path);
						}
					}
					catch { }
				}
				// If recovery fails or throws, the crash folder is kept and no path is returned.
				return (RecoveryResult.NO_USER_ACTION_REQUIRED, null);
			}
			else {
				//developer mistake not encountered, the crash folder is removed
				try {
					// Without a developer-mistake cause there is nothing worth recovering, so the
					// folder is removed. Failures here are ignored.
					Directory.Delete(_crash_cite.FullName, true);
				}
				catch { }
				return (RecoveryResult.NO_USER_ACTION_REQUIRED, null);
			}
		}

	}
}
