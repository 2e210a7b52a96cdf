using System;

namespace ComponentBuilder.ViewNEW.AutoUpdate
{
    /// <summary>
    /// Represents a task executed by the updater
    /// </summary>
    public interface IUpdaterTask
    {
        /// <summary>
        /// True, if the updater shall continue if an error occurs. False, if it shall cancel
        /// </summary>
        bool ContinueOnError { get; }

        /// <summary>
        /// Runs this task
        /// </summary>
        /// <param name="progress">Callback for progress. The double[0;1] is progress, the string is the current step and the bool represents an error</param>
        /// <returns>True, if successfull, false, if an error occured</returns>
        bool Run(IProgress<(double progress, string step, bool isError)> progress);
    }
}
