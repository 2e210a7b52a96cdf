using System.Collections.ObjectModel;
using System.IO;
using GeometryViewer.Model;

namespace GeometryViewer.Plugins
{
    /// <summary>
    /// A geometry exporter for GeometryViewer plugins
    /// </summary>
    public interface IExporterPlugin
    {
        /// <summary>
        /// Export a component model to the specified file
        /// </summary>
        /// <param name="file">The destination file</param>
        /// <param name="data">The model selected for export</param>
        void Export(FileInfo file, IExporterPluginData data);

        /// <summary>
        /// The lable used for filtering valid file types in Open/Save dialogs.
        /// Will not be displayed in the ribbons
        /// </summary>
        string FileDialogFilterText { get; }

        /// <summary>
        /// The file extensions to use for filtering valid file types in Open/Save dialogs.
        /// File extensions are separated by ';'.
        /// Example '*.geo.xml' or '*.xml;*.json;'
        /// </summary>
        string FileDialogFilterExtensions { get; }

        /// <summary>
        /// Called when the plugin is first loaded.
        /// Can be used to add content to the GeometryViewer ribbons or similar one-time tasks
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// The interface for the input of GeometryViewer exporter plugins
    /// </summary>
    public interface IExporterPluginData
    {
        /// <summary>
        /// The selected models
        /// </summary>
        ObservableCollection<GeometryModel> Models { get; }

        /// <summary>
        /// GeometryViewer's main window. Can be set as the owner to create a modal dialog
        /// </summary>
        System.Windows.Window MainWindow { get; }
    }
}
