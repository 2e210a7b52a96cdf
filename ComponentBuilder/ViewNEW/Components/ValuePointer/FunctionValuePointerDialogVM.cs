using ParameterStructure.Values;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// View model for FunctionValuePointerDialog; it holds the graph name and X/Y values used to
    /// build a function pointer.
    /// </summary>
    public class FunctionValuePointerDialogVM
    {
        /// <summary>
        /// The function for which to create the pointer
        /// </summary>
        public MultiValueFunction FunctionField { get; private set; }

        /// <summary>
        /// The graph name to point to
        /// </summary>
        public string GraphName { get; set; }

        /// <summary>
        /// The value to point to
        /// </summary>
        public double ValuePointerX { get; set; }
        /// <summary>
        /// The value to point to
        /// </summary>
        public double ValuePointerY { get; set; }

        /// <summary>
        /// Creates a new <see cref="FunctionValuePointerDialogVM"/>
        /// </summary>
        /// <param name="functionField">the function for which to create the pointer</param>
        public FunctionValuePointerDialogVM(MultiValueFunction functionField)
        {
            // The DataContext is set before InitializeComponent, so the XAML sees the view model
            // when its bindings are created.
            this.FunctionField = functionField;
        }

        /// <summary>
        /// Creates a new <see cref="MultiValuePointer"/> for the given data
        /// </summary>
        /// <returns>The new pointer</returns>
        public MultiValuePointer CreatePointer()
        {
            // Always returns a pointer, even when GraphName is null; there is no validity check as
            // in the table dialog.
            return new MultiValueFunction.MultiValueFunctionPointer(this.FunctionField, this.GraphName, this.ValuePointerX, this.ValuePointerY);
        }
    }
}
