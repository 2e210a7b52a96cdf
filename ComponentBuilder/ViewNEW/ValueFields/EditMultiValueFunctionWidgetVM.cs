/*
 * View model for editing a multi-value function: it keeps the editor title in step with the
 * function's name and exports sampled function values into a big table. The export command opens a
 * dialog seeded with the step size, source mode and existing table from the last confirmed export.
 * It then builds column headers from the x range and samples the function, either over all z
 * values or only at the selected z index. Finally it either creates a new table through the
 * factory or replaces the data of the chosen existing table. The name subscription made in the
 * constructor is removed again in Dispose.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.Exceptions;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Services.GenericWPFService;
using SIMULTAN.UI.Services.GenericWPFService.ValueFieldFilters;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// View Model for <see cref="EditMultiValueFunctionWidget"/>
    /// </summary>
    [ContextRibbonGroup("PART_Contextual_FunctionField")]
    public class EditMultiValueFunctionWidgetVM : BaseEditMultiValueVM
    {
        MainWindowVM mainWindowVM;
        MultiValueFactory factory;

        /// <summary>
        /// Kept only when the last confirmed export wrote into an existing table, and reset to null
        /// otherwise, so the next dialog then starts in new-table mode.
        /// </summary>
        MultiValueBigTable lastExisingTable;
        /// <summary>
        /// Source mode from the last confirmed export, passed back into the next dialog.
        /// </summary>
        ExportFunctionToTableDialogVM.SourceType lastSource;

        /// <summary>
        /// The last step size used for exporting
        /// </summary>
        double lastStepSize = 0.25;

        /// <summary>
        /// The owner window for this <see cref="IViewModel"/>
        /// </summary>
        public Window OwnerWindow { get { return mainWindowVM.Window; } }

        /// <summary>
        /// Backing field for SelectedZIndex, which the export uses to sample a single slice
        /// whenever Source is not All.
        /// </summary>
        int selectedZIndex;

        /// <summary>
        /// The <see cref="MultiValueFunction"/> to edit
        /// </summary>
        public MultiValueFunction Function { get; private set; }

        /// <summary>
        /// Command for exporting <see cref="Function"/> to a table
        /// </summary>
        public ICommand ExportToTableCommand { get; private set; }

        /// <summary>
        /// The currently selected z index
        /// </summary>
        public int SelectedZIndex
        {
            get { return selectedZIndex; }
            set
            {
                if (selectedZIndex != value)
                {
                    selectedZIndex = value;
                    NotifyPropertyChanged(nameof(SelectedZIndex));
                }
            }
        }

        /// <summary>
        /// Creates a new View Model
        /// </summary>
        /// <param name="function">The <see cref="Function"/> to edit</param>
        /// <param name="factory">The factory for <see cref="MultiValue"/> creation. Used for exporting to tables</param>
        /// <param name="mainWindowVM">The main window view model</param>
        /// <param name="servicesProvider">The services provider</param>
        public EditMultiValueFunctionWidgetVM(MultiValueFunction function, MultiValueFactory factory, MainWindowVM mainWindowVM, IServicesProvider servicesProvider) : base("EditMultiValueFunctionWidgetVM", servicesProvider)
        {
            // Function and main window are needed for the title, the owner window and the export;
            // factory is only used once an export runs.
            if (function == null)
            {
                throw new ArgumentNullException($"{nameof(function)} may not be null");
            }

            if (mainWindowVM == null)
            {
                throw new ArgumentNullException($"{nameof(mainWindowVM)} may not be null");
            }

            this.Function = function;
            // Keeps the title in sync when the function is renamed; the handler is removed in
            // Dispose, so the view model must be disposed to detach from the function.
            Function.PropertyChanged += Function_PropertyChanged;

            Title = string.Format(Lang.CM_MVF_EDITOR_TITLE_FORMAT, function.Name);

            this.mainWindowVM = mainWindowVM;
            this.factory = factory;

            ExportToTableCommand = new LCommand((x) =>
            {
                OnExportToTableCommand();
            });
        }

        private void Function_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SimObject.Name))
            {
                Title = string.Format(Lang.CM_MVF_EDITOR_TITLE_FORMAT, Function.Name);
            }
        }


        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Skips unsubscribing when the base already reports that this object was disposed.
            if (!IsDisposed)
            {
                Function.PropertyChanged -= Function_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        private void OnExportToTableCommand()
        {
            // Seeding the dialog with the remembered values keeps the user's earlier choices
            // across repeated exports.
            var vm = new ExportFunctionToTableDialogVM(Function, lastExisingTable, factory, lastStepSize, lastSource, this.ServiceProvider);
            var wnd = new ExportFunctionToTableDialog(vm) { Owner = mainWindowVM.Window };
            if (wnd.ShowWindowDialog() == true)
            {
                // These values are stored only after OK, so a cancelled dialog leaves the previous
                // choices in place.
                lastStepSize = vm.StepSize;
                lastExisingTable = null;
                if (vm.UseExisting) lastExisingTable = vm.ExistingTable;
                lastSource = vm.Source;

                List<MultiValueBigTableHeader> columns = new List<MultiValueBigTableHeader>();

                // Example: MinX 0, MaxX 1.1, step 0.25 gives floor(4.4)+1 = 5, so the loop adds
                // 0.000, 0.250, 0.500 and 0.750, and 1.100 is appended as the last column. The
                // last header is always MaxX, even when the range is not a multiple of the step.
                int cols = (int)Math.Floor((Function.MaxX - Function.MinX) / vm.StepSize) + 1;
                for (int i = 0; i < cols - 1; ++i)
                {
                    columns.Add(new MultiValueBigTableHeader((Function.MinX + vm.StepSize * i).ToDisplayString("F3"), Function.MVUnitX));
                }
                columns.Add(new MultiValueBigTableHeader(Function.MaxX.ToDisplayString("F3"), Function.MVUnitX));

                (var data, var zValues) = (vm.Source == ExportFunctionToTableDialogVM.SourceType.All)
                    ? Function.Sample(Function.MinX, Function.MaxX, vm.StepSize)
                    : Function.Sample(Function.MinX, Function.MaxX, vm.StepSize, this.SelectedZIndex);

                // Each sampled z value becomes one row header with the default unit, so the row
                // count matches the number of sampled slices.
                var rows = zValues.Select(x => new MultiValueBigTableHeader(x, Lang.CM_MV_DEFAULT_UNIT)).ToList();

                // The dialog's UseNew and UseExisting setters flip each other, so only one of
                // these branches runs.
                if (vm.UseNew)
                {
                    factory.CreateBigTable(mainWindowVM.CurrentProject, vm.NewTableName, Lang.CM_MVFEXPORT_DEFAULT_X_UNIT, this.Function.MVUnitX, columns, rows, data);
                }
                else if (vm.UseExisting)
                {
                    vm.ExistingTable.ReplaceData(columns, rows, data);

                    // Sets the same two unit values that CreateBigTable receives for a new table,
                    // so both targets end up alike.
                    vm.ExistingTable.MVUnitX = Lang.CM_MVFEXPORT_DEFAULT_X_UNIT;
                    vm.ExistingTable.MVUnitY = this.Function.MVUnitX;
                }
            }
        }
    }
}
