/*
 * Forwards each project lifecycle stage (post load, pre authentication, post authentication, post
 * open, post close and post unload) to the project's ManagedFiles, which does the actual
 * recalculation of displayable data. Only ExtractPostLoad produces a ProjectData; every other
 * method receives one and passes it on together with any visibility or unloading flags. Every
 * method does nothing when the project or its ManagedFiles is null.
 */
using static SIMULTAN.Project.Project;

namespace SIMULTAN.Project.ProjectData
{
    /// <summary>
    /// This class triggers different recalculations of the displayable project data items in managed files.
    /// </summary>
    public static class ProjectDataExtractor
    {
        public static ProjectData ExtractPostLoad(HierarchicalProject _project)
        {
            if (_project != null && _project.ManagedFiles != null)
            {
                return _project.ManagedFiles.OnExtractPostLoad();
            }

            // Callers get null rather than an empty container when there is no project or no
            // managed files, so they must check the result before use.
            return null;
        }

		public static void ExtractUsersPreAuthenticate(HierarchicalProject _project, ProjectData _displayables)
		{
			if (_project != null && _project.ManagedFiles != null)
			{
				_project.ManagedFiles.OnExtractUsersPreAuthenticate(_displayables);
			}
		}

		public static void DeletePostAuthenticate(HierarchicalProject _project, ProjectData _displayables)
		{
			if (_project != null && _project.ManagedFiles != null)
			{
				_project.ManagedFiles.OnDeletePostAuthenticate(_displayables);
			}
		}

		public static void ExtractPostOpen(HierarchicalProject _project, ProjectData _displayables, bool _user_defined_visibility_ON)
        {
            if (_project != null && _project.ManagedFiles != null)
            {
                _project.ManagedFiles.OnExtractPostOpen(_displayables, _user_defined_visibility_ON);
            }
        }

        /// <summary>
        /// Both flags are handed to ManagedFiles unchanged.
        /// </summary>
        public static void AdaptPostClose(HierarchicalProject _project, ProjectData _displayables, 
            bool _user_defined_visibility_ON, bool _unloading_follows)
        {
            if (_project != null && _project.ManagedFiles != null)
            {
                _project.ManagedFiles.OnAdaptPostClose(_displayables, _user_defined_visibility_ON, _unloading_follows);
            }
        }

        public static void DeletePostUnload(HierarchicalProject _project, ProjectData _displayables)
        {
            if (_project != null && _project.ManagedFiles != null)
            {
                _project.ManagedFiles.OnDeletePostUnload(_displayables);
            }
        }
    }
}
