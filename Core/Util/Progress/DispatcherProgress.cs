using System;
using System.Windows.Threading;

namespace SIMULTAN.Util.Progress
{
    /// <summary>
    /// Reports progress by running an action on the thread of a dispatcher (usually the UI thread).
    /// Reports from other threads are queued and run in the order they were made.
    /// </summary>
    public class DispatcherProgress<T> : IProgress<T>
    {
        private readonly Action<T> action;
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="action">Called for each report, on the dispatcher's thread</param>
        public DispatcherProgress(Action<T> action, Dispatcher dispatcher)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (dispatcher == null)
                throw new ArgumentNullException(nameof(dispatcher));

            this.action = action;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Runs the action with the value on the dispatcher's thread
        /// </summary>
        /// <param name="value">The progress value</param>
        public void Report(T value)
        {
            if (this.dispatcher.CheckAccess())
                this.action(value);
            else
                this.dispatcher.BeginInvoke(this.action, value);
        }
    }
}
