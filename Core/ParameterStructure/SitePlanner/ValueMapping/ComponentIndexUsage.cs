namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// How the value table of a value mapping is read. One axis of the table is the time line (the steps a
    /// timeline prefilter picks from, the values an aggregation prefilter combines); a building's component index
    /// picks the line along the other axis.
    /// </summary>
    public enum ComponentIndexUsage
    {
        /// <summary>
        /// The rows are the time line (row headers are the time steps); the component index picks a column
        /// </summary>
        LinkedRow,
        /// <summary>
        /// The columns are the time line (column headers are the time steps); the component index picks a row
        /// </summary>
        LinkedColumn,
    }
}
