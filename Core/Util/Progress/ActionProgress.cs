using System;

namespace SIMULTAN.Util.Progress
{
    /// <summary>
    /// Reports progress by calling an action directly on the reporting thread
    /// (unlike <see cref="System.Progress{T}"/>, which posts to the synchronization context)
    /// </summary>
    public class ActionProgress<T> : IProgress<T>
    {
        private readonly Action<T> action;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="action">Called for each report</param>
        public ActionProgress(Action<T> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            this.action = action;
        }

        /// <summary>
        /// Calls the action with the value
        /// </summary>
        /// <param name="value">The progress value</param>
        public void Report(T value)
        {
            this.action(value);
        }
    }
}
