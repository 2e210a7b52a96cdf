using SIMULTAN;
using SIMULTAN.UI;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.PluginManagers.VersionDialog
{
    /// <summary>
    /// Base VM for selecting a version
    /// </summary>
    public abstract class BaseVersionDialogVM : ViewModelBase
    {
        /// <summary>
        /// The available versions
        /// </summary>
        public ICollectionView VersionsView { get; protected set; }

        private VersionVM selectedVersion;
        /// <summary>
        /// The version which is currently selected
        /// </summary>
        public VersionVM SelectedVersion { get { return this.selectedVersion; } set { this.selectedVersion = value; NotifyPropertyChanged(nameof(SelectedVersion)); } }

        /// <summary>
        /// Derived classes fill VersionsView and set the initial selection.
        /// </summary>
        protected BaseVersionDialogVM()
        {

        }
    }
}
