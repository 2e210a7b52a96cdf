/*
 * Acts as the view model of the geometry editor's main window. The constructor loads the root
 * model from the instance's resource file, or creates an empty one with a single layer when the
 * file does not exist. It registers that model and, recursively, its linked models with the
 * geometry service, the instance and the Models collection. Handlers on Models, on each model's
 * Replaced and PropertyChanged events and on the selection keep ActiveLayer, LastActiveLayer and
 * WindowTitle in step. Commands lead to plugin import and export, saving, and update-merge of a
 * simgeo file with undo. OnClosing asks whether to save, then unregisters the whole model tree and
 * expects Models to end up empty.
 */
using GeometryViewer.View.Controls;
using GeometryViewer.View;
using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Service;
using GeometryViewer.Util.Communication;
using GeometryViewer.Util.UndoRedo;
using GeometryViewer.View.GeoReferences;
using GeometryViewer.View.GeometryManager;
using GeometryViewer.View.PropertyEditor;
using GeometryViewer.IO;
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.View.Viewport;
using GeometryViewer.View.BackgroundTaskOverlay;
using Microsoft.Win32;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

using GeometryViewer.View.MainWindow;
using GeometryViewer.View.PropertyEditor;
using GeometryViewer.Model.Geometry;
using GeometryViewer.View.GeometryManager;

using SIMULTAN.UI.Services;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GeometryViewer.Plugins;
using GeometryViewer.View;
using GeometryViewer.Util.Communication;
using GeometryViewer.Model.CommunicationTransfer;
using SIMULTAN.DataExchange;
using SIMULTAN.Util.UndoRedo;
using GeometryViewer.Util.UndoRedo;
using GeometryViewer.View.GeoReferences;
using GeometryViewer.Service;
using GeometryViewer.Model;
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.OffsetSurface;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util;

using MessageType = GeometryViewer.Util.Communication.MessageType;

namespace GeometryViewer.View
{
    /// <summary>
    /// View Model for the Main Window
    /// </summary>
    public class MainWindowVM : ServiceProviderVM
    {
        /// <summary>
        /// Defines a delegate for events that are related to focus changing.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="vm">The vm that is associated with the focus change.</param>
        public delegate void FocusChangedEventHandler(object sender, SIMULTAN.UI.Controls.BaseDockWidgetVM vm);

        #region Sub Models


        /// <summary>
        /// Created on the first read of ViewportVM and cached; the constructor first reads it when
        /// it fills Documents, after Models exists and the root model is registered.
        /// </summary>
        private CustomViewportVM viewportVM;
        /// <summary>
        /// Gets the viewport view model
        /// </summary>
        public CustomViewportVM ViewportVM
        {
            get
            {
                if (viewportVM == null) { viewportVM = new CustomViewportVM(this.Models, this); }
                return viewportVM;
            }
        }

        /// <summary>
        /// Created on the first read of HomeRibbonVM and cached afterwards.
        /// </summary>
        private HomeRibbonVM homeRibbonVM;
        /// <summary>
        /// Gets the Home Ribbon View Model
        /// </summary>
        public HomeRibbonVM HomeRibbonVM
        {
            get
            {
                if (homeRibbonVM == null) { homeRibbonVM = new HomeRibbonVM(this); }
                return homeRibbonVM;
            }
        }

        /// <summary>
        /// Created on the first read of ViewRibbonVM and cached afterwards.
        /// </summary>
        private ViewRibbonVM viewRibbonVM;
        /// <summary>
        /// Gets the View Ribbon View Model
        /// </summary>
        public ViewRibbonVM ViewRibbonVM
        {
            get
            {
                if (viewRibbonVM == null) { viewRibbonVM = new ViewRibbonVM(this); }
                return viewRibbonVM;
            }
        }

        /// <summary>
        /// Gets the property editor view model 
        /// </summary>
        public PropertyEditorVM PropertyEditorVM { get; }

        /// <summary>
        /// Gets the Geometry Manger View Model
        /// </summary>
        public GeometryManagerVM GeometryManagerVM { get; }

        /// <summary>
        /// Gets the Geo-Reference View Model
        /// </summary>
        public GeoReferenceManagerVM GeoReferenceManagerVM { get; }
        #endregion

        //Models
        private GeometryModel rootModel;
        /// <summary>
        /// Gets the root model associated with the MainWindow
        /// </summary>
        public GeometryModel RootModel
        {
            get { return rootModel; }
            // WindowTitle is derived from RootModel.File.Name, so the setter notifies that
            // property as well.
            private set { rootModel = value; this.NotifyPropertyChanged(nameof(RootModel)); this.NotifyPropertyChanged(nameof(WindowTitle)); }
        }

        /// <summary>
        /// Gets the list of all models
        /// </summary>
        public ObservableCollection<GeometryModel> Models { get; private set; }

        /// <summary>
        /// Gets the selection model
        /// </summary>
        public GeometrySelectionModel SelectionModel { get; private set; }

        /// <summary>
        /// Holds the layer chosen when nothing is selected; the getter may report a different layer
        /// while a selection exists.
        /// </summary>
        private Layer activeLayer;
        /// <summary>
        /// Gets or sets the active layer.
        /// </summary>
        public Layer ActiveLayer
        {
            get
            {
                // With an empty selection the stored layer is returned unchanged, even if it is
                // null.
                if (this.SelectionModel.SelectedGeometry.Count == 0)
                    return activeLayer;

                // if the layer of all selected geometries is equal, return the layer of them =>
                // this will override the activeLayer property if a selection is active
                if (this.SelectionModel.SelectedGeometry.All(x => x.Layer == this.SelectionModel.SelectedGeometry.First().Layer))
                {
                    return this.SelectionModel.SelectedGeometry.First().Layer;
                }
                else
                {
                    // Null here means the selection spans several layers, for example one geometry
                    // on layer "0" and one on another layer.
                    return null;
                }
            }
            // The comparison uses the field, not the getter, so assigning the layer that the
            // selection already reports still writes the field. Every accepted value is also
            // copied to LastActiveLayer.
            set { if (activeLayer != value) { activeLayer = value; NotifyPropertyChanged(nameof(ActiveLayer)); LastActiveLayer = value; } }
        }

        private Layer lastActiveLayer;
        /// <summary>
        /// Gets the last active layer.
        /// "ActiveLayer" may be null, because the user can select different layers, this stores the last active one
        /// </summary>
        public Layer LastActiveLayer
        {
            get { return lastActiveLayer; }
            // Null writes are ignored, so LastActiveLayer keeps the most recent non-null layer;
            // for example, setting ActiveLayer to null leaves it as it was.
            private set { if (value != null) { this.lastActiveLayer = value; NotifyPropertyChanged(nameof(this.LastActiveLayer)); } }
        }

        /// <summary>
        /// Gets or sets the main window
        /// </summary>
        public GeometryViewer.MainWindow MainWindow { get; set; }

        /// <summary>
        /// Gets the list of documents (main property)
        /// </summary>
        public ObservableCollection<object> Documents { get; private set; }

        /// <summary>
        /// Gets the list of anchorables (tool windows)
        /// </summary>
        public ObservableCollection<object> Anchorables { get; private set; }

        /// <summary>
        /// Gets the Undo/Redo Manager for the tool
        /// </summary>
        public UndoRedoManager UndoManager { get; private set; }

        /// <summary>
        /// Gets the background task manager, which is used to notify the user of running background tasks
        /// </summary>
        public BackgroundTaskManager BackgroundTaskManager { get; private set; }

        /// <summary>
        /// Defines an event that is raised when the focus of a widget changes
        /// </summary>
        public event FocusChangedEventHandler FocusChanged;



        /// <summary>
        /// Gets the information about the current geometry instance
        /// </summary>
        public GeometryViewer.Service.GeometryViewerInstance Instance { get; }

        /// <summary>
        /// Gets the geometry service
        /// </summary>
        internal GeometryViewer.Service.GeometryViewerService GeometryService { get; }

        /// <summary>
        /// Gets the title of the main window
        /// </summary>
        public string WindowTitle
        {
            get
            {
                // Recomputed on every read. The RootModel setter and GeometryModel_PropertyChanged
                // raise the change notification for it.
                return String.Format(Lang.GEO_MAINWINDOW_TITLE, RootModel.File.Name);
            }
        }

        /// <summary>
        /// Gets the component manager
        /// </summary>
        public IComponentGeometryExchange ComponentManager { get; private set; }

        #region Commands

        /// <summary>
        /// Gets the Command for closing the application
        /// </summary>
        public ICommand ExitCommand { get; private set; }

        /// <summary>
        /// Gets the command for import 3D geometry and add it to the current geometry
        /// </summary>
        public ICommand ImportCommand { get; private set; }

        /// <summary>
        /// Gets the command for export the current geometry 
        /// </summary>
        public ICommand ExportCommand { get; private set; }

        /// <summary>
        /// Gets the command for save the geometry
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Gets the command for the updating the current geometry with the selcted
        /// geometry
        /// </summary>
        public ICommand UpdateMergeCommand { get; private set; }
        #endregion

        #region Constructor


        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="instance">The <see cref="GeometryViewerInstance"/> this window should display</param>
        /// <param name="serviceProvider">The service provider</param>
        /// <param name="geometryService">The geometry service</param>
        public MainWindowVM(GeometryViewerInstance instance, IServicesProvider serviceProvider, GeometryViewerService geometryService) : base (serviceProvider)
        {
            // Only instance is checked here; geometryService is dereferenced on the next lines.
            if (instance == null) { throw new ArgumentNullException(String.Format(Lang.GEO_EXC_ARGUMENT_NULL_OR_EMPTY, nameof(instance))); }

            this.Instance = instance;
            
            this.GeometryService = geometryService;
            // Removing before adding leaves at most one subscription of this VM's handler.
            // OnClosing removes it again.
            this.GeometryService.ImporterWarning -= GeometryService_ImporterWarning;
            this.GeometryService.ImporterWarning += GeometryService_ImporterWarning;

            //get file from resource 
            var modelFile = instance.ComponentGeometryExchange.GetFileFromResourceIndex(instance.ResourceKey);

            // ComponentManager must be set before RegisterModel runs, because RegisterModel uses
            // it to map model files to resource indices.
            this.ComponentManager = instance.ComponentGeometryExchange;
            this.UndoManager = new UndoRedoManager();
            this.BackgroundTaskManager = new BackgroundTaskManager();

            // The property editor is created before Models and SelectionModel are assigned.
            this.PropertyEditorVM = new PropertyEditor.PropertyEditorVM(this, this.ServiceProvider);

            //Commands
            this.ExitCommand = new LCommand((x) => { this.MainWindow.Close(); });
            // Each command ignores its parameter and calls one private handler.
            this.ImportCommand = new LCommand((x) => { this.OnImport(); });
            this.ExportCommand = new LCommand((x) => { this.OnExport(); });
            this.SaveCommand = new LCommand((x) => { this.OnSave(); });
            this.UpdateMergeCommand = new LCommand((x) => { this.OnUpdateMerge(); });

            // The handler is attached before any model is registered, so every Add caused by
            // RegisterModel subscribes that model's events and runs GeometryModelReplaced.
            this.Models = new ObservableCollection<GeometryModel>();
            this.Models.CollectionChanged += this.Models_CollectionChanged;

            GeometryModel geometry = null;
            List<GeometryModel> loadReferences = new List<GeometryModel>();

            // An existing resource file is loaded; otherwise an empty model is built that points
            // at the not-yet-existing file.
            if (modelFile.Exists)
            {
                // This snapshot of the service's models is taken before Load and is passed, with
                // the loaded geometry, to LoadReferences.
                var storedBefore = geometryService.Models.ToList();
                geometry = SimGeoIO.Load(modelFile, instance, geometryService, OffsetAlgorithm.Simgeo);
                loadReferences = SimGeoIO.LoadReferences(geometry, storedBefore);
            }
            else
            {
                // The new model gets exactly one white layer named "0", so ActiveLayer below
                // starts non-null.
                var geometryData = new GeometryModelData(this.ComponentManager);
                geometryData.Layers.Add(new Layer(geometryData, "0") { Color = new DerivedColor(System.Windows.Media.Colors.White) });

                // A new model receives a fresh Guid and OperationPermission.None.
                geometry = new GeometryModel(System.Guid.NewGuid(), Lang.GEO_NEW_MODEL_NAME, modelFile, OperationPermission.None, geometryData);
            }

            // The selection model works over the same Models collection, and the instance is given
            // the same selection object.
            this.SelectionModel = new GeometrySelectionModel(this.Models);
            instance.SelectionModel = this.SelectionModel;

            // ActiveLayer depends on the selection, so each selection change re-notifies it.
            SelectionModel.SelectionChanged += this.SelectionModel_SelectionChanged;

            // RegisterModel adds the root model to Models before any of its linked models, so
            // Models[0] is the root model, which OnSave relies on.
            this.RegisterModel(geometry);
            // The window holds the references RegisterModel takes, which closing gives back; the ones
            // loading took are given back here, so that the models leave the store when the window closes.
            loadReferences.ForEach(m => geometryService.RemoveGeometryModel(m));

            // RootModel is assigned only after registration; its setter notifies both RootModel
            // and WindowTitle.
            this.RootModel = geometry;


            // The geometry manager needs UndoManager and SelectionModel, which already exist at
            // this point.
            this.GeometryManagerVM = new GeometryManagerVM(this, this.UndoManager, this.SelectionModel);
            this.GeoReferenceManagerVM = new GeoReferenceManagerVM(this);

            // Picks the root model's first layer, or null if it has none; the setter also seeds
            // LastActiveLayer.
            this.ActiveLayer = this.RootModel.Geometry.Layers.FirstOrDefault();

            // The viewport is the only document.
            this.Documents = new ObservableCollection<object>()
            {
                this.ViewportVM
            };

            // The three tool widgets are docked as anchorables.
            this.Anchorables = new ObservableCollection<object>()
            {
                this.GeometryManagerVM,
                this.PropertyEditorVM,
                this.GeoReferenceManagerVM
            };

            // Every anchorable must derive from BaseToolWidgetVM; any other type would make the
            // cast yield null and the subscription throw.
            foreach (var an in this.Anchorables)
            {
                (an as BaseToolWidgetVM).PropertyChanged += this.MainWindowVM_PropertyChanged;
            }


        }
        #endregion

        /// <summary>
        /// Joins all importer warnings into one message, each followed by a newline: messages "a"
        /// and "b" become "a\nb\n". The result is shown as a single warning.
        /// </summary>
        private void GeometryService_ImporterWarning(System.Collections.Generic.IEnumerable<string> messages)
        {
            var fullMessage = "";
            foreach(var msg in messages)
            {
                fullMessage = fullMessage + msg + "\n";
            }
            GeometryViewer.Util.Communication.CommunicationProvider.Instance.ShowMessage(fullMessage, MessageType.Warning);
        }

        /// <summary>
        /// Receives PropertyChanged from each tool widget. It ties focus to the closed state and
        /// makes the focused widget the only active one.
        /// </summary>
        private void MainWindowVM_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            var vm = sender as BaseToolWidgetVM;

            // Closing a widget clears its focus, and reopening it sets focus, which leads into the
            // IsFocused branch below if the widget raises that change.
            if (e.PropertyName == nameof(BaseToolWidgetVM.IsClosed))
                vm.IsFocused = !vm.IsClosed;

            if (e.PropertyName == nameof(BaseToolWidgetVM.IsFocused))
            {
                if (vm.IsFocused == true)
                {
                    // The loop clears IsActive on every anchorable first, so after the handler
                    // runs exactly one widget is active.
                    foreach (var an in this.Anchorables)
                    {
                        (an as BaseToolWidgetVM).IsActive = false;
                    }
                    vm.IsActive = true;
                    // FocusChanged is raised only when a widget gains focus, never when it loses
                    // it.
                    this.FocusChanged?.Invoke(this, vm);
                }
            }
        }

        /// <summary>
        /// Moves ActiveLayer and LastActiveLayer from old geometry data to new geometry data by
        /// matching layer Id. Models_CollectionChanged calls it with (null, new) on Add and (old,
        /// null) on Remove; Replaced events call it with both.
        /// </summary>
        private void GeometryModelReplaced(GeometryModelData oldModel, GeometryModelData newModel)
        {
            // This reads the getter, so with a selection active it checks the selection's common
            // layer. The assignment then writes the stored field, and when the getter yields null
            // the LastActiveLayer remap below is skipped too.
            if (this.ActiveLayer != null)
            {
                if (this.ActiveLayer.Model == oldModel)
                {
                    if (newModel != null)
                    {
                        // The replacement is looked up by the old layer's Id in the new data, so a
                        // layer keeps its identity across replacement.
                        this.ActiveLayer = newModel.LayerFromId(this.ActiveLayer.Id);
                    }
                    else
                    {
                        this.ActiveLayer = null;
                    }
                }

                if (this.LastActiveLayer.Model == oldModel)
                {
                    if (newModel != null)
                    {
                        this.LastActiveLayer = newModel.LayerFromId(this.LastActiveLayer.Id);
                    }
                    else
                    {
                        this.LastActiveLayer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors edits to a registered model's LinkedModels. Removed links are unregistered
        /// together with their own links, and added links are registered recursively.
        /// </summary>
        private void LinkedModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (GeometryModel model in e.OldItems)
                {
                    this.UnregisterModel(model);
                }
            }

            if (e.NewItems != null)
            {
                foreach (GeometryModel model in e.NewItems)
                {
                    this.RegisterModel(model);
                }
            }
        }

        /// <summary>
        /// Only Add and Remove are handled; Reset, Replace and Move throw NotSupportedException, so
        /// Models must never be cleared or overwritten by index.
        /// </summary>
        private void Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GeometryModel newModel in e.NewItems)
                    {
                        //register to all replaced models
                        newModel.Replaced += this.GeometryModel_Replaced;
                        // PropertyChanged is watched so that a rename of the root model's file
                        // refreshes the title.
                        newModel.PropertyChanged += this.GeometryModel_PropertyChanged;
                        this.GeometryModelReplaced(null, newModel.Geometry);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GeometryModel oldModel in e.OldItems)
                    {
                        // Unsubscribing mirrors the Add case, so a removed model no longer drives
                        // layer remapping or title updates.
                        oldModel.Replaced -= this.GeometryModel_Replaced;
                        oldModel.PropertyChanged -= this.GeometryModel_PropertyChanged;
                        this.GeometryModelReplaced(oldModel.Geometry, null);
                    }
                    break;
                default:
                    throw new NotSupportedException("Operation not supported");
            }
        }

        /// <summary>
        /// Forwards a model's replaced geometry data so the layers are remapped from e.OldGeometry
        /// to e.NewGeometry.
        /// </summary>
        private void GeometryModel_Replaced(object sender, GeometryModelReplacedEventArgs e)
        {
            this.GeometryModelReplaced(e.OldGeometry, e.NewGeometry);
        }

        private void GeometryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The project renames the file of an open model (IGeometryModelStore.FileRenamed)
            if (sender == this.RootModel && e.PropertyName == nameof(GeometryModel.File))
                this.NotifyPropertyChanged(nameof(WindowTitle));
        }

        private void SelectionModel_SelectionChanged(object sender, GeometrySelectionModel.SelectionChangedEventArgs args)
        {
            // ActiveLayer is computed from the selection, so a change notification is enough; no
            // field changes here.
            NotifyPropertyChanged("ActiveLayer");
        }


        /// <summary>
        /// Deregisters a given document/anchorable from the main Logic
        /// </summary>
        /// <param name="document">The document that should be deregistered</param>
        public void DocumentClosed(object document)
        {
            // Removes the object from whichever collection holds it; an object in neither
            // collection is ignored.
            if (this.Documents.Contains(document))
            {
                this.Documents.Remove(document);
            }
            if (this.Anchorables.Contains(document))
            {
                this.Anchorables.Remove(document);
            }
        }

        /// <summary>
        /// This method will be called when the main window is closed
        /// </summary>
        public bool OnClosing()
        {
            //Is a Debugger attached, then prevent that question
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // With a debugger attached the prompt is skipped entirely, and the window closes
                // without saving.
                var result = this.ServiceProvider.GetService<SIMULTAN.UI.Services.IMessageService>().ShowMessage(
                    Lang.GEO_DO_YOU_WANT_TO_SAVE,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxResult.Yes,
                    Lang.GEO_DO_YOU_WANT_TO_SAVE_TITLE,
                    SIMULTAN.UI.Services.MessageType.Question,
                    this.MainWindow);

                // Returning false leaves every model registered, so the window can stay open
                // unchanged.
                if (result == MessageBoxResult.Cancel)
                    return false;
                else if (result == MessageBoxResult.Yes)
                    this.OnSave();
            }

            // Unregistering recurses through LinkedModels and removes each model from Models. Any
            // model still in Models that cannot be reached from the root this way triggers the
            // exception.
            this.UnregisterModel(this.RootModel);
            if (Models.Count != 0)
                throw new Exception("Failed to deregister some models");

            // The warning handler is detached only on a close that goes ahead.
            this.GeometryService.ImporterWarning -= GeometryService_ImporterWarning;

            return true;
        }

        private void OnImport()
        {

            // Without importer plugins no dialog opens; the user only gets a warning.
            if (PluginManager.Instance.ImporterPlugins.Count > 0)
            {
                string filterExtensions = "";
                string filterDescription = "";
                Dictionary<int, IImporterPlugin> indexDir = new Dictionary<int, IImporterPlugin>();

                // For two plugins, "A" with "*.a" and "B" with "*.b" and "*.c", the loop builds
                // "A|*.a|B|*.b;*.c|" and "*.a;*.b;*.c;". After trimming, the filter reads "<all
                // supported>|*.a;*.b;*.c|A|*.a|B|*.b;*.c".
                int index = 2;
                foreach (var plugin in PluginManager.Instance.ImporterPlugins)
                {
                    filterDescription += string.Format("{0}", plugin.FileDialogFilterText);

                    string extension = "";
                    foreach (var ext in plugin.FileDialogFilterExtensions)
                    {
                        filterExtensions = filterExtensions + ext + ";";
                        extension += string.Format("{0};", ext);
                    }

                    //cut last semicolon
                    extension = extension.Substring(0, extension.Length - 1);

                    filterDescription += string.Format("|{0}|", extension);
                    indexDir.Add(index, plugin);
                    index++;
                }

                //cut last semicolon
                filterExtensions = filterExtensions.Substring(0, filterExtensions.Length - 1);
                // Removes the trailing "|" added after the last plugin's extensions. Each plugin
                // must list at least one extension, or the earlier trims would get a negative
                // length.
                filterDescription = filterDescription.Substring(0, filterDescription.Length - 1);

                filterDescription = string.Format("{0}|{1}|{2}", Lang.GEO_IMPORTER_ALL_SUPPORTED, filterExtensions, filterDescription);

                Microsoft.Win32.OpenFileDialog openFileDlg = new OpenFileDialog()
                {
                    Filter = filterDescription,
                    Title = Lang.GEO_IMPORTER_DIALOG_TITLE,
                    CheckFileExists = true,
                    CheckPathExists = true,
                };

                var result = openFileDlg.ShowDialog();

                if (result == true)
                {
                    IImporterPlugin importerResult = null;

                    // The combined entry picks the first plugin that lists the file's extension,
                    // compared case-insensitively with "*" prefixed: "model.A" gives "*.A", which
                    // matches "*.a". When two plugins share an extension, the earlier one wins.
                    if (openFileDlg.FilterIndex == 1)
                    {
                        var finfo = new FileInfo(openFileDlg.FileName);

                        importerResult = PluginManager.Instance.ImporterPlugins.First(x => x.FileDialogFilterExtensions.Any(e => string.Equals(e, "*" + finfo.Extension, StringComparison.OrdinalIgnoreCase)));
                    }
                    else
                    {
                        // The dictionary is keyed from 2, because the dialog's FilterIndex is
                        // 1-based and index 1 is the combined entry.
                        importerResult = indexDir[openFileDlg.FilterIndex];

                    }
                    // The importer receives the live Models collection, the window and the undo
                    // manager.
                    importerResult.Import(new FileInfo(openFileDlg.FileName), new ImporterPluginData(Models, MainWindow, UndoManager));

                }
            }
            else
            {
                CommunicationProvider.Instance.ShowMessage(Lang.GEO_NO_IMPORTER_FOUND, MessageType.Warning);
            }
        }

        private void OnExport()
        {
            // Without exporter plugins no dialog opens; the user only gets a warning.
            if (PluginManager.Instance.ExporterPlugins.Count > 0)
            {
                string filterExtensions = "";
                string filterDescription = "";
                Dictionary<int, IExporterPlugin> indexDir = new Dictionary<int, IExporterPlugin>();

                // Exporters have no combined entry, so keys start at 1 and match the dialog's
                // 1-based FilterIndex directly.
                int index = 1;
                foreach (var plugin in PluginManager.Instance.ExporterPlugins)
                {
                    filterDescription += string.Format("{0}", plugin.FileDialogFilterText);

                    // Here each exporter supplies one extension string rather than a list. Two
                    // exporters give a filter such as "A|*.a|B|*.b".
                    string extension = plugin.FileDialogFilterExtensions;
                    filterExtensions = filterExtensions + plugin.FileDialogFilterExtensions + ";";
                    filterDescription += string.Format("|{0}|", extension);

                    indexDir.Add(index, plugin);
                    index++;
                }

                //cut last semicolon
                filterExtensions = filterExtensions.Substring(0, filterExtensions.Length - 1);
                filterDescription = filterDescription.Substring(0, filterDescription.Length - 1);

                Microsoft.Win32.SaveFileDialog openFileDlg = new SaveFileDialog()
                {
                    Filter = filterDescription,
                    Title = Lang.GEO_EXPORTER_DIALOG_TITLE,
                    CheckPathExists = true,
                };

                var result = openFileDlg.ShowDialog();

                if (result == true)
                {
                    // The chosen exporter receives all models and the window, and writes to the
                    // chosen path.
                    indexDir[openFileDlg.FilterIndex].Export(new FileInfo(openFileDlg.FileName), new ExporterPluginData(Models, MainWindow));
                }
            }
            else
            {
                CommunicationProvider.Instance.ShowMessage(Lang.GEO_NO_EXPORTER_FOUND, MessageType.Warning);
            }
        }

        /// <summary>
        /// The project service is tried first. If it is missing or its Save returns false, the root
        /// model is written to its own file in Merge mode. A failed project save can therefore show
        /// two messages.
        /// </summary>
        private void OnSave()
        {
            try
            {
                bool isSaved = false;


                var projSrc = this.ServiceProvider.GetService<IProjectService>();
                if (projSrc != null)
                {
                    isSaved = projSrc.Save();
                    if (isSaved)
                        CommunicationProvider.Instance.ShowMessage(String.Format(Lang.GEO_SAVED_AT, DateTime.Now.ToString(Lang.GEO_TIME_FORMAT)), MessageType.Information);
                    else
                        CommunicationProvider.Instance.ShowMessage(Lang.GEO_SAVE_OPERATION_FAILED, MessageType.Warning);
                }

                //save at the root file
                if (!isSaved)
                {
                    // Models[0] is the root model, because RegisterModel added it before its
                    // linked models.
                    isSaved = SimGeoIO.Save(this.Models[0], this.Models[0].File, SimGeoIO.WriteMode.Merge);
                    if (isSaved)
                        CommunicationProvider.Instance.ShowMessage(string.Format(Lang.GEO_SAVE_GEO_AT, DateTime.Now.ToString(Lang.GEO_TIME_FORMAT)), MessageType.Information);
                    else
                        CommunicationProvider.Instance.ShowMessage(Lang.GEO_SAVE_GEO_OPERATION_FAILED, MessageType.Warning);
                }                
            }
            catch (ModelInconsistentException ex)
            {
                // Only ModelInconsistentException is caught; any other exception from either save
                // path propagates to the command.
                CommunicationProvider.Instance.ShowMessage(String.Format(Lang.GEO_SAVE_MODEL_INCONSISTENT, ex.Message), MessageType.Warning);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads a chosen simgeo file and merges its geometry into the root model while keeping
        /// existing ids. The pre-merge data is recorded for undo.
        /// </summary>
        private void OnUpdateMerge()
        {
            OpenFileDialog openFileDlg = new OpenFileDialog()
            {
                Filter = "SimGeo (*.simgeo)|*.simgeo",
                Multiselect = false,
                Title = Lang.GEO_UPDATE_MERGE_DIALOG_TITLE,
                CheckFileExists = true,
                CheckPathExists = true,
            };

            var result = openFileDlg.ShowDialog();

            if (result == true)
            {
                var finfo = new FileInfo(openFileDlg.FileName);

                GeometryModel newModel = null;
                // This snapshot is taken before loading and is used in the finally block to find
                // the models that the load added.
                var storedBefore = this.GeometryService.Models.ToList();

                try
                {
                    // The file is loaded through a temporary instance built around the chosen
                    // file, not through this window's Instance.
                    var instance = new TemporaryGeometryViewerInstance(new DummyComponentGeometryExchange(finfo));
                    newModel = SimGeoIO.Load(finfo, instance, this.GeometryService, OffsetAlgorithm.Simgeo);

                    //check if we have all required permissions
                    if (this.RootModel.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.CreateGeometry | GeometryOperationPermissions.DeleteGeometry | GeometryOperationPermissions.EditGeometry)
                        && this.RootModel.Permissions.LayerPermissions.HasFlag(LayerOperationPermissions.CreateLayer | LayerOperationPermissions.DeleteLayer | LayerOperationPermissions.EditLayer))
                    {
                        // This empty data object shares the root's offset query. It is handed to
                        // the merge and then registered in the undo item together with the root
                        // model.
                        var oldGeometry = new GeometryModelData(this.RootModel.Geometry.OffsetQuery);

                        // The merge runs only when every create, delete and edit flag is set for
                        // both geometry and layers. HasFlag with a combined value needs every bit
                        // of it.
                        GeometryModelAlgorithms.UpdateGeometryModelWithExistingIds(this.RootModel.Geometry, newModel.Geometry, oldGeometry);

                        this.UndoManager.Register(new ModelCompleteStateUndoItem(oldGeometry, this.RootModel));
                    }
                    else
                    {
                        CommunicationProvider.Instance.ShowMessage(Lang.GEO_UPDATE_MERGE_MISSING_PERMISSION, MessageType.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, whether loading or merging, is shown as a warning that includes
                    // the exception message.
                    CommunicationProvider.Instance.ShowMessage(String.Format(Lang.GEO_UPDATE_MERGE_FAILED, ex.Message), MessageType.Warning);
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
                finally
                {
                    // make sure the temporary GeometryModel was correctly unregistered
                    if (newModel != null)
                    {
                        // The loaded model (with the models it links to) registers itself with the geometry
                        // service on load, so it is removed here on success, failure or a missing permission.
                        SimGeoIO.LoadReferences(newModel, storedBefore).ForEach(m => this.GeometryService.RemoveGeometryModel(m));
                    }
                }

            }
        }

        /// <summary>
        /// Registers a model with the geometry service, with the instance under the model file's
        /// resource index, and with Models, then subscribes to its links and recurses into them.
        /// Only the Models add checks for duplicates, and the recursion keeps no visited set, so
        /// the link graph must not contain cycles.
        /// </summary>
        private void RegisterModel(GeometryModel model)
        {
            this.GeometryService.AddGeometryModel(model);

            this.Instance.AddModel(this.ComponentManager.GetResourceFileIndex(model.File), model);

            if (!this.Models.Contains(model))
                this.Models.Add(model);

            model.LinkedModels.CollectionChanged += LinkedModels_CollectionChanged;

            model.LinkedModels.ForEach(m => this.RegisterModel(m));
        }

        /// <summary>
        /// Reverses RegisterModel step for step, including the recursion into linked models. The
        /// LinkedModels handler is removed for each model in the tree.
        /// </summary>
        private void UnregisterModel(GeometryModel model)
        {
            this.GeometryService.RemoveGeometryModel(model);

            this.Instance.RemoveModel(this.ComponentManager.GetResourceFileIndex(model.File));

            if (this.Models.Contains(model))
                this.Models.Remove(model);

            model.LinkedModels.CollectionChanged -= LinkedModels_CollectionChanged;

            model.LinkedModels.ForEach(m => this.UnregisterModel(m));
        }
    }
}
