using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.MultiValueControls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// View model for <see cref="MultiValueBigTable"/>s
    /// </summary>
    [ContextRibbonGroup("PART_Contextual_BigTable")]
    public class EditMultiValueBigTableWidgetVM : BaseEditMultiValueVM
    {
        /// <summary>
        /// Command for adding new columns or rows to the <see cref="Table"/>
        /// </summary>
        public ICommand EditColumnRowHeadersCommand { get; private set; }

        /// <summary>
        /// Command for resizing the <see cref="Table"/>
        /// </summary>
        public ICommand ResizeCommand { get; private set; }

        /// <summary>
        /// The table to edit
        /// </summary>
        public MultiValueBigTable Table { get; private set; }

        /// <summary>
        /// Creates a new View Model
        /// </summary>
        /// <param name="table">The table to edit</param>
        /// <param name="servicesProvider">The service provider</param>
        public EditMultiValueBigTableWidgetVM(MultiValueBigTable table, IServicesProvider servicesProvider) : base("EditMultiValueBigTableWidgetVM", servicesProvider)
        {
            // The table is kept for the lifetime of the view model; its PropertyChanged
            // subscription is removed again in Dispose.
            Table = table;
            Table.PropertyChanged += Table_PropertyChanged;

            Title = string.Format(Lang.CM_MVBT_EDITOR_TITLE_FORMAT, table.Name);

            // Resize and header editing both open modal dialogs and only touch the table when the
            // user confirms.
            ResizeCommand = new LCommand((x) =>
            {
                OnResizeCommand();
            });

            EditColumnRowHeadersCommand = new LCommand((x) =>
            {
                this.OnEditColumnRowHeadersCommand();
            }, x => true);
        }

        private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a name change affects the title, so every other property change is ignored.
            if (e.PropertyName == nameof(SimObject.Name))
            {
                Title = string.Format(Lang.CM_MVBT_EDITOR_TITLE_FORMAT, Table.Name);
            }
        }

        private void OnEditColumnRowHeadersCommand()
        {
            var vm = new BulkEditColandRowHeadersDialogVM(this.Table);
            var wnd = new BulkEditColandRowHeadersDialog() { DataContext = vm, Owner = ServiceProvider.GetService<Window>() };

            wnd.ShowWindowDialog();
            // Cancel and closing the window both give false, so only OK applies the edits.
            if (wnd.WindowDialogResult == false)
                return;

            vm.Edit();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The guard keeps a second Dispose call from unsubscribing twice.
            if (!IsDisposed)
            {
                Table.PropertyChanged -= Table_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        private void OnResizeCommand()
        {
            // The dialog takes columns first, then rows, matching its constructor order.
            var vm = new MultiValueBigTableSizeDialogVM(Table.ColumnHeaders.Count, Table.RowHeaders.Count, this.ServiceProvider);
            var wnd = new MultiValueBigTableSizeDialog(vm) { Owner = this.ServiceProvider.GetService<Window>() };
            if (wnd.ShowWindowDialog() == true)
            {
                // Newly created cells are filled with 0.0; shrinking was already confirmed by the
                // dialog's validation.
                Table.Resize(vm.Rows, vm.Columns, 0.0);
            }
        }
    }
}
