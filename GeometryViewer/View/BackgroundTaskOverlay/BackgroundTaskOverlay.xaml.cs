/*
 * Defines an overlay control and its view model, which report a background task's title, user
 * text, progress, visibility and whether it can be cancelled. Each view model setter raises
 * PropertyChanged even when the value has not changed. Assigning a Worker copies its cancellation
 * support into CanCancel. CancelCommand asks the worker to cancel and then turns off further
 * cancel requests.
 */
using SIMULTAN.Util;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GeometryViewer.View.BackgroundTaskOverlay
{
    /// <summary>
    /// Interaktionslogik für BackgroundTaskOverlay.xaml
    /// </summary>
    public partial class BackgroundTaskOverlay : UserControl
    {
        public BackgroundTaskOverlay()
        {
            this.InitializeComponent();
        }
    }

    public class BackgroundTaskOverlayVM : INotifyPropertyChanged
    {
        private string title;
        public string Title
        {
            get => this.title;
            set
            {
                title = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Title)));
            }
        }

        private string usertext;
        public string UserText
        {
            get => this.usertext;
            set
            {
                usertext = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.UserText)));
            }
        }
        
        private double progress;
        public double Progress
        {
            get => this.progress;
            set
            {
                progress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Progress)));
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get => this.isVisible;
            set
            {
                isVisible = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsVisible)));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private BackgroundWorker worker;
        public BackgroundWorker Worker
        {
            get => worker;
            // The setter writes the canCancel field, not the CanCancel property, so bindings get
            // no notification. Assigning null leaves canCancel as it was.
            set
            {
                worker = value;

                if(worker != null)
                {
                    this.canCancel = worker.WorkerSupportsCancellation;
                }
            }
        }

        public ICommand CancelCommand { get; private set; }

        private bool canCancel;
        public bool CanCancel
        {
            get => this.canCancel;
            set
            {
                this.canCancel = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CanCancel)));
            }
        }
        

        /// <summary>
        /// Defaults go through the setters, but no handler is attached yet. Because CanCancel is
        /// set last, it is always false after construction.
        /// </summary>
        public BackgroundTaskOverlayVM()
        {
            // Defaults
            Worker = null;
            Title = "";
            UserText = "";
            IsVisible = false;
            Progress = 0;
            CanCancel = false;

            // The command parameter x is not used.
            CancelCommand = new LCommand((x) =>
            {
                // BackgroundWorker.CancelAsync throws InvalidOperationException when
                // WorkerSupportsCancellation is false, so this check is needed. CancelAsync only
                // sets CancellationPending, which the running work must check itself.
                if (Worker != null && Worker.WorkerSupportsCancellation)
                    Worker.CancelAsync();

                // CanCancel is cleared even when no worker is set, so a control bound to it can be
                // disabled after one request.
                CanCancel = false;
            });
        }
    }
}
