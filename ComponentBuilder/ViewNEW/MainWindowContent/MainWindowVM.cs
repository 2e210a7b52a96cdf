using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.AutoUpdate;
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.ExcelTools;
using ComponentBuilder.ViewNEW.ExcelTools.Debugging;
using ComponentBuilder.ViewNEW.MainWindowContent.OldUI;
using ComponentBuilder.ViewNEW.NetworkList;
using ComponentBuilder.ViewNEW.Options;
using ComponentBuilder.ViewNEW.Parameters;
using ComponentBuilder.ViewNEW.PluginManagers;
using ComponentBuilder.ViewNEW.ProjectExplorer;
using ComponentBuilder.ViewNEW.PropertyEditor;
using ComponentBuilder.ViewNEW.Users;
using ComponentBuilder.ViewNEW.ValueFields;
using EXCELImportExport;
using SIMULTAN;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using SitePlanner.ValueMapping;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.MainWindowContent
{
    public class MainWindowVM : ServiceProviderVM, IAssetManagerService
    {
        #region COMMANDS

        public ICommand ExitCommand { get; private set; }
        public ICommand OpenOptionsCommand { get; private set; }
        public ICommand ShowHelpCommand { get; private set; }
        public ICommand OpenPluginManagerCommand { get; private set; }

        #endregion
        #region VIEW MODELS

        public OpenProjectVM OpenProjectVM { get; private set; }
        public SaveProjectVM SaveProjectVM { get; private set; }
        public CloseProjectVM CloseProjectVM { get; private set; }

        public UserListVM UserListVM { get; private set; }

        public PropertyEditorVM PropertyEditorVM { get; private set; }
        public ProjectExplorerVM ProjectExplorerVM { get; private set; }
        public ValueMappingToolVM ValueMappingToolVM { get; private set; }

        public CurrentUserVM CurrentUserVM { get; private set; }
        public ComponentListVM ComponentListVM { get; private set; }
        public ValueFieldListVM ValueFieldListVM { get; private set; }
        public NetworkListVM NetworkListVM { get; private set; }
        public ExcelToolsRibbonVM ExcelToolsVM { get; private set; }
        public ParameterListVM ParameterListVM { get; private set; }
        public DebugRibbonVM DebugRibbonVM { get; private set; }
        public OldUIRibbonVM OldUIVM { get; private set; }
        public SimulationExportToolsRibbonVM SimulationExportToolsRibbonVM { get; private set; }

        #endregion

        public MainWindow Window { get; set; }

        public ObservableCollection<Object> Documents { get; private set; }
        public ObservableCollection<Object> Anchorables { get; private set; }

        #region PROJECT RELATED

        public delegate void FocusChangedEventHandler(object sender, BaseDockWidgetVM vm);
        public event EventHandler ProjectChanged;
        public event FocusChangedEventHandler FocusChanged;

        /// <summary>
        /// Backing Field for <see cref="CurrentProjectFile"/>
        /// </summary>
        private RecentFileInfo currentProjectFile;
        /// <summary>
        /// Access to the currently open Project. Null if no project is open
        /// </summary>
        public RecentFileInfo CurrentProjectFile
        {
            get { return currentProjectFile; }
            set
            {
                // IsProjectOpen is derived from this field, so its change is raised here too.
                currentProjectFile = value;
                NotifyPropertyChanged("CurrentProjectFile");
                NotifyPropertyChanged("IsProjectOpen");
            }
        }

        /// <summary>
        /// Backing Field for <see cref="CurrentProject"/>
        /// </summary>
        private SIMULTAN.Project.Project.HierarchicalProject currentProject;
        /// <summary>
        /// Access to the currently open Project. Null if no Project is open
        /// </summary>
        public SIMULTAN.Project.Project.HierarchicalProject CurrentProject
        {
            get { return currentProject; }
            set
            {
                this.currentProject = value;
                NotifyPropertyChanged("CurrentProject");
                // Listeners such as CloseProjectVM re-evaluate CanExecute here. Title changes as
                // well because it shows the project name.
                ProjectChanged?.Invoke(this, EventArgs.Empty);
                NotifyPropertyChanged("Title");
            }
        }


        /// <summary>
        /// True if a project is open, false otherwise
        /// </summary>
        public bool IsProjectOpen { get { return this.currentProjectFile != null; } }
        public ProjectDataManager ProjectData { get; }

        /// <summary>
        /// The GUID of the current project
        /// </summary>
        public Guid CurrentProjectGuid
        {
            get
            {
                return (CurrentProject == null) ? Guid.Empty : CurrentProject.GlobalID;
            }
        }
        #endregion

        /// <summary>
        /// Path of the File to load on Startup
        /// </summary>
        public string StartupFile { get; set; }

        /// <summary>
        /// Is set if the MainWindowVM is currently closing
        /// </summary>
        public bool IsClosing { get; set; }

        /// <summary>
        /// The title of the <see cref="MainWindow"/>
        /// </summary>
        public string Title
        {
            get
            {
                if (this.CurrentProject != null)
                    return String.Format(Lang.CM_TITLE_WITH_PROJECT, this.CurrentProject.Name);

                return Lang.CM_TITLE;
            }
        }

        /// <summary>
        /// Signals if updates are available.
        /// </summary>
        private bool updatesAvailable;
        /// <inheritdoc cref="updatesAvailable"/>
        public bool UpdatesAvailable
        {
            get { return updatesAvailable; }
            set
            {
                updatesAvailable = value;
                NotifyPropertyChanged("UpdatesAvailable");
            }
        }

        /// <summary>
        /// Creates a new <see cref="MainWindowVM"/>
        /// </summary>
        /// <param name="serviceProvider">The services available to this application</param>
        public MainWindowVM(ProjectDataManager projectData, ServicesProvider serviceProvider) : base(serviceProvider)
        {
            currentProjectFile = null;
            ProjectData = projectData;

            #region RIBBON VIEW MODELS

            // The debug ribbon only needs this instance and the service provider, so it can be
            // created before the other view models.
            this.DebugRibbonVM = new DebugRibbonVM(this, base.ServiceProvider);
            #endregion

            ExitCommand = new LCommand(x => OnExitCommand());
            OpenOptionsCommand = new LCommand(x => OnOpenOptionsCommand());
            ShowHelpCommand = new LCommand(x => OnShowHelpCommand());
            OpenPluginManagerCommand = new LCommand(x => OnOpenPluginManagerCommand());

            this.OpenProjectVM = new OpenProjectVM(this, projectData, base.ServiceProvider);
            this.SaveProjectVM = new SaveProjectVM(this, projectData, base.ServiceProvider);
            this.CloseProjectVM = new CloseProjectVM(this, projectData);

            this.UserListVM = new UserListVM(projectData.UsersManager, projectData, this, base.ServiceProvider);
            this.CurrentUserVM = new CurrentUserVM(projectData.UsersManager, this);

            this.PropertyEditorVM = new PropertyEditorVM(base.ServiceProvider);
            // This is registered before the later view models are built, so the property editor
            // service is available from their construction on.
            serviceProvider.AddService<IPropertyEditorService>(this.PropertyEditorVM);

            this.ProjectExplorerVM = new ProjectExplorerVM(this, base.ServiceProvider);

            this.ComponentListVM = new ComponentListVM(projectData.ComponentAndNetworkManager, projectData.UsersManager, this, base.ServiceProvider);
            this.ValueFieldListVM = new ValueFieldListVM(projectData.ValueManager, this, base.ServiceProvider);
            this.NetworkListVM = new NetworkListVM(this, base.ServiceProvider);
            this.ParameterListVM = new ParameterListVM(this, base.ServiceProvider);

            this.ExcelToolsVM = new ExcelToolsRibbonVM(projectData.ExcelToolMappingManager, this, projectData.UsersManager, base.ServiceProvider);
            this.OldUIVM = new OldUIRibbonVM(this, base.ServiceProvider);
            this.SimulationExportToolsRibbonVM = new SimulationExportToolsRibbonVM(this, base.ServiceProvider);

            ValueMappingToolVM = new ValueMappingToolVM(base.ServiceProvider);

            #region UI

            this.ValueFieldListVM.OpenCommand.Execute(null);

            Documents = new ObservableCollection<object>();
            // The handler is attached before the first Add, so the initial documents are
            // subscribed to Document_PropertyChanged.
            Documents.CollectionChanged += Documents_CollectionChanged;

            Documents.Add(this.ComponentListVM);
            Documents.Add(this.ValueFieldListVM);
            Documents.Add(this.NetworkListVM);
            Documents.Add(this.ParameterListVM);
            Documents.Add(this.UserListVM);

            // Anchorables are never added or removed, so they are subscribed directly and get no
            // CollectionChanged handling.
            Anchorables = new ObservableCollection<object>
            {
                this.PropertyEditorVM,
                this.ProjectExplorerVM,
                ValueMappingToolVM,
            };

            foreach (var item in Anchorables)
            {
                ((BaseDockWidgetVM)item).PropertyChanged += Anchorable_PropertyChanged;
            }

            #endregion
        }

        /// <summary>
        /// Executes if the collection is changed.
        /// Handels, which files are saved, in case the project state is saved the PropertyChange event and remove the filed if it gets closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // Documents that support reopening keep their handler after removal. That way,
                    // setting IsClosed to false later can add them back through
                    // Document_PropertyChanged.
                    if (item is BaseDockWidgetVM dockItem && !dockItem.SupportsReopen)
                        dockItem.PropertyChanged -= Document_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is BaseDockWidgetVM dockItem)
                        dockItem.PropertyChanged += Document_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Executes when the Window wants to close. Will close the project 
        /// </summary>
        /// <param name="args">The <see cref="CancelEventArgs"/> containing the event data</param>
        public void OnClosing(CancelEventArgs args)
        {
            this.IsClosing = true;

            // The first failed close cancels the window close. After one cancelled attempt, a
            // later failure no longer holds the window open.
            if (!this.CloseProjectVM.CloseProject() && this.nrClosingAttempts < 1)
            {
                this.nrClosingAttempts++;
                args.Cancel = true;
            }

            // The Excel connection is closed even when the window close was cancelled above.
            if (ExcelHandle != null)
            {
                ExcelHandle.CloseConnectionClean();
            }

            return;
        }
        private int nrClosingAttempts = 0;

        /// <summary>
        /// Handels the property change if any widegt tab is opened and focus from or to any widget was made.
        /// Widgets in this context are building blox documents.
        /// Gets called in all building blocks if no building blocks eg. project hierarchy property change the action.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The arguments for the event</param>
        private void Document_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            BaseDockWidgetVM vm = sender as BaseDockWidgetVM;

            if (e.PropertyName == "IsClosed")
            {
                if (vm.IsClosed)
                {
                    // A closed document is removed from the dock and loses focus. Reopening adds
                    // it back only if it is missing, then focuses it.
                    Documents.Remove(vm);
                    vm.IsFocused = false;
                }
                else
                {
                    if (!Documents.Contains(vm))
                        Documents.Add(vm);

                    vm.IsFocused = true;
                }
            }
            else if (e.PropertyName == "IsFocused")
            {
                // Only gaining focus raises FocusChanged. Losing focus is not reported.
                if (vm.IsFocused == true)
                    FocusChanged?.Invoke(this, vm);
            }
        }

        /// <summary>
        /// Handels the property change if any widegt tab is opened and focus from or to any widget was made.
        /// Widgets in this context are eg Project Hierarchy, Porperty, Layers.
        /// Gets called in all anchorable if any widgets eg. property change the action.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The arguments for the event</param>
        private void Anchorable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BaseDockWidgetVM vm = sender as BaseDockWidgetVM;

            if (e.PropertyName == "IsClosed")
            {
                // Anchorables stay in their collection, so closing one only clears its focus and
                // reopening sets it.
                vm.IsFocused = !vm.IsClosed;
            }
            else if (e.PropertyName == "IsFocused")
            {
                if (vm.IsFocused == true)
                    FocusChanged?.Invoke(this, vm);
            }
        }

        /// <summary>
        /// Returns the <see cref="ParameterStructure.Assets.AssetManager"/> of the project with the specified <paramref name="projectId"/>
        /// </summary>
        /// <param name="projectId">The GUID of the project</param>
        /// <returns>The <see cref="ParameterStructure.Assets.AssetManager"/> of the project with the specified <paramref name="projectId"/>; 
        /// null if no project is open or the projectId is invalid</returns>
        public ParameterStructure.Assets.AssetManager GetAssetManager(Guid projectId)
        {
            if (!this.IsProjectOpen) return null;
            return GetAssetManagerFromProjectByGuidRecursive(this.CurrentProject, projectId);
        }

        private ParameterStructure.Assets.AssetManager GetAssetManagerFromProjectByGuidRecursive(SIMULTAN.Project.Project.HierarchicalProject project, Guid projectId)
        {
            if (project.GlobalID == projectId) return project.ManagedFiles.ComponentEntry.DataManager.GeneralAssetManager;
            // This is a depth-first search through the project children. It returns null when no
            // project in the hierarchy has the id.
            foreach (var item in project.Children)
            {
                var result = GetAssetManagerFromProjectByGuidRecursive(item, projectId);
                if (result != null) return result;
            }
            return null;
        }

        public EXCELImportExport.ExcelConnector ExcelHandle { get; set; }


        /// <summary>
        /// Loads the <see cref="StartupFile"/>
        /// </summary>
        public void LoadStartupFile()
        {
            try
            {
                // A null or empty StartupFile does nothing.
                if (!String.IsNullOrEmpty(this.StartupFile))
                {
                    FileInfo projFile = new FileInfo(this.StartupFile);
                    // A missing file is reported to the user, and no open is attempted.
                    if (!projFile.Exists)
                    {
                        base.ServiceProvider.GetService<IMessageService>().ShowMessage(String.Format(Lang.CM_STARTUP_FILE_NOT_FOUND, projFile.FullName),
                                                                                       Lang.CM_STARTUP_FILE_NOT_FOUND_TITLE, MessageType.Error);
                        return;
                    }

                    this.OpenProjectVM.OpenProject(new RecentFileInfo(projFile, DateTime.Now), null, null);
                }
            }
            catch (Exception e)
            {
                // Any failure while opening is written to a log file, and that file's path is
                // shown to the user.
                var file = ExceptionToFileWriter.Write(e);

                base.ServiceProvider.GetService<IMessageService>().ShowMessage(String.Format(Lang.CM_OPEN_FAILED, file.FullName), Lang.CM_OPEN_FAILED_TITLE, MessageType.Error);
            }
        }

        /// <summary>
        /// Checks in the background for updates
        /// </summary>
        public void CheckForUpdates()
        {
            this.UpdatesAvailable = Updater.UpdatesAvailable();
        }

        #region COMMAND LOGIC

        /// <summary>
        /// Executes if the Exit command is invoked. Closes the Application
        /// </summary>
        private void OnExitCommand()
        {
            if (this.Window != null)
                this.Window.Close();
        }

        /// <summary>
        /// Executes if the OpenOptionsCommand is invoked. Opens the Options dialog
        /// </summary>
        private void OnOpenOptionsCommand()
        {
            var optionsWindow = new OptionsWindow(new OptionsWindowVM(ServiceProvider));
            optionsWindow.Owner = this.Window;
            optionsWindow.ShowWindowDialog();
        }

        /// <summary>
        /// Executes if the ShowHelpCommand is invoked. Opens the Help Website
        /// </summary>
        private void OnShowHelpCommand()
        {
            // Process.Start with a URI opens it in the system's default handler.
            Process.Start(Lang.CM_HELP_URI);
        }

        private void OnOpenPluginManagerCommand()
        {
            var pmw = new PluginManagerVM(ServiceProvider);
            var window = new PluginManagerWindow(pmw)
            {
                Owner = this.Window
            };
            // The dialog is modal, so the view model is disposed only after the window has closed.
            window.ShowWindowDialog();
            pmw.Dispose();
        }

        #endregion
    }
}
