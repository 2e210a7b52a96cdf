using GeometryViewer.Model.Geometry;
using GeometryViewer.Plugins;
using SIMULTAN.Util.UndoRedo;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace GeometryViewer.Model
{
    /// <summary>
    /// Passed to exporter plugins. Unlike the importer and general data, it carries no undo
    /// manager.
    /// </summary>
    public class ExporterPluginData : IExporterPluginData
    {
        /// <summary>
        /// The GeometryModels to evaluate
        /// </summary>
        public ObservableCollection<GeometryModel> Models { get; private set; }
        /// <summary>
        /// The Main window of the application
        /// </summary>
        public System.Windows.Window MainWindow { get; private set; }

        /// <summary>
        /// References are stored as given, without null checks. Plugins work on the same model
        /// collection the caller holds, so adding or removing models is visible on both sides.
        /// </summary>
        public ExporterPluginData(ObservableCollection<GeometryModel> models,
                                  System.Windows.Window mainWindow)
        {
            this.MainWindow = mainWindow;
            this.Models = models;
        }
    }
    /// <summary>
    /// Passed to general plugins. It carries the ribbon instead of the main window.
    /// </summary>
    public class GeneralPluginData : IGeneralPluginData
    {
        /// <summary>
        /// The Ribbon of the Application
        /// </summary>
        public Fluent.Ribbon MainWindowRibbon { get; private set; }
        /// <summary>
        /// The GeometryModels to evaluate
        /// </summary>
        public ObservableCollection<GeometryModel> Models { get; private set; }
        /// <summary>
        /// The undo redo manager
        /// </summary>
        public UndoRedoManager UndoManager { get; private set; }

        public GeneralPluginData(Fluent.Ribbon ribbon,
                                 ObservableCollection<GeometryModel> models,
                                 UndoRedoManager undoManager)
        {
            this.MainWindowRibbon = ribbon;
            this.Models = models;
            this.UndoManager = undoManager;
        }
    }
    /// <summary>
    /// Passed to importer plugins. It carries the undo manager alongside the models and the main
    /// window.
    /// </summary>
    public class ImporterPluginData : IImporterPluginData
    {
        /// <summary>
        /// The GeometryModels to evaluate
        /// </summary>
        public ObservableCollection<GeometryModel> Models { get; private set; }
        /// <summary>
        /// The Main window of the application
        /// </summary>
        public System.Windows.Window MainWindow { get; private set; }
        /// <summary>
        /// The undo redo manager
        /// </summary>
        public UndoRedoManager UndoManager { get; private set; }

        public ImporterPluginData(ObservableCollection<GeometryModel> models,
                                  System.Windows.Window mainWindow,
                                  UndoRedoManager undoManager)
        {
            this.Models = models;
            this.MainWindow = mainWindow;
            this.UndoManager = undoManager;
        }
    }
}
