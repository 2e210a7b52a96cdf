using System.ComponentModel;
using System.Diagnostics;

namespace SIMULTAN.Util.Debugging
{
    /// <summary>
    /// Holds whether the program shows debug information (ids, internal states) to the user
    /// </summary>
    public class DebuggingManager : INotifyPropertyChanged
    {
        /// <summary>
        /// The single instance
        /// </summary>
        public static DebuggingManager Instance { get; } = new DebuggingManager();

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        private bool showDebugInfoValue = false;

        private DebuggingManager() { }

        /// <summary>
        /// The setting chosen by the user. This is the value that is saved.
        /// </summary>
        public bool ShowDebugInfoValue
        {
            get { return this.showDebugInfoValue; }
            set
            {
                if (this.showDebugInfoValue != value)
                {
                    this.showDebugInfoValue = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowDebugInfoValue)));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowDebugInfo)));
                }
            }
        }

        /// <summary>
        /// Whether debug information is shown: when the user has switched it on or while a debugger is attached.
        /// Setting it changes <see cref="ShowDebugInfoValue"/>.
        /// </summary>
        public bool ShowDebugInfo
        {
            get { return this.showDebugInfoValue || Debugger.IsAttached; }
            set { this.ShowDebugInfoValue = value; }
        }
    }
}
