using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SIMULTAN.Util.Collections
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}"/> whose notifications can be switched off while many elements are changed.
    /// Switching them on again raises a single <see cref="NotifyCollectionChangedAction.Reset"/> when anything has changed
    /// in the meantime.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        private bool suppressNotification = false;
        private bool changedWhileSuppressed = false;

        /// <summary>
        /// While true, no CollectionChanged and PropertyChanged events are raised
        /// </summary>
        public bool SuppressNotification
        {
            get { return this.suppressNotification; }
            set
            {
                if (this.suppressNotification == value)
                    return;

                this.suppressNotification = value;
                if (!value && this.changedWhileSuppressed)
                {
                    this.changedWhileSuppressed = false;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.suppressNotification)
                this.changedWhileSuppressed = true;
            else
                base.OnCollectionChanged(e);
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.suppressNotification)
                base.OnPropertyChanged(e);
        }
    }
}
