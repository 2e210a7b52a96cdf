using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace SIMULTAN.UI.Controls.MouseFollowWindow
{
    /// <summary>
    /// A small borderless window that follows the mouse (e.g. to type in exact values during a viewport operation).
    /// The window runs on a thread of its own, so it stays responsive while the viewport is busy.
    /// </summary>
    public class MouseFollowWindowBase : Window
    {
        static MouseFollowWindowBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MouseFollowWindowBase), new FrameworkPropertyMetadata(typeof(MouseFollowWindowBase)));
        }

        /// <summary>
        /// The distance of the window from the mouse position
        /// </summary>
        public static readonly Vector MouseOffset = new Vector(16, 16);

        public MouseFollowWindowBase()
        {
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.Topmost = true;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
        }

        /// <summary>
        /// Moves the window next to a position
        /// </summary>
        /// <param name="screenPosition">The position (mouse position in screen coordinates)</param>
        public void MoveTo(Point screenPosition)
        {
            this.Left = screenPosition.X + MouseOffset.X;
            this.Top = screenPosition.Y + MouseOffset.Y;
        }

        /// <summary>
        /// Creates and shows a window of type <typeparamref name="T"/> on a new thread
        /// </summary>
        /// <param name="owner">The element the window belongs to (e.g. the viewport). The window is closed when the element is unloaded</param>
        /// <param name="viewModel">The data context of the window</param>
        /// <param name="startPosition">The start position in screen coordinates (device independent units)</param>
        /// <returns>A handle to move and close the window</returns>
        public static MouseFollowWindowHandle<T> StartInNewThread<T>(FrameworkElement owner, object viewModel, Point startPosition)
            where T : MouseFollowWindowBase, new()
        {
            Point screenPosition = startPosition;
            var handle = new MouseFollowWindowHandle<T>();
            var created = new ManualResetEventSlim(false);

            var thread = new Thread(() =>
            {
                var window = new T();
                window.DataContext = viewModel;
                window.MoveTo(screenPosition);
                window.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                handle.Window = window;
                window.Show();
                created.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            created.Wait();

            if (owner != null)
            {
                RoutedEventHandler unloaded = null;
                unloaded = (s, e) =>
                {
                    owner.Unloaded -= unloaded;
                    handle.Close();
                };
                owner.Unloaded += unloaded;
            }
            return handle;
        }
    }

    /// <summary>
    /// Handle to a <see cref="MouseFollowWindowBase"/> that runs on a thread of its own. All calls are passed to that thread.
    /// </summary>
    public class MouseFollowWindowHandle<T> where T : MouseFollowWindowBase
    {
        /// <summary>
        /// The window. Only access it on the thread of the window (see <see cref="Invoke(Action{T})"/>).
        /// </summary>
        public T Window { get; internal set; }

        /// <summary>
        /// Moves the window next to a position
        /// </summary>
        /// <param name="screenPosition">The position in screen coordinates</param>
        public void Move(Point screenPosition)
        {
            this.Invoke(w => w.MoveTo(screenPosition));
        }

        /// <summary>
        /// Closes the window and ends its thread
        /// </summary>
        public void Close()
        {
            this.Invoke(w => w.Close());
        }

        /// <summary>
        /// Runs an action on the thread of the window
        /// </summary>
        public void Invoke(Action<T> action)
        {
            var window = this.Window;
            if (window == null)
                return;
            if (window.Dispatcher.CheckAccess())
                action(window);
            else if (!window.Dispatcher.HasShutdownStarted)
                window.Dispatcher.BeginInvoke(action, window);
        }
    }

    /// <summary>
    /// Event arguments telling which input field of a mouse follow window is active
    /// </summary>
    public class DimensionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The index of the active input field
        /// </summary>
        public int ActiveDimension { get; }

        public DimensionChangedEventArgs(int activeDimension)
        {
            this.ActiveDimension = activeDimension;
        }
    }
}
