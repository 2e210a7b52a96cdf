using System;
using System.IO;
using System.Text;

namespace GeometryViewer.Model
{
    /// <summary>
    /// Application wide settings of the GeometryViewer (file locations, reset flags and values that are
    /// stored in the user settings file)
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// The singleton instance of the AppSettings
        /// </summary>
        public static AppSettings Instance => instance;
        private static AppSettings instance = new AppSettings();

        /// <summary>
        /// Path to the directory that holds the user settings file and the docking layout.
        /// Ends with a '/', the file names are appended directly.
        /// </summary>
        public string UserSettingsDirectory { get; set; }

        /// <summary>
        /// The file that stores the docking layout of the GeometryViewer window
        /// </summary>
        public FileInfo LayoutFile
        {
            get { return new FileInfo(UserSettingsDirectory + "geometryviewer_layout.xml"); }
        }

        /// <summary>
        /// Encoding used for the settings files
        /// </summary>
        public Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// The geometric tolerance used when comparing positions
        /// </summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// How long (in milliseconds) to wait after the last change before the offset surfaces are recalculated
        /// </summary>
        public int OffsetSurfaceRecalcDelay { get; set; }

        /// <summary>
        /// When true, the docking layout is neither loaded nor saved until the next start
        /// </summary>
        public bool ResetLayout { get; set; }

        /// <summary>
        /// When true, the user settings are not saved until the next start
        /// </summary>
        public bool ResetSettings { get; set; }

        /// <summary>
        /// Creates a new settings object containing the default values
        /// </summary>
        public AppSettings()
        {
            this.UserSettingsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Simultan/";
            this.Tolerance = 0.0001;
            this.OffsetSurfaceRecalcDelay = 500;
            this.ResetLayout = false;
            this.ResetSettings = false;
        }
    }
}
