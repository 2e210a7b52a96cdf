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
    /// ValueGraph pointer representation for MultiValues
    /// </summary>
    public class MultiValueFunctionPointerVM : BaseMVPointerVM<MultiValueFunction.MultiValueFunctionPointer>
    {
        /// <summary>
        /// The display text for the pointer
        /// </summary>
        public override string PointerText => string.Format(CultureInfo.InvariantCulture, Lang.CM_MVF_POINTER_TEXT_FORMAT, Pointer.GraphName, Pointer.AxisValueX);

        /// <summary>
        /// Creates a new <see cref="MultiValueFunctionPointerVM"/>
        /// </summary>
        /// <param name="pointer">The underlying pointer</param>
        public MultiValueFunctionPointerVM(MultiValueFunction.MultiValueFunctionPointer pointer) : base(pointer)
        {
            // Refreshes PointerText when the pointed value changes; Dispose removes this handler.
            pointer.ValueChanged += Pointer_ValueChanged;
        }

        private void Pointer_ValueChanged(object sender, EventArgs e)
        {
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
            // that is not a function before a dialog opens.
            if (targets == null)
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "{0} may not be null", nameof(targets)));
            if (multiValue == null)
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "{0} may not be null", nameof(multiValue)));
            if (targets.FirstOrDefault() == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} may not be empty and may not contain null values", nameof(targets)));
            }
            var valueField = multiValue as MultiValueFunction;
            if (!(multiValue is MultiValueFunction))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} is not a MultiValueFunction", nameof(multiValue)));
            var pointer = initialPointer as MultiValueFunction.MultiValueFunctionPointer;

            var vm = new FunctionValuePointerDialogVM(valueField);
            // Only X and the graph name are carried over from the initial pointer; ValuePointerY
            // stays 0.
            if (pointer != null)
            {
                vm.ValuePointerX = pointer.AxisValueX;
                vm.GraphName = pointer.GraphName;
            }

            // The owner window comes from the first target only; all targets share one dialog.
            var dlg = new FunctionValuePointerDialog(vm)
            {
                Owner = targets.First().MainWindowVM.Window
            };
            var createPointer = dlg.ShowWindowDialog();
            // There is no IsValid check here; a confirmed dialog always replaces the pointer on
            // every target with a new instance.
            if (createPointer == true)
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
