using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// ValueTable pointer representation for MultiValues
    /// </summary>
    public class MultiValueBigTablePointerVM : BaseMVPointerVM<MultiValueBigTable.MultiValueBigTablePointer>
    {
        /// <summary>
        /// The display text for the pointer
        /// </summary>
        public override string PointerText => string.Format(CultureInfo.InvariantCulture, Lang.CM_MVBT_POINTER_TEXT_FORMAT, Pointer.Row + 1, Pointer.Column + 1);

        /// <summary>
        /// Creates a new <see cref="MultiValueBigTablePointerVM"/>
        /// </summary>
        /// <param name="pointer">The underlying pointer</param>
        public MultiValueBigTablePointerVM(MultiValueBigTable.MultiValueBigTablePointer pointer) : base(pointer)
        {
            // Refreshes PointerText when the pointed value changes; Dispose removes this handler.
            pointer.ValueChanged += Pointer_ValueChanged;
        }

        private void Pointer_ValueChanged(object sender, EventArgs e)
        {
            // Row and Column are zero-based; the text shows them one-based, so Row 0, Column 2
            // shows as 1 and 3.
            NotifyPropertyChanged(nameof(PointerText));
        }

        /// <summary>
        /// Opens the dialog to edit this pointer
        /// </summary>
        /// <param name="multiValue">The multi value</param>
        /// <param name="initialPointer">The pointer to edit</param>
        /// <param name="targets">The parameter value to change</param>
        public override void Edit(MultiValue multiValue, MultiValuePointer initialPointer, IEnumerable<ParameterValuePropertyVM> targets)
        {
            // Rejects null arguments, an empty or null-first targets list, and any multi value
            // that is not a big table before a dialog opens.
            if (targets == null)
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "{0} may not be null", nameof(targets)));
            if (multiValue == null)
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "{0} may not be null", nameof(multiValue)));
            if (targets.FirstOrDefault() == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} may not be empty and may not contain null values", nameof(targets)));
            }
            if (!(multiValue is MultiValueBigTable))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} is not a MultiValueBigTable", nameof(multiValue)));
            var pointer = initialPointer as MultiValueBigTable.MultiValueBigTablePointer;

            var vm = new BigTableValuePointerDialogVM((MultiValueBigTable)multiValue);
            // Without a usable initial pointer the selection keeps the int default of 0, not -1,
            // so IsValid is true.
            if (pointer != null)
            {
                vm.SelectedRow = pointer.Row;
                vm.SelectedColumn = pointer.Column;
            }

            // The owner window comes from the first target only; all targets share one dialog.
            var dlg = new BigTableValuePointerDialog(vm)
            {
                Owner = targets.First().MainWindowVM.Window
            };
            var createPointer = dlg.ShowWindowDialog();
            // Each target gets its own new pointer instance rather than one shared pointer.
            if (createPointer == true && vm.IsValid)
            {
                foreach (var currTarget in targets)
                    currTarget.ValuePointer = vm.CreatePointer();
            }
        }

        /// <summary>
        /// Disposes this object
        /// </summary>
        /// <param name="isDisposing">Indicates whether this function is called by the disposer or the dectructor</param>
        protected override void Dispose(bool isDisposing)
        {
            if (!this.IsDisposed)
            {
                Pointer.ValueChanged -= this.Pointer_ValueChanged;
            }

            base.Dispose(isDisposing);
        }
    }
}
