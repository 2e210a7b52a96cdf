namespace SIMULTAN.Project.ProjectUtils
{
    /// <summary>
    /// The causes of errors while accessing the files of a project. The numbers are written to the error log of a crashed
    /// project (see <see cref="ProjectRecovery"/>), so they must not change.
    /// </summary>
    public enum ProjectErrCode
    {
        /// <summary>
        /// A file or folder could not be deleted (e.g. because another program holds it)
        /// </summary>
        ERR_ON_FILE_DELETE = 1,
        /// <summary>
        /// A file could not be opened for reading or writing, or its content is not what was expected
        /// </summary>
        ERR_ON_FILE_OPEN = 2,
        /// <summary>
        /// An error in the program itself. A crash with this cause is recovered when the project is opened again.
        /// </summary>
        ERR_ON_DEVELOPER_MISTAKE = 3,
        /// <summary>
        /// A file that was to be deleted did not exist anymore
        /// </summary>
        ERR_FILE_NOT_FOUND_ON_DELETE = 4,
        /// <summary>
        /// A file that was to be opened does not exist
        /// </summary>
        ERR_FILE_NOT_FOUND_ON_OPEN = 5,
        /// <summary>
        /// An error of unknown cause. Treated as <see cref="ERR_ON_DEVELOPER_MISTAKE"/>, so that a recovery is attempted.
        /// </summary>
        UnknownError = ERR_ON_DEVELOPER_MISTAKE,
    }
}
