namespace SIMULTAN.Util.Project
{
    /// <summary>
    /// The outcome of an attempt to recover a project from the folder a crashed session left behind
    /// </summary>
    public enum RecoveryResult
    {
        /// <summary>
        /// Nothing had to be recovered, or nothing could be; the user does not need to do anything
        /// </summary>
        NO_USER_ACTION_REQUIRED,
        /// <summary>
        /// A recovery project file was written; the user should open and check it
        /// </summary>
        RECOVERY_PROJECT_SAVED,
    }
}
