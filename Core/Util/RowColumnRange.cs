using System;

namespace SIMULTAN.Util
{
    /// <summary>
    /// A rectangular block of cells in a table, given by its first row and column and its size
    /// </summary>
    public struct RowColumnRange : IEquatable<RowColumnRange>
    {
        /// <summary>
        /// Index of the first row
        /// </summary>
        public int RowStart { get; }
        /// <summary>
        /// Index of the first column
        /// </summary>
        public int ColumnStart { get; }
        /// <summary>
        /// Number of rows
        /// </summary>
        public int RowCount { get; }
        /// <summary>
        /// Number of columns
        /// </summary>
        public int ColumnCount { get; }

        /// <summary>
        /// Creates a new range
        /// </summary>
        /// <param name="rowStart">Index of the first row</param>
        /// <param name="columnStart">Index of the first column</param>
        /// <param name="rowCount">Number of rows</param>
        /// <param name="columnCount">Number of columns</param>
        public RowColumnRange(int rowStart, int columnStart, int rowCount, int columnCount)
        {
            this.RowStart = rowStart;
            this.ColumnStart = columnStart;
            this.RowCount = rowCount;
            this.ColumnCount = columnCount;
        }

        /// <inheritdoc/>
        public bool Equals(RowColumnRange other)
        {
            return RowStart == other.RowStart && ColumnStart == other.ColumnStart && RowCount == other.RowCount && ColumnCount == other.ColumnCount;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is RowColumnRange other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = RowStart;
                hash = hash * 397 ^ ColumnStart;
                hash = hash * 397 ^ RowCount;
                hash = hash * 397 ^ ColumnCount;
                return hash;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("[{0}, {1}] {2}x{3}", RowStart, ColumnStart, RowCount, ColumnCount);
        }
    }
}
