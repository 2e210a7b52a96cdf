using SIMULTAN.Project.ProjectUtils;
using System;
using System.Collections.Generic;

namespace SIMULTAN.Project.ProjectUtils {
	/// <summary>
	/// Usefull to encapsulate multiplke <see cref="ProjectIOException"/> to define them as one thrwon exception. Throw when calling delete on the project folder
	/// </summary>
	public class ProjectIOMultiException : Exception
	{
		/// <summary>
		/// The list of <see cref="ProjectIOException"/> at the moment of calling <see cref="FileUtils.DeleteFilesSkipIn(System.IO.DirectoryInfo, System.Collections.Generic.IEnumerable{string})"/>
		/// </summary>
		public List<ProjectIOException> IndividualExceptions { get; }

		/// <summary>
		/// Creates a <see cref="ProjectIOMultiException"/> combining a group of specific errors
		/// </summary>
		/// <param name="exceptions"></param>
		public ProjectIOMultiException(List<ProjectIOException> exceptions) 
		{
			// When null is passed, IndividualExceptions stays null, so callers must check it
			// before iterating. Otherwise the list is copied, so later changes to the caller's
			// list do not show up here.
			if (exceptions != null)
			{
				//We use the concrete types to avoid un-catched exceptions while serializing
				this.IndividualExceptions = new List<ProjectIOException>(exceptions);
			}
		}
	}
}
