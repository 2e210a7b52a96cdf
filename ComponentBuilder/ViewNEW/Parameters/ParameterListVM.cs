/*
 * Keeps an observable list of per-parameter view models in step with the project's parameter
 * record, and exposes it as a name-sorted, filtered view with commands. The constructor subscribes
 * to the record's CollectionChanged. Added parameters become selected wrappers, removed ones are
 * found by reference, taken out and disposed, and a reset empties the list. Tree selection flows
 * through OnSelectionChanged into SelectedParameters, which decides which commands are enabled and
 * what the property editor shows. Import and export go through DXF files. The reserved-names
 * command opens a modal dialog built from the row view model at the end of the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Media;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ComponentBuilder.ViewNEW.MainWindowContent;
using Microsoft.Win32;
using SIMULTAN;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using ParameterStructure.DXF;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using System.Windows.Controls;


namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// ViewModel for a list of parameters
    /// </summary>
    [ContextRibbonGroup("PART_Contextual_ParameterList")]
    public class ParameterListVM : BaseDockWidgetVM
    {
        #region Members

        /// <summary>
        /// Source of the project data and of the project-open state; its ProjectChanged event is
        /// subscribed in the constructor.
        /// </summary>
        private MainWindowVM mainWindowVM;

        /// <summary>
        /// Handed to every wrapper and property view model created here.
        /// </summary>
        private ParameterStructure.Users.UsersManager usersManager;

        /// <summary>
        /// Used here only when building the DXF decoder on import.
        /// </summary>
        private ParameterStructure.Values.MultiValueFactory multiValueFactory;
        /// <summary>
        /// Owns the ParameterRecord whose changes are mirrored into Parameters, and creates and
        /// exports parameters.
        /// </summary>
        private ParameterStructure.Parameter.ParameterFactory parameterFactory;
        /// <summary>
        /// Rebuilt on each selection change by OnSelectionChanged; setting IsSelected elsewhere in
        /// this class does not update it by itself.
        /// </summary>
        public List<ParameterListParameterVM> SelectedParameters { get; private set; } = new List<ParameterListParameterVM>();

        private bool hasSelectedItems;
        private Regex highlightRegex;

        #endregion

        #region Properties

        /// <summary>
        /// All parameters in the project
        /// </summary>
        public ObservableCollection<ParameterListParameterVM> Parameters { get; private set; }

        /// <summary>
        /// A filtered view on all parameters
        /// </summary>
        public ICollectionView ParametersView { get; private set; }

        /// <summary>
        /// True, if a project is open in the main window
        /// </summary>
        public bool HasProject { get { return this.mainWindowVM.IsProjectOpen; } }

        /// <summary>
        /// True, if there are selected items in the tree view
        /// </summary>
        public bool HasSelectedItems
        {
            get { return this.hasSelectedItems; }
            // Every set, even with an unchanged value, makes the bound commands re-query their
            // can-execute predicates, so buttons follow the selection.
            set
            {
                this.hasSelectedItems = value;
                this.RemoveCommand.RaiseExecuteChanged();
                this.DuplicateCommand.RaiseExecuteChanged();
                this.EditCommand.RaiseExecuteChanged();
                this.ExportCommand.RaiseExecuteChanged();
                this.ImportCommand.RaiseExecuteChanged();
            }
        }

        /// <summary>
        /// The regex which will be used to filter parameters. 
        /// A parameter will only be shown, if its name matches the regex. 
        /// If the regex is null, i.e. no input, all parameters will be shown.
        /// </summary>
        public Regex FilterRegex { get; set; }

        /// <summary>
        /// The regex which will be used to highlight parameter names. 
        /// All parameters with matching names will be highlighted with the yellow-ish color.
        /// If the regex is null, i.e. no input, there won't be any highlighting effects.
        /// </summary>
        public Regex HighlightRegex {
            get { return this.highlightRegex; }
            set
            {
                this.highlightRegex = value;
                // Only this regex raises a change notification; FilterRegex is a plain property.
                this.NotifyPropertyChanged(nameof(this.HighlightRegex));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Imports parameters from a selected DXF file
        /// </summary>
        public LCommand ImportCommand { get; private set; }

        /// <summary>
        /// Exports the selected parameters
        /// </summary>
        public LCommand ExportCommand { get; private set; }

        /// <summary>
        /// Adds a parameter
        /// </summary>
        public LCommand AddCommand { get; private set; }

        /// <summary>
        /// Removes the selected parameters
        /// </summary>
        public LCommand RemoveCommand { get; private set; }

        /// <summary>
        /// Duplicates the selected parameters
        /// </summary>
        public LCommand DuplicateCommand { get; private set; }

        /// <summary>
        /// Edits the current parameter
        /// </summary>
        public LCommand EditCommand { get; private set; }

        /// <summary>
        /// Shows reserverd parameters
        /// </summary>
        public LCommand ShowReservedParametersCommand { get; private set; }
        #endregion

        /// <summary>
        /// Creates a new <see cref="ParameterListVM"/>
        /// </summary>
        /// <param name="mainWindowVM">The <see cref="MainWindowVM"/> that this view model belongs to</param>
        /// <param name="serviceProvider">The <see cref="IServicesProvider"/> instance for the window.</param>
        public ParameterListVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider) : base("ParameterList", serviceProvider)
        {
            this.SupportsReopen = true;
            this.Title = "Parameters";

            this.mainWindowVM = mainWindowVM;

            this.Parameters = new ObservableCollection<ParameterListParameterVM>();

            // The three managers are read once from the project data; the subscription below is
            // tied to this parameterFactory's record.
            this.parameterFactory = mainWindowVM.ProjectData.ParameterLibraryManager;
            this.multiValueFactory = mainWindowVM.ProjectData.ValueManager;
            this.usersManager = mainWindowVM.ProjectData.UsersManager;

            // Keeps HasProject and the import/export availability current when the project
            // changes.
            this.mainWindowVM.ProjectChanged += this.MainWindowVM_ProjectChanged;
            this.parameterFactory.ParameterRecord.CollectionChanged += this.ParameterRecord_CollectionChanged;

            // The default view of an ObservableCollection is a ListCollectionView, which the casts
            // for live sorting below rely on.
            this.ParametersView = CollectionViewSource.GetDefaultView(this.Parameters) as ListCollectionView;
            // Sorting is ascending by Name, and live sorting reorders an item when its name is
            // edited, without a manual refresh.
            this.ParametersView.SortDescriptions.Add(new SortDescription(nameof(ParameterListParameterVM.Name), ListSortDirection.Ascending));
            // Visibility comes from each item's IsMatch, which is computed in Filter.
            this.ParametersView.Filter = this.ViewFilter;
            (this.ParametersView as ListCollectionView).IsLiveSorting = true;
            (this.ParametersView as ListCollectionView).LiveSortingProperties.Add(nameof(ParameterListParameterVM.Name));


            this.ImportCommand = new LCommand(x => this.OnImportCommand(), x => this.HasProject);
            // Enabled with an open project that has at least one parameter, or with any selection;
            // the export itself writes only the selected parameters.
            this.ExportCommand = new LCommand(x => this.OnExportCommand(), x => (this.HasProject && this.Parameters.Count > 0) || this.SelectedParameters.Count > 0);
            this.AddCommand = new LCommand(x => this.OnAddCommand(), x => true);
            this.RemoveCommand = new LCommand(x => this.OnRemoveCommand(), x => this.HasSelectedItems);
            this.DuplicateCommand = new LCommand(x => this.OnDuplicateCommand(), x => this.HasSelectedItems);
            // Editing needs exactly one selected parameter.
            this.EditCommand = new LCommand(x => this.OnEditCommand(), x => this.HasSelectedItems && this.SelectedParameters.Count == 1);
            // The dialog is fed the static reserved-name list from Parameter.
            this.ShowReservedParametersCommand = new LCommand(x => this.OnShowReservedParametersCommand(ParameterStructure.Parameter.Parameter.RESERVED_NAMES), x => true);
        }

        /// <summary>
        /// Filters this parameter list, so that only parameters are shown that meet the filter criteria.
        /// Parameters that match the highlight regex will be highlighted with the yellow-ish color
        /// </summary>
        /// <param name="filter">The filter for parameters</param>
        /// <param name="highlightRegex">All parameters that match this regex will be highlighted</param>
        public void Filter(IFilter filter, Regex highlightRegex)
        {
            // Each item first works out its own match and highlight state; Refresh then re-runs
            // ViewFilter, since the view does not re-filter on its own when IsMatch changes.
            foreach (var item in this.Parameters)
            {
                item.Filter(filter, highlightRegex);
            }

            this.ParametersView.Refresh();
        }

        /// <summary>
        /// Filter used for the <see cref="ParametersView"/>
        /// </summary>
        /// <param name="obj">The item to check</param>
        /// <returns>True if obj is shown, false if obj is not shown</returns>
        private bool ViewFilter(object obj)
        {
            // Anything that is not a parameter wrapper is hidden.
            if (!(obj is ParameterListParameterVM item))
                return false;

            return item.IsMatch;
        }

        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.HasProject));

            this.ExportCommand.RaiseExecuteChanged();
            this.ImportCommand.RaiseExecuteChanged();
        }

        private void ParameterRecord_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Deselects the current selection so only the newly added parameters end up
                    // selected; it iterates a copy, so the loop is unaffected if
                    // SelectedParameters is rebuilt meanwhile.
                    this.SelectedParameters.ToList().ForEach(p => p.IsSelected = false);

                    // The foreach casts each new item to Parameter and throws InvalidCastException
                    // for any other type.
                    foreach (Parameter param in e.NewItems)
                    {
                        var item = new ParameterListParameterVM(param, this, this.mainWindowVM, this.parameterFactory, this.usersManager);
                        if (item != null)
                        {
                            item.IsSelected = true;
                            this.AddItem(item);
                        }
                    }

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Wrappers are matched by reference to the removed model; SingleOrDefault
                    // throws if two wrappers hold the same parameter.
                    foreach (object item in e.OldItems)
                    {
                        var param = item as Parameter;
                        var rem = this.Parameters.Where(p => p.Parameter == param).SingleOrDefault();
                        if (rem != null)
                        {
                            this.Parameters.Remove(rem);
                            // Dispose is called after the wrapper has left the list.
                            rem.Dispose();
                        }
                    }

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A reset empties the list; wrappers come back only through later Add
                    // notifications.
                    this.Parameters.Clear();
                    break;

                // Replace and Move leave the list as it is.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }



        #region Tree View handling

        /// <summary>
        /// Called by the TreeView, when the selection has changed
        /// </summary>
        /// <param name="reasons">The reasons for why the selection changed</param>
        /// <param name="resendOnMouseUp">True, if the selection chanded event should be resent on mouse up, otherwise false</param>
        public void OnSelectionChanged(MultiSelectionChangedReason reasons, ref bool resendOnMouseUp)
        {
            // Each top-level wrapper appends its selected items to this list; the cast below
            // throws if any of them is not a ParameterListParameterVM.
            var selection = new List<BaseParameterListVM>();

            this.Parameters.ToList().ForEach(p => p.GetSelectedItems(selection));

            this.SelectedParameters.Clear();
            foreach (var item in selection)
            {
                this.SelectedParameters.Add((ParameterListParameterVM)item);
            }

            // Going through the property setter refreshes the selection-dependent commands.
            this.HasSelectedItems = selection.Count > 0;

            // With reason None the property editor is not updated now; the tree is asked instead
            // to resend the event on mouse up, and the editor is filled on that second call.
            if (reasons != MultiSelectionChangedReason.None)
                this.AddParametersToPropertyEditor();

            this.ExportCommand.RaiseExecuteChanged();

            if (reasons == MultiSelectionChangedReason.None)
                resendOnMouseUp = true;
        }

        private void AddItem(ParameterListParameterVM parameter)
        {
            parameter.IsSelected = true;
            this.Parameters.Add(parameter);
        }

        /// <summary>
        /// Adds all selected parameters to the attached PropertyEditor
        /// </summary>
        private void AddParametersToPropertyEditor()
        {
            // One selection gives the single-item title with that parameter's name, and three give
            // the multiple-item title with 3; with none, PropertyGroups becomes null, which clears
            // the editor.
            if (this.SelectedParameters.Count > 0)
            {
                string title = "";
                if (this.SelectedParameters.Count == 1)
                    title = string.Format(Lang.CM_PROP_PARAMETER_TITLE_SINGLE, this.SelectedParameters.First().Parameter.Name);
                else if (this.SelectedParameters.Count > 1)
                    title = string.Format(Lang.CM_PROP_PARAMETER_TITLE_MULTIPLE, this.SelectedParameters.Count);

                // One group holds one editor descriptor per selected parameter; Select is lazy, so
                // descriptors are built when the group enumerates them.
                var items = new PropertyItemsGroup(title, "parametergroup",
                    this.SelectedParameters.Select(x => this.PropertyVMFromParameter(x.Parameter)));

                this.PropertyGroups = new List<PropertyItemsGroup>() { items };
            }
            else
            {
                this.PropertyGroups = null;
            }
        }


        #endregion

        private object PropertyVMFromParameter(Parameter parameter)
        {
            // Wraps a fresh ParameterPropertyVM in a type descriptor; each property it exposes is
            // described by a ParameterPropertyDescriptor sharing usersManager.
            return new PropertyEditorTypeDescriptor<ParameterPropertyVM>(new ParameterPropertyVM(parameter, false, this.mainWindowVM, this.usersManager),
                        (prop, val) => new ParameterPropertyDescriptor(prop, val, this.usersManager));
        }

        /// <summary>
        /// Determines whether or not the current item can be dragged
        /// </summary>
        /// <returns></returns>
        public bool CanDrag()
        {
            // Dragging is allowed only while something is selected.
            return this.SelectedParameters.Count > 0;

        }

        #region Commands

        private void OnImportCommand()
        {
            try
            {
                // Offers .padxf files and, as a second choice, all files.
                var fileDialog = new OpenFileDialog()
                {
                    Filter = "dxf files|*.padxf| All files(*.*) | *.*"
                };

                // Loads only when the dialog is confirmed and the chosen file exists. No parameter
                // is added here directly; the list changes only through the ParameterRecord
                // handler.
                if ((bool)fileDialog.ShowDialog() && File.Exists(fileDialog.FileName))
                {
                    var decoder = new DXFDecoder(this.multiValueFactory, this.parameterFactory);
                    decoder.LoadFromFile(fileDialog.FileName, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or the decoder is shown as an error message with
                // its text instead of propagating.
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(
                string.Format(Lang.CM_PARAMLIST_DXFLOADFAILED, ex.Message),
                Lang.CM_PARAMLIST_DXFLOADFAILED_TITLE,
                MessageType.Error);
            }
        }



        private void OnExportCommand()
        {
            try
            {
                // Suggests ParameterRecord.padxf, and asks before overwriting an existing file.
                var fileDialog = new SaveFileDialog()
                {
                    OverwritePrompt = true,
                    FileName = "ParameterRecord",
                    DefaultExt = ".padxf",
                    Filter = "dxf files|*.padxf"
                };
               
               
                var result = fileDialog.ShowDialog();
                // The selected models are gathered before the result is checked; with nothing
                // selected the list is empty.
                List<Parameter> parametersToExport = new List<Parameter>();
                this.SelectedParameters.ForEach(p => parametersToExport.Add(p.Parameter));

                if (result == true)
                {
                    if (result == true)
                    {
                        // The factory builds the DXF text for the gathered parameters; the true
                        // argument is passed through as is.
                        var dxf = this.parameterFactory.ExportRecord(parametersToExport, true).ToString();
                        // File.Create truncates an existing file; the overwrite was already
                        // confirmed in the dialog.
                        using (FileStream fs = File.Create(fileDialog.FileName))
                        {
                            // GetBytes returns only the encoded text; the constructor's BOM flag
                            // affects GetPreamble, which is not written here.
                            Byte[] text_to_save = new UTF8Encoding(true).GetBytes(dxf);
                            fs.Write(text_to_save, 0, text_to_save.Length); ;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(
                string.Format(Lang.CM_PARAMLIST_DXFEXPORTFAILED, ex.Message),
                Lang.CM_PARAMLIST_DXFEXPORTFAILED_TITLE,
                MessageType.Error
                );
            }
        }

        private void OnAddCommand()
        {
            // The factory creates the model; any wrapper for it comes from the record's Add
            // notification.
            var newParameter = this.parameterFactory.CreateParameter();

            // If that notification already ran, the handler has added and selected the wrapper,
            // and it is switched into edit mode; otherwise nothing more happens.
            var new_parameter = this.Parameters.FirstOrDefault(p => p.Parameter == newParameter);
            if (new_parameter != null)
            {
                new_parameter.IsSelected = true;
                new_parameter.IsEditing = true;
            }
        }

        private void OnRemoveCommand()
        {
            // Works on a snapshot, so the loop does not depend on SelectedParameters changing
            // while items remove themselves.
            var delete_content = this.SelectedParameters.ToList();
            foreach (var item in delete_content)
            {
                item.Remove();
            }
        }

        private void OnDuplicateCommand()
        {
            // Same snapshot approach as removal; duplicates arrive through the record's Add
            // notification.
            var copy_content = this.SelectedParameters.ToList();
            foreach (var item in copy_content)
            {
                item.Duplicate();
            }
        }

        private void OnEditCommand()
        {
        }

        // Reserved Parameters Dialog
        private void OnShowReservedParametersCommand(List<ParameterReservedNameRecord> reservedParameters)
        {

            // Opens a modal dialog owned by the window from the service provider, bound to a view
            // model built from the reserved names.
            ReservedParametersDialog showReservedParameters = new ReservedParametersDialog();
            var dataContext = new ReservedParametersDialogVM(reservedParameters, this.ServiceProvider);
            showReservedParameters.DataContext = dataContext;
            showReservedParameters.Owner = this.ServiceProvider.GetService<System.Windows.Window>();
            showReservedParameters.ShowWindowDialog();
        }

        #endregion

    }

    /// <summary>
    /// One row of the reserved-name dialog, holding name, definition, colour, name visibility and a
    /// copy command.
    /// </summary>
    class ParameterReservedNameRecordVM
    {

        public string Name { get; private set; }
        public string Definition { get; private set; }
        public Color PColor { get; private set; }
        public System.Windows.Visibility PNamevisible { get; private set; }
        public LCommand CopyToClipBoard { get; private set; }

        private Regex highlightRegex;

        public Regex HighlightRegex
        {
            get { return this.highlightRegex; }
            set
            {
                this.highlightRegex = value;

            }
        }


        public ParameterReservedNameRecordVM(string name, string definition, Color color, bool visible = true)
        {
            this.Name = name;
            this.Definition = definition;
            this.PColor = color;
            // false maps to Collapsed, not Hidden, so a hidden name takes no layout space.
            this.PNamevisible = visible == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // The copy command can always run.
            this.CopyToClipBoard = new LCommand(x => this.OnCopyToClipBoard(), x => true);
        }

        private void OnCopyToClipBoard()
        {
            string c = this.Name;
            // Puts only the name, not the definition, on the clipboard as Unicode text.
            System.Windows.Clipboard.SetData(System.Windows.DataFormats.UnicodeText, c);
        }
    }
}
