/*
 * View models for two kinds of recent-project entry, compact project files and distributed
 * projects. Each wraps a settings record and an OpenProjectVM that performs the opening. Each
 * subscribes to its record's PropertyChanged, so a changed LastAccess updates the shown access
 * time. Opening a compact project reports failures through the parent. The distributed entry has
 * no handler of its own.
 */
using ComponentBuilder.Settings;
using Microsoft.Win32;
using SIMULTAN.Util;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.MainWindowContent.RecentProjects
{
    public class RecentCompactProjectVM : BaseRecentProjectVM
    {
        #region Content Accessors

        public RecentFileInfo File => file;
        public string FileName => file.File.Name;
        public string FolderPath => file.File.DirectoryName;
        public override DateTime LastAccess => this.file.LastAccess;

        #endregion

        #region Commands

        #region Open

        /// <summary>
        /// Command to open the project
        /// </summary>
        public ICommand OpenCommand { get; protected set; }

        private void OnOpenCommand()
        {
            // A listed file may have been moved, deleted or damaged since; like Browse, the failure is logged and shown
            try
            {
                // The record itself is passed, so the parent can locate the file and update its
                // access time.
                this.parentVM.OpenProject(this.file);
            }
            catch (Exception ex)
            {
                this.parentVM.ShowOpenFailed(ex);
            }
        }
        #endregion

        #endregion

        private RecentFileInfo file;
        public string FullPath => file.File.FullName;
        private OpenProjectVM parentVM;

        public RecentCompactProjectVM(RecentFileInfo file, OpenProjectVM parentVM)
        {
            this.file = file;
            this.parentVM = parentVM;
            this.OpenCommand = new LCommand(x => OnOpenCommand());
            // Subscribing ties the displayed date to the shared record whenever other code changes
            // its LastAccess.
            this.file.PropertyChanged += File_PropertyChanged;
        }

        private void File_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(file.LastAccess))
            {
                // LastAccessString is derived from LastAccess, so it is the property re-announced
                // here.
                NotifyPropertyChanged(nameof(LastAccessString));
            }
        }
    }

    public class RecentDistributedProjectVM : BaseRecentProjectVM
    {
        #region Content Accessors

        public RecentDistributedProject Project => project;
        public override DateTime LastAccess => project.LastAccess;
        public string RepositoryName => new Uri(project.Uri).Segments.Last();
        public string LocalFolder => project.LocalFolder.FullName;
        public string Uri => project.Uri;

        #endregion

        #region Commands

        public ICommand OpenCommand { get; protected set; }

        private void OnOpenCommand()
        {
            this.openProjectVM.OpenProject(project, false);
        }
        #endregion

        private RecentDistributedProject project;
        private OpenProjectVM openProjectVM;

        public RecentDistributedProjectVM(RecentDistributedProject project, OpenProjectVM openProjectVM)
        {
            this.openProjectVM = openProjectVM;
            this.project = project;
            // The same subscription as in the compact entry, keeping the displayed access time in
            // step with the record.
            this.project.PropertyChanged += this.Project_PropertyChanged;
            this.OpenCommand = new LCommand(x => OnOpenCommand());
        }

        private void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(project.LastAccess))
            {
                // This raises LastAccess itself, not LastAccessString.
                NotifyPropertyChanged(nameof(LastAccess));
            }
        }
    }
}
