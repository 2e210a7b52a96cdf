using ParameterStructure.Values;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// View-Model for the <see cref="BigTableValuePointerDialog"/>
    /// </summary>
    public class BigTableValuePointerDialogVM
    {
        /// <summary>
        /// The table for which the pointer is created
        /// </summary>
        public MultiValueBigTable Table { get; private set; }

        /// <summary>
        /// The selected row index
        /// </summary>
        public int SelectedRow { get; set; }
        /// <summary>
        /// The selected column index
        /// </summary>
        public int SelectedColumn { get; set; }


        /// <summary>
        /// Creates a new <see cref="BigTableValuePointerDialogVM"/>
        /// </summary>
        /// <param name="table">The table for which the pointer is created</param>
        public BigTableValuePointerDialogVM(MultiValueBigTable table)
        {
            this.Table = table;
        }

        /// <summary>
        /// Creates a new <see cref="MultiValuePointer"/> for the given data
        /// </summary>
        /// <returns>The new pointer</returns>
        public MultiValuePointer CreatePointer()
        {
            // Returns null when either index is -1, meaning nothing is selected; callers check
            // IsValid before calling this.
            if (!IsValid)
                return null;
            return new MultiValueBigTable.MultiValueBigTablePointer(Table, SelectedRow, SelectedColumn);
        }

        /// <summary>
        /// True if the configuration is valid, false otherwise
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Only -1 counts as no selection; other out-of-range indices are not rejected
                // here.
                return this.SelectedRow != -1 && this.SelectedColumn != -1;
            }
        }
    }
}
