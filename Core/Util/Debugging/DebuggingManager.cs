using System.Diagnostics;

namespace SIMULTAN.Util.Debugging
{
    /// <summary>
    /// Holds whether the program shows debug information (ids, internal states) to the user
    /// </summary>
    public class DebuggingManager : PropertyChangedBase
    {
        /// <summary>
        /// The single instance
        /// </summary>
        public static DebuggingManager Instance { get; } = new DebuggingManager();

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
                if (this.SetProperty(ref this.showDebugInfoValue, value))
                    this.NotifyPropertyChanged(nameof(ShowDebugInfo));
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
