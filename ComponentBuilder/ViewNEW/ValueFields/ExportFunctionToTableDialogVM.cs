using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Services.GenericWPFService.ValueFieldFilters;
using SIMULTAN.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// View Model for <see cref="MultiValueFunction"/> export dialogs
    /// </summary>
    public class ExportFunctionToTableDialogVM : ServiceProviderVM
    {
        /// <summary>
        /// Source mode for <see cref="ExportFunctionToTableDialogVM"/>
        /// </summary>
        public enum SourceType
        {
            /// <summary>
            /// Exports all values of the function
            /// </summary>
            All,

            /// <summary>
            /// Exports the visible slice of the function
            /// </summary>
            Visible
        }

        MultiValueBigTable table;
        MultiValueFactory factory;

        bool useNew;
        bool useExisting;

        string newTableName;

        /// <summary>
        /// Source for table export
        /// </summary>
        SourceType source;

        /// <summary>
        /// The step size for the x sample
        /// </summary>
        double stepSize;

        string errorString;


        /// <summary>
        /// Whether the target table is newly created
        /// </summary>
        public bool UseNew
        {
            // UseNew and UseExisting are mutually exclusive; each setter flips the other, and the
            // equality check stops the mutual recursion after one round.
            get { return useNew; }
            set
            {
                if (useNew != value)
                {
                    useNew = value;
                    UseExisting = !value;
                    NotifyPropertyChanged(nameof(UseNew));
                }
            }
        }

        /// <summary>
        /// Whether the target table already exists
        /// </summary>
        public bool UseExisting
        {
            get { return useExisting; }
            set
            {
                // Setting this also sets UseNew to the opposite value through its setter.
                if (useExisting != value)
                {
                    useExisting = value;
                    UseNew = !value;
                    NotifyPropertyChanged(nameof(UseExisting));
                }
            }
        }

        /// <summary>
        /// The name for the created table. Only useful for <see cref="UseNew"/>
        /// </summary>
        public string NewTableName
        {
            get { return newTableName; }
            set
            {
                if (newTableName != value)
                {
                    newTableName = value;
                    NotifyPropertyChanged(nameof(NewTableName));
                }
            }
        }

        /// <summary>
        /// Whether to export all values or just the visible parts of the function
        /// </summary>
        public SourceType Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                    NotifyPropertyChanged(nameof(Source));
                }
            }
        }


        /// <summary>
        /// The existing table to export to
        /// </summary>
        public MultiValueBigTable ExistingTable
        {
            get { return table; }
            set
            {
                if (table != value)
                {
                    // Name and HasExistingTable depend on this field, so they are announced along
                    // with it.
                    table = value;
                    NotifyPropertyChanged(nameof(ExistingTable));
                    NotifyPropertyChanged(nameof(ExistingTableName));
                    NotifyPropertyChanged(nameof(HasExistingTable));
                }
            }
        }

        /// <summary>
        /// The name of the existing Table. Also used for the select table button
        /// </summary>
        public string ExistingTableName
        {
            get
            {
                if (table != null)
                {
                    return table.Name;
                }
                // With no table an empty name is returned so the select button still shows a
                // string.
                return "";
            }
        }


        /// <summary>
        /// Whether an existing table is selected
        /// </summary>
        public bool HasExistingTable
        {
            get { return table != null; }
        }

        /// <summary>
        /// Command to select a table from the library
        /// </summary>
        public ICommand SelectTableCommand { get; private set; }

        /// <summary>
        /// The step size for sampling the function
        /// </summary>
        public double StepSize
        {
            get { return stepSize; }
            set
            {
                if (stepSize != value)
                {
                    stepSize = value;
                    NotifyPropertyChanged(nameof(StepSize));
                }
            }
        }

        /// <summary>
        /// The error message
        /// </summary>
        public string ErrorString
        {
            get { return errorString; }
            set
            {
                // Written without an equality check so HasErrors is always refreshed; null means
                // no error.
                errorString = value;
                NotifyPropertyChanged(nameof(ErrorString));
                NotifyPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Whether the dialog is currently showing and error
        /// </summary>
        public bool HasErrors
        {
            get { return errorString != null; }
        }


        /// <summary>
        /// Creates a new View Model
        /// </summary>
        /// <param name="function">The function to export</param>
        /// <param name="table">The existing table for export or null</param>
        /// <param name="factory">The ValueField factory to use</param>
        /// <param name="stepSize">The initial step size</param>
        /// <param name="source">The source type for export</param>
        /// <param name="serviceProvider">The service provider</param>
        public ExportFunctionToTableDialogVM(MultiValueFunction function, MultiValueBigTable table, MultiValueFactory factory, double stepSize, SourceType source, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            this.table = table;
            this.factory = factory;
            this.StepSize = stepSize;
            this.Source = source;

            // Backing fields are set directly here, skipping the setters' mutual flipping, so
            // exactly one of the two modes starts as true.
            if (this.table != null)
            {
                // With a remembered table its name is used, so switching to a new table proposes
                // the same name.
                NewTableName = table.Name;
                this.useExisting = true;
            }
            else
            {
                NewTableName = string.Format(Lang.CM_MVF_EXPORT_FORMAT, function.Name);
                this.useNew = true;
            }

            SelectTableCommand = new LCommand((x) =>
            {
                OnSelectTableCommand();
            });
        }


        /// <summary>
        /// Validates this <see cref="IViewModel"/>
        /// </summary>
        /// <returns>Returns two booleans. The first one is true if the dialog may be closed. The second one is true if the dialogs result has changed</returns>
        public (bool, bool) Validate()
        {
            // Return values: (may close, result changed). The error is cleared first so a passing
            // validation shows none.
            ErrorString = null;

            // Zero, negative, NaN and infinite steps are rejected because sampling needs a
            // positive finite step.
            if (StepSize <= 0 || Double.IsNaN(StepSize) || Double.IsInfinity(StepSize))
            {
                ErrorString = Lang.CM_MVFEXPORT_ERR_STEPSIZE;
                return (false, false);
            }

            if (UseNew)
            {
                if (string.IsNullOrEmpty(NewTableName))
                {
                    ErrorString = Lang.CM_MVFEXPORT_ERR_NEWNAME_EMPTY;
                    return (false, false);
                }

                // Names are compared exactly; only big tables count as clashes.
                var bt = this.factory.ValueRecord.FirstOrDefault(x => x is MultiValueBigTable && x.Name == NewTableName);
                if (bt != null)
                {
                    var result = this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_MVFEXPORT_ERR_NAMEEXISTS, NewTableName), MessageBoxButton.YesNoCancel, MessageBoxResult.Cancel, Lang.CM_MVFEXPORT_ERR_NAMEEXISTS_TITLE, MessageType.Information);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Yes switches the export to overwrite the clashing table, setting the
                        // field directly and then changing mode.
                        table = (MultiValueBigTable)bt;
                        this.UseExisting = true;
                    }
                    else if (result == MessageBoxResult.Cancel)
                    {
                        return (false, false);
                    }
                    //else It's "No" and the export will proceed for "New"
                }
            }
            else if (useExisting)
            {
                if (this.ExistingTable == null)
                {
                    ErrorString = Lang.CM_MVFEXPORT_ERR_NOTABLESELECTED;
                    return (false, false);
                }
                else
                {
                    // Overwrite is confirmed here: No keeps the dialog open, Cancel closes it with
                    // the result changed so nothing is exported.
                    var result = this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_MVFEXPORT_OVERRIDE, this.ExistingTable.Name), MessageBoxButton.YesNoCancel, MessageBoxResult.Cancel, Lang.CM_MVFEXPORT_OVERRIDE_TITLE, MessageType.Information);
                    if (result == MessageBoxResult.No)
                    {
                        return (false, false);
                    }
                    if (result == MessageBoxResult.Cancel)
                    {
                        return (true, true);
                    }
                }
            }

            return (true, false);
        }

        private void OnSelectTableCommand()
        {
            var mainWindowVM = this.ServiceProvider.GetService<MainWindowVM>();

            var vm = new SelectValueFieldDialogVM(this.factory, new ValueFieldTypeFilter(new[] { ParameterStructure.Values.MultiValueType.BIGTABLE }), ServiceProvider);
            // A project without big tables gives the picker no group.
            if (vm.Groups.Count > 0)
                vm.Groups[0].IsExpanded = true;

            // Preselects the current table in the picker when it is listed in the first group.
            if (this.table != null && vm.Groups.Count > 0)
            {
                var item = vm.Groups[0].Fields.FirstOrDefault(x => x.Field == table);
                if (item != null)
                {
                    item.IsSelected = true;
                    item.BringIntoView();
                }
            }

            var wnd = new SelectValueFieldDialog(vm) { Owner = mainWindowVM.Window };
            if (wnd.ShowWindowDialog() == true)
            {
                // Cancelling the picker leaves the previous selection; a non-table selection
                // becomes null.
                ExistingTable = vm.SelectedItem as MultiValueBigTable;
            }
        }
    }
}
