namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// How many cells the value of one mapped property occupies
    /// </summary>
    public enum ExcelMappingRange
    {
        /// <summary>
        /// One cell per property
        /// </summary>
        SingleValue,
        /// <summary>
        /// A property holding a sequence of values occupies one cell per value, laid out in the direction of
        /// <see cref="ExcelMappingNode.OrderHorizontally"/>. Other values occupy one cell.
        /// </summary>
        VectorValues,
        /// <summary>
        /// A property holding a sequence of sequences (rows of values) occupies one row of cells per inner sequence.
        /// Other values are handled as in <see cref="VectorValues"/>.
        /// </summary>
        MatrixValues,
    }
}
