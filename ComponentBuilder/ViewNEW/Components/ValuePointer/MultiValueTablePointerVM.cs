/*
 * View model for a pointer into a value table, showing its X, Y and Z axis values as text that
 * refreshes whenever the pointer reports a value change. Edit checks its inputs, opens the
 * table-pointer dialog prefilled from an existing table pointer, and on confirmation gives each
 * target a new pointer built from the dialog's axis values. Dispose detaches the change handler.
 */
using ParameterStructure.Values;
using static ParameterStructure.Values.MultiValueTable;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// A ViewModel representing a MultiValueTablePointer
    /// </summary>
    public class MultiValueTablePointerVM : BaseMVPointerVM<MultiValueTablePointer>
    {
        /// <inheritdoc/>
        public override string PointerText
        {
            // The three axis values are filled into a localized format string using the invariant
            // culture.
            get { return String.Format(CultureInfo.InvariantCulture, SIMULTAN.Lang.CM_MVT_POINTER_TEXT_FORMAT, this.Pointer.AxisValueX, this.Pointer.AxisValueY, this.Pointer.AxisValueZ); }
        }

        /// <summary/>
        public MultiValueTablePointerVM(MultiValueTablePointer pointer) : base(pointer)
        {
            // Attached here and removed in Dispose, which keeps PointerText in step with the
            // pointer.
            pointer.ValueChanged += Pointer_ValueChanged;
        }

        /// <summary>
        /// Called when the pointer has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pointer_ValueChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged("PointerText");
        }

        /// <inheritdoc/>
        public override void Edit(MultiValue multiValue, MultiValuePointer initialPointer, IEnumerable<Parameters.ParameterValuePropertyVM> targets)
        {
            if (targets == null)
                throw new ArgumentNullException(nameof(targets) + " may not be null");
            if (multiValue == null)
                throw new ArgumentNullException(nameof(multiValue) + " may not be null");

            // Only tables are accepted; any other kind of value field throws ArgumentException.
            MultiValueTable table = multiValue as MultiValueTable;
            if (table == null)
                throw new ArgumentException(nameof(multiValue) + " is not of type MultiValueTable");

            TableValuePointerDialogVM vm = new TableValuePointerDialogVM(table);

            // The dialog is prefilled only when the initial pointer is a table pointer; otherwise
            // its axis values stay at 0.
            if (initialPointer is MultiValueTablePointer initialTablePointer)
            {
                vm.ValuePointerX = initialTablePointer.AxisValueX;
                vm.ValuePointerY = initialTablePointer.AxisValueY;
                vm.ValuePointerZ = initialTablePointer.AxisValueZ;
            }

            // The dialog's owner window comes from the first target, so targets needs at least one
            // element.
            TableValuePointerDialog dialog = new TableValuePointerDialog(vm)
            {
                Owner = targets.First().MainWindowVM.Window
            };

            if (dialog.ShowWindowDialog() == true)
            {
                // CreatePointer is called once per target, so each target receives its own pointer
                // built from the same X, Y and Z values.
                foreach (Parameters.ParameterValuePropertyVM target in targets)
                    target.ValuePointer = vm.CreatePointer();
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool isDisposing)
        {
            if (!this.IsDisposed)
            {
                this.Pointer.ValueChanged -= Pointer_ValueChanged;
            }

            //call base class
            base.Dispose(isDisposing);
        }
    }
}
