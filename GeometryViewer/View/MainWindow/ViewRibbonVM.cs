using GeometryViewer.Model;

namespace GeometryViewer.View.MainWindow
{
    /// <summary>
    /// Backend for the View tab of the ribbon
    /// </summary>
    public class ViewRibbonVM : System.ComponentModel.INotifyPropertyChanged
    {
        private MainWindowVM parentVM;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Determines if offset surfaces are shown
        /// </summary>
        public bool ShowOffsetSurfaces { get => UserSettings.Instance.ShowOffsetSurfaces; 
            set => UserSettings.Instance.ShowOffsetSurfaces = value; }

        /// <summary>
        /// The point size
        /// </summary>
        public double PointSize { get => UserSettings.Instance.PointSize.Width;
            // Width and height are both set to the value, so the stored size stays square; the
            // getter reads only the width.
            set => UserSettings.Instance.PointSize = new System.Windows.Size(value,value);
        }

        /// <summary>
        /// The point size as integer
        /// </summary>
        public string PointSizeText => ((int)PointSize).ToString();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentVM">Parent <see cref="MainWindowVM"/></param>
        public ViewRibbonVM(MainWindowVM parentVM)
        {
            this.parentVM = parentVM;
            UserSettings.Instance.PropertyChanged += UserSettings_PropertyChanged;
        }

        /// <summary>
        /// The setters raise nothing themselves; bindings learn of changes only through this relay,
        /// and other settings are ignored.
        /// </summary>
        private void UserSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(UserSettings.ShowOffsetSurfaces))
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowOffsetSurfaces)));
            else if (e.PropertyName == nameof(UserSettings.PointSize))
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PointSize)));
                // PointSizeText is derived from PointSize, so it is raised too; the cast
                // truncates, e.g. 2.7 gives "2".
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PointSizeText)));
            }
        }
    }
}
