using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using ComponentBuilder.Properties;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.Util.Debugging;
using System.Collections.ObjectModel;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.Settings
{
    /// <summary>
    /// Global settings for the application
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Created by the static constructor before first use, so Instance is never null.
        /// </summary>
        private static AppSettings instance;
        private UITheme theme;

        /// <summary>
        /// Global instance
        /// </summary>
        public static AppSettings Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Automatically generated GUID for this instance of the appliczation
        /// </summary>
        public Guid ApplicationId { get; }

        #region GENERIC

        /// <summary>
        /// Determines if the property editor should show properties by key or alphabetical
        /// </summary>
        public PropertyEditorSortMode PropertySortMode { get; set; }

        /// <summary>
        /// The position and size of the main window
        /// </summary>
        public Rect MainWindowPositionSize { get; set; }

        /// <summary>
        /// Determines, if the main window is maximized
        /// </summary>
        public bool MainWindowIsMaximized { get; set; }

        /// <summary>
        /// The version number for which the settings are valid
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Show the terms dialog (EULA) when starting the application
        /// </summary>
        public bool ShowTermsDialog { get; set; }

        #endregion

        #region Theme

        /// <summary>
        /// The global theme
        /// </summary>
        public UITheme Theme
        {
            get { return theme; }
            set {
                // The theme is applied only when the reference changes, so assigning the current
                // theme again does nothing. The value must not be null, because Apply is called on
                // it.
                if (!Object.ReferenceEquals(theme, value))
                {
                    theme = value;
                    theme.Apply();
                }
            }
        }

        #endregion

        #region Excel Tools
        /// <summary>
        /// Overwrite existing result files when executing an Excel Tool
        /// </summary>
        public bool OverwriteExcelResults { get; set; }
        #endregion

        #region ShowDebugInfo
        /// <summary>
        /// Should the debug information be shown to te user? Forwards to <see cref="DebuggingManager.ShowDebugInfo"/>.
        /// </summary>
        public bool ShowDebugInfo
        {
            // There is no backing field. The value lives in DebuggingManager, so all AppSettings
            // objects share it.
            get { return DebuggingManager.Instance.ShowDebugInfo; }
            set { DebuggingManager.Instance.ShowDebugInfo = value; }
        }
        #endregion

        #region DragScroll

        /// <summary>
        /// Get or sets the Speed by which the view is scrolled when dragging close to the edge of a scroll area
        /// </summary>
        public double DragScrollSpeed
        {
            // Speed and Range are static on ScrollOnDragBehaviour, so changing them affects every
            // scroll area and every AppSettings object.
            get { return ScrollOnDragBehaviour.Speed; }
            set
            {
                if (ScrollOnDragBehaviour.Speed != value)
                {
                    ScrollOnDragBehaviour.Speed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the scroll area for <see cref="ScrollOnDragBehaviour"/>
        /// </summary>
        public double DragScrollArea
        {
            get { return ScrollOnDragBehaviour.Range; }
            set
            {
                if (ScrollOnDragBehaviour.Range != value)
                {
                    ScrollOnDragBehaviour.Range = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Should the current window layout be ignored
        /// </summary>
        public bool ResetLayout { get; set; }

        /// <summary>
        /// Should the settings file be deleted?
        /// </summary>
        public bool ResetSettings { get; set; }

        /// <summary>
        /// Should the saved credentials be removed?
        /// </summary>
        public bool ClearCredentials { get; set; }

        /// <summary>
        /// Gets a list of recent component projects
        /// </summary>
        public ObservableCollection<RecentFileInfo> RecentProjects { get; private set; }

        /// <summary>
        /// The recent locally stored distributed projects
        /// </summary>
        public ObservableCollection<RecentDistributedProject> RecentDistributedProjects { get; private set; }

        /// <summary>
        /// Gets the maximum number of entries in <see cref="RecentProjects"/>
        /// </summary>
        public int MaxRecentProjectCount { get { return 20; } }

        /// <summary>
        /// Path to the application data directory for settings files
        /// </summary>
        public string SettingsDirectory
        {
            // The folder lies in the per-user application data folder and ends with "/". Callers
            // append file names directly.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Simultan/"; }
        }

        /// <summary>
        /// Path to the docking layout persitance file
        /// </summary>
        public FileInfo DockingLayoutFile
        {
            get { return new FileInfo(SettingsDirectory + "/componentbuilder.xml"); }
        }

        /// <summary>
        /// Gets the stored credentials
        /// </summary>
        public Dictionary<string, StoredCredential> StoredCredentials { get; private set; }

        /// <summary>
        /// Encoding used for settings and project files
        /// </summary>
        public Encoding Encoding
        {
            // Used by AppSettingsIO.Save for the XML writer. Changing it changes the encoding of
            // every settings file written afterwards.
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// The encryption key for credentials saved in the settings file
        ///
        /// This key is NOT secure, but somewhat protects credentials from magually opening the
        /// settings file and reading the passwords directly.
        /// </summary>
        public byte[] EncryptionKey
        {
            // Each read builds a new array, so a caller modifying the returned bytes does not
            // affect later reads.
            get { return ASCIIEncoding.ASCII.GetBytes(@"<ENCRYPTION-KEY>"); }
        }

        #region Updates
        public string UpdateServiceUri { get; set; }
        public string UpdateServiceBranch { get; set; }
        #endregion

        #region Plugins

        /// <summary>
        /// All disabled plugins
        /// </summary>
        public ObservableCollection<FileInfo> DisabledPlugins { get; }

        #endregion

        static AppSettings()
        {
            instance = new AppSettings();
        }

        /// <summary>
        /// Creates a new settings object containing default values
        /// </summary>
        public AppSettings()
        {
            // A new GUID is created for every object. It is not written by AppSettingsIO, so it
            // differs on every start.
            this.ApplicationId = Guid.NewGuid();
            this.DisabledPlugins = new ObservableCollection<FileInfo>();

            // Defaults are applied first. Load then overwrites only the values present in the
            // file.
            LoadDefault();
        }

        /// <summary>
        /// Loads the default values for this settings object
        /// </summary>
        public void LoadDefault()
        {
            // The collections are replaced by new instances, so anything bound to the old
            // instances no longer sees changes. DisabledPlugins is not reset here.
            RecentProjects = new ObservableCollection<RecentFileInfo>();
            StoredCredentials = new Dictionary<string, StoredCredential>();
            RecentDistributedProjects = new ObservableCollection<RecentDistributedProject>();

            MainWindowIsMaximized = false;
            MainWindowPositionSize = new Rect(100, 100, 1280, 768);
            ShowTermsDialog = true;
            Version = new Version(0, 0, 0, 0);


            PropertySortMode = PropertyEditorSortMode.Key;
            // The Theme setter applies the theme immediately, so constructing an AppSettings
            // object applies the generic theme.
            Theme = UITheme.Generic;


            ResetLayout = false;
            ResetSettings = false;
            ClearCredentials = false;
            // Forwards to DebuggingManager, so resetting defaults also changes the global debug
            // flag.
            ShowDebugInfo = false;

            //Excel Tools
            OverwriteExcelResults = true;
            ShowDebugInfo = false;

            UpdateServiceUri = "https://update-service.example/SimultanService//";
            UpdateServiceBranch = "stable";
        }
    }


    /// <summary>
    /// Information about a recently opened project
    /// </summary>
    public abstract class BaseRecentProjectInfo : INotifyPropertyChanged
    {
        private DateTime lastAccess;

        /// <summary>
        /// Date of last access
        /// </summary>
        public DateTime LastAccess
        {
            get { return this.lastAccess; }
            set { this.lastAccess = value; NotifyPropertyChanged("LastAccess"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Derived classes copy per-project settings into this entry. The argument is typed as
        /// object so that each derived class can check for its own project type.
        /// </summary>
        public abstract void SettingsFromProject(object project);
    }

    public class RecentDistributedProject : BaseRecentProjectInfo
    {
        /// <summary>
        /// The local folder of the project
        /// </summary>
        public DirectoryInfo LocalFolder { get; private set; }

        /// <summary>
        /// The remote URI of the project
        /// </summary>
        public string Uri { get; private set; }

        /// <summary>
        /// True iff the project uses remote credentials
        /// </summary>
        public bool HasCredentials { get; set; }

        /// <summary>
        /// The username used for remote operations
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The password used for remote operations
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Creates a new project information
        /// </summary>
        /// <param name="localFolder">The local folder of the project</param>
        /// <param name="uri">The remote URI of the project</param>
        /// <param name="lastAccess">The date on which the project was last accessed</param>
        public RecentDistributedProject(DirectoryInfo localFolder, string uri, DateTime lastAccess)
        {
            LocalFolder = localFolder;
            LastAccess = lastAccess;
            HasCredentials = false;
            Uri = uri;
        }

        /// <summary>
        /// Creates a new project information using credentials
        /// </summary>
        /// <param name="localFolder">The local folder of the project</param>
        /// <param name="uri">The remote URI of the project</param>
        /// <param name="lastAccess">The date on which the project was last accessed</param>
        /// <param name="userName">The username for remote operations</param>
        /// <param name="password">The password for remote operations</param>
        public RecentDistributedProject(DirectoryInfo localFolder, string uri, DateTime lastAccess, string userName, string password) : this(localFolder, uri, lastAccess)
        {
            // The chained constructor first sets HasCredentials to false, and this constructor
            // sets it back to true.
            Username = userName;
            Password = password;
            HasCredentials = true;
        }

        /// <summary>
        /// Updates this class to reflect the settings used in the referenced project
        /// 
        /// <para>
        /// Used by <see cref="RecentDistributedProject"/> to track credentials used for distributed access
        /// </para>
        /// </summary>
        public override void SettingsFromProject(object project)
        {
            // Any other project type leaves this entry unchanged.
            if (project is SIMULTAN.Project.Project.DistributedProject distributedProject)
            {
                if (distributedProject.StoreCredentials)
                {
                    this.HasCredentials = true;
                    this.Username = distributedProject.Username;
                    this.Password = distributedProject.Password;
                }
                else
                {
                    // When the project does not store credentials, they are cleared to empty
                    // strings rather than null.
                    this.HasCredentials = false;
                    this.Username = "";
                    this.Password = "";
                }
            }
        }
    }
}
