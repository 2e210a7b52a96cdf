using System.Collections.Generic;

namespace SIMULTAN.Project.ProjectUtils {
	/// <summary>
	/// Contains fix lables assiciated with <see cref="ProjectErrCode"/>
	/// </summary>
	public static class FileAccessErrCodeUtils
	{
		/// <summary>
		/// Converts a provided error into a user undertandable label refelcting what caused the error
		/// </summary>
		public static readonly Dictionary<ProjectErrCode, string> Translation = new Dictionary<ProjectErrCode, string>
		{
			{ProjectErrCode.ERR_ON_FILE_DELETE, Lang.CM_PROJECT_ERR_CODE_ON_DELETE  },
			{ProjectErrCode.ERR_ON_FILE_OPEN, Lang.CM_PROJECT_ERR_CODE_ON_OPEN },
			{ProjectErrCode.ERR_ON_DEVELOPER_MISTAKE, Lang.CM_PROJECT_ERR_CODE_ON_DEVELOPER_MISTAKE },
			{ProjectErrCode.ERR_FILE_NOT_FOUND_ON_DELETE, Lang.CM_PROJECT_ERR_CODE_ON_ERR_NOT_FOUND_ON_DELETE},
			{ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, Lang.CM_PROJECT_ERR_CODE_ON_ERR_NOT_FOUND_ON_OPEN}
		};
	}
}
