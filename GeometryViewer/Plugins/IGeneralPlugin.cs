using Fluent;
using GeometryViewer.Model;
using SIMULTAN.Util.UndoRedo;
using System.Collections.ObjectModel;

namespace GeometryViewer.Plugins
{
    /// <summary>
    /// The interface for a general, all-purpose plugin 
    /// </summary>
    public interface IGeneralPlugin
    {
        /// <summary>
        /// Is called once, when the plugin is first loaded
        /// </summary>
        void Initialize();

        /// <summary>
        /// Is called just after the component tree and editors are loaded
        /// </summary>
        void Load(IGeneralPluginData data);
    }

    /// <summary>
    /// The interface for the input of a general plugin
    /// </summary>
    public interface IGeneralPluginData
    {
        /// <summary>
        /// Ribbon containing the main ribbon for GeometryViewer.
        /// This can be used to add content to the ribbon
        /// </summary>
        Ribbon MainWindowRibbon { get; }

        /// <summary>
        /// The loaded models
        /// </summary>
        ObservableCollection<GeometryModel> Models { get; }

        /// <summary>
        /// GeometryViewer's main <see cref="UndoRedoManager"/>
        /// </summary>
        UndoRedoManager UndoManager { get; }

    }
}
