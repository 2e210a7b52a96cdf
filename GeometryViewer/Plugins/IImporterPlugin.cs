using System.Collections.ObjectModel;
using System.IO;
using GeometryViewer.Model;

namespace GeometryViewer.Plugins
{
    /// <summary>
    /// A geometry importer for GeometryViewer plugins
    /// </summary>
    public interface IImporterPlugin
    {
        /// <summary>
        /// Import a geometry file
        /// </summary>
        /// <param name="file">The source file</param>
        /// <param name="data">The destination model data for the import</param>
        void Import(FileInfo file, IImporterPluginData data);

        /// <summary>
        /// The lable used for filtering valid file types in Open/Save dialogs.
        /// Will not be displayed in the ribbons
        /// </summary>
        string FileDialogFilterText { get; }

        /// <summary>
        /// The file extensions to use for filtering valid file types in Open/Save dialogs.
        /// </summary>
        string[] FileDialogFilterExtensions { get; }

        /// <summary>
        /// Called when the plugin is first loaded.
        /// Can be used to add content to the GeometryViewer ribbons or similar one-time tasks
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// The interface for the input of GeometryViewer importer plugins
    /// </summary>
    public interface IImporterPluginData
    {
        /// <summary>
        /// Destination models
        /// </summary>
        ObservableCollection<GeometryModel> Models { get; }

        /// <summary>
        /// GeometryViewer's main window. Can be set as the owner to create a modal dialog
        /// </summary>
        System.Windows.Window MainWindow { get; }

        /// <summary>
        /// GeometryViewer's main <see cref="UndoRedoManager"/>
        /// </summary>
        SIMULTAN.Util.UndoRedo.UndoRedoManager UndoManager { get; }

    }
}
