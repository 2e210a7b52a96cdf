using System;

namespace SIMULTAN.Project.ProjectUtils
{
    /// <summary>
    /// Thrown when a file or folder of a project cannot be accessed. Carries the cause as <see cref="ProjectErrCode"/>,
    /// which <see cref="FileAccessErrCodeUtils"/> translates into a message for the user.
    /// </summary>
    public class ProjectIOException : Exception
    {
        /// <summary>
        /// The path of the file or folder that caused the error
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// A description of the cause for the user (e.g. the program locking a file)
        /// </summary>
        public string Cause { get; }

        /// <summary>
        /// The kind of error
        /// </summary>
        public ProjectErrCode Code { get; }

        /// <summary>
        /// True when the error left the project in a state that cannot be recovered
        /// </summary>
        public bool IsFatal { get; }

        /// <summary>
        /// Creates a new <see cref="ProjectIOException"/>
        /// </summary>
        /// <param name="path">The path of the file or folder that caused the error</param>
        /// <param name="cause">A description of the cause for the user</param>
        /// <param name="code">The kind of error</param>
        /// <param name="isFatal">True when the project cannot be recovered from this error</param>
        /// <param name="innerException">The exception that caused this one, may be null</param>
        public ProjectIOException(string path, string cause, ProjectErrCode code, bool isFatal, Exception innerException)
            : base(string.Format("{0}: {1} ({2})", code, cause, path), innerException)
        {
            this.Path = path;
            this.Cause = cause;
            this.Code = code;
            this.IsFatal = isFatal;
        }
    }
}
