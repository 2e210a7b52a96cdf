/*
 * Shows the value fields (MultiValue objects) of a MultiValueFactory as a docked list grouped by
 * MVType, and offers commands to create, remove, duplicate, import and export them. Commands act
 * on the factory, and the factory's ValueRecord change events feed ValueRecord_CollectionChanged,
 * which adds or removes entries in Groups. GroupsView sorts and filters that collection for
 * display. OnSelectionChanged must be called whenever the selection changes: it rebuilds
 * SelectedValueFields and HasSelectedItems, which decide whether the remove, duplicate and export
 * commands are enabled.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Referencing;
using ParameterStructure.SpecializedExporters;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.Exceptions;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Files;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Linq;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    [ContextRibbonGroup("PART_Contextual_ValueFields")]
    public class ValueFieldListVM : BaseDockWidgetVM
    {
        #region Fields and Properties

        /// <summary>
        /// Source of every listed field; its ValueRecord collection drives the contents of Groups,
        /// and all create, remove and copy operations go through it.
        /// </summary>
        private MultiValueFactory valueFieldManager;
        /// <summary>
        /// Supplies the current project and the owner window for dialogs; its ProjectChanged event
        /// re-evaluates the project-dependent commands.
        /// </summary>
        private MainWindowVM mainWindowVM;

        /// <summary>
        /// One group per MVType, created on demand by AddItem and removed once its last field is
        /// gone.
        /// </summary>
        public ObservableCollection<ValueFieldListGroupVM> Groups { get; private set; }

        /// <summary>
        /// Returns the grouped <see cref="Groups"/> of the valueFieldList as <see cref="ICollectionView"/>
        /// </summary>
        public ICollectionView GroupsView { get; private set; }

        /// <summary>
        /// Is true if the associated MainWindow contains a project
        /// </summary>
        public bool HasProject => mainWindowVM.IsProjectOpen;

        /// <summary>
        /// Returns the associated MainWindowVM
        /// </summary>
        public MainWindowVM MainWindowVM => mainWindowVM;

        /// <summary>
        /// Selected given ValueField-Objects
        /// </summary>
        public List<ValueFieldListValueFieldVM> SelectedValueFields { get; private set; } = new List<ValueFieldListValueFieldVM>();

        /// <summary>
        /// Is true if items inside the valueListGroup are selected
        /// </summary>
        private bool hasSelectedItems;
        /// <summary>
        /// The setter re-queries RemoveCommand and DuplicateCommand, so assign the property rather
        /// than the backing field or those buttons keep a stale enabled state.
        /// </summary>
        public bool HasSelectedItems
        {
            get { return hasSelectedItems; }
            set
            {
                hasSelectedItems = value;
                this.RemoveCommand.RaiseExecuteChanged();
                this.DuplicateCommand.RaiseExecuteChanged();
            }
        }

        /// <summary>
        /// manages and saves all multivalues
        /// </summary>
        public MultiValueFactory ValueFieldManager
        {
            get { return valueFieldManager; }
        }

        /// <summary>
        /// Regex filter for value-fields
        /// </summary>
        public Regex FilterRegex { get; set; }

        /// <summary>
        /// Regex that is used to highlight the fields once the filter is applied
        /// </summary>
        private Regex highlightRegex;
        /// <summary>
        /// Regex that is used to highlight the fields once the filter is applied
        /// </summary>
        public Regex HighlightRegex
        {
            get { return highlightRegex; }
            // Raises PropertyChanged so bound views can update their highlighting; Filter sets it
            // before refreshing GroupsView.
            set
            {
                highlightRegex = value;
                this.NotifyPropertyChanged(nameof(HighlightRegex));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of OnSelectionChanged, after SelectedValueFields and HasSelectedItems
        /// already hold the new selection.
        /// </summary>
        public event EventHandler SelectionChanged;

        #endregion

        #region Commands

        /// <summary>
        /// The three creation commands are enabled only while a project is open, because they pass
        /// mainWindowVM.CurrentProject to the factory.
        /// </summary>
        public LCommand NewValueFieldCommand { get; private set; }
        public LCommand NewFunctionFieldCommand { get; private set; }
        public LCommand NewBigTableCommand { get; private set; }

        /// <summary>
        /// Remove and Duplicate depend on HasSelectedItems; RemoveUnused has no CanExecute and
        /// checks for a project itself when run.
        /// </summary>
        public LCommand RemoveCommand { get; private set; }
        public LCommand RemoveUnusedCommand { get; private set; }
        public LCommand DuplicateCommand { get; private set; }

        /// <summary>
        /// Both Excel commands call ImportExcel and differ only in the hasRowNames flag.
        /// </summary>
        public LCommand ImportExcelCommand { get; private set; }
        public LCommand ImportExcelWithRowNamesCommand { get; private set; }
        public LCommand ImportFromCSVCommand { get; private set; }
        public LCommand ExportToCSVCommand { get; private set; }

        public LCommand ImportLibraryCommand { get; private set; }
        public LCommand ExportLibraryCommand { get; private set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="valueFieldManager"> manages and saves all multivalues associated with the current project</param>
        /// <param name="mainWindowVM"> VM of the MainWindow</param>
        public ValueFieldListVM(MultiValueFactory valueFieldManager,
            MainWindowVM mainWindowVM,
            IServicesProvider serviceProvider) : base("ValueFieldList", serviceProvider)
        {
            this.SupportsReopen = true;
            this.Title = Lang.CM_VALUEFIELD_TITLE;

            this.valueFieldManager = valueFieldManager;
            // Only changes to ValueRecord made after this subscription create list entries; the
            // constructor itself adds no fields that are already in the record.
            this.valueFieldManager.ValueRecord.CollectionChanged += ValueRecord_CollectionChanged;

            Groups = new ObservableCollection<ValueFieldListGroupVM>();

            this.mainWindowVM = mainWindowVM;
            // The commands raised here are assigned further down in the constructor; the handler
            // runs only on later project changes, when they already exist.
            this.mainWindowVM.ProjectChanged += (s, e) =>
            {
                this.NotifyPropertyChanged(nameof(HasProject));
                this.NewValueFieldCommand.RaiseExecuteChanged();
                this.NewFunctionFieldCommand.RaiseExecuteChanged();
                this.NewBigTableCommand.RaiseExecuteChanged();

                this.ImportExcelCommand.RaiseExecuteChanged();
                this.ImportExcelWithRowNamesCommand.RaiseExecuteChanged();
                this.ImportFromCSVCommand.RaiseExecuteChanged();
                this.ImportLibraryCommand.RaiseExecuteChanged();
            };

            // GroupsView is built over this instance, so Groups must not be replaced afterwards or
            // the view would keep showing the old collection.
            Groups = new ObservableCollection<ValueFieldListGroupVM>();
            GroupsView = CollectionViewSource.GetDefaultView(Groups) as ListCollectionView;
            // Groups are shown in ascending order of their localized type name, independent of the
            // order in which AddItem created them.
            GroupsView.SortDescriptions.Add(new SortDescription(nameof(ValueFieldListGroupVM.TypeLocalizedNaming), ListSortDirection.Ascending));
            // ViewFilter runs once for every group on each GroupsView.Refresh call, which Filter
            // triggers.
            GroupsView.Filter = ViewFilter;

            // Commands
            NewValueFieldCommand = new LCommand(
                (x) => OnNewValueFieldCommand(),
                (x) => { return HasProject; });

            NewFunctionFieldCommand = new LCommand(
                (x) => OnNewFunctionFieldCommand(),
                (x) => { return HasProject; });

            NewBigTableCommand = new LCommand(
                (x) => OnNewBigTableCommand(),
                (x) => { return HasProject; });

            RemoveCommand = new LCommand(
                (x) => OnRemoveCommand(),
                (x) => { return HasSelectedItems; });

            RemoveUnusedCommand = new LCommand(
                (x) => OnRemoveUnusedCommand());

            DuplicateCommand = new LCommand(
                (x) => OnDuplicateCommand(),
                (x) => { return HasSelectedItems; });

            ImportExcelCommand = new LCommand(
                x => ImportExcel(false),
                x => { return HasProject; });

            ImportExcelWithRowNamesCommand = new LCommand(
                x => ImportExcel(true),
                x => { return HasProject; });

            ImportFromCSVCommand = new LCommand(
                x => OnImportFromCSVCommand(),
                x => { return HasProject; });

            // Enabled only when exactly one big table is selected; see
            // OnExportToCSVCommand_CanExecute.
            ExportToCSVCommand = new LCommand
                (x => OnExportToCSVCommand(),
                x => OnExportToCSVCommand_CanExecute());

                // Export needs at least one selected field, import needs an open project.
                ExportLibraryCommand = new LCommand(
               x => OnExportLibraryCommand(),
               x => OnExportLibraryCommand_CanExecute());

            ImportLibraryCommand = new LCommand(
                x => OnImportLibraryCommand(),
                x => OnImportLibraryCommand_CanExecute());
        }

        #region Callbacks
        /// <summary>
        /// Keeps Groups in step with the factory's record. Add wraps each new item with AddItem and
        /// casts it directly to MultiValue, Remove drops matching entries and empty groups, Move
        /// and Replace change nothing, and Reset clears every group.
        /// </summary>
        private void ValueRecord_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newField in e.NewItems)
                    {
                        this.AddItem((MultiValue)newField);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var removedField in e.OldItems)
                    {
                        if (removedField is MultiValue mv)
                        {
                            // A removed field can only be in the group of its own MVType, so just
                            // that group is searched.
                            var listItem = Groups.FirstOrDefault(x => x.Type == mv.MVType);
                            if (listItem != null)
                            {
                                listItem.Fields.RemoveWhere(x => x.Field == mv);
                                // Dropping the empty group keeps the invariant that every group in
                                // Groups holds at least one field.
                                if (listItem.Fields.Count == 0) Groups.Remove(listItem);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Groups.Clear();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Finds or creates the group for the field's MVType and appends a new entry VM, so the
        /// first field of a type also creates its group.
        /// </summary>
        private ValueFieldListValueFieldVM AddItem(MultiValue field)
        {
            var group = Groups.FirstOrDefault(x => x.Type == field.MVType);
            if (group == null)
            {
                group = new ValueFieldListGroupVM(field.MVType);
                Groups.Add(group);
            }

            var newField = new ValueFieldListValueFieldVM(field, this, this.ServiceProvider);
            group.Fields.Add(newField);

            return newField;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Collects the selected items of all groups, keeps only the value-field entries in
        /// SelectedValueFields, then updates the command states and raises SelectionChanged.
        /// </summary>
        public void OnSelectionChanged()
        {
            List<BaseValueFieldListVM> selection = new List<BaseValueFieldListVM>();
            this.Groups.ForEach(x => x.GetSelectedItems(selection));

            this.SelectedValueFields.Clear();
            foreach (var item in selection)
            {
                if (item is ValueFieldListValueFieldVM)
                {
                    var vfItem = item as ValueFieldListValueFieldVM;
                    this.SelectedValueFields.Add(vfItem);
                }
            }

            // Counts the whole selection, including items that are not ValueFieldListValueFieldVM,
            // so it can be true while SelectedValueFields is empty.
            this.HasSelectedItems = selection.Count > 0;

            // These CanExecute checks read SelectedValueFields, which changed above, so they are
            // re-queried here.
            ExportLibraryCommand.RaiseExecuteChanged();
            ExportToCSVCommand.RaiseExecuteChanged();

            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Selects the given ValueField
        /// </summary>
        public void Select(MultiValue valueField, bool deselectOthers = false)
        {
            // Does nothing if the field's type group or its entry is not in the list.
            var group = this.Groups.FirstOrDefault(x => x.Type == valueField.MVType);
            if (group != null)
            {
                var field = group.Fields.FirstOrDefault(x => x.Field == valueField);
                if (field != null)
                {
                    // The group is expanded before BringIntoView, so the entry is visible rather
                    // than hidden inside a collapsed group.
                    group.IsExpanded = true;
                    field.BringIntoView();
                    if (deselectOthers)
                        DeselectAll();
                    field.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Deselects all value fields
        /// </summary>
        public void DeselectAll()
        {
            // Iterates over a snapshot, so the enumeration stays valid even if SelectedValueFields
            // changes during the loop.
            foreach (var item in this.SelectedValueFields.ToList())
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Stores both regexes and refreshes the view, which runs ViewFilter on every group; a null
        /// filterText means no filter object is passed to the groups.
        /// </summary>
        public void Filter(Regex filterText, Regex highlightRegex)
        {
            this.FilterRegex = filterText;
            this.HighlightRegex = highlightRegex;

            this.GroupsView.Refresh();
        }

        /// <summary>
        /// Returns true if the ValueFieldListGroupVM passes the current filter
        /// </summary>
        private bool ViewFilter(object obj)
        {
            // Objects that are not groups are always hidden; a new ValueFieldRegexFilter is built
            // on every call from the current FilterRegex.
            ValueFieldListGroupVM item = obj as ValueFieldListGroupVM;

            ValueFieldRegexFilter filter = null;
            if (FilterRegex != null) filter = new ValueFieldRegexFilter(FilterRegex);

            return item != null && item.Filter(filter, HighlightRegex);
        }

        #endregion

        #region Commands
        private void OnNewValueFieldCommand()
        {
            //Create new table with unique name
            int counter = 0;
            // Tries counter 0, 1, 2 … until the formatted name is unused; for example, if the
            // names for 0 and 1 already exist, the table gets the name for 2.
            string freeName = String.Format(Lang.CM_MV_NEW_MVT_NAME_FORMAT, counter);
            while (valueFieldManager.ValueRecord.Any(x => x.Name == freeName))
            {
                counter += 1;
                freeName = String.Format(Lang.CM_MV_NEW_MVT_NAME_FORMAT, counter);
            }

            // Creates a minimal table with 2 x values, 2 y values and 1 z value, so it holds 2 × 2
            // × 1 = 4 values, all zero.
            var valueField = this.valueFieldManager.CreateValueTable(this.mainWindowVM.CurrentProject,
                new System.Collections.Generic.List<double>() { 0.0, 1.0 }, Lang.CM_MV_NEW_MVT_UNIT_X,
                new System.Collections.Generic.List<double>() { 0.0, 1.0 }, Lang.CM_MV_NEW_MVT_UNIT_Y,
                new System.Collections.Generic.List<double>() { 0.0 }, Lang.CM_MV_NEW_MVT_UNIT_Z,
                new System.Collections.Generic.List<double>() { 0.0, 0.0, 0.0, 0.0 }, false, freeName);

            // The entry is found only if the factory has already added the field to ValueRecord
            // and AddItem has run; otherwise the selection and editing step is skipped.
            var valueFieldList = Groups.FirstOrDefault(x => x.Type == valueField.MVType);
            if (valueFieldList != null)
            {
                valueFieldList.IsExpanded = true;
                var valueFieldListEntry = valueFieldList.Fields.FirstOrDefault(x => x.Field == valueField) as ValueFieldListValueFieldVM;
                if (valueFieldListEntry != null)
                {
                    valueFieldListEntry.IsSelected = true;
                    var editor = valueFieldListEntry.StartEdit();
                    // Focusing the name is deferred until the dispatcher is idle, after pending
                    // layout and rendering work, so the editor can take keyboard focus.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => editor.FocusName()), DispatcherPriority.ApplicationIdle);
                }
            }
        }

        private void OnNewFunctionFieldCommand()
        {
            //Create new function with unique name
            int counter = 0;

            // Same free-name search as for tables, with the function name format.
            string freeName = String.Format(Lang.CM_MV_NEW_MVF_NAME_FORMAT, counter);
            while (valueFieldManager.ValueRecord.Any(x => x.Name == freeName))
            {
                counter += 1;
                freeName = String.Format(Lang.CM_MV_NEW_MVF_NAME_FORMAT, counter);
            }

            // New function spanning the rectangle (0,0)–(1,1), with one z value of 0 and an empty
            // list of graphs.
            var valueField = this.valueFieldManager.CreateFunction(this.mainWindowVM.CurrentProject, freeName, Lang.CM_MV_NEW_MVF_UNIT_X, Lang.CM_MV_NEW_MVF_UNIT_Y, Lang.CM_MV_NEW_MVF_UNIT_Z, new Rect(new Point(0, 0), new Point(1, 1)), new System.Collections.Generic.List<double>() { 0.0 }, new System.Collections.Generic.List<MultiValueFunctionGraph>());

            // Selects the new entry and opens its editor, as for new tables.
            var valueFieldList = Groups.FirstOrDefault(x => x.Type == valueField.MVType);
            if (valueFieldList != null)
            {
                valueFieldList.IsExpanded = true;
                var valueFieldListEntry = valueFieldList.Fields.FirstOrDefault(x => x.Field == valueField) as ValueFieldListValueFieldVM;
                if (valueFieldListEntry != null)
                {
                    valueFieldListEntry.IsSelected = true;
                    var editor = valueFieldListEntry.StartEdit();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => editor.FocusName()), DispatcherPriority.ApplicationIdle);
                }
            }
        }

        private void OnNewBigTableCommand()
        {
            int counter = 0;
            // Same free-name search, with the big table name format.
            string freeName = String.Format(Lang.CM_MV_NEW_MVBT_NAME_FORMAT, counter);
            while (valueFieldManager.ValueRecord.Any(x => x.Name == freeName))
            {
                counter += 1;
                freeName = String.Format(Lang.CM_MV_NEW_MVBT_NAME_FORMAT, counter);
            }

            // New big table with one column header, one row header and a single cell holding 0.0.
            var valueField = this.valueFieldManager.CreateBigTable(
                this.mainWindowVM.CurrentProject,
                freeName,
                Lang.CM_MV_NEW_MVBT_UNIT_X, Lang.CM_MV_NEW_MVBT_UNIT_Y,
                new System.Collections.Generic.List<MultiValueBigTableHeader>() { new MultiValueBigTableHeader(String.Format(Lang.CM_MV_NEW_MVBT_COLUMN_HEADER_FORMAT, 1), Lang.CM_MBT_NEW_COLUMN_UNIT) },
                new System.Collections.Generic.List<MultiValueBigTableHeader>() { new MultiValueBigTableHeader(String.Format(Lang.CM_MV_NEW_MVBT_ROW_HEADER_FORMAT, 1), Lang.CM_MBT_NEW_ROW_UNIT) },
                new System.Collections.Generic.List<System.Collections.Generic.List<double>>() { new System.Collections.Generic.List<double>() { 0.0 } });

            // Selects the new entry and opens its editor, as for the other creation commands.
            var valueFieldList = Groups.FirstOrDefault(x => x.Type == valueField.MVType);
            if (valueFieldList != null)
            {
                valueFieldList.IsExpanded = true;
                var valueFieldListEntry = valueFieldList.Fields.FirstOrDefault(x => x.Field == valueField) as ValueFieldListValueFieldVM;
                if (valueFieldListEntry != null)
                {
                    valueFieldListEntry.IsSelected = true;
                    var editor = valueFieldListEntry.StartEdit();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => editor.FocusName()), DispatcherPriority.ApplicationIdle);
                }
            }
        }

        private void OnRemoveCommand()
        {
            // The selected fields are copied into a list first, so Groups is not being enumerated
            // while the factory removes them.
            foreach (var f in Groups.SelectMany(x => x.Fields.Where(f => f.IsSelected)).Select(x => x.Field).ToList())
                valueFieldManager.Remove(f);
        }

        private void OnRemoveUnusedCommand()
        {
            // Returns here because the command has no CanExecute and can run without a project.
            if (this.mainWindowVM.CurrentProject == null)
                return;

            // Passes the currently selected fields to the factory along with the project's
            // ComponentAndNetworkManager.
            var p = this.Groups.SelectMany(x => x.Fields.Where(f => f.IsSelected)).Select(x => x.Field).ToList();

            valueFieldManager.RemoveUnused(this.mainWindowVM.CurrentProject.AllProjectDataManagers.ComponentAndNetworkManager, p);
        }

        private void OnDuplicateCommand()
        {
            // Copies the selection first, then calls CopyRecord once per selected field.
            foreach (var f in Groups.SelectMany(x => x.Fields.Where(f => f.IsSelected)).Select(x => x.Field).ToList())
                valueFieldManager.CopyRecord(f);
        }

        /// <summary>
        /// Opens a file dialog and imports the chosen Excel file as a big table into the factory.
        /// It does nothing if no open-file service exists or the dialog is cancelled.
        /// </summary>
        private void ImportExcel(bool hasRowNames)
        {
            IOpenFileService OFileService = this.ServiceProvider.GetService<IOpenFileService>();
            //Open file for import
            if (OFileService != null)
            {
                FileInfo importFile = OFileService.OpenFile(Lang.CM_MV_EXCEL_DIALOG_TITLE, Lang.CM_MV_EXCEL_DIALOG_FILTER);
                if (importFile != null)
                {
                    try
                    {
                        ExcelStandardImporter importer = new ExcelStandardImporter();

                        // hasRowNames selects the importer variant that also reads row names.
                        if (hasRowNames)
                            importer.ImportBigTableWNamesFromFile(this.mainWindowVM.CurrentProject, importFile, this.ValueFieldManager);
                        else
                            importer.ImportBigTableFromFile(this.mainWindowVM.CurrentProject, importFile, this.ValueFieldManager);
                    }
                    catch (FileInUseException)
                    {
                        // A file that is in use gets its own message; every other exception leads
                        // to the generic import-failed message below.
                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_MV_EXCEL_IN_USE, Lang.CM_MV_EXCEL_IN_USE_TITLE);
                    }
                    catch (Exception)
                    {
                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_MV_EXCEL_IMPORT_FAILED, Lang.CM_MV_EXCEL_IMPORT_FAILED_TITLE);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the single selected big table to a CSV file, using settings from a modal dialog.
        /// Relies on OnExportToCSVCommand_CanExecute having ensured exactly one big table is
        /// selected, since it calls FirstOrDefault without a null check.
        /// </summary>
        private void OnExportToCSVCommand()
        {
            ISaveFileService saveService = ServiceProvider.GetService<ISaveFileService>();
            if (saveService != null)
            {
                // The default file name suggested in the save dialog is the Name of the selected
                // field.
                FileInfo fInfo = saveService.SaveFile(Lang.CM_MV_EXPORT_CSV, Lang.SIM_FILTER_CSV_FILES + "|" + Lang.SIM_FILTER_ALL_FILES, this.SelectedValueFields.FirstOrDefault().Name);
                if (fInfo != null)
                {
                    var exporter = new CSVExpImpSettingsDialogVM();
                    exporter.FileName = fInfo.Name;
                    exporter.FilePath = fInfo.FullName;

                    ExportCSVDialog dialog = new ExportCSVDialog
                    {
                        DataContext = exporter
                    };
                    dialog.Owner = this.MainWindowVM.Window;

                    dialog.ShowWindowDialog();
                    var dvm = dialog.DataContext as CSVExpImpSettingsDialogVM;

                    // Stops the export when the settings dialog returns false.
                    if (dialog.WindowDialogResult == false) return;

                    // An empty delimiter falls back to a comma and the user is warned; the export
                    // still goes ahead.
                    if (dvm.Delimiter == null || dvm.Delimiter == "")
                    {
                        dvm.Delimiter = ",";

                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_VALUEFIELDS_CSV_DELIMITER_ISMISSING, dvm.Delimiter), Lang.CM_WARNING, MessageType.Warning);
                    }

                    if (dvm.DecimalSeparator == null || dvm.DecimalSeparator == "")
                    {
                        // The invariant culture's separator is ".", so an empty decimal separator
                        // becomes ".".
                        dvm.DecimalSeparator = CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator;

                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_VALUEFIELDS_CSV_DECIMALSEP_ISMISSING, dvm.DecimalSeparator), Lang.CM_WARNING, MessageType.Warning);
                    }

                    // A delimiter equal to the decimal separator only triggers a warning; the
                    // export is not stopped.
                    if (dvm.Delimiter == dvm.DecimalSeparator)
                    {
                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_VALUEFIELDS_CSV_DECIMALDELIMITER_ISSAME, Lang.CM_WARNING, MessageType.Warning);
                    }

                    // The flags chosen in the dialog decide whether column and row headers and
                    // units are written.
                    ParameterStructure.SpecializedExporters.BigTableToCSVExporter.ExportToCSV(this.SelectedValueFields.FirstOrDefault().Field as MultiValueBigTable, fInfo.FullName, dvm.Delimiter, dvm.DecimalSeparator, "", dvm.ColumnHeaders, dvm.RowHeaders, dvm.ColumnUnits, dvm.RowUnits);
                }
            }
        }

        private bool OnExportToCSVCommand_CanExecute()
        {
            // True only for a selection of exactly one field that is a MultiValueBigTable.
            if (HasSelectedItems && SelectedValueFields.Count == 1 && SelectedValueFields.FirstOrDefault().Field is MultiValueBigTable)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Imports a CSV file as a new value field using settings from a modal dialog, then selects
        /// and reveals the created field in the list.
        /// </summary>
        private void OnImportFromCSVCommand()
        {
            IOpenFileService OFileService = this.ServiceProvider.GetService<IOpenFileService>();
            //Open file for import
            if (OFileService != null)
            {
                FileInfo importFile = OFileService.OpenFile(Lang.CM_VALUEFIELDS_CSVIMPORT_TITLE, Lang.SIM_FILTER_CSV_FILES + "|" + Lang.SIM_FILTER_ALL_FILES);
                if (importFile != null)
                {
                    var exporter = new CSVExpImpSettingsDialogVM();

                    exporter.FilePath = importFile.FullName;
                    // The new field's default name is the file name without its extension, for
                    // example "data" for "data.csv".
                    exporter.FileName = System.IO.Path.GetFileNameWithoutExtension(importFile.FullName);

                    ImportCSVDialog dialog = new ImportCSVDialog();
                    dialog.DataContext = exporter;
                    dialog.Owner = this.MainWindowVM.Window;

                    dialog.ShowWindowDialog();
                    var dvm = dialog.DataContext as CSVExpImpSettingsDialogVM;

                    if (dialog.WindowDialogResult == false) return;

                    // Returns the created field, or null with a message in errorStr, which is then
                    // shown to the user.
                    var created = ParameterStructure.Importer.CSVToValueFieldImporter.Import(this.ValueFieldManager,
                        this.mainWindowVM.CurrentProject,
                        new FileInfo(dvm.FilePath),
                        new ParameterStructure.Importer.CSVToValueFieldImporterSettings()
                        {
                            Name = dvm.FileName,
                            Delimiter = dvm.Delimiter,
                            HasColumnHeaders = dvm.ColumnHeaders,
                            HasColumnUnits = dvm.ColumnUnits,
                            HasRowHeaders = dvm.RowHeaders,
                            HasRowUnits = dvm.RowUnits,
                            DecimalSeparator = dvm.DecimalSeparator

                        }, out string errorStr);

                    if (created == null)
                    {
                        this.ServiceProvider.GetService<IMessageService>().ShowMessage(errorStr, Lang.CM_ERROR);
                        return;
                    }

                    // Finds the new field by ID, which assumes the import has already added it to
                    // Groups through ValueRecord_CollectionChanged.
                    var group = Groups.Where(g => g.Fields.Any(f => f.Field.ID == created.ID)).FirstOrDefault();
                    var field = group.Fields.Where(f => f.Field.ID == created.ID).FirstOrDefault();

                    // Clears the previous selection so that only the imported field ends up
                    // selected.
                    this.SelectedValueFields.ToList().ForEach(f => f.IsSelected = false);
                    group.IsExpanded = true;
                    field.IsSelected = true;

                    field.BringIntoView();
                    group.BringIntoView();
                }
            }
        }

        private void OnImportLibraryCommand()
        {
            IOpenFileService OFileService = this.ServiceProvider.GetService<IOpenFileService>();
            //Open file for import
            if (OFileService != null)
            {
                FileInfo importFile = OFileService.OpenFile(Lang.CM_IMPORT_MVLIB_TITLE, Lang.SIM_FILTER_MULTIVALUE_FILES + "|" + Lang.SIM_FILTER_ALL_FILES);
                if (importFile != null)
                {
                    // Merges the values from the chosen file into the current project.
                    ProjectExportImport.MergeValuesFileWithProject(this.mainWindowVM.CurrentProject, importFile);
                }
            }
        }

        private bool OnImportLibraryCommand_CanExecute()
        {
            return this.HasProject;
        }

        private void OnExportLibraryCommand()
        {
            var saveService = this.ServiceProvider.GetService<ISaveFileService>();
            if (saveService != null)
            {
                // The suggested file name is a fixed localized default, not taken from the
                // selection.
                FileInfo fInfo = saveService.SaveFile(Lang.CM_EXPORT_MVLIB_TITLE, Lang.SIM_FILTER_MULTIVALUE_FILES + "|" + Lang.SIM_FILTER_ALL_FILES, Lang.CM_EXPORT_MULTIVALUE_DEFAULT_NAME);
                if (fInfo != null)
                {
                    // Writes only the selected fields to the file, taken from the project's
                    // ValueManager.
                    ProjectExportImport.SaveSelectiveValuesFile(fInfo, this.mainWindowVM.CurrentProject.AllProjectDataManagers.ValueManager, this.SelectedValueFields.Select(x => x.Field));
                }
            }
        }

        private bool OnExportLibraryCommand_CanExecute()
        {
            return this.SelectedValueFields.Count > 0;
        }

        #endregion
    }
}
