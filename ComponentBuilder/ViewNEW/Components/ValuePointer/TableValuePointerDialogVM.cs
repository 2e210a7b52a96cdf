using ParameterStructure.Values;
using static ParameterStructure.Values.MultiValueTable;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// ViewModel of the <see cref="TableValuePointerDialog"/>
    /// </summary>
    public class TableValuePointerDialogVM
    {
        /// <summary>
        /// The table
        /// </summary>
        public MultiValueTable Table { get; private set; }

        /// <summary>
        /// The current X value of the pointer
        /// </summary>
        public double ValuePointerX { get; set; }
        /// <summary>
        /// The current Y value of the pointer
        /// </summary>
        public double ValuePointerY { get; set; }
        /// <summary>
        /// The current Z value of the pointer
        /// </summary>
        public double ValuePointerZ { get; set; }


        /// <summary/>
        public TableValuePointerDialogVM(MultiValueTable table)
        {
            // The table is fixed for the lifetime of the ViewModel; only the X, Y and Z values
            // change.
            this.Table = table;
        }

        /// <summary>
        /// Creates a pointer from the current X/Y/Z-values
        /// </summary>
        /// <returns></returns>
        public MultiValuePointer CreatePointer()
        {
            // Every call returns a new pointer built from the axis values as they are at that
            // moment.
            return new MultiValueTablePointer(this.Table, ValuePointerX, ValuePointerY, ValuePointerZ);
        }
    }
}
