namespace ParameterStructure.Values
{
    /// <summary>
    /// The kinds of value fields. The value field list groups its entries by this type, and value field
    /// filters select fields by it.
    /// </summary>
    public enum MultiValueType
    {
        /// <summary>
        /// A table with three numeric axes (X, Y, Z) and one value per axis cell (<see cref="MultiValueTable"/>).
        /// Lookups between axis values interpolate.
        /// </summary>
        TABLE,
        /// <summary>
        /// A set of function graphs over a common X range, one or more graphs per Z layer (<see cref="MultiValueFunction"/>)
        /// </summary>
        FUNCTION,
        /// <summary>
        /// A large table with named and unit-carrying row and column headers (<see cref="MultiValueBigTable"/>)
        /// </summary>
        BIGTABLE,
        /// <summary>
        /// Single values. Filters name this kind together with <see cref="TABLE"/> and <see cref="FUNCTION"/>;
        /// none of the field classes reports it as its own type.
        /// </summary>
        VALUE,
    }

    /// <summary>
    /// Groups the vector (multi value) calculation operations by the way they combine their operands.
    /// Used to describe the operations in the calculation help.
    /// </summary>
    public enum MVOperationType
    {
        /// <summary>
        /// Both operands are combined entry by entry (add, subtract, multiply, divide)
        /// </summary>
        Elementwise,
        /// <summary>
        /// A matrix product (matrix multiplication, dot product)
        /// </summary>
        MatrixProduct,
        /// <summary>
        /// The left operand is transformed by the right one (transformation by matrix or vector)
        /// </summary>
        Transformation,
        /// <summary>
        /// Entry by entry minimum or maximum of both operands
        /// </summary>
        ComponentExtremum,
        /// <summary>
        /// Selects a part of the left operand (a row or an entry) by the right operand
        /// </summary>
        Selection,
        /// <summary>
        /// Appends the right operand to the left one
        /// </summary>
        Concatenation,
    }
}
