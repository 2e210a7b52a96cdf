namespace GeometryViewer.View.BackgroundTaskOverlay
{
    /// <summary>
    /// Notifies the user of running background tasks through a <see cref="BackgroundTaskOverlay"/>
    /// </summary>
    public class BackgroundTaskManager
    {
        /// <summary>
        /// The view model of the overlay that displays the running task
        /// </summary>
        public BackgroundTaskOverlayVM OverlayVM { get; }

        /// <summary>
        /// Creates a new manager without a running task (the overlay is hidden)
        /// </summary>
        public BackgroundTaskManager()
        {
            this.OverlayVM = new BackgroundTaskOverlayVM();
        }
    }
}
