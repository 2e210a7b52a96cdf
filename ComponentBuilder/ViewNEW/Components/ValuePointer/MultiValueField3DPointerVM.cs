using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SimMultiValue = ParameterStructure.Values.MultiValue;
using SimMultiValuePointer = ParameterStructure.Values.MultiValuePointer;
using SimMultiValueField3D = ParameterStructure.Values.MultiValueTable;
using SimMultiValueField3DPointer = ParameterStructure.Values.MultiValueTable.MultiValueTablePointer;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// Pointer for 3D multi value fields
    /// </summary>
    public class MultiValueField3DPointerVM : BaseMVPointerVM<SimMultiValueField3DPointer>
    {
        /// <summary>
        /// The text describing the pointer
        /// </summary>
        public override string PointerText
        {
            get => string.Format(CultureInfo.InvariantCulture, Lang.CM_MVT_POINTER_TEXT_FORMAT, Pointer.AxisValueX, Pointer.AxisValueY, Pointer.AxisValueZ);
        }

        /// <summary>
        /// Creates a new instance of <see cref="MultiValueField3DPointerVM"/>
        /// </summary>
        /// <param name="pointer">The pointer</param>
        public MultiValueField3DPointerVM(SimMultiValueField3DPointer pointer) : base(pointer)
        {
            // The handler keeps PointerText current when the pointer moves. It is removed again in
            // Dispose.
            this.Pointer.ValueChanged += Pointer_ValueChanged;
        }

        private void Pointer_ValueChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(PointerText));
        }

        /// <inheritdoc/>
        public override void Edit(SimMultiValue multiValue, SimMultiValuePointer initialPointer, IEnumerable<ParameterValuePropertyVM> targets)
        {
            if (targets == null)
            {
                throw new ArgumentNullException($"{nameof(targets)} may not be null");
            }

            if (multiValue == null)
            {
                throw new ArgumentNullException($"{nameof(multiValue)} may not be null");
            }

            if (!(multiValue is SimMultiValueField3D field3d))
            {
                throw new ArgumentException($"{nameof(multiValue)} is not of type {nameof(SimMultiValueField3D)}");
            }

            var vm = new MultiValueField3DPointerDialogVM(field3d);
            // The dialog starts at the current position only if the initial pointer is a 3D
            // pointer; otherwise all three values stay at 0.
            if (initialPointer is SimMultiValueField3DPointer p)
            {
                vm.ValuePointerX = p.AxisValueX;
                vm.ValuePointerY = p.AxisValueY;
                vm.ValuePointerZ = p.AxisValueZ;
            }

            var dialog = new MultiValueField3DPointerDialog(vm)
            {
                Owner = targets.First().MainWindowVM.Window
            };

            var res = dialog.ShowWindowDialog();
            // ShowWindowDialog returns a nullable bool, so a false or null result leaves all
            // targets unchanged.
            if (res == true)
            {
                foreach (var target in targets)
                {
                    // CreatePointer is called once per target, so the targets never share a
                    // pointer instance.
                    target.ValuePointer = vm.CreatePointer();
                }
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool isDisposing)
        {
            // The IsDisposed check stops the handler from being removed twice when Dispose runs
            // more than once.
            if (!IsDisposed)
            {
                this.Pointer.ValueChanged -= Pointer_ValueChanged;
            }

            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// ViewModel for the valuepointer dialog for <see cref="SimMultiValueField3D"/>
    /// </summary>
    public class MultiValueField3DPointerDialogVM
    {
        /// <summary>
        /// The table on which to operate
        /// </summary>
        public SimMultiValueField3D Table { get; private set; }

        /// <summary>
        /// The x-coordinate of the pointer
        /// </summary>
        public double ValuePointerX { get; set; }
        /// <summary>
        /// The y-coordinate of the pointer
        /// </summary>
        public double ValuePointerY { get; set; }
        /// <summary>
        /// The z-coordinate of the pointer
        /// </summary>
        public double ValuePointerZ { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="MultiValueField3DPointerDialogVM"/>
        /// </summary>
        /// <param name="table">The table of which to help to create the pointer</param>
        public MultiValueField3DPointerDialogVM(SimMultiValueField3D table)
        {
            this.Table = table;
        }

        /// <summary>
        /// Creates the pointer from the entered values
        /// </summary>
        /// <returns>The pointer</returns>
        public SimMultiValuePointer CreatePointer()
        {
            // The values are passed on unchanged; this method does no range check against the
            // table axes.
            return new SimMultiValueField3DPointer(this.Table, ValuePointerX, ValuePointerY, ValuePointerZ);
        }
    }
}
