/*
 * Backs the Excel tools ribbon: it mirrors the factory's registered tools as a name-sorted list of
 * view models, tracks the selected tool and drives commands to add, remove, duplicate, edit, map,
 * run, import and export tools. Opening or closing a project rebuilds the list and subscribes to
 * or unsubscribes from the factory's collection, whose change events keep the list in sync
 * afterwards. Commands that create tools rely on that sync to find the new view model and select
 * it. Selection changes here and in the component list refresh the commands' CanExecute state.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.ExcelTools.Editing;
using ComponentBuilder.ViewNEW.MainWindowContent;
using EXCELImportExport;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.DXF;
using ParameterStructure.EXCEL;
using ParameterStructure.Users;
using static SIMULTAN.Lang;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SitePlanner;
using SIMULTAN.Exceptions;
using System.Windows.Threading;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    public class ExcelToolsRibbonVM : ServiceProviderVM
    {
        private ExcelToolFactory factory;
        private MainWindowVM mainWindowVM;
        private UsersManager usersManager;

        /// <summary>
        /// UI dispatcher captured at construction and handed to each tool executor so its work can
        /// reach the thread that created this view model.
        /// </summary>
        private Dispatcher dispatcher;

        /// <summary>
        /// Tools holds one view model per registered tool in insertion order; ToolsView is its
        /// default collection view sorted by name, and is what the selection after a removal or a
        /// project change is read from.
        /// </summary>
        public ObservableCollection<ExcelToolVM> Tools { get; private set; }
        public System.ComponentModel.ICollectionView ToolsView { get; private set; }

        public bool HasProject { get { return mainWindowVM.IsProjectOpen; } }

        private ExcelToolVM selectedTool = null;
        public ExcelToolVM SelectedTool
        {
            get { return selectedTool; }
            // Refreshes the six commands whose availability depends on the selection; Add, Import
            // and Export depend on the open project instead and are not refreshed here.
            set
            {
                selectedTool = value;
                NotifyPropertyChanged(nameof(SelectedTool));

                ((LCommand)RemoveCommand).RaiseExecuteChanged();
                ((LCommand)DuplicateCommand).RaiseExecuteChanged();
                ((LCommand)EditCommand).RaiseExecuteChanged();
                ((LCommand)MapCommand).RaiseExecuteChanged();
                ((LCommand)StartToolCommand).RaiseExecuteChanged();
                ((LCommand)SelectMappedCommand).RaiseExecuteChanged();
            }
        }


        public ICommand AddCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand DuplicateCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand MapCommand { get; }
        public ICommand SelectMappedCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand ExportCommand { get; }

        public ICommand StartToolCommand { get; }

        /// <summary>
        /// Backed by the application settings singleton rather than a field, so it is read fresh
        /// each time and passed to every tool run.
        /// </summary>
        public bool OverwriteResults
        {
            get { return AppSettings.Instance.OverwriteExcelResults; }
            set
            {
                AppSettings.Instance.OverwriteExcelResults = value;
                this.NotifyPropertyChanged(nameof(OverwriteResults));
            }
        }

        public ExcelToolsRibbonVM(ExcelToolFactory factory, MainWindowVM mainWindowVM, UsersManager usersManager, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            //Get the calling ui thread
            dispatcher = Dispatcher.CurrentDispatcher;

            this.factory = factory;
            this.mainWindowVM = mainWindowVM;
            this.usersManager = usersManager;
            // Map and Start Tool need selected components, so their CanExecute is refreshed on
            // every component selection change.
            this.mainWindowVM.ComponentListVM.SelectionChanged += ComponentListVM_SelectionChanged;

            this.Tools = new ObservableCollection<ExcelToolVM>();
            // Live sorting on Name moves a tool renamed after it was listed, as Add and Duplicate
            // do right after creation, to its sorted place; ExcelToolVM forwards the tool's Name
            // change for this.
            ListCollectionView view = CollectionViewSource.GetDefaultView(this.Tools) as ListCollectionView;
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(ExcelToolVM.Name), System.ComponentModel.ListSortDirection.Ascending));
            view.IsLiveSorting = true;
            view.LiveSortingProperties.Add(nameof(ExcelToolVM.Name));
            this.ToolsView = view;

            // Tools stays empty until a project change event fills it.
            this.mainWindowVM.ProjectChanged += MainWindow_ProjectChanged;

            this.AddCommand = new LCommand(x => OnAddCommand(), x => OnAddCommand_CanExecute());
            this.RemoveCommand = new LCommand(x => OnRemoveCommand(), x => OnRemoveCommand_CanExecute());
            this.DuplicateCommand = new LCommand(x => OnDuplicateCommand(), x => OnDuplicateCommand_CanExecute());
            this.EditCommand = new LCommand(x => OnEditCommand(), x => OnEditCommand_CanExecute());
            this.MapCommand = new LCommand(x => OnMapCommand(), x => OnMapCommand_CanExecute());
            this.SelectMappedCommand = new LCommand(x => OnSelectMappedCommand(), x => OnSelectMappedCommand_CanExecute());

            this.StartToolCommand = new LCommand(x => OnStartToolCommand(), x => OnStartToolCommand_CanExecute());

            this.ImportCommand = new LCommand(x => OnImportCommand(), x => OnImportCommand_CanExecute());
            this.ExportCommand = new LCommand(x => OnExportCommand(), x => OnExportCommand_CanExecute());
        }

        #region Command Logic
        private bool OnAddCommand_CanExecute()
        {
            return HasProject;
        }

        /// <summary>
        /// The new tool gets a name no registered tool already carries, starting from the default
        /// new-name text. Selecting it works only if the factory's Add notification has already
        /// wrapped it in Tools; otherwise the selection stays as it was.
        /// </summary>
        private void OnAddCommand()
        {
            var tool = factory.CreateEmpty();

            string name = AdmissibilityQueries.PropertyNameIsAdmissible(CM_EXCEL_NEW_NAME, x => !factory.RegisteredTools.Any(y => y.Name == x)).Item2;//name is always admissible

            tool.Name = name;

            var toolVm = Tools.FirstOrDefault(x => x.Tool == tool);
            if (toolVm != null) SelectedTool = toolVm;

        }

        private bool OnRemoveCommand_CanExecute()
        {
            return SelectedTool != null;
        }

        /// <summary>
        /// Re-checks CanExecute because the command can also be invoked directly.
        /// </summary>
        private void OnRemoveCommand()
        {
            if (OnRemoveCommand_CanExecute())
            {
                factory.RemoveExcelTool(SelectedTool.Tool);
                // The removed view model has already left Tools through the Remove handler; the
                // first entry of the sorted view becomes the selection. When no tools remain the
                // selection is cleared.
                if (Tools.Count > 0)
                {
                    var toolEnum = ToolsView.GetEnumerator();
                    toolEnum.MoveNext();
                    SelectedTool = toolEnum.Current as ExcelToolVM;
                }
                else
                {
                    SelectedTool = null;
                }
            }
        }

        private bool OnDuplicateCommand_CanExecute()
        {
            return SelectedTool != null;
        }

        /// <summary>
        /// The copy starts with the original's name, which the admissibility query replaces with
        /// one no registered tool currently carries; the copy is then selected by the same lookup
        /// the Add command uses.
        /// </summary>
        private void OnDuplicateCommand()
        {
            var copy = factory.CreateCopyOf(SelectedTool.Tool);

            string name = AdmissibilityQueries.PropertyNameIsAdmissible(copy.Name, x => factory.RegisteredTools.All(t => t.Name != x)).Item2;
            copy.Name = name;

            var toolVm = Tools.FirstOrDefault(x => x.Tool == copy);
            if (toolVm != null) SelectedTool = toolVm;
        }

        private bool OnEditCommand_CanExecute()
        {
            return SelectedTool != null;
        }

        /// <summary>
        /// At most one editor per tool is opened this way: an editor already open for this tool is
        /// focused instead of opening a second.
        /// </summary>
        private void OnEditCommand()
        {
            var editingService = this.ServiceProvider.GetService<IEditorWidgetService>();
            if (!(editingService.Find(SelectedTool.Tool) is ExcelToolsEditWidgetVM editor))
            {
                editor = new ExcelToolsEditWidgetVM(SelectedTool.Tool, ServiceProvider);
                editingService.Open(SelectedTool.Tool, editor);
            }
            else
            {
                editor.IsFocused = true;
            }
        }

        private bool OnMapCommand_CanExecute()
        {
            if (SelectedTool != null && mainWindowVM.ComponentListVM.SelectedComponents.Count > 0) return true;

            return false;
        }

        private void OnMapCommand()
        {
            if (OnMapCommand_CanExecute())
            {
                // Selected components are copied into a list before the modal dialog, owned by the
                // main window, opens.
                var selectedComponents = this.mainWindowVM.ComponentListVM.SelectedComponents.Select(x => x.Component).ToList();

                var dlg = new ExcelToolsMappingDialog(SelectedTool.Tool, selectedComponents, ServiceProvider)
                {
                    Owner = this.mainWindowVM.Window
                };

                dlg.ShowWindowDialog();
            }
        }

        private bool OnSelectMappedCommand_CanExecute()
        {
            return SelectedTool != null;
        }

        /// <summary>
        /// Replaces the component list selection with every component that has mappings to the
        /// selected tool. Matches are collected over all slots first and selected afterwards, and
        /// the first match in traversal order is scrolled into view.
        /// </summary>
        private void OnSelectMappedCommand()
        {
            var selected = new List<ComponentListComponentVM>();
            mainWindowVM.ComponentListVM.DeselectAll();

            foreach (var item in mainWindowVM.ComponentListVM.Slots)
            {
                SelectMappedInVM(item, SelectedTool.Tool, selected);
            }

            foreach (var item in selected)
            {
                item.IsSelected = true;
            }

            if (selected.Count > 0)
            {
                selected[0].BringIntoView();
            }
        }

        private bool OnStartToolCommand_CanExecute()
        {
            return SelectedTool != null && mainWindowVM.ComponentListVM.SelectedComponents.Count > 0;
        }

        private void OnStartToolCommand()
        {
            if (OnStartToolCommand_CanExecute())
            {
                // A missing open-file service leaves file null, so the run is skipped.
                var openFileService = ServiceProvider.GetService<IOpenFileService>();
                var file = openFileService?.OpenFile(CM_EXCEL_OPEN_TITLE, String.Concat(CM_EXCEL_OPEN_FILTER, "|", SIM_FILTER_ALL_FILES));

                if (file != null)
                {
                    var components = this.mainWindowVM.ComponentListVM.SelectedComponents.Select(x => x.Component).ToList();
                    // The executor works on the current project's component and value managers,
                    // with the captured dispatcher and the main window's Excel handle; the
                    // overwrite setting is read at launch.
                    var toolExecutor = new ExcelToolExecutor(SelectedTool.Tool, mainWindowVM.CurrentProject.AllProjectDataManagers.ComponentAndNetworkManager, mainWindowVM.CurrentProject.AllProjectDataManagers.ValueManager, ServiceProvider, mainWindowVM, dispatcher, mainWindowVM.ExcelHandle);
                    toolExecutor.ExecuteAsync(file, components, OverwriteResults);
                }
            }
        }

        private bool OnExportCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }
        private void OnExportCommand()
        {
            if (OnExportCommand_CanExecute())
            {
                var allFiles = SIM_FILTER_ALL_FILES;
                var excelFiles = SIM_FILTER_EXCEL_LIBRARY;
                var saveFileService = ServiceProvider.GetService<ISaveFileService>();
                var file = saveFileService.SaveFile(CM_EXCEL_EXPORT_TITLE, String.Concat(excelFiles, "|", allFiles));

                if (file != null)
                {
                    //Save
                    string xml = factory.Export().ToString();

                    using (Stream fs = File.Create(file.FullName))
                    {
                        var encoded = Encoding.UTF8.GetBytes(xml);
                        fs.Write(encoded, 0, encoded.Length);
                    }
                }
            }
        }

        private bool OnImportCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }

        private void OnImportCommand()
        {
            if (OnImportCommand_CanExecute())
            {
                var allFiles = SIM_FILTER_ALL_FILES;
                var excelFiles = SIM_FILTER_EXCEL_LIBRARY;
                var openFileService = ServiceProvider.GetService<IOpenFileService>();
                var file = openFileService.OpenFile(CM_EXCEL_IMPORT_TITLE, String.Concat(excelFiles, "|", allFiles));

                if (file != null)
                {
                    //Load library
                    var legacyTools = factory.RegisteredTools.ToHashSet();

                    var dxfDecoder = new DXFDecoder(factory);
                    dxfDecoder.LoadFromFile(file.FullName, false);
                    if (dxfDecoder.HasValidData)
                    {
                        // Dependencies are restored only when the decoder reports valid data,
                        // linking loaded tools to the open project's components.
                        factory.RestoreDependencies(mainWindowVM.CurrentProject.AllProjectDataManagers.ComponentAndNetworkManager);

                        //set name
                        foreach (var tool in factory.RegisteredTools)
                        {
                            if (!legacyTools.Contains(tool))
                            {
                                // Example: a tool named T loaded from lib.txt takes the format
                                // applied to T and lib.txt, so tools imported from different files
                                // can be told apart.
                                tool.Name = string.Format(CM_EXCEL_IMPORT_NAME_FORMAT, tool.Name, file.Name);
                            }
                        }

                    }
                }
            }
        }

        private void MainWindow_ProjectChanged(object sender, EventArgs e)
        {
            // Earlier view models are dropped before the list is rebuilt, or left empty on close.
            Tools.Clear();

            this.NotifyPropertyChanged(nameof(HasProject));

            if (!HasProject)
            {
                factory.RegisteredTools.CollectionChanged -= RegisteredTools_CollectionChanged;
            }
            else
            {
                // On close the factory is reset only after this event, so tools are listed only for an open project
                foreach (var item in factory.RegisteredTools)
                {
                    Tools.Add(new ExcelToolVM(item));
                }
                // Another project is opened only after the open one is closed, whose change
                // removed the earlier subscription, so the handler runs once per collection change.
                factory.RegisteredTools.CollectionChanged += RegisteredTools_CollectionChanged;
            }

            // Selects the first tool in name order, or clears the selection when none exist;
            // either way the setter refreshes all selection-dependent commands.
            var toolEnum = ToolsView.GetEnumerator();
            if (toolEnum.MoveNext())
            {
                SelectedTool = toolEnum.Current as ExcelToolVM;
            }
            else
            {
                SelectedTool = null;
            }
        }

        /// <summary>
        /// Keeps Tools in step with the factory: Add wraps new tools, Remove finds and disposes the
        /// matching view model so it stops listening to its tool, and Reset disposes every wrapper
        /// before rebuilding from the factory. Replace and Move fall to the default case and throw
        /// NotSupportedException.
        /// </summary>
        private void RegisteredTools_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var item in e.NewItems)
                        {
                            // Items that are not ExcelTool are skipped.
                            if (item is ExcelTool tool)
                            {
                                Tools.Add(new ExcelToolVM(tool));
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var item in e.OldItems)
                        {
                            if (item is ExcelTool toolItem)
                            {
                                if (Tools.RemoveFirst(x => x.Tool == toolItem, out ExcelToolVM vm))
                                {
                                    vm.Dispose();
                                }
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Disposing before clearing detaches each old wrapper's handler from its
                        // tool.
                        Tools.ForEach(x => x.Dispose());
                        Tools.Clear();
                        Tools.AddRange(factory.RegisteredTools.Select(x => new ExcelToolVM(x)));
                        break;
                    }
                default: throw new NotSupportedException("Operation not supported by the ui");
            }
        }

        private void ComponentListVM_SelectionChanged(object sender, EventArgs e)
        {
            ((LCommand)MapCommand).RaiseExecuteChanged();
            ((LCommand)StartToolCommand).RaiseExecuteChanged();
        }

        /// <summary>
        /// Searches every component of a slot and expands the slot when any component or descendant
        /// matched, so matches become visible.
        /// </summary>
        private void SelectMappedInVM(ComponentListSlotVM slot, ExcelTool tool, List<ComponentListComponentVM> matches)
        {
            bool isAnyChildSelected = false;
            foreach (var item in slot.Components)
            {
                isAnyChildSelected |= SelectMappedInVM(item, tool, matches);
            }

            if (isAnyChildSelected) slot.IsExpanded = true;
        }

        /// <summary>
        /// Returns true when this component or any descendant has mappings to the selected tool's
        /// name; matches are appended in pre-order, parent before children. The row, global and
        /// model results of the mapping query are not used here.
        /// </summary>
        private bool SelectMappedInVM(ComponentListComponentVM component, ExcelTool tool, List<ComponentListComponentVM> componentsToSelect)
        {
            List<long> excelRowIds = new List<long>();
            bool hasGlobalMappings = false;
            List<long> modelIds = new List<long>();

            bool isComponentSelected = false;
            if (ComponentMapping.HasComponent2ExcelMappingsTo(component.Component, SelectedTool.Tool.Name, ref excelRowIds, ref hasGlobalMappings, ref modelIds))
            {
                isComponentSelected = true;
                componentsToSelect.Add(component);
            }

            bool isAnyChildSelected = false;
            // Only component children are searched; other child entries are skipped.
            foreach (var item in component.ChildrenCollection.Where(x => x is ComponentListComponentVM))
            {
                isAnyChildSelected |= SelectMappedInVM(item as ComponentListComponentVM, tool, componentsToSelect);
            }

            // Expanding each ancestor on the way back up opens the whole path to every match.
            if (isAnyChildSelected) component.IsExpanded = true;

            return isComponentSelected || isAnyChildSelected;
        }
        #endregion
    }
}
